/*
 * Holds the user-based security parameters of an SNMPv3 message and converts messages between
 * plain and wire form. An instance is built either from explicit values or by parsing a TLV
 * security-parameters sequence. Either way it picks a digest and a cipher from static factories
 * and localizes the passwords into keys with the engine ID. The outbound conversion optionally
 * encrypts the scoped PDU under a fresh salt, then computes an HMAC over the full message with a
 * zeroed authentication field and stores it; the inbound conversion recomputes that HMAC the same
 * way, compares it and then decrypts. The authentication and privacy parameter fields are
 * rewritten by each outbound conversion, so SecurityParameters reflects the latest one.
 */
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security.Cryptography;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    public class SnmpV3UserBasedSecurityModel : ISnmpV3SecurityModel
    {
        /// <summary>
        /// Only these five values have DigestFactory entries; any other value cast to this enum
        /// makes construction throw NotSupportedException.
        /// </summary>
        public enum AuthenticationHashAlgorithm : int
        {
            MD5 = 2,
            SHA1 = 3,
            SHA256 = 5,
            SHA384 = 6,
            SHA512 = 7
        }

        #region private member variable
        /// <summary>
        /// Also the localization input for both keys, so it must be set before
        /// setMemberVariablesOfSecurityInformation runs.
        /// </summary>
        private byte[]  m_msgAuthoritativeEngineID;
        private readonly int    m_msgAuthoritativeEngineBoots;
        private readonly int    m_msgAuthoritativeEngineTime;
        private byte[]  m_msgUserName;
        /// <summary>
        /// Filled by the parsing constructor with the received HMAC, empty after value
        /// construction, and overwritten with the computed HMAC by the outbound ConvertFormat; the
        /// inbound ConvertFormat compares against it.
        /// </summary>
        private byte[]  m_msgAuthenticationParameters;
        /// <summary>
        /// Holds the salt: parsed from received parameters, or replaced by a new salt (or an empty
        /// array without privacy) on each outbound conversion.
        /// </summary>
        private byte[]  m_msgPrivacyParameters;
        private IDigest m_authenticationDigest;
        /// <summary>
        /// Null when no authentication password was given; either ConvertFormat then throws
        /// InvalidOperationException if the flags ask for authentication.
        /// </summary>
        private byte[]  m_localAuthenticationPassword;
        private ICryptography m_privacyCryptography;
        /// <summary>
        /// Localized with the authentication digest, so its length is that digest's DigestSize, at
        /// least 16 bytes, which meets the 16-byte minimum of CbcDes.
        /// </summary>
        private byte[]  m_localPrivacyPassword;
        #endregion

        /// <summary>
        /// Each lookup calls the delegate, so every instance gets its own digest object.
        /// </summary>
        private static Dictionary<AuthenticationHashAlgorithm, Func<IDigest>> DigestFactory = new Dictionary<AuthenticationHashAlgorithm, Func<IDigest>>
        {
            {AuthenticationHashAlgorithm.MD5,
                () =>
                {
                    return new Md5();
                }
            },
            {AuthenticationHashAlgorithm.SHA1,
                () =>
                {
                    return new Sha1();
                }
            },
            {AuthenticationHashAlgorithm.SHA256,
                () =>
                {
                    return new Sha256();
                }
            },
            {AuthenticationHashAlgorithm.SHA384,
                () =>
                {
                    return new Sha384();
                }
            },
            {AuthenticationHashAlgorithm.SHA512,
                () =>
                {
                    return new Sha512();
                }
            }
        };

        /// <summary>
        /// Only these two values have CryptographyFactory entries.
        /// </summary>
        public enum PrivacyAlgorithm : int
        {
            DES = 2,
            AES128 = 4
        }

        private static Dictionary<PrivacyAlgorithm, Func<ICryptography>> CryptographyFactory = new Dictionary<PrivacyAlgorithm, Func<ICryptography>>
        {
            {PrivacyAlgorithm.DES,
                () =>
                {
                    return new CbcDes();
                }
            },
            {PrivacyAlgorithm.AES128,
                () =>
                {
                    return new CfbAes128();
                }
            }
        };

        /// <summary>
        /// Uses MD5 and DES with no passwords, so the instance has no keys and can only convert
        /// messages whose flags ask for neither authentication nor privacy.
        /// </summary>
        public SnmpV3UserBasedSecurityModel(byte[]  i_msgAuthoritativeEngineID
                                          , int     i_msgAuthoritativeEngineBoots
                                          , int     i_msgAuthoritativeEngineTime
                                          , byte[]  i_msgUserName) 
        : this(i_msgAuthoritativeEngineID
             , i_msgAuthoritativeEngineBoots
             , i_msgAuthoritativeEngineTime
             , i_msgUserName
             , AuthenticationHashAlgorithm.MD5
             , null
             , PrivacyAlgorithm.DES
             , null) 
        {
        }

        /// <summary>
        /// Null engine ID or user name throws ArgumentNullException; boots and time are stored
        /// unchecked, and both parameter fields start empty.
        /// </summary>
        public SnmpV3UserBasedSecurityModel(byte[]              i_msgAuthoritativeEngineID
                                          , int                 i_msgAuthoritativeEngineBoots
                                          , int                 i_msgAuthoritativeEngineTime
                                          , byte[]              i_msgUserName
                                          , AuthenticationHashAlgorithm   i_authenticationAlgorithm
                                          , byte[]              i_authenticationPassword // null means none authentication.
                                          , PrivacyAlgorithm          i_privacyAlgorithm
                                          , byte[]              i_privacyPassword        // null means none privacy. 
                                          ) 
        {
            if (null == i_msgAuthoritativeEngineID)
            {
                throw new ArgumentNullException();
            }
            if (null == i_msgUserName)
            {
                throw new ArgumentNullException();
            }

            // Cloned so that later changes to the caller's arrays do not alter serialization or
            // the already derived keys.
            m_msgAuthoritativeEngineID      = (byte[])i_msgAuthoritativeEngineID.Clone();
            m_msgAuthoritativeEngineBoots   = i_msgAuthoritativeEngineBoots;
            m_msgAuthoritativeEngineTime    = i_msgAuthoritativeEngineTime;
            m_msgUserName                   = (byte[])i_msgUserName.Clone();
            
            m_msgAuthenticationParameters   = new byte[0];
            m_msgPrivacyParameters          = new byte[0];

            // Runs after the engine ID is stored, because key localization reads it.
            setMemberVariablesOfSecurityInformation(
              i_authenticationAlgorithm
            , i_authenticationPassword
            , i_privacyAlgorithm
            , i_privacyPassword);

        }

        /// <summary>
        /// Parses the parameters without passwords, so the resulting instance holds no keys.
        /// </summary>
        public SnmpV3UserBasedSecurityModel(byte[] i_securityParameters) 
        : this(i_securityParameters
             , AuthenticationHashAlgorithm.MD5
             , null
             , PrivacyAlgorithm.DES
             , null) 
        {
        }

        /// <summary>
        /// Expects the enumeration to yield a Sequence followed by, in order, engine ID, boots,
        /// time, user name, authentication parameters and privacy parameters; a wrong type at any
        /// position throws StructureException, and elements after the sixth are not read.
        /// </summary>
        public SnmpV3UserBasedSecurityModel(byte[] i_securityParameters
                                          , AuthenticationHashAlgorithm   i_authenticationAlgorithm
                                          , byte[] i_authenticationPassword
                                          , PrivacyAlgorithm i_privacyAlgorithm
                                          , byte[] i_privacyPassword) 
        {
            var factory = new TlvFactory();
            var enumerator1 = factory.Create(i_securityParameters).GetEnumerator();
            
            enumerator1.MoveNext();
            if (enumerator1.Current is Sequence)
            {
                enumerator1.MoveNext();
            }
            else
            {
                throw new StructureException();
            }

            {
                if (enumerator1.Current is OctetString octetString)
                {
                    // Parsed arrays are stored as returned by ValueArray, without cloning.
                    m_msgAuthoritativeEngineID = octetString.ValueArray;
                    enumerator1.MoveNext();
                }
                else
                {
                    throw new StructureException();
                }
                
                if (enumerator1.Current is Integer integer)
                {
                    m_msgAuthoritativeEngineBoots = integer.Value;
                    enumerator1.MoveNext();
                }
                else
                {
                    throw new StructureException();
                }
                
                if (enumerator1.Current is Integer integer1)
                {
                    m_msgAuthoritativeEngineTime = integer1.Value;
                    enumerator1.MoveNext();
                }
                else
                {
                    throw new StructureException();
                }
                
                if (enumerator1.Current is OctetString octetString1)
                {
                    m_msgUserName = octetString1.ValueArray;
                    enumerator1.MoveNext();
                }
                else
                {
                    throw new StructureException();
                }
                
                if (enumerator1.Current is OctetString octetString2)
                {
                    m_msgAuthenticationParameters = octetString2.ValueArray;
                    enumerator1.MoveNext();
                }
                else
                {
                    throw new StructureException();
                }
                
                if (enumerator1.Current is OctetString octetString3)
                {
                    m_msgPrivacyParameters = octetString3.ValueArray;
                    enumerator1.MoveNext();
                }
                else
                {
                    throw new StructureException();
                }
            }
            // Runs after the parsed engine ID is stored, so keys are localized to the engine ID
            // carried in the received parameters.
            setMemberVariablesOfSecurityInformation(
              i_authenticationAlgorithm
            , i_authenticationPassword
            , i_privacyAlgorithm
            , i_privacyPassword);
        }

        /// <summary>
        /// Resolves digest and cipher even when no password is given, so an unsupported enum value
        /// throws NotSupportedException regardless; a null or empty password leaves that key null
        /// and disables the service.
        /// </summary>
        private void setMemberVariablesOfSecurityInformation(AuthenticationHashAlgorithm   i_authenticationAlgorithm
                                                           , byte[]                     i_authenticationPassword
                                                           , PrivacyAlgorithm           i_privacyAlgorithm
                                                           , byte[]                     i_privacyPassword) 
        {
            if (DigestFactory.TryGetValue(i_authenticationAlgorithm, out var d))
            {
                m_authenticationDigest = d();
            }
            else
            {
                throw new NotSupportedException();
            }

            if (CryptographyFactory.TryGetValue(i_privacyAlgorithm, out var f))
            {
                m_privacyCryptography = f();
            }
            else
            {
                throw new NotSupportedException();
            }

            m_localAuthenticationPassword 
                = (i_authenticationPassword == null) || (i_authenticationPassword.Length == 0) 
                    ? null 
                    : m_authenticationDigest.PasswordToKey((byte[])i_authenticationPassword.Clone(), (byte[])m_msgAuthoritativeEngineID.Clone());

            // The privacy password is localized with the authentication digest, so with MD5 the
            // privacy key is 16 bytes, which CbcDes splits into key and IV halves.
            m_localPrivacyPassword 
                = (i_privacyPassword == null) || (i_privacyPassword.Length == 0) 
                    ? null 
                    : m_authenticationDigest.PasswordToKey((byte[])i_privacyPassword.Clone(), (byte[])m_msgAuthoritativeEngineID.Clone());

        }

        /// <summary>
        /// Plain to wire: builds the scoped PDU, encrypting it when the privacy flag is set, then
        /// signs the message when the authentication flag is set; the result carries this
        /// instance's updated SecurityParameters.
        /// </summary>
        public SnmpV3CommunicationFormatMessage ConvertFormat(SnmpV3PlainFormatMessage i_v3PlainFormatMessage) 
        {   // Plain format --> Communication format
            Constants.MsgFlags flags = i_v3PlainFormatMessage.MsgFlags;
            
            // True only when the AuthFlag bit is set in MsgFlags; other bits do not affect it.
            bool requireAuthentication = ((Constants.MsgFlags)Constants.MsgFlagsBit.AuthFlag == (flags & (Constants.MsgFlags)Constants.MsgFlagsBit.AuthFlag)) ? true : false;
            bool requirePrivacy = ((Constants.MsgFlags)Constants.MsgFlagsBit.PrivFlag == (flags & (Constants.MsgFlags)Constants.MsgFlagsBit.PrivFlag)) ? true : false;

            // Fails before any work if a flag demands a key that was never derived.
            if (((requireAuthentication) && (null == m_localAuthenticationPassword))
             || ((requirePrivacy) && (null == m_localPrivacyPassword)))
            {
                throw new InvalidOperationException();
            }
            
            // This method creates two ScopedPdu instance.
            
            // <-- for scopedPdu
            IScopedPduData scopedPdu;
            {
                ScopedPdu plainScopedPdu 
                    = new ScopedPdu(i_v3PlainFormatMessage.ContextEngineId
                                  , i_v3PlainFormatMessage.ContextName
                                  , i_v3PlainFormatMessage.Pdu);
                
                if (!requirePrivacy)
                {   // not privacy.
                    // Clearing the privacy parameters keeps a salt from an earlier conversion out
                    // of this message.
                    scopedPdu = (ScopedPdu)plainScopedPdu.Clone();
                    m_msgPrivacyParameters = new byte[0];
                }
                else
                {   // with privacy
                    // The TLV bytes of the scoped PDU are encrypted under a fresh salt, and the
                    // salt is kept in m_msgPrivacyParameters so SecurityParameters carries it to
                    // the receiver.
                    byte[] sourceArrayOfScopedPdu = plainScopedPdu.ToTlv().ToByteArray();
                    m_msgPrivacyParameters = m_privacyCryptography.CreateSalt();
                    
                    scopedPdu = new EncryptedPdu(m_privacyCryptography.Encrypt(sourceArrayOfScopedPdu
                                                           , m_localPrivacyPassword
                                                           , m_msgAuthoritativeEngineBoots
                                                           , m_msgAuthoritativeEngineTime
                                                           , m_msgPrivacyParameters));
                }
            }
            // for scopedPdu, -->

            // <-- for SnmpV3CommunicationFormatMessage

            if (!requireAuthentication)
            {   // not authentication.
                // Clearing keeps an HMAC from an earlier conversion out of this message.
                m_msgAuthenticationParameters = new byte[0];
            }
            else
            {   // with authentication.
                // Placeholder of the final HMAC length, so the signed bytes have the same length
                // and layout as the message sent once the real HMAC replaces it.
                byte[] dummyAuthenticationParameter = new byte[m_authenticationDigest.HmacDigestSize];
                {
                    for (int i = 0; i < dummyAuthenticationParameter.Length; i++)
                    {
                        dummyAuthenticationParameter[i] = 0;
                    }
                }
                // It is necessary to fill the field of authentication parameter with zero bytes--[AUTHPAR004].
                byte[] sourceArrayOfCommunicationFormatMessage = toTlvWithAuthenticationAndPrivacyParameters(dummyAuthenticationParameter
                , m_msgPrivacyParameters).ToByteArray();

                // [AUTHPAR008].--> 
                
                SnmpV3CommunicationFormatMessage v3CommunicationFormatMessage  
                    = new SnmpV3CommunicationFormatMessage(i_v3PlainFormatMessage.MsgId
                                        , i_v3PlainFormatMessage.MsgMaxSize
                                        , i_v3PlainFormatMessage.MsgFlags
                                        , i_v3PlainFormatMessage.SecurityModel
                                        , sourceArrayOfCommunicationFormatMessage
                                        , scopedPdu);

                // The HMAC is computed over these full message bytes; the receiver rebuilds the
                // same bytes with the same zero placeholder to verify.
                byte[] sourceArray = v3CommunicationFormatMessage.ToByteArray();
                
                // <-- [AUTHPAR008]

                byte[] destinationArray = m_authenticationDigest.HmacDigest(m_localAuthenticationPassword
                                                                          , sourceArray);

                // Stored so that SecurityParameters, read when building the returned message
                // below, carries the real HMAC in place of the zeros.
                m_msgAuthenticationParameters = (byte[])destinationArray.Clone();
            }

            // for SnmpV3CommunicationFormatMessage, -->

            return new SnmpV3CommunicationFormatMessage(i_v3PlainFormatMessage.MsgId
                                                      , i_v3PlainFormatMessage.MsgMaxSize
                                                      , i_v3PlainFormatMessage.MsgFlags
                                                      , i_v3PlainFormatMessage.SecurityModel
                                                      , SecurityParameters 
                                                      , scopedPdu);
        }

        /// <summary>
        /// Wire to plain: verifies the HMAC when the authentication flag is set, then decrypts when
        /// the privacy flag is set. The HMAC and salt it uses are this instance's fields, so the
        /// instance must have been built from this message's own security parameters.
        /// </summary>
        public SnmpV3PlainFormatMessage ConvertFormat(SnmpV3CommunicationFormatMessage i_v3CommunicationFormatMessage) 
        {   // Communication format --> Plain format
            Constants.MsgFlags flags = i_v3CommunicationFormatMessage.MsgFlags;

            bool requireAuthentication = ((Constants.MsgFlags)Constants.MsgFlagsBit.AuthFlag == (flags & (Constants.MsgFlags)Constants.MsgFlagsBit.AuthFlag)) ? true : false;
            bool requirePrivacy = ((Constants.MsgFlags)Constants.MsgFlagsBit.PrivFlag == (flags & (Constants.MsgFlags)Constants.MsgFlagsBit.PrivFlag)) ? true : false;

            if (((requireAuthentication) && (null == m_localAuthenticationPassword))
             || ((requirePrivacy) && (null == m_localPrivacyPassword)))
            {
                throw new InvalidOperationException();
            }
            
            if (requireAuthentication)
            {   // with Authentication
                // Rebuilds the same zero-filled layout the sender signed.
                byte[] dummyAuthenticationParameter = new byte[m_authenticationDigest.HmacDigestSize];
                {
                    for (int i = 0; i < dummyAuthenticationParameter.Length; i++)
                    {
                        dummyAuthenticationParameter[i] = 0;
                    }
                }
                
                // It is necessary to fill the field of authentication parameter with zero bytes--[AUTHPAR004].
                byte[] sourceArrayOfCommunicationFormatMessage = toTlvWithAuthenticationAndPrivacyParameters(dummyAuthenticationParameter
                                                                                                            , m_msgPrivacyParameters).ToByteArray();

                // [AUTHPAR008].--> 

                SnmpV3CommunicationFormatMessage v3CommunicationFormatMessage
                    = new SnmpV3CommunicationFormatMessage(i_v3CommunicationFormatMessage.MsgId
                                        , i_v3CommunicationFormatMessage.MsgMaxSize
                                        , i_v3CommunicationFormatMessage.MsgFlags
                                        , i_v3CommunicationFormatMessage.SecurityModel
                                        , sourceArrayOfCommunicationFormatMessage
                                        , i_v3CommunicationFormatMessage.ScopedPduData);

                // Serializes the received scoped PDU data unchanged, encrypted or not, because the
                // sender signed after encrypting.
                byte[] sourceArray = v3CommunicationFormatMessage.ToByteArray();

                // <-- [AUTHPAR008]


                byte[] destinationArray = m_authenticationDigest.HmacDigest(m_localAuthenticationPassword
                                                                          , sourceArray);

                // A length mismatch, e.g. a 12-byte received value against SHA-256's 24 bytes, is
                // rejected before comparing.
                if (m_msgAuthenticationParameters.Length != destinationArray.Length)
                {
                    throw new InvalidDataException();
                }
                // The first differing byte throws InvalidDataException, so the plain message is
                // only produced after a full match.
                for (int i = 0; i < m_msgAuthenticationParameters.Length; i++)
                {
                    if (m_msgAuthenticationParameters[i] != destinationArray[i])
                    {
                        throw new InvalidDataException();
                    }
                }
            }


            ScopedPdu notEncryptedScopedPdu;

            if (requirePrivacy)
            {   // with Privacy

                // The privacy flag requires encrypted data; a plain scoped PDU here throws
                // InvalidOperationException.
                if (!(i_v3CommunicationFormatMessage.ScopedPduData.Clone() is EncryptedPdu encryptedScopedPdu))
                {
                    throw new InvalidOperationException();
                }

                // Decrypts with the received salt; the ScopedPdu constructor then parses the
                // decrypted bytes, including any trailing zero padding.
                notEncryptedScopedPdu = new ScopedPdu(m_privacyCryptography.Decrypt(encryptedScopedPdu.EncryptedPduData
                                                                                  , m_localPrivacyPassword
                                                                                  , m_msgAuthoritativeEngineBoots
                                                                                  , m_msgAuthoritativeEngineTime
                                                                                  , m_msgPrivacyParameters));
            }
            else
            {   // not privacy.

                // Without the privacy flag the data must already be a plain ScopedPdu.
                if (!(i_v3CommunicationFormatMessage.ScopedPduData.Clone() is ScopedPdu notEnccryptedScopedPdu))
                {
                    throw new InvalidOperationException();
                }

                notEncryptedScopedPdu = notEnccryptedScopedPdu;
            }

            // The plain message carries SecurityParameters reserialized from this instance's
            // fields, not the received bytes.
            SnmpV3PlainFormatMessage v3PlainFormatMessage
                = new SnmpV3PlainFormatMessage(i_v3CommunicationFormatMessage.MsgId
                                             , i_v3CommunicationFormatMessage.MsgMaxSize
                                             , i_v3CommunicationFormatMessage.MsgFlags
                                             , i_v3CommunicationFormatMessage.SecurityModel
                                             , this.SecurityParameters
                                             , notEncryptedScopedPdu.ContextEngineId
                                             , notEncryptedScopedPdu.ContextName);
            
            // The PDU is attached after construction because the constructor only takes the
            // context fields.
            v3PlainFormatMessage.RegisterPdu(notEncryptedScopedPdu.Data);
            
            return v3PlainFormatMessage;
        }

        /// <summary>
        /// Serialized anew on every read, so the value changes after each outbound conversion.
        /// </summary>
        public byte[]   SecurityParameters 
        {
            get
            {
                return this.ToTlv().ToByteArray();
            }
        }

        /// <summary>
        /// Empty engine ID and user name, zero boots and time, and no keys; only usable for
        /// messages without authentication or privacy flags.
        /// </summary>
        public static SnmpV3UserBasedSecurityModel GetProveInstance()
        {
            return new SnmpV3UserBasedSecurityModel(new byte[] {},0, 0, new byte[] { });
        }

        /// <summary>
        /// Null i_engineId throws ArgumentNullException from the constructor; the user name is
        /// empty and no keys are derived.
        /// </summary>
        public static SnmpV3UserBasedSecurityModel GetSynchronizeInstance(byte[] i_engineId)
        {
            return new SnmpV3UserBasedSecurityModel(i_engineId, 0, 0, new byte[] { });
        }

        /// <summary>
        /// convert .NET Format into TLV Format
        /// </summary>
        /// <returns></returns>
        public ITlvComponent ToTlv() 
        {
            var tlv = toTlvWithAuthenticationAndPrivacyParameters(m_msgAuthenticationParameters
                                                                , m_msgPrivacyParameters);
            return tlv;
        }

        /// <summary>
        /// Writes the six fields in the order the parsing constructor reads them; every array is
        /// cloned, so the TLV does not share buffers with this instance.
        /// </summary>
        private ITlvComponent toTlvWithAuthenticationAndPrivacyParameters(byte[]  i_authenticationParameters
                                                                        , byte[]  i_privacyParameters) 
        {
            var authoritativeEngineID   = new OctetString((byte[])m_msgAuthoritativeEngineID.Clone());
            var authoritativeEngineBoots= new Integer(m_msgAuthoritativeEngineBoots);
            var authoritativeEngineTime = new Integer(m_msgAuthoritativeEngineTime);
            var userName                = new OctetString((byte[])m_msgUserName.Clone());
            var authenticationParameters= new OctetString((byte[])i_authenticationParameters.Clone());
            var privacyParameters       = new OctetString((byte[])i_privacyParameters.Clone());
            
            var sequence = new Sequence();
                sequence.Add(authoritativeEngineID);
                sequence.Add(authoritativeEngineBoots);
                sequence.Add(authoritativeEngineTime);
                sequence.Add(userName);
                sequence.Add(authenticationParameters);
                sequence.Add(privacyParameters);

            return sequence;
        }

        /// <summary>
        /// Each getter returns a copy, so callers cannot change the stored parameters through it.
        /// </summary>
        public byte[] MsgAuthoritativeEngineId 
        {
            get
            {
                return (byte[])m_msgAuthoritativeEngineID.Clone();
            }
        }

        public int MsgAuthoritativeEngineBoots 
        {
            get
            {
                return m_msgAuthoritativeEngineBoots;
            }
        }
      
        public int MsgAuthoritativeEngineTime 
        {
            get
            {
                return m_msgAuthoritativeEngineTime;
            }
        }

        public byte[] MsgUserName
        {
            get
            {
                return (byte[])m_msgUserName.Clone();
            }
        }

        public byte[] MsgAuthenticationParameters 
        {
            get
            {
                return (byte[])m_msgAuthenticationParameters.Clone();
            }
        }

        public byte[] MsgPrivacyParameters
        {
            get
            {
                return (byte[])m_msgPrivacyParameters.Clone();
            }
        }
    }
}
