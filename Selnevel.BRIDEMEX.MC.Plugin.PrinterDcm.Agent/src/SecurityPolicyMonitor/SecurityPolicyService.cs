/*
 * Reads and writes a printer's security policy settings as DCM files. Reading opens a DCM control
 * connection, gets a security token, downloads an export into a folder chosen by MAC address,
 * unpacks it, deserializes the XML with a random password, deletes the temporary files and cancels
 * the token. The other methods unpack, validate or upload such files on their own.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.SecurityPolicyMonitor
{
    public static class SecurityPolicyService
    {
        /// <summary>
        /// Sent as the only target when uploading, so an upload covers just this setting group.
        /// </summary>
        public const string DcmSetting = "security_policy_settings";

        public static DcmSecurityPolicySettingsV1 GetDcmSecurityPolicySettingsV1(IPAddress iPAddr, SnmpParameters snmpParams,
            Printer.Agent.Commons.Wls.WlsClientWrapper wlsClient, WLSCredential wLSCredential, DevicePlatform deviceModel, 
            List<string> targetCommands, PhysicalAddress macAddress)
        {
            var dcmControl = new DcmControlWrapper();
            dcmControl.CreateDcmControl(iPAddr, snmpParams, true);

            // XPT_SFP devices work without a token; on any other platform a missing token ends the
            // call with null before anything is downloaded.
            var securityToken = deviceModel == DevicePlatform.XPT_SFP
                                    ? null
                                    : DcmService.GetToken(wlsClient, iPAddr, wLSCredential, snmpParams);
            if (securityToken == null && deviceModel != DevicePlatform.XPT_SFP)
                return null;

            var dcmFileFolderPath = DcmService.GetExportFolder(macAddress);
            // The same 32-character password goes to the download and later to deserialization, so
            // the exported file can be read back with it.
            var password = DcmService.RandomString(32);

            using (var clientWrapper = new DcmClientWrapper(deviceModel, dcmControl.EndPointInfo, securityToken, Device.WlsCredentialToDto(wLSCredential), wlsClient))
            {
                var downloadedRecord = DcmService.DownloadDcmFile(clientWrapper, password, dcmFileFolderPath, targetCommands,
                                                                  new List<string>());

                // Item2 of the result is the extracted XML path, which is parsed next; Item1 is
                // the extraction folder, which is deleted together with the archive.
                var tarDecompressedRecord = TgzFile.Decompress(downloadedRecord.Item1, dcmFileFolderPath);
                var result = GetDcmSecurityPolicyFromFile(tarDecompressedRecord.Item2, password, deviceModel);
                RemoveTmpData(downloadedRecord.Item1, tarDecompressedRecord.Item1);

                // The token is cancelled only after the settings have been read and the temporary
                // files removed.
                DcmService.CancelToken(wlsClient, securityToken);
 
                return result;
            }
        }

        public static Tuple<string, string> Decompress(string tgzFile, PhysicalAddress macAddress)
        {
            var dcmFileFolderPath = DcmService.GetExportFolder(macAddress);
            return TgzFile.Decompress(tgzFile, dcmFileFolderPath);
        }

        public static DcmSecurityPolicySettingsV1 GetDcmSecurityPolicyFromFile(string dcmXmlFilePath, string password, DevicePlatform deviceModel)
        {
            using (var fileStream = new FileStream(dcmXmlFilePath, FileMode.Open))
            {
                DcmSecurityPolicySettingsV1 dcmSecurityPolicySettings;
                // NCA files get their own type; every other platform is first read as the XPT
                // layout.
                if (deviceModel == DevicePlatform.NCA)
                {
                    dcmSecurityPolicySettings = DcmRoot.DeserializeNca<DcmSettingsV1NCA>(fileStream, password, true);
                }
                else
                {
                    dcmSecurityPolicySettings = DcmRoot.Deserialize<DcmSettingsV1XPT>(fileStream, password);

                    // An empty SecurityPolicyChangedCount is treated as the Gen 2 layout, so the
                    // file is read again with the Gen 2 type.
                    if (((DcmElement)((DcmSettingsV1XPT)dcmSecurityPolicySettings).dcmSettings.SecurityPolicyChangedCount).Text == null) //Gen 2.
                    {
                        // The first deserialization has consumed the stream, so it is rewound
                        // before the second read.
                        fileStream.Position = 0;
                        dcmSecurityPolicySettings = DcmRoot.Deserialize<DcmSettingsV1XPTGen2>(fileStream, password);
                    }
                }
                return dcmSecurityPolicySettings;
            }
        }

        public static bool ValidateSecurityPolicyFile(string dcmXmlFilePath, DevicePlatform deviceModel)
        {
            // Only NCA gets a separate check; every other platform, Gen 2 included, is validated
            // against the XPT type.
            return deviceModel == DevicePlatform.NCA ? DcmSecurityPolicyDataValidator.ValidateXmlFile<DcmSettingsV1NCA>(dcmXmlFilePath)
                                                     : DcmSecurityPolicyDataValidator.ValidateXmlFile<DcmSettingsV1XPT>(dcmXmlFilePath);
        }

        public static DcmJobStatusAndResult SetDcmSecurityPolicy(DcmClientWrapper clientWrapper, string password, string dcmFilePath)
        {
            // The whole file is read into memory and uploaded with the caller's password.
            var dcmFileContent = File.ReadAllBytes(dcmFilePath);
            return DcmService.UploadDcmFile(clientWrapper, password, dcmFileContent, new List<string> { DcmSetting });            
        }

        private static void RemoveTmpData(string tgzFilePath, string tgzFileFolder)
        {
            File.Delete(tgzFilePath);
            var directory = new DirectoryInfo(tgzFileFolder);
            // A recursive delete, so the extraction folder goes with everything in it.
            directory.Delete(true);
        }
    }
}
