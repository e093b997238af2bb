/*
 * Processes a device's uninstall result in two passes. Hook first builds a license record for each
 * successfully uninstalled application that reported license content and is found among
 * PrinterProvider's installed applications, then stores these records through PrinterDamProvider.
 * It then joins the reported applications with the installed-application list by id and version.
 * The matches are written as the Detail of a SubtaskResultDTO serialized into i_in.Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using NLog;
using Newtonsoft.Json;
using PrinterApplication = Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model.PrinterApplication;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ApplicationUninstall
{
    public class DamApplicationUninstallSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("DamApplicationUninstallSubtaskHooker process device {0}", i_in?.DeviceId);
            var result = i_in?.Serialize<UninstallApplicationResultDto>();
            if (result == null)
            {
                return i_in;
            }

            // The catch is empty, so a failure while reading or storing licenses still lets the
            // result below be written.
            try
            {
                HandleUninstalledLicensesResult(result, i_in);
            }
            catch
            {
                // ignored
            }

            var subtaskResult = new SubtaskResultDTO
            {
                Detail = JsonConvert.SerializeObject(GetUninstallAppWithResultMsgs(result.Applications))
            };
            i_in.Result = JsonConvert.SerializeObject(subtaskResult);
            return i_in;
        }

        /// <summary>
        /// Inner join of reported apps with installed apps. ApplicationId is compared through its
        /// string form against the string Id, so only entries whose id and version both match
        /// produce a row. Name and type come from the installed record.
        /// </summary>
        private IEnumerable<UninstallAppWithResultMsg> GetUninstallAppWithResultMsgs(IList<AppWithLicenseInfo> apps)
        {
            using (var printerProvider = new PrinterProvider())
            {
                var installedApps = printerProvider.GetInstalledApplication().ToList();
                var query = from app in apps
                    join installedApp in installedApps
                        on new {AppId = app.ApplicationId.ToString(), app.Version}
                        equals new {AppId = installedApp.Id, installedApp.Version}
                    select new UninstallAppWithResultMsg
                    {
                        Version = app.Version,
                        Message = app.Message,
                        IsSucceed = app.IsSucceed,
                        ErrorCode = app.ErrorCode,
                        Name = installedApp.Name,
                        Type = installedApp.AppType.ToString()
                    };
                return query.ToList();
            }
        }

        private void HandleUninstalledLicensesResult(UninstallApplicationResultDto damResult,
            SubtaskInstanceDTO subtaskInstanceDTO)
        {
            using (var dbProvider = new PrinterDamProvider())
            {
                using (var printerProvider = new PrinterProvider())
                {
                    // Only apps that succeeded and carry license content qualify. Apps with no
                    // installed-app match yield null and are filtered out.
                    var licenses = damResult.Applications.Where(app => app.IsSucceed)
                        .Where(app => !string.IsNullOrEmpty(app.LicenseContent))
                        .Select(app => CreateUninstalledLicense(printerProvider, app, subtaskInstanceDTO))
                        .Where(ul => ul != null)
                        .ToList();
                    // With no qualifying license, nothing is written to the database.
                    if (!licenses.Any())
                    {
                        return;
                    }

                    // All new licenses are stored in one call before the loop below edits the
                    // result entries.
                    dbProvider.AddUninstalledLicenses(licenses);
                    foreach (var licenseInfo in licenses)
                    {
                        // For each stored license, the first unsuccessful entry with the same id
                        // and version, if any, gets its LicenseContent replaced by the new license
                        // id as text.
                        var appWithLicense = damResult.Applications.Where(installedApp => !installedApp.IsSucceed)
                            .FirstOrDefault(fa =>
                                IsMatchedApp(fa, licenseInfo));
                        if (appWithLicense != null)
                        {
                            appWithLicense.LicenseContent = licenseInfo.LicenseId.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the installed applications for each candidate. Returns null when none has this
        /// id and version; otherwise returns a record with a fresh Guid and the current UTC time.
        /// </summary>
        private UninstalledLicense CreateUninstalledLicense(PrinterProvider provider, AppWithLicenseInfo appWithLicense,
            SubtaskInstanceDTO subtaskInstanceDTO)
        {
            var installedApp =
                provider.GetInstalledApplication()
                    .FirstOrDefault(
                        application =>
                            application.Id == appWithLicense.ApplicationId.ToString() &&
                            application.Version == appWithLicense.Version);

            if (installedApp == null)
            {
                return null;
            }

            return new UninstalledLicense
            {
                DeviceId = subtaskInstanceDTO.DeviceId,
                LicenseId = Guid.NewGuid(),
                ReceivedDate = DateTime.UtcNow,
                ValidatedPeriod = GetValidatedPeriod(appWithLicense.LicenseContent),
                License = new UninstalledLicenseDto
                {
                    Type = (ApplicationDto.ApplicationType)installedApp.AppType,
                    Name = installedApp.Name,
                    Version = installedApp.Version,
                    LicenseContent = appWithLicense.LicenseContent,
                    ApplicationId = installedApp.Id
                }
            };
        }

        /// <summary>
        /// Parses the license text with LicenseFileReader and returns its ValidatedPeriod, or null
        /// when the reader yields no license. Exceptions raised here reach the catch in Hook.
        /// </summary>
        private int? GetValidatedPeriod(string licenseContent)
        {
            using (var ms = LicenseFileReader.GenerateStreamFromString(licenseContent))
            {
                using (var reader = new System.IO.StreamReader(ms))
                {
                    var license = LicenseFileReader.Read(reader);
                    return license?.ValidatedPeriod;
                }
            }
        }

        /// <summary>
        /// Uses the same id-as-string and version test as the joins, applied to a stored license.
        /// </summary>
        private bool IsMatchedApp(AppWithLicenseInfo appWithLicense, UninstalledLicense uninstalledLicense)
        {
            return appWithLicense.ApplicationId.ToString() == uninstalledLicense.License.ApplicationId &&
                   appWithLicense.Version == uninstalledLicense.License.Version;
        }
    }
}
