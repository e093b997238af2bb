/*
 * Shared constants, including the audit category name for printer applications.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    public static class Constants
    {
        public static class AuditCategories
        {
            public const string PrinterApplication = "PrinterApplication";
        }
    }
}
