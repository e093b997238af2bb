/*
 * Holds per-device retry data for status polling: device id, target address, SNMP community, a
 * version flag and a count.
 */
using System;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.StatusMonitor
{
    internal class RetrySetting
    {
        public Guid DeviceId { get; set; }

        public IPAddress IpAddress { get; set; }

        public string Community { get; set; }

        public bool IsSnmpV3 { get; set; }

        /// <summary>
        /// This is true whenever a community string is present, regardless of IsSnmpV3, so both
        /// flags can be true together.
        /// </summary>
        public bool IsSnmpV1
        {
            get
            {
                return String.IsNullOrEmpty(Community) ? false : true;
            }
        }

        public int Count { get; set; }

        public RetrySetting(Guid deviceId, IPAddress ipAddr, string community, bool isV3, int count)
        {
            DeviceId = deviceId;
            IpAddress = ipAddr;
            Community = community;
            IsSnmpV3 = isV3;
            Count = count;
        }
    }
}
