namespace Selnevel.BRIDEMEX.MC.Commons.Pooling
{
    /// <summary>
    /// Order in which pooled items are handed out.
    /// </summary>
    public enum AccessMode
    {
        /// <summary>
        /// Items are added by Push and are removed by Pop. 
        /// First In First Out.
        /// </summary>
        FIFO,
        /// <summary>
        /// Items are added by Push and are removed by Pop. 
        /// Last In First Out.
        /// </summary>
        LIFO
    }
}
