using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// ID が 4 バイト長で有効性を格納したリストを表すクラスです。
    /// </summary>
    /// <remarks>
    /// プロパティ Data 及び、フッターを可変長16ビットにしてます。
    /// </remarks>
    public abstract class CpcaAbsAttUnsignedLongSupportList16 : CpcaAbsAttUnsignedLongSupportList
    {
        #region プロパティ

        /// <summary>
        /// 属性値バッファプロパティを取得します。
        /// </summary>
        public override CpcaObject Data { get { return m_data; } }


        #endregion

        /// <summary>
        /// 属性を初期化するコンストラクタです。
        /// </summary>
        protected CpcaAbsAttUnsignedLongSupportList16()
        {
        }


        // バッファ。
        private readonly CpcaList16 m_data = new CpcaList16(typeof(CpcaStructUnsignedLongSupport));

    }
}
