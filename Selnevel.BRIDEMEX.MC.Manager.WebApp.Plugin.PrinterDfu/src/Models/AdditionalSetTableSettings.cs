/*
 * Sets up a two-column table over AdditionalSet records, passing "dfu" and the caller's language
 * to the base, showing FirmInfo then FirmLabel with header keys under the firmware.addSet prefix.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models
{
    public class AdditionalSetTableSettings : TableSettings<AdditionalSet>
    {
        public AdditionalSetTableSettings(string language) : base(language, "dfu")
        {
            Table(
                Column(AdditionalSetInfo => AdditionalSetInfo.FirmInfo, X("firmware.addSet.firmInfo")),
                Column(AdditionalSetInfo => AdditionalSetInfo.FirmLabel, X("firmware.addSet.firmLabel"))
                );
        }
    }
}
