using System;
using SnmpConstants = Selnevel.PelneNex.Protocol.Snmp.Constants;
using Selnevel.PelneNex.Protocol.Snmp.Message;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
	/// <summary>
	/// This class inherits from SnmpParameters. Use it to issue Snmp requests using SNMPv3.
	/// </summary>
	public class SnmpV3Parameters : SnmpParameters
	{
		/// <summary>
		/// Sets parameters with default values.
		/// </summary>
		public SnmpV3Parameters()
		{
			UserName = "";

			// Defaults select MD5 and AES128, so a new instance reports AuthPriv until the
			// algorithms are changed, even with empty passwords.
			HashAlgorithmInfo = AuthenticationHashAlgorithm.MD5;
			AuthenticationPassword = "";

			PrivacyAlgorithmInfo = PrivacyAlgorithm.AES128;
			PrivacyPassword = "";
		}

		/// <summary>
		/// Implementation of @see SnmpParameters.CreateRequester()
		/// </summary>
		/// <exception cref="System.ArgumentException">
		/// Thrown when parameter is not SnmpV3Preferences object.
		/// </exception>
		public override SnmpRequester CreateRequester(SnmpPreferences i_prefs)
		{
			try
			{
				// A prefs object of the wrong type fails this cast and is rethrown below as
				// ArgumentException; a null prefs passes the cast and reaches the requester.
				SnmpV3Preferences prefs = (SnmpV3Preferences)i_prefs;
				return new SnmpV3Requester(this, prefs);
			}
			catch (InvalidCastException)
			{
				throw new ArgumentException("SnmpV3Preferences is required.");
			}
		}

		/// <summary>
		/// Sets user name.
		/// </summary>
		public void SetUserName(String i_userName)
		{
			UserName = i_userName;
		}

		/// <summary>
		/// Sets user name.
		/// </summary>
		public SnmpV3Parameters WithUserName(String i_userName)
		{
			SetUserName(i_userName);
			return this;
		}

		/// <summary>
		/// Gets / sets User name.
		/// </summary>
		public String UserName { get; private set; }

		/// <summary>
		/// Sets hash algorithm to be used for authentication.
		/// </summary>
		public void SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm i_algorithm)
		{
			HashAlgorithmInfo = i_algorithm;
		}

		/// <summary>
		/// Sets hash algorithm to be used for authentication.
		/// </summary>
		public SnmpV3Parameters WithAuthenticationHashAlgorithm(AuthenticationHashAlgorithm i_algorithm)
		{
			SetAuthenticationHashAlgorithm(i_algorithm);
			return this;
		}

		/// <summary>
		/// Sets hash algorithm to be used for authentication.
		/// </summary>
		public void SetAuthenticationHashAlgorithm(String i_algorithm)
		{
			// Matching ignores case; null, "", or any unlisted name such as "SHA-256" falls to
			// NOHASH, which lowers the security level rather than failing.
			switch (i_algorithm?.ToUpper())
			{
				case "MD5":
					SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.MD5);
					break;
				case "SHA1":
					SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA1);
					break;
				case "SHA256":
					SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA256);
					break;
				case "SHA384":
					SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA384);
					break;
				case "SHA512":
					SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA512);
					break;
				default:
					SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.NOHASH);
					break;
			}
		}

		/// <summary>
		/// Sets hash algorithm to be used for authentication.
		/// </summary>
		public SnmpV3Parameters WithAuthenticationHashAlgorithm(String i_algorithm)
		{
			SetAuthenticationHashAlgorithm(i_algorithm);
			return this;
		}

		/// <summary>
		/// Gets string of hash algorithm.
		/// </summary>
		public String GetAuthenticationHashAlgorithmString()
		{
			// NOHASH, or any value outside the listed members, yields null, so a NOHASH setting
			// does not round-trip through the string setter as a name.
			switch (HashAlgorithmInfo)
			{
				case AuthenticationHashAlgorithm.MD5:
					return "MD5";
				case AuthenticationHashAlgorithm.SHA1:
					return "SHA1";
				case AuthenticationHashAlgorithm.SHA256:
					return "SHA256";
				case AuthenticationHashAlgorithm.SHA384:
					return "SHA384";
				case AuthenticationHashAlgorithm.SHA512:
					return "SHA512";
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets hash algorithm.
		/// </summary>
		public AuthenticationHashAlgorithm HashAlgorithmInfo { get; private set; }

		internal SnmpConstants.AuthenticationHashAlgorithm ToHashAlgorithm()
		{
			// The cast relies on these enum values matching the message-layer enum numerically
			// (MD5 = 2 maps to 2). NOHASH has no counterpart there, so MD5 is returned as a
			// placeholder; callers use SecurityLV to decide whether authentication happens at all.
			return HashAlgorithmInfo == AuthenticationHashAlgorithm.NOHASH ? SnmpConstants.AuthenticationHashAlgorithm.MD5 : (SnmpConstants.AuthenticationHashAlgorithm)HashAlgorithmInfo;
		}

		/// <summary>
		/// Sets authentication password.
		/// </summary>
		public void SetAuthenticalPassword(String i_password)
		{
			AuthenticationPassword = i_password;
		}

		/// <summary>
		/// Sets authentication password.
		/// </summary>
		public SnmpV3Parameters WithAuthenticalPassword(String i_password)
		{
			SetAuthenticalPassword(i_password);
			return this;
		}

        /// <summary>
        /// Gets authentication password.
        /// </summary>
		public String AuthenticationPassword { get; private set; }

		/// <summary>
		/// Sets privacy algorithm.
		/// </summary>
		public void SetPrivacyAlgorithm(PrivacyAlgorithm i_algorithm)
		{
			PrivacyAlgorithmInfo = i_algorithm;
		}

		/// <summary>
		/// Sets privacy algorithm.
		/// </summary>
		public SnmpV3Parameters WithPrivacyAlgorithm(PrivacyAlgorithm i_algorithm)
		{
			SetPrivacyAlgorithm(i_algorithm);
			return this;
		}

		/// <summary>
		/// Sets privacy algorithm.
		/// </summary>
		public void SetPrivacyAlgorithm(String i_algorithm)
		{
			// Only "DES" and "AES" are recognized, case-insensitively; "AES128" or null becomes
			// NOPRIV.
			switch (i_algorithm?.ToUpper())
			{
				case "DES":
					SetPrivacyAlgorithm(PrivacyAlgorithm.DES);
					break;
				case "AES":
					SetPrivacyAlgorithm(PrivacyAlgorithm.AES128);
					break;
				default:
					SetPrivacyAlgorithm(PrivacyAlgorithm.NOPRIV);
					break;
			}
		}

		/// <summary>
		/// Sets privacy algorithm.
		/// </summary>
		public SnmpV3Parameters WithPrivacyAlgorithm(String i_algorithm)
		{
			SetPrivacyAlgorithm(i_algorithm);
			return this;
		}

		/// <summary>
		/// Gets string of privacy algorithm.
		/// </summary>
		public String GetPrivacyAlgorithmString()
		{
			// Returns "AES" rather than "AES128" so the result can be fed back into
			// SetPrivacyAlgorithm(String).
			switch (PrivacyAlgorithmInfo)
			{
				case PrivacyAlgorithm.DES:
					return "DES";
				case PrivacyAlgorithm.AES128:
					return "AES";
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets privacy algorithm.
		/// </summary>
		public PrivacyAlgorithm PrivacyAlgorithmInfo { get; private set; }

		internal SnmpConstants.PrivacyAlgorithm ToPrivacyAlgorithm()
		{
			// As with hashing, NOPRIV has no message-layer value, so AES128 stands in; the numeric
			// cast requires DES = 2 and AES128 = 4 to match the other enum.
			return PrivacyAlgorithmInfo == PrivacyAlgorithm.NOPRIV ? SnmpConstants.PrivacyAlgorithm.AES128 : (SnmpConstants.PrivacyAlgorithm)PrivacyAlgorithmInfo;
		}

		/// <summary>
		/// Sets privacy password.
		/// </summary>
		public void SetPrivacyPassword(String i_password)
		{
			PrivacyPassword = i_password;
		}

		/// <summary>
		/// Sets privacy password.
		/// </summary>
		public SnmpV3Parameters WithPrivacyPassword(String i_password)
		{
			SetPrivacyPassword(i_password);
			return this;
		}

		/// <summary>
		/// Gets privacy password.
		/// </summary>
		public String PrivacyPassword { get; private set; }

		/// <summary>
		/// Sets context name.
		/// </summary>
		[Obsolete("use SetContextName(name) instead.")]
		public void SetContextNames(String i_contextname)
		{
			ContextName = i_contextname;
		}

		/// <summary>
		/// Sets context name.
		/// </summary>
		public void SetContextName(String i_contextname)
		{
			ContextName = i_contextname;
		}

		/// <summary>
		/// Sets context name.
		/// </summary>
		public SnmpV3Parameters WithContextName(String i_contextname)
		{
			SetContextName(i_contextname);
			return this;
		}

		/// <summary>
		/// Gets context name.
		/// </summary>
		public String ContextName { get; private set; }

		/// <summary>
		/// Specifies combinations of authentication and privacy settings.
		/// </summary>
		internal SecurityLevel SecurityLV
		{
			get
			{
				SecurityLevel level = SecurityLevel.NoAuthNoPriv;
                // Privacy is considered only when a hash is set, so a privacy algorithm with
                // NOHASH still gives NoAuthNoPriv; there is no privacy-without-authentication
                // level.
                if (HashAlgorithmInfo != AuthenticationHashAlgorithm.NOHASH)
                {
                    if (PrivacyAlgorithmInfo != PrivacyAlgorithm.NOPRIV)
                    {
                        level = SecurityLevel.AuthPriv;
                    }
                    else
                    {
                        level = SecurityLevel.AuthNoPriv;
                    }
                }

                return level;
			}
		}

		/// <summary>
		/// Gets a message flag represented by SecurityLevel value.
		/// </summary>
		public SnmpConstants.MsgFlags MsgFlag => (SnmpConstants.MsgFlags)SecurityLV;

		/// <summary>
		/// Represents a hash algorithm.
		/// </summary>
		public enum AuthenticationHashAlgorithm
		{
			/// <summary>
			/// These numbers are cast directly to the message-layer enum in ToHashAlgorithm, so
			/// renumbering breaks that mapping.
			/// </summary>
			MD5 = 2,
			SHA1 = 3,
			SHA256 = 5,
			SHA384 = 6,
			SHA512 = 7,
			NOHASH = 0,
		}

		/// <summary>
		/// Represents privacy algorithm.
		/// </summary>
		public enum PrivacyAlgorithm
		{
			/// <summary>
			/// Cast directly in ToPrivacyAlgorithm; keep the numbers aligned with the message-layer
			/// enum.
			/// </summary>
			DES = 2,
			AES128 = 4,
			NOPRIV = 0,
		}

		/// <summary>
		/// Combinations of authentication and privacy settings
		/// </summary>
		internal enum SecurityLevel
		{
			/// <summary>
			/// Values are cast straight to MsgFlags: bit 0 is authentication and bit 1 is privacy,
			/// so AuthPriv = 3 sets both bits.
			/// </summary>
			NoAuthNoPriv = 0,// (noAuthNoPriv) : no authentication and no encryption.
			AuthNoPriv = 1,// (authNoPriv) : authentication and no encryption.
			AuthPriv = 3,// (authPriv) : authentication and encryption.
		}
	}
}
