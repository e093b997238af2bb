/*
 * Abstract base for per-version SNMP settings: Timeout defaults to 3000 and Retries to 3, and
 * subclasses build the matching requester.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public abstract class SnmpParameters
    {
        public SnmpParameters()
        {
            this.Timeout = 3000;
            this.Retries = 3;
        }

        public int Retries { get; set; }
        public int Timeout { get; set; }

        public abstract SnmpRequester CreateRequester(SnmpPreferences i_prefs);
    }
}
