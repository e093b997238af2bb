/*
 * Reads the ICC tag table that follows the 128-byte header and decodes tag data as text. TryParse
 * reads the tag count at byte 128 and builds one IccProfileTag per 12-byte entry, keyed by
 * signature. It succeeds only when the desc and cprt tags are both present. GetDataAsString then
 * reads the type signature at a tag's Offset and extracts the string by the text, desc or mluc
 * layout. It returns an empty string when the data is too short or the type is none of these.
 */
using Selnevel.BRIDEMEX.ResourceManagement.Commons.File;
using System.Collections.Generic;
using System.Text;

namespace Selnevel.BRIDEMEX.ColorManager.Color.IccProfile
{
    /// <summary>
    /// タグ情報を読み込む
    /// </summary>
    internal class IccProfileTag
    {
        /// <summary>
        /// 著作権情報
        /// </summary>
        public const string TagCopyright = "cprt";

        /// <summary>
        /// プロファイルの説明
        /// </summary>
        public const string TagDescription = "desc";

        /// <summary>
        /// メディア白色点タグ
        /// </summary>
        public const string TagMediaWhitePointTag= "wtpt";

        /// <summary>
        /// TextType用シグネチャ
        /// </summary>
        public const string SigText = "text";

        /// <summary>
        /// DescriptionType用シグネチャ
        /// </summary>
        public const string SigDescription = "desc";

        /// <summary>
        /// MultiLocalizedUnicodeType用シグネチャ
        /// </summary>
        public const string SigMultiLocalizedUnicode = "mluc";

        /// <summary>
        /// タグ署名
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// データへのオフセット
        /// </summary>
        public uint Offset { get; set; }

        /// <summary>
        /// データのサイズ
        /// </summary>
        public uint Length { get; set; }
        public static bool TryParse(byte[] data, out IDictionary<string, IccProfileTag> tags)
        {
            tags = new Dictionary<string, IccProfileTag>();

            // バイト数が足りなければ異常
            if (data == null
                || data.Length < IccProfileHeader.HeaderLength + 4)
            {
                return false;
            }

            // タグ数
            uint offset = IccProfileHeader.HeaderLength;
            uint tagCount = DataReader.GetULong(data, offset);

            // Computed in 64 bits so a huge count cannot overflow; e.g. 3 tags need at least 128 +
            // 4 + 36 = 168 bytes, which also keeps every read in GetTag in bounds.
            if ((ulong)data.Length < 4UL * 3UL * tagCount + IccProfileHeader.HeaderLength + 4UL)
            {
                return false;
            }

            // タグ一覧
            for (int i = 0; i < tagCount; ++i)
            {
                var tag = GetTag(data, i);
                // A signature that appears twice in the table makes the profile malformed.
                if (tags.ContainsKey(tag.Signature))
                {
                    return false;
                }
                tags.Add(tag.Signature, tag);
            }

            // スタンダードで指定されたタグの存在確認
            return tags.ContainsKey(TagDescription)
                && tags.ContainsKey(TagCopyright);
        }

        /// <summary>
        /// タグを返す。
        /// </summary>
        /// <param name="data">バイナリデータ</param>
        /// <param name="index">タグのインデックス番号</param>
        /// <returns></returns>
        private static IccProfileTag GetTag(byte[] data, int index)
        {
            // タグデータは12バイト毎
            uint dataOffset = (uint)(IccProfileHeader.HeaderLength + 4 + index * 4 * 3);

            // Entry i starts at 132 + 12 × i, e.g. entry 2 at 156, and holds the signature, data
            // offset and data length as consecutive 4-byte fields.
            return new IccProfileTag()
            {
                Signature = DataReader.BlockToString(data, dataOffset, 4),
                Offset = DataReader.GetULong(data, dataOffset + 4),
                Length = DataReader.GetULong(data, dataOffset + 8)
            };
        }

        /// <summary>
        /// タグデータを文字列として返す
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetDataAsString(byte[] data)
        {
            // Offset comes from the file, so each layout below checks that its fixed part fits
            // before reading.
            if (data == null || !InRange(data, Offset, 4))
            {
                return string.Empty;
            }

            string type = DataReader.BlockToString(data, Offset, 4);

            uint len = 0;

            switch (type)
            {
                case SigText:
                    if (!InRange(data, Offset, 8))
                    {
                        return string.Empty;
                    }
                    // Collects bytes after the 8-byte type and reserved field up to the first zero
                    // byte or the end of the array, e.g. text whose NUL sits at Offset + 13 gives
                    // 5 bytes.
                    while ((ulong)Offset + 8UL + len < (ulong)data.Length
                        && data[Offset + 8 + len] != 0)
                    { len++; }
                    return DataReader.BlockToString(data, Offset + 8, len);

                case SigDescription:
                    if (!InRange(data, Offset, 12))
                    {
                        return string.Empty;
                    }
                    // The stored count includes the terminating NUL, so len - 1 characters are
                    // read from Offset + 12; the len == 0 test runs first so that len - 1 cannot
                    // wrap around.
                    len = DataReader.GetULong(data, Offset + 8);
                    if (len == 0 || !InRange(data, (ulong)Offset + 12UL, len - 1))
                    {
                        return string.Empty;
                    }
                    return DataReader.BlockToString(data, Offset + 12, len - 1);

                case SigMultiLocalizedUnicode:
                    if (!InRange(data, Offset, 28))
                    {
                        return string.Empty;
                    }
                    // By the ICC mluc layout these are the length and the tag-relative offset of
                    // the first record's string, so only that first record's text is returned.
                    len = DataReader.GetULong(data, Offset + 20);
                    uint start = DataReader.GetULong(data, Offset + 24);
                    if (!InRange(data, (ulong)Offset + start, len))
                    {
                        return string.Empty;
                    }
                    // Decodes UTF-16 big-endian text, e.g. Offset 200, start 28 and len 10 give
                    // bytes 228 to 237, which is five characters.
                    return Encoding.BigEndianUnicode.GetString(data, (int)(Offset + start), (int)len);
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds in 64 bits so an offset from the file plus a length cannot overflow before the
        /// comparison.
        /// </summary>
        private static bool InRange(byte[] data, ulong offset, ulong length)
        {
            return offset + length <= (ulong)data.Length;
        }
    }
}
