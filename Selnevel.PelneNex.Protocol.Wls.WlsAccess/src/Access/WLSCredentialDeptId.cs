/*
 * Department ID credential with a user ID, a password and an optional job owner. The constructor
 * chosen sets Info. WLSClient.Authenticate sends the job owner as account name only when Info is
 * "DA-SFP", the value the three-argument constructor sets.
 */
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WLSCredentialDeptIdクラス
	/// </summary>
	public class WLSCredentialDeptId : WLSCredential
	{
		#region Private Field

		/// <summary>
		/// Null unless set by the three-argument constructor or the setter. Setting it does not
		/// change Info, so the value is sent only when Info is also "DA-SFP".
		/// </summary>
		private string m_cpaJobOwner;
		private string m_cpcaUserId = string.Empty;
		private string m_cpcaPassword = string.Empty;

		#endregion

		#region Public Constructor

		public WLSCredentialDeptId()
		{
			this.m_authType = AuthenticationType.DeptID;
			this.m_info = INFO_DEPTID;
		}

		/// <summary>
		/// Info "DeptID": the job owner is set to null and is never sent.
		/// </summary>
		public WLSCredentialDeptId(string i_cpcaUserId, string i_cpcaPassword)
		{
			this.m_authType = AuthenticationType.DeptID;
			this.m_info = INFO_DEPTID;
			this.m_cpcaUserId = i_cpcaUserId;
			this.m_cpcaPassword = i_cpcaPassword;
			this.m_cpaJobOwner = null;
		}


		/// <summary>
		/// Info "DA-SFP" turns on sending of the job owner, even when it is null.
		/// </summary>
		public WLSCredentialDeptId(string i_cpcaUserId, string i_cpcaPassword, string i_cpaJobOwner)
		{
			this.m_authType = AuthenticationType.DeptID;
			this.m_info = INFO_DEPTID_SFP;
			this.m_cpcaUserId = i_cpcaUserId;
			this.m_cpcaPassword = i_cpcaPassword;
			this.m_cpaJobOwner = i_cpaJobOwner;
		}

		#endregion

		#region Public Property

		#region Info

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

		#region CPCAUserId

		/// <summary>
		/// CPCAUserId取得・設定
		/// </summary>
		public string CPCAUserId
		{
			get
			{
				return m_cpcaUserId;
			}

			set
			{
				m_cpcaUserId = value;
			}
		}
		#endregion

        #region CPCAPassword

        /// <summary>
		/// CPCAPassword取得・設定
		/// </summary>
		public string CPCAPassword
		{
			get
			{
				return m_cpcaPassword;
			}

			set
			{
				m_cpcaPassword = value;
			}
		}
		#endregion

        #region CPCAJobOwner

        /// <summary>
		/// CPCAJOwner取得・設定
		/// </summary>
		public string CPCAJobOwner
		{
			get
			{
				return m_cpaJobOwner;
			}

			set
			{
				m_cpaJobOwner = value;
			}
		}
		#endregion

		#endregion
	}
}
