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
            Table( Column<int>(Input => Input.PrtInputIndex, "input.PrtInputIndex", serializable: true, sortable: true),
                   Column<string>(Input => Input.PrtInputName, "input.PrtInputName", serializable: true, sortable: true),
                   Column<Input.PrtInputTypeTC>(Input => Input.PrtInputType, "input.PrtInputType", serializable: true, sortable: true, sqlField: "prtInputType"),
                   Column<string>(Input => Input.PrtInputMedia, "input.PrtInputMedia", serializable: true, sortable: true),
                   Column<int>(Input => Input.PrtInputCurrentLevel, "input.PrtInputCurrent", serializable: true, sortable: true, sqlField: "prtInputCurrentPercent"),
                   Column<int>(Input => Input.PrtInputCurrentLevel, "input.PrtInputCurrentLevel", serializable: true, sortable: true, sqlField: "prtInputCurrentLevel"),
                   Column<int>(Input => Input.PrtInputMaxCapacity, "input.PrtInputMaxCapacity", serializable: true, sortable: true, sqlField: "prtInputMaxCapacity"),
                   Column<Input.PrtCapacityUnitTC>(Input => Input.PrtInputCapacityUnit, "input.PrtInputCapacityUnit", serializable: true, sortable: true, sqlField: "prtInputCapacityUnit"),
                   Column<ICollection<Input.PrtSubUnitStatusTC>>(Input => Input.PrtInputStatus, "input.PrtInputStatus"));
        }
    }
}
