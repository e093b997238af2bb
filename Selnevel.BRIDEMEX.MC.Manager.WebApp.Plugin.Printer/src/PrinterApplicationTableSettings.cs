/*
 * Declares the columns of the printer's installed application table: four from each entry's
 * Application (id, name, version, status) and three from its License (required flag, expiration,
 * status).
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
    using System;

    /// <summary>
    /// Define table printer application setting
    /// </summary>
    public class PrinterApplicationTableSettings : TableSettings<InstalledApplication>
    {
        public PrinterApplicationTableSettings(string language) : base(language, "printer")
        {
            // Each column passes false then true for the two flags. The two Status columns get
            // explicit, distinct Ids, appStatus and licStatus, and the license Reqd column gets
            // the Id required; the other columns set no Id.
            this.Table(
                this.Column(installedApp => installedApp.Application.Id, this.X("printer.application.id"), false, true),
                this.Column(installedApp => installedApp.Application.Name, this.X("printer.application.name"), false, true),
                this.Column(installedApp => installedApp.Application.Version, this.X("printer.application.version"), false, true),
                this.Column(installedApp => installedApp.Application.Status, this.X("printer.application.status"), false, true, Id: "appStatus"),
                this.Column(installedApp => installedApp.License.Reqd, this.X("printer.application.license.reqd"), false, true, Id: "required"),
                this.Column(installedApp => installedApp.License.Expiration, this.X("printer.application.license.expiration"), false, true),
                this.Column(installedApp => installedApp.License.Status, this.X("printer.application.license.status"), false, true, Id: "licStatus")
                );
        }
    }
}
