using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using System;
using System.Collections.Generic;
using System.Net;

namespace Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig
{
    /// <summary>
    /// This class is used by the customer to get the service information for an end point.
    /// </summary>
    public abstract class AbsServiceControl
    {
        #region Properties

        /// <summary>
        /// Access destination IP address. This cannot be null.
        /// </summary>
        protected IPAddress TargetIp { get; set; }

        /// <summary>
        /// Web Service access information. This cannot be null.
        /// </summary>
        protected AccessInfo AccessInfo { get; set; }

        /// <summary>
        /// EFI information. This can be null.
        /// </summary>
        protected EfiInfo EfiInfo { get; set; }

        /// <summary>
        /// Device ID. This can be null.
        /// </summary>
        protected string DeviceId { get; set; }

        /// <summary>
        /// This is used to write an output log and an error log.
        /// </summary>
        private NLog.Logger Logger { get; set; }

        #endregion Properties

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="i_targetIp">Access destination IP address. This cannot be null.</param>
        /// <param name="i_accessInfo">Web Service access information. This cannot be null.</param>
        /// <param name="i_efiInfo">EFI information. This can be null.</param>
        /// <param name="i_deviceId">Device ID. This can be null.</param>
        /// <param name="i_logger">Logger. This can be null.</param>
        protected AbsServiceControl(IPAddress i_targetIp, AccessInfo i_accessInfo, EfiInfo i_efiInfo, string i_deviceId, NLog.Logger i_logger)
        {
            TargetIp = i_targetIp;
            AccessInfo = i_accessInfo;
            EfiInfo = i_efiInfo;
            // DeviceId is normalised to an empty string so that the log prefixes built from it
            // never print a null; TargetIp and AccessInfo are stored as given, and CheckProperties
            // is the place that rejects null for them.
            DeviceId = (i_deviceId != null) ? i_deviceId : "";
            // Logger may be null here; GetEndPointFromMib then writes no debug output.
            Logger = i_logger;
        }

        /// <summary>
        /// Get the end point list of service type.
        /// Use each class that inherits this class when get and set preference.
        /// </summary>
        /// <param name="i_serviceTypeDic">The key is the MIB service name. The value is the service type.</param>
        /// <param name="o_prefInfo">Information when acquiring the webservice using SNMP Get.</param>
        /// <returns>End point list of service type success.</returns>
        protected List<EndPointInfo> GetEndPointFromMib(Dictionary<string, ServiceType> i_serviceTypeDic, out PreferenceInfo o_prefInfo)
        {
            List<string> nameList = new List<string>();

            // Create query a list of MIB names.
            foreach (KeyValuePair<string, ServiceType> keyValue in i_serviceTypeDic)
            {
                Logger?.Debug($"[{this.DeviceId}] ServiceType=[{keyValue.Value}] ServiceName=[{keyValue.Key}]");
                nameList.Add(keyValue.Key);
            }
            // Get a list of services.
            List<MibServiceInfo> infoList = ServiceSettingAccessor.GetUrlFromMib(nameList, TargetIp, AccessInfo.SnmpParams, DeviceId, out SnmpPreferences snmpPrefs);
            // The preferences are returned even when no URL is found, so the caller can still see
            // which SNMP preferences were used; snmpPrefs itself is null when no requested name
            // matched.
            o_prefInfo = new PreferenceInfo()
            {
                SnmpPrefs = snmpPrefs,
            };

            // It is not the getting URL from MIB.
            if (infoList == null || infoList.Count == 0)
            {
                // Null rather than an empty list signals that the MIB gave nothing; callers must
                // check for null before iterating.
                Logger?.Debug("[" + this.DeviceId + "] URL is null.");
                return null;
            }

            // If the service that accessed it is known, browse and convert each service type.
            List<EndPointInfo> endPointList = new List<EndPointInfo>();
            // Iterating the dictionary instead of infoList keeps the result in the caller's
            // requested order and maps each MIB name back to its service type; names the device
            // did not report are skipped, so the result can be shorter than the dictionary.
            foreach (KeyValuePair<string, ServiceType> keyValue in i_serviceTypeDic)
            {
                // Find returns the first match, so if the device reported a name twice only the
                // first entry is used.
                MibServiceInfo mibServiceInfo = infoList.Find(p => p.Name == keyValue.Key);
                if (mibServiceInfo != null)
                {
                    endPointList.Add(new EndPointInfo()
                    {
                        ServiceType = keyValue.Value,
                        IsValid = mibServiceInfo.IsValid,
                        Url = mibServiceInfo.Url,
                    });
                    Logger?.Debug($"[{this.DeviceId}] ServiceType=[{keyValue.Value}] ServiceName=[{keyValue.Key}] Url=[{mibServiceInfo.Url}]");
                }
                else
                {
                    Logger?.Debug($"[{this.DeviceId}] ServiceType=[{keyValue.Value}] ServiceName=[{keyValue.Key}] Url is null.");
                }
            }
            return endPointList;
        }

        /// <summary>
        /// Check the constructor argument.
        /// </summary>
        /// <param name="i_targetIp">Access destination IP address. This cannot be null.</param>
        /// <param name="i_accessInfo">Web Service access information. This cannot be null.</param>
        protected void CheckProperties(IPAddress i_targetIp, AccessInfo i_accessInfo)
        {
            if (i_targetIp == null)
            {
                throw new ArgumentNullException(nameof(i_targetIp));
            }
            // Only IPv4 and IPv6 addresses are accepted; any other address family is rejected
            // before any network access is tried.
            if (i_targetIp.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork
                && i_targetIp.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                throw new ArgumentException($"IPAddress is not supported. AddresFamily=[{i_targetIp.AddressFamily}]");
            }
            if (i_accessInfo == null)
            {
                throw new ArgumentNullException(nameof(i_accessInfo));
            }
        }
    }
}
