/*
 * Backs the attribute with one CpcaStructResourceNameSwitchFlag and exposes its two 32-bit
 * unsigned fields, UseOriginal and UseGroup, as separate properties. Both properties forward to
 * the same struct that Data returns. Values set here are what gets encoded, and values decoded
 * into Data are what these properties then return.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: D5= CpcaAbsAttResourceNameSwitchFlag
    ///     attribute1: CA 4 bytes UseOriginal
    ///     Attribute2: CA 4 bytes UseGroupUseOriginal
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttResourceNameSwitchFlag : CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaStructResourceNameSwitchFlag m_data = new CpcaStructResourceNameSwitchFlag();
        public override CpcaObject Data {
            get { return m_data; }
        }
        public uint UseOriginal {
            get { return m_data.UseOriginal; }
            set { m_data.UseOriginal = value; }
        }
        /// <summary>
        /// UseGroup is independent of UseOriginal; each maps to its own field of the struct.
        /// </summary>
        public uint UseGroup {
            get { return m_data.UseGroup; }
            set { m_data.UseGroup = value; }
        }
    }
}
