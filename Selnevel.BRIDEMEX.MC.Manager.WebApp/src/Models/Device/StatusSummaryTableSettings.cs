using System;
using System.Linq.Expressions;

using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class StatusSummaryTableSettings : StatusSummaryTableSettingsBase
    {
        /// <summary>
        /// Construct StatusSummary table settings.  This is similar to the DeviceHealth table settings except
        /// it does not have grouping, only filtering.
        /// </summary>
        /// <param name="Language">a string of SupportedLanguage</param>
        /// <param name="deviceType">device type</param> 
        /// <param name="frequency">frequency in which status to calculate - not available for pdf</param> 
        public StatusSummaryTableSettings(string Language, string deviceType, Node.Frequency frequency, SummaryType statusType, Guid groupId)
            : base(Language)
        {
            DateTime startDate;
            using (NodeProvider provider = new NodeProvider())
            {
                // The provider is only needed to read the start date, so it is disposed before the
                // data source is built.
                startDate = GetTableStartDate(provider);
            }
            // Time periods for both the data source and the column titles come from this one
            // value, so rows and columns line up.
            TimeFrequency timeFrequency = TimeFrequency.CreateBy(frequency, startDate);
            
            BuildDataSource(timeFrequency, deviceType, statusType, groupId);
            BuildSettings(Language, timeFrequency, statusType);
        }
    }
}
