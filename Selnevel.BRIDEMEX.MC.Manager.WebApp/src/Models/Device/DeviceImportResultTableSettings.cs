/*
 * Defines the table layout for device import results, with three columns: the row number, the
 * success flag and the error message. Each header comes from X with a key string, and the language
 * goes to the base together with "base".
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
   public class DeviceImportResultTableSettings : TableSettings<DeviceImportResult>
   {
      /// <param name="Language">The language used to get the header text</param>
      public DeviceImportResultTableSettings(string Language) : base(Language, "base")
      {
         // The success and message columns set onlyUnknownOptions and give explicit ids,
         // "isSuccessed" and "errorMessage"; the row column uses neither.
         Table(
            Column(DeviceImportResult => DeviceImportResult.Row, X("device.import.result.row")),
            Column(DeviceImportResult => DeviceImportResult.Succeeded, X("device.import.result.succeeded"),onlyUnknownOptions: true,Id:"isSuccessed"),
            Column(DeviceImportResult => DeviceImportResult.ErrorMessage, X("device.import.result.message"),onlyUnknownOptions:true, Id:"errorMessage")
         );
      }
   }
}
