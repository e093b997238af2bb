/*
 * Holds an already encrypted scoped PDU as an opaque byte array and writes it out as a single
 * octet string TLV. The array is copied on construction, on Clone and on every read of
 * EncryptedPduData, so no caller can change the bytes held by an instance.
 */
using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// セキュリティの"暗号化"が施されたPDUを表す
    /// </summary>
    public class EncryptedPdu : IScopedPduData
    {
        /// <summary>
        /// 暗号化したDATA
        /// </summary>
        private byte[] m_encryptedPduData;

        /// <summary>
        /// 暗号化したDATAを用いて、セキュリティの"暗号化"が施されたPDUを作成する
        /// </summary>
        /// <param name="i_encryptedPduData">暗号化したDATA</param>
        /// <exception cref="System.ArgumentNullException">引数でnullの参照が渡された場合</exception>
        public EncryptedPdu(byte[] i_encryptedPduData)
        {
            if (null == i_encryptedPduData)
            {
                throw new System.ArgumentNullException();
            }

            // Copying here means later changes to the caller's array do not reach the stored
            // ciphertext.
            this.m_encryptedPduData = (byte[])i_encryptedPduData.Clone();
        }

        /// <summary>
        /// Tlvへ変換
        /// </summary>
        /// <returns>Tlv</returns>
        public Tlv.ITlvComponent ToTlv()
        {
            return new Tlv.OctetString(this.m_encryptedPduData);
        }

        /// <summary>
        /// バイト配列の長さ(±#オクテット)を取得する
        /// </summary>
        /// <returns>バイト配列の長さ(±#オクテット)</returns>
        public int GetLentghInByteArray()
        {
            // The length is found by building the octet string TLV and encoding it, so it counts
            // the tag and length octets as well as the data.
            return this.ToTlv().ToByteArray().Length;
        }

        /// <summary>
        /// メンバ変数の値を別インスタンスにコピーした参照を作成する
        /// </summary>
        /// <returns>メンバ変数の値を別インスタンスにコピーした参照</returns>
        public Object Clone()
        {
            return new EncryptedPdu(this.EncryptedPduData);
        }

        /// <summary>
        /// 暗号化したDATAを取得する
        /// </summary>
        public byte[] EncryptedPduData
        {
            get
            {
                return (byte[])this.m_encryptedPduData.Clone();
            }
        }
    }
}
