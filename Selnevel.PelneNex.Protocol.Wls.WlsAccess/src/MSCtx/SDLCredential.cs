namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// SDLの共有クラス
    /// </summary>
    public class SDLCredential : MEAPCredential
    {
        // コンストラクタを隠蔽する
        private SDLCredential() { }

        /// <summary>
        /// ユーザ、パスワードを受けっとてクレデンシャルを生成する
        /// </summary>
        /// <param name="i_user">ユーザ名</param>
        /// <param name="i_pwd">ログインユーザのパスワード</param>
        public SDLCredential(string i_user, string i_pwd)
        {
            // No domain is set, so Domain stays null for SDL credentials.
            this.User = i_user;
            this.Password = i_pwd;
        }
    }
}
