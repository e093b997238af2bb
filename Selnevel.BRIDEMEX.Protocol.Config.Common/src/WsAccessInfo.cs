/*
 * Holds a web-service proxy flag and a timeout that starts at 100000.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    public class WsAccessInfo
    {
        public bool IsProxy { get; set; }

        public int Timeout { get; set; } = 100000;
    }
}
