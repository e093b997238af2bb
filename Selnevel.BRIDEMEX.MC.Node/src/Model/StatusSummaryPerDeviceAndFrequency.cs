/*
 * Groups, for one device, a sequence of per-period status summaries with the period's total
 * minutes. Each summary gives the minutes at the critical, error, warning, none and unknown
 * levels, named like the error levels that DeviceStatus.ToErrorLevel returns. Level minutes are
 * nullable, so a missing figure stays distinct from zero.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class StatusSummaryPerDeviceAndFrequency
    {
        public StatusSummaryPerDeviceAndFrequency() { }

        public StatusSummaryPerDeviceAndFrequency(DeviceBase device)
        {
            Device = device;
        }

        [JsonProperty("device")]
        public DeviceBase Device { get; set; }

        /// <summary>
        /// Not initialised, so it stays null until assigned, including after the device-only
        /// constructor.
        /// </summary>
        [JsonProperty("perFrequency")]
        public IEnumerable<StatusSummaryPerFrequency> PerFrequency { get; set; }

    }

    public class StatusSummaryPerFrequency
    {
        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("criticalMinutes")]
        public int? CriticalMinutes { get; set; }

        [JsonProperty("errorMinutes")]
        public int? ErrorMinutes { get; set; }

        [JsonProperty("warningMinutes")]
        public int? WarningMinutes { get; set; }

        [JsonProperty("noneMinutes")]
        public int? NoneMinutes { get; set; }

        [JsonProperty("unknownMinutes")]
        public int? UnknownMinutes { get; set; }

        [JsonProperty("totalMinutesInPeriod")]
        public int TotalMinutesInPeriod { get; set; }
    }
}
