/*
 * Holds one current counter snapshot per device, since DeviceId alone is the key. It keeps UTC and
 * local timestamps, and SetCounts and GetCounts move the inherited C00–C39 columns to and from a
 * 40-slot array by reflection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceCounters")]
	public class DeviceCounterEntity : DeviceCounters
	{
		[Key]
		public Guid DeviceId { get; set; } = Guid.NewGuid();
		public DateTime AtUtc { get; set; }  = new DateTime(1 , 1 , 1);
		public DateTime AtLocal { get; set; }  = new DateTime(1 , 1 , 1);

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }

		/// <summary>
		/// Each three-character property starting with 'C' is matched against
		/// DeviceCounter.RegexCounter, and its first capture group is parsed as the array index.
		/// counts must be long enough for every matched index: C39 reads counts[39].
		/// </summary>
		internal void SetCounts (long?[] counts)
		{
			foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.Name[0] == 'C' && p.Name.Length == 3))
			{
				var match = DeviceCounter.RegexCounter.Match(p.Name);
				if (match.Success)
				{
					p.SetValue(this, counts[int.Parse(match.Groups[1].Value)]);
				}
			}
		}

		internal long?[ ] GetCounts()
		{
			// 40 slots cover C00–C39. A counter with no property stays null.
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
