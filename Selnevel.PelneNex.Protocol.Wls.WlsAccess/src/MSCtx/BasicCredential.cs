namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// Basic認証情報。
    /// </summary>
    public class BasicCredential : MEAPCredential
    {
        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        private BasicCredential()
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_user">ユーザ名</param>
        /// <param name="i_pwd">パスワード名</param>
        /// <param name="i_domain">ドメイン名</param>
        public BasicCredential(string i_user,string i_pwd,string i_domain)
        {
            // Domain is kept alongside user and password; the Basic context writes all three as
            // wls elements in one payload.
            User = i_user;
            Password = i_pwd;
            Domain = i_domain;
        }
    }
}
