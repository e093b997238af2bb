namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    /// <summary>
    /// Base of the per-version preferences a requester learns while talking to a device (the
    /// working community for v1, the engine ID for v3), kept by the caller for the next request.
    /// </summary>
    public abstract class SnmpPreferences
    {
    }
}
