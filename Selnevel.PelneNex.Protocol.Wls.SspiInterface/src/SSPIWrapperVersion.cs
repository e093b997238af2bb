namespace Selnevel.PelneNex.Protocol.Wls.SspiInterface
{
    /// <summary>
    /// SSPIClientWrapperのバージョン（MEAPCredential.GetSSPIClientWrapperの引数）
    /// </summary>
    public static class SSPIWrapperVersion
    {
        public const int VER_1 = 1;
    }
}
