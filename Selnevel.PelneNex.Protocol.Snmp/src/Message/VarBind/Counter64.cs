/*
 * Pairs an object identifier with a 64-bit unsigned counter and encodes them as a sequence holding
 * the OID and a Counter64 TLV, in that order.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// Counter64を表す
    /// </summary>
    public class Counter64 : AbstractVarBind
    {
        /// <summary>
        /// Counter64の値
        /// </summary>
        private ulong m_value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_value">Counter64の値</param>
        public Counter64(uint[] i_oid, ulong i_value)
            : base(i_oid)
        {
            // The full ulong range, 0 through 18446744073709551615, is stored without checks.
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
            // Each ToTlv call builds a new sequence from a copied OID, so the caller can change
            // the result without affecting this binding.
            Tlv.Counter64 counter64 = new Tlv.Counter64(this.m_value);
            sequence.Add(oid);
            sequence.Add(counter64);

            return sequence;
        }

        /// <summary>
        /// Counter64の値
        /// </summary>
        public ulong Value
        {
            get
            {
                return this.m_value;
            }
        }

        /// <summary>
        /// Counter64の値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Boxed as ulong, so unboxing it as uint or long throws InvalidCastException.
                return this.m_value;
            }
        }
    }
}
