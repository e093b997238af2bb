namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    /// <summary>
    /// The type of services
    /// </summary>
    public enum ServiceType
    {
        /// <summary>
        /// DCM Service
        /// </summary>
        DCM = 0,

        /// <summary>
        /// Import Address Book Service
        /// </summary>
        ImportAddressBook = 1,

        /// <summary>
        /// Export Address Book Service
        /// </summary>
        ExportAddressBook = 2,
    }
}
