/*
 * Logs dashboard usage by counting panels per panel name, separately for the shared and the
 * per-user tables. Both counts are serialized as {"common":{name:count},"user":{name:count}} and
 * passed to the base Write under the "Dashboard" key.
 */
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Manager.Usage;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Dashboard
{
	public class DashboardUsageLogger : UsageLogger
	{
		/// <summary>
		/// Writes a usage log.
		/// </summary>
		public override void Log()
		{
			Dashboards();
		}

		/// <summary>
		/// Counts usage of dashboard panels.
		/// </summary>
		void Dashboards()
		{
			Dictionary<string, int> common;
			Dictionary<string, int> user;
			using (var myjob = new DashboardProvider())
			{
				// Null names are grouped under the empty string because ToDictionary does not
				// accept a null key; for example, names "A", "A" and null give {"A":2,"":1}.
				common = myjob.GetPanels().GroupBy(p => p.PanelName ?? string.Empty).ToDictionary(g => g.Key, g => g.Count());
				user = myjob.GetUserPanels().GroupBy(p => p.PanelName ?? string.Empty).ToDictionary(g => g.Key, g => g.Count());
			}
			var value = new Dictionary<string, Dictionary<string, int>>
			{
				{"common", common},
				{"user", user},
			};
			Write("Dashboard", JsonConvert.SerializeObject(value));
		}
	}
}
