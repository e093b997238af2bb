/*
 * Builds the prefix for a downloadable macro: HeaderSize and HeaderVersion, followed by the title
 * and subtitle, each padded or cut to 128 characters.
 */
namespace Selnevel.BRIDEMEX.FontManager.Macro
{
    using System.IO;
    using ResourceManagement.Commons.File;

    internal class PCLExternalMacrosHeader : DataBlock
    {
        public const int Length_Title = 128;

        public string Title;

        public const int Length_Subtitle = 128;

        // ReSharper disable once MemberCanBePrivate.Global
        public string Subtitle;

        /// <summary>
        /// 0x0108 is 264, which equals 4 + 4 + 128 + 128 when each uint takes 4 bytes and each text
        /// field takes 128.
        /// </summary>
        public uint HeaderSize = 0x0108;

        public uint HeaderVersion = 0x00000001;

        public PCLExternalMacrosHeader(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public byte[] GetBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                Write(writer, HeaderSize);
                Write(writer, HeaderVersion);
                Write(writer, Title, Length_Title);
                Write(writer, Subtitle, Length_Subtitle);
                stream.Seek(0, SeekOrigin.Begin);

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Text longer than length is cut to its first length characters. Shorter text is followed
        /// by one zero byte per missing character, so "ABC" with length 128 gets 125 zero bytes.
        /// </summary>
        private void Write(BinaryWriter writer, string data, int length)
        {
            if (data.Length > length)
            {
                Write(writer, data.Substring(0, length));
                return;
            }

            // 数が足りなければ0で埋める
            Write(writer, data);
            for (var i = data.Length; i < length; i++)
            {
                Write(writer, (byte)0);
            }
        }
    }
}
