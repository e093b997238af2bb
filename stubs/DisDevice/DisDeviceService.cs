// Stand-in for a printer's DIS service (the device-application interface of a real printer, which is not rebuilt):
// on 127.0.0.1 (port 80, as a device serves it) it answers GET /dsl/device?version=.. with its DSL-ML device
// description and the ESM SOAP 1.1 operations POSTed to /dsl/esm as DisClient builds them (StartApp, StopApp,
// InstallApplication, UninstallApplication, UpdateLicense, InstallNativeOptionPackage, GetMEAPApplicationInfo,
// SetRawPassword), keeping an installed-application list. InstallApplication downloads the package and the
// licence from the given URLs and installs the application its manifest (META-INF/MANIFEST.MF) names.
namespace Stubs.DisDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Xml;
    using System.Xml.Serialization;
    using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
    using Selnevel.PelneNex.Protocol.Dis.Definitions.Esm;
    using Stubs.AbmDevice;
    using DslStatus = Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl.ApplicationStatusType;
    using EsmStatus = Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.ApplicationStatusType;

    public class DisDeviceService : LoopbackSoapService
    {
        private const string ESM_NS = "http://www.selnevel.com/esmwebservice/";

        /// <summary>The installed applications, as the device description lists them.</summary>
        public List<InstalledApplicationType> Installed { get; } = new List<InstalledApplicationType>();

        /// <summary>Licences received (application id -> licence file contents).</summary>
        public Dictionary<string, string> Licenses { get; } = new Dictionary<string, string>();

        public string SmsPassword { get; private set; }

        public DisDeviceService(string i_smsPassword, int i_port = 80, string i_host = "127.0.0.1") : base(i_port, i_host, "dsl/")
        {
            SmsPassword = i_smsPassword;
        }

        public InstalledApplicationType Add(string i_id, string i_version, string i_name, DslStatus i_status)
        {
            var app = new InstalledApplicationType { appDevInfo = new ApplicationDeviceInfoType { id = i_id, version = i_version, name = i_name, status = i_status, appType = Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl.MEAPApplicationCategoryType.Normal },
                licenseInfo = new LicenseAppDeviceInfoType { licenseReqd = true, licenseStatus = LicenseStatusType.Installed } };
            lock (Installed) Installed.Add(app);
            return app;
        }

        private InstalledApplicationType Find(string i_id)
        {
            lock (Installed) return Installed.FirstOrDefault(a => string.Equals(a.appDevInfo.id, i_id, StringComparison.OrdinalIgnoreCase));
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod == "GET" && ctx.Request.Url.AbsolutePath == "/dsl/device")
            {
                var device = new DeviceType { deviceId = "stand-in", version = ctx.Request.QueryString["version"], name = "DIS stand-in" };
                lock (Installed) device.installedApplication = Installed.ToArray();
                var text = new StringWriter();
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    new XmlSerializer(typeof(DeviceType)).Serialize(writer, device);
                SendXml(ctx, text.ToString());
                return;
            }
            if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath != "/dsl/esm")
            {
                ctx.Response.StatusCode = 404;
                return;
            }

            var request = new XmlDocument();
            request.Load(ctx.Request.InputStream);
            var op = request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            Func<string, string> arg = name => op[name, ESM_NS]?.InnerText;
            object result;
            switch (op.LocalName)
            {
                case "StartApp":
                case "StopApp":
                    var app = Find(arg("applicationId")) ?? throw new Exception("ApplicationNotFound");
                    app.appDevInfo.status = op.LocalName == "StartApp" ? DslStatus.Started : DslStatus.Installed;
                    result = op.LocalName == "StartApp" ? EsmStatus.Started : EsmStatus.Stopped;
                    break;
                case "InstallApplication":
                    result = Install(arg("applicationUrl"), arg("licenseUrl"), XmlConvert.ToBoolean(arg("start")));
                    break;
                case "UninstallApplication":
                    var removed = Find(arg("applicationId")) ?? throw new Exception("ApplicationNotFound");
                    lock (Installed) Installed.Remove(removed);
                    Licenses.TryGetValue(removed.appDevInfo.id, out var license);
                    result = license ?? string.Empty;
                    break;
                case "UpdateLicense":
                    Licenses[arg("applicationId")] = Download(arg("licenseUrl"));
                    result = null;
                    break;
                case "InstallNativeOptionPackage":
                    Download(arg("packageUrl"));
                    result = new[] { new InstallResult { name = "option", result = 0, detail = "" } };
                    break;
                case "GetMEAPApplicationInfo":
                    var info = Find(arg("applicationId"));
                    result = info != null && info.appDevInfo.version == arg("version") ? info.appDevInfo : null;
                    break;
                case "SetRawPassword":
                    if (arg("currentPassword") != SmsPassword)
                    {
                        SendXml(ctx, Fault("s:Client", "SecurityPolicyOperation-3"));
                        return;
                    }
                    var ok = arg("newPassword").Length >= 7;
                    if (ok) SmsPassword = arg("newPassword");
                    result = new SetRawPasswordResult { Result = ok, ErrorCode = ok ? new int[0] : new[] { 1 } };
                    break;
                default:
                    SendXml(ctx, Fault("s:Client", "unknown operation " + op.LocalName));
                    return;
            }
            SendXml(ctx, Reply(op.LocalName, result));
        }

        private bool Install(string i_applicationUrl, string i_licenseUrl, bool i_start)
        {
            var manifest = new Dictionary<string, string>();
            using (var zip = new ZipArchive(new MemoryStream(new WebClient().DownloadData(i_applicationUrl))))
            using (var reader = new StreamReader(zip.GetEntry("META-INF/MANIFEST.MF").Open()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) manifest[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            var id = manifest["Application-Id"];
            Licenses[id] = Download(i_licenseUrl);
            var old = Find(id);
            if (old != null) lock (Installed) Installed.Remove(old);
            Add(id, manifest["Bundle-Version"], manifest["Bundle-Name"], i_start ? DslStatus.Started : DslStatus.Installed);
            return true;
        }

        private static string Download(string i_url)
        {
            return new WebClient().DownloadString(i_url);
        }

        private static string Reply(string i_operation, object i_result)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                writer.WriteStartElement("s", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                writer.WriteStartElement(i_operation + "Response", ESM_NS);
                if (i_result != null)
                {
                    new XmlSerializer(i_result.GetType(), new XmlRootAttribute(i_operation + "Result") { Namespace = ESM_NS }).Serialize(writer, i_result);
                }
                writer.WriteEndDocument();
            }
            return text.ToString();
        }
    }
}
