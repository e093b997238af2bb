/*
 * Opens an ABM control over SNMP for one printer and reads its endpoint and preference
 * information. When any endpoint is invalid, it enables the service, resets the device and reads
 * the endpoints again. CreateAbmControl or EnabledService sets AbmControl, which the waiting and
 * re-reading code then uses. CheckDidfStatus needs EndPointInfos already filled by
 * CreateAbmControl. Waiting polls every 10 seconds until both the import and the export address
 * book services appear, so a call can block for about five minutes.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Selnevel.BRIDEMEX.Protocol.Config.Abm;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.Abm
{

    public class AbmControlWrapper
    {
        /// <summary>
        /// Upper bound on polls in WaitUntilABMServiceStart; with a 10 s sleep after each failed
        /// poll, the wait is capped near 300 s.
        /// </summary>
        private const int maxRetryCount = 30;
        /// <summary>
        /// Replaced as a whole through GetEndPoint's out parameter, never appended to, and null
        /// until the first read.
        /// </summary>
        private List<EndPointInfo> _EndPointInfos;

        public List<EndPointInfo> EndPointInfos
        {
            get { return _EndPointInfos; }
        }

        private PreferenceInfo _PreferenceInfo;

        public PreferenceInfo PreferenceInfo
        {
            get { return _PreferenceInfo; }
        }

        /// <summary>
        /// Replaced by CreateAbmControl and EnabledService, and set to null when CreateAbmControl's
        /// endpoint read fails.
        /// </summary>
        public AbmControl AbmControl { get; set; }

        public AbmResult CreateAbmControl(IPAddress iPAddress,SnmpParameters snmpParams,bool needRetry=true)
        {
            AbmControl = new AbmControl(iPAddress, snmpParams, iPAddress.ToString());
            // The wait's outcome is not checked, so a timed-out wait still falls through to one
            // more endpoint read.
            if (needRetry)
            {
                WaitUntilABMServiceStart();
            }

            AbmResult result = AbmControl.GetEndPoint(out _EndPointInfos, out _PreferenceInfo);

            // A failed read drops the control, so AbmControl is not left on a device whose
            // endpoints could not be read.
            if (result != AbmResult.OK)
            {
                AbmControl = null;
            }
            return result;
        }

        public bool CheckDidfStatus(DeviceDTO device, CommSettingsDTO commSettings, SnmpParameters snmpParamsOfRead)
        {
            // Any invalid endpoint triggers enabling and a reboot; an empty list counts as all
            // valid.
            if (EndPointInfos.All(e => e.IsValid))
            {
                return true;
            }
            else
            {
                return EnabledService(device, commSettings, snmpParamsOfRead);
            }
        }

        public bool EnabledService(DeviceDTO device, CommSettingsDTO commSettings, SnmpParameters snmpParamsOfRead)
        {
            // Enabling needs write access, so a read-write SNMP credential is looked up rather
            // than using snmpParamsOfRead, and a new control replaces any earlier one.
            SnmpParameters snmpParameters = Printer.Agent.Commons.Snmp.Device.GetValidSnmpParameters(device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadWrite, commSettings.Timeout, commSettings.Retries);
            AbmControl = new AbmControl(device.GetAddress(), snmpParameters, device.DeviceId.ToString());
            List<ServiceResult> results;
            PreferenceInfo endPointInfoABMServie;
            PreferenceInfo endPointInfoUserService;
            var abmResult = AbmControl.EnableService(out results, out endPointInfoABMServie,
                out endPointInfoUserService);
            // The per-service results are not inspected; only the overall AbmResult decides
            // whether the device is reset.
            if (abmResult != AbmResult.OK)
            {
                return false;
            }
            else
            {
                return Reboot(device, commSettings, snmpParamsOfRead, snmpParameters);
            }
        }

        private bool Reboot(DeviceDTO device, CommSettingsDTO commSettings, SnmpParameters snmpParamsOfRead, SnmpParameters snmpParamsOfWrite)
        {
            List<CpcaCredentialDto> cpcaCredentialDtos = Printer.Agent.Commons.Cpca.Device.GetValidCpcaCredentials(device.DeviceId, commSettings.Timeout, commSettings.Retries).ToList();
            bool success = Printer.Agent.Commons.Device.Reset(device.GetAddress(), snmpParamsOfRead, snmpParamsOfWrite,
                cpcaCredentialDtos);
            if (success) // reboot successfully and then read the endpoint info again once the service responds
            {
                if (WaitUntilABMServiceStart())
                {
                    AbmControl.GetEndPoint(out _EndPointInfos, out _PreferenceInfo);
                }
            }
            // The value reflects only the reset: a wait that ends without endpoints, or an ignored
            // re-read result, still returns true.
            return success;
        }

        /// <summary>
        /// Any endpoint list lacking the two required services, including a null one, counts
        /// toward the 30 retries of 10 s each.
        /// </summary>
        private bool WaitUntilABMServiceStart()
        {
            List<EndPointInfo> endPointInfos = null;
            int retryCount = 0;
            PreferenceInfo preferenceInfo;
            do
            {
                AbmControl.GetEndPoint(out endPointInfos, out preferenceInfo);
                if (!this.CheckEndPointInfos(endPointInfos))
                {
                    retryCount++;
                    System.Threading.Thread.Sleep(10 * 1000);
                }
            } while (!this.CheckEndPointInfos(endPointInfos) && retryCount < maxRetryCount);
            // Success here means some list was read, not that both services were found.
            return endPointInfos != null;
        }

        private bool CheckEndPointInfos(List<EndPointInfo> endPointInfos)
        {
            if (endPointInfos == null || endPointInfos.Count < 2)
            {
                return false;
            }
            // Null entries are tolerated; both address book services must be present, and any
            // further services are ignored.
            EndPointInfo addressBookService = endPointInfos.Find(p => p != null && p.ServiceType == ServiceType.ImportAddressBookService);
            EndPointInfo userService = endPointInfos.Find(p => p != null && p.ServiceType == ServiceType.ExportAddressBookService);
            if (addressBookService == null || userService == null)
            {
                return false;
            }
            return true;
        }
    }
}
