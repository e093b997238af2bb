/*
 * Holds the plugin's audit category names. Certificate reuses the DeviceConfiguration value, so
 * certificate audits share that category.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager
{
    public static class Constants
    {
        /// <summary>
        /// Constant values of audit category.
        /// </summary>
        public static class AuditCategories
        {
            public const string DeviceConfiguration = "DeviceConfiguration";
            public const string SecurityPolicy = "SecurityPolicy";
            public const string Certificate = AuditCategories.DeviceConfiguration;
        }
    }
}
