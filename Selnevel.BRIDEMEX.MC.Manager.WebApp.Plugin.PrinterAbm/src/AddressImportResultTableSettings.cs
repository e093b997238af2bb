/*
 * Sets up a localized table, under the "abm" key, that shows address-import results as rows of
 * ImportError with name, success flag and error message.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    public class AddressImportResultTableSettings : TableSettings<ImportError>
    {
        public AddressImportResultTableSettings(string Language) : base(Language, "abm")
        {
            // The success column is given the id "isSuccessed" while the other two columns are not
            // given ids.
            Table(Column<string>(ImportError => ImportError.Name, this.X("address.import.result.name"), display: false, date: true),
                Column<bool>(ImportError => ImportError.Succeeded, this.X("address.import.result.succeeded"), display: false, date: true, Id: "isSuccessed"),
                Column<string>(ImportError => ImportError.ErrorMessage, this.X("address.import.result.message"), display: false, date: true)
                );
        }
    }
}
