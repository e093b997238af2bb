/*
 * Liveness check for callers in the CCA role, returning the current UTC time under the key utc,
 * formatted with the current culture.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
	[RoutePrefix ("api/v1/ping")]
    public class PingController : ApiController
    {
        [Authorize (Roles = "CCA")]
		[HttpGet]
		[Route ("")]
        public IDictionary<string, string> Ping() {
            return new Dictionary<string, string> { { "utc", DateTime.UtcNow.ToString () } };
		}
	}
}
