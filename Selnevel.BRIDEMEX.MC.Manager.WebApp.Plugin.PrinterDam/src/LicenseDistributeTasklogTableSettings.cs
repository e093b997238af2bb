/*
 * Sets up the table of license distribution task log entries, with one row per
 * LicenseDistributeTasklog. The columns are success result, application name, license category,
 * remaining period, license file name and message.
 */
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>The license distribute task log table settings.</summary>
    /// <seealso cref="TableSettings{TModel}"/>
    public class LicenseDistributeTasklogTableSettings : TableUtils.TableSettings<LicenseDistributeTasklog>
    {
        /// <summary>Initializes a new instance of the <see cref="LicenseDistributeTasklogTableSettings"/> class.</summary>
        /// <param name="language">The language.</param>
        public LicenseDistributeTasklogTableSettings(string language) : base(language, "dam")
        {
            // The status and message headers come from L10N.X with the "base" group and the
            // language given to the constructor. The other four headers use the inherited X with
            // only a key. No column attaches a Query.
            Table(
                Column(LicenseDistLog => LicenseDistLog.IsSuccess, L10N.X("base", "subtask.log.status", language), false, true, null, "result"),
                Column(LicenseDistLog => LicenseDistLog.AppName, X("license.name"), false, true, null, "appName"),
                Column(LicenseDistLog => LicenseDistLog.Category, X("license.type"), false, true, null, "licenseCategory"),
                Column(LicenseDistLog => LicenseDistLog.Remain, X("license.remain"), false, true, null, "remain"),
                Column(LicenseDistLog => LicenseDistLog.LicenseFileName, X("license.fileName")),
                Column(LicenseDistLog => LicenseDistLog.Message, L10N.X("base", "subtask.log.description", language), false, true, null, "message")
            );
        }
    }
}
