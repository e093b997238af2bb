/*
 * Builds a WCF client proxy of type T for a SwA endpoint, choosing the binding and credentials
 * from the authentication type. CreateClient checks its inputs, decides SSL from the URL prefix,
 * normalizes the address through CreateUrl, and gives the chosen binding a fresh
 * SwaEncodingBindingElement for message encoding. WLS authentication uses a ClientSamlHttpBinding
 * plus an STSClientBehavior carrying the SAML assertion ID. Basic uses CustomWsHttpBinding with
 * Basic HTTP authentication and user-name credentials, and any other type gets an anonymous
 * CustomWsHttpBinding. All three branches pass true for the binding's last flag.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Swa
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using NLog;
    using Selnevel.PelneNex.Protocol.Wls.WlsAccess.ExtendingWCF;
    using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
    using Selnevel.BRIDEMEX.Protocol.Config.Swa.WCF;

    /// <summary>
    /// SwaClientFactory class
    /// </summary>
    public static class SwaClientFactory
    {
        /// <summary>
        /// logger
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// formatter key http string
        /// </summary>
        private const string FORMAT_URL = "http";

        /// <summary>
        /// formatter key http port
        /// </summary>
        private const int FORMAT_PORT = 80;

        /// <summary>
        /// create client for SWA
        /// </summary>
        /// <typeparam name="T">proxy type</typeparam>
        /// <typeparam name="U">proxy argument type</typeparam>
        /// <param name="i_url">access url</param>
        /// <param name="i_wsAccessInfo">web service access info</param>
        /// <param name="i_authInfo">authenticate info</param>
        /// <param name="i_deviceId">deviceId</param>
        /// <returns>proxy</returns>
        public static T CreateClient<T, U>(string i_url, WsAccessInfo i_wsAccessInfo, AuthInfo i_authInfo, string i_deviceId)
                where T : ClientBase<U> where U : class
        {
            var proxy = default(T);
            // The URL is checked first, so a null URL throws even when the other arguments are
            // missing too.
            if (i_url == null)
            {
                throw new ArgumentNullException("i_url");
            }

            var wsAccessInfo = i_wsAccessInfo;
            // A missing WsAccessInfo is not an error: a new instance supplies the timeout and
            // proxy settings, and the device ID only labels the log line.
            if (wsAccessInfo == null)
            {
                s_logger.Debug("[" + i_deviceId + "] WsAccessInfo is null. Set default value.");
                wsAccessInfo = new WsAccessInfo();
            }

            if(i_authInfo == null)
            {
                throw new ArgumentNullException("i_authInfo");
            }

            // Only WLS needs a token and only Basic needs a user name and password; any other type
            // passes with these fields null.
            if(i_authInfo.Type == AuthType.WLS && i_authInfo.Token == null)
            {
                throw new ArgumentNullException("i_authInfo.Token");
            }

            if(i_authInfo.Type == AuthType.Basic)
            {
                if(i_authInfo.UserName == null)
                {
                    throw new ArgumentNullException("i_authInfo.UserName");
                }
                if(i_authInfo.Password == null)
                {
                    throw new ArgumentNullException("i_authInfo.Password");
                }
            }
            // SSL is decided by a case-sensitive prefix test, so a URL starting with upper-case
            // HTTPS takes the non-SSL path and CreateUrl rewrites it to http on port 80.
            bool useSsl = i_url.StartsWith("https");

            EndpointAddress address = new EndpointAddress(CreateUrl(i_url, useSsl));
            // One encoding element is made per call and handed to whichever binding is chosen
            // below.
            SwaEncodingBindingElement customBindingElement = new SwaEncodingBindingElement();

            if (AuthType.WLS == i_authInfo.Type)
            {
                var binding = new ClientSamlHttpBinding(
                                                 wsAccessInfo.Timeout,
                                                 wsAccessInfo.IsProxy,
                                                 customBindingElement,
                                                 useSsl,
                                                 true); 
                // T must have a public constructor taking a binding and an endpoint address;
                // otherwise Activator throws MissingMethodException.
                proxy = (T)Activator.CreateInstance(typeof(T), binding, address);

                var stsClientBehavior = new STSClientBehavior(true);
                // The assertion ID is taken only when the token is a SamlSecurityToken; any other
                // token type leaves it null without failing.
                stsClientBehavior.AssertionID = (i_authInfo.Token as System.IdentityModel.Tokens.SamlSecurityToken)?.Assertion.AssertionId;
               
                proxy.Endpoint.Behaviors.Add(stsClientBehavior);
            }
            else if(AuthType.Basic == i_authInfo.Type)
            {
                var binding = new CustomWsHttpBinding(
                                                 wsAccessInfo.Timeout,
                                                 wsAccessInfo.IsProxy,
                                                 customBindingElement,
                                                 useSsl,
                                                 true,
                                                 AuthenticationSchemes.Basic);
                proxy = (T)Activator.CreateInstance(typeof(T), binding, address);
                // These user-name credentials are what Basic HTTP authentication on the transport
                // sends; they are set on the proxy right after creation, before it is opened.
                proxy.ClientCredentials.UserName.UserName = i_authInfo.UserName;
                proxy.ClientCredentials.UserName.Password = i_authInfo.Password;
            }
            else
            {
                // Any authentication type other than WLS and Basic falls through to anonymous HTTP
                // authentication.
                var binding = new CustomWsHttpBinding(
                                                 wsAccessInfo.Timeout,
                                                 wsAccessInfo.IsProxy,
                                                 customBindingElement,
                                                 useSsl,
                                                 true,
                                                 AuthenticationSchemes.Anonymous);
                proxy = (T)Activator.CreateInstance(typeof(T), binding, address);
            }

            return proxy;
        }
        
        /// <summary>
        /// create url
        /// </summary>
        /// <param name="i_url">url</param>
        /// <param name="i_useSsl">ssl flag</param>
        /// <returns>url string</returns>
        /// <remarks>
        /// 入力された　URLを、 formaterにあわせて、変換します。
        /// </remarks>
        private static string CreateUrl(string i_url, bool i_useSsl)
        {
            // The Uri constructor throws UriFormatException for a relative or malformed URL.
            Uri url = new Uri(i_url);
            if (i_useSsl == false)
            {
                return new UriBuilder(FORMAT_URL, url.Host, FORMAT_PORT, url.LocalPath).ToString();
            }
            // SSL addresses are used unchanged, keeping their port and query.
            return url.ToString();
        }
    }
}
