/*
 * Fixes the attribute id to 0xD9 (217) on an inherited supported-operations list.
 */
namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// 资源支持的操作
    /// </summary>
    public class CpcaAtt00217_OperationsSupportedForResource : CpcaAbsAttUnsignedShortSupportList16 {
        public const ushort ID = 0xD9;
        public override ushort AttributeId {
            get { return ID; }
        }
    }
}
