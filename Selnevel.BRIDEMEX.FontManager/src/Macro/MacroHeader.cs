/*
 * Parses the fixed 517-byte header at the start of a macro file into read-only properties. The
 * offsets are chained constants, each field starting where the previous one ends. TryParse reads
 * the fields in layout order through DataBlock helpers and turns argument or state errors,
 * including impossible dates, into a false result. Strings are zero-terminated ASCII inside a
 * fixed width, and timestamps use a 9-byte record. MacroBase then uses the data offset, size,
 * keyword, color byte and titles.
 */
namespace Selnevel.BRIDEMEX.FontManager.Macro
{
    using System;
    using ResourceManagement.Commons.File;

    internal class MacroHeader : DataBlock
    {
        /// <summary>
        /// The first two fields are 4-byte values, so the data size sits at 4 and the keyword at 8.
        /// </summary>
        public const int Offset_FmDataOffset = 0;

        public const int Offset_FmDataSize = 4;

        public const int Offset_FmKeyWord = 8;

        public const int Length_FmKeyWord = 6;

        /// <summary>
        /// Each offset is the previous offset plus that field's width: the 6-byte keyword ends at
        /// 14, the 1-byte version puts the driver name at 15, and its 32 bytes put SpecVersion at
        /// 47.
        /// </summary>
        public const int Offset_FmVersion = Offset_FmKeyWord + Length_FmKeyWord;

        public const int Offset_DriverName = Offset_FmVersion + 1;

        public const int Length_DriverName = 32;

        public const int Offset_SpecVersion = Offset_DriverName + Length_DriverName;

        /// <summary>
        /// The 2-byte fields from here through ExtPrinterMemory fall at 49, 51, 53, 55, 57 and 59,
        /// so LipsMode lands at 61.
        /// </summary>
        public const int Offset_DriverVersion = Offset_SpecVersion + 2;

        public const int Offset_PrinterID = Offset_DriverVersion + 2;

        public const int Offset_FontCard1 = Offset_PrinterID + 2;

        public const int Offset_FontCard2 = Offset_FontCard1 + 2;

        public const int Offset_PrinterMemory = Offset_FontCard2 + 2;

        public const int Offset_ExtPrinterMemory = Offset_PrinterMemory + 2;

        public const int Offset_LipsMode = Offset_ExtPrinterMemory + 2;

        /// <summary>
        /// Color is a single byte at 62; MacroBase treats only the value 1 as color.
        /// </summary>
        public const int Offset_Color = Offset_LipsMode + 1;

        public const int Offset_Matching = Offset_Color + 1;

        public const int Offset_PhysicalPaperSize = Offset_Matching + 1;

        public const int Offset_LogicalPaperSize = Offset_PhysicalPaperSize + 2;

        public const int Offset_PaperOrient = Offset_LogicalPaperSize + 2;

        public const int Offset_Resolution = Offset_PaperOrient + 1;

        public const int Offset_GDIResolution = Offset_Resolution + 2;

        public const int Offset_VectorUnit = Offset_GDIResolution + 2;

        public const int Offset_OSVersion = Offset_VectorUnit + 2;

        public const int Offset_TextImageResolution = Offset_OSVersion + 2;

        public const int Offset_KAKUDAI = Offset_TextImageResolution + 2;

        /// <summary>
        /// KAKUDAI is 4 bytes wide (79 to 82), so CharCode sits at 83.
        /// </summary>
        public const int Offset_CharCode = Offset_KAKUDAI + 4;

        public const int Offset_ImageMode = Offset_CharCode + 1;

        public const int Offset_Unuse = Offset_ImageMode + 1;

        /// <summary>
        /// Unuse takes 8 bytes from 85, which places MakeTime at 93.
        /// </summary>
        public const int Offset_MakeTime = Offset_Unuse + 8;

        /// <summary>
        /// Each timestamp takes 9 bytes, the span GetDateTime reads (+0 to +8), so UpdateTime
        /// starts at 102 and Title at 111.
        /// </summary>
        public const int Offset_UpdateTime = Offset_MakeTime + 9;

        public const int Offset_Title = Offset_UpdateTime + 9;

        public const int Length_Title = 64;

        /// <summary>
        /// Title and SubTitle are 64 bytes each, so SubTitle starts at 175, Name at 239 and Comment
        /// at 259.
        /// </summary>
        public const int Offset_SubTitle = Offset_Title + Length_Title;

        public const int Length_SubTitle = 64;

        public const int Offset_Name = Offset_SubTitle + Length_SubTitle;

        public const int Length_Name = 20;

