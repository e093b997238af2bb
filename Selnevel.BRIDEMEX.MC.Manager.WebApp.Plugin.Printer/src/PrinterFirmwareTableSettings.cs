/*
 * Declares the column layout of a table of printer firmware entries: the constructor passes the
 * language and the "printer" resource set to the base class, then registers one column per
 * FirmwareDto property, each titled by a translated key.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
    using System;

    /// <summary>
    /// Define table printer firmware setting
    /// </summary>
    public class PrinterFirmwareTableSettings : TableSettings<FirmwareDto>
    {
        /// <summary>
        /// Only the type column gets a query name, "firmwareType".
        /// </summary>
        public PrinterFirmwareTableSettings(string language) : base(language, "printer")
        {
            // None of these columns passes a Query or Exportable argument, unlike the device
            // detail table, so each takes whatever defaults Column has for them.
            this.Table(
                this.Column(firmwareDTO => firmwareDTO.Type, this.X("printer.firmware.type"), false, true, Id: "firmwareType"),
                this.Column(firmwareDTO => firmwareDTO.Name, this.X("printer.firmware.name"), false, true),
                this.Column(firmwareDTO => firmwareDTO.Version, this.X("printer.firmware.version"), false, true),
                this.Column(firmwareDTO => firmwareDTO.Revision, this.X("printer.firmware.revision"), false, true),
                this.Column(firmwareDTO => firmwareDTO.Localize, this.X("printer.firmware.localize"), false, true)
                );
        }
    }
}
