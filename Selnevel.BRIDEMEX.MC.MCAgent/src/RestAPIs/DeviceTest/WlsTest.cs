/*
 * Tests WLS authentication against a device. It resolves the target, first confirms the device
 * returns its policies, then builds a credential for the requested policy, authenticates, and
 * reports the token Id.
 */
using System;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest
{
	public class WlsTest : TestBase
	{
		[JsonProperty (PropertyName = "policy")]
        public string Policy { get; set; }

        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        [JsonProperty (PropertyName = "user")]
        public string User { get; set; }

        [JsonProperty (PropertyName = "password")]
        public string Password { get; set; }
        
		public override TestResult Test ()
		{
		    var addr = GetAddress ();
            if (addr == null) {
                return new TestResult { Status = "ERROR", Result = "Invalid Host Address: " + Target };
            }
		    var client = new WlsClientWrapper(addr, 8000);
            // The client is passed by ref, so GetPolicy may replace it and the later Authenticate
            // uses whatever instance it leaves.
            var policy = WlsGetPolicies.GetPolicy(addr, ref client);
		    // Any status other than SUCCESS stops the test before a credential is built.
		    if (policy.Status != "SUCCESS")
		        return new TestResult {Status = "ERROR", Result = "Failed to get WLS policies from the device."};

		    WLSCredential credential;
			// Matching ignores case, e.g. ntlm selects NTLM; Policy must be non-null because it is
			// used here outside the try. Domain is passed only for BASIC, BASIC2 and NTLM.
			switch (Policy.ToUpperInvariant ()) {
			case "SDL":                
                credential = new WLSCredentialSDL(User, Password);
			    break;
			case "SDL2":
			    credential = new WLSCredentialSDL2 (User, Password);
			    break;
			case "BASIC":
			    credential = new WLSCredentialBasic(User, Password, Domain);
			    break;
			case "BASIC2":
			    credential = new WLSCredentialBasic2 (User, Password, Domain);
			    break;
			case "NTLM":
			    credential = new WLSCredentialNTLM(User, Password, Domain);
			    break;
			case "DEPTID":
			    credential = new WLSCredentialDeptId (User, Password);
			    break;
			default:
			    return new TestResult { Status = "ERROR", Result = "Unknown Policy: " + Policy };
			}
		    try
		    {
		        var token = client.Authenticate(credential);
		        // A null token is reported as ERROR; otherwise the token Id becomes the result
		        // text.
		        return token == null ? new TestResult {Status = "ERROR", Result = "No token retrieved."}
		            : new TestResult {Status = "SUCCESS", Result = token.Id};
		    } catch (Exception ex) {
		        return new TestResult { Status = "Exception", Result = ex.Message };
		    }
		}
	}
}
