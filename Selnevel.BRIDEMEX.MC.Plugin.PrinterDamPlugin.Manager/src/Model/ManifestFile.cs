/*
 * Parses a manifest's key/value pairs into an application identity. CreateFrom needs the id, name
 * and version keys and accepts keys in any letter case. It returns null when the input is null, a
 * required key is absent, or the id is not a Guid. IsLoginService then tells Application.Set which
 * type to assign.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    public class ManifestFile
    {
        private const string MANIFEST_KEY_ID = "Application-Id";
        private const string MANIFEST_KEY_NAME = "Bundle-Name";
        private const string MANIFEST_KEY_VERSION = "Bundle-Version";
        private const string MANIFEST_KEY_VENDOR = "Bundle-Vendor";
        private const string MANIFEST_KEY_APP_TYPE = "SystemApplicationType";
        private const string APP_TYPE_LOGIN_SERVICE = "LoginService";

        private static ICollection<string> RequiredKeys =
            new List<string>() { MANIFEST_KEY_ID, MANIFEST_KEY_NAME, MANIFEST_KEY_VERSION };
        public static ManifestFile CreateFrom(IDictionary<string, string> i_manifestKeyValue)
        {
            if (i_manifestKeyValue == null)
            {
                return null;
            }
            // Copying into an OrdinalIgnoreCase dictionary lets "application-id" match
            // "Application-Id". If the input holds two keys that differ only in case, this
            // constructor throws ArgumentException.
            var manifestKeyValue =
                new Dictionary<string, string>(i_manifestKeyValue, StringComparer.OrdinalIgnoreCase);
            if (!RequiredKeys.All(k => manifestKeyValue.ContainsKey(k)))
            {
                return null;
            }
            var manifest = new ManifestFile();
            if (!Guid.TryParse(manifestKeyValue[MANIFEST_KEY_ID], out Guid appId))
            {
                return null;
            }

            manifest.Id = appId;
            manifest.Name = manifestKeyValue[MANIFEST_KEY_NAME];
            manifest.Version = manifestKeyValue[MANIFEST_KEY_VERSION];
            // Vendor and ApplicationType fall back to empty strings when absent, so IsLoginService
            // can lower-case ApplicationType on any manifest built here.
            manifest.Vendor = manifestKeyValue.ContainsKey(MANIFEST_KEY_VENDOR) ?
                    manifestKeyValue[MANIFEST_KEY_VENDOR] : string.Empty;
            manifest.ApplicationType =
                manifestKeyValue.ContainsKey(MANIFEST_KEY_APP_TYPE) ?
                    manifestKeyValue[MANIFEST_KEY_APP_TYPE] : string.Empty;

            return manifest;
        }
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string Vendor { get; set; } = "";

        public string ApplicationType { get; set; } = "";

        public bool IsLoginService()
        {
            // Both sides go through ToLowerInvariant, so "LoginService", "loginservice" and
            // "LOGINSERVICE" all return true.
            return ApplicationType.ToLowerInvariant() == APP_TYPE_LOGIN_SERVICE.ToLowerInvariant();
        }
    }
}
