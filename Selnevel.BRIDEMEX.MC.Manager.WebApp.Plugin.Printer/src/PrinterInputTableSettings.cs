/*
 * Builds the table layout for a printer's paper input trays. The constructor hands the display
 * language and the "printer" scope to TableSettings, then registers columns through Table, each
 * pairing an Input property with a translation key. Columns given a Query key sort through that
 * key, while index, name and media give none.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    /// <summary>
    /// Table layout for paper input trays.
    /// </summary>
    public class PrinterInputTableSettings : TableSettings<Input>
    {
        public PrinterInputTableSettings(string language) : base(language, "printer")
        {
            // Both current-level columns read PrtInputCurrentLevel and differ only in title and
            // query key, so a percent sort and a level sort go through separate keys. The status
            // column is a collection and sets neither Exportable nor sortable, so it keeps the
            // base defaults.
            Table( Column<int>(Input => Input.PrtInputIndex, "input.PrtInputIndex", Exportable: true, sortable: true),
                   Column<string>(Input => Input.PrtInputName, "input.PrtInputName", Exportable: true, sortable: true),
                   Column<Input.PrtInputTypeTC>(Input => Input.PrtInputType, "input.PrtInputType", Exportable: true, sortable: true, Query: Query("prtInputType")),
                   Column<string>(Input => Input.PrtInputMedia, "input.PrtInputMedia", Exportable: true, sortable: true),
                   Column<int>(Input => Input.PrtInputCurrentLevel, "input.PrtInputCurrent", Exportable: true, sortable: true, Query: Query("prtInputCurrentPercent")),
                   Column<int>(Input => Input.PrtInputCurrentLevel, "input.PrtInputCurrentLevel", Exportable: true, sortable: true, Query: Query("prtInputCurrentLevel")),
                   Column<int>(Input => Input.PrtInputMaxCapacity, "input.PrtInputMaxCapacity", Exportable: true, sortable: true, Query: Query("prtInputMaxCapacity")),
                   Column<Input.PrtCapacityUnitTC>(Input => Input.PrtInputCapacityUnit, "input.PrtInputCapacityUnit", Exportable: true, sortable: true, Query: Query("prtInputCapacityUnit")),
                   Column<ICollection<Input.PrtSubUnitStatusTC>>(Input => Input.PrtInputStatus, "input.PrtInputStatus"));
        }
    }
}
