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
        /// Columns with a queryColumnName expose that name to queries; the name column has none.
        /// </summary>
        public PrinterSupplyDetailTableSettings(string language) : base(language, "printer")
        {
            this.Table(
                this.Column(supplyDto => supplyDto.Name, this.X("report.supply.column.name"), false, true),
                this.Column(supplyDto => supplyDto.Type, this.X("report.supply.column.type"), false, true,
                    queryColumnName: "type"),
                this.Column(supplyDto => supplyDto.PerMille, this.X("report.supply.column.permille"), false, true,
                    queryColumnName: "permille"),
                this.Column(supplyDto => supplyDto.Level, this.X("report.supply.column.level"), false, true,
                    queryColumnName: "level"),
                this.Column(supplyDto => supplyDto.Max, this.X("report.supply.column.max"), false, true,
                    queryColumnName: "max"),
                 this.Column(supplyDto => supplyDto.IsConsumed, this.X("report.supply.column.isconsumed"), false, true,
                    queryColumnName: "isconsumed"),
                 this.Column(supplyDto => supplyDto.LastModified, this.X("report.supply.column.at"), false, true,
                    queryColumnName: "lastModified")
                );
        }
    }
}
