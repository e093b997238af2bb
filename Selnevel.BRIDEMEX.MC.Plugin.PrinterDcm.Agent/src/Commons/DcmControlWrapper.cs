/*
 * Builds a DcmControl for one device and resolves its DCM endpoint. CreateDcmControl asks the
 * device over SNMP whether it is EFI, and passes EFI info to the control only in that case. It can
 * then poll until the device reports an endpoint. Finally it stores the endpoint and preference
 * info in this instance. When no endpoint comes back and the SNMP product name matches a fixed
 * pattern, it builds the endpoint URL locally. WaitUntilDCMServiceStart uses the DcmControl
 * property, so CreateDcmControl or the setter must run first.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Dcm;
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Yeran = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons
{
    /// <summary>
    /// Wrapper for DcmControl.
    /// </summary>
    public class DcmControlWrapper
    {
        /// <summary>
        /// IsMatch is unanchored, so any product name containing LBP351 or LBP352 in any case
        /// matches.
        /// </summary>
        private static Regex RegexYeranProductName = new Regex("LBP35(1|2).*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private const string FORMAT_URL = "http://{0}:{1}{2}";

        private const string SFP_SERVICE_URL = "/active/DCM-S";
        private const string SFP_SERVICE_PORT = "80";
        /// <summary>
        /// With the 10-second sleep per failed poll, the wait lasts at most about 300 seconds plus
        /// call time.
        /// </summary>
        private const int maxRetryCount = 30;

        /// <summary>
        /// EndPointInfo
        /// </summary>
        private EndPointInfo _EndPointInfo;
        /// <summary>
        /// Gets the EndPointInfo
        /// </summary>
        public EndPointInfo EndPointInfo { get { return this._EndPointInfo; } }

        private PreferenceInfo _PreferenceInfo;
        public PreferenceInfo PreferenceInfo => _PreferenceInfo;

        /// <summary>
        /// Gets or sets the DcmControl
        /// </summary>
        public DcmControl DcmControl { get; set; }

        /// <summary>
        /// Create DcmControl
        /// </summary>
        public DcmResult CreateDcmControl(IPAddress iPAddress, SnmpParameters snmpParams, bool needRetry = true)
        {
            // This EFI info is used only if IsEfi returns true for the device.
            return CreateDcmControl(iPAddress, snmpParams, new EfiInfo() { IsEfi = true }, needRetry);
        }

        /// <summary>
        /// Create DcmControl with Accredit
        /// </summary>
        public DcmResult CreateDcmControl(IPAddress iPAddress, SnmpParameters snmpParams, EfiInfo efiInfo, bool needRetry = true)
        {
            AccessInfo accessInfo = new AccessInfo();
            accessInfo.WsAccessInfo = new WsAccessInfo();
            accessInfo.SnmpParams = snmpParams;

            // A DeviceCommunicationException from IsEfi escapes here, leaving the previous
            // DcmControl in place.
            if (IsEfi(iPAddress, snmpParams))
            {
                DcmControl = new DcmControl(iPAddress, accessInfo, efiInfo, iPAddress.ToString());
            }
            else
            {
                DcmControl = new DcmControl(iPAddress, accessInfo, null, iPAddress.ToString());
            }

            if (needRetry)
            {
                // The wait's result is ignored; GetEndPoint below runs even after the wait gives
                // up.
                WaitUntilDCMServiceStart();
            }

            // Both fields are overwritten on every call, so a previous endpoint is not kept.
            DcmResult endpointResult = DcmControl.GetEndPoint(out this._EndPointInfo, out this._PreferenceInfo);

            if (this._EndPointInfo == null)
            {
                var productName = Yeran.Snmp.Device.GetSelnevelProductName(iPAddress, snmpParams);
                if (RegexYeranProductName.IsMatch(productName))
                {
                    this._EndPointInfo = GenerateYeranEndPointInfo(iPAddress.ToString());
                    // Only this fallback forces OK; otherwise a null endpoint comes back with
                    // GetEndPoint's own result. PreferenceInfo keeps whatever GetEndPoint set.
                    endpointResult = DcmResult.OK;
                }
            }

            return endpointResult;
        }

        private EndPointInfo GenerateYeranEndPointInfo(string ipAddress)
        {
            string url = string.Format(FORMAT_URL, ipAddress, SFP_SERVICE_PORT, SFP_SERVICE_URL);
            EndPointInfo yeranEndpoint = new EndPointInfo()
            {
                ServiceType = ServiceType.DCM,
                IsValid = true,
                Url = url,
            };

            return yeranEndpoint;
        }

        /// <summary>
        /// Is device efi model.
        /// </summary>
        /// <param name="iPAddress">device iP adress</param>
        /// <param name="snmpParams">snmp params</param>
        /// <returns>true or false</returns>
        public bool IsEfi(IPAddress iPAddress, SnmpParameters snmpParams)
        {
            try
            {
                return Yeran.Device.IsEfi(iPAddress, snmpParams);
            }
            catch (Exception)
            {
                // Every failure is mapped to the SNMPOthers reason, and the original exception is
                // not attached.
                throw new Yeran.DeviceCommunicationException(Yeran.DeviceCommunicationException.REASON.SNMPOthers);
            }
        }

        /// <summary>
        /// waiting until dcm service start
        /// </summary>
        /// <returns></returns>
        public bool WaitUntilDCMServiceStart()
        {
            EndPointInfo endPointInfo = null;
            int retryCount = 0;
            PreferenceInfo _;
            do
            {
                // GetEndPoint's result code is ignored; only a null endpoint counts as not
                // started.
                DcmControl.GetEndPoint(out endPointInfo, out _);
                if (endPointInfo == null)
                {
                    retryCount++;
                    // The sleep runs only after a failed poll, so a first success returns at once.
                    // The last failed attempt still sleeps before the loop ends.
                    Thread.Sleep(10000);
                }
            } while (endPointInfo == null && retryCount < maxRetryCount);
            return endPointInfo != null;
        }
    }
}
