/*
 * Backs up a device's certificates and keys. Execute downloads a DCM file through the base class,
 * restricted to the commands from GetTargetCommands. It checks the returned command list and file,
 * then decrypts and decompresses the file into TempDirectory. It decrypts the extracted XML with
 * Password and reads CA certificates and PKCS12 keys from it. It returns a Success result carrying
 * the exported certificates, packed keys and XML path, or a Failed result with one common error.
 * The downloaded file is deleted afterwards whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using DcmData = Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
    public class CertBackupSubtask : DcmSubTaskBase<CertBackupContent>
    {
        #region Constructor
        #endregion Constructor

        #region Constant
        // Certificate Category
        public const string DCM_COMMAND_CERT_CRL_MANAGEMENT_SETTINGS = @"cert_crl_management_settings";
        // Key Category
        public const string DCM_COMMAND_KEY_MANAGEMENT_SETTINGS = @"key_management_settings";
        #endregion Constant

        #region TEMP DIR/FILE
        public static string GetTempDirectory()
        {
            // Each call returns a new random path under the shared "renrilio-agent" folder, so
            // concurrent runs do not collide; the directory is not created here.
            return Path.Combine(Path.GetTempPath(), @"renrilio-agent", Path.GetRandomFileName());
        }
        /// <summary>
        /// Returns a fresh random path from GetTempDirectory; nothing is created, so the caller
        /// decides whether it becomes a file or a folder.
        /// </summary>
        public static string GetTempFile()
        {
            return GetTempDirectory();
        }
        #endregion TEMP DIR/FILE

        #region Property
        /// <summary>
        /// SendResults forwards to this callback; when it is null, nothing is sent.
        /// </summary>
        public Action<object, ElapsedEventArgs> ResultsSender { get; set;}
        public CommSettingsDTO CommSettings { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// GetCerts decompresses into this folder and resolves the XML path against it, so it must
        /// be set before Execute runs.
        /// </summary>
        public string TempDirectory { get; set; }
        #endregion Property

        #region override DcmSubTaskBase
        protected override long GetCommandCategory()
        {
            return 0L;
        }
        protected override CommSettingsDTO GetCommSettings()
        {
            return CommSettings;
        }
        protected override DevicePlatform GetDevicePlatform()
        {
            return Content.DevicePlatform;
        }
        protected override string GetPassword()
        {
            return Password;
        }
        /// <summary>
        /// These two commands select the certificate/CRL and key management settings that
        /// GetCaCerts and GetKeys later read from the decrypted XML.
        /// </summary>
        protected override List<string> GetTargetCommands()
        {
            return new List<string>() { DCM_COMMAND_CERT_CRL_MANAGEMENT_SETTINGS, DCM_COMMAND_KEY_MANAGEMENT_SETTINGS };
        }
        protected override void SendResults(object sender, ElapsedEventArgs e)
        {
            ResultsSender?.Invoke(sender, e);
        }
        #endregion ovrride DcmSubTaskBase

        #region
        protected override SubtaskResult Execute()
        {
            // Starting from an empty path means the finally block skips deletion when
            // DownloadDcmFile throws before assigning.
            var dcmfileInfo = Tuple.Create<string, List<string>>(string.Empty, new List<string>());
            try
            {
                dcmfileInfo = DownloadDcmFile(null);
                return Execute(dcmfileInfo);
            }
            finally
            {
                // The existence check is needed because GetCerts has already deleted the file's
                // whole folder by the time this runs.
                if (!string.IsNullOrEmpty(dcmfileInfo.Item1) && File.Exists(dcmfileInfo.Item1))
                {
                    File.Delete(dcmfileInfo.Item1);
                }
            }
        }
        /// <summary>
        /// Checks run in order: empty command list, then missing download, then XML decrypt
        /// failure. Each returns Failed with a single common error, and only passing all three
        /// gives Success.
        /// </summary>
        private SubtaskResult Execute(Tuple<string, List<string>> dcmfileInfo)
        {
            var subtaskResult = new SubtaskResultDTO();
            // all backup failed
            if (!dcmfileInfo.Item2.Any())
            {
                subtaskResult.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.BackUpNoSupportCommandErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }
            if (string.IsNullOrEmpty(dcmfileInfo.Item1) || !File.Exists(dcmfileInfo.Item1))
            {
                s_logger.Warn("Could not download DCM file from device.");
                subtaskResult.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.DcmBackUpFailErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }

            // An XML file that fails to decrypt gives null here, and the result is reported as
            // Failed.
            var certKeys = GetCerts(dcmfileInfo.Item1, out var dcmxmlfile);
            if (certKeys == null)
            {
                s_logger.Warn("Could not decrypt DCM XML file.");
                subtaskResult.AddCommonError(SubtaskErrorStatus.Unexpected, DcmSubtaskResultError.DcmBackUpFailErrorStr);
                return CreateResult(SubtaskResult.StatusCode.Failed, subtaskResult);
            }
            // Certificates are exported in DER form and materialized with ToArray, while Keys
            // stays a deferred Select that runs Pack when the result is enumerated.
            var ret = new CertBackupResult()
            {
                Certs = certKeys.Item1.Select(x509 => x509.Export(X509ContentType.Cert)).ToArray(),
                Keys = certKeys.Item2.Select(k => k.Pack()),
                DcmXmlPath = dcmxmlfile
            };
            subtaskResult.AddDetail(ret);

            return CreateResult(SubtaskResult.StatusCode.Success, subtaskResult);
        }
        /// <summary>
        /// Copies the task, subtask and target identifiers from DcmSubtask so each result matches
        /// its request.
        /// </summary>
        private SubtaskResult CreateResult(SubtaskResult.StatusCode status, object resultObj)
        {
            return new SubtaskResult()
            {
                TaskId = this.DcmSubtask.TaskId,
                SubtaskId = this.DcmSubtask.SubtaskId,
                Target = this.DcmSubtask.Target,
                Status = status,
                Result = resultObj
            };
        }

        private Tuple<IEnumerable<X509Certificate2>, IEnumerable<DcmPkcs12Key>> GetCerts(string dcmfile, out string dcmxmlfile)
        {
            try
            {
                // Decrypts the download with the password when it is encrypted, then decompresses
                // the tgz stream into TempDirectory; the returned entry name becomes the XML path.
                using (var filestream = File.OpenRead(dcmfile))
                using (var _stream = DcmDataProcessor.DecryptIfCrypted(filestream, GetPassword()))
                {
                    // dcm to dcmxml
                    var encfile = TgzFile.Decompress(_stream, TempDirectory, false);
                    dcmxmlfile = Path.Combine(TempDirectory, encfile);
                }
            }
            finally
            {
                // Recursively deletes the folder holding the download even if decompression
                // throws, so any other files in that folder go too; the extracted XML in
                // TempDirectory is kept.
                Directory.Delete(Path.GetDirectoryName(dcmfile), true);
            }
            var data = new DcmData.Decrypt.DcmXml(GetPassword());
            // dcmxmlfile already includes TempDirectory; Path.Combine returns a rooted second
            // argument unchanged, so with an absolute TempDirectory this yields the same path.
            var dcmxmldir = Path.GetDirectoryName(Path.Combine(TempDirectory, dcmxmlfile));
            var ret = data.DecryptDcmXmlFile(Path.Combine(TempDirectory, dcmxmlfile));
            // Any result other than Success returns null, which Execute reports as Failed.
            if (ret == DcmData.Decrypt.DcmXml.Result.Success)
            {
                return Tuple.Create(GetCaCerts(data, dcmxmldir), GetKeys(data, dcmxmldir));
            }
            return null;
        }
        private IEnumerable<X509Certificate2> GetCaCerts(DcmData.Decrypt.DcmXml dcm, string dcmxmldir)
        {
            return DcmData.DcmCertCrlManagementSettings.GetCerts(dcm.Xml, dcmxmldir);
        }
        private IEnumerable<DcmPkcs12Key> GetKeys(DcmData.Decrypt.DcmXml dcm, string dcmxmldir)
        {
            return DcmData.DcmKeyManagementSettings.GetKeys(dcm.Xml, dcmxmldir);
        }
        #endregion
    }
}
