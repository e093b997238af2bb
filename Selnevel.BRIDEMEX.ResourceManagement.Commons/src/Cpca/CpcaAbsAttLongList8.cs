using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca
{
    /// <summary>
    /// Abstract attribute list holding CpcaLong items.
    /// </summary>
    public abstract class CpcaAbsAttLongList8 : CpcaAbsAttList8
    {
        #region Constructors

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        public CpcaAbsAttLongList8()
            : base(typeof(CpcaLong))
        {
        }

        #endregion // #region Constructors
        #region Methods

        /// <summary>
        /// This method adds a CpcaLong item to the CpcaList object.
        /// </summary>
        /// <param name="i_item">Long item added into the CpcaList object.</param>
        public void Add(int i_item)
        {
            // Wraps the number in a new CpcaLong, the item type given to the base constructor.
            base.Add(new CpcaLong(i_item));
        }

        #endregion // #region Methods

        #region Operators

        /// <summary>
        /// This operator returns the item with the given index.
        /// </summary>
        /// <param name="i_index">Index value of the item desired.</param>
        /// <returns>Long value of the item at the index specified.</returns>
        public int this[int i_index]
        {
            get
            {
                // The cast throws InvalidCastException if the item at this position is not a
                // CpcaLong.
                return ((CpcaLong)base[i_index]).Value;
            }

            // Changes the Value of the stored CpcaLong in place rather than replacing the item, so
            // any other reference to that object sees the new value.
            set
            {
                ((CpcaLong)base[i_index]).Value = value;
            }
        }

        #endregion
    }
}
