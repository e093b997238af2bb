/*
 * Builds the monitored item sets table: rows come from the provider's GetDscMonitorItems, and
 * three columns are declared. Name and Count map to entity queries on the same properties.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using DbQuery = Selnevel.BRIDEMEX.MC.Commons.DbUtils.Query;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DcmDataManage
{
    /// <summary>
    /// Table of monitored item sets; the query, including sort and search, is passed straight to
    /// the provider.
    /// </summary>
    public class DscMonitorItemsTableSettings : TableSettings<DscMonitorItems, DscMonitorItemsEntity>
    {
        public DscMonitorItemsTableSettings(string Language) : base(Language, "dcm")
        {
            // ToList enumerates the provider's result inside the callback, so the rows are
            // materialized when the data is fetched.
            DataFrom<PrinterDcmProvider>(
                    (query, provider) => provider.GetDscMonitorItems(query).ToList());
            // The Guid column has an empty header and no Query; it only carries MonitorItemsId for
            // the duplicate button.
            Table(
                Column<string>(mi => mi.Name, X("dsc.monitoritems.name"), true, true, Id: "name", Query: this.Query<string>(mi => mi.Name)),
                Column<System.Guid>(mi => mi.MonitorItemsId, "", true, true, Id: "duplicateBtn"),
                Column<int>(mi => mi.Count, X("dsc.monitoritems.count"), false, true, Id: "count", Query: this.Query<int>(mi => mi.Count))
            );
        }
    }
}
