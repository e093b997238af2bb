/*
 * Looks up alert-code filters by device type through a NamedInstanceFactory registered under the
 * name AlertCodeFilter. It uses those filters to turn numeric alert codes into ordered alert names
 * for a language.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Device
{
    public class AlertCodeFilterFactory
    {
        private const string AlertCodeFilterName = "AlertCodeFilter";

        private static NamedInstanceFactory<IAlertCodeFilter> s_factory = new NamedInstanceFactory<IAlertCodeFilter>(AlertCodeFilterName);

        public static IAlertCodeFilter GetFilter(string devType)
        {
            // Returns null instead of calling Create when the device type is not one of the
            // factory's registered names.
            return s_factory.Names.Contains(devType) ? s_factory.Create(devType) : null;
        }

        public static IEnumerable<IAlertCodeFilter> GetAllFilters()
        {
            // Lazy: each enumeration of the result calls Create again for every registered name.
            return s_factory.Names.Select(n => s_factory.Create(n));
        }

        public static string[] AlertCodesToAlerts(string deviceType, Int32[] alertCodes, string lang)
        {
            var filter = GetFilter(deviceType);
            // An unknown device type, a null code array or an empty one all give an empty array.
            // Otherwise the filter's Sort decides the order and each code becomes its name in
            // lang.
            return filter == null || alertCodes == null || !alertCodes.Any()
                ? Array.Empty<string>()
                : filter.Sort(alertCodes).Select(a => filter.GetAlertName(a, lang)).ToArray();
        }
    }
}
