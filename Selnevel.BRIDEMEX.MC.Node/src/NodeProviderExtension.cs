using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using NLog;
using System.Collections.Generic;
using System.Linq;
using C = Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// The extension methods for the Node provider.
    /// </summary>
    internal static class NodeProviderExtension
    {
        /// <summary>
        /// Filter the null end date entity.
        /// Only the first element can be null end date element.
        /// </summary>
        /// <param name="deviceStatusLines"></param>
        /// <returns></returns>
        public static IEnumerable<DeviceStatusLineEntity> FilterNullEndDate(
            this IEnumerable<DeviceStatusLineEntity> deviceStatusLines)
        {
            // The first element is always kept, even with a null End, since it is taken to be the
            // open current line. Each later element is kept only if it has an End. The source is
            // enumerated several times, so a deferred query runs more than once.
            if (deviceStatusLines.Any())
            {
                yield return deviceStatusLines.ElementAt(0);
            }
            foreach (var d in deviceStatusLines.Skip(1))
            {
                if (d.End != null)
                {
                    yield return d;
                }
            }
        }
    }
}
