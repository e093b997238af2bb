/*
 * Represents a variable binding that reports no such object for its OID. It is encoded as a
 * sequence of the OID and a NoSuchObject TLV that carries no value.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// NoSuchObjectを表す
    /// </summary>
    public class NoSuchObject: AbstractVarBind
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        public NoSuchObject(uint[] i_oid)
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
            // The TLV takes no argument, so only the OID distinguishes one binding of this kind
            // from another.
            Tlv.NoSuchObject noSuchObject = new Tlv.NoSuchObject();
            sequence.Add(oid);
            sequence.Add(noSuchObject);

            return sequence;
        }

        /// <summary>
        /// Objectの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // A new empty object is returned on each read, so two reads never compare equal.
                return new object();
            }
        }
    }
}
