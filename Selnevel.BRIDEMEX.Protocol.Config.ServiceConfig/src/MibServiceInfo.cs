namespace Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig
{
    /// <summary>
    /// Service Information Class Acquired from MIB.
    /// </summary>
    public class MibServiceInfo
    {
        /// <summary>
        /// Service name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Validity flag
        /// </summary>
        public bool IsValid { get; set; }
    }
}
