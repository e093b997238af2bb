// Stands in for the printer's DCM (device configuration management) web service, SOAP 1.1 at
// /active/DCM. An HttpListener on 127.0.0.1 reads each request (text/xml, or SOAP with
// Attachments as multipart/related) and answers from what the client sent: exportDataA opens a
// job over the requested DCM command IDs, getState reports the job with one result per command,
// getExportData sends the exported DCM file back as a SwA attachment (multipart/related),
// getDCMVersion and getSupportDCMCommandIDList report the device's version and commands;
// importDataA keeps the DCM file of its SwA attachment with its password (Imports) and opens a job.
// Once the device holds settings (Settings, Files), an export is its dcm.xml and files as the device
// archive (tgz encrypted with AES-GCM under a PBKDF2 key of the export password, MANIFEST.MF, zip;
// written with Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons's DCM classes; the bare tgz when the request names no COMPRESSION_CRYPT option),
// and an import that opens with its password replaces them. dcm.xml is an XPT device's: the root in
// the DCM namespace, dcm_settings with the encrypted export password and the job's supported commands
// as target_groups, the settings, and, when the job names security_policy_settings, the security
// policy (SecurityPolicy) encrypted with the export password as DcmSettingsV1XPT serializes it; an
// import's security_policy_settings becomes the SecurityPolicy. DcmXml, when set, writes the whole
// dcm.xml for the export password.
namespace Stubs.DcmDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Security.Cryptography;
    using System.Xml.Linq;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

    public sealed class DcmDeviceService : IDisposable
    {
        private static readonly XNamespace NS_DCM = "http://www.selnevel.com/ns/active/DCM";
        private static readonly XNamespace NS_XML = DcmRoot.ns;
        private const string NS_SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string BOUNDARY = "dcm_stub_boundary";

        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<string[]> m_jobs = new List<string[]>();
        private readonly Dictionary<int, Tuple<string, bool>> m_exports = new Dictionary<int, Tuple<string, bool>>();

        /// <summary>The device's dcm.xml written for an export password.</summary>
        public Func<string, string> DcmXml { get; set; }

        /// <summary>The settings elements of the device's dcm.xml (besides dcm_settings); null: exports list the commands only.</summary>
        public string Settings { get; set; }

        /// <summary>The device's security policy (security_policy_settings of its dcm.xml); null: none.</summary>
        public SecurityPolicyBase SecurityPolicy { get; set; }

        /// <summary>Files beside dcm.xml (e.g. CA_CERT_REGIST_FILE.ZIP) by name.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>Commands the device supports.</summary>
        public string[] SupportedCommands { get; set; } = { "address_book_settings", "security_policy_settings", "key_management_settings", "cert_crl_management_settings" };

        /// <summary>Each imported DCM file with the password it came with.</summary>
        public List<Tuple<string, byte[]>> Imports { get; } = new List<Tuple<string, byte[]>>();

        /// <summary>Base URL of the DCM service, e.g. http://127.0.0.1:80/active/DCM</summary>
        public string Url { get; }

        public DcmDeviceService(int i_port, string i_host = "127.0.0.1")
        {
            Url = $"http://{i_host}:{i_port}/active/DCM";
            m_listener.Prefixes.Add(Url + "/");
            m_listener.Start();
            m_listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult i_ar)
        {
            HttpListenerContext ctx;
            try { ctx = m_listener.EndGetContext(i_ar); m_listener.BeginGetContext(OnContext, null); }
            catch { return; }
            try { Answer(ctx); }
            catch (Exception ex) { Write(ctx.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.ToString())); }
        }

        private void Answer(HttpListenerContext i_ctx)
        {
            byte[] body;
            using (var ms = new MemoryStream()) { i_ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string text = Encoding.UTF8.GetString(body);
            // With an attachment the SOAP envelope is the first MIME part; take the envelope element alone.
            int tag = text.IndexOf(":Envelope", StringComparison.Ordinal);
            int start = text.LastIndexOf('<', tag);
            string close = "</" + text.Substring(start + 1, tag - start - 1) + ":Envelope>";
            int end = text.IndexOf(close, tag, StringComparison.Ordinal) + close.Length;
            XElement op = XElement.Parse(text.Substring(start, end - start)).Element(XName.Get("Body", NS_SOAP)).Elements().First();
            XElement reply = new XElement(NS_DCM + (op.Name.LocalName + "Response"));
            byte[] attachment = null;
            switch (op.Name.LocalName)
            {
                case "getDCMVersion":
                    reply.Add(new XElement(NS_DCM + "DCMVersion", "1.0"));
                    break;
                case "getSupportDCMCommandIDList":
                    reply.Add(new XElement(NS_DCM + "DCMCommandIDList", SupportedCommands.Select(c => new XElement(NS_DCM + "DCMCommandID", c))));
                    break;
                case "exportDataA":
                    if (string.IsNullOrEmpty((string)op.Element(NS_DCM + "password")))
                    {
                        Fault(i_ctx.Response, "password is required");
                        return;
                    }
                    lock (m_jobs) { m_jobs.Add(op.Element(NS_DCM + "DCMCommandIDList").Elements(NS_DCM + "DCMCommandID").Select(e => e.Value).ToArray()); reply.Add(new XElement(NS_DCM + "jobNumber", m_jobs.Count)); m_exports[m_jobs.Count] = Tuple.Create((string)op.Element(NS_DCM + "password"), op.Descendants(NS_DCM + "option").Any(o => o.Value.StartsWith("COMPRESSION_CRYPT"))); }
                    break;
                case "importDataA":
                    lock (m_jobs)
                    {
                        Imports.Add(Tuple.Create((string)op.Element(NS_DCM + "password"), Attachment(i_ctx.Request.ContentType, body)));
                        Import(Imports.Last().Item1, Imports.Last().Item2);
                        m_jobs.Add(op.Element(NS_DCM + "DCMCommandIDList").Elements(NS_DCM + "DCMCommandID").Select(e => e.Value).ToArray());
                        reply.Add(new XElement(NS_DCM + "jobNumber", m_jobs.Count));
                    }
                    break;
                case "getState":
                    string[] commands = Job(op);
                    reply.Add(new XElement(NS_DCM + "status",
                        new XElement(NS_DCM + "jobStatus", "normalEnd"),
                        commands.Select(c => new XElement(NS_DCM + "eachSettingsStatus", new XAttribute("CmdID", c), SupportedCommands.Contains(c) ? "complete" : "notSupported")),
                        new XElement(NS_DCM + "settingsReflectionStatus", 0)));
                    break;
                case "getExportData":
                    string cid = "dcmexport@127.0.0.1";
                    attachment = Settings != null || DcmXml != null ? Archive(m_exports[(int)op.Element(NS_DCM + "jobNumber")], Job(op))
                        : Encoding.UTF8.GetBytes(new XElement("DCMData", Job(op).Select(c => new XElement("Command", new XAttribute("ID", c)))).ToString());
                    reply.Add(new XElement(NS_DCM + "DCMFile", new XAttribute("href", "cid:" + cid)));
                    break;
                default:
                    Fault(i_ctx.Response, "unknown operation " + op.Name.LocalName);
                    return;
            }
            byte[] soap = Encoding.UTF8.GetBytes(Envelope(reply.ToString()));
            if (attachment == null)
            {
                Write(i_ctx.Response, 200, "text/xml; charset=UTF-8", soap);
                return;
            }
            using (var ms = new MemoryStream())
            {
                Action<string> put = s => { byte[] b = Encoding.ASCII.GetBytes(s); ms.Write(b, 0, b.Length); };
                put($"--{BOUNDARY}\r\nContent-Type: text/xml; charset=UTF-8\r\nContent-Transfer-Encoding: binary\r\nContent-ID: <root@127.0.0.1>\r\n\r\n");
                ms.Write(soap, 0, soap.Length);
                put($"\r\n--{BOUNDARY}\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\nContent-ID: <dcmexport@127.0.0.1>\r\n\r\n");
                ms.Write(attachment, 0, attachment.Length);
                put($"\r\n--{BOUNDARY}--\r\n");
                Write(i_ctx.Response, 200, $"Multipart/Related; boundary=\"{BOUNDARY}\"; start=\"<root@127.0.0.1>\"; type=\"text/xml\"", ms.ToArray());
            }
        }

        /// <summary>The device's settings as its archive, encrypted with the export password.</summary>
        private byte[] Archive(Tuple<string, bool> i_export, string[] i_commands)
        {
            string i_password = i_export.Item1;
            var pw = new DcmCryptableStringElement { XmlValue = i_password };
            pw.Encrypt(Crypt.GetKey(i_password), false);
            string policy = "";
            if (SecurityPolicy != null && i_commands.Contains("security_policy_settings"))
            {
                var xpt = new DcmSettingsV1XPT();
                xpt.FromSecurityPolicy(SecurityPolicy);
                policy = XElement.Parse(xpt.Serialize(i_password)).Element(NS_XML + "security_policy_settings").ToString();
            }
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "src", "dcm"));
            File.WriteAllText(Path.Combine(dir, "src", "dcm", "dcm.xml"), DcmXml?.Invoke(i_password) ?? $"<device_configuration xmlns=\"{NS_XML}\"><dcm_settings><password type=\"crypt_string\">{pw.Text}</password>"
                + $"<target_groups>{string.Join(",", i_commands.Where(SupportedCommands.Contains))}</target_groups></dcm_settings>{Settings}{policy}</device_configuration>");
            foreach (var file in Files)
                File.WriteAllBytes(Path.Combine(dir, "src", "dcm", file.Key), file.Value);
            byte[] tgz = File.ReadAllBytes(TgzFile.Compress(Path.Combine(dir, "src"), "data.tgz"));
            if (!i_export.Item2)
            {
                Directory.Delete(dir, true);
                return tgz;
            }
            byte[] salt = new byte[16];
            RandomNumberGenerator.Create().GetBytes(salt);
            byte[] enc = DcmEncryption.EncryptByte_AESGCM(PBKDF2.GetBytes(i_password, salt, 1000, 32), tgz, out var iv, out var tag);
            Directory.CreateDirectory(Path.Combine(dir, "zip"));
            File.WriteAllBytes(Path.Combine(dir, "zip", "data.enc"), enc);
            new DcmManifestInfo { Version = "03.00", FileType = "dcm", Digest = DcmElement.ToHexString(SHA256.Create().ComputeHash(tgz)),
                Salt = DcmElement.ToHexString(salt), Iv = DcmElement.ToHexString(iv), Tag = DcmElement.ToHexString(tag) }.CreateManifestFile(Path.Combine(dir, "zip", "MANIFEST.MF"));
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(dir, "data.dcm"), Path.Combine(dir, "zip"), false, null);
            byte[] archive = File.ReadAllBytes(Path.Combine(dir, "data.dcm"));
            Directory.Delete(dir, true);
            return archive;
        }

        /// <summary>An imported archive that opens with its password replaces the device's settings and files.</summary>
        private void Import(string i_password, byte[] i_data)
        {
            if (Settings == null)
                return;
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                string xml = Path.Combine(dir, TgzFile.Decompress(DcmDataProcessor.DecryptIfCrypted(new MemoryStream(i_data), i_password), dir, false));
                XElement root = XElement.Load(xml);
                if (root.Element(NS_XML + "security_policy_settings") != null)
                    SecurityPolicy = DcmRoot.Deserialize<DcmSettingsV1XPT>(File.ReadAllText(xml), i_password).ToSecurityPolicy();
                Settings = string.Concat(root.Elements().Where(e => e.Name.LocalName != "dcm_settings" && e.Name != NS_XML + "security_policy_settings"));
                Files.Clear();
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(xml)).Where(f => f != xml))
                    Files[Path.GetFileName(file)] = File.ReadAllBytes(file);
            }
            finally
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        /// <summary>The second MIME part of a multipart/related body (the first is the envelope).</summary>
        private static byte[] Attachment(string i_contentType, byte[] i_body)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            string boundary = "--" + i_contentType.Split(';').Select(p => p.Trim()).First(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)).Substring(9).Trim('"');
            string part = latin1.GetString(i_body).Split(new[] { boundary }, StringSplitOptions.None)[2];
            part = part.Substring(part.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4);
            return latin1.GetBytes(part.EndsWith("\r\n") ? part.Substring(0, part.Length - 2) : part);
        }

        private string[] Job(XElement i_op)
        {
            int jobNumber = (int)i_op.Element(NS_DCM + "jobNumber");
            lock (m_jobs) { return m_jobs[jobNumber - 1]; }
        }

        private static string Envelope(string i_body)
        {
            return $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><s:Envelope xmlns:s=\"{NS_SOAP}\"><s:Body>{i_body}</s:Body></s:Envelope>";
        }

        private static void Fault(HttpListenerResponse i_response, string i_message)
        {
            string fault = $"<s:Fault><faultcode>s:Client</faultcode><faultstring>{i_message}</faultstring><detail><ns10:error xmlns:ns10=\"{NS_DCM}\">{i_message}</ns10:error></detail></s:Fault>";
            Write(i_response, 500, "text/xml; charset=UTF-8", Encoding.UTF8.GetBytes(Envelope(fault)));
        }

        private static void Write(HttpListenerResponse i_response, int i_status, string i_contentType, byte[] i_body)
        {
            i_response.StatusCode = i_status;
            i_response.ContentType = i_contentType;
            i_response.ContentLength64 = i_body.Length;
            i_response.OutputStream.Write(i_body, 0, i_body.Length);
            i_response.Close();
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
