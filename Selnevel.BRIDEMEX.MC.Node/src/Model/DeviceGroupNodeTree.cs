/*
 * Describes one node of the device-group tree sent as JSON, with a path, display flags, child
 * nodes and the group it stands for. Two nodes are equal when Name and Path match, whatever their
 * children, flags or group. The hash code combines the same two fields, so equal nodes hash alike.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceGroupNodeTree
    {
        public const string LocalConfigKey = "device-group-separator$";

        [Newtonsoft.Json.JsonProperty("path")]
        public string Path { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("isViewFormat")]
        public bool IsViewFormat { get; set; } = true;

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("closed")]
        public bool Closed { get; set; }

        [Newtonsoft.Json.JsonProperty("selected")]
        public bool Selected { get; set; }

        [Newtonsoft.Json.JsonProperty("children")]
        public DeviceGroupNodeTree[] Children { get; set; }

        [Newtonsoft.Json.JsonProperty("group")]
        public DeviceGroupBase Group { get; set; }

        public override bool Equals(object obj)
        {
            var ndobj = obj as DeviceGroupNodeTree;
            if (ndobj == null)
                return false;            

            return this.Name == ndobj.Name
                && this.Path == ndobj.Path;
        }

        public override int GetHashCode()
        {
            // Null fields count as 0. Because the two hashes are added, swapping the Name and Path
            // values gives the same hash.
            return (Name?.GetHashCode() ?? 0) + (Path?.GetHashCode() ?? 0);
        }
    }
}
