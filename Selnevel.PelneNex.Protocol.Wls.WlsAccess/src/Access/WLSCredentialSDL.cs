/*
 * Credential for SDL authentication with only a user name and password, which
 * WLSClient.Authenticate maps to an SDLCredential; Info defaults to "This Device".
 */
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	public class WLSCredentialSDL : WLSCredential
	{
		#region Private Field

		private string m_userName = string.Empty;
		private string m_password = string.Empty;
		
		#endregion

		#region Public Constructor

		/// <summary>
		/// User name and password start empty; the second constructor stores the given values
		/// without checks.
		/// </summary>
		public WLSCredentialSDL()
		{
			this.m_authType = AuthenticationType.SDL;
			this.m_info = INFO_SDL;
		}

		public WLSCredentialSDL(string i_userName, string i_password)
		{
			this.m_authType = AuthenticationType.SDL;
			this.m_info = INFO_SDL;
			this.m_userName = i_userName;
			this.m_password = i_password;
		}

		#endregion

		#region Public Property

		#region Info

		/// <summary>
		/// Writable, unlike the NTLM variant; changing it does not change the authentication type.
		/// </summary>
		public override string Info
		{
			get
			{
				return m_info;
			}
			set
			{
				m_info = value;
			}
		}

		#endregion

		#region UserName

		/// <summary>
		/// UserNameを取得・設定します。
		/// </summary>
		public string UserName
		{
			get
			{
				return m_userName;
			}
			set
			{
				m_userName = value;
			}
		}

		#endregion

		#region Password

		/// <summary>
		/// Passwordを取得・設定します。
		/// </summary>
		public string Password
		{
			get
			{
				return m_password;
			}
			set
			{
				m_password = value;
			}
		}

		#endregion
		
		#endregion
	}
}
