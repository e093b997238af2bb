/*
 * Answers configuration requests for the printer scanner. Only the name "privatemibsettings",
 * compared case-insensitively, returns the Printer.PrivateMibSetting strategies as JSON; every
 * other name returns null.
 */
using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.TaskControl;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner
{
    public class PrinterScannerTaskConfiger : TaskConfiger
	{
		private const string s_strategiesDirectory = "Printer.PrivateMibSetting";

		public override string GetConfig(System.Guid instanceId, string name, params string[] args)
		{
			if (name.ToLowerInvariant() == "privatemibsettings")
			{
				return JsonConvert.SerializeObject(ManagerCore.Resource.Strategies.GetStrategies(s_strategiesDirectory));
			}

			return null;
		}
    }
}
