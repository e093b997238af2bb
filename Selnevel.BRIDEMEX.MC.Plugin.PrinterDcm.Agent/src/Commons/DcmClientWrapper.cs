/*
 * Wraps a DCM client for a printer endpoint, adds retries to its calls and renews its WLS token on
 * a timer. The constructor builds one set of auth info and a primary client. For the NEXUS
 * platform it also builds an alternate client whose URL uses the other service name. It then
 * probes the supported command list on the primary client and, if that fails, switches to the
 * alternate client. Retrying methods call through DcmRetryWrapper against whichever client
 * DcmClient currently holds. Dispose stops the timer and disposes the clients.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm.Data;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons
{
    public class DcmClientWrapper : IDisposable
    {
        #region private field
        /// <summary>
        /// Raises RenewTokenEvent every RENEW_TOKEN_INTERVAL milliseconds, and AutoReset keeps it
        /// repeating until Dispose stops it.
        /// </summary>
        private readonly Timer m_timer;
        private readonly DcmClient m_client;
        /// <summary>
        /// Created only when the platform is NEXUS, so it stays null for every other platform.
        /// </summary>
        private readonly DcmClient m_clientForNexus;
        private bool disposedValue;

        private const string NEXUS_WEB_SERVICE_NAME1 = "DCM-N";
        private const string NEXUS_WEB_SERVICE_NAME2 = "DCM";
        private const int RENEW_TOKEN_INTERVAL = 300000;
        #endregion private field

        #region public property

        public List<string> SupportDcmCommands { get; private set; }

        /// <summary>
        /// The client that all public calls use: m_client at first, replaced by m_clientForNexus
        /// only when the primary probe fails and the alternate one answers.
        /// </summary>
        public DcmClient DcmClient { get; private set; }

        #endregion public property
        #region constructor

        public DcmClientWrapper(
            DevicePlatform deviceModel,
            EndPointInfo endPointInfo,
            SecurityToken token,
            WlsCredentialDto credentialDto,
            WlsClientWrapper wLSClient = null)
        {
            // auto renew security token every 5 minutes.
            this.m_timer = new Timer(RENEW_TOKEN_INTERVAL);
            // The lambda captures the constructor's WLS client and token, so every tick renews and
            // reapplies the same token object. The timer starts before DcmClient is assigned, and
            // the null check in RenewTokenEvent covers ticks that arrive that early.
            this.m_timer.Elapsed += (sender, e) => this.RenewTokenEvent(wLSClient, token);
            this.m_timer.AutoReset = true;
            this.m_timer.Enabled = true;

            // Basic auth for TranslatedNexus and WLS for everything else; this one object is
            // passed to both clients.
            AuthInfo authInfo = new AuthInfo
            {
                // [CORE+-9510] dcm execute generate and import not check wls token for translated's dto-nexus 
                Type = deviceModel == DevicePlatform.TranslatedNexus ? AuthType.Basic : AuthType.WLS,
                Token = token,
                UserName = credentialDto.Username,
                Password = credentialDto.Password
            };
            this.m_client = new DcmClient(
                endPointInfo,
                new WsAccessInfo(),
                authInfo,
                string.Empty
            );

            // [CORE+-9518] dcm file export: nexus device can not support file export with web service name(DCM-N).
            if (deviceModel == DevicePlatform.NEXUS)
            {
                // Replace rewrites every occurrence, so a URL ending in "/DCM-N" becomes one
                // ending in "/DCM"; the other endpoint fields are copied unchanged.
                EndPointInfo newInfo = new EndPointInfo()
                {
                    IsValid = endPointInfo.IsValid,
                    ServiceType = endPointInfo.ServiceType,
                    Url = endPointInfo.Url.Replace(NEXUS_WEB_SERVICE_NAME1, NEXUS_WEB_SERVICE_NAME2)
                };
                this.m_clientForNexus = new DcmClient(
                    newInfo,
                    new WsAccessInfo(),
                    authInfo,
                    string.Empty
                );
            }

            try
            {
                this.DcmClient = this.m_client;
                // Up to 3 attempts with a 1-second sleep after each failed one except the last, so
                // a dead endpoint costs about two seconds before the fallback.
                this.SupportDcmCommands = this.GetSupportDcmCommandIdList(TimeSpan.FromSeconds(1), 3);
            }
            catch
            {
                //[CORE+-9518] dcm file export: nexus device can not support file export with web service name(DCM-N).
                Thread.Sleep(500);
                try
                {
                    // A single attempt with no retry; for non-NEXUS platforms the null-conditional
                    // yields null instead of calling anything.
                    this.SupportDcmCommands = this.m_clientForNexus?.GetSupportDcmCommandIdList();
                }
                catch
                {
                    // Disposing before rethrowing stops the timer, so a failed constructor does
                    // not leave renewal ticks running.
                    this.Dispose();
                    throw;
                }

                // A null result means there is no alternate client, or it returned null; the bare
                // throw here rethrows the exception from the primary probe.
                if (this.SupportDcmCommands == null)
                {
                    this.Dispose();
                    throw;
                }

                this.DcmClient = this.m_clientForNexus;
            }
        }

        #endregion constructor
        #region DCM API calling with retry function

        public ushort ExportDataA(IList<string> commandList, string password, TimeSpan interval, List<string> options, int retryTimes = 3)
        {
            // A null options list is passed on as a null array; the final argument is always null.
            return this.DcmRetryWrapper(() => this.DcmClient.ExportDataA(commandList, password, options?.ToArray(), null), interval, retryTimes);
        }

        public byte[] GetExportData(ushort jobNumber, TimeSpan interval, int retryTimes = 3)
        {
            return this.DcmRetryWrapper(() => this.DcmClient.GetExportData(jobNumber), interval, retryTimes);
        }

        public ushort ImportDataA(IList<string> commandList, string password, byte[] data, TimeSpan interval, int retryTimes = 3)
        {
            return this.DcmRetryWrapper(() => this.DcmClient.ImportDataA(commandList, password, data), interval, retryTimes);
        }

        public List<string> GetSupportDcmCommandIdList(TimeSpan interval, int retryTimes = 3)
        {
            return this.DcmRetryWrapper(() => this.DcmClient.GetSupportDcmCommandIdList(), interval, retryTimes);
        }

        public Status GetState(ushort jobNumber, TimeSpan interval, int retryTimes = 3)
        {
            return this.DcmRetryWrapper(() => this.DcmClient.GetState(jobNumber), interval, retryTimes);
        }

        #endregion DCM API calling with retry function

        #region other DCM API calling with no catch exception

        /// <summary>
        /// Calls the current client once, with no retry; any exception reaches the caller
        /// unchanged.
        /// </summary>
        public string GetDcmVersion()
        {
            return this.DcmClient.GetDcmVersion();
        }

        public void ExecuteDynamicUpdate()
        {
            this.DcmClient.ExecuteDynamicUpdate();
        }

        #endregion other DCM API calling with no catch exception

        #region private method

        /// <summary>
        /// DCM API retry mechanism
        /// </summary>
        /// <typeparam name="TResult">action's result type</typeparam>
        /// <param name="action">the DCM action need to retry</param>
        /// <returns>same with action</returns>
        private TResult DcmRetryWrapper<TResult>(Func<TResult> action, TimeSpan timeSpan, int retryTimes)
        {
            while (true)
            {
                try
                {
                    return action.Invoke();
                }
                catch
                {
                    // retryTimes counts total attempts, not extra ones. With 3, the first two
                    // failures each sleep, and the third decrements to 0 and rethrows. With 0 or
                    // 1, the first failure rethrows, and the action always runs at least once.
                    if (--retryTimes <= 0)
                    {
                        throw;
                    }

                    Thread.Sleep(timeSpan);
                }
            }
        }

        private void RenewTokenEvent(WlsClientWrapper wLSClient, SecurityToken token)
        {
            // Renewal happens only when a WLS client and token were supplied and a current client
            // exists.
            if (wLSClient != null && token != null && this.DcmClient != null)
            {
                wLSClient.RenewToken(token);
                this.ChangeToken(token);
            }
        }

        #endregion private method

        /// <summary>
        /// Only the client currently held in DcmClient receives the token; the other client keeps
        /// its previous one.
        /// </summary>
        public void ChangeToken(SecurityToken token)
        {
            this.DcmClient.ChangeToken(token);
        }

        #region dispose
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing, including after the constructor has
            // already disposed on failure.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Stopping first keeps the timer from raising further renewal ticks against
                    // clients that are being disposed.
                    this.m_timer.Stop();
                    this.m_timer.Dispose();
                    this.DcmClient?.Dispose();
                    this.m_client?.Dispose();
                    this.m_clientForNexus?.Dispose();
                }


                this.disposedValue = true;
            }
        }

        #endregion dispose

    }
}
