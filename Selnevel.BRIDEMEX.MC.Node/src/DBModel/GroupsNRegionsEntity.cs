/*
 * Maps SYS_DeviceGroupsNRegions, where each row links one device group to one region; the
 * composite key rejects duplicate pairs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceGroupsNRegions")]
	public class GroupsNRegionsEntity
	{
		[Key, Column(Order = 0)]
		public Guid GroupId { get; set; }

		[Key, Column(Order = 1)]
		public Guid RegionId { get; set; }

		/// <summary>
		/// Entity Framework uses this constructor when loading rows.
		/// </summary>
		public GroupsNRegionsEntity()
		{
		}

		public GroupsNRegionsEntity(Guid groupId, Guid regionId)
		{
			GroupId = groupId;
			RegionId = regionId;
		}
	}
}
