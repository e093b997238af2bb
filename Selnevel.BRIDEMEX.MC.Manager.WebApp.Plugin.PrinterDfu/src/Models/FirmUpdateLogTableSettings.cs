/*
 * Creates the firmware update log table for one firm group by handing the group id to the base
 * class's shared BuildDataSource.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models.Base;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models
{
    public class FirmUpdateLogTableSettings : FirmUpdateLogTableSettingsBase
    {
        public FirmUpdateLogTableSettings(string language, Guid groupId) : base(language)
        {
            BuildDataSource(groupId);
        }
    }
}
