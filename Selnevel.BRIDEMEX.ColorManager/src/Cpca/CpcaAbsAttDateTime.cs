/*
 * Wraps one CpcaStructDateTime as the attribute's data and forwards its members, so the attribute
 * can be read either as an absolute DateTime or as a relative TimeSpan. The date part decides
 * which view is valid. The struct throws InvalidOperationException when DateTime or Span is read
 * while IsRealDateTime or IsRelativeDateTime, respectively, is false, so callers should check the
 * matching flag first.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C3= CpcaAbsAttDateTime
    ///     Length.Value = CPCA_DATETIME_LENGTH
    /// </summary>
    /// 继承CpcaAttribute类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttDateTime:CpcaAttribute {
        /// <summary>
        /// 获取值
        /// </summary>
        private readonly CpcaStructDateTime m_data = new CpcaStructDateTime();
        public override CpcaObject Data {
            get { return m_data; }
        }
        public DateTime DateTime {
            get { return m_data.DateTime; }
            set { m_data.DateTime = value; }
        }
        public TimeSpan Span {
            get { return m_data.Span; }
            set { m_data.Span = value; }
        }
        public bool IsRealDateTime {
            get { return m_data.IsRealDateTime; }
        }
        public bool IsRelativeDateTime {
            get { return m_data.IsRelativeDateTime; }
        }
    }
}
