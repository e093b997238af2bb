namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Data
{
    /// <summary>
    /// State of an import job (getState): Processing while the device works, then a result code.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    public enum StateType
    {
        Processing,
        C00,
        C02,
        C08,
    }
}
