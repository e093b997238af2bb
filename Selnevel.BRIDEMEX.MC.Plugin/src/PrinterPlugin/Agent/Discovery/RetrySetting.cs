/*
 * Holds an address string and a count, both set by the constructor and publicly settable.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.Discovery
{
    public class RetrySetting
    {
        public string IpAddress { get; set; }

        public int Count { get; set; }

        public RetrySetting(string ipAddress, int count)

        {
            IpAddress = ipAddress;
            Count = count;
        }
    }
}
