using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.Sds;
using Selnevel.BRIDEMEX.Protocol.Config.Sds.Data;
using Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig.ExcecuteMIB;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;

namespace Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig
{
    /// <summary>
    /// Service information can be obtained from the end point.
    /// </summary>
    public static class ServiceSettingAccessor
    {
        /// <summary>
        /// Get the web service address from SDS.
        /// </summary>
        /// <param name="i_serviceName">SDS Service name to get address. This cannot be null or empty.</param>
        /// <param name="i_targetIp">Access destination IP address. This cannot be null.</param>
        /// <param name="i_wsAccessInfo">Web Service access information. This cannot be null.</param>
        /// <param name="i_efiInfo">EFI information. This can be null.</param>
        /// <param name="i_deviceId">Device ID. This can be null.</param>
        /// <returns>The web service address from SDS. If not retrieved, null will be returned.</returns>
        public static string GetUrlFromSds(string i_serviceName, IPAddress i_targetIp, WsAccessInfo i_wsAccessInfo, EfiInfo i_efiInfo, string i_deviceId)
        {
            if (string.IsNullOrEmpty(i_serviceName))
            {
                // Null and empty are reported with different exception types so callers can tell a
                // missing name from a blank one.
                throw (i_serviceName == null) ? new ArgumentNullException(nameof(i_serviceName)) : new ArgumentException($"{nameof(i_serviceName)} is empty.");
            }
            string deviceId = (i_deviceId != null) ? i_deviceId : "";

            SdsClient sdsClient = new SdsClient(i_targetIp, i_wsAccessInfo, i_efiInfo, deviceId);

            // Get ServiceInfo and ServiceKey.
            List<ServiceInfo> infoList = sdsClient.FindeService(i_serviceName);
            string serviceKey = null;
            if (infoList != null && infoList.Count != 0)
            {
                // Only the first service found is used; any further matches for the same name are
                // ignored.
                serviceKey = infoList[0].Key;
            }
            else
            {
                s_logger.Warn("[" + deviceId + "] ServiceKey is null.");
                return null;
            }

            // Get ServiceDetail.
            ServiceDetail detail = sdsClient.GetServiceDetail(serviceKey);
            if (detail == null)
            {
                s_logger.Warn("[" + deviceId + "] ServiceDetail is null.");
                return null;
            }
            return detail.Url;
        }

        /// <summary>
        /// Get the web service address from MIB.
        /// </summary>
        /// <param name="i_serviceNameList">MIB Name List. This cannot be null.</param>
        /// <param name="i_targetIp">Access destination IP address. This cannot be null.</param>
        /// <param name="i_snmpParams">SNMP Parameters. This cannot be null.</param>
        /// <param name="i_deviceId">Device ID. This can be null.</param>
        /// <param name="o_snmpPrefs">Preferences which was used in getting url. This cannot be null when this method returns true.</param>
        /// <returns>A list of web service address. If not retrieved, null will be returned.</returns>
        public static List<MibServiceInfo> GetUrlFromMib(List<string> i_serviceNameList, IPAddress i_targetIp,
                                                         SnmpParameters i_snmpParams, string i_deviceId, out SnmpPreferences o_snmpPrefs)
        {
            // ----------------------------------------
            // Check parameters.
            // ----------------------------------------
            CheckParams(i_serviceNameList, i_targetIp, i_snmpParams, ref i_deviceId);

            // Stays null unless at least one requested name matches, so a non-null o_snmpPrefs
            // means some URL came from these preferences.
            o_snmpPrefs = null;

            // ----------------------------------------
            // Create web service instance.
            // ----------------------------------------
            SnmpPreferences prefs = (i_snmpParams is SnmpV1Parameters) ? (SnmpPreferences)(new SnmpV1Preferences()) : (SnmpPreferences)(new SnmpV3Preferences());

            // ----------------------------------------
            // Get web service information.
            // ----------------------------------------
            List<WebServiceInfo> webServiceInfoList;
            if (!GetWebServiceInfo(i_targetIp, i_snmpParams, prefs, i_deviceId, out webServiceInfoList))
            {
                // Null, not an empty list, means the device returned no web service data at all;
                // an empty list means data came back but none of the requested names were in it.
                return null;
            }

            // ----------------------------------------
            // Create return value.
            // ----------------------------------------
            List<MibServiceInfo> retInfoList = new List<MibServiceInfo>();
            foreach (string serviceName in i_serviceNameList)
            {
                WebServiceInfo webServiceInfo = webServiceInfoList.Find(p => p.CanWebServiceInfoName.Equals(serviceName));
                if (webServiceInfo != null)
                {
                    MibServiceInfo mibServiceInfo = new MibServiceInfo()
                    {
                        Name = serviceName,
                        Url = webServiceInfo.CanWebServiceInfoLocation,
                        IsValid = (1 == webServiceInfo.CanWebServiceInfoState),
                    };
                    retInfoList.Add(mibServiceInfo);
                    o_snmpPrefs = prefs;
                }
            }
            return retInfoList;
        }

