namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

    /// <summary>
    /// Represents a device with installed application class.
    /// </summary>
    public class DeviceWithInstalledApp
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWithInstalledApp"/> class.
        /// </summary>
        public DeviceWithInstalledApp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWithInstalledApp"/> class.
        /// </summary>
        /// <param name="deviceBase">Device base object.</param>
        public DeviceWithInstalledApp(DeviceBase deviceBase)
        {
            // Application stays null until set separately.
            this.DeviceBase = deviceBase;
        }

        /// <summary>
        /// Gets/Sets Device.
        /// </summary>
        public DeviceBase DeviceBase { get; set; }

        /// <summary>
        /// Gets/Sets InstalledApplication.
        /// </summary>
        public InstalledApplicationDto Application { get; set; }
    }
}
