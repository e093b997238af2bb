/*
 * Abstract base for credentials passed to WLSClient.Authenticate. Each subclass constructor stores
 * the AuthenticationType that Authenticate switches on, and usually an Info text in m_info.
 */
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WLSCredentialクラス
	/// </summary>
	public abstract class WLSCredential
	{
		#region Protected Member

		/// <summary>
		/// Stays Unknown unless a subclass constructor sets it, since the property has no setter.
		/// </summary>
		protected AuthenticationType m_authType = AuthenticationType.Unknown;
		protected string m_info = string.Empty;

		/// <summary>
		/// SDL and SDL2 share the same text, so Info alone does not tell them apart.
		/// </summary>
		protected static readonly string INFO_SDL		= "This Device";
		protected static readonly string INFO_SDL2		= "This Device";
		protected static readonly string INFO_BASIC		= "Basic Authentication";
		protected static readonly string INFO_BASIC2	= "LDAP";
		protected static readonly string INFO_DEPTID	= "DeptID";
		protected static readonly string INFO_DEPTID_SFP = "DA-SFP";
		
		#endregion

		#region Protected Constructor

		protected WLSCredential()
		{
		}

		#endregion

		#region Public Property

		#region AuthenticationType

		public AuthenticationType AuthenticationType
		{
			get
			{
				return m_authType;
			}
		}
		
		#endregion

		#region Info

		/// <summary>
		/// This auto-property has storage separate from m_info; every subclass overrides it to use
		/// m_info instead.
		/// </summary>
		public virtual string Info
		{
			get;
			set;
		}

		#endregion
		
		#endregion

	}
}
