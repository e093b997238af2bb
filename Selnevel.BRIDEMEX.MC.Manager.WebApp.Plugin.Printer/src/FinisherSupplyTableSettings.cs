/*
 * Defines the finisher supply table by declaring seven columns over FinisherSupply rows in the
 * constructor, each reading one property and naming a text key for its header. Every column is
 * exportable and sortable.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    public class FinisherSupplyTableSettings : TableSettings<FinisherSupply>
    {
        /// <summary>
        /// The language argument goes to the base together with the fixed "printer" value, and
        /// nothing else runs before the columns are declared.
        /// </summary>
        public FinisherSupplyTableSettings(string language) : base(language, "printer")
        {
            // Columns are handed to Table in display order; the index column names no query key,
            // while each of the six after it sorts through the key given in its Query.
            Table( Column<int>(Supply => Supply.FinSupplyIndex, "markerSupplies.PrtMarkerSuppliesIndex", Exportable: true, sortable: true),
                   Column<MarkerSupplies.PrtMarkerSuppliesTypeTC>(Supply => Supply.FinSupplyType, "markerSupplies.PrtMarkerSuppliesType", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesType")),
                   Column<int>(Supply => Supply.FinSupplyCurrentLevel, "markerSupplies.PrtMarkerSuppliesCurrent", Exportable: true, sortable: true, Query: Query("finSupplyCurrentPercent")),
                   Column<int>(Supply => Supply.FinSupplyCurrentLevel, "markerSupplies.PrtMarkerSuppliesLevel", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesLevel")),
                   Column<int>(Supply => Supply.FinSupplyMaxCapacity, "markerSupplies.PrtMarkerSuppliesMaxCapacity", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesMaxCapacity")),
                   Column<MarkerSupplies.PrtMarkerSuppliesSupplyUnitTC>(Supply => Supply.FinSupplyUnit, "markerSupplies.PrtMarkerSuppliesSupplyUnit", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesSupplyUnit")),
                   Column<string>(Supply => Supply.FinSupplyDescription, "markerSupplies.PrtMarkerSuppliesDescription", Exportable: true, sortable: true, Query: Query("finSupplyDescription")));
        }
    }
}
