using System;
using System.Linq;
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Package
{
    /// <summary>
    /// アプリケーションのメタ情報
    /// </summary>
    public class AladdinApp
    {
        /// <summary>
        /// アプリケーションを識別するためのユニークなID
        /// </summary>
        [JsonProperty("appId")]
        public string AppId { get; set; }

        /// <summary>
        /// アプリケーションの名称。@{key}をつけることで国際化された文字列を指定することもできる。
        /// resources.js の i18n 参照。
        /// {key} はキーを挿入する
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// アプリケーションのバージョン
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// アプリケーションが実装されている場合は、トップページに表示するかどうかを指定する。
        /// "login" が含まれている場合、ログインアプリケーションと判断され初回起動時に表示されるようになる。
        /// </summary>
        [JsonProperty("control")]
        public string[] Control { get; set; }

        /// <summary>
        /// このアプリケーションがログインアプリケーションかどうか
        /// </summary>
        public bool IsLoginApplication
        {
            // Checks for null first, so a metadata file without "control" yields false rather than
            // throwing. The match is exact and case sensitive.
            get { return Control != null && this.Control.Contains("login"); }
        }
    }
}
