/*
 * Two abstract string attribute bases, one over CpcaString8 and one over CpcaString16. Each
 * creates its data object once with the attribute and returns it from Data. Value reads and writes
 * the string on that same object, so text set through Value is what encoding via Data sees, and
 * decoded text shows up through Value. Subclasses only add the attribute id.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C7= CpcaAbsAttString8
    ///     Length.Value = CPCA_STRING8_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttString8:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaString8 m_data = new CpcaString8();
        public override CpcaObject Data {
            get { return m_data; }
        }
        public string Value {
            get { return m_data.Value; }
            set { m_data.Value = value;}
        }
    }

    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttString16
    ///     Length.Value = CPCA_STRING16_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttString16:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaString16 m_data = new CpcaString16();
        /// <summary>
        /// Same shape as the 8 variant above; only the data type, and so the wire form, differs.
        /// </summary>
        public override CpcaObject Data {
            get { return m_data; }
        }
        public string Value {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
    }
}
