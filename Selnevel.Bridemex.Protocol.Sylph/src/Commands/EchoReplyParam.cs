/*
 * Carries the echo reply's four version strings, kept exactly as sent and null when a key is
 * missing, next to commandResult from ReplyParam; unlike the install replies it has no errcode.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーション反響レスポンスのエラーコード
    /// </summary>
    public class EchoReplyParam : ReplyParam
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("revision")]
        public string Revision { get; set; }

        [JsonProperty("sylphVersion")]
        public string SylphVersion { get; set; }

        [JsonProperty("aladdinVersion")]
        public string AladdinVersion { get; set; }
    }
}
