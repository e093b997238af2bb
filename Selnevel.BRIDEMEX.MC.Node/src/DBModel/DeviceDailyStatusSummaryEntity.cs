/*
 * Per device and day, keeps minutes spent in each status (down, up, sleep, unknown, no response,
 * conflict) and at each severity level (error, critical, warning, none, unknown), plus an IsLast
 * flag. The minute fields are nullable, so an unrecorded bucket stays null. The key is DeviceId
 * plus Date, so there is one row per device per date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceDailyStatusSummaries")]
	public class DeviceDailyStatusSummaryEntity
	{
		[Key, Column(Order = 0)]
		public Guid DeviceId { get; set; } = Guid.NewGuid();
		[Key, Column(Order = 1)]
		public DateTime Date { get; set; } = new DateTime(1, 1, 1);
		public int? StatusDownMinutes { get; set; }
		public int? StatusUpMinutes{ get; set; }
		public int? StatusSleepMinutes{ get; set; }
		public int? StatusUnknownMinutes{ get; set; }
		public int? StatusNoresponseMinutes{ get; set; }
		public int? StatusConflictMinutes{ get; set; }
		public int? LevelErrorMinutes{ get; set; }
		public int? LevelCriticalMinutes{ get; set; }
		public int? LevelWarningMinutes{ get; set; }
		public int? LevelNoneMinutes{ get; set; }
		public int? LevelUnknownMinutes { get; set; }
		/// <summary>
		/// A flag stored with the row. CopyFrom carries it over along with the minute totals.
		/// </summary>
		public bool IsLast { get; set; }

		/// <summary>
		/// Copies all eleven minute totals and IsLast but not DeviceId or Date. An existing row can
		/// take new values without its key changing. Nulls in the source are copied as nulls.
		/// </summary>
		internal void CopyFrom(DeviceDailyStatusSummaryEntity entity)
		{
			LevelCriticalMinutes = entity.LevelCriticalMinutes;
			LevelErrorMinutes = entity.LevelErrorMinutes;
			LevelWarningMinutes = entity.LevelWarningMinutes;
			LevelNoneMinutes = entity.LevelNoneMinutes;
			LevelUnknownMinutes = entity.LevelUnknownMinutes;
			StatusUpMinutes = entity.StatusUpMinutes;
			StatusDownMinutes = entity.StatusDownMinutes;
			StatusNoresponseMinutes = entity.StatusNoresponseMinutes;
			StatusSleepMinutes = entity.StatusSleepMinutes;
			StatusUnknownMinutes = entity.StatusUnknownMinutes;
			StatusConflictMinutes = entity.StatusConflictMinutes;
			IsLast = entity.IsLast;
		}

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }
	}
}
