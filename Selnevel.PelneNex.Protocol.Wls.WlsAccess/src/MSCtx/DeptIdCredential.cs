/*
 * Holds the credential for department ID authentication: a user and password, plus an optional job
 * owner that MEAPSecCtxDeptId reads when it builds its request.
 */
namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// 部門認証情報。
    /// </summary>
    public class DeptIdCredential :MEAPCredential
    {
        /// <summary>
        /// Stays null when the two-argument constructor is used; MEAPSecCtxDeptId then leaves out
        /// the job-owner element.
        /// </summary>
        private string m_cpcaJobOwner;

        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        private DeptIdCredential() { }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_user">ユーザ名</param>
        /// <param name="i_pwd">パスワード名</param>
        public DeptIdCredential(string i_user, string i_pwd)
        {
            // Domain is not set by either public constructor of this class.
            User = i_user;
            Password = i_pwd;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="i_user">ユーザ名</param>
        /// <param name="i_pwd">パスワード名</param>
        /// <param name="i_jobOwner">ジョブオーナー</param>
        public DeptIdCredential(string i_user, string i_pwd, string i_jobOwner)
        {
            User = i_user;
            Password = i_pwd;
            CPCAJobOwner = i_jobOwner;
        }

        public string CPCAJobOwner
        {
            get
            {
                return m_cpcaJobOwner;
            }

            set
            {
                m_cpcaJobOwner = value;
            }
        }
    }
}
