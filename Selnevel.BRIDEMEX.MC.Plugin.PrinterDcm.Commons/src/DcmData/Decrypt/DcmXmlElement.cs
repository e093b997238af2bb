namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt
{
    /// <summary>One setting of a decrypted dcm.xml.</summary>
    public class DcmXmlElement
    {
        /// <summary>Dotted path below the root, e.g. "network.ip.address".</summary>
        public string Path { get; set; }

        /// <summary>Decrypted text of the setting.</summary>
        public string Value { get; set; }

        /// <summary>Whether the setting is stored encrypted.</summary>
        public bool Crypted { get; set; }
    }
}
