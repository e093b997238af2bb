namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

    /// <summary>
    /// Represents a device with application class.
    /// </summary>
    public class DeviceWithApp
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWithApp"/> class.
        /// </summary>
        public DeviceWithApp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceWithApp"/> class.
        /// </summary>
        /// <param name="deviceBase">A device base object.</param>        
        public DeviceWithApp(DeviceBase deviceBase)
        {
            // Application is left null, marking a device paired with no application.
            this.DeviceBase = deviceBase;
            this.Application = null;
        }

        /// <summary>
        /// Gets/Sets DeviceBase.
        /// </summary>
        public DeviceBase DeviceBase { get; set; }

        /// <summary>
        /// Gets/Sets Application.
        /// </summary>
        public ApplicationDto Application { get; set; }
    }
}
