/*
 * Performs department ID authentication in a single step. It always writes CPCAUserID and
 * CPCAPassword elements, and adds CPCAJobOwner only when the credential is a DeptIdCredential with
 * a non-null job owner. The text is UTF-8 encoded and Base64 wrapped; the server data passed in is
 * not used.
 */
using System.Security;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// ユーザ情報管理方式の認証を行うクラス。
    /// </summary>
    public class MEAPSecCtxDeptId : MEAPSecCtx
    {
        /// <summary>
        /// User Id
        /// </summary>
        private const string WLS_CPCAUserID = "<wls:CPCAUserID>{0}</wls:CPCAUserID>";

        /// <summary>
        /// Password
        /// </summary>
        private const string WLS_CPCAPassword = "<wls:CPCAPassword>{0}</wls:CPCAPassword>";

        /// <summary>
        /// Job Owner
        /// </summary>
        private const string WLS_CPCAJobOwnew = "<wls:CPCAJobOwner>{0}</wls:CPCAJobOwner>";

        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public MEAPSecCtxDeptId()
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_mCred">認証情報</param>
        public MEAPSecCtxDeptId(MEAPCredential i_mCred)
            : base(i_mCred)
        {
        }

        /// <summary>
        ///　認証キー、認証鍵データ（サーバからの返却用）を生成し。
        /// </summary>
        /// <param name="i_data">サーバからの認証データ</param>
        /// <returns>認証結果</returns>
        public override MEAPSecCtxData Authenticate(MEAPSecCtxData i_data)
        {
            MEAPSecCtxData meapScDat = new MEAPSecCtxData();


            StringBuilder sb = new StringBuilder();

            // The values are XML-escaped, as in the Basic context, so characters such as '&'
            // become "&amp;".
            sb.Append(string.Format(WLS_CPCAUserID, SecurityElement.Escape(Credential.User)));
            sb.Append(string.Format(WLS_CPCAPassword, SecurityElement.Escape(Credential.Password)));

            // Special requirement and only for MEAP StdeviceService
            DeptIdCredential deptIdCredential = Credential as DeptIdCredential;
            // The as cast yields null for any other credential type, so the element is skipped for
            // those. An empty job owner still produces an empty element, because only null is
            // checked.
            if (null != deptIdCredential && null != deptIdCredential.CPCAJobOwner)
            {
                sb.Append(string.Format(WLS_CPCAJobOwnew, SecurityElement.Escape(deptIdCredential.CPCAJobOwner)));
            }

            // For user "u" and password "p" with no job owner, the encoded text is
            // "<wls:CPCAUserID>u</wls:CPCAUserID><wls:CPCAPassword>p</wls:CPCAPassword>".
            meapScDat.AuthDataXml = createAuthDataElement(Encoding.UTF8.GetBytes(sb.ToString()));

            return meapScDat;
        }
    }
}
