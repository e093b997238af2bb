using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Controllers
{
    public partial class DfusController
    {
        /// <summary>
        /// A firmware may be deleted unless a device is receiving it or updating with it.
        /// </summary>
        private static bool CanDeleteFirmware(CdsServiceProvider provider, long baseSetId)
        {
            return !provider.GetFirmDeliveryBases(baseSetId, new[] { DeliveryStatus.Receiving, DeliveryStatus.Updating }).Any();
        }
    }
}
