using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// ２バイトの整数値を表す抽象属性クラスです。
    /// </summary>
    public abstract class CpcaAbsAttShort : CpcaAttribute
    {
        #region プロパティ

        /// <summary>
        /// 属性値バッファプロパティを取得します。
        /// </summary>
        public override CpcaObject Data { get { return m_data; } }

        /// <summary>
        /// 属性値を整数で取得または設定します。
        /// </summary>
        public short Value { get { return m_data.Value; } set { m_data.Value = value; } }

        #endregion

        #region フィールド

        // バッファ。
        private readonly CpcaShort m_data = new CpcaShort();
        #endregion

    }
}
