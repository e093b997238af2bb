using System;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// The activation key the Manager generates for an agent (packed with So and Base64-encoded);
    /// activatorCui decodes it and posts Key back to ManagerUrl.
    /// </summary>
    public class AgentActivationMessage
    {
        public Guid AgentID { get; set; }

        public string ManagerUrl { get; set; }

        public byte[] Key { get; set; }

        public void SetKey(byte[] i_key)
        {
            Key = i_key;
        }
    }
}
