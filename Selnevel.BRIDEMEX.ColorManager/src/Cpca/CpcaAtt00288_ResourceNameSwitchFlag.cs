namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.4 4.CPCa属性规范 备注)
    /// Resource Name Switch Flag
    /// D5
    /// ID:288
    /// 
    /// </summary>
    public class CpcaAtt00288_ResourceNameSwitchFlag:CpcaAbsAttResourceNameSwitchFlag {
        /// <summary>
        /// 0x0120 is 288 decimal, matching the class name.
        /// </summary>
        public const ushort ID = 0x0120;
        public override ushort AttributeId {
            get { return ID; }
        }
    }
}
