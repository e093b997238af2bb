using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

using static Selnevel.BRIDEMEX.MC.Manager.TableUtils.FilterSettings;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>
    /// Table of active licences, each paired with its application; rows come from the DAM provider
    /// and filters and sorting run against LicenseNAppEntity.
    /// </summary>
    public class LicenseTaskTableSettings : TableSettings<LicenseNApp, LicenseNAppEntity>
    {
        public LicenseTaskTableSettings(string language) : base(language, "dam")
        {
            // The lambda receives the table's query, so filters and sorting chosen in the console
            // reach GetActiveLicenseWithApp.
            DataFrom<PrinterDamProvider>((query, provider) =>
            {
                // The storage provider is disposed when the block exits, so ToList materialises
                // the results first; a lazy sequence would be read after disposal.
                using (var queryProvider = new Node.Storage.StorageProvider())
                {
                    return provider.GetActiveLicenseWithApp(queryProvider, query).ToList();
                }
            }, string.Empty);

            // Columns with a query can be filtered by the given type; ContractStartDate has a
            // query but no filter, so it sorts without a filter box.
            Table(
                Column(v => v.ApplicationName, X("license.name"),
                    query: Query(t => t.ApplicationName, filter: Filter(FilterType.String)),
                        tableKey: "applicationName"),
                Column(v => v.Category, X("license.type"),
                    query: Query(t => t.Category, filter: Filter(FilterType.Enum,
                            Param(X("license.filter.type.application"), LicenseCategory.Application),
                            Param(X("license.filter.type.option"), LicenseCategory.Option))),
                        tableKey: "licenseCategory"),
                Column(v => v.ValidatedPeriod, X("license.remain"),
                    query: Query(t => t.ValidatedPeriod, filter: Filter(FilterType.Int)),
                        tableKey: "validPeriod"),
                Column(v => v.ContractStartDate, X("license.period"),
                    query: Query(t => t.ContractStartDate),
                        tableKey: "contractPeriod"),
                Column(v => v.FileName, X("license.fileName"),
                    query: Query(t => t.FileName, filter: Filter(FilterType.String))),
                Column(v => v.UploadedDate, X("license.uploadedDate"),
                    query: Query(t => t.UploadedDate, filter: Filter(FilterType.DateTime)),
                        tableKey: "uploadedDate"));
        }
    }
}
