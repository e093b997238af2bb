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
        ImportAddressBookService = 1,

        /// <summary>
        /// Export Address Book Service
        /// </summary>
        ExportAddressBookService = 2,

        /// <summary>
        /// Security Policy Service
        /// </summary>
        SecurityPolicy = 3,
    }
}
