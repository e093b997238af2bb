using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public static class Extensions
    {
        /// <summary>
        /// Return distnct agent ids in the data set
        /// </summary>
        /// <param name="deviceBases"></param>
        /// <returns></returns>
        public static IEnumerable<Guid> SelectAgentIds(this IEnumerable<DeviceBase> deviceBases)
        {
            // Only managed devices count, and Guid.Empty is dropped so unassigned devices give no
            // agent id.
            return deviceBases
                .Where(deviceBase => deviceBase.State == DeviceBase.DeviceState.Managed)
                .Select(deviceBase => deviceBase.AgentId)
                .Distinct()
                .Where(id => id != Guid.Empty);
        }

        /// <summary>
        /// Returns distinct devices by Device ids
        /// </summary>
        /// <param name="deviceBases"></param>
        /// <returns></returns>
        public static IEnumerable<DeviceBase> DistinctByDeviceId(this IEnumerable<DeviceBase> deviceBases)
        {
            // Keeps the first device for each id and skips later duplicates; the source is
            // streamed lazily.
            var foundIds = new HashSet<Guid>();
            foreach (var deviceBase in deviceBases)
            {
                if (foundIds.Add(deviceBase.DeviceId))
                {
                    yield return deviceBase;
                }
            }
        }

        /// <summary>
        ///  If the count of  source is more than the distinct chunk size provided  then the elements are splitted.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="chunkSize"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<TSource>> SliceIntoChunk<TSource>(this IEnumerable<TSource> source, int chunkSize)
        {
            // Counts the source here and each chunk enumerates it again, so a lazy source is
            // evaluated several times.
            int sourceCount = source.Count();
            if (chunkSize >= sourceCount)
            {
                yield return source;
                yield break;
            }
            // Ceiling division. Example: 10 items with chunkSize 4 give 3 chunks of 4, 4 and 2.
            int len = (sourceCount + chunkSize - 1) / chunkSize;
            for (int i = 0; i < len; i++)
            {
                yield return source.Skip(i * chunkSize).Take(chunkSize);
            }
        }

        /// <summary>
        /// One entry per distinct device timezone, returned as timezone ids.
        /// </summary>
        public static IEnumerable<string> GetDeviceTimezones(this IEnumerable<DeviceBase> deviceBases)
        {
            return deviceBases.GroupBy(dev => dev.Timezone)
                .Select(grp => grp.Key.Id);
        }
        public static IEnumerable<string> GetAgentTimezones(this IEnumerable<Agent> agents)
        {
            return agents.GroupBy(agent => agent.Timezone)
                .Select(grp => grp.Key.Id);
        }
    }
}
