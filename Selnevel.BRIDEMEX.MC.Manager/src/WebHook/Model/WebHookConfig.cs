/*
 * API-side webhook configuration serialized with camel-case JSON names, where the events are a
 * real collection.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook.Model
{
	public class WebHookConfig
	{
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("url")]
		public string Url { get; set; }
		[JsonProperty("secretToken")]
		public string SecretToken { get; set; }
		[JsonProperty("events")]
		public ICollection<string> Events { get; set; }
		[JsonProperty("id")]
		public Guid Id { get; set; } = Guid.NewGuid();
	}
}
