/*
 * Runs ABM address-book jobs against a device. It imports a file by overwriting addresses and then
 * polling the job state, gets a WLS security token for an ABM service endpoint, and tests whether
 * a credential has rights by attempting an export. Export and overwrite calls are retried after a
 * fixed sleep, so a device that keeps failing blocks the calling thread for about a minute before
 * the last exception escapes. GetToken builds its own AbmControlWrapper, so each call reads the
 * device's endpoints over SNMP before authenticating.
 */
using Selnevel.BRIDEMEX.Protocol.Config.Abm;
using Selnevel.BRIDEMEX.Protocol.Config.Abm.Data;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;


namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.Abm
{
    public sealed  class AbmService
    {
        /// <summary>
        /// CoreOS devices use port 8000; every other platform uses 80.
        /// </summary>
        public static readonly Func<DevicePlatform, int> Port = (devModel =>
            devModel == DevicePlatform.CoreOS ? 8000 : 80);

        /// <summary>
        /// Exceptions with exactly this message, or an AggregateException wrapping one, escape
        /// CheckCredentialPermission instead of being read as missing rights.
        /// </summary>
        public const string SERVER_ERROR = "Server Error";

        public static async Task<StateType> ImportAbmFileData(AbmClient client,
            TargetDatabaseType databaseType, byte[] data, WinCodePage wcp)
        {
            AbmData abmData = new AbmData
            {
                TargetDbType = databaseType,
                AddressBookFileData = data,
                Wcp = wcp
            };
            // The overwrite and its retries run synchronously on the calling thread; only the job
            // polling that follows moves to a task.
            var jobNum = AbmRetryOverwrite(client, abmData);
            return await WaitUntilJobFinish(client, jobNum);
        }

        public static async Task<StateType> WaitUntilJobFinish(AbmClient client, ushort jobNumber)
        {
            // Polls every 500 ms until the job leaves Processing, with no limit on the number of
            // polls. The sleep also runs after the final read, adding half a second to each call.
            return await Task<StateType>.Factory.StartNew(() =>
            {
                StateType state;
                do
                {
                    state = client.GetState(jobNumber);
                    Thread.Sleep(500);
                } while (state == StateType.Processing);
                return state;
            });
        }

        public static SecurityToken GetToken(WlsClientWrapper wlSClient, IPAddress iPAddr, WLSCredential wLSCredential,
            SnmpParameters snmpParams, ServiceType serviceType)
        {
            // A missing credential, or one with no authentication type, is rejected before any
            // device traffic.
            if (wLSCredential == null || wLSCredential.AuthenticationType == AuthenticationType.None)
            {
                throw new ArgumentException("Invalid WLSCredential!");
            }
            AbmControlWrapper control = new AbmControlWrapper();
            // This waits for the ABM service with the default retry, then blocks on the
            // authentication task through Result.
            control.CreateAbmControl(iPAddr, snmpParams);
            return DcmService.Authenticate(wlSClient, wLSCredential, control.AbmControl.GetWlsEndPoint(serviceType)).Result;
           
        }

        public static bool CheckCredentialPermission(WlsClientWrapper wlsClient, WLSCredential credential,
            IPAddress ipAddr, SnmpParameters snmpParams, List<EndPointInfo> endPointInfos)
        {
            AbmClient client = null;
            SecurityToken token = null;
            try
            {
                WlsCredentialDto credentialDto = Printer.Agent.Commons.Wls.Device.WlsCredentialToDto(credential);
                token = GetToken(wlsClient, ipAddr, credential, snmpParams, ServiceType.ImportAddressBookService);
                var authInfo = new AuthInfo(){ Type = AuthType.WLS, Token = token, UserName = credentialDto.Username, Password = credentialDto.Password } ;
                client = new AbmClient(endPointInfos, new WsAccessInfo(), authInfo);
                // The export only serves as a rights probe: its data is discarded and database
                // type 0 is used. With 6 tries at 10 s each, a refused credential takes about a
                // minute to report false.
                AbmRetryExport(client, 0, 10000, 6);

                return true;
            }
            catch (Exception ex)
            {
                // The token's Result wraps the sign-in's failure in an AggregateException.
                if ((ex is AggregateException ? ex.InnerException : ex).Message.Equals(SERVER_ERROR))
                {
                    throw;
                }
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so cancellation is attempted with whatever
                // token was obtained, and any client is disposed.
                DcmService.CancelToken(wlsClient, token);
                client?.Dispose();
            }

        }

        /// <summary>
        /// Each failure sleeps before counting down, so the defaults give 6 export attempts and 60
        /// s of sleep before the last exception is rethrown. A retryTimes of 0 or less still allows
        /// one attempt.
        /// </summary>
        public static AbmData AbmRetryExport(AbmClient client, TargetDatabaseType targetDatabaseType, int millisecondsTimeout = 10000, int retryTimes = 6)
        {
            while (true)
            {
                try
                {
                    AbmData data;
                    client.ExportAddressOnly(targetDatabaseType, out data);
                    return data;
                }
                catch (Exception)
                {
                    Thread.Sleep(millisecondsTimeout);

                    if (--retryTimes <= 0)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same retry rule as AbmRetryExport; the returned number names the job that
        /// WaitUntilJobFinish polls.
        /// </summary>
        public static UInt16 AbmRetryOverwrite(AbmClient client,AbmData abmData, int millisecondsTimeout = 10000, int retryTimes = 6)
        {
            while (true)
            {
                try
                {
                    return client.OverwriteAddressOnly(abmData);
                }
                catch (Exception)
                {
                    Thread.Sleep(millisecondsTimeout);

                    if (--retryTimes <= 0)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
