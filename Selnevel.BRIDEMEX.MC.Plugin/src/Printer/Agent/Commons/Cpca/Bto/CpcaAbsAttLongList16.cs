/*
 * Lets callers treat a CpcaAbsAttList16 of CpcaLong elements as plain ints: Add wraps each int in
 * a new CpcaLong, and the indexer reads or writes that element's Value.
 */
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    public abstract class CpcaAbsAttLongList16 : CpcaAbsAttList16
    {
        public CpcaAbsAttLongList16() : base(typeof(CpcaLong)) { }

        public void Add(int i_item)
        {
            base.Add(new CpcaLong(i_item));
        }

        /// <summary>
        /// This hides the base indexer rather than overriding it, so code holding a
        /// CpcaAbsAttList16 reference still gets the base indexer.
        /// </summary>
        public new int this[int i_index]
        {
            get { return ((CpcaLong)base[i_index]).Value; }
            set { ((CpcaLong)base[i_index]).Value = value; }
        }
    }
}
