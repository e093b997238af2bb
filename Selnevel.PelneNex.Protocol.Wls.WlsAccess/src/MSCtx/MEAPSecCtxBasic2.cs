/*
 * Builds the basic-authentication payload for the token service. Each Authenticate call creates a
 * fresh XmlDocument and a BasicAuthenticationData element in the wls namespace, with Id, Password
 * and Domain children copied from the credential. It returns that element in a new MEAPSecCtxData.
 * The incoming data is never read, so every round of a challenge exchange produces the same
 * element again.
 */
using System.Xml;

using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// Selected by WLSSecurity when the credential is a Basic2Credential; the credential passed in
    /// becomes the base class's Credential.
    /// </summary>
    public class MEAPSecCtxBasic2 : MEAPSecCtx
    {
        // デフォルトコンストラクター
        public MEAPSecCtxBasic2() { }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="i_mCred">MEAPCredentialオブジェクト</param>
        public MEAPSecCtxBasic2(MEAPCredential i_mCred) : base(i_mCred) { }

        /// <summary>
        /// 認証回数（0回から）と通信バイナリを配列にて受け取ることで認証に必要な値を算出する
        /// </summary>
        /// <param name="i_data">認証用データ</param>
        /// <returns>送信用認証データ</returns>
        public override MEAPSecCtxData Authenticate(MEAPSecCtxData i_data)
        {
            MEAPSecCtxData sendData = new MEAPSecCtxData();

            // basic2
            XmlDocument doc = new XmlDocument();

            XmlElement basic2DataElement = doc.CreateElement(WSTrustElementNames.WLS_PREFIX,
                WSTrustElementNames.WLS_BASIC2_ELEMENT_KEY, WSTrustElementNames.WLS_NS);

            // The three child elements share the wls prefix and namespace from
            // WSTrustElementNames, so the server sees them qualified the same way as their parent.
            XmlElement idElement = doc.CreateElement(WSTrustElementNames.WLS_PREFIX,
                WSTrustElementNames.WLS_BASIC_ELEMENT_KEY_ID, WSTrustElementNames.WLS_NS);
            idElement.InnerText = this.Credential.User;

            XmlElement pwdElement = doc.CreateElement(WSTrustElementNames.WLS_PREFIX,
                WSTrustElementNames.WLS_BASIC_ELEMENT_KEY_PASSWORD, WSTrustElementNames.WLS_NS);
            pwdElement.InnerText = this.Credential.Password;

            XmlElement domainElement = doc.CreateElement(WSTrustElementNames.WLS_PREFIX,
                WSTrustElementNames.WLS_BASIC_ELEMENT_KEY_DOMAIN, WSTrustElementNames.WLS_NS);
            domainElement.InnerText = this.Credential.Domain;

            // STSヘッダー部分の作成
            basic2DataElement.AppendChild(idElement);
            // Children are appended in Id, Password, Domain order, which is the order they
            // serialize in.
            basic2DataElement.AppendChild(pwdElement);
            basic2DataElement.AppendChild(domainElement);
            // The element is created by the document but never attached to it. STSClientWrapper
            // sends it whole as RST AuthData on the first pass and sends only its InnerText in any
            // RSTR. For user "u", password "p" and domain "d", that text would be "upd".
            sendData.AuthDataXml = basic2DataElement;

            return sendData;
        }
    }
}
