/*
 * Carries the community name that SnmpV1Requester tries first and overwrites after a success.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV1Preferences : SnmpPreferences
    {
        public string CommunityName { get; set; }
    }
}
