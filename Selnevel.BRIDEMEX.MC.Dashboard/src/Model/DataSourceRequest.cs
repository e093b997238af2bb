/*
 * Carries a panel's data class prefix and settings string to a data source.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Dashboard.Model
{
	public class DataSourceRequest
	{
		[JsonProperty("dataClassNamePrefix")]
		public string DataClassNamePrefix { get; set; }

		[JsonProperty("settings")]
		public string Settings { get; set; }
	}
}
