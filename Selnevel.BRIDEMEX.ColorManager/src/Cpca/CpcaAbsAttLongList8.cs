/*
 * Typed view of an 8 list whose element type the constructor fixes to CpcaLong. Add wraps each
 * Int32 in a new CpcaLong, and the indexer casts the stored element back to read or write its
 * value in place.
 */
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2)
    /// Id: C4= CpcaAbsAttLongList8
    ///     Length.Value = CPCA_LIST8_LENGTH
    /// </summary>
    /// 继承CpcaAbsAttList8类，实现对不同属性对象的抽象
    public abstract class CpcaAbsAttLongList8:CpcaAbsAttList8 {
        public CpcaAbsAttLongList8():base(typeof(CpcaLong)) {
        }
        public void Add(Int32 i_item) {
            base.Add(new CpcaLong(i_item));
        }
        public Int32 this[Int32 i_index] {
            get { return ((CpcaLong)base[i_index]).Value; }
            set { ((CpcaLong)base[i_index]).Value = value; }
        }
    }
}
