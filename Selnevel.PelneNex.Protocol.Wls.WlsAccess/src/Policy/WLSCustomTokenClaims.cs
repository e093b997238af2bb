/*
 * Wraps two request values in the nested AuthInfo class. STSClientWrapper copies AuthInfo.Info and
 * AuthInfo.AuthType into the Issue request's AuthInfo and AuthType fields on the first exchange
 * only.
 */
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Policy
{
    /// <summary>
    /// WLS特有の認証要求情報を格納するための構造体を定義したクラスです。
    /// </summary>
    public class WLSCustomTokenClaims
    {
        public WLSCustomTokenClaims() { }

        /// <summary>
        /// 認証要求情報を格納するための構造体
        /// </summary>
        public class AuthInfo
        {
            /// <summary>
            /// Both values may stay null; neither WLSSecurity nor STSClientWrapper checks them,
            /// only the AuthInfo object itself.
            /// </summary>
            private string							m_info = null;
            private string							m_authType = null;

            // デフォルト・コンストラクター
            public AuthInfo() 
            {
                m_info 			= null;
                m_authType	    = null;
            }

            public string Info {
                get { return m_info; }
                set { m_info = value; }
            }

            public string AuthType
            {
                get { return m_authType; }
                set { m_authType = value; }
            }
        }		
    }
}
