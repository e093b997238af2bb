namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Data
{
    /// <summary>
    /// Address book file data with its target database and code page, as imported to or exported
    /// from a device.
    /// </summary>
    public class AbmData
    {
        /// <summary>
        /// Gets or sets the address book file (sent and received as the SwA attachment).
        /// </summary>
        public byte[] AddressBookFileData { get; set; }

        /// <summary>
        /// Gets or sets the target database; null when the device leaves it unspecified.
        /// </summary>
        public TargetDatabaseType? TargetDbType { get; set; }

        /// <summary>
        /// Gets or sets the Windows code page of the file.
        /// </summary>
        public WinCodePage Wcp { get; set; }
    }
}
