/*
 * Holds REST path constants; Api ends in a slash, so Api + dfus gives "api/dfus".
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.DTO.MA
{
    public static class RestApiPath
    {
        public const string Api = "api/";
        public const string dfus = "dfus";
    }
}
