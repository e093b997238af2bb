/*
 * Pairs an object identifier with a 32-bit unsigned gauge value and encodes them as a sequence of
 * the OID followed by a Gauge32 TLV.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// Gauge32を表す
    /// </summary>
    public class Gauge32 : AbstractVarBind
    {
        /// <summary>
        /// Gauge32の値
        /// </summary>
        private uint m_value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_value">Gauge32の値</param>
        public Gauge32(uint[] i_oid, uint i_value)
            : base(i_oid)
        {
            // Any uint is stored as given, and no range is enforced here.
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
            // Counter32 and TimeTicks take the same uint. Only the TLV type written here tells a
            // gauge apart from them.
            Tlv.Gauge32 gauge32 = new Tlv.Gauge32(this.m_value);
            sequence.Add(oid);
            sequence.Add(gauge32);

            return sequence;
        }

        /// <summary>
        /// Gauge32の値
        /// </summary>
        public uint Value
        {
            get
            {
                return this.m_value;
            }
        }

        /// <summary>
        /// Gauge32の値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Boxed as uint, so it must be unboxed as uint; unboxing as int throws
                // InvalidCastException.
                return this.m_value;
            }
        }
    }
}
