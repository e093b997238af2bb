using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web;

namespace Selnevel.BRIDEMEX.MC.Commons
{
    /// <summary>
    /// Address and request helpers. IPv4 addresses are held as longs in network order
    /// (10.0.0.1 is 167772161), 0 standing for no address.
    /// </summary>
    public static class NetUtils
    {
        private const string DefaultLang = "en";

        public static long IPv4AddressToLong(IPAddress i_address)
        {
            if (i_address == null)
            {
                return 0L;
            }
            var bytes = i_address.MapToIPv4().GetAddressBytes();
            return ((long)bytes[0] << 24) | ((long)bytes[1] << 16) | ((long)bytes[2] << 8) | bytes[3];
        }

        public static IPAddress LongToIPv4Address(long i_address)
        {
            return new IPAddress(new[] { (byte)(i_address >> 24), (byte)(i_address >> 16), (byte)(i_address >> 8), (byte)i_address });
        }

        /// <summary>
        /// A literal address as is, else the first address DNS gives (IPv4 first); null when the
        /// name does not resolve.
        /// </summary>
        public static IPAddress GetHostAddress(string i_host)
        {
            if (string.IsNullOrWhiteSpace(i_host))
            {
                return null;
            }
            if (IPAddress.TryParse(i_host, out var address))
            {
                return address;
            }
            try
            {
                return Dns.GetHostAddresses(i_host).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// An address a device can be reached at: not unspecified, broadcast or multicast.
        /// </summary>
        public static bool IsValidHostIP(IPAddress i_address)
        {
            if (i_address == null || i_address.Equals(IPAddress.Any) || i_address.Equals(IPAddress.IPv6Any)
                || i_address.Equals(IPAddress.Broadcast) || i_address.IsIPv6Multicast)
            {
                return false;
            }
            if (i_address.AddressFamily == AddressFamily.InterNetwork)
            {
                var first = i_address.GetAddressBytes()[0];
                return first != 0 && (first < 224 || first > 239);
            }
            return true;
        }

        /// <summary>
        /// The first IPv4 address of an active, non-loopback interface; null when there is none.
        /// </summary>
        public static IPAddress GetMyAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
        }

        /// <summary>
        /// The local address this machine uses to reach i_host.
        /// </summary>
        public static IPAddress GetMyAddress(string i_host)
        {
            var remote = GetHostAddress(i_host);
            if (remote == null)
            {
                return GetMyAddress();
            }
            using (var socket = new Socket(remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(remote, 9);
                return ((IPEndPoint)socket.LocalEndPoint).Address;
            }
        }

        /// <summary>
        /// The URL with its host name replaced by the host's address; null when the URL is not
        /// absolute or the host does not resolve.
        /// </summary>
        public static string ReplaceHostByAddr(string i_url)
        {
            if (!Uri.TryCreate(i_url, UriKind.Absolute, out var uri))
            {
                return null;
            }
            if (uri.HostNameType == UriHostNameType.IPv4 || uri.HostNameType == UriHostNameType.IPv6)
            {
                return i_url;
            }
            var address = GetHostAddress(uri.DnsSafeHost);
            if (address == null)
            {
                return null;
            }
            var text = address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + address + "]" : address.ToString();
            var start = i_url.IndexOf(uri.Host, i_url.IndexOf("://", StringComparison.Ordinal) + 3, StringComparison.OrdinalIgnoreCase);
            return i_url.Substring(0, start) + text + i_url.Substring(start + uri.Host.Length);
        }

        /// <summary>
        /// The language of the request's Accept-Language header with the highest quality; "en"
        /// when there is none.
        /// </summary>
        public static string GetUserLang(HttpRequestMessage i_request)
        {
            return i_request?.Headers.AcceptLanguage
                       .OrderByDescending(l => l.Quality ?? 1.0)
                       .Select(l => l.Value)
                       .FirstOrDefault(v => !string.IsNullOrEmpty(v) && v != "*")
                   ?? DefaultLang;
        }

        /// <summary>
        /// Media type of a file extension (".js" or "js").
        /// </summary>
        public static MediaTypeHeaderValue GetMediaTypeOf(string i_extension)
        {
            var ext = (i_extension ?? "").TrimStart('.');
            return new MediaTypeHeaderValue(MimeMapping.GetMimeMapping("file." + ext));
        }
    }
}
