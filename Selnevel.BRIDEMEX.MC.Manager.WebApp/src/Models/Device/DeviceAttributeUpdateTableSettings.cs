/*
 * Defines a four-column table of DeviceAttributeUpdateResult rows: attribute name, old value, new
 * value and SNMP status. Column titles are resolved through X from the "base" resource.
 */
using System.ServiceModel;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Machine;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Tasks.DeviceAttributeUpdate;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class DeviceAttributeUpdateTableSettings : TableSettings<DeviceAttributeUpdateResult>
    {
        public DeviceAttributeUpdateTableSettings( string Language) : base(Language, "base" )
        {
            // Every column disables both sorting and filtering, so the table offers no sort or
            // filter controls for these rows.
            Table(

                Column<string>(subtaskResult => subtaskResult.AttributeName, X("device.att.update.name"), sortable:false,filterable: false ),
                Column<string>(subtaskResult => subtaskResult.From, X("device.att.update.from"), sortable:false,filterable: false ),
                Column<string>(subtaskResult => subtaskResult.To, X("device.att.update.to"), sortable:false,filterable: false ),
                Column<string>(subtaskResult => subtaskResult.SnmpStatus, X("device.att.update.status"), sortable:false, filterable: false)

            );
        }
    }
}
