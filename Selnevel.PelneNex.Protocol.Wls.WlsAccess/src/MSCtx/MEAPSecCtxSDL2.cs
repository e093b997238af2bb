/*
 * Runs the two-round SDL v2.0 exchange. The first round sends "SDLChallengeRequest" followed by
 * the user name, as in v1.0. The second round computes an HMAC-MD5 over the raw challenge bytes,
 * keyed by the MD5 of the password, and sends the user name, a space and the lowercase hex digest.
 * The credential must be an SDL2Credential, or the casts throw InvalidCastException.
 */
using System;
using System.Text;
using System.Reflection;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// SDL v2.0認証を行うクラス。
    /// </summary>
    public class MEAPSecCtxSDL2 : MEAPSecCtx
    {
        /// <summary>
        /// SDLChallengeリクエスト。
        /// </summary>
        private const string SDL_CHALLENGE_REQUEST = "SDLChallengeRequest";

        /// <summary>
        /// CRAM-MD5ダイジェストname + ' ' + hex(HMAC_MD5(md5(password), challenge))
        /// </summary>
        private const string FORMAT_CRAM_MD5_DIGEST = "{0} {1}";

        public MEAPSecCtxSDL2()
        {
        }

        public MEAPSecCtxSDL2(MEAPCredential i_mCred)
            : base(i_mCred)
        {
        }

        /// <summary>
        /// 認証キー、認証鍵データ（サーバからの返却用）を生成する
        /// </summary>
        /// <param name="i_data">サーバからの認証データ</param>
        /// <returns>認証結果</returns>
        public override MEAPSecCtxData Authenticate(MEAPSecCtxData i_data)
        {
            return authenticateSDL(i_data);
        }

        /// <summary>
        /// SDL認証(Step1)の為のSDLチャレンジ子ノードを生成する
        /// </summary>
        /// <returns>生成した認証データ</returns>
        private MEAPSecCtxData generateSDLChallenge()
        {
            MEAPSecCtxData meapScDat = new MEAPSecCtxData();

            // 認証用ユーザ名の取得
            string user = ((SDL2Credential)Credential).User;

            // SDLChallenge子ノードの生成
            StringBuilder sb = new StringBuilder(SDL_CHALLENGE_REQUEST);
            // No separator is added, so user "u" gives "SDLChallengeRequestu".
            sb.Append(user);

            meapScDat.AuthDataXml = createAuthDataElement(Encoding.UTF8.GetBytes(sb.ToString()));

            return meapScDat;
        }

        /// <summary>
        /// SDL認証(Step2)の為のSDLチャレンジレスポンス子ノードを生成する
        /// </summary>
        /// <param name="i_data">SDLチャレンジ子ノード</param>
        /// <returns>生成した認証データ</returns>
        private MEAPSecCtxData generateSDLClientChallengeResponse(MEAPSecCtxData i_data)
        {
            // A reply without an element or text cannot carry a challenge, so an exception is
            // thrown here.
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

            MEAPSecCtxData meapScDat = new MEAPSecCtxData();

            // 認証情報からユーザおよびパスワードの取得
            string user = ((SDL2Credential)Credential).User;
            // Unlike v1.0, the challenge is used below as raw bytes and is never decoded to text.
            string password = ((SDL2Credential)Credential).Password;

            // パスワードをMD5でハッシュ値を算出する（パスワードがない場合、空のバイト配列を採用する）
            byte[] passwordHashMD5 = null;
            // A null or empty password gives an empty HMAC key instead of the MD5 of an empty
            // string.
            if (!String.IsNullOrEmpty(password))
            {
                // パスワードがある場合は、MD5ハッシュ
                passwordHashMD5 = SecurityProvider.EncryptPasswordForByteArray(password);
            }
            else
            {
                // パスワードがない場合、空のバイト配列
                passwordHashMD5 = new byte[0];
            }

            // サーバからの送信データをBase64デコードし、認可コードを取得する(Binary)
            byte[] challenge = Convert.FromBase64String(i_data.AuthDataXml.InnerText);

            // 認可コード、ハッシュ化されたパスワード情報からハッシュ値を算出し、Hex文字列に変換する
            string hexHashValue = SecurityProvider.ByteArrayToHexString(SecurityProvider.GetHashedKey(passwordHashMD5, challenge));

            // HexハッシュとユーザIDを組み合わせて認証データとして使用する
            byte[] authdata = Encoding.UTF8.GetBytes(string.Format(FORMAT_CRAM_MD5_DIGEST, user, hexHashValue));

            // 子ノードに認証データをセットし生成する
            meapScDat.AuthDataXml = createAuthDataElement(authdata);

            // The text is the user name, a space and 32 hex characters from the 16-byte HMAC; for
            // example, user "u" gives 34 characters before UTF-8 encoding and Base64.
            return meapScDat;
        }

        /// <summary>
        /// SDL認証の実行
        /// </summary>
        /// <param name="i_data">サーバからの認証データ</param>
        /// <returns>認証結果</returns>
        private MEAPSecCtxData authenticateSDL(MEAPSecCtxData i_data)
        {
            MEAPSecCtxData meapScDat = null;

            // Null input starts the exchange, and any other value is treated as the server's
            // challenge.
            if (null == i_data)
            {
                meapScDat = generateSDLChallenge();
            }
            else
            {
                meapScDat = generateSDLClientChallengeResponse(i_data);
            }

            return meapScDat;
        }
    }
}
