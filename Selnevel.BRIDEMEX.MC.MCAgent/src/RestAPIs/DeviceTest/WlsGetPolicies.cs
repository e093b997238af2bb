/*
 * Fetches a device's WLS policy and returns the names of its authentication types as a JSON string
 * array inside a TestResult. Test starts with a client on port 8000. WlsTest also calls GetPolicy,
 * passing its own client by ref, and keeps whichever client GetPolicy ends with.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest
{
	/// <summary>
	/// Lists the WLS authentication types a device offers.
	/// </summary>
	public class WlsGetPolicies : TestBase
	{
		public override TestResult Test ()
		{
            var addr = GetAddress ();
            if (addr == null) {
                return new TestResult { Status = "ERROR", Result = "Invalid Host Address: " + Target };
            }
		    var wls = new WlsClientWrapper (addr, 8000);
            return GetPolicy(addr, ref wls);
		}

	    /// <summary>
	    /// Tries port 8000 first; on a WebException it falls back to port 80 and hands the new
	    /// client back through ref, so later calls use the working port.
	    /// </summary>
	    internal static TestResult GetPolicy (IPAddress addr, ref WlsClientWrapper client)
	    {
	        try {
	            var pol = client.GetPolicy ();
	            // Select is deferred, so the entries are cast and turned to strings only while
	            // SerializeObject runs inside this try. A policy with two entries yields a
	            // two-element JSON array of AuthType names.
	            IEnumerable<string> auths = pol.AuthInfoList.ToArray().Select(a => (a as WLSAuthInfo).AuthType.ToString());
	            return new TestResult {
	                Status = "SUCCESS",
	                Result = JsonConvert.SerializeObject(auths)
	            };
	        } catch (WebException) {
                // Only a WebException triggers the port-80 retry. The ref argument is replaced
                // before that retry, so the caller gets the port-80 client even if it also fails.
                client = new WlsClientWrapper (addr, 80);
                try {
                    var pol = client.GetPolicy ();
                    IEnumerable<string> auths = pol.AuthInfoList.ToArray().Select(a => (a as WLSAuthInfo).AuthType.ToString());
                    return new TestResult {
                        Status = "SUCCESS",
                        Result = JsonConvert.SerializeObject(auths)
                    };
                } catch (Exception ex) {
                    // No further port is tried after 80.
                    return new TestResult { Status = "Exception", Result = ex.Message };
                }
	        } catch (Exception ex) {
	            // Errors other than WebException return at once, with no retry on port 80.
	            return new TestResult {Status = "Exception", Result = ex.Message};
	        }

	    }
	}
}
