/*
 * Passes each address book delivery subtask through unchanged, only logging its device ID at debug
 * level.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookDelivery
{
    public class AbmAddressBookDeliverySubtaskHooker : SubtaskHooker
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            // For a null input, ?. and ?? log "null", and the null is returned as is.
            s_logger.Debug("AbmAddressBookDeliverySubtaskHooker process device {0}", i_in?.DeviceId.ToString() ?? "null");
            return i_in;
        }
    }
}
