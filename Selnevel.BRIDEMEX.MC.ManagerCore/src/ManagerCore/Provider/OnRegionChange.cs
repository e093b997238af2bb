/*
 * Tidies map data when regions are added, updated or deleted, each time through a short-lived
 * ManagerProvider.
 */
using Selnevel.BRIDEMEX.MC.Node;
using System;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Provider
{
    public class OnRegionChange : IOnRegionChange
    {
        private void RemoveRegionMismatchLinks()
        {
            using (ManagerProvider managerProvider = new ManagerProvider())
            {
                managerProvider.RemoveRegionMismatchLinks();
            }
        }

        public void OnRegionAdd(Guid regionId)
        {
            this.RemoveRegionMismatchLinks();
        }

        public void OnRegionUpdate(Guid regionId)
        {
            this.RemoveRegionMismatchLinks();
        }

        public void OnRegionDelete(Guid regionId)
        {
            // Both steps share one provider, and their order matters.
            using (ManagerProvider managerProvider = new ManagerProvider())
            {
                // Maps of the deleted region are set to Guid.Empty first, so the removal that
                // follows drops any links whose device region no longer matches its map.
                managerProvider.ResetRegionOfMaps(regionId);
                managerProvider.RemoveRegionMismatchLinks();
            }
        }
    }
}
