/*
 * Base for device tests, where the JSON target holds either an IP literal or a host name, resolved
 * by GetAddress.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest
{
	public abstract class TestBase
	{
		[JsonProperty (PropertyName = "target")]
		public string Target { get; set; }

		public IPAddress GetAddress ()
		{
			IPAddress addr;
			// An IP literal is returned as is, even a loopback address. A host name is looked up
			// in DNS, taking the first non-loopback IPv4 address, then IPv6, else null.
			if (IPAddress.TryParse (Target, out addr))
				return addr;
			var dns = Dns.GetHostEntry (Target);
            addr = dns.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return addr ?? dns.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6 && !IPAddress.IsLoopback(a));
		}

		public abstract TestResult Test ();
	}
}
