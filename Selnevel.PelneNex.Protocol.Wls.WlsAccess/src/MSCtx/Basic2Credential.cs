namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// Basic2認証情報
    /// </summary>
    public class Basic2Credential : MEAPCredential
    {
        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        private Basic2Credential()
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_user">ユーザ名</param>
        /// <param name="i_pwd">パスワード名</param>
        /// <param name="i_domain">ドメイン名</param>
        public Basic2Credential(string i_user, string i_pwd, string i_domain)
        {
            // The fields match BasicCredential exactly; only the class differs, so the chosen type
            // is what tells the two methods apart.
            User = i_user;
            Password = i_pwd;
            Domain = i_domain;
        }
    }
}
