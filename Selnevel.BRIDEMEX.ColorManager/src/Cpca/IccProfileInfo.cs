/*
 * Plain data holder for one ICC profile's details, with enums for class, color space, use and
 * resource characteristic. ToString renders the fields as labelled lines using localized labels
 * from Program.X. Str2ProfileUse turns a use name back into the ProfileUse enum, accepting any
 * letter case.
 */
using System;
using System.Linq;
using System.Text;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    internal class IccProfileInfo
    {

        /// <summary>
        /// Values after Error are numbered implicitly, so InputDevice is 1 and NemedColor is 7;
        /// inserting a member would shift every later value.
        /// </summary>
        public enum ProfileClass
        {
            Error = 0,          // ゼロ値は存在しない。通信エラー等を示す。
            InputDevice,        // 入力
            DisplayDevice,      // 表示
            OutputDevice,       // 印刷
            DeviceLink,         // 変換
            ColorSpace,         // カラースペース
            Abstract,           // アブストラクト
            NemedColor          // Named Color
        }

        /// <summary>
        /// Implicit numbering gives XYZ 1, Lab 2, RGB 3 and CMYK 4.
        /// </summary>
        public enum ProfileColorSpace
        {
            Error = 0,        // ゼロ値は存在しない。通信エラー等を示す。
            XYZ,        // XYZ
            Lab,        // Lab
            RGB,        // RGB
            CMYK,       // CMYK

        }

        public enum ProfileUse
        {
            Destination = 3,    // セット可能
            SpotColor = 4,      // 参照のみ
            Source = 5,         // セット可能
            DeviceLink = 6      // 参照のみ
        }


        public string FileName
        {
            // Keeps the text after the last slash or backslash. For example, "a/b\\c.icc" gives
            // "c.icc", a name without separators comes back unchanged, and a trailing separator
            // gives an empty string.
            get { return InnerFileName.Split( '/', '\\' ).Last(); }
        }

        public UInt32 Handle { get; set; }

        public string Name { get; set; }

        public string GroupName { get; set; }

        public string ManufacturerName { get; set; }

        public ProfileClass Class { get; set; }

        public ProfileColorSpace ColorSpace { get; set; }

        public ProfileUse Use { get; set; }

        public string InnerFileName { get; set; }

        public string Copyright { get; set; }

        public ResourceCharacteristics Characteristics { get; set; }

        public string Version { get; set; }

        public enum ResourceCharacteristics
        {
            Unknown = 1, // 不明
            Resident = 2, // 予め内部に登録されているリソース
            Dwonloaded = 3 // 設定により登録されたリソース
        }

        /// <summary>
        /// Prepends "profile." to the key before passing it to Program.X, so X("name") looks up
        /// "profile.name".
        /// </summary>
        private static string X( string key )
        {
            return Program.X( "profile." + key );
        }

        /// <summary>
        /// The name line has no indent, and every following line is indented by two spaces. The
        /// last line has no trailing newline. Enum properties print by member name, or as the
        /// number when the value is not defined.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append( X( "name" ) + " = " + this.Name + "\n" );
            result.Append( "  " + X( "manufacturer" ) + " = " + this.ManufacturerName + "\n" );
            result.Append( "  " + X( "copyright" ) + " = " + this.Copyright + "\n" );
            result.Append( "  " + X( "version" ) + " = " + this.Version + "\n" );
            result.Append( string.Format( "  {0} = {1}\n", X( "class" ), this.Class ) );
            result.Append( string.Format( "  {0} = {1}\n", X( "colorspace" ), this.ColorSpace ) );
            result.Append( "  " + X( "filename" ) + " = " + this.InnerFileName + "\n" );
            result.Append( string.Format( "  {0} = {1}", X( "usage" ), this.Use ) );
            return result.ToString();
        }

        static public ProfileUse Str2ProfileUse( string use )
        {
            // Compares in lower case, so "SpotColor", "SPOTCOLOR" and "spotcolor" all give
            // SpotColor (4). The enum names that ToString prints are accepted back. A null
            // argument throws NullReferenceException here.
            switch ( use.ToLowerInvariant() )
            {
                case "destination" : return ProfileUse.Destination;
                case "spotcolor" : return ProfileUse.SpotColor;
                case "source" : return ProfileUse.Source;
                case "devicelink" : return ProfileUse.DeviceLink;

                // Any other text throws ArgumentOutOfRangeException carrying the original input in
                // its text.
                default : throw new ArgumentOutOfRangeException( "unknown use: '" + use + "'" );
            }
        }

    }
}
