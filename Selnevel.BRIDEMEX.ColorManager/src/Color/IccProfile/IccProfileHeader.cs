/*
 * Parses and validates the fixed 128-byte header at the start of an ICC profile byte array into
 * typed properties. TryParse reads fields through DataReader at the byte positions held in Offset.
 * It translates the class code, the colour space codes and the platform signature through lookup
 * dictionaries. Checks stop at the first failure, in this order: length, acsp signature, class,
 * data colour space, creation date and platform. The PCS code, the flags and the manufacturer,
 * model and creator codes never cause a failure. IccProfileTag uses HeaderLength to find the tag
 * table that follows.
 */
using Selnevel.BRIDEMEX.ResourceManagement.Commons.File;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.ColorManager.Color.IccProfile
{
    /// <summary>
    /// ICCプロファイルファイルのヘッダ
    /// （ICC.1:2004ｰ10 仕様4.2）
    /// </summary>
    internal class IccProfileHeader
    {
        /// <summary>
        /// Byte positions of header fields counted from the start of the profile, with the ICC type
        /// of each; each offset leaves room for the field before it, e.g. the 12-byte date at 24
        /// ends where the signature at 36 begins.
        /// </summary>
        private static class Offset
        {
            /// <summary>
            /// プロファイルのサイズ
            /// (uInt32Number)
            /// </summary>
            public const uint ProfileSize = 0;

            /// <summary>
            /// CMMプロファイル
            /// (uInt32Number)
            /// </summary>
            public const uint PreferredCmmType = 4;

            /// <summary>
            /// プロファイルのバージョン
            /// (uInt32Number)
            /// </summary>
            public const uint ProfileVersinNumber = 8;

            /// <summary>
            /// プロファイルデバイスクラス
            /// (uInt32Number)
            /// </summary>
            public const uint ProfileDeviceClass = 12;

            /// <summary>
            /// この装置が処理するデータの空間
            /// (uInt32Number)
            /// </summary>
            public const uint ProfileColorSpace = 16;

            /// <summary>
            /// PCS
            /// (uInt32Number)
            /// </summary>
            public const uint PCS = 20;

            /// <summary>
            /// プロファイルの作成日時
            /// (dateTimeNumber)
            /// </summary>
            public const uint CreateDate = 24;

            /// <summary>
            /// acspシグネチャ
            /// (uInt32Number)
            /// </summary>
            public const uint ProfileFileSignature = 36;

            /// <summary>
            /// この装置のプライマリプラットホームを表すシグネチャ
            /// (uInt32Number)
            /// </summary>
            public const uint PrimayPlatformSignature = 40;

            /// <summary>
            /// プロファイルのフラグ
            /// (uInt32Number)
            /// </summary>
            public const uint ProfileFlag = 44;

            /// <summary>
            /// この装置のデバイスメーカー
            /// (uInt32Number)
            /// </summary>
            public const uint DeviceManufacturer = 48;

            /// <summary>
            /// この装置のデバイスモデル
            /// (uInt32Number)
            /// </summary>
            public const uint DeviceModel = 52;

            /// <summary>
            /// この装置の属性
            /// (uInt64Number)
            /// </summary>
            public const uint DeviceAttribute = 56;

            /// <summary>
            /// レンダリング手法
            /// (uInt32Number)
            /// </summary>
            public const uint RenderingIntent = 64;

            /// <summary>
            /// PCSイルミナントのXYZ値
            /// (XYZNumber)
            /// </summary>
            public const uint NCIEXYZ = 68;

            /// <summary>
            /// プロファィルの作成者
            /// (uInt32Number)
            /// </summary>
            public const uint ProfileCreatorSignature = 80;

            /// <summary>
            /// プロファイルID
            /// (ICC.1:2004-10)
            /// </summary>
            public const uint ProfileId = 84;

            /// <summary>
            /// リザーブ
            /// </summary>
            public const uint Reserved = 100;

        }

        /// <summary>
        /// プロファイルのサイズ
        /// </summary>
        public uint ProfileSize { get; set; }

        /// <summary>
        /// CMMプロファイル
        /// </summary>
        public uint PreferredCmmType { get; set; }

        /// <summary>
        /// プロファイルバージョン
        /// </summary>
        public string ProfileVersion { get; set; }

        /// <summary>
        /// プロファイルクラス
        /// </summary>
        public IccProfile.ProfileClass ProfileDeviceClass { get; set; } = IccProfile.ProfileClass.None;

        /// <summary>
        /// 装置データのカラースペース
        /// </summary>
        public IccProfile.ProfileColorSpace DataColourSpace { get; set; } = IccProfile.ProfileColorSpace.None;

        /// <summary>
        /// PCS
        /// </summary>
        public IccProfile.ProfileColorSpace PCS { get; set; } =  IccProfile.ProfileColorSpace.None;

        /// <summary>
        /// プロファイルの作成日時
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// プラットホーム文字列
        /// </summary>
        public string PrimalyPlatform { get; set; }

        /// <summary>
        /// プロファイルフラグ：埋め込みプロファイルかどうか
        /// </summary>
        public bool ProfileFlagEmbedded { get; set; }

        /// <summary>
        /// プロファイルフラグ：独立使用可能かどうか
        /// </summary>
        public bool ProfileFlagIndepandent { get; set; }

        /// <summary>
        /// デバイスメーカー文字列（プロファイルに文字列が無い場合は空文字列）
        /// </summary>
        public string DeviceManufacture { get; set; }

        /// <summary>
        /// デバイスモデル文字列（プロファイルに文字列が無い場合は空文字列）
        /// </summary>
        public string DeviceModel { get; set; }

        /// <summary>
        /// プロファイル作成者文字列（プロファイルに文字列が無い場合は空文字列）
        /// </summary>
        public string ProfileCreator { get; set; }

        /// <summary>
        /// Minimum input size for TryParse and the position of the tag count that IccProfileTag
        /// reads; every field TryParse reads ends at or before byte 84, so this one length check
        /// keeps all header reads in bounds.
        /// </summary>
        public const uint HeaderLength = 128;
        /// <summary>
        /// Compared with the four bytes at offset 36; any other value rejects the data as an ICC
        /// profile.
        /// </summary>
        public const string ProfileFileSignagure = "acsp";

        /// <summary>
        /// Maps the class code at offset 12 to ProfileClass; Get4BytesString turns a class field of
        /// four zero bytes into an empty string, and the empty key lets such a field parse as None
        /// instead of failing.
        /// </summary>
        private static IDictionary<string, IccProfile.ProfileClass> Class2Class
            = new Dictionary<string, IccProfile.ProfileClass>()
            {
            { "scnr", IccProfile.ProfileClass.InputDevice},
            { "mntr", IccProfile.ProfileClass.DisplayDevice},
            { "prtr", IccProfile.ProfileClass.OutputDevice},
            { "link", IccProfile.ProfileClass.DeviceLink},
            { "spac", IccProfile.ProfileClass.ColorSpace},
            { "abst", IccProfile.ProfileClass.Abstract},
            { "nmcl", IccProfile.ProfileClass.NemedColor},
            { "", IccProfile.ProfileClass.None},
        };

        /// <summary>
        /// Maps colour space codes to ProfileColorSpace for both the data colour space and the PCS;
        /// codes are four characters, so shorter names carry trailing spaces that must match
        /// exactly, and the empty key accepts a zero field as None.
        /// </summary>
        private static IDictionary<string, IccProfile.ProfileColorSpace> ColorSpace2ColorSpace
            = new Dictionary<string, IccProfile.ProfileColorSpace>()
            {
            { "XYZ ", IccProfile.ProfileColorSpace.XYZ},
            { "Lab ", IccProfile.ProfileColorSpace.Lab},
            { "Luv ", IccProfile.ProfileColorSpace.CIELUV},
            { "YCbr", IccProfile.ProfileColorSpace.YCbCr},
            { "Yxy ", IccProfile.ProfileColorSpace.CIEYxy},
            { "RGB ", IccProfile.ProfileColorSpace.RGB},
            { "GRAY", IccProfile.ProfileColorSpace.Gray},
            { "HSV ", IccProfile.ProfileColorSpace.HSV},
            { "HLS ", IccProfile.ProfileColorSpace.HLS},
            { "CMYK", IccProfile.ProfileColorSpace.CMYK},
            { "CMY ", IccProfile.ProfileColorSpace.CMY},
            { "2CLR", IccProfile.ProfileColorSpace._2_Colour },
            { "3CLR", IccProfile.ProfileColorSpace._3_Colour },
            { "4CLR", IccProfile.ProfileColorSpace._4_Colour },
            { "5CLR", IccProfile.ProfileColorSpace._5_Colour },
            { "6CLR", IccProfile.ProfileColorSpace._6_Colour },
            { "7CLR", IccProfile.ProfileColorSpace._7_Colour },
            { "8CLR", IccProfile.ProfileColorSpace._8_Colour },
            { "9CLR", IccProfile.ProfileColorSpace._9_Colour },
            { "ACLR", IccProfile.ProfileColorSpace._10_Colour },
            { "BCLR", IccProfile.ProfileColorSpace._11_Colour },
            { "CCLR", IccProfile.ProfileColorSpace._12_Colour },
            { "DCLR", IccProfile.ProfileColorSpace._13_Colour },
            { "ECLR", IccProfile.ProfileColorSpace._14_Colour },
            { "FCLR", IccProfile.ProfileColorSpace._15_Colour },
            { "", IccProfile.ProfileColorSpace.None}
        };

        /// <summary>
        /// Maps the platform signature read at offset 40 to a display name; 0 is listed, so a
        /// profile with no platform passes, but any other unlisted value makes TryParse fail.
        /// </summary>
        private static IDictionary<uint, string> Signature2PrimaryPlatform
            = new Dictionary<uint, string>()
            {
            { 0x4150504C ,"Apple Computer, Inc." },
            { 0x4D534654 ,"Microsoft Corporation" },
            { 0x53474920 ,"Silicon Graphics, Inc."},
            { 0x53554E57 ,"Sun Microsystems, Inc."},
            { 0, "no primary platform"},
        };

        /// <summary>
        /// Returns false at the first failed check, but header is always a new instance and may be
        /// partly filled, so callers should use it only when the result is true.
        /// </summary>
        public static bool TryParse(byte[] data, out IccProfileHeader header)
        {
            header = new IccProfileHeader();
            // バイト数が足りなければ異常
            if (data == null
                || data.Length < HeaderLength)
            {
                return false;
            }

            // プロファイルファイルシグネチャ
            if (DataReader.BlockToString(data, Offset.ProfileFileSignature, 4) != ProfileFileSignagure)
            {
                // Checked before any field is decoded, so data without the signature is rejected
                // before any lookup.
                return false;
            }

            //　プロファイルサイズ
            header.ProfileSize = DataReader.GetULong(data, Offset.ProfileSize);

            // CMMプロファイル
            header.PreferredCmmType = DataReader.GetULong(data, Offset.PreferredCmmType);

            // バージョン設定
            header.ProfileVersion = ToProfileVersion(data[Offset.ProfileVersinNumber], data[Offset.ProfileVersinNumber + 1]);

            // プロファイルクラス
            if (Class2Class.TryGetValue(Get4BytesString(data, Offset.ProfileDeviceClass), out var pClass))
            {
                header.ProfileDeviceClass = pClass;
            }
            else
            {
                // Unknown class codes fail the parse; only the seven listed codes and a zero field
                // are accepted.
                return false;
            }

            // データカラースペース
            if (ColorSpace2ColorSpace.TryGetValue(Get4BytesString(data, Offset.ProfileColorSpace), out var rgb))
            {
                header.DataColourSpace = rgb;
            }
            else
            {
                return false;
            }


            // PCS設定
            if (ColorSpace2ColorSpace.TryGetValue(Get4BytesString(data, Offset.PCS), out var pcs))
            {
                // Unlike the data colour space, an unknown PCS code is not an error, and PCS then
                // keeps its default None.
                header.PCS = pcs;
            }

            // 作成日時
            try
            {
                // Reads six 16-bit fields as year, month, day, hour, minute and second; values
                // DateTime rejects, such as month 13, throw, and the catch turns that into a
                // failure.
                header.CreateDate = ToDateTime(data, Offset.CreateDate);
            }
            catch
            {
                return false;
            }

            // プライマリプラットホーム
            var platform = DataReader.GetULong(data, Offset.PrimayPlatformSignature);
            if (Signature2PrimaryPlatform.TryGetValue(platform, out var signature))
            {
                header.PrimalyPlatform = signature;
            }
            else
            {
                // An unlisted platform signature rejects the whole header.
                return false;
            }


            //プロファイルフラグ取得
            var flag = DataReader.GetULong(data, Offset.ProfileFlag);
            // Bit 0 set marks the profile as embedded, and bit 1 clear marks it as usable on its
            // own; e.g. flag 3 gives embedded true and independent false, while flag 0 gives false
            // and true.
            header.ProfileFlagEmbedded = ((flag & 0x00000001) != 0);
            header.ProfileFlagIndepandent = ((flag & 0x00000002) == 0);


            // デバイスメーカー
            header.DeviceManufacture = Get4BytesString(data, Offset.DeviceManufacturer);

            // デバイスモデル
            header.DeviceModel = Get4BytesString(data, Offset.DeviceModel);

            // プロファイル作成者
            header.ProfileCreator = Get4BytesString(data, Offset.ProfileCreatorSignature);

            // Manufacturer, model and creator are stored as raw four-character strings without any
            // lookup, or as empty strings when zero, so they never fail the parse.
            return true;
        }


        /// <summary>
        /// 直近4バイトの切り出し(値が0の場合は空文字列)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private static string Get4BytesString(byte[] data, uint offset)
        {
            // A 4-byte value of 0 means all four bytes are zero whatever byte order GetULong uses,
            // so an unset field becomes an empty string, which the lookup dictionaries map to
            // None.
            if (DataReader.GetULong(data, offset) == 0)
            {
                return "";
            }
            return DataReader.BlockToString(data, offset, 4);
        }

        /// <summary>
        /// uint16型６個(１２バイト)をDateTimeに変換
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private static DateTime ToDateTime(byte[] data, uint offset)
        {
            // Each component is a 16-bit value two bytes after the previous one; the DateTime
            // constructor throws ArgumentOutOfRangeException for an impossible date, which
            // TryParse catches.
            return new DateTime(
                DataReader.GetUShort(data, offset),
                DataReader.GetUShort(data, offset + 2),
                DataReader.GetUShort(data, offset + 4),
                DataReader.GetUShort(data, offset + 6),
                DataReader.GetUShort(data, offset + 8),
                DataReader.GetUShort(data, offset + 10));
        }

        /// <summary>
        /// BCD形式のバージョンを文字列に変換
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minorNbugfix"></param>
        /// <returns></returns>
        private static string ToProfileVersion(byte major, byte minorNbugfix)
        {
            byte minor = (byte)((minorNbugfix & 0xF0) >> 4);
            byte bugfix = (byte)(minorNbugfix & 0x0F);
            return $"{major}.{minor}.{bugfix}.0";
        }

    }
}
