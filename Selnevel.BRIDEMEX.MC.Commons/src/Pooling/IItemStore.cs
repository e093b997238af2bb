namespace Selnevel.BRIDEMEX.MC.Commons.Pooling
{
    /// <summary>
    /// Base interface for collection of items.
    /// </summary>
    /// <typeparam name="T">Type of items.</typeparam>
    internal interface IItemStore<T>
    {
        /// <summary>
        /// Pops out an item from collection. 
        /// </summary>
        /// <returns>Item which is fetched from source; null if no item found.</returns>
        T Fetch();

        /// <summary>
        /// Pushes an item to collection.
        /// </summary>
        /// <param name="item">Item which should be pushed to collection.</param>
        void Store(T item);

        /// <summary>
        /// Number of items currently held in the collection.
        /// </summary>
        int Count { get; }
    }
}
