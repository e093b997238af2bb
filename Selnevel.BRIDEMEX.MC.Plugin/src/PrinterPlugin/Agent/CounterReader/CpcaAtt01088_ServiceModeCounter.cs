namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader
{
    /// <summary>
    /// Attribute 1088: the service-mode counters as counter ID/value pairs.
    /// </summary>
    public class CpcaAtt01088_ServiceModeCounter : CpcaAbsAttIdUlongList16
    {
        public const ushort ID = 1088;

        public override ushort AttributeId
        {
            get
            {
                return ID;
            }
        }
    }
}
