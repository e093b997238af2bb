using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// １バイトの符号なし整数値を表す抽象属性クラスです。
    /// </summary>
    public abstract class CpcaAbsAttUnsignedByte : CpcaAttribute
    {
        #region プロパティ

        /// <summary>
        /// 属性値バッファプロパティを取得します。
        /// </summary>
        public override CpcaObject Data { get { return m_data; } }

        /// <summary>
        /// 属性値を符号なし１バイト整数で取得または設定します。
        /// </summary>
        public byte Value { get { return m_data.Value; } set { m_data.Value = value; } }

        /// <summary>
        /// 属性値を真偽値で取得または設定します。
        /// </summary>
        public bool IsTrue { get { return m_data.IsTrue; } set { m_data.IsTrue = value; } }

        #endregion

        #region フィールド

        // バッファ。
        private readonly CpcaUnsignedByte m_data = new CpcaUnsignedByte();
        #endregion

    }
}
