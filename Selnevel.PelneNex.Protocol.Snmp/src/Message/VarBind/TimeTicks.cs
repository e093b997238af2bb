/*
 * Pairs an object identifier with a 32-bit unsigned tick count and encodes them as a sequence of
 * the OID and a TimeTicks TLV.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// TimeTicksを表す
    /// </summary>
    public class TimeTicks : AbstractVarBind
    {
        /// <summary>
        /// TimeTicksの値
        /// </summary>
        private uint m_value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_value">TimeTicksの値</param>
        public TimeTicks(uint[] i_oid, uint i_value)
            : base(i_oid)
        {
            // The value is stored as given anywhere in the uint range, so a value above 4294967295
            // cannot be passed.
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
            // The tick count is encoded exactly as stored, with no unit conversion here.
            Tlv.TimeTicks timeTicks = new Tlv.TimeTicks(this.m_value);
            sequence.Add(oid);
            sequence.Add(timeTicks);

            return sequence;
        }

        /// <summary>
        /// TimeTicksの値
        /// </summary>
        public uint Value
        {
            get
            {
                return this.m_value;
            }
        }

        /// <summary>
        /// TimeTicksの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Boxed as uint, so unbox it as uint; unboxing as int or long throws
                // InvalidCastException.
                return this.m_value;
            }
        }
    }
}