        public const int Offset_Comment = Offset_Name + Length_Name;

        public const int Length_Comment = 120;

        /// <summary>
        /// The 120-byte comment ends at 378, so the one-byte fields OverlayType, Cpu, OSType and
        /// Reserved1c fill 379 to 382.
        /// </summary>
        public const int Offset_OverlayType = Offset_Comment + Length_Comment;

        public const int Offset_Cpu = Offset_OverlayType + 1;

        public const int Offset_OSType = Offset_Cpu + 1;

        public const int Offset_Reserved1c = Offset_OSType + 1;

        public const int Offset_PaperWidth = Offset_Reserved1c + 1;

        /// <summary>
        /// PaperWidth at 383 and PaperHeight at 385 take 2 bytes each, which puts BoardMakerID at
        /// 387 and Reserved at 389.
        /// </summary>
        public const int Offset_PaperHeight = Offset_PaperWidth + 2;

        public const int Offset_BoardMakerID = Offset_PaperHeight + 2;

        public const int Offset_Reserved = Offset_BoardMakerID + 2;

        /// <summary>
        /// 389 plus the 128 reserved bytes gives 517, the same value as MacroBase.MinLength.
        /// </summary>
        public const int HeaderSize = Offset_Reserved + 128;

        /// <summary>
        /// Together with FmDataSize, this marks the data range that MacroBase checks against the
        /// file length and sends for Selnevel files.
        /// </summary>
        public uint FmDataOffset { get; private set; }

        public uint FmDataSize { get; private set; }

        public string FmKeyWord { get; private set; }

        public byte FmVersion { get; private set; }

        public string DriverName { get; private set; }

        public ushort SpecVersion { get; private set; }

        public ushort DriverVersion { get; private set; }

        public ushort PrinterID { get; private set; }

        public ushort FontCard1 { get; private set; }

        public ushort FontCard2 { get; private set; }

        public ushort PrinterMemory { get; private set; }

        public ushort ExtPrinterMemory { get; private set; }

        public byte LipsMode { get; private set; }

        public byte Color { get; private set; }

        public byte Matching { get; private set; }

        public ushort PhysicalPaperSize { get; private set; }

        public ushort LogicalPaperSize { get; private set; }

        public byte PaperOrient { get; private set; }

        public ushort Resolution { get; private set; }

        public ushort GDIResolution { get; private set; }

        public ushort VectorUnit { get; private set; }

        public ushort OSVersion { get; private set; }

        public ushort TextImageResolution { get; private set; }

        public uint KAKUDAI { get; private set; }

        public byte CharCode { get; private set; }

        public byte ImageMode { get; private set; }

        public byte[] Unuse { get; private set; }

        public DateTime MakeTime { get; private set; }

        public DateTime UpdateTime { get; private set; }

        public string Title { get; private set; }

        public string SubTitle { get; private set; }

        public string Name { get; private set; }

        public string Comment { get; private set; }

        public byte OverlayType { get; private set; }

        public byte Cpu { get; private set; }

        public byte OSType { get; private set; }

        public byte Reserved1c { get; private set; }

        public ushort PaperWidth { get; private set; }

        public ushort PaperHeight { get; private set; }

        public short BoardMakerID { get; private set; }

        public byte[] Reserved { get; private set; }

        /// <summary>
        /// Reads a 2-byte value through GetUShort and passes it through ToggleEndian; every ushort
        /// field in TryParse and the year in GetDateTime go through here.
        /// </summary>
        private static ushort GetUShortLE(byte[] data, uint offset)
        {
            return ToggleEndian(GetUShort(data, offset));
        }

        /// <summary>
        /// Signed counterpart of GetUShortLE; only BoardMakerID is read this way.
        /// </summary>
        private static short GetShortLE(byte[] data, uint offset)
        {
            return ToggleEndian(GetShort(data, offset));
        }

        /// <summary>
        /// Scans at most length bytes for the first zero byte and decodes only the bytes before it
        /// as ASCII: "ABC" followed by a zero gives "ABC", and 64 non-zero bytes give all 64
        /// characters.
        /// </summary>
        private static string GetString(byte[] data, uint offset, uint length)
        {
            uint len;

            for (len = 0; len < length; ++len)
            {
                if (data[offset + len] == 0)
                {
                    break;
                }
            }

            return BlockToString(data, offset, len, System.Text.Encoding.ASCII);
        }

