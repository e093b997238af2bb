// Stand-in for the NSspi library (a .NET wrapper of Windows SSPI, which no registry serves): the members that Selnevel.BRIDEMEX.MC.Manager.WebApp's
// Iwa (integrated Windows sign-in) calls. There is no SSPI security package here, so a server credential can't be had
// and the Negotiate handshake answers Unsupported, as Iwa's Negotiator reports a credential it can't create.
using System;

namespace NSspi
{
	public enum SecurityStatus
	{
		OK,
		ContinueNeeded,
		Unsupported
	}

	public static class PackageNames
	{
		public const string Negotiate = "Negotiate";
	}
}

namespace NSspi.Credentials
{
	public class ServerCurrentCredential
	{
		public ServerCurrentCredential(string i_package)
		{
			throw new PlatformNotSupportedException($"No SSPI security package '{i_package}' on this machine.");
		}
	}
}

namespace NSspi.Contexts
{
	[Flags]
	public enum ContextAttrib
	{
		Delegate = 0x1,
		MutualAuth = 0x2,
		ReplayDetect = 0x4,
		SequenceDetect = 0x8,
		Confidentiality = 0x10,
		AcceptIntegrity = 0x20000
	}

	public class ServerContext
	{
		public ServerContext(NSspi.Credentials.ServerCurrentCredential i_credential, ContextAttrib i_attributes, bool i_impersonation)
		{
		}

		public string ContextUserName { get; private set; }

		public NSspi.SecurityStatus AcceptToken(byte[] i_clientToken, out byte[] o_nextToken)
		{
			o_nextToken = null;
			return NSspi.SecurityStatus.Unsupported;
		}
	}
}
