using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    /// <summary>
    /// Table layout for toner and ink supplies, one row for each colorant.
    /// </summary>
    public class PrinterMarkerSuppliesTableSettings : TableSettings<MarkerSupplies>
    {
        public PrinterMarkerSuppliesTableSettings(string language) : base(language, "printer")
        {
            Table(Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesIndex, "markerSupplies.PrtMarkerSuppliesIndex", serializable: true, sortable: true),
                  Column<string>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesColorant, "markerSupplies.PrtMarkerSuppliesColorant", serializable: true, sortable: true),
                  Column<MarkerSupplies.PrtMarkerSuppliesTypeTC>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesType, "markerSupplies.PrtMarkerSuppliesType", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesType"),
                  Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesLevel, "markerSupplies.PrtMarkerSuppliesCurrent", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesCurrentPercent"),
                  Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesLevel, "markerSupplies.PrtMarkerSuppliesLevel", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesLevel"),
                  Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesMaxCapacity, "markerSupplies.PrtMarkerSuppliesMaxCapacity", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesMaxCapacity"),
                  Column<MarkerSupplies.PrtMarkerSuppliesSupplyUnitTC>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesSupplyUnit, "markerSupplies.PrtMarkerSuppliesSupplyUnit", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesSupplyUnit"),
                  Column<string>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesDescription, "markerSupplies.PrtMarkerSuppliesDescription", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesDescription"));
        }
    }
}
