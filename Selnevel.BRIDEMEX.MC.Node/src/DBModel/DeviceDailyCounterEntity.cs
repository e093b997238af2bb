/*
 * One counter row per device per calendar day, keyed by DeviceId and Date, with the same C00–C39
 * columns and array mapping as the current-counter entity. The Date setter drops the time part, so
 * values set for the same day share one key. UtcDate keeps whatever value is assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceDailyCounters")]
	public class DeviceDailyCounterEntity : DeviceCounters
	{
		[Key, Column(Order = 0)]
		public Guid DeviceId { get; set; } = Guid.NewGuid();
		private DateTime _date = new DateTime(1, 1, 1);
		[Key, Column(Order = 1)]
		public DateTime Date { get { return _date; } set { _date = value.Date; } }
		public DateTime UtcDate { get; set; } = new DateTime(1, 1, 1);

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }

		/// <summary>
		/// Unlike the current-counter version, an index beyond counts is skipped. A 10-element
		/// array sets C00–C09 and leaves C10–C39 unchanged.
		/// </summary>
		internal void SetCounts (long?[] counts)
		{
			foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.Name[0] == 'C' && p.Name.Length == 3))
			{
				var match = DeviceCounter.RegexCounter.Match(p.Name);
				var index = int.Parse(match.Groups[1].Value);
				if (match.Success && counts.Length > index)
				{
					p.SetValue(this, counts[index]);
				}
			}
		}

		internal long?[ ] GetCounts()
		{
			// 40 slots, one per inherited counter C00–C39.
			var result = new long?[ 40 ];
			foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.Name[0] == 'C' && p.Name.Length == 3))
			{
				var match = DeviceCounter.RegexCounter.Match(p.Name);
				if (match.Success)
				{
					result[int.Parse(match.Groups[1].Value)] = p.GetValue(this) as long?;
				}
			}
			return result;
		}
	}
}
