/*
 * Talks to the STS service of the WLS server. The constructors read the "STS" settings through
 * GetSetting and build the base-class Url, and each token call passes that Url to a WLSSecurity
 * object. WLSSecurity is created on first use from the Timeout, Proxy and Mtom values current at
 * that moment and is then reused. Url, in contrast, is read on every call, so host or port changes
 * made through the base class apply to the next request.
 */
using System;
using System.IdentityModel.Tokens;

using Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx;
using static Selnevel.PelneNex.Protocol.Wls.WlsAccess.Policy.WLSCustomTokenClaims;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	internal class STSAccesser : WLSAccesser
	{
		#region Private Field

		/// <summary>
		/// Created by whichever of Authenticate, CancelToken or RenewToken runs first; later
		/// changes to Timeout, Proxy or Mtom do not reach it.
		/// </summary>
		private WLSSecurity m_wlsSecurity;

		private const string CONFIG_STS		= "STS";

		#endregion
		
		#region Public Constructor

		/// <summary>
		/// Takes the host from the caller and the port, path, timeout and proxy flag from the STS
		/// settings. Without a config file these are port 8000 and 200000 ms.
		/// </summary>
		public STSAccesser( String i_ipAddress , bool i_requireSsl )
		{
			WSSetting dataSetting = GetSetting(CONFIG_STS);
			CreateURL(i_ipAddress, dataSetting.Port, dataSetting.Url, i_requireSsl);
			this.Timeout	= dataSetting.Timeout;
			this.Proxy		= dataSetting.ProxyFlg;
			this.Mtom		= false;
		}

		/// <summary>
		/// Same as the other constructor, except that the caller's port replaces the configured
		/// one.
		/// </summary>
		public STSAccesser( String i_ipAddress , bool i_requireSsl, String i_port )
		{
			WSSetting dataSetting = GetSetting(CONFIG_STS);
			CreateURL(i_ipAddress, i_port, dataSetting.Url, i_requireSsl);
			this.Timeout	= dataSetting.Timeout;
			this.Proxy		= dataSetting.ProxyFlg;
			this.Mtom		= false;
		}

		#endregion

		#region Public Method

		/// <summary>
		/// Get SecurityToken for accsess MFP.
		/// </summary>
		/// <param name="i_credential">Credential of MEAP.</param>
		/// <param name="i_authInfo">Authority of UI login .</param>
		/// <returns>SecurityToken.</returns>
		public SecurityToken Authenticate( MEAPCredential i_credential, AuthInfo i_authInfo )
		{
			if (m_wlsSecurity == null)
			{
				m_wlsSecurity = new WLSSecurity(this.Timeout, this.Proxy, this.Mtom);
			}
			return m_wlsSecurity.Authenticate(Url, i_credential, i_authInfo);
		}

		/// <summary>
		/// キャンセルトークン
		/// </summary>
		/// <param name="i_securityToken"></param>
		public void CancelToken(System.IdentityModel.Tokens.SecurityToken i_securityToken)
		{
			// The WLSSecurity object is created even when the token is null and nothing is sent.
			if (m_wlsSecurity == null)
			{
				m_wlsSecurity = new WLSSecurity(this.Timeout, this.Proxy, this.Mtom);
			}

			// セキュリティトークンのVALIDATE
			if (i_securityToken != null)
			{
				// キャンセルトークンの呼び出し
				m_wlsSecurity.CancelToken(Url, i_securityToken);
			}
		}

		/// <summary>
		/// トークンのリニュー
		/// </summary>
		/// <param name="i_securityToken"></param>
		public void RenewToken(SecurityToken i_securityToken)
		{
			if (m_wlsSecurity == null)
			{
				m_wlsSecurity = new WLSSecurity(this.Timeout, this.Proxy, this.Mtom);
			}

			// セキュリティトークンのVALIDATE
			if (i_securityToken != null)
			{
				// トークンのリニューの呼び出し
				m_wlsSecurity.RenewToken(Url, i_securityToken);
			}
		}

		#endregion
	}
}
