/*
 * Serves as the base for TLV nodes that contain other TLV nodes, such as PDUs. A node keeps its
 * tag in m_DataType and its children in m_childrenList. Subclasses fill the list either by parsing
 * message bytes through m_tlvFactory or by starting empty and calling Add. ToByteArray serializes
 * the children recursively, joins them into the value, and prefixes the tag and the encoded
 * length.
 */
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Enumerator;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using static Selnevel.PelneNex.Protocol.Snmp.Tlv.Constants;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv
{
    /// <summary>
    /// コンストラクタタグを持つTLV構造の要素を扱うための基底クラスです。
    /// </summary>
    public abstract class AbstractConstructorTlv : ITlvComponent, IEnumerable<ITlvComponent>, IEnumerable
    {
        /// <summary>
        /// データ型を格納するフィールド
        /// </summary>
        protected Constants.TagId m_DataType;

        /// <summary>
        /// 子供の配列を指すフィールド
        /// </summary>
        protected IList<ITlvComponent> m_childrenList = new List<ITlvComponent>();

        /// <summary>
        /// TLVフラグメントファクトリオブジェクトを指すフィールド
        /// </summary>
        protected Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory.TlvFactory m_tlvFactory = new Factory.TlvFactory();

        /// <summary>
        /// AbstractConstructorTlvのデフォルトコンストラクタ。
        /// </summary>
        protected AbstractConstructorTlv()
        {
        }


        /// <summary>
        /// 引数として与えられた内部要素を自分にメンバーとして追加する。
        /// </summary>
        /// <param name="i_iTlvComponent">子要素として追加する対象TLVオブジェクト</param>
        public void Add(ITlvComponent i_iTlvComponent)
        {
            // Children are serialized in the order they were added, so the order of Add calls
            // decides the byte order of the encoded value.
            m_childrenList.Add(i_iTlvComponent);
        }


        /// <summary>
        /// 子供がいるか否かを検査する。
        /// </summary>
        /// <returns>子供がいれば true、子供がいなければ false を返却します。</returns>
        public bool HasChild()
        {
            if (m_childrenList.Count == 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 子供要素の配列を取得する
        /// </summary>
        /// <returns>子供ITlvComponentオブジェクトのリストを返却します。</returns>
        public IList<ITlvComponent> GetChildrenList()
        {
            // Returns the live list, not a copy, so adding or removing through it changes what
            // this node serializes.
            return this.m_childrenList;
        }


        /// <summary>
        /// データ種別を取得する。
        /// </summary>
        /// <returns>Identifier を返却します。</returns>
        public int GetDataType()
        {
            return (int)m_DataType;
        }


        /// <summary>
        /// バイナリインスタンスのバイト長を取得する。
        /// </summary>
        /// <returns>自インスタンスの各要素に分解して計算したバイト長を返却します。</returns>
        public int GetLentghInByteArray()
        {
            // The length is found by serializing the whole subtree, so each call costs a full
            // encoding of all descendants.
            return ToByteArray().Length;
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する。
        /// </summary>
        /// <returns>変換後バイナリデータ</returns>
        public byte[] ToByteArray()
        {
            var tempTlvBitConverter = new TlvBitConverter();

            // Valueのバイト数を数えながら転送内容をためておくリスト
            var temporaryByteArrayList = new List<byte[]>();
            int valueLength = 0;

            // Valueを作成する
            if (this.HasChild())
            {
                foreach (var iTlvComponent in this.GetChildrenList())
                {
                    // Each child encodes its own tag, length and value, so the recursion ends at
                    // primitive nodes.
                    var tempByteArray = iTlvComponent.ToByteArray();
                    temporaryByteArrayList.Add(tempByteArray);
                    valueLength += tempByteArray.Length;
                }
            }

            // Valueを連結する
            byte[] value = new byte[valueLength];
            int index = 0;
            // Children are copied back to back; for example, children of 3 and 6 bytes give
            // valueLength 9, with the first child at value[0..2] and the second at value[3..8].
            foreach (var dummy in temporaryByteArrayList)
            {
                for (int cnt = 0; cnt < dummy.Length; cnt++)
                {
                    value[index + cnt] = dummy[cnt];
                }
                index += dummy.Length;
            }

            // LengthをByte配列へ変換する
            var length = tempTlvBitConverter.GetBytesFromLength((uint)value.Length);

            // 本体
            var identifier = tempTlvBitConverter.GetBytesFromTagId((uint)m_DataType);
            // The result is the tag bytes, then the length bytes, then the value bytes, and the
            // offsets in the three loops below follow this layout.
            byte[] totalByteArray = new byte[identifier.Length + length.Length + value.Length];

            for (int i = 0; i < identifier.Length; i++)
            {
                totalByteArray[i] = identifier[i];
            }
            for (int i = 0; i < length.Length; i++)
            {
                totalByteArray[identifier.Length + i] = length[i];
            }
            for (int i = 0; i < value.Length; i++)
            {
                totalByteArray[identifier.Length + length.Length + i] = value[i];
            }

            return totalByteArray;
        }

        /// <summary>
        /// 自インスタンスを起点とした階層構造を深さ優先で走査します。
        /// </summary>
        /// <returns>深さ優先で走査する列挙子</returns>
        public System.Collections.Generic.IEnumerator<ITlvComponent> GetEnumerator()
        {
            // Enumeration starts at this node and walks its subtree through DepthFirstOrder. A
            // foreach over the concrete type or over IEnumerable<ITlvComponent> uses this method.
            return new DepthFirstOrder(this);
        }


        /// <summary>
        /// 非ジェネリックの列挙はサポートしない。
        /// </summary>
        /// <returns>常に例外を発生させます。</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Only the non-generic path throws, so code that enumerates the node as a plain
            // IEnumerable fails with InvalidOperationException.
            throw new InvalidOperationException();
        }
    }
}
