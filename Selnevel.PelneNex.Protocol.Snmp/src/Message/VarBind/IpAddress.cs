/*
 * Pairs an object identifier with an address held as raw bytes and encodes them as a sequence of
 * the OID and an IpAddress TLV.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// IpAddressを表す
    /// </summary>
    public class IpAddress : AbstractVarBind
    {
        /// <summary>
        /// IpAddressの値
        /// </summary>
        private byte[] m_valueArray;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_valueArray">IpAddressの値</param>
        public IpAddress(uint[] i_oid, byte[] i_valueArray)
            : base(i_oid)
        {
            // The bytes are copied without a length check. A null array throws
            // NullReferenceException from Clone.
            this.m_valueArray = (byte[])i_valueArray.Clone();
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public override Tlv.ITlvComponent ToTlv()
        {
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.ObjectIdentifier oid = new Tlv.ObjectIdentifier(this.Oid);
            Tlv.IpAddress ipAddress = new Tlv.IpAddress(this.m_valueArray);
            sequence.Add(oid);
            sequence.Add(ipAddress);

            return sequence;
        }

        /// <summary>
        /// IpAddressの値
        /// </summary>
        public byte[] ValueArray
        {
            get
            {
                // Each read returns a new copy, so editing it does not change the stored address.
                return (byte[])this.m_valueArray.Clone();
            }
        }

        /// <summary>
        /// IpAddressの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Also a copy, but typed as object; cast it back to byte[] to use it.
                return this.m_valueArray.Clone();
            }
        }
    }
}
