/*
 * Holds the user name, password and domain of one login and turns them into what authentication
 * needs. Subclasses fill the three values through the protected setters, and the runtime type of a
 * credential decides which security context WLSSecurity builds for it. GetPasswordHash digests the
 * stored password through SecUtils as MD5 or SHA-1. GetSSPIClientWrapper is meant to be
 * overridden: this base version yields no wrapper, and NTLMCredential builds a real one.
 */
using Selnevel.PelneNex.Protocol.Wls.SspiInterface;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// セキュリティ情報管理クラス
    /// 渡された認証情報を元に、認証に必要な判断を行なって
    /// 認証情報管理オブジェクトを生成する
    /// </summary>
    public class MEAPCredential
    {
        // MD5のハッシュタイプ
        private const int MD5  = 1;
        // SHAのハッシュタイプ
        private const int SHA1 = 2;

        // User情報
        private string m_user;
        // Password情報
        private string m_pwd;
        // Domain情報
        private string m_domain;

        // デフォルト・コンストラクター
        public MEAPCredential()
        {
            // All three values start null, so a plain MEAPCredential carries no identity until a
            // subclass constructor assigns them.
            m_user = null;
            m_pwd = null;
            m_domain = null;
        }

        /// <summary>
        /// SSPIClientWrapperオブジェクトを取得する
        /// このメソッドはMEAPCredentialの派生クラスにて実装される
        /// </summary>
        /// <param name="i_sspiType">最外部認証</param>
        /// <returns>SSPIClientWrapperオブジェクトを返す</returns>
        public virtual SSPIClientWrapper GetSSPIClientWrapper(int i_sspiType)
        {
            // Returns null here; only an override such as NTLMCredential's supplies a wrapper.
            return null;
        }

        /// <summary>
        /// セキュリティ情報取得メソッド
        /// </summary>
        /// <param name="i_type">ハッシュタイプ</param>
        /// <returns>取得結果のセキュリティ情報</returns>
        public byte[] GetPasswordHash(int i_type)
        {
            // If User is null, the method returns null before the hash type is checked. Otherwise
            // type 1 gives the MD5 digest of the password, type 2 gives the SHA-1 digest, and any
            // other value throws. For example, type 3 throws when a user is set but returns null
            // when none is.
            byte[] ret = null;

            if (m_user != null)
            {
                switch (i_type)
                {
                    case MD5:
                        ret = SecUtils.GenerateMD5(m_pwd);
                        break;
                    case SHA1:
                        ret = SecUtils.GenerateSHA1(m_pwd);
                        break;

                    default:
                        throw new System.Exception("Illegal HashType.");
                }
            }

            return ret;
        }

        /// <summary>
        /// Userプロパティ
        /// </summary>
        public string User
        {
            get { return m_user; }
            // The setters are protected, so only subclass constructors can change these values
            // after construction.
            protected set { m_user = value; }
        }

        /// <summary>
        /// Passwordプロパティ
        /// </summary>
        public string Password
        {
            get { return m_pwd; }
            protected set { m_pwd = value; }
        }

        /// <summary>
        /// Domainプロパティ
        /// </summary>
        public string Domain
        {
            get { return m_domain; }
            protected set { m_domain = value; }
        }
    }
}
