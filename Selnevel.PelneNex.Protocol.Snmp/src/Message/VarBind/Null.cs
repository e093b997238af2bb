/*
 * Represents a variable binding that carries only an OID and a null value, encoded as a sequence
 * of the OID and a Null TLV.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// Nullを表す
    /// </summary>
    public class Null : AbstractVarBind
    {
        /// <summary>
        /// コンストラクタ
        /// OIDのみ指定して値はNullにします
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        public Null(uint[] i_oid)
            : base(i_oid)
        {
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public override Tlv.ITlvComponent ToTlv()
        {
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.ObjectIdentifier oid = new Tlv.ObjectIdentifier(this.Oid);
            // The Null TLV is created with no argument, so the encoded value is the same for every
            // instance.
            Tlv.Null nll = new Tlv.Null();
            sequence.Add(oid);
            sequence.Add(nll);

            return sequence;
        }

        /// <summary>
        /// Objectの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // A new object is returned rather than null, so a caller that tests ValueObject
                // for null will never see null.
                return new object();
            }
        }
    }
}
