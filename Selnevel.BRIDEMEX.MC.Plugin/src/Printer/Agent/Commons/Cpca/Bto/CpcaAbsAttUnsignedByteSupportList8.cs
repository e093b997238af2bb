using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// ID が 1 バイト長で有効性を格納したリストを表すクラスです。
    /// </summary>
    /// <remarks>
    /// プロパティ Data 及び、フッターを可変長8ビットにしてます。
    /// </remarks>
    public abstract class CpcaAbsAttUnsignedByteSupportList8 : CpcaAbsAttUnsignedByteSupportList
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
        protected CpcaAbsAttUnsignedByteSupportList8()
        {
        }


        // バッファ。
        private readonly CpcaList8 m_data = new CpcaList8(typeof(CpcaStructUnsignedByteSupport));
    }
}
