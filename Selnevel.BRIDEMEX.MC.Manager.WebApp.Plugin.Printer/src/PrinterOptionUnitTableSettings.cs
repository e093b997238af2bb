/*
 * Declares the three columns of the printer option unit table, built from the OptionUnitDto
 * description, location and type, in that order.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

    /// <summary>
    /// Define table printer optionUnit setting
    /// </summary>
    public class PrinterOptionUnitTableSettings : TableSettings<OptionUnitDto>
    {
        public PrinterOptionUnitTableSettings(string language) : base(language, "printer")
        {
            // All three columns pass false then true for the two flags and set no explicit Id, so
            // none of them carries a Query or an export setting here.
            this.Table(
                this.Column(optionUnitDTO => optionUnitDTO.OptionUnitDescription, this.X("printer.optionUnit.description"), false, true),
                this.Column(optionUnitDTO => optionUnitDTO.OptionUnitLocation, this.X("printer.optionUnit.location"), false, true),
                this.Column(optionUnitDTO => optionUnitDTO.OptionUnitType, this.X("printer.optionUnit.type"), false, true)
                );
        }
    }
}
