/*
 * NTLM credential with user name, password and domain, where the domain also serves as the Info
 * text; WLSClient.Authenticate maps it to an NTLMCredential.
 */
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	public class WLSCredentialNTLM : WLSCredential
	{
		#region Private Field

		private string m_userName = string.Empty;
		private string m_password = string.Empty;
		private string m_domain = string.Empty;
		
		#endregion

		#region Public Constructor

		/// <summary>
		/// Sets no Info, so Info keeps the base class's empty string until Domain is assigned.
		/// </summary>
		public WLSCredentialNTLM()
		{
			this.m_authType = AuthenticationType.NTLM;
		}

		public WLSCredentialNTLM(string i_userName, string i_password, string i_domain)
		{
			this.m_authType = AuthenticationType.NTLM;
			this.m_userName = i_userName;
			this.m_password = i_password;

			m_info = i_domain;
			m_domain = i_domain;
		}

		#endregion


		#region Public Property

		#region Info

		/// <summary>
		/// Read-only: Info changes only through the constructor or the Domain setter, both of which
		/// keep it equal to the domain.
		/// </summary>
		public override string Info
		{
			get
			{
				return m_info;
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

		#region Domain

		/// <summary>
		/// Domainを取得・設定します。
		/// </summary>
		public string Domain
		{
			get
			{
				return m_domain;
			}
			set
			{
				m_info = m_domain = value;
			}
		}

		#endregion
		
		#endregion
	}
}
