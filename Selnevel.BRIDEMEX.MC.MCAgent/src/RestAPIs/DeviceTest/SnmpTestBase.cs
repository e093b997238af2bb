/*
 * Runs an SNMP reachability check as a template method: it resolves Target, asks the subclass for
 * version-specific parameters, and sends one get for hrDeviceDescr. Failures inside the request
 * come back as a TestResult rather than as exceptions.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest
{
	public abstract class SnmpTestBase : TestBase
	{
	    private static readonly RequestOid HrDeviceDescr = new RequestOid (
            "hrDeviceDescr", "1.3.6.1.2.1.25.3.2.1.3.1");

        public override TestResult Test ()
        {
            var addr = GetAddress ();
            // Null means the host name resolved to no usable non-loopback address.
            if (addr == null) {
                return new TestResult { Status = "ERROR", Result = "Invalid Host Address: " + Target };
            }

            var snmpV1Parameters = GetSnmpParameters ();

			var request = new SmopRequest ();
			request.Gets.Add (HrDeviceDescr);
			try {
				var response = request.GetResponse (addr, snmpV1Parameters, null);
				if (response == null)
					return new TestResult { Status = "ERROR", Result = "No response." };
				if (response.Status != SmopResponse.ErrorStatus.NoError)
					return new TestResult { Status = "ERROR", Result = response.Status.ToString () };
				// A reply with NoError can still lack the requested OID, which counts as an ERROR.
				if (response.GetOid (HrDeviceDescr.Name) == null)
					return new TestResult { Status = "ERROR", Result = "No HrDeviceDescr in the SNMP response." };
				return new TestResult
				{
					Status = "SUCCESS",
					Result = response.GetOid(HrDeviceDescr.Name).GetValueAsString()
				};
			} catch (Exception ex) {
				// Thrown errors use the status Exception, distinct from ERROR, and carry only the
				// message.
				return new TestResult { Status = "Exception", Result = ex.Message };
			}
		}

        protected abstract SnmpParameters GetSnmpParameters ();
	}
}
