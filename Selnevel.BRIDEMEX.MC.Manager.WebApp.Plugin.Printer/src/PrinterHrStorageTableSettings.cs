using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    /// <summary>
    /// Table layout for the storage entries of one printer; the base class is given the "printer"
    /// scope along with the display language.
    /// </summary>
    public class PrinterHrStorageTableSettings : TableSettings<HrStorageDto>
    {
        public PrinterHrStorageTableSettings(string language) : base(language, "printer")
        {
            // Only the storage type column names its query key, while description and size sort
            // under their default mapping.
            Table(Column<int>(hrStorage => hrStorage.StorageType, "printer.hrStorage.storageType", Exportable: true, sortable: true, Query: Query("storageType")),
                  Column<string>(hrStorage => hrStorage.Description, "printer.hrStorage.description", Exportable: true, sortable: true),
                  Column<string>(hrStorage => hrStorage.SizeString, "printer.hrStorage.size", Exportable: true, sortable: true));
        }
    }
}
