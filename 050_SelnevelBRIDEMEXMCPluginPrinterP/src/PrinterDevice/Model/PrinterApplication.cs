namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model
{
    /// <summary>
    /// An application installed on managed printers, with the number of devices it is installed on
    /// (made by PrinterProvider.GeneratePrinterApplication, grouped by version by the device-application plugin).
    /// </summary>
    public class PrinterApplication
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public ApplicationType AppType { get; set; }
        public Dto.Ma.ApplicationDto.ApplicationPlatform Platform { get; set; }
        public int InstalledCount { get; set; }
    }
}
