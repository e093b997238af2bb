/*
 * Pairs an object identifier with an octet string value and encodes them as a sequence of the OID
 * and an OctetString TLV. The value can be given as bytes or as text with an encoding. It can be
 * read back as a copy of the bytes or as text decoded with an encoding the caller chooses.
 */
using System;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.VarBind
{
    /// <summary>
    /// OctetStringを表す
    /// </summary>
    public class OctetString : AbstractVarBind
    {
        /// <summary>
        /// OctetStringの値
        /// </summary>
        private byte[] m_valueArray;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_valueArray">OctetStringの値</param>
        public OctetString(uint[] i_oid, byte[] i_valueArray)
            : base(i_oid)
        {
            // The array is copied, so later changes to the caller's array do not reach this
            // binding.
            this.m_valueArray = (byte[])i_valueArray.Clone();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="i_oid">オブジェクト識別子</param>
        /// <param name="i_valueString">OctetStringの値</param>
        /// <param name="i_encoding">文字コード</param>
        public OctetString(uint[] i_oid, String i_valueString, Encoding i_encoding)
            : base(i_oid)
        {
            // The text is turned into bytes here and the encoding is not kept. For example, "abc"
            // gives 3 bytes with ASCII and 6 with Encoding.Unicode.
            this.m_valueArray = i_encoding.GetBytes(i_valueString);
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public override Tlv.ITlvComponent ToTlv()
        {
            Tlv.Sequence sequence = new Tlv.Sequence();
            Tlv.ObjectIdentifier oid = new Tlv.ObjectIdentifier(this.Oid);
            Tlv.OctetString octetString = new Tlv.OctetString(this.m_valueArray);
            sequence.Add(oid);
            sequence.Add(octetString);

            return sequence;
        }

        /// <summary>
        /// OctetStringの値(文字列)を返す
        /// </summary>
        /// <param name="i_encoding">文字コード</param>
        /// <returns>OctetStringの値(文字列)</returns>
        public String GetString(Encoding i_encoding)
        {
            // Decoding uses whatever encoding is passed in, so the text only round-trips when it
            // matches the encoding used to build the bytes.
            return i_encoding.GetString(this.m_valueArray);
        }

        /// <summary>
        /// OctetStringの値
        /// </summary>
        public byte[] ValueArray
        {
            get
            {
                return (byte[])this.m_valueArray.Clone();
            }
        }

        /// <summary>
        /// OctetStringの値
        /// </summary>
        public override object ValueObject
        {
            get
            {
                // Returns a byte copy typed as object.
                return this.m_valueArray.Clone();
            }
        }
    }
}
