/*
 * Wraps SNMP preferences in a single read-write property, with no other preference data.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    using Selnevel.PelneNex.Protocol.Snmp.Smop;

    public class PreferenceInfo
    {
        /// <summary>
        /// The Snmp preference
        /// </summary>
        public SnmpPreferences SnmpPrefs { set; get; }
    }
}
