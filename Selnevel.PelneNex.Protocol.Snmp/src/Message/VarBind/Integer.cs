/*
 * Pairs an object identifier with a signed 32-bit integer and encodes them as a sequence of the
 * OID and an Integer TLV.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// Integerを表す
    /// </summary>
    public class Integer : AbstractVarBind
    {
        /// <summary>
        /// Integerの値
        /// </summary>
        private int m_value;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_value">Integerの値</param>
        public Integer(uint[] i_oid, int i_value)
            : base(i_oid)
        {
            // Negative values are allowed, since the field is a signed int covering -2147483648
            // through 2147483647.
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
            // This is the same Tlv.Integer type that the message classes use for the version and
            // header numbers.
            Tlv.Integer integer = new Tlv.Integer(this.m_value);
            sequence.Add(oid);
            sequence.Add(integer);

            return sequence;
        }

        /// <summary>
        /// Integerの値
        /// </summary>
        public int Value
        {
            get
            {
                return this.m_value;
            }
        }

        /// <summary>
        /// Integerの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Boxed as int, so unboxing as uint or long throws InvalidCastException.
                return this.m_value;
            }
        }
    }
}
