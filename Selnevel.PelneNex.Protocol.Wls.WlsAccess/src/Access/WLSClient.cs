/*
 * Entry point for WLS access. It pairs a PolicyAccesser and an STSAccesser aimed at the same
 * server and fetches the policy with redirect and SSL fallback handling. It also turns
 * WLSCredential subclasses into the credential objects the STS takes, then requests, cancels or
 * renews tokens. Both accessors are always moved together, so policy and STS requests go to the
 * same host and port. Location holds the URL the policy requests were last aimed at. m_retryCount
 * counts consecutive redirects and is reset to zero only after a successful GetPolicy.
 */
using System;
using System.IdentityModel.Tokens;

using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx;
using static Selnevel.PelneNex.Protocol.Wls.WlsAccess.Policy.WLSCustomTokenClaims;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WLS呼出し用Clientクラス
	/// </summary>
	public class WLSClient
	{
		#region Const Private Member

		private const string SDL_INFO = "This device";
		private const string BASIC_INFO = "Basic Authentication";
		private const string DEPTID_INFO = "DeptID";

		/// <summary>
		/// Config element whose value attribute sets the redirect limit. A missing file, missing
		/// element, missing attribute or non-integer value gives 5.
		/// </summary>
		private const string RETRYCOUNT = "RetryCount";
		private const int	DEFOULT_RETRY_COUNT = 5; 

		#endregion

		#region Private Member

		private STSAccesser		m_sts;
		private PolicyAccesser	m_policy;
		private string			m_location = string.Empty;

		private int				m_retryCount = 0;
		private int				m_maxRetryCount = 0;
		
		#endregion

		#region Public Property

		#region Location

		/// <summary>
		/// Location
		/// </summary>
		public string Location
		{
			get
			{
				return m_location;
			}
		}

		#endregion

		#endregion

		#region Public Constructor

		/// <summary>
		/// Delegates with an empty port, so the configured ports are used.
		/// </summary>
		public WLSClient(String i_ipAddress) : this(i_ipAddress, string.Empty)
		{
		}

		/// <summary>
		/// A null or empty port keeps the configured ports; otherwise both accessors use the given
		/// port. Both branches build http URLs; https is reached only later, through GetPolicy's
		/// fallback or a redirect.
		/// </summary>
		public WLSClient(string i_ipAddress, string i_port)
		{
			WLSConfigFileAccesser xmlAccessor = new WLSConfigFileAccesser();

			try
			{
				if (Int32.TryParse(xmlAccessor.GetValueData(RETRYCOUNT), out m_maxRetryCount) == false)
				{
					m_maxRetryCount = DEFOULT_RETRY_COUNT;
				}
			}
			catch (Exception ex)
			{
				m_maxRetryCount = DEFOULT_RETRY_COUNT;
			}

			if (string.IsNullOrEmpty(i_port))
			{
				bool requireSSL = false;

				m_policy = new PolicyAccesser( i_ipAddress , requireSSL );
				m_sts = new STSAccesser( i_ipAddress , requireSSL );
			}
			else
			{
				m_policy = new PolicyAccesser( i_ipAddress, false , i_port);
				m_sts = new STSAccesser( i_ipAddress, false, i_port );
			}
			this.m_location = m_policy.Url;
		}

		#endregion

		#region Public Method

		#region SetTargetLocation

		/// <summary>
		/// Moves both accessors to the scheme, host and port of the location, keeping each
		/// service's own path.
		/// </summary>
		public void SetTargetLocation(string i_location)
		{
			m_policy.SetRedirectUri(i_location);
			m_sts.SetRedirectUri(i_location);
		}

		#endregion

		#region GetPolicy

		/// <summary>
		/// Recursive: each handled failure re-aims both accessors and calls itself again.
		/// </summary>
		public WLSPolicyInfo GetPolicy(String i_endPoint)
		{
			try
			{
				WLSPolicyInfo returnPolicyInfo = m_policy.GetPolicy(i_endPoint);
				m_retryCount = 0;
				return returnPolicyInfo;
			}
			catch (WLSRedirectException ex)
			{
				// A redirect takes only the port from the new location and switches both accessors
				// to https on the existing host. With the default limit of 5, a sixth consecutive
				// redirect is rethrown.
				if (m_retryCount < m_maxRetryCount)
				{
					this.m_location = ex.Location;
					Uri uri = new Uri(m_location);
					int nowPort = uri.Port;
					m_policy.SetSSLPort(nowPort);
					m_sts.SetSSLPort(nowPort);
					m_retryCount++;
					return GetPolicy(i_endPoint);
				}
				else
				{
					throw;
				}
			}
			catch (Exception ex)
			{
				// Any other failure while still on http retries once on https with a derived port:
				// 8000 / 1000 * 1000 + 443 = 8443, and 80 gives 443. If that attempt also fails,
				// both accessors return to http on the original port and the first exception is
				// rethrown. On https this handler only rethrows.
				if (new Uri(m_location).Scheme == "http")
				{
					Uri uri = new Uri(m_location);
					int sslPort = uri.Port / 1000 * 1000 + 443;
					m_policy.SetSSLPort(sslPort);
					m_sts.SetSSLPort(sslPort);
					try
					{
						this.m_location = m_policy.Url;
						return GetPolicy(i_endPoint);
					}
					catch
					{
						m_policy.ResetSSLPort(uri.Port);
						m_sts.ResetSSLPort(uri.Port);

						this.m_location = m_policy.Url;
					}
				}
				throw;
			}
		}

		#endregion

		#region Authenticate

		/// <summary>
		/// Returns null without contacting the STS when the authentication type is none of the six
		/// handled cases. Each case casts according to AuthenticationType, so that value must match
		/// the concrete credential class.
		/// </summary>
		public SecurityToken Authenticate(WLSCredential i_credential)
		{
			AuthInfo authInfo = new AuthInfo();
			authInfo.AuthType = i_credential.AuthenticationType.ToString();
			authInfo.Info = i_credential.Info;

			SecurityToken returnSecurityToken = null;

			MEAPCredential cred = null;
			switch (i_credential.AuthenticationType)
			{
				case AuthenticationType.SDL:
					WLSCredentialSDL credSDL = i_credential as WLSCredentialSDL;
					cred = new SDLCredential( credSDL.UserName , credSDL.Password );
					break;
				case AuthenticationType.SDL2:
					WLSCredentialSDL2 credSDL2 = i_credential as WLSCredentialSDL2;
					cred = new SDL2Credential( credSDL2.UserName , credSDL2.Password );
					break;
				case AuthenticationType.NTLM:
					WLSCredentialNTLM credNTLM = i_credential as WLSCredentialNTLM;
					cred = new NTLMCredential( credNTLM.UserName , credNTLM.Password , credNTLM.Domain );
					break;
				case AuthenticationType.Basic:
					WLSCredentialBasic credBasic = i_credential as WLSCredentialBasic;
					cred = new BasicCredential( credBasic.UserName , credBasic.Password , credBasic.Domain );
					break;
				case AuthenticationType.Basic2:
					WLSCredentialBasic2 credBasic2 = i_credential as WLSCredentialBasic2;
					cred = new Basic2Credential( credBasic2.UserName , credBasic2.Password , credBasic2.Domain );
					break;
				case AuthenticationType.DeptID:
					string accountName = null;
					WLSCredentialDeptId credDeptId = i_credential as WLSCredentialDeptId;
					// Only an Info of exactly "DA-SFP" (case-sensitive), as set by the
					// three-argument WLSCredentialDeptId constructor, sends the job owner as
					// account name; any other value sends null.
					if ( String.Compare(credDeptId.Info, "DA-SFP", false) == 0 )
					{
						accountName = credDeptId.CPCAJobOwner;
					}
					cred = new DeptIdCredential( credDeptId.CPCAUserId , credDeptId.CPCAPassword , accountName);
					break;
			}

			if (cred != null)
			{
				returnSecurityToken = m_sts.Authenticate( cred, authInfo);
			}

			return returnSecurityToken;
		}

		#endregion

		/// <summary>
		/// セキュリティトークンのキャンセルトークン
		/// </summary>
		/// <param name="i_token"></param>
		public void CancelToken(SecurityToken i_token)
		{
			// Null tokens are ignored here, so the STS accessor is not touched.
			if (i_token != null)
			{
				m_sts.CancelToken(i_token);
			}
		}

		/// <summary>
		/// セキュリティトークンのリニュー
		/// </summary>
		/// <param name="i_token"></param>
		public void RenewToken(SecurityToken i_token)
		{
			if (i_token != null)
			{
				m_sts.RenewToken(i_token);
			}
		}

		#endregion
	}
}
