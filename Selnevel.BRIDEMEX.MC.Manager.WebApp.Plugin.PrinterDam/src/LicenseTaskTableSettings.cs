/*
 * Sets up the "dam" license table, whose rows pair each active license with its application. The
 * constructor first registers a data source that fetches those rows from PrinterDamProvider, then
 * declares the columns. Each column binds a LicenseNApp property to a header. Most columns also
 * bind a LicenseNAppEntity field for querying, with a string, number, date or selection filter;
 * the contract-period column has a query field but no filter.
 */
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

using static Selnevel.BRIDEMEX.MC.Manager.TableUtils.FilterSettings;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class LicenseTaskTableSettings : TableSettings<LicenseNApp, LicenseNAppEntity>
    {
        public LicenseTaskTableSettings(string language) : base(language, "dam")
        {
            // A new StorageProvider is opened for each call and disposed when the block exits.
            // ToList runs the whole enumeration while the storage provider is still open.
            DataFrom<PrinterDamProvider>((query, provider) =>
            {
                using (var queryProvider = new Node.Storage.StorageProvider())
                {
                    return provider.GetActiveLicenseWithApp(queryProvider, query).ToList();
                }
            }, string.Empty);

            // The license-type filter offers only the two LicenseCategory values, application
            // product and option product. The file-name column is the only one declared without an
            // Id.
            Table(
                Column(v => v.ApplicationName, X("license.name"),
                    Query: Query(t => t.ApplicationName, Filter: Filter(FilterType.String)),
                        Id: "applicationName"),
                Column(v => v.Category, X("license.type"),
                    Query: Query(t => t.Category, Filter: Filter(FilterType.Selection,
                            Param(X("license.filter.type.application"), LicenseCategory.ApplicationProduct),
                            Param(X("license.filter.type.option"), LicenseCategory.OptionProduct))),
                        Id: "licenseCategory"),
                Column(v => v.ValidatedPeriod, X("license.remain"),
                    Query: Query(t => t.ValidatedPeriod, Filter: Filter(FilterType.Number)),
                        Id: "validPeriod"),
                Column(v => v.ContractStartDate, X("license.period"),
                    Query: Query(t => t.ContractStartDate),
                        Id: "contractPeriod"),
                Column(v => v.FileName, X("license.fileName"),
                    Query: Query(t => t.FileName, Filter: Filter(FilterType.String))),
                Column(v => v.UploadedDate, X("license.uploadedDate"),
                    Query: Query(t => t.UploadedDate, Filter: Filter(FilterType.Date)),
                        Id: "uploadedDate"));
        }
    }
}
