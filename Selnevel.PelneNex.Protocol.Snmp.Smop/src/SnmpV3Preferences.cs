/*
 * Version-3 preferences, holding only an engine ID as raw bytes.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV3Preferences : SnmpPreferences
    {
        public byte[] EngineID { get; set; }
    }
}
