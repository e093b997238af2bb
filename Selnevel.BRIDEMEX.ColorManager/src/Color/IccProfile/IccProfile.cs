using Selnevel.BRIDEMEX.ColorManager.Cpca;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;

namespace Selnevel.BRIDEMEX.ColorManager.Color.IccProfile
{
    /// <summary>
    /// ICCプロファイル
    /// </summary>
    internal class IccProfile
    {
        /// <summary>
        /// データ空間
        /// </summary>
        public enum ProfileColorSpace
        {
            /// <summary>CIE XYZ</summary>
            XYZ,
            /// <summary>CIE Lab</summary>
            Lab,
            /// <summary>CIE Luv</summary>
            CIELUV,
            /// <summary>
            /// YCbCr
            /// </summary>
            YCbCr,
            /// <summary>
            /// CIE Yxy
            /// </summary>
            CIEYxy,
            /// <summary>RGB</summary>
            RGB,
            /// <summary>GRAY</summary>
            Gray,
            /// <summary>HSV</summary>
            HSV,
            /// <summary>HLS</summary>
            HLS,
            /// <summary>CMYK</summary>
            CMYK,
            /// <summary>CMY</summary>
            CMY,
            /// <summary>2-Colour</summary>
            _2_Colour,
            /// <summary>3-Colour</summary>
            _3_Colour,
            /// <summary>4-Colour</summary>
            _4_Colour,
            /// <summary>5-Colour</summary>
            _5_Colour,
            /// <summary>6-Colour</summary>
            _6_Colour,
            /// <summary>7-Colour</summary>
            _7_Colour,
            /// <summary>8-Colour</summary>
            _8_Colour,
            /// <summary>9-Colour</summary>
            _9_Colour,
            /// <summary>10-Colour</summary>
            _10_Colour,
            /// <summary>11-Colour</summary>
            _11_Colour,
            /// <summary>12-Colour</summary>
            _12_Colour,
            /// <summary>13-Colour</summary>
            _13_Colour,
            /// <summary>14-Colour</summary>
            _14_Colour,
            /// <summary>15-Colour</summary>
            _15_Colour,
            /// <summary>不明</summary>
            None,
        }

        /// <summary>
        /// Maps this class's colour spaces to IccProfileInfo ones for D_ColorSpace; only XYZ, Lab,
        /// RGB and CMYK have entries, so a Gray or 6-colour profile, for example, reports Error
        /// there.
        /// </summary>
        public static IDictionary<ProfileColorSpace, IccProfileInfo.ProfileColorSpace> ColorSpace2ColorSpace = new Dictionary<ProfileColorSpace, IccProfileInfo.ProfileColorSpace>()
        {
            { ProfileColorSpace.XYZ,  IccProfileInfo.ProfileColorSpace.XYZ},
            { ProfileColorSpace.Lab,  IccProfileInfo.ProfileColorSpace.Lab},
            { ProfileColorSpace.RGB,  IccProfileInfo.ProfileColorSpace.RGB},
            { ProfileColorSpace.CMYK,  IccProfileInfo.ProfileColorSpace.CMYK},
        };

        /// <summary>
        /// プロファイルクラス
        /// </summary>
        public enum ProfileClass
        {
            /// <summary>Input device</summary>
            InputDevice,
            /// <summary>Display device</summary>
            DisplayDevice,
            /// <summary>output device</summary>
            OutputDevice,
            /// <summary>Device-link</summary>
            DeviceLink,
            /// <summary>Color space conversion profile</summary>
            ColorSpace,
            /// <summary>Abstract profile</summary>
            Abstract,
            /// <summary>Named Color</summary>
            NemedColor,
            /// <summary>不明</summary>
            None,
        }

        /// <summary>
        /// Maps each ProfileClass except None to the IccProfileInfo class of the same name; None
        /// has no entry, so D_Class reports Error before a header is parsed or when the class field
        /// was zero.
        /// </summary>
        public static IDictionary<ProfileClass, IccProfileInfo.ProfileClass> ProfileClass2ProfileClass = new Dictionary<ProfileClass, IccProfileInfo.ProfileClass>()
        {
            { ProfileClass.InputDevice, IccProfileInfo.ProfileClass.InputDevice },
            { ProfileClass.DisplayDevice, IccProfileInfo.ProfileClass.DisplayDevice },
            { ProfileClass.OutputDevice, IccProfileInfo.ProfileClass.OutputDevice },
            { ProfileClass.DeviceLink, IccProfileInfo.ProfileClass.DeviceLink },
            { ProfileClass.ColorSpace, IccProfileInfo.ProfileClass.ColorSpace },
            { ProfileClass.Abstract, IccProfileInfo.ProfileClass.Abstract },
            { ProfileClass.NemedColor, IccProfileInfo.ProfileClass.NemedColor },
        };

