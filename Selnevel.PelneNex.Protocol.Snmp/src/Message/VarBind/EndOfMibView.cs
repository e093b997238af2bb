/*
 * Represents a variable binding whose value is the end-of-MIB-view marker. It is encoded as a
 * sequence of the OID and an EndOfMibView TLV that carries no value of its own.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// EndOfMibViewを表す
    /// </summary>
    public class EndOfMibView : AbstractVarBind
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        public EndOfMibView(uint[] i_oid)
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
            Tlv.EndOfMibView endOfMibView = new Tlv.EndOfMibView();
            sequence.Add(oid);
            sequence.Add(endOfMibView);

            return sequence;
        }

        /// <summary>
        /// Objectの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // A new plain object is returned on each read. Two reads never compare equal, and
                // there is no value to unbox.
                return new object();
            }
        }
    }
}
