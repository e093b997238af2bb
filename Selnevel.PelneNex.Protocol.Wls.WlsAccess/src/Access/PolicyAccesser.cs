/*
 * Builds a client for a SOAP policy service on a device at a given IP address and fetches its
 * policy information. Both constructors read the "Policy" settings entry through the base class
 * and set the URL, timeout and proxy flag; they differ only in whether the port comes from the
 * settings or from the caller. GetPolicy creates a fresh service proxy from those values on every
 * call. It turns an HTTP 302 reply into a WLSRedirectException that carries the Location header,
 * and it disposes the proxy whatever the outcome.
 */
using System.Net;
using System.Web.Services.Protocols;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
    /// <summary>
    /// JWPolicySrvのアクセスを行うクラス。
    /// </summary>
    class PolicyAccesser : WLSAccesser
    {
        /// <summary>
        /// "Policy"
        /// </summary>
        private const string CONFIG_POLICY = "Policy";

        /// <summary>
        /// "Location"
        /// </summary>
        private const string REDIRECT_LOCATION = "Location";

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_ipAddress">MFPのIPアドレス</param>
        /// <param name="i_requireSsl">Sslの有無</param>
        public PolicyAccesser(string i_ipAddress, bool i_requireSsl)
        {
            // The settings are read before CreateURL because the URL path and, in this
            // constructor, the port both come from them.
            WSSetting setting = GetSetting(CONFIG_POLICY);
            CreateURL(i_ipAddress, setting.Port, setting.Url,i_requireSsl);
            Timeout = setting.Timeout;
            Proxy = setting.ProxyFlg;
            Mtom = false;
        }

        /// <summary>
        /// コンストラクタ。
        /// <remarks>
        /// WC-InputTrayListActionの時に使用される。
        /// </remarks>
        /// </summary>
        /// <param name="i_ipAddress">MFPのIPアドレス</param>
        /// <param name="i_requireSsl">Sslの有無</param>
        /// <param name="i_port">ポート</param>
        public PolicyAccesser(string i_ipAddress, bool i_requireSsl, string i_port)
        {
            WSSetting setting = GetSetting(CONFIG_POLICY);
            // The caller's port replaces the configured one, while the path, timeout and proxy
            // flag still come from the "Policy" settings.
            CreateURL(i_ipAddress, i_port, setting.Url, i_requireSsl);
            Timeout = setting.Timeout;
            Proxy = setting.ProxyFlg;
            Mtom = false;
        }

        /// <remarks>
        ///  リダイレクト有無の取得。
        /// </remarks>
        /// <param name="i_endPoint">エンドポイント</param>
        /// <returns>ポリシー情報を格納する WLSPolicyInfo クラスのインスタンス</returns> 
        /// <exception cref="WLSRedirectException">リダイレクト</exception>
        /// <exception cref="WLSSoapException">通信正常で、SoapException</exception>
        /// <exception cref="WLSConnectionException">通信の異常</exception>
        /// <exception cref="WLSInvalidResponseException">通信正常で、SoapExceptionを除く通信中に発生した例外</exception>
        public WLSPolicyInfo GetPolicy(string i_endPoint)
        {
            WLSPolicyService service = null;
            try
            {
                // A new proxy on every call means no connection state carries over between
                // GetPolicy calls, and the finally block below disposes it even when the call
                // throws.
                service = new WLSPolicyService();
                // プロキシが設定されていない場合は空文字を初期値にセットする
                if (!Proxy)
                {
                    // A WebProxy with no address sends the request straight to the device instead
                    // of through the system default proxy.
                    service.Proxy = new WebProxy();
                }
                service.SoapVersion = SoapProtocolVersion.Soap12;
                service.Timeout = Timeout;
                service.Url = Url;

                return new WLSPolicyInfo(service.GetPolicy(i_endPoint));
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                // Only a WebException that carries an HTTP response with status 302 Found becomes
                // a redirect. Timeouts and connection failures have no response and fall through
                // to the rethrow.
                if (null != response && response.StatusCode == HttpStatusCode.Found)
                {
                    throw new WLSRedirectException(response.Headers.Get(REDIRECT_LOCATION));
                }
                else
                {
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }
            }
            finally
            {
                if (null != service)
                {
                    service.Dispose();
                    service = null;
                }
            }
        }
    }
}
