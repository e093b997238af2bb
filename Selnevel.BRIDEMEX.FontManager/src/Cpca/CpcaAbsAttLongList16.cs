/*
 * Presents CpcaAbsAttList16 as a list of ints by wrapping each added int in a CpcaLong and
 * unwrapping it again on read.
 */
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
    public abstract class CpcaAbsAttLongList16 : CpcaAbsAttList16
    {
        public CpcaAbsAttLongList16() : base(typeof(Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong))
        { }

        public void Add(int i_item)
        {
            base.Add(new Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong(i_item));
        }

        public int this[int i_index]
        {
            get { return ((Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong)(base[i_index])).Value; }
            // Updates the CpcaLong already stored at that index in place instead of replacing the
            // element.
            set { ((Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong)(base[i_index])).Value = value; }
        }
    }
}
