/*
 * Configures the firmware update log table for one device. Rows are fetched through
 * CdsServiceProvider.GetDeviceFirmUpdateLogs with the device id given to the constructor. The
 * table shows delivery time, current and updated firmware version, and status, each tied to a
 * query field name.
 */
using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using System;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models
{
    public class DeviceFirmUpdateLogTableSettings : TableSettings<FirmUpdateLog, FirmUpdateLogEntity>
    {
        public DeviceFirmUpdateLogTableSettings(string language, Guid deviceId) : base(language, "dfu")
        {
            DataFrom<CdsServiceProvider>((query, provider) =>
            {
                // A new NodeProvider is opened for each query and disposed by the using block once
                // GetDeviceFirmUpdateLogs returns.
                using (NodeProvider node = new NodeProvider())
                {
                    return provider.GetDeviceFirmUpdateLogs(node, deviceId, query);
                }
            });
            // Status values become a lowercase key suffix, so a status whose ToString is Failed
            // yields firmwareupdatelog.logtable.status.failed, which is passed to L10N.X with
            // "dfu" and language.
            Table(
                Column(log => log.DeliveryTime, X("firmwareupdatelog.logtable.device.deliveryTime"), true, true, null, "deliveryTime", Query("DeliveryTime", true)),
                Column(log => log.FirmVersionCur, X("firmwareupdatelog.logtable.device.firmVersionCur"), false, true, null, "firmVersionCur", Query("FirmVersionCur", true)),
                Column(log => log.FirmVersionUpd, X("firmwareupdatelog.logtable.device.firmVersionUpd"), false, true, null, "firmVersionUpd", Query("FirmVersionUpd", true)),
                Column(log => log.Status, X("firmwareupdatelog.logtable.device.status"), false, true, null, "status", Query("Status", true), stt => L10N.X("dfu", "firmwareupdatelog.logtable.status." + stt.ToString().ToLowerInvariant(), language))
                );
        }
    }
}
