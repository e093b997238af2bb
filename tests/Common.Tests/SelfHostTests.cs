using System.Net;
using System.Net.Http;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using Xunit;

namespace Common.Tests
{
	public class SelfHostProbeController : ApiController
	{
		[HttpGet, Route("api/v1/probe/{id}")]
		public int Get(int id)
		{
			if (id < 0)
			{
				throw new AgentWebApiException(HttpStatusCode.NotFound, "no such probe");
			}
			return id * 2;
		}
	}

	public class SelfHostTests
	{
		[Fact]
		public void Server_RoutesAttributeRoutes_AndTurnsExceptionsIntoErrorContent()
		{
			// The auth handlers (FormsAuthentication) are tried through the services' start: once loaded, Mono's
			// System.Web reads the entry program's config, not this test assembly's. The configuration's handlers are left unset.
			var config = new ServerConfiguration();
			string address = "http://127.0.0.1:" + TestPorts.Free() + "/";
			using (var server = new Server(config))
			using (var client = new HttpClient())
			{
				server.Start(address);

				Assert.Equal("42", client.GetStringAsync(address + "api/v1/probe/21").Result);

				HttpResponseMessage error = client.GetAsync(address + "api/v1/probe/-1").Result;
				Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
				Assert.Equal("{\"status\":404,\"message\":\"no such probe\"}", error.Content.ReadAsStringAsync().Result);
				server.Stop();
			}
		}
	}
}