        /// <summary>
        /// On success every field read below is set and true is returned. On an ArgumentException
        /// (including the ArgumentOutOfRangeException an impossible date raises) or an
        /// InvalidOperationException, header becomes null and false is returned.
        /// </summary>
        public static bool TryParse(byte[] data, out MacroHeader header)
        {
            try
            {
                header = new MacroHeader();

                header.FmDataOffset = GetULongLE(data, Offset_FmDataOffset);
                header.FmDataSize = GetULongLE(data, Offset_FmDataSize);
                header.FmKeyWord = GetString(data, Offset_FmKeyWord, Length_FmKeyWord);
                header.FmVersion = GetByte(data, Offset_FmVersion);
                header.DriverName = GetString(data, Offset_DriverName, Length_DriverName);
                header.SpecVersion = GetUShortLE(data, Offset_SpecVersion);
                header.DriverVersion = GetUShortLE(data, Offset_DriverVersion);
                header.PrinterID = GetUShortLE(data, Offset_PrinterID);
                header.FontCard1 = GetUShortLE(data, Offset_FontCard1);
                header.FontCard2 = GetUShortLE(data, Offset_FontCard2);
                header.PrinterMemory = GetUShortLE(data, Offset_PrinterMemory);
                header.ExtPrinterMemory = GetUShortLE(data, Offset_ExtPrinterMemory);
                header.LipsMode = GetByte(data, Offset_LipsMode);
                header.Color = GetByte(data, Offset_Color);
                header.Matching = GetByte(data, Offset_Matching);
                header.PhysicalPaperSize = GetUShortLE(data, Offset_PhysicalPaperSize);
                header.LogicalPaperSize = GetUShortLE(data, Offset_LogicalPaperSize);
                header.PaperOrient = GetByte(data, Offset_PaperOrient);
                header.Resolution = GetUShortLE(data, Offset_Resolution);
                header.GDIResolution = GetUShortLE(data, Offset_GDIResolution);
                header.VectorUnit = GetUShortLE(data, Offset_VectorUnit);
                header.OSVersion = GetUShortLE(data, Offset_OSVersion);
                header.TextImageResolution = GetUShortLE(data, Offset_TextImageResolution);
                header.KAKUDAI = GetULongLE(data, Offset_KAKUDAI);
                header.CharCode = GetByte(data, Offset_CharCode);
                header.ImageMode = GetByte(data, Offset_ImageMode);
                header.MakeTime = GetDateTime(data, Offset_MakeTime);
                header.UpdateTime = GetDateTime(data, Offset_UpdateTime);
                header.Title = GetString(data, Offset_Title, Length_Title);
                header.SubTitle = GetString(data, Offset_SubTitle, Length_SubTitle);
                header.Name = GetString(data, Offset_Name, Length_Name);
                header.Comment = GetString(data, Offset_Comment, Length_Comment);
                header.OverlayType = GetByte(data, Offset_OverlayType);
                header.Cpu = GetByte(data, Offset_Cpu);
                header.OSType = GetByte(data, Offset_OSType);
                header.PaperWidth = GetUShortLE(data, Offset_PaperWidth);
                header.PaperHeight = GetUShortLE(data, Offset_PaperHeight);
                header.BoardMakerID = GetShortLE(data, Offset_BoardMakerID);

                return true;
            }
            catch (ArgumentException)
            {
                header = null;

                return false;
            }
            catch (InvalidOperationException)
            {
                header = null;

                return false;
            }
        }

        public bool IsSelnevel
        {
            get
            {
                // The match ignores case, so "SELNEVEL" in the keyword also counts.
                return "selnevel".Equals(FmKeyWord, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Reads a 9-byte record: a 2-byte year, then month and day bytes, a skipped byte at +4,
        /// and hour, minute, second and millisecond bytes at +5 to +8.
        /// </summary>
        private static DateTime GetDateTime(byte[] data, uint offset)
        {
            int year = GetUShortLE(data, offset + 0);
            int month = GetByte(data, offset + 2);
            int day = GetByte(data, offset + 3);
            int hour = GetByte(data, offset + 5);
            int minutes = GetByte(data, offset + 6);
            int seconds = GetByte(data, offset + 7);
            // A single byte holds the milliseconds, so only 0 to 255 of DateTime's 0 to 999 range
            // can appear.
            int miliseconds = GetByte(data, offset + 8);

            // A nonzero year with an impossible part, such as month 0 or 13, makes the DateTime
            // constructor throw ArgumentOutOfRangeException, which TryParse turns into a false
            // result.
            if (year != 0)
            {
                return new DateTime(year, month, day, hour, minutes, seconds, miliseconds);
            }

            // A zero year maps to new DateTime(1, 1, 1), equal to DateTime.MinValue, whatever the
            // other bytes hold.
            return new DateTime(1, 1, 1);
        }
    }
}
