using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Model
{
    /// <summary>
    /// A device's X and Y on a map image, as stored with its map link.
    /// </summary>
    public class Position
    {
        public Position(int x, int y)
        {
            X = x;
            Y = y;
        }

        [JsonProperty(PropertyName = "x")]
        public int X { get; set; }

        [JsonProperty(PropertyName = "y")]
        public int Y { get; set; }
    }
}
