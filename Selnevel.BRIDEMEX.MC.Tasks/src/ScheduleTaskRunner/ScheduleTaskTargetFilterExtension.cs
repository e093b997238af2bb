/*
 * Narrows a set of devices to those that carry the resource type TAbility and also match the
 * caller's filters. It queries the node store with an In filter on the given device ids and adds
 * the caller's filters to that query. An empty source returns an empty list without any query.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System.Collections.Generic;
using System.Linq;
using DBModel = Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner
{
    public static class ScheduleTaskTargetFilterExtension
    {
        public static ICollection<DeviceWithResource> FilterByAbility<TAbility>
            (this IEnumerable<DeviceBase> source, params Filter[] filters)
            where TAbility : DeviceResource, new()
        {
            if (!source.Any())
            {
                return new List<DeviceWithResource>();
            }

            // The filter name comes from a selector on DeviceBaseEntity.DeviceId, and the ids are
            // passed as strings.
            IEnumerable<Filter> listFilter = new List<Filter>()
            {
                new Filter
                {
                    Name = Commons.ReflectionUtils.Reflection.GenerateSelector<DBModel.DeviceBaseEntity>(d => d.DeviceId),
                    Operation = Filter.Op.In,
                    Values = source.Select(dev => dev.DeviceId.ToString()).ToArray()
                }
            };
            using (var nprovider = new NodeProvider())
            {
                return nprovider.GetDevicesByResource<TAbility>(
                    listFilter, filters).ToList();
            }
        }
    }
}
