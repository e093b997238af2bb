using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C8= CpcaAbsAttString8CodeSet
    ///     attribute1 : C2 variable length bytes code set
    ///     attribute2 : C7 16 byte string adapt character set descripted by previous code page
    /// </summary>
    /// 继承CpcaAbsAttStringCodeSet类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttString8CodeSet : CpcaAbsAttStringCodeSet {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaString8CodeSet m_data = new CpcaString8CodeSet();
        /// <summary>
        /// Returning the readonly field keeps Data, Code, Text and Encoder on one struct. Its
        /// string member is a CpcaString8.
        /// </summary>
        protected override CpcaStructStringCodeSet StringCodeSet {
            get { return m_data; }
        }
    }
}
