using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using wls = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using System.IO;
using NLog;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm.Data;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons
{
    /// <summary>
    /// Define Dcm Service
    /// </summary>
    public sealed class DcmService
    {
        /// <summary>
        /// Nexus Web Service Name
        /// </summary>
        private const string NEXUS_WEB_SERVICE_NAME = "DCM-N";

        /// <summary>
        /// Xpt Sfp Web Service Name
        /// </summary>
        private const string XPT_SFP_WEB_SERVICE_NAME = "DCM-S";

        /// <summary>
        /// Nca Or Nada Web Service Name
        /// </summary>
        private const string NCA_OR_NADA_WEB_SERVICE_NAME = "DCM";

        private const string SERVER_ERROR = "Server Error";

        internal static readonly string[] TmpFolder = new string[] { "app_data", "dcm" };

        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        private static string[] seeds = new string[] { "ABCDEFGHIJKLMNOPQRSTUVWXYZ", "01234567890", "abcdefghijklmnopqrstuvwxyz", "!@#$%&*_=-" };

        /// <summary>
        /// Nca and Sfp devices use port 8000; every other platform, including NoDcmEndpoint, uses
        /// 80.
        /// </summary>
        public static readonly Func<DevicePlatform, int> Port = (devModel) =>
        {
            switch (devModel)
            {
                case DevicePlatform.NCA:
                case DevicePlatform.XPT_SFP:
                    return 8000;
                default:
                    return 80;
            }
        };

        /// <summary>
        /// Get device type
        /// </summary>
        /// <param name="dcmEndPoint">the available dcm service url</param>
        /// <param name="hasSds">has Sds.</param>
        /// <returns>device model type</returns>
        public static DevicePlatform GetDeviceType(EndPointInfo dcmEndPoint, bool hasSds)
        {
            if (dcmEndPoint == null)
            {
                return DevicePlatform.UNKNOWN;
            }

            // Order matters. "DCM-N" and "DCM-S" both contain "DCM", so the specific names must be
            // tested before the generic one. The match is case-sensitive.
            if (dcmEndPoint.Url.Contains(NEXUS_WEB_SERVICE_NAME))
            {
                return DevicePlatform.NEXUS;
            }
            else if (dcmEndPoint.Url.Contains(XPT_SFP_WEB_SERVICE_NAME))
            {
                return DevicePlatform.XPT_SFP;
            }
            else if (dcmEndPoint.Url.Contains(NCA_OR_NADA_WEB_SERVICE_NAME))
            {
                // The generic "DCM" service is shared by two platforms; only hasSds tells them
                // apart.
                return hasSds ? DevicePlatform.NCA : DevicePlatform.NADA_XPT;
            }

            // A URL with none of the service names is treated the same as having no endpoint.
            return DevicePlatform.UNKNOWN;
        }

        /// <summary>
        /// authentication
        /// </summary>
        /// <param name="wlsClient">a client of WLS</param>
        /// <param name="wlsCredential">WLS credential</param>
        /// <param name="wlsEndPoint">wls endpoint url</param>
        /// <returns>security token</returns>
        public static async Task<SecurityToken> Authenticate(wls.Wls.WlsClientWrapper wlsClient, WLSCredential wlsCredential, string wlsEndPoint)
        {
            var policy = await Task.Factory.StartNew(() =>
            {
                return wlsClient.GetPolicy(wlsEndPoint);
            }).ConfigureAwait(false);

            // Returns null rather than throwing when the device policy does not accept the
            // credential's authentication type. Callers must handle a null token.
            if (policy.MatchAuthType(wlsCredential.AuthenticationType))
            {
                // The cast gives null if the token returned is not a SAML token.
                return wlsClient.Authenticate(wlsCredential) as SamlSecurityToken;
            }

            return null;
        }

        /// <summary>
        /// Wait until job finish
        /// </summary>
        /// <param name="client">the client wrapper</param>
        /// <param name="jobNumber">job number</param>
        /// <param name="flagOfWait">the flag of wait job status</param>
        public static async Task<DcmJobStatusAndResult> WaitUntilJobFinish(DcmClientWrapper client, ushort jobNumber, string flagOfWait = "processing")
        {
            return await Task<DcmJobStatusAndResult>.Factory.StartNew(() =>
            {
                Status status = null;
                do
                {
                    try
                    {
                        // Each poll is a 500 ms call with 3 attempts, followed by a 500 ms pause,
                        // so one cycle takes about 1 second or more.
                        status = client.GetState(jobNumber, TimeSpan.FromMilliseconds(500), 3);
                    }
                    catch
                    {
                        // An exception ends polling but keeps the last status already received. If
                        // no status was ever received, the job is reported as Fail.
                        break;
                    }

                    Thread.Sleep(500);
                } while (status?.JobStatus == flagOfWait);

                var ret = new DcmJobStatusAndResult();
                // 0 means no reboot is needed. It is the value kept when the job fails without a
                // status list.
                ret.SettingsReflectionStatus = 0;//No Reboot

                if (status == null || status.EachSettingsStatusList == null)
                {
                    ret.DcmJobStatus = DcmJobStatus.Fail;
                    return ret;
                }

                // If the device gives no reflection status, it is assumed to need a reboot, which
                // is the most cautious choice.
                ret.SettingsReflectionStatus = status.SettingsReflectionStatus ?? DcmJobStatusAndResult.NeedReboot;

                var resultList = status.EachSettingsStatusList;

                ret.Result = resultList.Select(x => new DcmDataDistributeTaskLog() { CommandId = x.CommandId, Result = x.Result })
                                       .ToList();

                // Only "normalend" (any case) counts as full success. For other end states, a
                // single "complete" command makes the result PartialSuccess.
                if (status.JobStatus.ToLower() != "normalend")
                {
                    if (resultList.Any(s => s.Result.ToLower() == "complete"))
                    {
                        ret.DcmJobStatus = DcmJobStatus.Partitial;
                    }
                    else
                    {
                        ret.DcmJobStatus = DcmJobStatus.Fail;
                    }
                }
                else
                {
                    ret.DcmJobStatus = DcmJobStatus.Succeessed;
                }

                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Download dcm file
        /// </summary>
        /// <param name="clientWrapper">the client wrapper</param>
        /// <param name="macAddress">MacAddress</param>
        /// <param name="targetCommands">target commands</param>
        /// <param name="password">the password of export setting</param>
        /// <param name="options">the options of export</param>        
        /// <returns>a tuple of export dcm file path and supported command collection</returns>
        public static Tuple<string, List<string>> DownloadDcmData(DcmClientWrapper clientWrapper, PhysicalAddress macAddress, string password, List<string> targetCommands, List<string> options)
        {
            var exportFolder = GetExportFolder(macAddress);
            var ret = DownloadDcmFile(clientWrapper, password, exportFolder, targetCommands, options);

            return ret;
        }

        /// <summary>
        /// Download dcm file
        /// </summary>        
        /// <param name="client">the client wrapper</param>
        /// <param name="targetCmds">the target command list</param>
        /// <param name="exportPassWord">the password of export setting</param>
        /// <param name="filePath">the file path to save data</param>
        /// <param name="options">the options</param>
        /// <returns>the task</returns>
        public static async Task DownloadDcmFile(DcmClientWrapper client, IList<string> targetCmds, string exportPassWord, string filePath, List<string> options)
        {
            // With no commands, no job is started and no file is written.
            if (!targetCmds.Any())
            {
                return;
            }

            // The export call uses a 10 second timeout and 3 attempts. Polling then waits for the
            // job to leave the "processing" state.
            var jobNumber = client.ExportDataA(targetCmds, exportPassWord, TimeSpan.FromSeconds(10), options, 3);
            var ret = await WaitUntilJobFinish(client, jobNumber, "processing").ConfigureAwait(false);

            // On Fail or PartialSuccess, nothing is written and no exception is raised, so the
            // file at filePath may not exist afterwards.
            if (ret.DcmJobStatus == DcmJobStatus.Succeessed)
            {
                var dcmFileData = client.GetExportData(jobNumber, TimeSpan.FromSeconds(10), 3);
                using (var fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    fs.Write(dcmFileData, 0, dcmFileData.Length);
                }
            }
        }

        /// <summary>
        /// Download Dcm File
        /// </summary>
        /// <param name="clientWrapper">the client wrapper</param>
        /// <param name="exportPassWord">the password of export setting</param>
        /// <param name="targetCommands">target commands</param>
        /// <param name="folder">the target folder</param>
        /// <param name="options">the options</param>
        /// <returns>a tuple of export dcm file path and supported command collection</returns>
        public static Tuple<string, List<string>> DownloadDcmFile(DcmClientWrapper clientWrapper, string exportPassWord, string folder,
                                                                  List<string> targetCommands, List<string> options)
        {
            // Only commands the device supports are exported. If none remain, an empty path is
            // returned and no device job runs.
            var supportedCommands = clientWrapper.SupportDcmCommands.Intersect(targetCommands).ToList();
            if (supportedCommands.Count <= 0)
            {
                return new Tuple<string, List<string>>(string.Empty, supportedCommands);
            }

            // A new GUID name keeps repeated exports to the same device folder from colliding.
            var filePath = Path.Combine(folder, Guid.NewGuid().ToString() + ".dcm");

            DownloadDcmFileWithRetry(clientWrapper, supportedCommands, exportPassWord, filePath, options);

            return new Tuple<string, List<string>>(filePath, supportedCommands);
        }


        /// <summary>
        /// Download Dcm File want retry
        /// </summary>
        /// <param name="clientWrapper">the client wrapper</param>
        /// <param name="targetDcmCommandList">target dcm command list</param>
        /// <param name="exportPassWord">the password of export setting</param>
        /// <param name="filePath">the file path of export setting</param>
        /// <param name="options">the options of export setting</param>
        /// <param name="millisecondsTimeout">the milliseconds timeout</param>
        /// <param name="retryTimes">the retry times of export setting</param>
        public static void DownloadDcmFileWithRetry(DcmClientWrapper clientWrapper, List<string> targetDcmCommandList, string exportPassWord, string filePath, List<string> options,
            int millisecondsTimeout = 10000, int retryTimes = 10)
        {
            // Up to retryTimes attempts in total, with a 10 second pause after every failure, the
            // last one included. Defaults: 10 attempts and up to about 100 seconds of pauses
            // before the last exception is rethrown.
            Exception exceptionInfo;
            do
            {
                try
                {
                    // Wait() wraps any failure in an AggregateException, so that is the type
                    // rethrown after the last attempt.
                    DownloadDcmFile(clientWrapper, targetDcmCommandList, exportPassWord, filePath, options).Wait();
                    return;
                }
                catch (Exception e)
                {
                    Thread.Sleep(millisecondsTimeout);
                    exceptionInfo = e;
                    continue;
                }
            } while (--retryTimes > 0);

            throw exceptionInfo;
        }

        /// <summary>
        /// get export folder
        /// </summary>
        /// <param name="macAddress">macAddress</param>
        /// <returns></returns>
        internal static string GetExportFolder(PhysicalAddress macAddress)
        {
            // Example: <current directory>\app_data\dcm\<MAC as hex without separators>. Each
            // device keeps its own export folder.
            var exportFolder = Path.Combine(Directory.GetCurrentDirectory(), TmpFolder[0], TmpFolder[1], macAddress.ToString());

            if (!Directory.Exists(exportFolder))
            {
                Directory.CreateDirectory(exportFolder);
            }

            return exportFolder;
        }

        /// <summary>
        /// upload Dcm File
        /// </summary>
        /// <param name="clientWrapper">the client wrapper</param>
        /// <param name="targetCommands">target commands</param>
        /// <param name="password">the password of export setting</param>
        /// <param name="dcmFileData">dcm file data</param> 
        /// <returns>the dcm job status and result</returns> 
        public static DcmJobStatusAndResult UploadDcmFile(DcmClientWrapper clientWrapper, string password, byte[] dcmFileData, List<string> targetCommands = null)
        {
            // A null list means every supported command. A given list is reduced to the supported
            // commands, in the device's order.
            var commands = targetCommands == null ? clientWrapper.SupportDcmCommands
                                                  : clientWrapper.SupportDcmCommands.Where(command => targetCommands.Exists(target => target == command)).ToList();

            var task = UploadDcmFile(clientWrapper, commands, password, dcmFileData);

            return task.Result;
        }

        /// <summary>
        /// upload dcm file
        /// </summary>
        /// <param name="client">the client wrapper</param>
        /// <param name="targetCmds">target commands</param>
        /// <param name="password">the password of export setting</param>
        /// <param name="data">upload data</param>
        /// <returns>the task</returns>
        public static async Task<DcmJobStatusAndResult> UploadDcmFile(DcmClientWrapper client, IList<string> targetCmds, string password, byte[] data)
        {
            var ret = new DcmJobStatusAndResult();
            // With no commands, no import job is started and Fail is returned at once.
            if (!targetCmds.Any())
            {
                ret.DcmJobStatus = DcmJobStatus.Fail;
                return ret;
            }

            // The import call uses a 1 second timeout and up to 10 attempts, unlike the export
            // call.
            var jobNumber = client.ImportDataA(targetCmds, password, data, TimeSpan.FromSeconds(1), 10);

            return await WaitUntilJobFinish(client, jobNumber, "processing").ConfigureAwait(false);
        }

        /// <summary>
        /// Get token.
        /// </summary>
        public static SecurityToken GetToken(wls.Wls.WlsClientWrapper wLSClient, IPAddress iPAddr, WLSCredential wLSCredential, SnmpParameters snmpParams)
        {            
            // An Unknown authentication type is rejected here because it cannot match any device
            // policy.
            if (wLSCredential == null || wLSCredential.AuthenticationType == AuthenticationType.Unknown)
            {
                throw new ArgumentException("Invalid WLSCredential!");
            }

            var dcmControl = new DcmControlWrapper();
            // Creating the control may block for up to about 300 seconds while waiting for the
            // device service.
            dcmControl.CreateDcmControl(iPAddr, snmpParams);

            // The result is null when the policy does not accept the credential. Result blocks and
            // wraps any failure in an AggregateException.
            return Authenticate(wLSClient, wLSCredential, dcmControl.DcmControl.GetWlsEndPoint())?.Result;
        }

        /// <summary>
        /// create send file
        /// </summary>
        /// <param name="dataInfo">data info</param>
        /// <param name="dcmFileContent">dcm file content</param>
        /// <returns>file path</returns>
        public static string CreateSendFile(Tuple<string, string> dataInfo, string dcmFileContent)
        {
            // Written as UTF-8 without a byte order mark.
            File.WriteAllText(dataInfo.Item2, dcmFileContent, new UTF8Encoding(false));

            var uploadFileName = Guid.NewGuid().ToString() + ".dcm";

            // Item1 is passed to TgzFile.Compress together with a new GUID-based name for the
            // uploaded entry.
            return TgzFile.Compress(dataInfo.Item1, uploadFileName);
        }

        /// <summary>
        /// Generate the random PassWord for "ExportDataA"
        /// </summary>
        /// <param name="length">the length of password.Default 32</param>
        /// <returns>the random password string</returns>
        public static string RandomString(int length = 32)
        {
            StringBuilder sb = new StringBuilder(length);
            while (length-- > 0)
            {
                // Character classes rotate through the four seeds by position. The default of 32
                // gives 8 characters from each class, symbols first.
                var seed = seeds[length % seeds.Length];
                sb.Append(seed[NextIndex(seed.Length)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get a uniformly distributed random index in [0, maxValue)
        /// </summary>
        /// <param name="maxValue">the exclusive upper bound</param>
        /// <returns>the random index</returns>
        private static int NextIndex(int maxValue)
        {
            var buffer = new byte[4];
            uint bound = (uint)maxValue;
            // Rejection bound that keeps the modulo unbiased. Example for bound 26: uint.MaxValue
            // % 26 = 21, so the limit is 4294967274. The 22 values from there up to uint.MaxValue
            // are redrawn, and the rest split evenly across 26 indices.
            uint limit = uint.MaxValue - uint.MaxValue % bound;
            uint value;
            do
            {
                random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % bound);
        }

        /// <summary>
        /// Whether Credential Permission is valid
        /// </summary>
        /// <param name="wlsClient">wls client</param>
        /// <param name="credential">WLS Credential</param>
        /// <param name="endPointInfo">End Point Info</param>
        /// <param name="deviceModel">the device model</param>
        /// <param name="dcmWlsEndPoint"> DcmWlsEndPoint</param>
        /// <returns>Result</returns>
        public static bool CheckCredentialPermission(wls.Wls.WlsClientWrapper wlsClient, WLSCredential credential, EndPointInfo endPointInfo, DevicePlatform deviceModel, string dcmWlsEndPoint = null)
        {
            DcmClientWrapper client = null;
            SecurityToken token = null;

            try
            {
                // Sfp devices are contacted without a login token, so only the client creation
                // below is checked for them.
                token = deviceModel == DevicePlatform.XPT_SFP ? null : Authenticate(wlsClient, credential, dcmWlsEndPoint).Result;
                client = new DcmClientWrapper(deviceModel, endPointInfo, token, wls.Wls.Device.WlsCredentialToDto(credential), null);
                // Success means the client could be created with this token and credential.
                return true;
            }
            catch (Exception ex)
            {
                // A server-side failure is rethrown so callers can tell a device error apart from
                // rejected credentials, which return false. The sign-in's Result wraps it in an
                // AggregateException.
                if ((ex is AggregateException ? ex.InnerException : ex).Message.Equals(SERVER_ERROR))
                {
                    throw;
                }

                return false;
            }
            finally
            {
                // The token is always released, even on success, because this method only checks
                // permission.
                DcmService.CancelToken(wlsClient, token);
                client?.Dispose();
            }
        }

        /// <summary>
        ///  cancel token.
        /// </summary>
        /// <param name="client">the instance of WlsClientWrapper</param>
        /// <param name="token">security token</param>
        public static void CancelToken(wls.Wls.WlsClientWrapper client, SecurityToken token)
        {
            if (token != null)
            {
                try
                {
                    // Failures while cancelling are ignored so cleanup never hides the outcome of
                    // the caller.
                    client.CancelToken(token);
                }
                catch
                {
                    //cancel token allow failed.
                }
            }
        }

    }
}
