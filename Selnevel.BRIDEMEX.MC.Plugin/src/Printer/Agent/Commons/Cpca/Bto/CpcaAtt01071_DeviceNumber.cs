using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// 装置番号の情報を格納した属性を表すクラスです。
    /// </summary>
    public class CpcaAtt01071_DeviceNumber : CpcaAbsAttString8
    {
        #region フィールド

        /// <summary>
        /// ID を表す定数です。
        /// </summary>
        public const ushort ID = 1071;

        #endregion

        #region プロパティ

        /// <summary>
        /// 属性IDを取得します。
        /// </summary>
        public override ushort AttributeId { get { return ID; } }

        #endregion

    }
}
