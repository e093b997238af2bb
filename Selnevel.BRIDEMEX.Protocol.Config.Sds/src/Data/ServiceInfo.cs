namespace Selnevel.BRIDEMEX.Protocol.Config.Sds.Data
{
    /// <summary>
    /// A service found by name in the device's SDS directory.
    /// </summary>
    public class ServiceInfo
    {
        /// <summary>
        /// Gets or sets the service name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the service key (for SdsClient.GetServiceDetail).
        /// </summary>
        public string Key { get; set; }
    }
}
