/*
 * Exposes one compile-time string constant, which callers copy in when they are built.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    /// <summary>
    /// SystemManagerAuthDto
    /// </summary>
    public static class SystemManagerAuthDto
    {
        public const string ProtocolName = "deptid";
    }
}
