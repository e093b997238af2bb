/*
 * An event name paired with the JSON text that is posted as the request body.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebHook.Model
{
	public class WebHookMessage
	{
		public string Event { get; set; }

		public string Content { get; set; }
	}
}
