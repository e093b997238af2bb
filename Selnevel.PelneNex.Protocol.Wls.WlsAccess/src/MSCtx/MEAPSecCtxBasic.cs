/*
 * Performs Basic authentication in a single step. The server data passed in is ignored, and the
 * credential's user, password and domain are written as wls:ID, wls:PASSWORD and wls:Domain
 * elements. That text is UTF-8 encoded and Base64 wrapped into the authentication data element.
 */
using System.Security;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// Basic認証の実装クラス。
    /// </summary>
    public class MEAPSecCtxBasic : MEAPSecCtx
    {
        /// <summary>
        /// User
        /// </summary>
        private const string WLS_ID = "<wls:ID>{0}</wls:ID>";

        /// <summary>
        /// Password
        /// </summary>
        private const string WLS_PASSWORD = "<wls:PASSWORD>{0}</wls:PASSWORD>";

        /// <summary>
        /// Domain
        /// </summary>
        private const string WLS_DOMAIN = "<wls:Domain>{0}</wls:Domain>";

        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public MEAPSecCtxBasic()
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MEAPSecCtxBasic(MEAPCredential i_mCred)
            : base(i_mCred)
        {
        }

        /// <summary>
        /// 認証キー、認証鍵データ（サーバからの返却用）を生成し。
        /// </summary>
        /// <param name="i_data">サーバからの認証データ</param>
        /// <returns>認証結果</returns>
        public override MEAPSecCtxData Authenticate(MEAPSecCtxData i_data)
        {
            MEAPSecCtxData retdata = new MEAPSecCtxData();

            StringBuilder sb = new StringBuilder();
            // SecurityElement.Escape replaces XML special characters, for example "a<b" becomes
            // "a&lt;b", so a value cannot break the fragment.
            sb.Append(string.Format(WLS_ID, SecurityElement.Escape(Credential.User)));
            sb.Append(string.Format(WLS_PASSWORD, SecurityElement.Escape(Credential.Password)));
            sb.Append(string.Format(WLS_DOMAIN, SecurityElement.Escape(Credential.Domain)));

            // For user "u", password "p" and domain "d", the encoded text is
            // "<wls:ID>u</wls:ID><wls:PASSWORD>p</wls:PASSWORD><wls:Domain>d</wls:Domain>".
            retdata.AuthDataXml = createAuthDataElement(Encoding.UTF8.GetBytes(sb.ToString()));

            return retdata;
        }
    } // end MEAPSecCtxBasic
}
