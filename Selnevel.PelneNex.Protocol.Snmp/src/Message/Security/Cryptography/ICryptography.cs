namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Cryptography
{
    /// <summary>
    /// A privacy cipher for SNMP v3. Encrypt and Decrypt must receive the same key, engine boots,
    /// engine time and salt.
    /// </summary>
    public interface ICryptography
    {
        /// <summary>
        /// Returns the byte length of salt.
        /// </summary>
        int SaltLength { get; }

        /// <summary>
        /// Create salt
        /// </summary>
        /// <returns>Salt</returns>
        byte[] CreateSalt();

        /// <summary>
        /// Encrypt 
        /// </summary>
        /// <param name="i_source">Source byte array</param>
        /// <param name="i_localPrivacyPassword">Privacy password</param>
        /// <param name="i_engineBoots">Engine boots</param>
        /// <param name="i_engineTime">Engine time</param>
        /// <param name="i_salt">Salt</param>
        /// <returns>Encrypted byte array</returns>
        byte[] Encrypt(byte[] i_source, byte[] i_localPrivacyPassword, int i_engineBoots, int i_engineTime, byte[] i_salt);
        
        /// <summary>
        /// Decrypt
        /// </summary>
        /// <param name="i_source">Source byte array</param>
        /// <param name="i_localPrivacyPassword">Privacy password</param>
        /// <param name="i_engineBoots">Engine boots</param>
        /// <param name="i_engineTime">Engine time</param>
        /// <param name="i_salt">Salt</param>
        /// <returns>Decrypted byte sequence</returns>
        byte[] Decrypt(byte[] i_source, byte[] i_localPrivacyPassword, int i_engineBoots, int i_engineTime, byte[] i_salt);
    }
}
