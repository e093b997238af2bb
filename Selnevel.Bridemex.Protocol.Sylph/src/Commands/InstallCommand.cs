/*
 * Builds one install request that carries a chunk of package data. The command array holds the
 * name entry, then a {accessToken, handle, endflg} object, then a {"data": base64} object, in that
 * order. The endflg value marks whether this chunk is the last.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションのインストール要求コマンド
    /// </summary>
    public class InstallCommand : Command
    {
        /// <summary>
        /// アプリケーションのインストール要求コマンド
        /// </summary>
        public const string Command = "install";

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        public override string Name
        {
            get { return Command; }
        }

        #region Constructors

        public class InstallCommandParam : CommandParamWithToken
        {
            // ハンドル
            [JsonProperty("handle")]
            public int Handle { get; set; }
            // データ最終フラグ
            [JsonProperty("endflg")]
            public bool EndFlg { get; set; }
        }

        /// <summary>
        /// アプリケーションのインストール要求コンストラクタ
        /// </summary>
        /// <param name="token">アクセストークン</param>
        /// <param name="handle">インストール工程を識別するハンドル情報</param>
        /// <param name="endflg">バイナリデータが終端かどうかを表すパラメータ。bool指定</param>
        /// <param name="data">分割したバイナリデータ</param>
        public InstallCommand(string token, int handle, bool endflg, byte[] data)
        {
            // Must be added before the data entry, because array order on the wire follows the
            // order of Add calls.
            this.CommandList.Add(
                new InstallCommandParam
                {
                    AccessToken = token,
                    Handle = handle,
                    EndFlg = endflg,
                }
            );
            // Base64 grows the chunk by a third, so 300 bytes become 400 characters; a null data
            // array makes Convert.ToBase64String throw ArgumentNullException.
            this.CommandList.Add(
                new Dictionary<string, string> { { "data", Convert.ToBase64String(data) } }
            );
        }
        #endregion Constructors
    }
}
