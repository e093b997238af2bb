namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.4 4.CPCa属性规范 备注)
    /// Resource Group Name
    /// Z2(CpcaString8CodeSet)
    /// ID:287(Z2)
    /// Mandatory when creating resource groups and testing supportability
    /// Key when enumerating
    /// </summary>
    public class CpcaAtt00287_ResoruceGroupName : CpcaAbsAttString8CodeSet {
        /// <summary>
        /// 0x011F is 287 decimal. After an ASCII decode, Code is forced to 17.
        /// </summary>
        public const ushort ID = 0x011F;
        public override ushort AttributeId {
            get { return ID; }
        }
    }
}
