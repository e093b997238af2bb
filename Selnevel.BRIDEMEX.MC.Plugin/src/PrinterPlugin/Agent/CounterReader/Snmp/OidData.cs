/*
 * Pairs a request name with a dotted OID string; SnmpReader turns each into a RequestOid.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader.Snmp
{
    /// <summary>
    /// Snmp情報取得の情報源
    /// </summary>
    public class OidData
    {
        public string Name { get; set; }

        public string Oid { get; set; }
    }
}
