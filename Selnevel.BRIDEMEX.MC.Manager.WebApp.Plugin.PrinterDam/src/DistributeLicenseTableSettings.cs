/*
 * Lays out the table of licenses offered for distribution, with one row per LicenseNApp. It sets
 * no data source of its own. It only declares six columns: application name, category, remaining
 * validity period, contract start date, file name and upload date.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>The distribute license table settings.</summary>
    /// <seealso cref="TableSettings{TModel}"/>
    public class DistributeLicenseTableSettings : TableUtils.TableSettings<LicenseNApp>
    {
        /// <summary>Initializes a new instance of the <see cref="DistributeLicenseTableSettings"/> class.</summary>
        /// <param name="language">The language.</param>
        public DistributeLicenseTableSettings(string language) : base(language, "dam")
        {
            // Every column except FileName passes the same false and true flags plus a fifth
            // string argument. FileName passes only its value and header key. No column attaches a
            // Query.
            Table(
                Column(License => License.ApplicationName, X("license.name"), false, true, null, "applicationName"),
                Column(License => License.Category, X("license.type"), false, true, null, "licenseCategory"),
                Column(License => License.ValidatedPeriod, X("license.remain"), false, true, null, "validPeriod"),
                Column(License => License.ContractStartDate, X("license.period"), false, true, null, "contractPeriod"),
                Column(License => License.FileName, X("license.fileName")),
                Column(License => License.UploadedDate, X("license.uploadedDate"), false, true, null, "uploadedDate")
            );
        }
    }
}
