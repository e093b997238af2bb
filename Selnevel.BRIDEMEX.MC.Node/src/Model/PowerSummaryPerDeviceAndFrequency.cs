/*
 * Groups, for one device, a sequence of per-period power summaries. Each summary gives the minutes
 * spent in the no-response, power-down, sleep, power-up, unknown and conflict states, plus the
 * period's total minutes. The state minutes are nullable, so a period can carry no figure for a
 * state, while TotalMinutesInPeriod is always a plain number.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class PowerSummaryPerDeviceAndFrequency
    {
        public PowerSummaryPerDeviceAndFrequency() { }

        public PowerSummaryPerDeviceAndFrequency(DeviceBase device)
        {
            Device = device;
        }

        [JsonProperty("device")]
        public DeviceBase Device { get; set; }

        /// <summary>
        /// Not initialised, so it stays null until set, including after the device-only
        /// constructor.
        /// </summary>
        [JsonProperty("perFrequency")]
        public IEnumerable<PowerSummaryPerFrequency> PerFrequency { get; set; }

    }

    public class PowerSummaryPerFrequency
    {
        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("noResponseMinutes")]
        public int? NoResponseMinutes { get; set; }

        [JsonProperty("powerDownMinutes")]
        public int? PowerDownMinutes { get; set; }

        [JsonProperty("sleepMinutes")]
        public int? SleepMinutes { get; set; }

        [JsonProperty("powerUpMinutes")]
        public int? PowerUpMinutes { get; set; }

        [JsonProperty("unknownMinutes")]
        public int? UnknownMinutes { get; set; }

        [JsonProperty("conflictMinutes")]
        public int? ConflictMinutes { get; set; }

        [JsonProperty("totalMinutesInPeriod")]
        public int TotalMinutesInPeriod { get; set; }

    }
}
