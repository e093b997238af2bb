/*
 * Runs the client side of an NTLM handshake through the Windows SSPI, calling secur32 and kernel32
 * through P/Invoke. The three-argument constructor first queries the NTLM package for its maximum
 * token size. It then acquires an outbound credential handle, either from the given user, password
 * and domain or, when no user is given, from the current logon. Each Authenticate call passes the
 * server's token, if there is one, to InitializeSecurityContext and returns the next token to
 * send. The credential handle, context handle, expiry and a has-context flag live in m_NtlmData
 * and carry state from one call to the next, and FreeCredHndAndDeleteCtxtHndCall releases both
 * handles when the exchange is over.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;

namespace Selnevel.PelneNex.Protocol.Wls.SspiInterface
{
    /// <summary>
    /// SSPI操作クラス
    /// </summary>
    public class SSPIClientWrapper
    {
        #region 構造体

        /// <summary>
        /// SEC_WINNT_AUTH_IDENTITY構造体
        /// </summary>
        private struct SEC_WINNT_AUTH_IDENTITY
        {
            /// <summary>
            /// ユーザー名
            /// </summary>
            public IntPtr User;

            /// <summary>
            /// ユーザー名の長さ
            /// </summary>
            public int UserLength;

            /// <summary>
            /// ドメイン名
            /// </summary>
            public IntPtr Domain;

            /// <summary>
            /// ドメイン名の長さ
            /// </summary>
            public int DomainLength;

            /// <summary>
            /// パスワード
            /// </summary>
            public IntPtr Password;

            /// <summary>
            /// パスワードの長さ
            /// </summary>
            public int PasswordLength;

            /// <summary>
            /// オプション
            /// </summary>
            public int Flags;
        }

        /// <summary>
        /// SecBuffer構造体
        /// </summary>
        private struct SecBuffer
        {
            /// <summary>
            /// バッファサイズ
            /// </summary>
            public int cbBuffer;

            /// <summary>
            /// バッファ種別
            /// </summary>
            public int BufferType;

            /// <summary>
            /// アドレス
            /// </summary>
            public IntPtr pvBuffer;
        }

        /// <summary>
        /// SecBufferDesc構造体
        /// </summary>
        private struct SecBufferDesc
        {
            /// <summary>
            /// バージョン
            /// </summary>
            public int ulVersion;

            /// <summary>
            /// バッファ数
            /// </summary>
            public int cBuffers;

            /// <summary>
            /// バッファアドレス
            /// </summary>
            public IntPtr pBuffers;
        }

        /// <summary>
        /// SecPkgInfo構造体
        /// </summary>
        private struct SecPkgInfo
        {
            /// <summary>
            /// DLLの機能レベルを示す定数のビットマスクのセット
            /// </summary>
            public int fCapabilities;
            /// <summary>
            /// パッケージのバージョン番号
            /// </summary>
            public Int16 wVersion;
            /// <summary>
            /// 推奨RPC ID
            /// </summary>
            public Int16 wRPCID;
            /// <summary>
            /// 最大サイズ
            /// </summary>
            public int cbMaxToken;
            /// <summary>
            /// 名前
            /// </summary>
            public IntPtr Name;
            /// <summary>
            /// コメント
            /// </summary>
            public IntPtr Comment;
        }

        /// <summary>
        /// NTLM認証データ
        /// </summary>
        private struct NtlmData
        {
            /// <summary>
            /// クレデンシャルハンドル
            /// </summary>
            public CredHandle m_credHandle;

            /// <summary>
            /// セキュリティハンドル
            /// </summary>
            public SecHandle m_secHandle;

            /// <summary>
            /// タイムスタンプ
            /// </summary>
            public TimeStamp m_useBefore;

            /// <summary>
            /// セキュリティコンテキストの有無
            /// </summary>
            public Boolean m_haveContext;

            /// <summary>
            /// CredHandle構造体
            /// </summary>
            public struct CredHandle
            {
                /// <summary>
                /// 構造体前半
                /// </summary>
                public IntPtr dwLower;
                /// <summary>
                /// 構造体後半
                /// </summary>
                public IntPtr dwUpper;
            }

            /// <summary>
            /// SecHandle構造体
            /// </summary>
            public struct SecHandle
            {
                /// <summary>
                /// 構造体前半
                /// </summary>
                public IntPtr dwLower;
                /// <summary>
                /// 構造体後半
                /// </summary>
                public IntPtr dwUpper;
            };

            /// <summary>
            /// TimeStamp構造体
            /// </summary>
            public struct TimeStamp
            {
                /// <summary>
                /// 構造体前半
                /// </summary>
                public Int32 LowPart;

                /// <summary>
                /// 構造体後半
                /// </summary>
                public Int32 HighPart;
            }
        }
        #endregion

        /// <summary>
        /// SecPkgInfo構造体
        /// </summary>
        private SecPkgInfo SPI;

        /// <summary>
        /// NTLM認証データ
        /// </summary>
        private NtlmData m_NtlmData;

        /// <summary>
        /// SEC_E_INSUFFICIENT_MEMORY
        /// </summary>
        private const UInt32 SEC_E_INSUFFICIENT_MEMORY = 0x80090300;
        /// <summary>
        /// SEC_E_INVALID_HANDLE
        /// </summary>
        private const UInt32 SEC_E_INVALID_HANDLE = 0x80090301;
        /// <summary>
        /// SEC_E_UNSUPPORTED_FUNCTION
        /// </summary>
        private const UInt32 SEC_E_UNSUPPORTED_FUNCTION = 0x80090302;
        /// <summary>
        /// SEC_E_TARGET_UNKNOWN
        /// </summary>
        private const UInt32 SEC_E_TARGET_UNKNOWN = 0x80090303;
        /// <summary>
        /// SEC_E_INTERNAL_ERROR
        /// </summary>
        private const UInt32 SEC_E_INTERNAL_ERROR = 0x80090304;
        /// <summary>
        /// SEC_E_INVALID_TOKEN
        /// </summary>
        private const UInt32 SEC_E_INVALID_TOKEN = 0x80090308;
        /// <summary>
        /// SEC_E_LOGON_DENIED
        /// </summary>
        private const UInt32 SEC_E_LOGON_DENIED = 0x8009030C;
        /// <summary>
        /// SEC_E_NO_CREDENTIALS
        /// </summary>
        private const UInt32 SEC_E_NO_CREDENTIALS = 0x8009030E;
        /// <summary>
        /// SEC_E_NO_AUTHENTICATING_AUTHORITY
        /// </summary>
        private const UInt32 SEC_E_NO_AUTHENTICATING_AUTHORITY = 0x80090311;
        /// <summary>
        /// SEC_E_WRONG_PRINCIPAL
        /// </summary>
        private const UInt32 SEC_E_WRONG_PRINCIPAL = 0x80090322;

        #region SSPIライブラリ定数
        /// <summary>
        /// Names the SSPI package for both the size query in initNTLM and AcquireCredentialsHandle,
        /// so both calls work on the same package.
        /// </summary>
        private static readonly string AUTHTYPE_NTLM = "NTLM";
        private static readonly int SECPKG_CRED_OUTBOUND = 0x2;
        /// <summary>
        /// Makes HeapAlloc return zero-filled blocks, so each SecBuffer block and token buffer
        /// starts empty before any fields are copied into it.
        /// </summary>
        private static readonly int HEAP_ZERO_MEMORY = 0x00000008;
        /// <summary>
        /// Marks both the input and the output SecBuffer as token buffers.
        /// </summary>
        private static readonly int SECBUFFER_TOKEN = 2;
        /// <summary>
        /// Compared only with the status of QuerySecurityPackageInfo; the other native calls are
        /// compared with 0 directly.
        /// </summary>
        private static readonly int RESULT_OK = 0;
        /// <summary>
        /// 0x4000 is 16384 bytes, the size of the block Authenticate allocates for the outgoing
        /// token; createClientProcNTLM throws when a token is larger than this.
        /// </summary>
        private const int OUT_BUFFER_SIZE = 0x4000;
        #endregion
        #region SSPIライブラリ定義
        /// <summary>
        /// Returns a pointer to a package info block allocated by SSPI, which must be released with
        /// FreeContextBuffer, as the finally in initNTLM does.
        /// </summary>
        [DllImport("secur32", CharSet = CharSet.Unicode)]
        private static extern int QuerySecurityPackageInfo(string PackageName, out IntPtr pPackageInfo);

        [DllImport("secur32")]
        private static extern int FreeContextBuffer(IntPtr ByValpvContextBuffer);

        /// <summary>
        /// The handle and the expiry are passed by ref, so SSPI writes them straight into the
        /// fields of m_NtlmData.
        /// </summary>
        [DllImport("secur32", CharSet = CharSet.Unicode)]
        private static extern int AcquireCredentialsHandle(IntPtr pszPrincipal, string pszPackage, int fCredentialUse, IntPtr pvLogonId, IntPtr pAuthdata,
                           IntPtr pGetKeyFn, IntPtr pvGetKeyArgument, ref NtlmData.CredHandle phCredential, ref NtlmData.TimeStamp ptsExpiry);

        /// <summary>
        /// Used for continuing legs. The existing context goes in as phContext, the same field
        /// receives the new context, and pInput carries the server token.
        /// </summary>
        [DllImport("secur32", CharSet = CharSet.Unicode)]
        private static extern int InitializeSecurityContext(ref NtlmData.CredHandle phCredential, ref NtlmData.SecHandle phContext,
                                    IntPtr pszTargetName, int fContextReq, int Reserved1, int TargetDataRep, ref SecBufferDesc pInput, int Reserved2,
                                    ref NtlmData.SecHandle phNewContext, ref SecBufferDesc pOutput, ref int pfContextAttr, ref NtlmData.TimeStamp ptsExpiry);

        /// <summary>
        /// The same native entry point, declared with IntPtr for phContext and pInput, so the first
        /// leg can pass null for both: at that point there is no context yet and no server token.
        /// </summary>
        [DllImport("secur32", EntryPoint = "InitializeSecurityContextW", CharSet = CharSet.Unicode)]
        private static extern int InitializeSecurityContext2(ref NtlmData.CredHandle phCredential, IntPtr phContext, IntPtr pszTargetName,
                                    int fContextReq, int Reserved1, int TargetDataRep, IntPtr pInput, int Reserved2,
                                    ref NtlmData.SecHandle phNewContext, ref SecBufferDesc pOutput, ref int pfContextAttr, ref NtlmData.TimeStamp ptsExpiry);

        /// <summary>
        /// Releases the credential handle; it is called only from FreeCredHndAndDeleteCtxtHndCall,
        /// which then zeroes the handle.
        /// </summary>
        [DllImport("secur32")]
        private static extern int FreeCredentialsHandle(ref NtlmData.CredHandle phContext);

        [DllImport("secur32")]
        private static extern int DeleteSecurityContext(ref NtlmData.SecHandle phContext);

        /// <summary>
        /// All SecBuffer descriptors and token buffers come from the process heap, and every
        /// HeapAlloc here is matched by a HeapFree in a finally block.
        /// </summary>
        [DllImport("kernel32")]
        private static extern IntPtr GetProcessHeap();

        [DllImport("kernel32")]
        private static extern IntPtr HeapAlloc(IntPtr hHeap, int dwFlags, int dwBytes);

        [DllImport("kernel32")]
        private static extern IntPtr HeapFree(IntPtr hHeap, int dwFlags, IntPtr lpMem);

        /// <summary>
        /// These four overloads bind the same RtlMoveMemory export with different parameter types.
        /// Raw bytes can then be moved between native memory and a managed struct, a SecBuffer or a
        /// byte array without separate marshalling code.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(out SecPkgInfo Destination, IntPtr Source, int Length);

        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, ref SecBuffer Source, int Length);

        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, Byte[] Source, int Length);

        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
        #endregion


        /// <summary>
        /// SSPIエラーコード一覧
        /// </summary>
        private List<UInt32> SEC_E_TABLE
        {
            // Builds a new list on every get; createClientProcNTLM uses it to test whether an
            // InitializeSecurityContext status is one of the listed failure codes.
            get
            {
                // Every listed code has its top bit set, so each of them also fails the (result &
                // 0x80000000) test that is applied beside this lookup.
                List<UInt32> errList = new List<uint>
                {
                    SEC_E_INSUFFICIENT_MEMORY,
                    SEC_E_INVALID_HANDLE,
                    SEC_E_UNSUPPORTED_FUNCTION,
                    SEC_E_TARGET_UNKNOWN,
                    SEC_E_INTERNAL_ERROR,
                    SEC_E_INVALID_TOKEN,
                    SEC_E_LOGON_DENIED,
                    SEC_E_NO_CREDENTIALS,
                    SEC_E_NO_AUTHENTICATING_AUTHORITY,
                    SEC_E_WRONG_PRINCIPAL
                };
                return errList;
            }
            
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SSPIClientWrapper() 
        {

        }

        /// <summary>
        /// コンストラクタのオーバーロード
        /// </summary>
        /// <param name="i_user">アカウント</param>
        /// <param name="i_pwd">パスワード</param>
        /// <param name="i_domain">ドメイン</param>
        public SSPIClientWrapper(string i_user, string i_pwd, string i_domain) 
        {
            // Must run first because it fills SPI.cbMaxToken, which createClientProcNTLM uses to
            // size the output token buffer; on failure it throws instead of returning false.
            this.initNTLM();
            // Writes m_NtlmData.m_credHandle in place through ref; when the acquire fails, the
            // handle has already been zeroed before result is checked here.
            bool result = this.createClientInitNTLMSession(i_user, i_pwd, i_domain, ref this.m_NtlmData);
            this.traceNtlmData("SSPIClientWrapper()");
            if (result == false)
            {
                throw new InvalidOperationException(
                    this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                    "AcquireCredentialsHandle Failed.");
            }
        }

        /// <summary>
        /// NTLM初期化
        /// </summary>
        /// <returns>
        /// NTLM初期化結果 処理OK：true／処理NG：falseを返す
        /// </returns>
        private Boolean initNTLM()
        {
            // Declared outside the try so the finally frees any block SSPI returned, even when ret
            // signals failure and the throw below runs.
            IntPtr pSPI = IntPtr.Zero;
            try
            {
                // SPI is reset to its default value before any fields are copied in, so its Name
                // and Comment stay zero.
                this.SPI = new SecPkgInfo();
                int ret = QuerySecurityPackageInfo(SSPIClientWrapper.AUTHTYPE_NTLM, out pSPI);

                // ひとまず全部チェックしておく,
                if (ret != SSPIClientWrapper.RESULT_OK || pSPI == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "QuerySecurityPackageInfo Failed.");
                }
                // 必要な情報をcopy
                SecPkgInfo temp;
                // Copies the whole native struct into a local value; the length comes from
                // Marshal.SizeOf of the managed layout.
                CopyMemory(out temp, pSPI, Marshal.SizeOf(this.SPI));
                // Only the scalar fields are kept. Name and Comment point into the SSPI block that
                // is freed below, so copying them would leave pointers to released memory.
                this.SPI.cbMaxToken = temp.cbMaxToken;
                this.SPI.fCapabilities = temp.fCapabilities;
                this.SPI.wRPCID = temp.wRPCID;
                this.SPI.wVersion = temp.wVersion;

            }
            finally
            {
                if (pSPI != IntPtr.Zero)
                {
                    // FreeContextBuffer is the release routine that matches
                    // QuerySecurityPackageInfo.
                    FreeContextBuffer(pSPI);
                    pSPI = IntPtr.Zero;
                }
            }
            // Reached only after a successful query, because every failure path throws, so this
            // method never returns false.
            return true;
        }

        /// <summary>
        /// NTLM用セッション確立
        /// </summary>
        /// <param name="user">ユーザ</param>
        /// <param name="pwd">パスワード</param>
        /// <param name="domain">ドメイン</param>
        /// <param name="ntlmData">NTLM認証用データ</param>
        /// <returns>
        /// セッション確立結果 処理OK：true／処理NG：falseを返す
        /// </returns>
        private Boolean createClientInitNTLMSession(string user, string pwd, string domain,
            ref NtlmData ntlmData)
        {

            // Stays false unless AcquireCredentialsHandle returns 0; exceptions from the identity
            // checks pass up to the caller through the finally.
            Boolean result = false;
            // A local value struct whose three string pointers are CoTaskMem blocks owned by this
            // method and freed in the finally, whether or not the call succeeds.
            SEC_WINNT_AUTH_IDENTITY authData = new SEC_WINNT_AUTH_IDENTITY();
            try
            {

                // Auth用Identity構築
                if (domain != null)
                {
                    // The lengths count UTF-16 characters without the terminator, which matches
                    // the Unicode flag set below; for example, domain "ABC" gives DomainLength 3.
                    authData.Domain = Marshal.StringToCoTaskMemUni(domain);
                    authData.DomainLength = domain.Length;
                }
                else
                {
                    // A null domain becomes an empty native string of length 0, so the pointer is
                    // still non-zero and the check below passes.
                    authData.Domain = Marshal.StringToCoTaskMemUni(string.Empty);
                    authData.DomainLength = 0;
                }

                if (authData.Domain == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "authData.Domain is null.");
                }


                if (user != null)
                {
                    authData.User = Marshal.StringToCoTaskMemUni(user);
                    authData.UserLength = user.Length;
                }
                else
                {
                    // A null user maps to UserLength 0, which selects the branch below that passes
                    // no identity at all.
                    authData.User = Marshal.StringToCoTaskMemUni(string.Empty);
                    authData.UserLength = 0;
                }

                if (authData.User == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "authData.User is null.");
                }

                if (pwd != null)
                {
                    authData.Password = Marshal.StringToCoTaskMemUni(pwd);
                    authData.PasswordLength = pwd.Length;
                }
                else
                {
                    authData.Password = Marshal.StringToCoTaskMemUni(string.Empty);
                    authData.PasswordLength = 0;
                }

                if (authData.Password == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "authData.Password is null.");
                }

                authData.Flags = 0x2; // SEC_WINNT_AUTH_IDENTITY_UNICODE

                int ret = -1;

                // With no user name, pAuthData is null and the package uses the credentials of the
                // current logon. The domain and password marshalled above are then not passed.
                if (authData.UserLength == 0)
                {
                    //ユーザーが指定されていない場合
                    //Credentialを作成する
                    ret = AcquireCredentialsHandle(IntPtr.Zero, SSPIClientWrapper.AUTHTYPE_NTLM, SSPIClientWrapper.SECPKG_CRED_OUTBOUND,
                         IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref ntlmData.m_credHandle, ref ntlmData.m_useBefore);
                }
                else
                {

                    // The struct is copied into unmanaged memory so that its address can be passed
                    // as pAuthData; the block is freed in the finally right after the call
                    // returns.
                    IntPtr bufferPtr = Marshal.AllocHGlobal(Marshal.SizeOf(authData));
                    try
                    {
                        // fDeleteOld is false because the block has just been allocated and holds
                        // no earlier structure to release.
                        Marshal.StructureToPtr(authData, bufferPtr, false);
                        ret = AcquireCredentialsHandle(IntPtr.Zero, SSPIClientWrapper.AUTHTYPE_NTLM, SSPIClientWrapper.SECPKG_CRED_OUTBOUND,
                             IntPtr.Zero, bufferPtr, IntPtr.Zero, IntPtr.Zero, ref ntlmData.m_credHandle, ref ntlmData.m_useBefore);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(bufferPtr);
                    }
                }

                //接続成功の場合
                if (ret == 0)
                {
                    result = true;
                }
                else
                {
                    // Zeroing the handle on failure makes FreeCredHndAndDeleteCtxtHndCall skip it,
                    // because that method frees a handle only when both parts are non-zero.
                    ntlmData.m_credHandle.dwLower = IntPtr.Zero;
                    ntlmData.m_credHandle.dwUpper = IntPtr.Zero;
                }

            }
            finally
            {

                // ユーザ情報を削除
                if (authData.Domain != IntPtr.Zero)
                {
                    // The three native strings are freed only after AcquireCredentialsHandle has
                    // returned, and each pointer is zeroed after its free.
                    Marshal.FreeCoTaskMem(authData.Domain);
                    authData.Domain = IntPtr.Zero;
                }
                if (authData.User != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(authData.User);
                    authData.User = IntPtr.Zero;
                }
                if (authData.Password != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(authData.Password);
                    authData.Password = IntPtr.Zero;
                }
            }
            return result;
        }

        /// <summary>
        /// NTLMデータトレース
        /// </summary>
        /// <param name="i_message">メッセージ</param>
        private void traceNtlmData(string i_message)
        {
            // Returns at once, so the calls to it in this class have no effect.
            return;
        }


        /// <summary>
        /// Dispose
        /// </summary>
        /// <returns>
        /// Disposeの結果 処理OK：true／処理NG：falseを返す
        /// </returns>
        public Boolean FreeCredHndAndDeleteCtxtHndCall()
        {
            // Starts at 0, so the method returns true when no handle is held, for example when it
            // is called a second time after both handles were released.
            int ret = 0;
            // A handle counts as held only when both of its parts are non-zero; a handle with only
            // one part set is left untouched.
            if (m_NtlmData.m_credHandle.dwLower != IntPtr.Zero &&
                m_NtlmData.m_credHandle.dwUpper != IntPtr.Zero)
            {
                ret = FreeCredentialsHandle(ref m_NtlmData.m_credHandle);
                // Zeroing after the release makes a repeated call skip this handle instead of
                // freeing it twice.
                m_NtlmData.m_credHandle.dwLower = IntPtr.Zero;
                m_NtlmData.m_credHandle.dwUpper = IntPtr.Zero;
            }
            if (m_NtlmData.m_secHandle.dwLower != IntPtr.Zero &&
                m_NtlmData.m_secHandle.dwUpper != IntPtr.Zero)
            {
                // When both handles are released, this status overwrites the one from
                // FreeCredentialsHandle, so the return value reflects only the context deletion.
                ret = DeleteSecurityContext(ref m_NtlmData.m_secHandle);
                m_NtlmData.m_secHandle.dwLower = IntPtr.Zero;
                m_NtlmData.m_secHandle.dwUpper = IntPtr.Zero;
            }

            this.traceNtlmData("FreeCredHndAndDeleteCtxtHndCall()");

            if (ret != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Authenticateメソッド
        /// </summary>
        /// <param name="i_inBuff">サーバーから送られたinput</param>
        /// <returns>
        /// Authenticateの結果
        /// 処理OK：Authenticateのoutput
        ///　処理NG：Authenticateが失敗した場合、
        ///　      InvalidOperationExceptionを発生させます。
        /// </returns>
        public byte[] Authenticate(byte[] i_inBuff)
        {
            byte[] outBytes = null;

            // A zeroed 0x4000-byte block from the process heap receives the outgoing token;
            // createClientProcNTLM refuses any token that would not fit in it.
            IntPtr pOutBuff = HeapAlloc(
                        GetProcessHeap(),
                        HEAP_ZERO_MEMORY,
                        OUT_BUFFER_SIZE);

            if (pOutBuff == IntPtr.Zero)
            {
                throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "outBuff is null.");
            }

            try
            {
                // A null input gives length 0, as on the first leg when there is no server token
                // yet; the input is read only when a context already exists.
                int inLength = 0;
                if (i_inBuff != null)
                {
                    inLength = i_inBuff.Length;
                }


                int outLength = 0;
                // The returned status is discarded here; outLength alone tells Authenticate
                // whether a token was produced.
                this.createClientProcNTLM(
                    i_inBuff,
                    inLength,
                    pOutBuff,
                    ref outLength,
                    ref m_NtlmData);

                this.traceNtlmData("Authenticate()");

                // A length of 0, whether from a failure status or from a success that produced an
                // empty token, ends in the exception below.
                if (outLength > 0)
                {

                    outBytes = new Byte[outLength];
                    // Copies exactly outLength bytes out of the heap block before the finally
                    // frees it.
                    Marshal.Copy(pOutBuff, outBytes, 0, outLength);

                }
                else
                {
                    throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "InitializeSecurityContext Failed.");
                }
            }
            finally
            {
                if (pOutBuff != IntPtr.Zero)
                {
                    HeapFree(GetProcessHeap(), 0, pOutBuff);
                    pOutBuff = IntPtr.Zero;
                }
            }

            return outBytes;
        }


        /// <summary>
        /// NTLMのセキュリティコンテキストを作成・更新する
        /// NOTE:初回呼び出し時は入力バッファを使用しない
        /// </summary>
        /// <param name="inBuff">受信データ</param>
        /// <param name="inBuffSize">受信データサイズ</param>
        /// <param name="outBuff">送信データポインタ</param>
        /// <param name="outBuffSize">送信データサイズ</param>
        /// <param name="ntlmData">NTLMデータ</param>
        /// <returns>
        /// InitializeSecurityContextの結果
        /// </returns>
        private uint createClientProcNTLM(byte[] inBuff, int inBuffSize, IntPtr outBuff, ref int outBuffSize, ref NtlmData ntlmData)
        {

            // Starts as a failure code; every path that reaches the return overwrites it with the
            // status from one of the two InitializeSecurityContext calls.
            uint result = SEC_E_INTERNAL_ERROR;

            // The descriptors and buffers are locals whose pointers are zero, so the finally can
            // tell which heap blocks were allocated before an exception and free only those.
            SecBufferDesc ibd = new SecBufferDesc();
            SecBuffer ib = new SecBuffer();
            SecBufferDesc obd = new SecBufferDesc();
            SecBuffer ob = new SecBuffer();
            try
            {

                int useBefore = 0;

                ibd.pBuffers = IntPtr.Zero;
                ib.pvBuffer = IntPtr.Zero;
                obd.pBuffers = IntPtr.Zero;
                ob.pvBuffer = IntPtr.Zero;
                obd.ulVersion = 0;
                // One output SecBuffer, stored in its own zeroed heap block that obd.pBuffers
                // points to.
                obd.cBuffers = 1;
                obd.pBuffers = HeapAlloc(GetProcessHeap(), HEAP_ZERO_MEMORY, Marshal.SizeOf(ob));
                if (obd.pBuffers == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "obd.pBuffers is null.");
                }
                // The output token buffer is sized by the package's maximum token size from
                // initNTLM; if initNTLM has not run, SPI.cbMaxToken is 0.
                ob.cbBuffer = SPI.cbMaxToken;
                ob.BufferType = SECBUFFER_TOKEN;
                ob.pvBuffer = HeapAlloc(GetProcessHeap(), HEAP_ZERO_MEMORY, SPI.cbMaxToken);
                if (ob.pvBuffer == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                        "ob.pvBuffer is null.");
                }

                // The SecBuffer is copied by value into the heap block, so SSPI updates that copy
                // and not ob; the read-back after the call depends on this.
                CopyMemory(obd.pBuffers, ref ob, Marshal.SizeOf(ob));


                // m_haveContext picks the leg. False means there is no usable context yet, so the
                // first-leg call is made with no input; true means the server token must be fed
                // in.
                if (ntlmData.m_haveContext == true)
                {
                    ibd.ulVersion = 0;
                    ibd.cBuffers = 1;
                    ibd.pBuffers = HeapAlloc(GetProcessHeap(), HEAP_ZERO_MEMORY, Marshal.SizeOf(ib));
                    if (ibd.pBuffers == IntPtr.Zero)
                    {
                        throw new InvalidOperationException(
                            this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                            "ibd.pBuffers is null.");
                    }
                    // For a 300-byte server token, inBuffSize is 300: a 300-byte heap block
                    // receives a copy of the bytes, and the SecBuffer describes it with cbBuffer
                    // 300.
                    ib.cbBuffer = inBuffSize;
                    ib.BufferType = SECBUFFER_TOKEN;
                    ib.pvBuffer = HeapAlloc(GetProcessHeap(), HEAP_ZERO_MEMORY, inBuffSize);
                    if (ib.pvBuffer == IntPtr.Zero)
                    {
                        throw new InvalidOperationException(
                            this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                            "ib.pvBuffer is null.");
                    }

                    CopyMemory(ib.pvBuffer, inBuff, inBuffSize);

                    CopyMemory(ibd.pBuffers, ref ib, Marshal.SizeOf(ib));

                    // The same m_secHandle field goes in as the existing context and comes out as
                    // the new one, so the context is carried forward in place.
                    result = (UInt32)InitializeSecurityContext(ref ntlmData.m_credHandle, ref ntlmData.m_secHandle, IntPtr.Zero, 0, 0, 16,
                            ref ibd, 0, ref ntlmData.m_secHandle, ref obd, ref useBefore, ref ntlmData.m_useBefore);
                    // Cleared right after the call; the status check below sets it again only when
                    // the status is not a failure.
                    ntlmData.m_haveContext = false;

                }
                else
                {
                    // First leg: the context and the input are null, and m_secHandle receives the
                    // newly created context.
                    result = (UInt32)InitializeSecurityContext2(ref ntlmData.m_credHandle, IntPtr.Zero, IntPtr.Zero,
                            0, 0, 16, IntPtr.Zero, 0, ref ntlmData.m_secHandle,
                            ref obd, ref useBefore, ref ntlmData.m_useBefore);
                }

                // A status that is not a failure code, such as a continue-needed code, is treated as
                // having produced a token. After each call m_haveContext is true exactly when the result
                // is not a failure, so a failure makes the next call start a fresh context.
                if (!SEC_E_TABLE.Contains(result) && (result & 0x80000000) == 0)
                {
                    ntlmData.m_haveContext = true;
                    // Reading the SecBuffer back from obd.pBuffers gives the actual token length
                    // and address written by the call. A failure leaves outBuffSize at its
                    // caller value, which is 0 from Authenticate.
                    SecBuffer outSecBuffer = (SecBuffer)Marshal.PtrToStructure(obd.pBuffers, typeof(SecBuffer));

                    outBuffSize = outSecBuffer.cbBuffer;
                    // A token larger than the 0x4000-byte block supplied by Authenticate is
                    // refused before anything is copied into that block.
                    if (outSecBuffer.cbBuffer > OUT_BUFFER_SIZE)
                    {
                        throw new InvalidOperationException(
                            this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name +
                            "The buffer is too short!!");
                    }
                    // Copies from the address reported in the read-back descriptor into the
                    // caller's block, so the token survives the heap frees in the finally.
                    CopyMemory(outBuff, outSecBuffer.pvBuffer, outSecBuffer.cbBuffer);
                }
            }
            finally
            {

                // Each block is freed only if it was allocated; on the first leg the input blocks
                // stay zero, so their frees are skipped.
                if (ob.pvBuffer != IntPtr.Zero)
                {
                    HeapFree(GetProcessHeap(), 0, ob.pvBuffer);
                    ob.pvBuffer = IntPtr.Zero;
                }
                if (obd.pBuffers != IntPtr.Zero)
                {
                    HeapFree(GetProcessHeap(), 0, obd.pBuffers);
                    obd.pBuffers = IntPtr.Zero;
                }
                if (ib.pvBuffer != IntPtr.Zero)
                {
                    HeapFree(GetProcessHeap(), 0, ib.pvBuffer);
                    ib.pvBuffer = IntPtr.Zero;
                }
                if (ibd.pBuffers != IntPtr.Zero)
                {
                    HeapFree(GetProcessHeap(), 0, ibd.pBuffers);
                    ibd.pBuffers = IntPtr.Zero;
                }

            }


            return result;
        }
    }
}
