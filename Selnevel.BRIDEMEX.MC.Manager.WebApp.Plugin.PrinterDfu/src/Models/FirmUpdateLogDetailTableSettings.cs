/*
 * Defines the columns of the per-firmware detail table of an update log: firmware type, current
 * and updated version, and status, each tied to a query field name. The constructor sets only the
 * columns, not a data source.
 */
using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using System;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models
{
    public class FirmUpdateLogDetailTableSettings : TableSettings<FirmUpdateLogDetail, FirmUpdateLogDetailEntity>
    {
        public FirmUpdateLogDetailTableSettings(string language) : base(language, "dfu")
        {
            // Header keys follow the device log table but use the detail prefix, while status
            // builds the same keys as that table, e.g. a Success status gives
            // firmwareupdatelog.logtable.status.success.
            Table(
                Column(log => log.FirmType, X("firmwareupdatelog.logtable.detail.firmType"), false, true, null, "firmType", Query("FirmType", true)),
                Column(log => log.FirmVersionCur, X("firmwareupdatelog.logtable.detail.firmVersionCur"), false, true, null, "firmVersionCur", Query("FirmVersionCur", true)),
                Column(log => log.FirmVersionUpd, X("firmwareupdatelog.logtable.detail.firmVersionUpd"), false, true, null, "firmVersionUpd", Query("FirmVersionUpd", true)),
                Column(log => log.Status, X("firmwareupdatelog.logtable.detail.status"), false, true, null, "status", Query("Status", true), stt => L10N.X("dfu", "firmwareupdatelog.logtable.status." + stt.ToString().ToLowerInvariant(), language))
                );
        }
    }
}
