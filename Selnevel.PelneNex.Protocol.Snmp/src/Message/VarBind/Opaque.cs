/*
 * Pairs an object identifier with opaque bytes and encodes them as a sequence of the OID and an
 * Opaque TLV.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// Opaqueを表す
    /// </summary>
    public class Opaque : AbstractVarBind
    {
        /// <summary>
        /// Opaqueの値
        /// </summary>
        private byte[] m_valueArray;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_valueArray">Opaqueの値</param>
        public Opaque(uint[] i_oid, byte[] i_valueArray)
            : base(i_oid)
        {
            // The bytes are copied as given, and their content is not checked.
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
            // The OctetString binding also carries raw bytes; only the TLV type written here sets
            // this binding apart from it.
            Tlv.Opaque octetString = new Tlv.Opaque(this.m_valueArray);
            sequence.Add(oid);
            sequence.Add(octetString);

            return sequence;
        }

        /// <summary>
        /// Opaqueの値
        /// </summary>
        public byte[] ValueArray
        {
            get
            {
                // Each read returns a fresh copy, so the stored bytes cannot be changed through
                // it.
                return (byte[])this.m_valueArray.Clone();
            }
        }

        /// <summary>
        /// Opaqueの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // A copy typed as object, to be cast back to byte[].
                return this.m_valueArray.Clone();
            }
        }
    }
}
