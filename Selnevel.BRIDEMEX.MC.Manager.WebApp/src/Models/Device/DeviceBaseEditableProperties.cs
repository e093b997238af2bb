/*
 * Request model for bulk-editing devices: six optional properties, each with a checked flag and a
 * value, plus the device ids and group ids they target. GetCheckedProperties turns the checked
 * properties into name and value pairs in a fixed order: Location, Organization, Hint, Note,
 * Timezone, Link.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class DeviceBaseEditableProperties
    {
        [JsonProperty("location")]
        public EditableProperty Location { get; set; }

        [JsonProperty("organization")]
        public EditableProperty Organization { get; set; }

        [JsonProperty("hint")]
        public EditableProperty Hint { get; set; }

        [JsonProperty("note")]
        public EditableProperty Note { get; set; }

        [JsonProperty("timezone")]
        public EditableProperty Timezone { get; set; }

        [JsonProperty("link")]
        public EditableProperty Link { get; set; }

        /// <summary>
        /// This is an iterator, so nothing runs until it is enumerated. Every one of the six
        /// properties must be non-null by then, because each is dereferenced in turn.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> GetCheckedProperties()
        {
            if (Location.Checked)
            {
                yield return new KeyValuePair<string, object>("Location", Location.Value);
            }

            if (Organization.Checked)
            {
                yield return new KeyValuePair<string, object>("Organization", Organization.Value);
            }

            if (Hint.Checked)
            {
                yield return new KeyValuePair<string, object>("Hint", Hint.Value);
            }

            if (Note.Checked)
            {
                yield return new KeyValuePair<string, object>("Note", Note.Value);
            }

            // A checked timezone with an empty value is skipped. Otherwise the id becomes a
            // TimeZoneInfo, so that pair's value is not a string, and an unknown id throws
            // TimeZoneNotFoundException during enumeration.
            if (Timezone.Checked && !string.IsNullOrEmpty(Timezone.Value))
            {
                yield return new KeyValuePair<string, object>("Timezone",
                    TimeZoneInfo.FindSystemTimeZoneById(Timezone.Value));
            }

            if (Link.Checked)
            {
                yield return new KeyValuePair<string, object>("Link", Link.Value);
            }
        }

        [JsonProperty("deviceIds")]
        public ICollection<Guid> DeviceIds { get; set; }

        [JsonProperty("groupIds")]
        public ICollection<Guid> GroupIds { get; set; }
    }

    /// <summary>
    /// Checked decides whether Value is applied. An unchecked property is ignored even when it
    /// carries a value.
    /// </summary>
    public class EditableProperty
    {
        [JsonProperty("checked")]
        public bool Checked { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
