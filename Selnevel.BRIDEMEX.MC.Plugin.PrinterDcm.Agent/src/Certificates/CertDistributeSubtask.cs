/*
 * Pushes requested certificate and key changes to a printer device and applies them. Execute first
 * runs a backup subtask that fetches the device's current certificates, keys and DCM XML into
 * TempDirectory, then diffs them against the requested adds and deletes. It rewrites the
 * certificate zip and key entries referenced by that XML, packs all of TempDirectory into a tgz,
 * and uploads it. Depending on the reported reflection status, it then runs a dynamic update or
 * reboots and confirms. TempDirectory is shared by the backup subtask, the edits and the
 * packaging, and it is removed when Execute ends; progress is pushed through ResultsSender between
 * stages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DcmDataDistribute;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
using SubtaskResult = Selnevel.BRIDEMEX.MC.Agent.Task.SubtaskResult;
using Subtask = Selnevel.BRIDEMEX.MC.Agent.Task.Subtask;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
    public class CertDistributeSubtask : DcmSubTaskBase<CertDistributeContent>
    {
        /// <summary>
        /// Polling period (30 s) and overall limit (10 min), both in milliseconds, passed to the
        /// reboot confirmer.
        /// </summary>
        readonly int RebootConfirmPeriod = 30 * 1000;
        readonly int RebootConfirmTimeout = 10 * 60 * 1000;

        /// <summary>
        /// Also handed to the backup subtask, so both subtasks report progress through the same
        /// callback.
        /// </summary>
        public Action<object, ElapsedEventArgs> ResultsSender { get; set; }
        public CommSettingsDTO CommSettings { get; set; } 
        public string Password { get; set; }
        public string TempDirectory { get; set; }

        protected override long GetCommandCategory() => 0;
        protected override CommSettingsDTO GetCommSettings() => CommSettings;
        protected override DevicePlatform GetDevicePlatform() => Content.DevicePlatform;
        protected override string GetPassword() => Password;
        protected override List<string> GetTargetCommands() => new List<string> { "cert_crl_management_settings" };
        protected override void SendResults(object sender, ElapsedEventArgs e) => ResultsSender?.Invoke(sender, e);

        protected override SubtaskResult Execute()
        {
            // TempDirectory must be set before Execute runs; the finally block deletes it
            // recursively on every path, including early returns and exceptions.
            Directory.CreateDirectory(TempDirectory);
            SubtaskResultDTO subtaskResultDto = new SubtaskResultDTO();
            try
            {
                SendResults(null, null);
                SubtaskResult subtaskResult;
                CertBackupResult getResult;
                // A failed backup is returned unchanged, already carrying this subtask's ids.
                if (!TryGetCerts(out subtaskResult, out getResult))
                    return subtaskResult;

                CertsList certsList = CreateCertsToDeliver(getResult.Certs, getResult.Keys);
                // The detail records the full device lists and the requested changes, as exported
                // certificate bytes and packed keys.
                var resultDetail = new CertDistributeResult
                {
                    Certs = certsList.Certs.Select(x => x.Export(X509ContentType.Cert)),
                    Adds = certsList.Adds.Select(x => x.Export(X509ContentType.Cert)),
                    Dels = certsList.Dels.Select(x => x.Export(X509ContentType.Cert)),
                    Keys = certsList.Keys.Select(x => x.Pack()),
                    AddKeys = certsList.AddKeys.Select(x => x.Pack()),
                    DelKeys = certsList.DelKeys.Select(x => x.Pack()),
                };
                subtaskResultDto.AddDetail(resultDetail);
                // With no certificate or key changes at all, this returns success without editing
                // files or contacting the device.
                if (!certsList.Adds.Any() && !certsList.Dels.Any() && !certsList.AddKeys.Any() && !certsList.DelKeys.Any())
                    return CreateResult(SubtaskResult.StatusCode.Success, subtaskResultDto);

                // Each editor decrypts the XML, changes it, then re-encrypts and saves it, so the
                // key step reads the file the certificate step saved. A true flag (no changes in
                // that category) removes the node instead of rewriting it.
                CreateCertsZipFile(getResult.DcmXmlPath, certsList.Certs, !certsList.Adds.Any() && !certsList.Dels.Any());
                if (!CreateKeyNodes(getResult.DcmXmlPath, certsList.Keys, !certsList.AddKeys.Any() && !certsList.DelKeys.Any()))
                {
                    subtaskResultDto.AddCommonError(SubtaskErrorStatus.Unexpected,
                        DcmSubtaskResultError.KeysDeviceHasSameUsageErrorStr);
                    return CreateResult(SubtaskResult.StatusCode.Failed, subtaskResultDto);
                }
                // Packages whatever is left in TempDirectory, including the edited XML, the zip
                // and the key files.
                var zipData = CreateDcmData();

                SendResults(null, null);
                var jobResult = DeliverCerts(zipData);
                SendResults(null, null);
                if (!RebootDevice(jobResult.SettingsReflectionStatus))
                {
                    subtaskResultDto.AddCommonError(SubtaskErrorStatus.Unexpected,
                        DcmSubtaskResultError.DeviceRebootErrorStr);
                    return CreateResult(SubtaskResult.StatusCode.Failed, subtaskResultDto);
                }

                return CreateResult(SubtaskResult.StatusCode.Success, subtaskResultDto);
            }
            finally
            {
                Directory.Delete(TempDirectory, true);
            }
        }

        /// <summary>
        /// Returns false without saving when key usages collide, leaving the XML file as the
        /// certificate step saved it. Otherwise it either removes the key node or writes every key
        /// as a password-protected PFX next to the XML.
        /// </summary>
        private bool CreateKeyNodes(string dcmxmlpath, IEnumerable<DcmPkcs12Key> keys, bool removeNode)
        {
            string password = GetPassword();
            string dcmpath = Path.GetDirectoryName(dcmxmlpath);

            var decrypt = new DcmXml(password);
            decrypt.DecryptDcmXmlFile(dcmxmlpath);

            if (removeNode)
            {
                DcmKeyManagementSettings.RemoveNode(decrypt.Xml, Path.GetDirectoryName(dcmxmlpath));
            }
            else
            {
                var defaultKeyUsage = DcmKeyManagementSettings.GetDefaultKeyUsage(decrypt.Xml);

                var keysCount = keys.Count();
                // Usage values are bit flags: no key may share a bit with the default key's usage
                // or with any other key. For example, usages 0x1 and 0x3 share bit 0x1, so the
                // check fails.
                for (int i = 0; i < keysCount; i++)
                {
                    var currKey = keys.ElementAt(i);
                    if ((currKey.Usage & defaultKeyUsage) != 0)
                        return false;
                    for (int j = i + 1; j < keysCount; j++)
                    {
                        if ((currKey.Usage & keys.ElementAt(j).Usage) != 0)
                            return false;
                    }
                }

                // The default key element is set up before the numbered keys are added.
                DcmKeyManagementSettings.SetupDeviceDefaultKeyXmlElement(decrypt.Xml, dcmpath);
                for (int i = 0; i < keys.Count(); i++)
                {
                    var currKey = keys.ElementAt(i);
                    // Keys are numbered from 1; AddKey returns the file name, relative to the
                    // XML's directory, that the PFX must be written to.
                    var fileName = DcmKeyManagementSettings.AddKey(decrypt.Xml, i + 1, currKey.Name, password, currKey.Usage);
                    var x509 = new X509Certificate2();
                    // Exportable is needed so the PFX export can include the private key.
                    x509 = new X509Certificate2(currKey.X509, currKey.Export, X509KeyStorageFlags.Exportable); // the constructor: Mono refuses Import
                    File.WriteAllBytes(Path.Combine(dcmpath, fileName), x509.Export(X509ContentType.Pfx, password));
                }

            }

            decrypt.EncryptXml();
            SaveDcmXml(dcmxmlpath, decrypt.Xml);
            return true;
        }

        /// <summary>
        /// Copies task, subtask and target identity from the current subtask so results map back to
        /// it.
        /// </summary>
        private SubtaskResult CreateResult(SubtaskResult.StatusCode status, object resultObj)
        {
            return new SubtaskResult
            {
                TaskId = DcmSubtask.TaskId,
                SubtaskId = DcmSubtask.SubtaskId,
                Target = DcmSubtask.Target,
                Status = status,
                Result = resultObj,
            };
        }

        /// <summary>
        /// Runs a CertBackupSubtask synchronously, using a stub Subtask with this subtask's
        /// identity and content holding only the platform. The result is rewrapped with this
        /// subtask's ids. Only on success is its Detail JSON deserialized into the certificates,
        /// keys and XML path that Execute works on.
        /// </summary>
        internal bool TryGetCerts(out SubtaskResult subtaskResult, out CertBackupResult getResult)
        {
            var subtaskContent = new CertBackupContent { DevicePlatform = GetDevicePlatform() };
            var subtask = new CertBackupSubtask
            {
                CommSettings = GetCommSettings(),
                TempDirectory = TempDirectory,
                Password = GetPassword(),
                ResultsSender = ResultsSender,
            };
            var subtaskstub = new Subtask(DcmSubtask.TaskId, DcmSubtask.SubtaskId, DcmSubtask.Name, DcmSubtask.Target,
                subtaskContent, DcmSubtask.Status);
            var taskresult = subtask.Go(subtaskstub);
            subtaskResult = new SubtaskResult
            {
                TaskId = DcmSubtask.TaskId,
                SubtaskId = DcmSubtask.SubtaskId,
                Target = DcmSubtask.Target,
                Status = taskresult.Status,
                Result = taskresult.Result,
            };

            if (taskresult.Status != SubtaskResult.StatusCode.Success)
            {
                getResult = null;
                return false;
            }

            // On success the result is expected to be a SubtaskResultDTO whose Detail is
            // CertBackupResult JSON.
            SubtaskResultDTO resultstub = taskresult.Result as SubtaskResultDTO;
            getResult = JsonConvert.DeserializeObject<CertBackupResult>(resultstub.Detail);
            return true;
        }

        private DcmJobStatusAndResult DeliverCerts(byte[] dcmData)
        {
            // Only NEXUS devices get target commands derived from the package; every other
            // platform uploads with null.
            var nexusTargetCommands = DeviceModel == DevicePlatform.NEXUS
                ? DcmDataDistributeSubTask.GetNexusTargetCommands(dcmData)
                : null;
            return UploadDcmFile(dcmData, nexusTargetCommands);
        }

        private X509Certificate2 MakeX509(byte[] rawData)
        {
            var x509 = new X509Certificate2();
            x509 = new X509Certificate2(rawData);
            return x509;
        }

        /// <summary>
        /// Wraps device and requested material in one CertsList. Execute treats the MakeDiffs
        /// result's Certs and Keys as the full sets to write, and its Adds, Dels, AddKeys and
        /// DelKeys only as signs that something changed.
        /// </summary>
        private CertsList CreateCertsToDeliver(IEnumerable<byte[]> certs, IEnumerable<byte[]> keys)
        {
            var deviceCerts = from cert in certs
                              select MakeX509(cert);
            var specifiedAdds = from cert in Content.Adds
                                select MakeX509(cert);
            var specifiedDels = from cert in Content.Dels
                                select MakeX509(cert);

            var dekeys = from key in keys
                         select new DcmPkcs12Key(key);

            var specifiedAddKeys = from key in Content.AddKeys
                                   select new DcmPkcs12Key(key);
            var specifiedDelKeys = from key in Content.DelKeys
                                   select new DcmPkcs12Key(key);

            var cert_list = new CertsList()
            {
                Certs = deviceCerts,
                Adds = specifiedAdds,
                Dels = specifiedDels,
                Keys = dekeys,
                AddKeys = specifiedAddKeys,
                DelKeys = specifiedDelKeys,
            };
            return cert_list.MakeDiffs();
        }

        /// <summary>
        /// The zip path is the text of the CA cert regist element, resolved against the XML file's
        /// directory.
        /// </summary>
        private void CreateCertsZipFile(string dcmxmlpath, IEnumerable<X509Certificate2> certs, bool removeNode)
        {
            var decrypt = new DcmXml(GetPassword());
            decrypt.DecryptDcmXmlFile(dcmxmlpath);

            if (removeNode)
            {
                DcmCertCrlManagementSettings.RemoveNode(decrypt.Xml, Path.GetDirectoryName(dcmxmlpath));
            }
            else
            {
                var registxml = DcmCertCrlManagementSettings.GetCaCertRegistFileXmlElement(decrypt.Xml);
                string ziprelative = registxml.InnerText;
                string zippath = Path.Combine(Path.GetDirectoryName(dcmxmlpath), ziprelative);

                // Certificates are staged as cert0.cer, cert1.cer and so on, in DER form, in a
                // random subfolder of TempDirectory.
                string tempdir = Path.Combine(TempDirectory, Path.GetRandomFileName());
                Directory.CreateDirectory(tempdir);
                for (int i = 0, certsCount = certs.Count(); i < certsCount; i++)
                {
                    var cert = certs.ElementAt(i);
                    File.WriteAllBytes(Path.Combine(tempdir, $"cert{i}.cer"), cert.Export(X509ContentType.Cert));
                }

                // ZipFile.CreateFromDirectory fails if the target exists, so the old zip is
                // deleted first.
                File.Delete(zippath);
                ZipFile.CreateFromDirectory(tempdir, zippath);
                // Removing the staging folder keeps loose .cer files out of the tgz that
                // CreateDcmData builds from TempDirectory.
                Directory.Delete(tempdir, true);
            }

            decrypt.EncryptXml();
            SaveDcmXml(dcmxmlpath, decrypt.Xml);
        }

        /// <summary>
        /// Nodes added to the XML can end up in the empty namespace with xmlns="". Each such
        /// descendant takes its parent's namespace, in document order, so nested ones inherit an
        /// already-fixed parent. For example, b with xmlns="" under a in urn:x becomes b in urn:x.
        /// </summary>
        private void SaveDcmXml(string dcmxmlpath, XmlDocument doc)
        {
            try
            {
                XDocument xDoc = XDocument.Parse(doc.InnerXml);
                var elements = from node in xDoc.Root.Descendants()
                               where node.Name.NamespaceName == ""
                               select node;

                foreach (var node in elements)
                {
                    node.Attributes("xmlns").Remove();
                    node.Name = node.Parent.Name.Namespace + node.Name.LocalName;
                }

                File.WriteAllText(dcmxmlpath, xDoc.ToString());
            }
            catch
            {
                // If reparsing or renaming throws, the raw XML is written with its xmlns=""
                // attributes stripped textually.
                File.WriteAllText(dcmxmlpath, doc.InnerXml.Replace(@" xmlns=""""", ""));
            }
        }

        private byte[] CreateDcmData()
        {
            var filename = default(string);
            try
            {
                // The archive gets a random name and is always deleted after its bytes are read,
                // whether or not reading succeeds.
                filename = TgzFile.Compress(TempDirectory, Path.GetRandomFileName());
                return File.ReadAllBytes(filename);
            }
            finally
            {
                if (null != filename && File.Exists(filename))
                    File.Delete(filename);
            }
        }

        private bool RebootDevice(ushort settingsReflectionStatus)
        {
            var DCM_SETTINGS_REFLECTION_STATUS_APPLIED_NO_REBOOT = 2;
            var DCM_SETTINGS_REFLECTION_STATUS_APPLIED_REBOOT = 3;
            // Status 2 means the settings were applied without a reboot, so only a dynamic update
            // runs. Any status other than 2 or 3 also counts as success with no further action.
            if (settingsReflectionStatus == DCM_SETTINGS_REFLECTION_STATUS_APPLIED_NO_REBOOT)
            {
                ExecuteDynamicUpdate();
                return true;
            }
            else if (settingsReflectionStatus != DCM_SETTINGS_REFLECTION_STATUS_APPLIED_REBOOT)
            {
                return true;
            }

            bool ret = false;
            // The confirmer is built before the reboot command is sent.
            var confirmer = new DeviceRebootConfirmer(IPAddr, SnmpParams, default(Guid));
            try
            {
                // Exceptions from Reboot are swallowed, leaving ret false, so RebootDevice reports
                // failure without confirming.
                ret = Reboot();
            }
            catch { }

            if (ret)
                ret = confirmer.Confirm(RebootConfirmPeriod, RebootConfirmTimeout);

            return ret;
        }
    }
}
