/*
 * Serves as the base for leaf TLV nodes that carry a single value and no children. Subclasses set
 * m_DataType in their constructors, decode their value with m_tlvBitConverter where needed, and
 * implement ToByteArray. The child-related members here let leaves fit the same interface as
 * constructed nodes.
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
    /// プリミティブタグを持つTLV構造の要素を扱うためのベースクラスとなる抽象クラス
    /// </summary>
    public abstract class AbstractPrimitiveTlv : ITlvComponent, IEnumerable<ITlvComponent>, IEnumerable
    {
        /// <summary>
        /// データ型を格納するフィールド
        /// </summary>
        protected Constants.TagId m_DataType;

        /// <summary>
        /// バイト列変換に使うクラスのフィールド
        /// </summary>
        protected TlvBitConverter m_tlvBitConverter = new TlvBitConverter();


        /// <summary>
        /// PrimitiveTlvのデフォルトコンストラクタ。
        /// </summary>
        protected AbstractPrimitiveTlv()
        {
        }


        /// <summary>
        /// 引数として与えられた内部要素を自分にメンバーとして追加する。
        /// プリミティブTLVには、本メソッドは用意されないので、未サポートの例外を発生させる
        /// </summary>
        /// <param name="i_iTlvComponent">子要素として追加する対象TLVオブジェクト</param>
        public void Add(ITlvComponent i_iTlvComponent)
        {
            // A leaf cannot hold children, so adding one throws InvalidOperationException instead
            // of being silently ignored.
            throw new InvalidOperationException();
        }


        /// <summary>
        /// プリミティブTLVには、子供がいないので常に false を返却します。
        /// </summary>
        /// <returns>常に false を返却します。</returns>
        public bool HasChild()
        {
            return false;
        }


        /// <summary>
        /// 自インスタンスには配下が存在しないため、空のリストを返却する。
        /// </summary>
        /// <returns>空リストを返却します。</returns>
        public IList<ITlvComponent> GetChildrenList()
        {
            // A new empty list is made on each call, so anything added to it is lost and never
            // affects this node.
            return new List<ITlvComponent>();
        }


        /// <summary>
        /// データ種別を取得する。
        /// </summary>
        /// <returns>TagId列挙型の値を int に変換して返却する</returns>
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
            // Measures by serializing, so a subclass whose ToByteArray throws makes this throw as
            // well.
            return ToByteArray().Length;
        }


        /// <summary>
        /// 自インスタンスをバイナリインスタンスに変換する
        /// </summary>
        /// <returns>変換後バイナリデータ</returns>
        public abstract byte[] ToByteArray();


        /// <summary>
        /// 「プリミティブタグを持つ構造体」は再帰的な階層構造を持ちません。
        /// 自インスタンスを起点に走査を行います。
        /// </summary>
        /// <returns>深さ優先で走査する列挙子</returns>
        public System.Collections.Generic.IEnumerator<ITlvComponent> GetEnumerator()
        {
            // Enumeration yields this node through DepthFirstOrder, so leaves and constructed
            // nodes can be walked the same way.
            return new DepthFirstOrder(this);
        }


        /// <summary>
        /// 非ジェネリックの列挙はサポートしない。
        /// </summary>
        /// <returns>常に例外を発生させます。</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Enumerating through the non-generic IEnumerable throws InvalidOperationException.
            throw new InvalidOperationException();
        }
    }
}
