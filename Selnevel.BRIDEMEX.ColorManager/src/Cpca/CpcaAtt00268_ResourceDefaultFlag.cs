namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2 Table 7.4-3)
    /// ID:268(CA)
    /// Representation: 0(FALSE), 1(TRUE)
    /// DEFAULT(if there is no request):FALSE(0)
    /// </summary>
    public class CpcaAtt00268_ResourceDefaultFlag : CpcaAbsAttUnsignedLong {
        /// <summary>
        /// 0x010C is 268 decimal, matching the class name. 0 means FALSE and 1 means TRUE.
        /// </summary>
        public const ushort ID = 0x010C;
        public override ushort AttributeId {
            get { return ID; }
        }
    }
}
