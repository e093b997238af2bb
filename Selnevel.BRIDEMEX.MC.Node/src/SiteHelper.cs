/*
 * Builds this node's HTTPS base URL from a host address and the configured port. GetSiteAddress
 * takes the configured address unless it is unset or a loopback name, then the address from
 * NetUtils, then the DNS entry for this host, tried in order: non-loopback IPv4, link-local IPv6,
 * any non-loopback IPv6, and finally the IPv4 loopback. IPv6 results from DNS are bracketed so
 * GetSiteUrl can append a port.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigUtils;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Helper for constructing site URLs
    /// </summary>
    public static class SiteHelper
    {
        /// <summary>
        /// Get the site url.
        /// </summary>
        /// <returns>Returns the site url</returns>
        public static string GetSiteUrl()
        {
            return $"https://{GetSiteAddress()}:{AppSettings.HttpsPort ?? "443"}/";
        }

        /// <summary>
        /// Get the site address.
        /// </summary>
        /// <returns>Returns the site address</returns>
        public static string GetSiteAddress()
        {
            var siteAddress = AppSettings.SiteAddress;
            if (siteAddress == null || siteAddress == "localhost" || siteAddress == "127.0.0.1")
            {
                siteAddress = NetUtils.GetMyAddress()?.ToString();
            }
            if (siteAddress != null)
            {
                return siteAddress;
            }

            // Reached only when neither the setting nor NetUtils produced an address.
            var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            siteAddress = hostEntry.AddressList.FirstOrDefault(
                a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))?.ToString();
            if (siteAddress == null)
            {
                siteAddress = hostEntry.AddressList.FirstOrDefault(
                    a => a.AddressFamily == AddressFamily.InterNetworkV6 &&
                         !IPAddress.IsLoopback(a) && a.IsIPv6LinkLocal)?.ToString();
                if (siteAddress != null)
                {
                    // An IPv6 literal must be bracketed in a URL, so the port suffix is not read
                    // as part of the address.
                    siteAddress = "[" + siteAddress + "]";
                }
            }
            if (siteAddress == null)
            {
                siteAddress = hostEntry.AddressList.FirstOrDefault(
                    a => a.AddressFamily == AddressFamily.InterNetworkV6 && !IPAddress.IsLoopback(a))?.ToString();
                if (siteAddress != null)
                {
                    siteAddress = "[" + siteAddress + "]";
                }
            }

            if (siteAddress == null)
            {
                siteAddress = IPAddress.Loopback.ToString();
            }
            return siteAddress;
        }
    }
}
