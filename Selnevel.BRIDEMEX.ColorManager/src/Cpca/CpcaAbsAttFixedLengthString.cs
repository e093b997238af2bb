/*
 * Holds a CpcaFixedLengthString sized by the subclass constructor and returns it as Data, so
 * encoding uses the same object that Value, Encoder and Length read. The size is set once at
 * construction, and Length only reports it.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System.Text;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// cpca属性规范(7.4.2)
    /// Id: any fixed string value C9 - C12
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttFixedLengthString : CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaFixedLengthString m_data;
        /// <summary>
        /// i_length goes straight to the data object, and the field is readonly, so the size cannot
        /// be replaced later.
        /// </summary>
        public CpcaAbsAttFixedLengthString(int i_length) {
            m_data = new CpcaFixedLengthString(i_length);
        }
        public override CpcaObject Data {
            get { return m_data; }
        }
        public string Value {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
        /// <summary>
        /// Encoder is kept on the data object, not on this attribute.
        /// </summary>
        public Encoding Encoder {
            get { return m_data.Encoder; }
            set { m_data.Encoder = value; }
        }
        public int Length {
            get { return m_data.Length; }
        }
    }
}
