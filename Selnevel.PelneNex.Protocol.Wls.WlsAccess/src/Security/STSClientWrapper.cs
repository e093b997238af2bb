/*
 * Talks WS-Trust to one security token service endpoint over WCF. It issues a SAML 1.1 token
 * through a challenge/response exchange, and it cancels or renews an issued token by its assertion
 * id. Each public method builds its own WSTrustClient from a ClientSamlHttpBinding using the
 * stored timeout, proxy and MTOM flags plus an HTTPS flag taken from the endpoint scheme, then
 * adds an STSClientBehavior. It sends SOAP 1.2 messages and closes every message and the client in
 * a finally block. RemoteCertValidate is hooked into ServicePointManager for the duration of each
 * call.
 */
using System;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.IdentityModel.Tokens;
using System.Web.Services.Protocols;
using System.Net;
using System.Diagnostics;

using Selnevel.PelneNex.Protocol.Wls.RstRstr;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Policy;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.ExtendingWCF;


namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security
{
    /// <summary>
    /// WCFを用いてSTSにAssertion発行依頼（RST/RSTR）を行うためのユーティリティクラスです。
    /// </summary>
    internal class STSClientWrapper
    {
        // ユーザが認証チャレンジレスポンスを試行できる最大回数
        private const int REQUEST_MAX_CNT = 2;

        // RequestSecurityTokenのContext属性の値の一部
        private const string FORMAT_RST_URI = "http://atom.com/Authentication/{0}";
        
        // RequestSecurityTokenのTokenType属性の値の一部
        private const string FORMAT_TOKEN = "{0}#{1}";

        /// <summary>
        /// These fields are set once by the constructor and shared by all three operations. The
        /// 60000 initializer is always replaced, because the only constructor assigns the timeout.
        /// </summary>
        private Uri m_endpoint;
        private int m_timeout = 60000;
        private bool m_proxy;
        private bool m_mtom;

        /// <summary>
        /// STSクライアントのコンストラクター
        /// </summary>
        /// <param name="i_endpoint">STSのURL</param>
        public STSClientWrapper(Uri i_endpoint, int i_timeout, bool i_proxy, bool i_mtom) {
            // Only the endpoint is checked; the timeout and flags go to the binding unchecked.
            if (i_endpoint == null) throw new Exception("Illegal Endpoint.");
            m_endpoint = i_endpoint;
            m_timeout = i_timeout;
            m_proxy = i_proxy;
            m_mtom = i_mtom;
        }

        /// <summary>
        /// MEAPSecurityTokenを発行するメソッドです。
        /// </summary>
        /// <param name="i_mpSecCtx">認証に使用するセキュリティコンテキスト</param>
        /// <param name="i_authInfo">認証要求情報</param>
        /// <returns>SecurityToken</returns>
        public SecurityToken IssueMEAPSecurityToken(MEAPSecCtx i_mpSecCtx, WLSCustomTokenClaims.AuthInfo i_authInfo)
        {
            // Stays null unless the exchange ends with a token; in every other outcome the method
            // throws instead of returning it.
            SecurityToken issuedToken = null;
            // The exception message is prefixed with the class and method names, for example
            // "STSClientWrapper.IssueMEAPSecurityToken".
            if (i_mpSecCtx == null) throw new ArgumentNullException(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Illegal SecurityContext.");
            if (i_authInfo == null) throw new ArgumentNullException(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Illegal AuthInfo.");

            RequestSecurityToken rst = null;
            RequestSecurityTokenResponse rstr = null;
            // Counts completed round trips with the service, whether an RST or an RSTR was sent.
            int loopCounter = 0;

            MEAPSecCtxData recvData = null;
            MEAPSecCtxData sendData = null;

            WSTrustClient stsClient = null;
            Message reqMsg = null;
            Message resMsg = null;
            Message rstMsg = null;
            Message rstrMsg = null;
            try
            {
                bool bSecure = false;
                // The scheme match ignores case; the result only tells the binding whether to use
                // HTTPS.
                if (string.Compare("https", m_endpoint.Scheme, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bSecure = true;
                }
                EndpointAddress endptAdress = new EndpointAddress(m_endpoint);
                stsClient = new WSTrustClient( new ClientSamlHttpBinding(m_timeout, m_proxy, m_mtom, bSecure, false), endptAdress);
                STSClientBehavior CPBehavior = new STSClientBehavior(false);
                stsClient.Endpoint.Behaviors.Add( CPBehavior );
                // The context is initialized before its first Authenticate. The finally block
                // closes it on every exit, whether a token was returned or an exception was
                // thrown.
                i_mpSecCtx.Initialize();
                while (true)
                {
                    // On the first pass recvData is null. Later passes hand the context the
                    // server's challenge, wrapped below.
                    sendData = i_mpSecCtx.Authenticate(recvData);

                    // STSの認証呼び出し
                    if (rst == null)
                    {
                        // RST作成（challenge/response認証のresponseの場合は、既存のものをそのまま）
                        rst = new RequestSecurityToken();
                        // The RST is built only on the first pass. Because rst then stays
                        // non-null, every later pass takes the RSTR branch.
                        rst.RequestType = "http://schemas.xmlsoap.org/ws/2005/02/trust/Issue";
                        rst.TokenType = string.Format(FORMAT_TOKEN, SamlV11Constants.SamlV11Token11QName.Namespace, SamlV11Constants.SamlV11Token11QName.Name);
                        // Starts with a fresh GUID-based context, which is overwritten by the
                        // service's context once the first response arrives.
                        rst.Context = this.generateRSTContext().ToString();
                        rst.AuthInfo = i_authInfo.Info;
                        rst.AuthType = i_authInfo.AuthType;
                        // The first request carries the context's whole AuthData element, not just
                        // its text.
                        rst.AuthData = sendData.AuthDataXml;
                        
                        // The RST body is serialized under the WS-Trust RST/Issue action with SOAP
                        // 1.2 and August 2004 WS-Addressing.
                        rstMsg = Message.CreateMessage(MessageVersion.Soap12WSAddressingAugust2004, "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue", rst);

                        // Send Rst
                        System.Net.ServicePointManager.Expect100Continue = false;
                        // The handler is added to the process-wide ServicePointManager on every
                        // call and removed when the call ends. While it is present it applies to
                        // all HTTPS traffic in the process.
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += RemoteCertValidate;
                        // The scope gives the call an operation context on the client's channel
                        // and ends it when the block exits.
                        using (OperationContextScope opcts = new OperationContextScope(stsClient.InnerChannel)) {
                            try {
                                rstrMsg = stsClient.IssueSecurityToken(rstMsg);
                            }
                            catch (ProtocolException ex) {
                                // 400 Bad Requestが返却された場合には、例外を投げるのみ
                                WebException webEx = ex.InnerException as WebException;
                                // A ProtocolException caused by an HTTP 400 response is turned
                                // into a SoapException with an empty fault code. Any other
                                // protocol failure goes to the plain rethrow.
                                if (webEx != null) {
                                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                                    if (response != null
                                     && response.StatusCode == HttpStatusCode.BadRequest) {
                                        XmlQualifiedName xmlQualifiedName = new XmlQualifiedName();
                                        throw new SoapException("HTTP400.BadRequest.", xmlQualifiedName);
                                    }
                                }
                                // Rethrows with the original stack trace; the finally block still
                                // runs its cleanup.
                                throw;
                            }
                        }

                        // Receive Rstr
                        rstr = new RequestSecurityTokenResponse(rstrMsg.GetReaderAtBodyContents());
                        // After the first exchange the counter is 1.
                        loopCounter++;

                        // grab the context
                        rst.Context = rstr.Context;  
                    }
                    else
                    {
                        // RSTR作成
                        rstr = new RequestSecurityTokenResponse();
                        // The reply to a challenge reuses the context the service returned, which
                        // ties it to the same exchange.
                        rstr.Context = rst.Context;
                        // Only the element's text is sent in an RSTR, unlike the element sent in
                        // the RST.
                        rstr.AuthData = sendData.AuthDataXml.InnerText;

                        // The RSTR goes out under the RSTR/Issue action on the same client and
                        // binding.
                        reqMsg = Message.CreateMessage(MessageVersion.Soap12WSAddressingAugust2004, "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue", rstr);

                        // Send Rstr
                        using (OperationContextScope opcts = new OperationContextScope(stsClient.InnerChannel)) {
                            try {
                                resMsg = stsClient.IssueSecurityTokenResponse(reqMsg);
                            }
                            catch (ProtocolException ex) {
                                // 400 Bad Requestが返却された場合には、例外を投げるのみ
                                WebException webEx = ex.InnerException as WebException;
                                if (webEx != null) {

                                    using (var base64Stream = webEx.Response.GetResponseStream()) {
                                        using (var sr = new System.IO.StreamReader(base64Stream, System.Text.Encoding.UTF8)) {
                                            string res = sr.ReadToEnd();
                                        }
                                    }

                                    // The same HTTP 400 handling as for the RST applies to the
                                    // RSTR send.
                                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                                    if (response != null
                                     && response.StatusCode == HttpStatusCode.BadRequest) {
                                        XmlQualifiedName xmlQualifiedName = new XmlQualifiedName();
                                        throw new SoapException("HTTP400.BadRequest.", xmlQualifiedName);
                                    }
                                }
                                throw;
                            }

                        }

                        // Receive RstrResponse
                        rstr = new RequestSecurityTokenResponse(resMsg.GetReaderAtBodyContents());
                        // With the limit of 2, pass one sends the RST and sets the counter to 1.
                        // If no token came back, pass two sends one RSTR and sets it to 2, so the
                        // exit check ends the loop whether or not a token arrived.
                        loopCounter++;
                    }

                    // チャレンジレスポンス終了条件確認（クレデンシャル取得処理の中で、API/HTTPの呼び出しに失敗した場合には例外）
                    if (rstr.RequestedSecurityToken != null || loopCounter >= REQUEST_MAX_CNT)
                    {
                        // チャレンジレスポンス終了
                        break;
                    }

                    // クレデンシャル取得（Challenge）
                    recvData = new MEAPSecCtxData();
                    // The challenge text from the response is wrapped in a wls:AuthenticationData
                    // element, so the next Authenticate receives it as XML.
                    XmlDocument doc = new XmlDocument();
                    XmlElement authDataElement = doc.CreateElement(WSTrustElementNames.WLS_PREFIX, WSTrustElementNames.WS_TRUST_AUTH_DATA_PARENT_ELEMENT_KEY, WSTrustElementNames.WLS_NS);
                    authDataElement.InnerText = rstr.AuthData;
                    recvData.AuthDataXml = authDataElement;
                }

                // Leaving the loop without a token, which happens after two round trips, raises a
                // generic exception.
                if (rstr.RequestedSecurityToken != null)
                {
                    // SecurityToken設定
                    issuedToken = rstr.RequestedSecurityToken;
                }
                else
                {
                    // エラー処理
                    throw new Exception("Illegal SecurityToken.");
                }
            }
            finally
            {
                // Removing the handler here pairs with the add before the send. Removal also runs
                // when the add was never reached, which is harmless for a delegate not in the
                // list.
                System.Net.ServicePointManager.ServerCertificateValidationCallback -= RemoteCertValidate;
                // Closing the context happens before the messages and client are released.
                i_mpSecCtx.Close();
                if (rstMsg != null) {
                    rstMsg.Close();
                    rstMsg = null;
                }
                if (rstrMsg != null) {
                    rstrMsg.Close();
                    rstrMsg = null;
                }
                if (reqMsg != null) {
                    reqMsg.Close();
                    reqMsg = null;
                }
                if (resMsg != null) {
                    resMsg.Close();
                    resMsg = null;
                }
                if (stsClient != null) {
                    // A faulted client is aborted because calling Close on a faulted WCF
                    // communication object throws; otherwise it is closed normally.
                    if (stsClient.State == CommunicationState.Faulted) stsClient.Abort();
                    else stsClient.Close();
                    stsClient = null;
                }
            }

            return issuedToken;
        }

        /// <summary>
        /// SAML Assertionをキャンセルするメソッドです。
        /// </summary>
        /// <param name="i_token">Assertion中のAssertionID取得のため</param>
        public void CancelToken(SecurityToken i_token)
        {
            // A null token is rejected before any client is created. A token that is not a
            // SamlSecurityToken passes this check and fails when its assertion is read.
            if (i_token == null) throw new Exception("Illegal SecurityToken.");

            WSTrustClient stsClient = null;
            Message reqMsg = null;
            Message resMsg = null;
            RequestSecurityToken requestSecurityToken = null;
            try
            {
                bool bSecure = false;
                // The scheme is compared with ordinal, case-sensitive matching.
                if (string.Compare("https", m_endpoint.Scheme, StringComparison.Ordinal) == 0)
                {
                    bSecure = true;
                }
                EndpointAddress endptAdress = new EndpointAddress(m_endpoint);
                stsClient = new WSTrustClient(new ClientSamlHttpBinding(m_timeout, m_proxy, m_mtom, bSecure, false), endptAdress);
                // The behavior is created with true and receives the assertion id, so the outgoing
                // Cancel carries the id both through the behavior and in the RST body.
                STSClientBehavior CPBehavior = new STSClientBehavior(true);
                stsClient.Endpoint.Behaviors.Add(CPBehavior);
                SamlSecurityToken samlSecurityToken = i_token as SamlSecurityToken;
                CPBehavior.AssertionID = samlSecurityToken.Assertion.AssertionId;

                // RST作成
                requestSecurityToken = new RequestSecurityToken();
                requestSecurityToken.TokenType = string.Format(FORMAT_TOKEN, SamlV11Constants.SamlV11Token11QName.Namespace, 
                    SamlV11Constants.SamlV11Token11QName.Name);
                requestSecurityToken.RequestType = "http://schemas.xmlsoap.org/ws/2005/02/trust/Cancel";
                // Each cancel gets its own new GUID-based context; no context from the issuing
                // exchange is reused.
                requestSecurityToken.Context = this.generateRSTContext().ToString();
                requestSecurityToken.AssertionID = samlSecurityToken.Assertion.AssertionId;

                // The request is sent under the WS-Trust RST/Cancel action, with the same message
                // version as Issue.
                reqMsg = Message.CreateMessage(MessageVersion.Soap12WSAddressingAugust2004, "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Cancel", requestSecurityToken);
                
                // Send Rst
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.ServerCertificateValidationCallback += RemoteCertValidate;
                using (OperationContextScope opcts = new OperationContextScope(stsClient.InnerChannel))
                {
                    // A single round trip; there is no challenge loop and no special handling for
                    // HTTP 400.
                    resMsg = stsClient.CancelSecurityToken(reqMsg);

                    // Receive RstrResponse
                    RequestSecurityTokenResponse requestSecurityTokenResponse = new RequestSecurityTokenResponse(resMsg.GetReaderAtBodyContents());
                    // The response is parsed and its context discarded. Nothing is returned, so
                    // failure shows only as an exception from the send or the parse.
                    requestSecurityTokenResponse.Context = null;
                    Trace.WriteLine("CancelSecurityToken end.");
                }
            }
            finally
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback -= RemoteCertValidate;
                if (reqMsg != null)
                {
                    reqMsg.Close();
                    reqMsg = null;
                }
                if (resMsg != null)
                {
                    resMsg.Close();
                    resMsg = null;
                }
                if (stsClient != null)
                {
                    stsClient.Close();
                    stsClient = null;
                }
            }
        }

        /// <summary>
        /// SAML Assertionを更新するメソッドです。
        /// </summary>
        /// <param name="i_token">更新元Assertion</param>
        public void RenewToken(SecurityToken i_token)
        {
            if (i_token == null) throw new Exception("Illegal SecurityToken.");
                    
            WSTrustClient stsClient = null;
            Message reqMsg = null;
            Message resMsg = null;
            RequestSecurityToken requestSecurityToken = null;
            try
            {
                bool bSecure = false;
                if (string.Compare("https", m_endpoint.Scheme, StringComparison.Ordinal) == 0)
                {
                    bSecure = true;
                }
                EndpointAddress endptAdress = new EndpointAddress(m_endpoint);
                stsClient = new WSTrustClient(new ClientSamlHttpBinding(m_timeout, m_proxy, m_mtom, bSecure, false), endptAdress);
                // Renew follows the same steps as CancelToken; only the request type, action and
                // client call differ.
                STSClientBehavior CPBehavior = new STSClientBehavior(true);
                stsClient.Endpoint.Behaviors.Add(CPBehavior);
                SamlSecurityToken samlSecurityToken = i_token as SamlSecurityToken;
                CPBehavior.AssertionID = samlSecurityToken.Assertion.AssertionId;

                // RST作成
                requestSecurityToken = new RequestSecurityToken();
                requestSecurityToken.TokenType = string.Format(FORMAT_TOKEN, SamlV11Constants.SamlV11Token11QName.Namespace,
                    SamlV11Constants.SamlV11Token11QName.Name);
                requestSecurityToken.RequestType = "http://schemas.xmlsoap.org/ws/2005/02/trust/Renew";
                requestSecurityToken.Context = this.generateRSTContext().ToString();
                requestSecurityToken.AssertionID = samlSecurityToken.Assertion.AssertionId;

                reqMsg = Message.CreateMessage(MessageVersion.Soap12WSAddressingAugust2004, "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Renew", requestSecurityToken);

                // Send Rst
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.ServerCertificateValidationCallback += RemoteCertValidate;
                using (OperationContextScope opcts = new OperationContextScope(stsClient.InnerChannel))
                {
                    // The renewed token in the response is not read or returned to the caller.
                    resMsg = stsClient.RenewSecurityToken(reqMsg);

                    // Receive RstrResponse
                    RequestSecurityTokenResponse requestSecurityTokenResponse = 
                        new RequestSecurityTokenResponse(resMsg.GetReaderAtBodyContents());
                    requestSecurityTokenResponse.Context = null;
                    Trace.WriteLine("RenewSecurityToken end.");
                }
            }
            finally
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback -= RemoteCertValidate;
                if (reqMsg != null)
                {
                    reqMsg.Close();
                    reqMsg = null;
                }
                if (resMsg != null)
                {
                    resMsg.Close();
                    resMsg = null;
                }
                if (stsClient != null)
                {
                    stsClient.Close();
                    stsClient = null;
                }
            }
        }

        // RequestContextの値を取得
        private Uri generateRSTContext()
        {
            // Fills the URI template with a new GUID, so every request gets a distinct absolute
            // context URI. A bad template would make the Uri constructor throw.
            return new Uri(string.Format(FORMAT_RST_URI, System.Guid.NewGuid()));
        }
		
		//リモートからの証明書受け取り時に毎回呼び出され証明書の検証ロジックを実装する。
		private bool RemoteCertValidate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// The certificate is accepted only when SslPolicyErrors reports nothing. A name
			// mismatch, a chain error or a missing certificate each fail validation.
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}
    }
}
