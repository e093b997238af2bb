using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范
    /// Id: CE = CpcaAbsAttFixedLengthList
    ///     Length.Value = value of Length attribute of CpcaAbsAttFixedLengthList in MembersSupport
    /// Fixed length
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttFixedLengthList : CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaFixedLengthList m_data;
        /// <summary>
        /// The element type and count are fixed here. m_data is readonly, so a subclass cannot swap
        /// the list later.
        /// </summary>
        public CpcaAbsAttFixedLengthList(Type i_type,int i_length) {
            m_data = new CpcaFixedLengthList(i_type,i_length);
        }
        public override CpcaObject Data {
            get { return m_data; }
        }
        public int Count {
            get { return m_data.Count; }
        }
        /// <summary>
        /// Setting an element replaces it in place. The list bounds the index.
        /// </summary>
        public CpcaObject this[int i_index] {
            get { return m_data[i_index]; }
            set { m_data[i_index] = value; }
        }
    }
}
