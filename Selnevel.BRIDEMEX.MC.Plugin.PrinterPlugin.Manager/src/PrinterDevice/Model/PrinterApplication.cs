using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model
{
	/// <summary>
	/// An application (id and version) installed on printers, with the number of printers holding it.
	/// </summary>
	public class PrinterApplication
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("version")]
		public string Version { get; set; }

		[JsonProperty("appType")]
		public ApplicationType AppType { get; set; }

		[JsonProperty("platform")]
		public ApplicationDto.ApplicationPlatform Platform { get; set; }

		[JsonProperty("installedCount")]
		public int InstalledCount { get; set; }
	}
}
