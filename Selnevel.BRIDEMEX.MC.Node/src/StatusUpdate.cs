using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// A new status update to all sub-observers.
    /// </summary>
    public class StatusUpdate
    {
        public DeviceStatus NewStatus { get; set; }
        public DeviceStatus PrevStatus { get; set; }

        /// <summary>
        /// prevStatus can be null on a device's first report, but the line observer reads
        /// PrevStatus only when a prior status line exists.
        /// </summary>
        public StatusUpdate(DeviceStatus newStatus, DeviceStatus prevStatus)
        {
            NewStatus = newStatus;
            PrevStatus = prevStatus;
        }
    }
}
