/*
 * Deletes stored device statuses and status lines older than a retention period in days, read from
 * local config under Status/ConservationPeriod. It falls back to 100 days if reading fails. The
 * two deletions use separate NodeProvider instances. A failure is logged as a warning and not
 * rethrown, and a failure in the first deletion skips the second.
 */
using System;
using NLog;

using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;


namespace Selnevel.BRIDEMEX.MC.TaskControl
{
	/// <summary>
	/// DBに溜まったデータを削除するクラス.
	/// </summary>
	/// <remarks>
	/// 保存時間はLocalConfigのStatus/ConservationPeriod.
	/// s_defaultConservationPeriod = 100 は、LocalConfigが読込不能になった場合の
	/// デフォルトデータ保存日数(日単位)
	/// </remarks>
	public class StatusDataCleaner : IDataCleaner
	{
		private static Logger s_logger = LogManager.GetCurrentClassLogger();
		private const long s_defaultConservationPeriod = 100;


		/// <summary>
		/// 定期的に処理するDBデータの削除.
		/// </summary>
		public void Clean()
		{
			DateTime before;
			try
			{
				using (var provider = new LocalConfigProvider())
				{
					// The cutoff is UTC now minus the period, so 30 deletes rows from before 30
					// days ago.
					before = DateTime.UtcNow.AddDays(-1 * provider.GetConfig("Status", "ConservationPeriod", s_defaultConservationPeriod));
				}
			}
			catch (Exception e)
			{
				s_logger.Warn(e, "failed to get status conservation period");
				// The default period is used when the config cannot be read.
				before = DateTime.UtcNow.AddDays(-s_defaultConservationPeriod);
			}

			try
			{
				using (var provider = new NodeProvider())
				{
					provider.DeleteDeviceStatuses(before);
				}
				using (var provider = new NodeProvider())
				{
					provider.DeleteStatusLineBeforeSpecificTime(before);
				}
			}
			catch (Exception e)
			{
				s_logger.Warn(e, "failed to delete old statuses");
			}
		}
	}
}
