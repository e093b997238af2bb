/*
 * Fixes the attribute id to 0xD8 (216) on an inherited supported-operations list.
 */
namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// 操作
    /// </summary>
    public class CpcaAtt00216_OperationsSupportedForResourceService : CpcaAbsAttUnsignedShortSupportList16 {
        public const ushort ID = 0xD8;
        public override ushort AttributeId {
            get { return ID; }
        }
    }
}