        /// <summary>
        /// Enable web service by MIB access.
        /// </summary>
        /// <param name="i_serviceNameList">Service name List. This cannot be null.</param>
        /// <param name="i_targetIp">Access destination IP address. This cannot be null.</param>
        /// <param name="i_snmpParams">SNMP Parameters. This cannot be null.</param>
        /// <param name="i_deviceId">Device ID. This can be null.</param>
        /// <param name="o_serviceStatusList">A list of the service status.</param>
        /// <param name="o_readSnmpPrefs">Snmp preferences which used getting value. If getting value fails, then null will be returned.</param>
        /// <param name="o_writeSnmpPrefs">Snmp preferences which used setting value. If setting value is not required, then null will be returned.</param>
        /// <returns>True when the MIB access success.</returns>
        public static bool EnableMibWebService(List<string> i_serviceNameList, IPAddress i_targetIp, SnmpParameters i_snmpParams, string i_deviceId,
                                                out List<ServiceStatus> o_serviceStatusList, out SnmpPreferences o_readSnmpPrefs, out SnmpPreferences o_writeSnmpPrefs)
        {
            // ----------------------------------------
            // Check parameters.
            // ----------------------------------------
            CheckParams(i_serviceNameList, i_targetIp, i_snmpParams, ref i_deviceId);

            o_serviceStatusList = null;
            o_readSnmpPrefs = null;
            o_writeSnmpPrefs = null;

            // ----------------------------------------
            // Create web service instance.
            // ----------------------------------------
            SnmpPreferences prefs = (i_snmpParams is SnmpV1Parameters) ? (SnmpPreferences)(new SnmpV1Preferences()) : (SnmpPreferences)(new SnmpV3Preferences());

            // ----------------------------------------
            // Get web service information.
            // ----------------------------------------
            List<WebServiceInfo> webServiceInfoList;
            if (!GetWebServiceInfo(i_targetIp, i_snmpParams, prefs, i_deviceId, out webServiceInfoList))
            {
                return false;
            }

            // ----------------------------------------
            // Check web service information.
            // ----------------------------------------
            List<WebServiceInfo> setInfoList;
            // Marks each state-2 entry as state 1 and collects it in setInfoList;
            // o_serviceStatusList gets one entry per requested name, in the same order.
            CheckWebServiceInfo(webServiceInfoList, i_serviceNameList, i_deviceId, out o_serviceStatusList, out setInfoList);

            // ----------------------------------------
            // Set webServiceInfo.
            // ----------------------------------------
            if (setInfoList.Count > 0)
            {
                // A separate preferences object is used for the write so that the read preferences
                // and write preferences can be reported back independently.
                SnmpPreferences setPrefs = (i_snmpParams is SnmpV1Parameters) ? (SnmpPreferences)(new SnmpV1Preferences()) : (SnmpPreferences)(new SnmpV3Preferences());
                s_logger.Trace($"[{i_deviceId}] Start WebServiceInfo.Set(). SnmpV1=[{i_snmpParams is SnmpV1Parameters}]");
                WebServiceInfo.Set(setInfoList, i_targetIp, i_deviceId, i_snmpParams, setPrefs);
                s_logger.Trace("[" + i_deviceId + "] End WebServiceInfo.Set().");
                o_writeSnmpPrefs = setPrefs;
            }

            // ----------------------------------------
            // Monitor web service information.
            // ----------------------------------------
            if (!GetWebServiceInfo(i_targetIp, i_snmpParams, prefs, i_deviceId, out webServiceInfoList))
            {
                // If the second read fails, o_serviceStatusList and o_writeSnmpPrefs are still
                // filled from the first read and the write, but o_readSnmpPrefs stays null.
                return false;
            }

            // Update serviceStatusList.
            foreach (string serviceName in i_serviceNameList)
            {
                // The index always exists because CheckWebServiceInfo added one status for every
                // name in i_serviceNameList.
                int monitorServiceNameIndex = o_serviceStatusList.FindIndex(p => p.ServiceName == serviceName);
                WebServiceInfo webServiceInfo = webServiceInfoList.Find(p => p.CanWebServiceInfoName == serviceName);
                // Only services that were expired before the write are upgraded; a service that
                // stays in state 2 after the write keeps IsValid false.
                if (o_serviceStatusList[monitorServiceNameIndex].NeedsUpdated && webServiceInfo != null && webServiceInfo.CanWebServiceInfoState == 1)
                {
                    o_serviceStatusList[monitorServiceNameIndex].IsValid = true;
                    s_logger.Debug("[" + i_deviceId + "] CanWebServiceInfoName=[" + webServiceInfo.CanWebServiceInfoName + "] "
                                 + $"CanWebServiceInfoState=[{webServiceInfo.CanWebServiceInfoState}]");
                }
            }

            // Set only after both reads succeed, so a non-null o_readSnmpPrefs means the returned
            // statuses reflect the second read.
            o_readSnmpPrefs = prefs;
            return true;
        }

