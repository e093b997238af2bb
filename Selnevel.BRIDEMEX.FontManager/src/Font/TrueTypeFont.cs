using System;
using System.IO;
using System.Text;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.File;

namespace Selnevel.BRIDEMEX.FontManager.Font
{
    /// <summary>
    /// A TrueType font file (.ttf). Its full name (name table, name ID 4, else the family name
    /// ID 1) names it on the printer; the font data goes to the printer as the file holds it.
    /// </summary>
    public class TrueTypeFont : FontBase
    {
        private const uint TrueTypeVersion = 0x00010000;
        private const uint AppleTrueTypeVersion = 0x74727565; // "true"

        public override string FontTypeName => "TrueType font";

        public override string Extension => ".ttf";

        public override byte[] GetDownloadableData()
        {
            return File.ReadAllBytes(Filename);
        }

        public override bool Validate()
        {
            var data = File.ReadAllBytes(Filename);
            try
            {
                var version = DataBlock.GetULong(data, 0);
                if (version != TrueTypeVersion && version != AppleTrueTypeVersion)
                    return false;
                // Table records of 16 bytes (tag, checksum, offset, length) follow the 12-byte offset table.
                for (uint i = 0, count = DataBlock.GetUShort(data, 4); i < count; i++)
                {
                    var record = 12 + i * 16;
                    if (DataBlock.BlockToString(data, record, 4) == "name")
                    {
                        FontName = ReadName(data, DataBlock.GetULong(data, record + 8));
                        return !string.IsNullOrEmpty(FontName);
                    }
                }
                return false;
            }
            catch (InvalidOperationException)
            {
                // A table or record past the end of the file.
                return false;
            }
        }

        /// <summary>
        /// Name records of 12 bytes (platform, encoding, language, name ID, length, offset) follow
        /// the table's format, count and string offset; Unicode and Windows names are UTF-16BE.
        /// </summary>
        private static string ReadName(byte[] data, uint table)
        {
            uint count = DataBlock.GetUShort(data, table + 2);
            uint strings = table + DataBlock.GetUShort(data, table + 4);
            string family = null;
            for (uint i = 0; i < count; i++)
            {
                var record = table + 6 + i * 12;
                var platform = DataBlock.GetUShort(data, record);
                var nameId = DataBlock.GetUShort(data, record + 6);
                if (nameId != 4 && nameId != 1)
                    continue;
                var bytes = DataBlock.GetBytes(data, strings + DataBlock.GetUShort(data, record + 10), DataBlock.GetUShort(data, record + 8));
                var name = (platform == 0 || platform == 3 ? Encoding.BigEndianUnicode : Encoding.ASCII).GetString(bytes);
                if (nameId == 4)
                    return name;
                family = family ?? name;
            }
            return family;
        }
    }
}
