/*
 * Base for macro files: the factory sets the path, Validate reads the file and parses its header,
 * and GetDownloadableData re-reads the file and puts a PCL external-macro header, built from the
 * parsed title and subtitle, in front of the chosen bytes. Subclasses only name the type and
 * extension.
 */
namespace Selnevel.BRIDEMEX.FontManager.Macro
{
    using System.IO;
    using ResourceManagement.Commons.File;

    /// <summary>
    /// マクロファイル基底クラス
    /// </summary>
    public abstract class MacroBase
    {
        /// <summary>
        /// マクロファイルの最小サイズ
        /// </summary>
        private const int MinLength = 517;

        public abstract string MacroTypeName { get; }

        public string Filename { get; private set; }

        public string MacroTitle { get; set; }

        public string MacroSubtitle { get; set; }

        public abstract string Extension { get; }

        private MacroHeader Header { get; set; }

        internal MacroBase WithFilename(string filename)
        {
            Filename = filename;

            return this;
        }

        public virtual bool Validate()
        {
            var data = File.ReadAllBytes(Filename);

            return Validate(data);
        }

        public bool IsSelnevel
        {
            get
            {
                return Header.IsSelnevel;
            }
        }

        public bool IsColor
        {
            get
            {
                return Header.Color == 0x01;
            }
        }

        /// <summary>
        /// MinLength equals MacroHeader.HeaderSize (517), so header parsing stays inside the array
        /// for any file that passes this check.
        /// </summary>
        private bool Validate(byte[] data)
        {
            if (data.Length < MinLength)
            {
                return false;
            }

            MacroHeader header;
            if (!MacroHeader.TryParse(data, out header))
            {
                return false;
            }

            // Header is only set here. IsSelnevel, IsColor and GetDownloadableData need a
            // successful Validate first.
            Header = header;
            MacroTitle = Header.Title;
            MacroSubtitle = Header.SubTitle;

            // The declared data range must fit in the file: with FmDataOffset 600 and FmDataSize
            // 1000 the file needs at least 1600 bytes, so a 1599-byte file fails.
            return data.Length >= (Header.FmDataOffset + Header.FmDataSize);
        }

        public virtual byte[] GetDownloadableData()
        {
            var data = File.ReadAllBytes(Filename);
            // A Selnevel file sends only its declared data range. Any other file is sent whole,
            // from byte 0.
            var offset = IsSelnevel ? (int)Header.FmDataOffset : 0;
            var count = IsSelnevel ? (int)Header.FmDataSize : data.Length;

            // The result is the 264-byte header from PCLExternalMacrosHeader followed by count
            // bytes from offset, so a 1000-byte Selnevel range yields 1264 bytes.
            var header = new PCLExternalMacrosHeader(MacroTitle, MacroSubtitle);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(header.GetBytes());
                writer.Write(data, offset, count);
                stream.Seek(0, SeekOrigin.Begin);

                return stream.ToArray();
            }
        }
    }
}
