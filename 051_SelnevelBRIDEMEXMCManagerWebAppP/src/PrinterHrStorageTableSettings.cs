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
            // Only the storage type column names an sqlField, while description and size sort
            // under their default mapping.
            Table(Column<int>(hrStorage => hrStorage.StorageType, "printer.hrStorage.storageType", serializable: true, sortable: true, sqlField: "storageType"),
                  Column<string>(hrStorage => hrStorage.Description, "printer.hrStorage.description", serializable: true, sortable: true),
                  Column<string>(hrStorage => hrStorage.SizeString, "printer.hrStorage.size", serializable: true, sortable: true));
        }
    }
}
