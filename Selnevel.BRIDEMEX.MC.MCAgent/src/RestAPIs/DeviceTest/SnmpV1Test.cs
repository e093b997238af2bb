/*
 * Supplies SNMPv1 parameters built from the JSON community value, with a fixed timeout of 1500 and
 * 2 retries.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest
{
	public class SnmpV1Test : SnmpTestBase
	{
		[JsonProperty (PropertyName = "community")]
        public string Community { get; set; }

        protected override SnmpParameters GetSnmpParameters ()
        {
            var snmpV1Parameters = new SnmpV1Parameters {Timeout = 1500, Retries = 2};
            snmpV1Parameters.AddCommunityNames(Community);
            return snmpV1Parameters;
        }
	}
}
