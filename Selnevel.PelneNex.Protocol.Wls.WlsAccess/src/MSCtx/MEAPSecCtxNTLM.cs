/*
 * Runs NTLM authentication through an SSPI client wrapper taken from the credential. Initialize
 * must obtain the wrapper first; otherwise Authenticate returns null. Each Authenticate call
 * decodes the server's Base64 token, or passes none on the first round, hands it to the wrapper,
 * and wraps the wrapper's output as new authentication data. Close releases the wrapper's handles.
 */
using System;
using System.Reflection;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;
using Selnevel.PelneNex.Protocol.Wls.SspiInterface;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// NTLM認証を行うクラス。
    /// </summary>
    public class MEAPSecCtxNTLM : MEAPSecCtx
    {
        /// <summary>
        /// Null until Initialize obtains a wrapper; authenticateNTLM and Close both check it before
        /// use.
        /// </summary>
        private SSPIClientWrapper m_sspiCW;

        public MEAPSecCtxNTLM()
        {
            m_sspiCW = null;
        }

        public MEAPSecCtxNTLM(MEAPCredential i_mCred)
            : base(i_mCred)
        {
            m_sspiCW = null;
        }

        /// <summary>
        /// SSPIパッケージのバージョンを1に設定し呼出し。
        /// </summary>
        /// <returns>初期化成功の場合、True。</returns>
        public override bool Initialize()
        {
            bool ret = false;
            // The base version always returns false, so its result is ignored.
            base.Initialize();
            // The wrapper is requested at version 1, and a null result makes Initialize return
            // false.
            m_sspiCW = Credential.GetSSPIClientWrapper(SSPIWrapperVersion.VER_1);
            if (null != m_sspiCW)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// NTLM認証を行う。
        /// </summary>
        /// <param name="i_data">サーバからの認証データ</param>
        /// <returns>認証結果</returns>
        public override MEAPSecCtxData Authenticate(MEAPSecCtxData i_data)
        {
            return authenticateNTLM(i_data);
        }

        /// <summary>
        /// NTLM認証を行う。
        /// </summary>
        /// <param name="i_data">サーバからの認証データ</param>
        /// <returns>認証結果</returns>
        private MEAPSecCtxData authenticateNTLM(MEAPSecCtxData i_data)
        {
            MEAPSecCtxData retdata = null;

            // Without a successful Initialize this returns null rather than empty data.
            if (null != m_sspiCW)
            {
                retdata = new MEAPSecCtxData();

                byte[] data = null;
                // Null input marks the first round, and the wrapper is called with no server
                // token.
                if (null == i_data)
                {
                    data = null;
                }
                else
                {
                    // Data that is present but has no element or no text is treated as an error,
                    // unlike null input, which starts a new round.
                    if (null == i_data.AuthDataXml)
                    {
                        throw new System.InvalidOperationException(
                            GetType().Name + "." + MethodBase.GetCurrentMethod().Name + " No AuthDataXml.");
                    }
                    if (String.IsNullOrEmpty(i_data.AuthDataXml.InnerText))
                    {
                        throw new System.InvalidOperationException(
                            GetType().Name + "." + MethodBase.GetCurrentMethod().Name + " Illegal AuthDataXml.");
                    }
                    // Malformed Base64 text makes Convert.FromBase64String throw FormatException.
                    data = Convert.FromBase64String(i_data.AuthDataXml.InnerText);
                }

                retdata.AuthDataXml = createAuthDataElement(m_sspiCW.Authenticate(data));
            }
            return retdata;
        }

        /// <summary>
        /// この NTLM が使用しているリソースを解放します。
        /// </summary>
        public override bool Close()
        {
            // Stays true when no wrapper was created, so there is nothing to free.
            bool bRet = true;
            try
            {
                if (null != m_sspiCW)
                {
                    bRet = m_sspiCW.FreeCredHndAndDeleteCtxtHndCall();
                }
            }
            catch
            {
                // Any exception from freeing the handles is reported as false instead of being
                // thrown to the caller.
                bRet = false;
            }

            return bRet;
        }
    }
}
