/*
 * Turns the region ids stored with a report task into the UserRegionDto that the report table
 * constructors pass to their data sources as a region filter.
 */
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Linq;
using System.Web;
using Region = Selnevel.BRIDEMEX.MC.Node.Model.Region;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask
{
    public static class ReportTaskUtils
    {
        public static UserRegionDto CreateUserRegionFromRegionIds(Guid[] regionIds)
        {
            var result = new UserRegionDto();
            // One Guid.Empty anywhere disables filtering and the other ids are ignored, so [A,
            // Empty] gives IsRegionEnable false; an empty array enables filtering with no regions.
            if (regionIds.Contains(Guid.Empty))
            {
                result.IsRegionEnable = false;
                result.RegionInfo = null;
            }
            else
            {
                result.IsRegionEnable = true;
                result.RegionInfo = new RegionInfo
                {
                    IsAnyRegion = false,
                    Regions = regionIds.Select(id => new Selnevel.BRIDEMEX.MC.Node.Model.Region { RegionId = id }).ToArray()
                };
            }

            return result;
        }
    }
}
