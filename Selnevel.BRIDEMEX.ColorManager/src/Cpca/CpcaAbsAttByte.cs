/*
 * Two abstract attribute bases each create one private data object with the attribute and return
 * it from Data. Encoding or decoding through Data therefore works on the same instance that the
 * typed properties read and write. The unsigned variant exposes the stored byte as Value and also
 * forwards an IsTrue flag from that same object. The signed variant exposes only an sbyte Value.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: CA= CpcaAbsAttUnsignedByte
    ///     Length.Value = CPCA_UNSIGNED_BYTE_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttUnsignedByte:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaUnsignedByte m_data = new CpcaUnsignedByte();
        /// <summary>
        /// The field is readonly, so Data returns the one instance created with the attribute, and
        /// subclasses only add an attribute id.
        /// </summary>
        public override CpcaObject Data {
            get { return m_data; }
        }
        public byte Value {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
        /// <summary>
        /// IsTrue forwards to the same data object as Value and keeps no state of its own here.
        /// </summary>
        public bool IsTrue {
            get { return m_data.IsTrue; }
            set { m_data.IsTrue = value; }
        }
    }

    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttByte
    ///     Length.Value = CPCA_BYTE_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttByte:CpcaAttribute
    {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaByte m_data = new CpcaByte();
        public override CpcaObject Data
        {
            get { return m_data; }
        }
        /// <summary>
        /// Value is signed here (sbyte), unlike the byte Value of the unsigned variant above.
        /// </summary>
        public sbyte Value
        {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
    }
}
