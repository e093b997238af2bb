namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    /// <summary>
    /// The download format chosen for the meter capture mail (MeterCaptureSettings.FileFormat, JSON):
    /// Data is the file format TableExportResult converts (e.g. "csv").
    /// </summary>
    public class DownloadOption
    {
        public string Data { get; set; }
    }
}
