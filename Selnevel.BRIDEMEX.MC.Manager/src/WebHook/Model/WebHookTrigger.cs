/*
 * A trigger event name with its localized display title, as built by GetTriggers.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook.Model
{
	public class WebHookTrigger
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }
	}
}
