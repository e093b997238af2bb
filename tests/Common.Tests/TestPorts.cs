using System.Net;
using System.Net.Sockets;

namespace Common.Tests
{
	internal static class TestPorts
	{
		/// <summary>A free TCP port on the loopback address.</summary>
		public static int Free()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
