/*
 * Sets up a table for device configuration backups with one searchable, sortable column whose Id
 * is deviceConfigurationName.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models
{
    public class DeviceConfigurationBackupTableSettings : TableSettings
    {
        /// <summary>
        /// Language is passed unchanged to the base constructor together with the fixed "dcm"
        /// value.
        /// </summary>
        public DeviceConfigurationBackupTableSettings(string Language)
            : base(Language, "dcm")
        {
            Table(
                Column("deviceConfigurationName", X("deviceconfiguration.backup.tasktitle"), searchable: true, sortable: true, Id: "deviceConfigurationName")
            );
        }
    }
}
