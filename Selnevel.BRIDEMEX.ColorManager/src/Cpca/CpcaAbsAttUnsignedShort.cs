using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttUnsignedShort
    ///     Length.Value = CPCA_UNSIGNED_SHORT_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttUnsignedShort:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaUnsignedShort m_data = new CpcaUnsignedShort();
        public override CpcaObject Data {
            get { return m_data; }
        }
        /// <summary>
        /// The range is 0 to 65535.
        /// </summary>
        public ushort Value {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
    }

    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttShort
    ///     Length.Value = CPCA_SHORT_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttShort:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaShort m_data = new CpcaShort();
        public override CpcaObject Data {
            get { return m_data; }
        }
        /// <summary>
        /// The range is -32768 to 32767.
        /// </summary>
        public short Value {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
    }

    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttUnsignedLong
    ///     Length.Value = CPCA_UNSINGED_LONG_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttUnsignedLong:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaUnsignedLong m_data = new CpcaUnsignedLong();
        public override CpcaObject Data {
            get { return m_data; }
        }
        /// <summary>
        /// "Long" follows the protocol type name. Value is a 32-bit uint ranging from 0 to
        /// 4294967295, not a C# ulong.
        /// </summary>
        public uint Value {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
    }

    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttLong
    ///     Length.Value = CPCA_LONG_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttLong:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaLong m_data = new CpcaLong();
        public override CpcaObject Data {
            get { return m_data; }
        }
        /// <summary>
        /// This is a 32-bit signed int, not a C# long, ranging from -2147483648 to 2147483647.
        /// </summary>
        public int Value {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
    }
}
