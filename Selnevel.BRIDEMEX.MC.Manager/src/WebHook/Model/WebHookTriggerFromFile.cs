/*
 * One entry read from the *.webhooks.json files. Resource and Key select the localized title.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook.Model
{
	public class WebHookTriggerFromFile
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("resource")]
		public string Resource { get; set; }

		[JsonProperty("key")]
		public string Key { get; set; }
	}
}
