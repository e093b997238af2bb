/*
 * Runs the two-round SDL v1.0 challenge exchange. With null input it sends "SDLChallengeRequest"
 * followed by the user name. With server data it decodes the challenge and answers with an MD5 hex
 * digest built from the hashed password and the challenge. Both rounds reach the server as Base64
 * authentication data, and the credential must be an SDLCredential, or the casts throw
 * InvalidCastException.
 */
using System;
using System.Text;
using System.Reflection;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// SDL v1.0認証を行うクラス。
    /// </summary>
    public class MEAPSecCtxSDL : MEAPSecCtx
    {
        /// <summary>
        /// SDLChallengeリクエスト。
        /// </summary>
        private const string SDL_CHALLENGE_REQUEST = "SDLChallengeRequest";

        public MEAPSecCtxSDL()
        {
        }

        public MEAPSecCtxSDL(MEAPCredential i_mCred)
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
            string user = ((SDLCredential)Credential).User;

            // SDLChallenge子ノードの生成
            StringBuilder sb = new StringBuilder(SDL_CHALLENGE_REQUEST);
            // No separator is added, so user "u" gives "SDLChallengeRequestu" before UTF-8
            // encoding and Base64.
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
            // Server data without an element or without text cannot carry a challenge, so it fails
            // here instead of producing a wrong answer.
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

            // パスワード情報の取得
            string password = ((SDLCredential)Credential).Password;

            // An empty or null password leaves this empty, so the answer is then the MD5 hex of
            // the challenge text alone.
            string hashPassword = string.Empty;

            // パスワード情報のハッシュ化
            if (null != password && password.Length > 0)
            {
                // The result is 32 lowercase hex characters: the MD5 of the password's ISO-8859-1
                // bytes.
                hashPassword = SecurityProvider.EncryptPassword(password);
            }

            // Challenge情報のBASE64デコード
            string challengeValue = string.Empty;
            // デコード用の文字コードとして"iso-8859-1"を使用する
            challengeValue = System.Text.Encoding.GetEncoding(28591).GetString(Convert.FromBase64String(i_data.AuthDataXml.InnerText));

            // セキュリティキー情報の生成（ハッシュ化されたパスワード＋Challenge情報）
            string clientChallengeAnswer = SecurityProvider.EncryptPassword(hashPassword + challengeValue);

            // バイト配列にエンコードするための文字コードとして"iso-8859-1"を使用する
            byte[] authdata = System.Text.Encoding.GetEncoding(28591).GetBytes(clientChallengeAnswer);

            // The answer is the MD5 hex of (hashed password hex + challenge text), and the
            // challenge bytes are read as ISO-8859-1 so that each byte maps to one character. Its
            // 32 hex characters become 32 bytes, which Base64 turns into 44 characters.
            meapScDat.AuthDataXml = createAuthDataElement(authdata);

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

            // Null input means no challenge has been received yet, so the first-round request is
            // built.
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
