using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Web.Security;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.AuthHandler
{
    /// <summary>
    /// A auth handler to handle requests which don't require authetication.
    /// </summary>
    public class AnonymousHandler : AuthHandlerBase
    {
        private readonly IDictionary<string, ICollection<HttpMethod>> m_anonymousList;

        /// <summary>
        /// Create a anonymous handler.
        /// </summary>
        /// <param name="list">The list of anonymous paths.</param>
        public AnonymousHandler(IDictionary<string, ICollection<HttpMethod>> list)
        {
            this.m_anonymousList = new Dictionary<string, ICollection<HttpMethod>>();
            foreach (var absPath in list.Keys)
            {
                // Keys and request paths are both lowered with the invariant culture, so matching
                // ignores case. Two keys that differ only in case make Dictionary.Add throw.
                m_anonymousList.Add(absPath.ToLower(CultureInfo.InvariantCulture), list[absPath]);
            }
        }

        /// <summary>
        /// Handle request.
        /// </summary>
        /// <param name="request">The http request message.</param>
        /// <param name="config">Server configuration.</param>
        /// <param name="ticket">The authentication ticket</param>
        /// <param name="response">The http response message.</param>
        public override bool HandleRequest(HttpRequestMessage request, ServerConfiguration config, out FormsAuthenticationTicket ticket, out HttpResponseMessage response)
        {
            response = null;
            ticket = null;

            var path = request.RequestUri.AbsolutePath.ToLower(CultureInfo.InvariantCulture);
            var method = request.Method;
            // This is a prefix match, so "/api" also covers "/apix". A true result with a null
            // response and null ticket lets the request through without authentication.
            return m_anonymousList.Any(x => path.StartsWith(x.Key) && x.Value.Contains(method));
        }
    }
}
