/*
 * Exposes device communication tests to callers in the WebUI role. The POST endpoints bind the
 * JSON body to an SNMPv1, SNMPv3 or WLS test object and return the TestResult of its Test method.
 * A GET endpoint lists WLS policies for an address taken from the route.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
	[RoutePrefix ("api/v1/devicetest")]
	public class DeviceCommTestController : ApiController
	{
        [Authorize (Roles = "WebUI")]
        [Route ("snmpv1")]
	    [HttpPost]
	    public TestResult SnmpV1Test ([FromBody] SnmpV1Test test)
	    {
	        return test.Test ();
	    }

	    [Authorize (Roles = "WebUI")]
	    [Route ("snmpv3")]
	    [HttpPost]
	    public TestResult SnmpV3Test ([FromBody] SnmpV3Test test)
	    {
	        return test.Test ();
	    }

	    [Authorize (Roles = "WebUI")]
	    [Route ("wls")]
	    [HttpPost]
	    public TestResult WlsTest ([FromBody] WlsTest test)
	    {
	        return test.Test ();
	    }

	    [Authorize (Roles = "WebUI")]
	    [Route ("wls/{addr}")]
	    [HttpGet]
        public TestResult WlsGetPolicies(string addr)
	    {
	        // The route segment becomes Target and no request body is read.
	        var test = new WlsGetPolicies {Target = addr};
	        return test.Test ();
	    }
	}
}
