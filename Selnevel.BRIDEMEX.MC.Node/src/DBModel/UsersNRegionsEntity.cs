/*
 * Maps SYS_UsersNRegions, where each row links one user to one region; the composite key rejects
 * duplicate pairs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_UsersNRegions")]
	public class UsersNRegionsEntity
	{
		[Key, Column(Order = 0)]
		public Guid UserId { get; set; }

		[Key, Column(Order = 1)]
		public Guid RegionId { get; set; }

		/// <summary>
		/// Entity Framework uses this constructor when loading rows.
		/// </summary>
		public UsersNRegionsEntity()
		{
		}

		public UsersNRegionsEntity(Guid userId, Guid regionId)
		{
			UserId = userId;
			RegionId = regionId;
		}
	}
}
