/*
 * Supplies a CpcaString16CodeSet as the StringCodeSet that the base reads for Data, Code, Text and
 * Encoder, so this class only selects the 16 string layout.
 */
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C9= CpcaAbsAttString16CodeSet
    /// </summary>
    public abstract class CpcaAbsAttString16CodeSet : CpcaAbsAttStringCodeSet {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaString16CodeSet m_data = new CpcaString16CodeSet();
        protected override CpcaStructStringCodeSet StringCodeSet {
            get { return m_data; }
        }
    }
}
