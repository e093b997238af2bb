using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Dis;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.PelneNex.Protocol.Dis.Definitions.Esm;
using ApplicationStatusType = Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.ApplicationStatusType;
using MEAPApplicationCategoryType = Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl.MEAPApplicationCategoryType;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons.Dis
{
    /// <summary>
    /// A printer's applications over DIS: the installed-application list from its DSL-ML device description,
    /// the changes through its ESM web service (both through DisClient).
    /// </summary>
    public class Device
    {
        /// <summary>The device's own sign-in application (Default Authentication/DepartmentID Authentication).</summary>
        private const string DEFAULT_LOGIN_APP_ID = "e7654b49-3e65-4cd5-9d29-c4a5a436061a";

        private readonly DisClient m_client;

        public Device(IPAddress i_address, string i_password = "")
        {
            m_client = new DisClient(i_address, i_password, 3f, 3.034f);
        }

        private IEnumerable<InstalledApplicationType> GetInstalledApps()
        {
            return (m_client.GetDevice()?.installedApplication ?? new InstalledApplicationType[0]).Where(app => app?.appDevInfo != null);
        }

        /// <returns>The installed application with this id (and version, when given), or null.</returns>
        public InstalledApplicationType GetInstalledApp(string i_applicationId, string i_version = null)
        {
            return GetInstalledApps().FirstOrDefault(app => string.Equals(app.appDevInfo.id, i_applicationId, StringComparison.OrdinalIgnoreCase)
                && (i_version == null || app.appDevInfo.version == i_version));
        }

        public IEnumerable<InstalledApplicationType> GetDefaultLoginApps()
        {
            return GetInstalledApps().Where(app => app.appDevInfo.appType == MEAPApplicationCategoryType.LoginService
                && string.Equals(app.appDevInfo.id, DEFAULT_LOGIN_APP_ID, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public InstalledApplicationType GetDefaultLoginApp()
        {
            return GetDefaultLoginApps().FirstOrDefault();
        }

        public ApplicationStatusType StartApp(string i_applicationId)
        {
            return m_client.StartApp(i_applicationId);
        }

        public ApplicationStatusType StopApp(string i_applicationId)
        {
            return m_client.StopApp(i_applicationId);
        }

        public bool InstallApplication(string i_applicationUrl, string i_licenseUrl, bool i_start)
        {
            return m_client.InstallApplication(i_applicationUrl, i_licenseUrl, i_start);
        }

        /// <returns>The application's licence the device gives back.</returns>
        public string UninstallApplication(string i_applicationId)
        {
            return m_client.UninstallApplication(i_applicationId);
        }

        public void UpdateLicense(string i_applicationId, string i_licenseUrl)
        {
            m_client.UpdateLicense(i_applicationId, i_licenseUrl);
        }

        public InstallResult[] InstallNativeOptionPackage(string i_packageUrl)
        {
            return m_client.InstallNativeOptionPackage(i_packageUrl);
        }

        public ApplicationDeviceInfoType GetMeapApplicationInfo(string i_applicationId, string i_version)
        {
            return m_client.GetMEAPApplicationInfo(i_applicationId, i_version);
        }
    }
}
