namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

    /// <summary>
    /// Represents a device with license class.
    /// </summary>
    public class DeviceWithLicense
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWithLicense"/> class.
        /// </summary>
        public DeviceWithLicense()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWithLicense"/> class.
        /// </summary>
        /// <param name="deviceBase">A device base object.</param>        
        public DeviceWithLicense(DeviceBase deviceBase)
        {
            // Used for a target device with no matching license; the null License marks it as
            // having none.
            this.DeviceBase = deviceBase;
            this.License = null;
        }

        /// <summary>
        /// Gets/Sets DeviceBase.
        /// </summary>
        public DeviceBase DeviceBase { get; set; }

        /// <summary>
        /// Gets/Sets License.
        /// </summary>
        public LicenseDto License { get; set; }
    }
}
