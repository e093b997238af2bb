using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// コマンド転送データクラス
    /// </summary>
    public class GetAuthCredentialCommand : Command
    {
        #region Constant Settings

        /// <summary>
        /// 認証情報要求コマンド
        /// </summary>
        public const string Command = "getAuthCredential";

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        public override string Name { get { return Command; } }

        /// <summary>
        /// デフォルトサービス名
        ///   "service" のデフォルト値
        /// </summary>
        public const string ServiceName = "AladdinInstall";

        #endregion Constant Settings

        /// <summary>
        /// Serialized as the "authInfo" object. Null Pass and RP are still written as JSON null,
        /// because default settings keep null members.
        /// </summary>
        public class AuthInfoClass
        {
            /// <summary>
            /// 認証ID
            /// </summary>
            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// 認証パスワードハッシュ
            /// </summary>
            [JsonProperty("passHash")]
            public string PassHash { get; set; }

            /// <summary>
            /// 認証パスワード
            /// </summary>
            [JsonProperty("pass")]
            public long? Pass { get; set; }

            /// <summary>
            /// リモートパネルワード
            /// </summary>
            [JsonProperty("RP")]
            public long? RP { get; set; }
        }

        #region Constructors

        /// <summary>
        /// 共通処理コンストラクタ
        /// </summary>
        /// <param name="service">認証サービス名。"AladdinInstall"を指定する</param>
        /// <param name="hostId">ホストIDを指定する。”SE00001”を指定する</param>
        /// <param name="id">ID情報を指定する</param>
        /// <param name="pass">認証情報のハッシュ化されていないパスワードを指定する</param>
        /// <param name="rp">リモートパネルパスワード情報を指定する</param>
        public GetAuthCredentialCommand(string service, string hostId, String id, long pass, long? rp)
        {
            // 必須項目
            this.CommandList.Add(new Dictionary<string, string> { { "service", service }, { "hostId", hostId } });
            // 必須項目
            this.CommandList.Add(new Dictionary<string, AuthInfoClass> {
                {"authInfo", new AuthInfoClass()
                {
                    // 認証ID
                    Id = id,
                    Pass = null,
                    // SHA256でハッシュ化した文字列
                    PassHash = GetSha256Hash(pass.ToString()),
                    // 任意指定
                    RP = rp
                }
            }
            });

        }

        /// <summary>
        /// compat 1.4 以下サーバ用コンストラクタ
        /// </summary>
        /// <param name="hostId">ホストIDを指定する。”SE00001”を指定する</param>
        /// <param name="id">ID情報を指定する</param>
        /// <param name="pass">認証情報のハッシュ化されていないパスワードを指定する</param>
        public GetAuthCredentialCommand(string hostId, String id, long pass) :
            this(ServiceName, hostId, id, pass, null)
        {
        }

        /// <summary>
        /// 新規サーバ用コンストラクタ
        /// </summary>
        /// <param name="hostId">ホストIDを指定する。”SE00001”を指定する</param>
        /// <param name="id">ID情報を指定する</param>
        /// <param name="pass">認証情報のハッシュ化されていないパスワードを指定する</param>
        /// <param name="rp">リモートパネルパスワード情報を指定する</param>
        public GetAuthCredentialCommand(string hostId, String id, long pass, long rp) :
            this(ServiceName, hostId, id, pass, rp)
        {
        }
        #endregion Constructors
    }
}
