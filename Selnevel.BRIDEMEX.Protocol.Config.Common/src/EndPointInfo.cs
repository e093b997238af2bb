namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    /// <summary>
    /// Service End point info
    /// </summary>
    public class EndPointInfo
    {
        /// <summary>
        /// Service Type
        /// </summary>
        public ServiceType ServiceType { get; set; }

        /// <summary>
        /// End point url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Url available or not
        /// </summary>
        public bool IsValid { get; set; }
    }
}
