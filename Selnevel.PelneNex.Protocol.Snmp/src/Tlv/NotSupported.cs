/*
 * Holds the raw bytes of an element that can be read through ValueArray but cannot be re-encoded,
 * since its ToByteArray throws NotSupportedException.
 */
using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// サポートされていないTLV構造の要素を扱うための処理クラス
    /// </summary>
    public class NotSupported : AbstractPrimitiveTlv
    {
        /// <summary>
        /// 保持しているバイト配列
        /// </summary>
        private byte[] m_valueArray;


        /// <summary>
        /// NotSupportedのコンストラクタで、呼出し時にバイト配列を入力する。
        /// </summary>
        /// <param name="i_message">変換元となるバイト配列TLVバイナリ</param>
        /// <param name="i_messageOffset">TLVバイナリの開始地点</param>
        /// <param name="i_messageLength">TLVバイナリの長さ</param>
        public NotSupported(byte[] i_message, uint i_messageOffset, uint i_messageLength)
        {
            // Copies i_messageLength bytes starting at the offset, so a length of 0 gives an empty
            // array.
            m_valueArray = new byte[i_messageLength];
            for (int i = 0; i < i_messageLength; i++)
            {
                m_valueArray[i] = i_message[i_messageOffset + i];
            }
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する。サポートしない。
        /// </summary>
        /// <returns>常に例外を発生させます。</returns>
        public override byte[] ToByteArray()
        {
            // Because this throws, GetLentghInByteArray on this node and ToByteArray on any
            // constructed node that contains it throw as well.
            throw new NotSupportedException();
        }


        /// <summary>
        /// 保持しているデータを取得する
        /// </summary>
        public byte[] ValueArray
        {
            // Returns a clone so readers cannot alter the stored bytes.
            get { return (byte[])m_valueArray.Clone(); }
        }
    }
}
