using System;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// PolicyサービスがHTTP 302で転送先を返した場合の例外。
	/// </summary>
	public class WLSRedirectException : Exception
	{
		public WLSRedirectException(string i_location)
			: base("WLS redirect: " + i_location)
		{
			Location = i_location;
		}

		public string Location { get; private set; }
	}
}
