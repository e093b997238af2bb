/*
 * Serves as the public entry point for token operations against a security token service.
 * Authenticate checks its arguments, picks a security context class from the credential's runtime
 * type, and runs the Issue exchange through a new STSClientWrapper. CancelToken and RenewToken
 * check the URL and token, then forward to the wrapper's Cancel or Renew. The timeout, proxy and
 * MTOM settings given to the constructor are passed to every wrapper this instance creates.
 */
using System;
using System.Reflection;

using System.IdentityModel.Tokens;

using Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Policy;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess
{
    /// <summary>
    /// WLSの認証基盤管理クラスです。
    /// </summary>
    public class WLSSecurity
    {
        //NW設定
        private bool m_proxy;
        private bool m_mtom;
        /// <summary>
        /// Documented as milliseconds; the default is always replaced, because the public
        /// constructor assigns it and the private one cannot be called from outside.
        /// </summary>
        private int m_timeout = 60 * 1000;

        // プライベートなデフォルトコンストラクター
        private WLSSecurity() { 
            // NOP
        }

        /// <summary>
        /// コンストラクター。
        /// </summary>
        /// <param name="i_timeout">STS接続時のタイムアウト(ms)</param>
        public WLSSecurity(int i_timeout, bool i_proxy, bool i_mtom) {
            m_timeout = i_timeout;
            m_proxy = i_proxy;
            m_mtom = i_mtom;
        }

        /// <summary>
        /// STSから認証トークンの発行するメソッドです。
        /// </summary>
        /// <param name="i_stsUrl">STSのURL</param>
        /// <param name="i_credential">Credential情報</param>
        /// <returns>認証トークン(SecurityToken)</returns>
        public SecurityToken Authenticate(string i_stsUrl, MEAPCredential i_credential, WLSCustomTokenClaims.AuthInfo i_authInfo)
        {
            // A null or empty URL, credential or AuthInfo fails with InvalidOperationException.
            // The message names this class and method, for example "WLSSecurity.Authenticate Error
            // Illegal URL.".
            if (i_stsUrl == null || i_stsUrl.Length == 0) throw new InvalidOperationException(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + " Error Illegal URL.");
            if (i_credential == null) throw new InvalidOperationException(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + " Error Illegal Credential.");
            if (i_authInfo == null) throw new InvalidOperationException(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + " Error Illegal AuthInfo.");
            // A credential that matches none of the known types yields a null context, which
            // IssueMEAPSecurityToken then rejects with ArgumentNullException.
            MEAPSecCtx mpSecCtx = getSecurityContext(i_credential);

            // A URL that is not an absolute URI makes the Uri constructor throw here, before any
            // network call. Each call uses a new wrapper.
            STSClientWrapper client = new STSClientWrapper(new Uri(i_stsUrl), m_timeout, m_proxy, m_mtom);
            return client.IssueMEAPSecurityToken(mpSecCtx, i_authInfo);
        }

        /// <summary>
        /// Tokenを破棄するメソッドです。
        /// </summary>
        /// <param name="i_stsUrl">STSのURL</param>
        /// <param name="i_securityToken">無効化するSecurityToken</param>
        public void CancelToken(string i_stsUrl, SecurityToken i_securityToken)
        {
            if (i_stsUrl == null || i_stsUrl.Length == 0) 
                throw new InvalidOperationException(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + " Error Illegal URL.");
            if (i_securityToken == null) 
                throw new InvalidOperationException(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + " Error No SecurityToken.");

            // SAMLAssertionの失効。
            STSClientWrapper client = new STSClientWrapper(new Uri(i_stsUrl), m_timeout, m_proxy, m_mtom);
            // Returns nothing; success means the Cancel round trip finished without throwing.
            client.CancelToken(i_securityToken);
        }

        /// <summary>
        /// Tokenを更新するメソッドです。
        /// </summary>
        /// <param name="i_stsUrl">STSのURL</param>
        /// <param name="i_securityToken">刷新するSecurityToken</param>
        public void RenewToken(string i_stsUrl, SecurityToken i_securityToken)
        {
            //認証期限延長
            if (i_stsUrl == null || i_stsUrl.Length == 0)
                throw new InvalidOperationException(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + " Error Illegal URL.");
            if (i_securityToken == null)
                throw new InvalidOperationException(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name + " Error No SecurityToken.");

            // SAMLAssertionの更新。
            STSClientWrapper client = new STSClientWrapper(new Uri(i_stsUrl), m_timeout, m_proxy, m_mtom);
            // Also returns nothing, so the caller keeps using the same SecurityToken object after
            // a renew.
            client.RenewToken(i_securityToken);

        }

        // Credential情報の種類を元に、SecurityContextオブジェクトを取得する。
        private MEAPSecCtx getSecurityContext(MEAPCredential i_credential)
        {
            MEAPSecCtx mpSecCtx = null;

            // ntlmオブジェクト【Credential情報の種類による判断】
            if (i_credential is NTLMCredential)
            {
                // The checks run in order and the first match wins, so a credential that passes
                // more than one type test gets the earliest context in this chain.
                mpSecCtx = new MEAPSecCtxNTLM(i_credential);
            }
            // sdlオブジェクト
            else if (i_credential is SDLCredential)
            {
                mpSecCtx = new MEAPSecCtxSDL(i_credential);
            }
            else if (i_credential is SDL2Credential)
            {
                mpSecCtx = new MEAPSecCtxSDL2(i_credential);
            }
            // basicオブジェクト
            else if (i_credential is BasicCredential)
            {
                mpSecCtx = new MEAPSecCtxBasic(i_credential);
            }
            else if (i_credential is Basic2Credential)
            {
                mpSecCtx = new MEAPSecCtxBasic2(i_credential);
            }
            else if (i_credential is DeptIdCredential)
            {
                mpSecCtx = new MEAPSecCtxDeptId(i_credential);
            }
            // Null is returned when no type test matched.
            return mpSecCtx;            
        }

    }

}
