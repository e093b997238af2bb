/*
 * Base class for the authentication contexts. It holds the credential, and its Initialize,
 * Authenticate and Close are overridden by each method-specific subclass; the base versions return
 * false, null and true. Authenticate takes the server's previous authentication data and returns
 * the next client data, and the subclasses treat null input as the first round.
 * createAuthDataElement wraps bytes as Base64 text in an element, which the subclasses store in
 * MEAPSecCtxData.
 */
using System;
using System.Xml;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;
using Selnevel.PelneNex.Protocol.Wls.SspiInterface;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// Basic方式、SDL2.0方式、部門管理方式、NTLM方式セキュリティコンテキスト実装のベースクラス。
    /// </summary>
    public class MEAPSecCtx
    {
        /// <summary>
        /// 認証情報群
        /// </summary>
        private MEAPCredential m_cred;

        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public MEAPSecCtx()
        {
            // The credential stays null here. Subclasses read Credential without a null check, so
            // they need the constructor that takes a credential.
            m_cred = null;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MEAPSecCtx(MEAPCredential i_mCred)
        {
            m_cred = i_mCred;
        }

        /// <summary>
        /// 実装クラスの初期化処理を実行。
        /// </summary>
        /// <returns>初期化成功の場合、True。</returns>
        public virtual bool Initialize()
        {
            // Returns false to mean nothing was initialized; MEAPSecCtxNTLM overrides this.
            return false;
        }

        /// <summary>
        /// 認証キー、認証鍵データ（サーバからの返却用）を生成し。
        /// </summary>
        /// <param name="i_data">サーバからの認証データ</param>
        /// <returns>認証結果</returns>
        public virtual MEAPSecCtxData Authenticate(MEAPSecCtxData i_data)
        {
            return null;
        }

        /// <summary>
        /// 認証情報群をアクセスする。
        /// </summary>
        protected MEAPCredential Credential
        {
            get
            {
                return m_cred;
            }
            set
            {
                m_cred = value;
            }
        }

        /// <summary>
        /// この MEAPSecCtx が使用しているリソースを解放します。
        /// </summary>
        public virtual bool Close()
        {
            return true;
        }

        /// <summary>
        /// 認証成功結果（セキュリティコンテキスト）を組み立てるメソッド。
        /// <remarks>
        /// 認証情報の符号化までの処理を行う。
        /// </remarks>
        /// </summary>
        /// <param name="i_data">MEAP認証結果１件</param>
        /// <returns>Base64符号化した認証データ要素</returns>
        protected XmlElement createAuthDataElement(byte[] i_data)
        {
            // Each call creates a new XmlDocument, so every returned element belongs to its own
            // document.
            XmlDocument doc = new XmlDocument();
            XmlElement ele = doc.CreateElement(WSTrustElementNames.WLS_PREFIX
                                                , WSTrustElementNames.WS_TRUST_AUTH_DATA_PARENT_ELEMENT_KEY
                                                , WSTrustElementNames.WLS_NS);

            // For example, the bytes 0x61 0x62 0x63 become the text "YWJj".
            ele.InnerText = Convert.ToBase64String(i_data);
            return ele;
        }
    } // end MEAPSecCtx
}
