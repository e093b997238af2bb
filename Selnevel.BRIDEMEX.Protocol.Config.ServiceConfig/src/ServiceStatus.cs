namespace Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig
{
    /// <summary>
    /// Service status class.
    /// </summary>
    public class ServiceStatus
    {
        #region Properties

        /// <summary>
        /// Service name
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Availability flag.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Validity flag.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Update flag.
        /// </summary>
        public bool NeedsUpdated { get; set; }

        #endregion Properties
    }
}
