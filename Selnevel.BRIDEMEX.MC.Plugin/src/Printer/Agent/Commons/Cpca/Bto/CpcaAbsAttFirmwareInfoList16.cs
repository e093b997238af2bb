/*
 * Exposes a 16-bit variable-length CPCA list of firmware information structures as an attribute.
 * Add appends an entry, Count and the indexer read by position, and the indexer's setter replaces
 * an entry in place. Data returns the very list these members change, so every edit shows up in
 * what the attribute carries.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// ファームウェア情報を格納したCPCAリストを表す抽象クラスです。
    /// </summary>
    /// <remarks>
    /// フッターを可変長16ビットにしてます。
    /// </remarks>
    public abstract class CpcaAbsAttFirmwareInfoList16 : CpcaAttribute
    {
        #region メソッド

        /// <summary>
        /// ファームウェア情報を追加します。
        /// </summary>
        /// <param name="i_addData">ファームウェア情報。</param>
        public void Add(CpcaStructFirmwareInfo i_addData) { m_data.Add(i_addData); }

        #endregion

        #region プロパティ

        /// <summary>
        /// 属性バッファを取得します。
        /// </summary>
        public override CpcaObject Data { get { return m_data; } }

        /// <summary>
        /// ファームウェアの個数を取得します。
        /// </summary>
        public int Count { get { return m_data.Count; } }

        /// <summary>
        /// ファームウェア情報を取得またが設定します。
        /// </summary>
        public CpcaStructFirmwareInfo this[int i_index] { get {return (CpcaStructFirmwareInfo)m_data[i_index];} set{m_data[i_index] = value;} }
        #endregion

        #region フィールド
        /// <summary>
        /// The list is built with CpcaStructFirmwareInfo as its element type, which is what the
        /// indexer's cast expects each stored item to be.
        /// </summary>
        private readonly CpcaList16 m_data = new CpcaList16(typeof(CpcaStructFirmwareInfo));
        #endregion

    }
}
