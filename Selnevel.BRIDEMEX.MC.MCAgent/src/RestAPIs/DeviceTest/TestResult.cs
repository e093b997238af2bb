using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest
{
	/// <summary>
	/// Outcome of a device communication test: Status is "SUCCESS", "ERROR" or "Exception".
	/// </summary>
	public class TestResult
	{
		[JsonProperty (PropertyName = "status")]
		public string Status { get; set; }

		[JsonProperty (PropertyName = "result")]
		public string Result { get; set; }
	}
}
