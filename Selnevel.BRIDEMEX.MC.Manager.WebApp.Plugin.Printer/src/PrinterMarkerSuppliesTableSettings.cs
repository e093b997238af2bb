/*
 * Builds the table layout for a printer's toner and ink supplies, one row for each colorant. It
 * hands the display language and the "printer" scope to TableSettings, then passes Table one
 * column for each shown field, pairing a MarkerSupplies property with a translation key.
 */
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
            // All eight columns are exportable and sortable. Only index and colorant give no query
            // key, and unlike the input table the description sorts through its own key. Both
            // current-level columns read PrtMarkerSuppliesLevel and differ only in title and query
            // key, so the percent sort and the level sort map to separate keys.
            Table(Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesIndex, "markerSupplies.PrtMarkerSuppliesIndex", Exportable: true, sortable: true),
                  Column<string>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesColorant, "markerSupplies.PrtMarkerSuppliesColorant", Exportable: true, sortable: true),
                  Column<MarkerSupplies.PrtMarkerSuppliesTypeTC>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesType, "markerSupplies.PrtMarkerSuppliesType", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesType")),
                  Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesLevel, "markerSupplies.PrtMarkerSuppliesCurrent", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesCurrentPercent")),
                  Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesLevel, "markerSupplies.PrtMarkerSuppliesLevel", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesLevel")),
                  Column<int>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesMaxCapacity, "markerSupplies.PrtMarkerSuppliesMaxCapacity", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesMaxCapacity")),
                  Column<MarkerSupplies.PrtMarkerSuppliesSupplyUnitTC>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesSupplyUnit, "markerSupplies.PrtMarkerSuppliesSupplyUnit", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesSupplyUnit")),
                  Column<string>(MarkerSupplies => MarkerSupplies.PrtMarkerSuppliesDescription, "markerSupplies.PrtMarkerSuppliesDescription", Exportable: true, sortable: true, Query: Query("prtMarkerSuppliesDescription")));
        }
    }
}