        /// <summary>
        /// Check parameters.
        /// </summary>
        /// <param name="i_serviceNameList">Service name List. This cannot be null.</param>
        /// <param name="i_targetIp">Access destination IP address. This cannot be null.</param>
        /// <param name="i_snmpParams">SNMP Parameters. This cannot be null.</param>
        /// <param name="io_deviceId">Device ID. This can be changed into empty if null is set.</param>
        private static void CheckParams(List<string> i_serviceNameList, IPAddress i_targetIp, SnmpParameters i_snmpParams, ref string io_deviceId)
        {
            if (i_serviceNameList == null)
            {
                throw new ArgumentNullException(nameof(i_serviceNameList));
            }
            if (i_serviceNameList.Count == 0)
            {
                throw new ArgumentException(nameof(i_serviceNameList) + " is empty.");
            }
            if (i_targetIp == null)
            {
                throw new ArgumentNullException(nameof(i_targetIp));
            }
            if (i_targetIp.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork
                && i_targetIp.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                throw new ArgumentException($"IPAddress is not supported. AddresFamily=[{i_targetIp.AddressFamily}]");
            }
            if (i_snmpParams == null)
            {
                throw new ArgumentNullException(nameof(i_snmpParams));
            }
            // A null device ID becomes an empty string so the log prefixes built from it never
            // print a null.
            io_deviceId = (io_deviceId != null) ? io_deviceId : "";
        }

