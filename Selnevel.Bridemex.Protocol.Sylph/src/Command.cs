/*
 * Defines the JSON body that device commands share: a "command" array that starts with
 * {"commandName": ...} and goes on with parameter objects that subclass constructors append. The
 * base constructor adds the name entry first by reading the virtual Name, so each subclass
 * override supplies the value. CommandWithoutParam then appends an empty commandParam array. Two
 * static helpers turn hex text into bytes and text into a lowercase SHA-256 hex string.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model
{
    public class CommandWithoutParam : Command
    {
        public CommandWithoutParam()
        {
            // Runs after the base constructor, so the list becomes [{"commandName": name},
            // {"commandParam": []}].
            CommandList.Add(new CommandParam { Param = new object[] { } });
        }
    }
    public class CommandParamWithToken
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }

    public class CommandParamForApplication : CommandParamWithToken
    {
        [JsonProperty("appNo")]
        public int AppNo { get; set; }
    }
    public class Command
    {
        public class CommandName
        {
            [JsonProperty("commandName")]
            public string Name { get; set; }
        }

        public class CommandParam
        {
            [JsonProperty("commandParam")]
            public object[] Param { get; set; }
        }

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        public virtual string Name { get; }

        [JsonProperty("command")]
        public List<object> CommandList = new List<object>();

        public Command()
        {
            // The override runs here before the subclass constructor body, so an override must not
            // depend on fields set there; without an override the name is null.
            CommandList.Add(new CommandName { Name = Name });
        }

        /// <summary>
        /// バイト配列に変換する.
        /// </summary>
        /// <param name="hex">16進数の文字列</param>
        /// <returns>byte型の配列</returns>
        public static byte[] HexStringToBytes(string hex)
        {
            // Reads two hex digits per byte, e.g. "0aff" gives {0x0A, 0xFF}; an odd-length string
            // makes the last Substring call throw.
            byte[] bytes = new byte[hex.Length / 2];

            for (int i = 0; i < hex.Length; i += 2)
            {
                bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return (bytes);
        }

        /// <summary>
        /// SHA256ハッシュ計算
        /// </summary>
        /// <param name="src">ハッシュ値入力データ</param>
        /// <returns>ハッシュ値</returns>
        public static string GetSha256Hash(string src)
        {
            byte[] srcBytes = System.Text.Encoding.UTF8.GetBytes(src);
            SHA256 sha256 = SHA256.Create();
            byte[] destBytes = sha256.ComputeHash(srcBytes);

            // BitConverter yields "AB-CD-..."; removing the dashes and lowercasing gives 64 hex
            // characters for the 32-byte digest.
            return System.BitConverter.ToString(destBytes).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
