/*
 * Reads a segmented .pfb font file from disk, checks its structure and produces a byte stream with
 * the segment headers removed. Both public methods walk the same chain of segment headers through
 * the nested FontHeader.TryParse. Each header sits right after the previous header's six bytes and
 * its payload. Each method rereads the file at Filename on every call.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.File;

namespace Selnevel.BRIDEMEX.FontManager.Font
{
    public class PSType1Font : FontBase
    {
        public override string FontTypeName => "PostScript Type1 font";

        public override string Extension => ".pfb";

        /// <summary>
        /// Concatenates the payloads of the first three segments without checking their ids; for
        /// example, sizes 10, 20 and 30 put the headers at offsets 0, 16 and 42 and yield 60 bytes.
        /// </summary>
        public override byte[] GetDownloadableData()
        {
            var data = File.ReadAllBytes(Filename);
            if (!FontHeader.TryParse(data, 0, out var header1))
                throw new InvalidDataException("Invalid font segment header.");
            var offsetH2 = FontHeader.FontHeaderSize + header1.Size;
            if (!FontHeader.TryParse(data, offsetH2, out var header2))
                throw new InvalidDataException("Invalid font segment header.");
            var offsetH3 = offsetH2 + FontHeader.FontHeaderSize + header2.Size;
            if (!FontHeader.TryParse(data, offsetH3, out var header3))
                throw new InvalidDataException("Invalid font segment header.");

            var downloadableData = new byte[header1.Size + header2.Size + header3.Size];
            Array.Copy(data, FontHeader.FontHeaderSize, downloadableData, 0, header1.Size);
            Array.Copy(data, offsetH2 + FontHeader.FontHeaderSize, downloadableData, header1.Size, header2.Size);
            Array.Copy(data, offsetH3 + FontHeader.FontHeaderSize, downloadableData, header1.Size + header2.Size,
                header3.Size);

            return downloadableData;
        }

        /// <summary>
        /// Expects a text segment, a binary segment, a text segment and an end marker, in that
        /// order; the binary segment's content is not inspected.
        /// </summary>
        public override bool Validate()
        {
            var data = File.ReadAllBytes(Filename);

            if (!FontHeader.TryParse(data, 0, out var header1) || header1.HeaderId != 0x8001)
                return false;

            var content1 = DataBlock.BlockToString(data, FontHeader.FontHeaderSize, header1.Size);
            if (!content1.StartsWith("%!PS-AdobeFont"))
                return false;

            var m = RegexFontName.Match(content1);
            if (!m.Success || !m.Groups[1].Value.EndsWith(" def"))
                return false;

            // Drops the trailing " def": "/FontName /Helvetica def" captures "Helvetica def" and
            // stores "Helvetica". This runs before the later segment checks, so FontName can be
            // set even when the method returns false.
            FontName = m.Groups[1].Value.Substring(0, m.Groups[1].Value.Length - 4);

            var offsetH2 = FontHeader.FontHeaderSize + header1.Size;
            if (!FontHeader.TryParse(data, offsetH2, out var header2) || header2.HeaderId != 0x8002)
                return false;

            var offsetH3 = offsetH2 + FontHeader.FontHeaderSize + header2.Size;
            if (!FontHeader.TryParse(data, offsetH3, out var header3) || header3.HeaderId != 0x8001)
                return false;

            var content2 = DataBlock.BlockToString(data, offsetH3 + FontHeader.FontHeaderSize, header3.Size);
            if (!content2.Contains("cleartomark"))
                return false;

            // The end marker must follow the third segment directly; TryParse gives an 0x8003
            // header size zero and reads only its two id bytes.
            var offsetH4 = offsetH3 + FontHeader.FontHeaderSize + header3.Size;
            if (!FontHeader.TryParse(data, offsetH4, out var header4) || header4.HeaderId != 0x8003 ||
                header4.Size != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Captures everything after "/FontName /" up to a carriage return or line feed.
        /// </summary>
        private readonly Regex RegexFontName = new Regex(@"\/FontName \/([^\r\n]+)", RegexOptions.Compiled);

        /// <summary>
        /// A segment header is two id bytes followed by a four-byte length field, six bytes in all.
        /// </summary>
        public class FontHeader
        {
            public const int FontHeaderSize = 6;
            public ushort HeaderId { get; private set; }
            public uint Size { get; private set; }

            /// <summary>
            /// Returns false with a null header when too few bytes remain at offset or the declared
            /// size would run past the end of data. The long casts keep offset plus header size
            /// from wrapping for offsets near uint.MaxValue.
            /// </summary>
            public static bool TryParse(byte[] data, uint offset, out FontHeader header)
            {
                if (data.Length < (long)offset + 2)
                {
                    header = null;
                    return false;
                }

                var id = DataBlock.GetUShort(data, offset);
                // An end marker carries no size field, so it is accepted with only two bytes
                // available.
                if (id == 0x8003)
                {
                    header = new FontHeader {HeaderId = id, Size = 0};
                    return true;
                }

                if (data.Length < (long)offset + FontHeaderSize)
                {
                    header = null;
                    return false;
                }

                var size = DataBlock.GetULongLE(data, offset + 2);
                // Rejects a payload that would not fit after its header: with 100 bytes and offset
                // 0, a size of 94 passes but 95 fails.
                if (size > data.Length - (long)offset - FontHeaderSize)
                {
                    header = null;
                    return false;
                }

                header = new FontHeader {HeaderId = id, Size = size};
                return true;
            }
        }
    }
}
