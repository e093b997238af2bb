/*
 * Holds an EFI flag and two ports that start at 18080 and 18443.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    public class EfiInfo
    {
        public bool IsEfi { get; set; }

        public int Port { get; set; } = 18080;

        public int HttpsPort { get; set; } = 18443;
    }
}
