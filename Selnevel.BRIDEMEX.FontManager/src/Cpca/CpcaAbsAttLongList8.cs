/*
 * Presents CpcaAbsAttList8 as a list of ints, each held in a CpcaLong that Add creates and the
 * indexer unwraps.
 */
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
    public abstract class CpcaAbsAttLongList8 : CpcaAbsAttList8
    {
        public CpcaAbsAttLongList8() : base(typeof(Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong))
        { }

        public void Add(int i_item)
        {
            base.Add(new Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong(i_item));
        }

        public int this[int i_index]
        {
            // The cast throws if the element stored at that index is not a CpcaLong.
            get { return ((Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong)(base[i_index])).Value; }
            set { ((Selnevel.PelneNex.Protocol.Cpca.Data.CpcaLong)(base[i_index])).Value = value; }
        }
    }
}
