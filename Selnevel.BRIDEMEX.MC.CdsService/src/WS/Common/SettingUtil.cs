using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

using NLog;

using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS.Common
{
    public static class SettingUtil
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Generate common part of URL with http(s)
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethod Type</param>
        /// <param name="i_isClientSslAvailable">The request's SslAvailablile protocol</param>
        /// <param name="o_urlCommon">URL's Common part</param>
        /// <returns>Response information</returns>
        public static responseType GetUrlCommon(uint i_soapMethodType, bool? i_isClientSslAvailable, out string o_urlCommon)
        {
            s_logger.Trace("start.");
            
            o_urlCommon = null;
            string protocol = null;
            string port = null;
       
            // Get the setting of local communication
            string serverName;
            byte hightPriorityProtocol;
            string httpPort;
            string httpsPort;

            responseType response = GetCommunicationSetting(i_soapMethodType, out serverName, out hightPriorityProtocol, out httpPort, out httpsPort);
            if (!response.IsSucceed())
            {
                return response;
            }

            if (GetAddressType(serverName) == IpAddressType.ADDR_IPV6)
            {
                serverName = '[' + serverName + ']';
            }
            // Common part URI generation
            if (i_isClientSslAvailable != true || hightPriorityProtocol == 1)
            {
                // http communication
                protocol = "http";
                port = httpPort;
            }
            else
            {
                // https communication
                protocol = "https";
                port = httpsPort;
            }

            try
            {
                o_urlCommon = string.Format("{0}://{1}:{2}/{3}/", protocol, serverName, port, "api/v1/storages");
            }
            catch (Exception e)
            {
                s_logger.Error("Create URL Common error");
                s_logger.Error(e);

                return ResponseTypeExtension.ToSystemError(new responseType(),
                                         i_soapMethodType,
                                         e.Message);
            }

            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// Generate common part of URL with http(s)
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethod Type</param>
        /// <param name="i_isClientSslAvailable">The request's SslAvailablile protocol</param>
        /// <param name="o_urlCommon">URL's Common part</param>
        /// <returns>Response information</returns>
        public static responseType GetAgentUrlCommon(Agent i_agent,
                                                    uint i_soapMethodType,
                                                    bool? i_isClientSslAvailable,
                                                    out string o_urlCommon)
        {
            o_urlCommon = null;
            string protocol = null;
            string port = null;

            var ip = i_agent.IPAddress.ToString();

            if (GetAddressType(ip) == IpAddressType.ADDR_IPV6)
            {
                ip = '[' + ip + ']';
            }
            // Common part URI generation
            if (i_isClientSslAvailable != true)
            {
                // http communication
                protocol = "http";
                port = i_agent.HttpPort.ToString();
            }
            else
            {
                // https communication
                protocol = "https";
                port = i_agent.HttpsPort.ToString();
            }

            o_urlCommon = string.Format("{0}://{1}:{2}/{3}/", protocol, ip, port, "cache");

            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// Judge to cache the Public Files by config
        /// </summary>
        /// <returns>true: On, false: Off</returns>
        public static bool IsCachePublicFilesEnabled()
        {
            // Refreshing the section first lets edits to the config file take effect without a
            // restart. The comparison ignores case, so on, On and ON all enable caching.
            ConfigurationManager.RefreshSection("appSettings");
            return ConfigurationManager.AppSettings["CachePublicFilesEnabled"].ToUpper().Equals("ON");
        }

        /// <summary>
        /// Get uri commom information
        /// </summary>
        /// <param name="i_soapMethodType">SoapMethod Type</param>
        /// <param name="o_serverName">The server name of own machine.</param>
        /// <param name="o_httpPort">The HTTP port of own machine.</param>
        /// <param name="o_httpsPort">The HTTPS port of own machine</param>
        private static responseType GetCommunicationSetting(uint i_soapMethodType, out string o_serverName, out byte o_hightPriorityProtocol,
            out string o_httpPort, out string o_httpsPort)
        {
            // The priority is set to 0 first so that it is defined on the early error returns.
            o_hightPriorityProtocol = 0;
            o_serverName = AppSettings.SiteAddress;
            // A null or loopback site address is replaced with the machine's own address, because
            // a loopback host in the URL would not point a remote client at this server.
            if (o_serverName == null || o_serverName == "localhost" || o_serverName == "127.0.0.1")
            {
                o_serverName = NetUtils.GetMyAddress().ToString();
            }
            o_httpPort = AppSettings.HttpPort;
            o_httpsPort = AppSettings.HttpsPort;

            // A missing host or either missing port fails the whole call, even though only one
            // port is used afterwards.
            if (o_serverName == null || o_httpPort == null || o_httpsPort == null)
            {
                s_logger.Error("error. get ConfigurationManager.AppSettings.");
                return ResponseTypeExtension.ToSystemError(new responseType(), i_soapMethodType, "");
            }

            string priorityProtocol = null;
            try
            {
                using (LocalConfigProvider provider = new LocalConfigProvider())
                {
                    priorityProtocol = provider.GetConfig("cdsService", "HighPriorityProtocol");
                }
            }
            catch (Exception e)
            {
                responseType response = ResponseTypeExtension.ToDbError(new responseType(),
                                                                        i_soapMethodType,
                                                                        e);

                s_logger.Warn("GetUrlCommon interrupted. ResultCode:{0:X}", response.resultCode);
                s_logger.Warn(e);

                return response;
            }

            // A value that is present but is not a byte, such as "300" or "abc", is a system
            // error. An absent value falls back to the Https protocol code.
            if (priorityProtocol != null)
            {
                if (!(byte.TryParse(priorityProtocol, out o_hightPriorityProtocol)))
                {
                    s_logger.Error("error. get priCommunicationProtocol.");
                    return ResponseTypeExtension.ToSystemError(new responseType(), i_soapMethodType, "");
                }
            }
            else
            {
                o_hightPriorityProtocol = (byte)Model.Protocol.Https;
            }
            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// GetAddress type
        /// </summary>
        /// <param name="i_ipAddress">Location</param>
        private static IpAddressType GetAddressType(string i_ipAddress)
        {
            IPAddress outIpAddress;
            // Only a dotted four-part string counts as IPv4, because TryParse also accepts short
            // forms such as "10.1", which fall through to hostname here. Any text that does not
            // parse is treated as a hostname.
            if (IPAddress.TryParse(i_ipAddress, out outIpAddress))
            {
                if (outIpAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (i_ipAddress.Split('.').Length == 4)
                    {
                        s_logger.Trace("IPAddress is IPv4");
                        return IpAddressType.ADDR_IPV4;
                    }
                }
                else if (outIpAddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    s_logger.Trace("IPAddress is IPv6");
                    return IpAddressType.ADDR_IPV6;
                }
            }

            return IpAddressType.ADDR_HOSTNAME;
        }

        /// <summary>
        /// IP Address Type
        /// </summary>
        enum IpAddressType
        {
            ADDR_IPV4,
            ADDR_IPV6,
            ADDR_HOSTNAME
        }
    }
}
