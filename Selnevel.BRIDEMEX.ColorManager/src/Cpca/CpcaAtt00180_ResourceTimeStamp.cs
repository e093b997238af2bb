namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.4 备注)
    /// Date
    /// C1(CpcaDate)
    /// Representation: YYYY/MM/DD(8 bytes ASCII)
    /// DEFAULT (if there is no request) - current Date of subunit
    /// ID:180(C1)
    /// </summary>
    public class CpcaAtt00180_ResourceTimeStamp:CpcaAbsAttDateTime {
        /// <summary>
        /// 0xB4 is 180 decimal, matching the class name. The value is held as a Date plus Time
        /// pair.
        /// </summary>
        public const ushort ID = 0xB4;
        public override ushort AttributeId {
            get { return ID; }
        }
    }
}
