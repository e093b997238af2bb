using System.Net;
using System.Net.Sockets;

namespace Selnevel.BRIDEMEX.MC.Commons.Util
{
    /// <summary>
    /// Helpers of the firmware update (the DFU agent's FirmwareUpdater and FirmwareUpdateTask).
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The address as a URL host: an IPv6 address in brackets.
        /// </summary>
        public static string ToUrlHost(IPAddress i_address)
        {
            return i_address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + i_address + "]" : i_address.ToString();
        }
    }
}
