/*
 * Maps one row of SYS_GroupsNDevices, linking a device to a group by their ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_GroupsNDevices")]
	public class GroupsNDevicesEntity
	{
		[Key, Column(Order = 0)]
		public Guid DeviceId { get; set; }

		[Key, Column(Order = 1)]
		public Guid GroupId { get; set; }
	}
}
