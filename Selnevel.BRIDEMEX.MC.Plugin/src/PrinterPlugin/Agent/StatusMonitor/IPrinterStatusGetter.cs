using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.StatusMonitor
{
    /// <summary>
    /// A status getter for one kind of printer; the status monitor asks each registered getter
    /// and the first that matches supplies the status.
    /// </summary>
    public interface IPrinterStatusGetter
    {
        bool Match(DeviceDTO device, IPAddress addr, SnmpParameters snmpParams);

        PrinterStatusDto GetStatus(IPAddress addr, SnmpParameters snmpParams);
    }
}
