/*
 * Map description exchanged as JSON. MapOfDevice adds a device's X, Y point on that map.
 */
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Model
{
    public class Map
    {
        [JsonProperty(PropertyName = "mapId")]
        public Guid MapId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "width")]
        public int Width { get; set; }

        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }

        [JsonProperty(PropertyName = "regionId")]
        public Guid RegionId { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Derived from MapId and kept out of JSON: "maps/" followed by the GUID in its default
        /// lowercase hyphenated form.
        /// </summary>
        [JsonIgnore]
        public string LogicalPath
        {
            get
            {
                return "maps/" + MapId.ToString();
            }
        }

        [JsonProperty(PropertyName = "storageFile")]
        public StorageFile StorageFile { get; set; }
    }

    public class MapOfDevice : Map
    {
        public MapOfDevice() : base() { }
        /// <summary>
        /// Copies every Map property except StorageFile, which stays null, then sets the point.
        /// </summary>
        public MapOfDevice(Map map, int x, int y) : this()
        {
            MapId = map.MapId;
            Name = map.Name;
            Width = map.Width;
            Height = map.Height;
            RegionId = map.RegionId;
            LastModified = map.LastModified;
            X = x;
            Y = y;
        }
        [JsonProperty(PropertyName = "x")]
        public Int32 X { get; set; }

        [JsonProperty(PropertyName = "y")]
        public Int32 Y { get; set; }
    }
}
