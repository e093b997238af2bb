namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// SDL v2.0認証情報。
    /// </summary>
    public class SDL2Credential : MEAPCredential
    {
        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        private SDL2Credential() { }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_user">ユーザ名</param>
        /// <param name="i_pwd">パスワード名</param>
        public SDL2Credential(string i_user, string i_pwd)
        {
            // Stored through the base credential's User and Password properties, which the SDL
            // v2.0 context reads back after casting to SDL2Credential.
            User = i_user;
            Password = i_pwd;
        }
    }
}
