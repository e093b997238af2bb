/*
 * Sets up the column layout for a credential table. The constructor passes the language and "base"
 * to TableSettings, then registers one string column per credential field, each with a title key
 * resolved through X.
 */
using System.ServiceModel;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Machine;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider.Plugin.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    /// <summary>
    /// Credential table with one row per CpcaCredentialDto. Both columns can be filtered, but
    /// sorting is off.
    /// </summary>
    public class CpcaCredentialTableSettings : TableSettings<CpcaCredentialDto>
    {
    
        public CpcaCredentialTableSettings(string Language) : base(Language, "base")
        {
            // The lambda parameter has the type's name, CpcaCredentialDto, but stands for one row;
            // each selector reads one string property of it.
            Table(
                Column<string>(CpcaCredentialDto => CpcaCredentialDto.Username, X("device.cpcaCredentials.username"),  sortable: false, filterable: true),
                Column<string>(CpcaCredentialDto => CpcaCredentialDto.Password, X("device.cpcaCredentials.password"), sortable: false, filterable: true)
            );
        }
    }
}
