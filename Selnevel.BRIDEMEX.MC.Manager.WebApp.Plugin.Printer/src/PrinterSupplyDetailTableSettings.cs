/*
 * Describes the supply report table over SupplyDto rows. The constructor hands the language and
 * the "printer" resource set to the base class, then registers seven columns, each reading one
 * SupplyDto property and titled by a key under "report.supply.column.". X is called here in the
 * constructor, so header text is looked up once for the language the instance was built with.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    #region using

    using System;
    using Manager.TableUtils;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

    #endregion

    /// <summary>
    /// Define table setting in Printer supply report
    /// </summary>
    public class PrinterSupplyDetailTableSettings : TableSettings<SupplyDto>
    {
        /// <summary>
        /// Columns with an Id carry that name; the name column has none.
        /// </summary>
        public PrinterSupplyDetailTableSettings(string language) : base(language, "printer")
        {
            // Header keys mostly follow the property name in lower case, except LastModified,
            // whose header key ends in "at" while its Id stays "lastModified". No column passes
            // Query or Exportable.
            this.Table(
                this.Column(supplyDto => supplyDto.Name, this.X("report.supply.column.name"), false, true),
                this.Column(supplyDto => supplyDto.Type, this.X("report.supply.column.type"), false, true,
                    Id: "type"),
                this.Column(supplyDto => supplyDto.PerMille, this.X("report.supply.column.permille"), false, true,
                    Id: "permille"),
                this.Column(supplyDto => supplyDto.Level, this.X("report.supply.column.level"), false, true,
                    Id: "level"),
                this.Column(supplyDto => supplyDto.Max, this.X("report.supply.column.max"), false, true,
                    Id: "max"),
                 this.Column(supplyDto => supplyDto.IsConsumed, this.X("report.supply.column.isconsumed"), false, true,
                    Id: "isconsumed"),
                 this.Column(supplyDto => supplyDto.LastModified, this.X("report.supply.column.at"), false, true,
                    Id: "lastModified")
                );
        }
    }
}