        /// <summary>
        /// Get web service information.
        /// </summary>
        /// <param name="i_targetIp">Access destination IP address. This cannot be null.</param>
        /// <param name="i_snmpParams">SNMP Parameters. This cannot be null.</param>
        /// <param name="i_snmpPrefs">Use snmp preferences. This cannot be null.</param>
        /// <param name="i_deviceId">Device Id. This can be null.</param>
        /// <param name="o_infoList">A list of web service information. If not retrieved, null will be set and return false.</param>
        /// <returns>Web service information is retrieved -> true</returns>
        private static bool GetWebServiceInfo(IPAddress i_targetIp, SnmpParameters i_snmpParams, SnmpPreferences i_snmpPrefs, string i_deviceId, out List<WebServiceInfo> o_infoList)
        {
            s_logger.Trace($"[{i_deviceId}] Start WebServiceInfo.Get(). SnmpV1=[{i_snmpParams is SnmpV1Parameters}]");
            o_infoList = WebServiceInfo.Get(i_targetIp, i_snmpParams, i_snmpPrefs);
            s_logger.Trace("[" + i_deviceId + "] End WebServiceInfo.Get().");
            // An empty result is treated the same as a failed read, so callers never receive an
            // empty list with true.
            if (o_infoList == null || o_infoList.Count == 0)
            {
                s_logger.Warn("[" + i_deviceId + "] No WebServiceInfo data.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check web service information.
        /// </summary>
        /// <param name="i_infoList">Get web service information.</param>
        /// <param name="i_serviceNameList">Service name List. This cannot be null.</param>
        /// <param name="i_deviceId">Device ID. This can be null.</param>
        /// <param name="o_serviceStatusList">Web service information.</param>
        /// <param name="o_setInfoList">Web service information to be set.</param>
        private static void CheckWebServiceInfo(List<WebServiceInfo> i_infoList,
                                                List<string> i_serviceNameList,
                                                string i_deviceId,
                                                out List<ServiceStatus> o_serviceStatusList,
                                                out List<WebServiceInfo> o_setInfoList)
        {
            o_serviceStatusList = new List<ServiceStatus>();
            o_setInfoList = new List<WebServiceInfo>();
            foreach (string serviceName in i_serviceNameList)
            {
                // Search i_infoList, and get WebServiceInfo.
                ServiceStatus serviceStatus = new ServiceStatus()
                {
                    ServiceName = serviceName
                };
                // A requested name the device does not report is only logged and marked not
                // available; it does not cause the method to fail.
                WebServiceInfo webServiceInfo = i_infoList.Find(p => p.CanWebServiceInfoName == serviceName);
                if (webServiceInfo == null)
                {
                    s_logger.Warn($"[{i_deviceId}] i_serviceName=[{serviceName}] No WebServiceInfo data.");
                    serviceStatus.IsAvailable = false;
                }
                else
                {
                    s_logger.Debug("[" + i_deviceId + "] CanWebServiceInfoName=[" + webServiceInfo.CanWebServiceInfoName + "] "
                                   + $"CanWebServiceInfoState=[{webServiceInfo.CanWebServiceInfoState}]");
                    serviceStatus.IsAvailable = true;

                    // State 1 is normal and state 2 is an expiration notice; any other state
                    // leaves the service available but IsValid and NeedsUpdated both false, and it
                    // is not written back.
                    if (webServiceInfo.CanWebServiceInfoState == 1)
                    {
                        serviceStatus.IsValid = true;
                        serviceStatus.NeedsUpdated = false;
                    }
                    else if (webServiceInfo.CanWebServiceInfoState == 2)
                    {
                        serviceStatus.IsValid = false;
                        serviceStatus.NeedsUpdated = true;

                        // Update WebServiceInfo.
                        // To expire the previous URL, set 1->2->1.
                        // * Confirmed in 6 series devices.
                        // 2:Service expiration notification.
                        // 1:Normal state.
                        webServiceInfo.CanWebServiceInfoState = 1;
                        o_setInfoList.Add(webServiceInfo);

                        s_logger.Debug("[" + i_deviceId + "] CanWebServiceInfoName=[" + webServiceInfo.CanWebServiceInfoName + "] "
                                       + $"NeedsUpdated=[{serviceStatus.NeedsUpdated}] " + $": Set CanWebServiceInfoState=[{webServiceInfo.CanWebServiceInfoState}]");
                    }
                }
                o_serviceStatusList.Add(serviceStatus);
            }
        }

        #region Value and Class field

        /// <summary>
        /// This is used to write an output log and an error log.
        /// </summary>
        static NLog.Logger s_logger = LogManager.GetCurrentClassLogger();

        #endregion Value and Class field
    }
}
