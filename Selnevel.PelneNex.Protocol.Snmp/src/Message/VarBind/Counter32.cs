/*
 * Pairs an object identifier with a 32-bit unsigned counter and encodes them as a two-item
 * sequence: the OID first, then a Counter32 TLV.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// Counter32を表す
    /// </summary>
    public class Counter32 : AbstractVarBind
    {
        /// <summary>
        /// Counter32の値
        /// </summary>
        private uint m_value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_value">Counter32の値</param>
        public Counter32(uint[] i_oid, uint i_value)
            : base(i_oid)
        {
            // Any uint from 0 through 4294967295 is accepted, with no range check.
            this.m_value = i_value;
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public override Tlv.ITlvComponent ToTlv()
        {
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.ObjectIdentifier oid = new Tlv.ObjectIdentifier(this.Oid);
            // The value is encoded from the stored field. The OID comes from the Oid property,
            // which returns a copy.
            Tlv.Counter32 counter32 = new Tlv.Counter32(this.m_value);
            sequence.Add(oid);
            sequence.Add(counter32);

            return sequence;
        }

        /// <summary>
        /// Counter32の値
        /// </summary>
        public uint Value
        {
            get
            {
                return this.m_value;
            }
        }

        /// <summary>
        /// Counter32の値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // The uint is boxed, so callers must unbox it as uint. For example,
                // (int)ValueObject throws InvalidCastException even for a small value such as 5.
                return this.m_value;
            }
        }
    }
}