        /// <summary>
        /// メーカー名文字列を返します。(プロファイル内に該当の文字列が無い場合は空文字列)
        /// </summary>
        public string Manufacturer => Header?.DeviceManufacture ?? "";

        /// <summary>
        /// プロファイルクラスを返します。
        /// </summary>
        public ProfileClass Class => Header?.ProfileDeviceClass ?? ProfileClass.None;

        /// <summary>
        /// データ空間を返します。
        /// </summary>
        public ProfileColorSpace ColorSpace => Header?.DataColourSpace ?? ProfileColorSpace.None;

        /// <summary>
        /// バージョンを取得します。
        /// </summary>
        public string Version => Header?.ProfileVersion ?? "";

        /// <summary>
        /// ファイル名を設定もしくは取得します。
        /// </summary>
        public string FullPath { get; set; }
        /// <summary>
        /// プロファイルの名称を設定取得します。
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// 著作権を設定もしくは取得します。
        /// </summary>
        public string Copyright { get; set; } = "";

        public IccProfileHeader Header { get; set; }

        /// <summary>
        /// Returns the current UTC time on every read, not a value stored in the profile.
        /// </summary>
        public DateTime D_TimeStamp => DateTime.UtcNow;
        public string D_GroupName => "NSRDL";

        public string D_ProfileName => Name;

        /// <summary>
        /// Looks up Class in ProfileClass2ProfileClass and returns Error for any class that has no
        /// entry.
        /// </summary>
        public IccProfileInfo.ProfileClass D_Class 
            => ProfileClass2ProfileClass.TryGetValue(Class, out var value) ? value
                    : IccProfileInfo.ProfileClass.Error;

        public IccProfileInfo.ProfileColorSpace D_ColorSpace 
            => ColorSpace2ColorSpace.TryGetValue(ColorSpace, out var value) ? value
                    : IccProfileInfo.ProfileColorSpace.Error; 

        /// <summary>
        /// Unlike the other header-based properties this has no null fallback, so a header must
        /// have been parsed before it is read.
        /// </summary>
        public DateTime D_CreatedTime => Header.CreateDate;

        public string D_Copyright => Copyright;

        /// <summary>
        /// Returns only the file name part of the path set by Import, e.g. C:\icc\a.icc gives
        /// a.icc.
        /// </summary>
        public string D_InnerFileName => Path.GetFileName(FullPath);

        public string D_Manufacturer => Manufacturer;

        private bool Import(byte[] data)
        {
            if (!IccProfileHeader.TryParse(data, out var header))
            {
                return false;
            }
            Header = header;

            if (!IccProfileTag.TryParse(data, out var tags))
            {
                return false;
            }
            // Indexing by desc and cprt cannot miss here, because IccProfileTag.TryParse returns
            // true only when both tags are present; a tag whose data type is not handled yields an
            // empty string.
            Name = tags["desc"].GetDataAsString(data);
            Copyright = tags["cprt"].GetDataAsString(data);
            return true;
        }

        /// <summary>
        /// ICCプロファイルを読み込みます。
        /// </summary>
        /// <param name="file">ICCプロファイルファイル</param>
        /// <returns>読み込みに成功すればtrue</returns>
        public bool Import(string file)
        {
            // FullPath is set before validation, so it holds the resolved path even when Import
            // returns false.
            FullPath = new FileInfo(file).FullName;

            // WPF opens the file first, and the bytes are only read and parsed if that succeeds.
            if (!Verify())
            {
                return false;
            }

            var data = File.ReadAllBytes(file);
            return Import(data);
        }

        /// <summary>
        /// Returns true when a WPF ColorContext can be built from the absolute file URI of
        /// FullPath; COM and file-not-found errors become false, and any other exception reaches
        /// the caller.
        /// </summary>
        private bool Verify()
        {
            try
            {
                new ColorContext(new Uri(FullPath));
                return true;
            }
            catch (COMException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Prefixes the key with "profile." and passes it to Program.X, which supplies the labels
        /// that ToString prints.
        /// </summary>
        private static string X(string key)
        {
            return Program.X("profile." + key);
        }

        /// <summary>
        /// ログ出力用
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Turns enum names into readable text, e.g. _10_Colour loses its leading underscore to
            // give 10_Colour and then 10 Colour; names without underscores stay unchanged.
            var cs = ColorSpace.ToString().TrimStart('_').Replace('_', ' ');
            var sb = new StringBuilder();
            // The name line starts flush left and every later line is indented by two spaces, with
            // no newline after the final colour space line.
            sb.Append(X("name") + " = " + Name + "\n");
            sb.Append("  " + X("manufacturer") + " = " + Manufacturer + "\n");
            sb.Append("  " + X("copyright") + " = " + Copyright + "\n");
            sb.Append("  " + X("version") + " = " + Version + "\n");
            sb.Append($"  {X("class")} = {Class}\n");
            sb.Append("  " + X("colorspace") + " = " + cs);
            return sb.ToString();
        }
    }
}
