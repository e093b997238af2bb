namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    /// <summary>
    /// A hash used for SNMP v3 authentication. HmacDigestSize is the length of the truncated MAC
    /// that is placed in the message.
    /// </summary>
    public interface IDigest
    {
        /// <summary>
        /// Hmac byte length
        /// </summary>
        int HmacDigestSize { get; }

        /// <summary>
        /// Digest byte length
        /// </summary>
        int DigestSize { get; }

        /// <summary>
        /// Block byte length
        /// </summary>
        int BlockSize { get; }

        /// <summary>
        /// Convert the password into a byte sequence used for certification.
        /// </summary>
        /// <param name="i_password">Certification password byte array</param>
        /// <param name="i_engineId">Engine ID</param>
        /// <returns>Converted byte array</returns>
        byte[] PasswordToKey(byte[] i_password, byte[] i_engineId);

        /// <summary>
        /// Issue Hmac digest
        /// </summary>
        /// <param name="i_key">Key</param>
        /// <param name="i_destination">Destination byte array</param>
        /// <returns>Digest</returns>
        byte[] HmacDigest(byte[] i_key, byte[] i_destination);
    }
}
