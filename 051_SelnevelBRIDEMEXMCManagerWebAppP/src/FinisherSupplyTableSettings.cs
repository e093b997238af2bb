using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    /// <summary>
    /// Table layout for finisher supplies. It reuses the marker supply resource keys and enum
    /// types, so the headers match the toner table.
    /// </summary>
    public class FinisherSupplyTableSettings : TableSettings<FinisherSupply>
    {
        public FinisherSupplyTableSettings(string language) : base(language, "printer")
        {
            Table( Column<int>(Supply => Supply.FinSupplyIndex, "markerSupplies.PrtMarkerSuppliesIndex", serializable: true, sortable: true),
                   Column<MarkerSupplies.PrtMarkerSuppliesTypeTC>(Supply => Supply.FinSupplyType, "markerSupplies.PrtMarkerSuppliesType", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesType"),
                   Column<int>(Supply => Supply.FinSupplyCurrentLevel, "markerSupplies.PrtMarkerSuppliesCurrent", serializable: true, sortable: true, sqlField: "finSupplyCurrentPercent"),
                   Column<int>(Supply => Supply.FinSupplyCurrentLevel, "markerSupplies.PrtMarkerSuppliesLevel", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesLevel"),
                   Column<int>(Supply => Supply.FinSupplyMaxCapacity, "markerSupplies.PrtMarkerSuppliesMaxCapacity", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesMaxCapacity"),
                   Column<MarkerSupplies.PrtMarkerSuppliesSupplyUnitTC>(Supply => Supply.FinSupplyUnit, "markerSupplies.PrtMarkerSuppliesSupplyUnit", serializable: true, sortable: true, sqlField: "prtMarkerSuppliesSupplyUnit"),
                   Column<string>(Supply => Supply.FinSupplyDescription, "markerSupplies.PrtMarkerSuppliesDescription", serializable: true, sortable: true, sqlField: "finSupplyDescription"));
        }
    }
}
