using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

namespace Selnevel.BRIDEMEX.MC.Commons.Debug
{
    /// <summary>
    /// Debug observer utilities
    /// </summary>
    public static class DebugObserver
    {
        private static NamedInstanceFactory<IDebugObserver> s_factory = new NamedInstanceFactory<IDebugObserver>("DebugObserver");

        /// <summary>
        /// Get all names
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<string> GetNames()
        {
            // Sorted with the default string comparer so that listings come out in a stable order.
            return s_factory.Names.OrderBy(n => n);
        }

        /// <summary>
        /// Run debug observer by given name
        /// </summary>
        /// <param name="observer"></param>
        /// <returns></returns>
        public static string Observe(string observer)
        {
            // An unknown name returns null without calling Create.
            return !s_factory.Names.Contains(observer) ? null : s_factory.Create(observer).Observe();
        }
    }
}
