/*
 * Sorts printer alerts into two lists of descriptions for a popup, so that each alert's numeric
 * severity is passed through MapPrtLevel.ToSeverityLevel. Alerts that map to Warning fill
 * Warnings, those that map to Error fill Errors, and any other level is dropped, giving JSON
 * arrays "warnings" and "errors".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterUIStatusForPopup
    {
        readonly Func<int, DeviceStatusDTO.SeverityLevel> MapToSeverity = (int severity) => MapPrtLevel.ToSeverityLevel(severity);

        public PrinterUIStatusForPopup(ICollection<AlertDto> alerts)
        {
            // The alerts collection is enumerated twice, once per list, so an alert appears in at
            // most one list and order within each list follows the input order.
            Warnings = alerts.Where(alert => MapToSeverity.Invoke(alert.PrtAlertSeverityLevel) == DeviceStatusDTO.SeverityLevel.Warning).Select(alert => alert.PrtAlertDescription).ToArray();
            Errors = alerts.Where(alert => MapToSeverity.Invoke(alert.PrtAlertSeverityLevel) == DeviceStatusDTO.SeverityLevel.Error).Select(alert => alert.PrtAlertDescription).ToArray();
        }
        [JsonProperty("warnings")]
        public string[] Warnings { get; set; }
        [JsonProperty("errors")]
        public string[] Errors { get; set; }
    }
}
