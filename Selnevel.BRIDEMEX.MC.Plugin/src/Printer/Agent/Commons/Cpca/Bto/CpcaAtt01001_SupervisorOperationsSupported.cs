using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// スーパバイザーモードでサポートする操作の一覧を格納した属性を表すクラスです。
    /// </summary>
    public class CpcaAtt01001_SupervisorOperationsSupported : CpcaAbsAttUnsignedShortSupportList16
    {
        /// <summary>
        /// ID を表す定数です。
        /// </summary>
        public const ushort ID = 1001;

        /// <summary>
        /// 属性IDを取得します。
        /// </summary>
        public override ushort AttributeId { get { return ID; } }
    }
}
