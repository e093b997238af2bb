/*
 * Callback contract for code told when a region, given by id, is added, updated or deleted.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Node
{
	public interface IOnRegionChange
	{
		void OnRegionUpdate(Guid regionId);

		void OnRegionAdd(Guid regionId);

		void OnRegionDelete(Guid regionId);
	}
}
