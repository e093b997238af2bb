namespace Selnevel.BRIDEMEX.MC.Commons.Pooling
{
    /// <summary>
    /// When pooled items are created.
    /// </summary>
    public enum LoadingMode
    {
        /// <summary>
        /// All items are loaded with Start() thread.
        /// </summary>
        Eager,
        /// <summary>
        /// Items are loaded on-demand.
        /// </summary>
        Lazy
    }
}
