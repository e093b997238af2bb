/*
 * Base record for a resource attached to a device, with its own id, the owning device id and a
 * JSON type tag. The tag comes from the runtime class name, so a derived type reports its own name
 * rather than DeviceResource. The numbered Num, Str and Text slots are left out of JSON, while
 * ColumnsMap is a virtual map that starts empty.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceResource
    {
        /// <summary>
        /// Being virtual with only a getter, a subclass supplies its own map by overriding it.
        /// </summary>
        public virtual IDictionary<string, string> ColumnsMap { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Every new instance draws a fresh id, including one built by the deserializer, until a
        /// stored resourceId is read into it.
        /// </summary>
        [JsonProperty("resourceId")]
        public Guid ResourceId { get; set; } = Guid.NewGuid();
        public DeviceResource(Guid deviceId)
        {
            DeviceId = deviceId;
        }
        public DeviceResource() { }

        /// <summary>
        /// Carries no JsonProperty or JsonIgnore, so Newtonsoft serializes it under its member
        /// name.
        /// </summary>
        public DeviceBase Device { get; set; }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Computed and read-only, so a resType value read back from JSON is not applied; the tag
        /// always reflects the runtime type.
        /// </summary>
        [JsonProperty("resType")]
        public string ResType => GetType().Name;

        [JsonIgnore]
        public int Num0 { get; set; }

        [JsonIgnore]
        public int Num1 { get; set; }

        [JsonIgnore]
        public int Num2 { get; set; }

        [JsonIgnore]
        public int Num3 { get; set; }

        [JsonIgnore]
        public int Num4 { get; set; }

        [JsonIgnore]
        public int Num5 { get; set; }

        [JsonIgnore]
        public int Num6 { get; set; }

        [JsonIgnore]
        public int Num7 { get; set; }

        [JsonIgnore]
        public int Num8 { get; set; }

        [JsonIgnore]
        public int Num9 { get; set; }

        [JsonIgnore]
        public string Str0 { get; set; }

        [JsonIgnore]
        public string Str1 { get; set; }

        [JsonIgnore]
        public string Str2 { get; set; }

        [JsonIgnore]
        public string Str3 { get; set; }

        [JsonIgnore]
        public string Str4 { get; set; }

        [JsonIgnore]
        public string Str5 { get; set; }

        [JsonIgnore]
        public string Str6 { get; set; }

        [JsonIgnore]
        public string Str7 { get; set; }

        [JsonIgnore]
        public string Str8 { get; set; }

        [JsonIgnore]
        public string Str9 { get; set; }

        [JsonIgnore]
        public string Text0 { get; set; }

        [JsonIgnore]
        public string Text1 { get; set; }

        [JsonIgnore]
        public string Text2 { get; set; }

        [JsonIgnore]
        public string Text3 { get; set; }

        [JsonIgnore]
        public string Text4 { get; set; }
    }
}
