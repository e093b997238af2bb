using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    /// <summary>
    /// This class is used to configure HTTP server.
    /// </summary>
    public class ServerConfiguration
    {
        /// <summary>
        /// In minutes. AuthMessageHandler uses it for the sliding cookie expiry.
        /// </summary>
        public const int DefaultSessionTimeout = 20;
        /// <summary>
        /// Default route name, used unless RouteName is set.
        /// </summary>
        public const string DefaultRouteName = "AgentRestAPI";

        /// <summary>
        /// Configures session timeout by minutes.
        /// </summary>
        public int SessionTimeout { get; set; } = DefaultSessionTimeout;

        /// <summary>
        /// Configures the membership provider by setting a factory.
        /// </summary>
        public IMembershipProviderFactory MembershipProviderFactory { get; set; }

        /// <summary>
        /// The object store to store objects which is shared between HTTP messages.
        /// </summary>
        public IDictionary<string, object> ObjectStore { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Configures handers.
        /// </summary>
        public DelegatingHandler[] MessageHandlers { get; set; } = null;

        /// <summary>
        /// Route name to access API.
        /// </summary>
        public string RouteName { get; set; } = DefaultRouteName;

        /// <summary>
        /// Validator of CCA request.
        /// </summary>
        public Func<HttpMethod, HttpRequestHeaders, CcaRequestValidateResult> CcaRequestValidator { get; set; } =
            (m, h) => CcaRequestValidateResult.AuthError;

        /// <summary>
        /// The default CcaRequestValidator above returns AuthError for every request, so it must be
        /// replaced before any request can get OK.
        /// </summary>
        public enum CcaRequestValidateResult { OK, AuthError, ClockError }
    }
}
