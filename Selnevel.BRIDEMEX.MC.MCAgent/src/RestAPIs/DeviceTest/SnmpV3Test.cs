/*
 * Supplies SNMPv3 settings to the shared SNMP reachability test, which calls GetSnmpParameters
 * before sending its hrDeviceDescr request. The user, passwords, algorithm names and context are
 * bound from JSON keys and copied onto an SnmpV3Parameters object. The two algorithm names are
 * turned into library enum values by case-insensitive matching.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest
{
	public class SnmpV3Test : SnmpTestBase
	{
		[JsonProperty (PropertyName = "user")]
		public string User { get; set; }

		[JsonProperty (PropertyName = "authType")]
		public string AuthType { get; set; }

		[JsonProperty (PropertyName = "auth")]
		public string Auth { get; set; }

		[JsonProperty (PropertyName = "privType")]
		public string PrivType { get; set; }

		[JsonProperty (PropertyName = "priv")]
		public string Priv { get; set; }

		[JsonProperty (PropertyName = "context")]
		public string Context { get; set; }

        /// <summary>
        /// Null AuthType or PrivType makes the conversions below throw, which the caller reports as
        /// an "Exception" result.
        /// </summary>
        protected override SnmpParameters GetSnmpParameters ()
        {
			var parameters = new SnmpV3Parameters ();
			parameters.SetUserName (User);
			parameters.SetAuthenticationHashAlgorithm (ToAuthAlgorithm (AuthType));
			parameters.SetAuthenticalPassword (Auth);
			parameters.SetPrivacyAlgorithm (ToPrivAlgorithm (PrivType));
			parameters.SetPrivacyPassword (Priv);
			parameters.SetContextName (Context);
			return parameters;
        }

		/// <summary>
		/// Unrecognized names fall back to no authentication rather than failing.
		/// </summary>
		static SnmpV3Parameters.AuthenticationHashAlgorithm ToAuthAlgorithm (string auth)
		{
			// Upper-casing makes "sha1" and "Sha1" both match. The SHA-2 names need the "SHA2-"
			// prefix, so "SHA256" falls to the default branch and gives NOHASH.
			switch (auth.ToUpperInvariant ()) {
			case "MD5":
				return SnmpV3Parameters.AuthenticationHashAlgorithm.MD5;
			case "SHA1":
				return SnmpV3Parameters.AuthenticationHashAlgorithm.SHA1;
			case "SHA2-256":
				return SnmpV3Parameters.AuthenticationHashAlgorithm.SHA256;
			case "SHA2-384":
				return SnmpV3Parameters.AuthenticationHashAlgorithm.SHA384;
			case "SHA2-512":
				return SnmpV3Parameters.AuthenticationHashAlgorithm.SHA512;
			// "NOAUTH" shares the default branch, so it gives the same result as an unknown name.
			case "NOAUTH":
			default:
				return SnmpV3Parameters.AuthenticationHashAlgorithm.NOHASH;
			}
		}
		
		/// <summary>
		/// Unrecognized names fall back to no privacy.
		/// </summary>
		static SnmpV3Parameters.PrivacyAlgorithm ToPrivAlgorithm (string priv)
		{
			switch (priv.ToUpperInvariant ()) {
			case "DES":
				return SnmpV3Parameters.PrivacyAlgorithm.DES;
			case "AES":
				// "AES" always means the 128-bit variant, and no other name selects a different
				// AES key size.
				return SnmpV3Parameters.PrivacyAlgorithm.AES128;
			case "NOPRIV":
			default:
				return SnmpV3Parameters.PrivacyAlgorithm.NOPRIV;
			}
		}
	}
}
