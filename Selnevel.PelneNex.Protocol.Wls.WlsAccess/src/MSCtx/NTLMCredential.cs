using Selnevel.PelneNex.Protocol.Wls.SspiInterface;
namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// NTLMの共有クラス
    /// </summary>
    public class NTLMCredential : MEAPCredential
    {
        // コンストラクタを隠蔽する
        private NTLMCredential() { }

        /// <summary>
        /// ユーザ、パスワード、ドメインを受けっとてクレデンシャルを生成する
        /// </summary>
        /// <param name="i_user">ユーザ名</param>
        /// <param name="i_pwd">ログインユーザのパスワード</param>
        /// <param name="i_domain">Windowsログインに使用するドメイン名</param>
        public NTLMCredential(string i_user, string i_pwd, string i_domain)
        {
            string user = i_user;
            string domain = i_domain;
            if (i_user != null)
            {
                // The split is made at the first backslash, and the prefix replaces i_domain. For
                // example, "LAB\alice" gives domain "LAB" and user "alice", while "alice" alone
                // keeps i_domain. A null user skips the split and stays null.
                int left = i_user.IndexOf("\\");
                if (left > -1)
                {
                    domain = i_user.Substring(0, left);
                    user = i_user.Substring((left + 1));
                }
            }
            this.User = user;
            this.Password = i_pwd;
            this.Domain = domain;
        }

        /// <summary>
        /// SSPIClientWrapperオブジェクトを取得する
        /// こちらの実装はNTLM用です
        /// </summary>
        /// <param name="i_sspiType">最外部認証</param>
        /// <returns>SSPIClientWrapperオブジェクトを返す</returns>
        public override SSPIClientWrapper GetSSPIClientWrapper(int i_sspiType)
        {
            // Builds a new wrapper on every call from the current property values; i_sspiType is
            // not read.
            return new SSPIClientWrapper(this.User, this.Password, this.Domain);
        }
    }
}
