/*
 * Builds the license management table over LicenseNApp rows, with LicenseNAppEntity as the second
 * type argument. Each load opens a StorageProvider and asks the PrinterDamProvider for licenses
 * together with their applications, using the constructor's language. Column queries select
 * properties through lambdas rather than through string names. Several columns also attach string,
 * selection, numeric-range or date filters.
 */
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>The license table settings.</summary>
    /// <seealso cref="TableSettings{TModel,TEntity}"/>
    public class LicenseTableSettings : TableUtils.TableSettings<LicenseNApp, LicenseNAppEntity>
    {
        /// <summary>Initializes a new instance of the <see cref="LicenseTableSettings"/> class.</summary>
        /// <param name="language">The language.</param>
        public LicenseTableSettings(string language) : base(language, "dam")
        {
            // The lambda captures the constructor's language parameter. Every data load therefore
            // uses the language this settings object was built with.
            DataFrom<PrinterDamProvider>((query, provider) =>
            {
                // ToList runs the enumeration while the StorageProvider is still open, so no
                // deferred part of the result is read after the provider is disposed.
                using (var storageProvider = new StorageProvider())
                    return provider.GetLicenseWithApp(storageProvider, query, language).ToList();
            }, "");
            // ApplicationName and FileName filter by string, Category by a choice between
            // ApplicationProduct and OptionProduct, ValidatedPeriod by numeric range, and
            // UploadedDate by date. FileId and ContractStartDate have a Query but no Filter, and
            // Active and SerialNos have no Query. Active, SerialNos and FileName pass true as
            // their first flag, while all other columns pass false.
            Table(
                Column(License => License.Active, X("license.active"), true, true, null, "activeToggle"),
                Column(License => License.FileId, X("license.id"), false, true, null, "licenseId", Query(filter => filter.FileId, true)),
                Column(License => License.ApplicationName, X("license.name"), false, true, null, "applicationName", Query(filter => filter.ApplicationName, true, Filter(FilterSettings.FilterType.String))),
                Column(License => License.Category, X("license.type"), false, true, null, "licenseCategory", Query(filter => filter.Category, true,
                Filter(FilterSettings.FilterType.Selection,
                    Param(X("license.filter.type.application"), LicenseCategory.ApplicationProduct),
                    Param(X("license.filter.type.option"), LicenseCategory.OptionProduct)))),
                Column(License => License.SerialNos, X("license.devices"), true, true, null, "devicesCount"),
                Column(License => License.ValidatedPeriod, X("license.remain"), false, true, null, "validPeriod", Query(filter => filter.ValidatedPeriod, true, Filter(FilterSettings.FilterType.NumericRange))),
                Column(License => License.ContractStartDate, X("license.period"), false, true, null, "contractPeriod", Query(filter => filter.ContractStartDate, true)),
                Column(License => License.FileName, X("license.fileName"), true, true, null, "downloadLicense", Query(filter => filter.FileName, true, Filter(FilterSettings.FilterType.String))),
                Column(License => License.UploadedDate, X("license.uploadedDate"), false, true, null, "uploadedDate", Query(filter => filter.UploadedDate, true, Filter(FilterSettings.FilterType.Date)))
            );
        }
    }
}
