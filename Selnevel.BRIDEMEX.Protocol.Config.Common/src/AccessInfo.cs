/*
 * Groups web-service access settings with SNMP parameters so both travel as one object.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    using Selnevel.PelneNex.Protocol.Snmp.Smop;

    public class AccessInfo
    {
        public WsAccessInfo WsAccessInfo { get; set; }

        public SnmpParameters SnmpParams { get; set; }
    }
}
