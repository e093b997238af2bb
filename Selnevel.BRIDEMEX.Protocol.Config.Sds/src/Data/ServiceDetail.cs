namespace Selnevel.BRIDEMEX.Protocol.Config.Sds.Data
{
    /// <summary>
    /// Name and access URL of a service, the host being the device's address.
    /// </summary>
    public class ServiceDetail
    {
        /// <summary>
        /// Gets or sets the service name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the service URL.
        /// </summary>
        public string Url { get; set; }
    }
}
