/*
 * Represents a variable binding that reports no such instance for its OID. It is encoded as a
 * sequence of the OID and a NoSuchInstance TLV with no value.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// NoSuchInstanceを表す
    /// </summary>
    public class NoSuchInstance : AbstractVarBind
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        public NoSuchInstance(uint[] i_oid)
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
            // The TLV is built with no argument, so the binding carries only its OID.
            Tlv.NoSuchInstance noSuchInstance = new Tlv.NoSuchInstance();
            sequence.Add(oid);
            sequence.Add(noSuchInstance);

            return sequence;
        }

        /// <summary>
        /// Objectの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Returns a fresh plain object on each read, which carries no data and never
                // equals an earlier read.
                return new object();
            }
        }
    }
}
