/*
 * Listens on a fixed IPv4 multicast group and port and passes each notification to a
 * DevicePowerStateObserver. The task starts automatically and runs no subtasks, so OnSubtaskEnd
 * throws NotSupportedException.
 */
using Selnevel.PelneNex.Protocol.SlpSAA;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using System.Net.Sockets;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.PowerMonitor
{
    [AutoStart]
    public class PrinterPowerMonitorTask : TaskBase
    {
        private const string MULTICAST_IP = "239.255.255.253";
        private const int PORT = 11427;

        protected override void Go()
        {
            NotifyListener listener = new NotifyListener(AddressFamily.InterNetwork, PORT, MULTICAST_IP);
            listener.Subscribe(new DevicePowerStateObserver());
            listener.Start();
        }

        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            throw new System.NotSupportedException();
        }
    }
}
