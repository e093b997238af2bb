using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: CD = CpcaAbsAttList
    ///     Length.Value = value of Length attribute of CpcaAbsAttList in MembersSupport
    /// Variable length List
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttList:CpcaAttribute {
        /// <summary>
        /// This class never assigns m_data. Subclasses must set it before Add, Count, the indexer
        /// or Data are used, or those throw NullReferenceException.
        /// </summary>
        protected CpcaValiableLengthList m_data;
        public void Add(CpcaObject i_object) {
            m_data.Add(i_object);
        }
        /// <summary>
        /// 获取和设置值
        /// </summary>
        public override CpcaObject Data {
            get { return m_data; }
        }
        public int Count {
            get { return m_data.Count; }
        }
        public CpcaObject this[int i_index] {
            get { return m_data[i_index]; }
            set { m_data[i_index] = value; }
        }
    }
}
