/*
 * Maps the JSON reply to the device-info request onto a tree of nested classes, one class per JSON
 * object, each property bound to the key named in its JsonProperty. Nothing here computes or
 * validates anything: addresses, versions and sizes stay as the strings the device sent. A key the
 * reply omits leaves its property at its default: null for strings, objects, arrays and
 * dictionaries, false for bool and 0 for int. A missing "fax" therefore reads the same as false.
 * Apart from commandResult from ReplyParam there is no errcode field, and each JsonProperty string
 * must keep matching the device's key even if the C# name changes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// 装置情報要求レスポンスのエラーコード
    public class GetDeviceInfoReplyParam : ReplyParam
    {
        #region Constructors

        /// <summary>
        /// シリアル番号
        /// </summary>
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Bound to the "ipV4" object. Address and domain are plain strings that are not parsed,
        /// and an absent "ipV4" key leaves IpV4 null, so reading Address needs a null check first.
        /// </summary>
        public class IpV4Class
        {
            /// <summary>
            /// IPアドレス
            /// </summary>
            [JsonProperty("address")]
            public string Address { get; set; }

            /// <summary>
            /// DNSドメイン名
            /// </summary>
            [JsonProperty("domain")]
            public string Domain { get; set; }
        }

        /// <summary>
        /// IPv4情報
        /// </summary>
        [JsonProperty("ipV4")]
        public IpV4Class IpV4 { get; set; }

        /// <summary>
        /// Unlike IpV4Class, its "address" key holds an object with several kinds of address rather
        /// than one string, so a reply that sends a plain string there fails to deserialize.
        /// </summary>
        public class IpV6Class
        {
            /// <summary>
            /// Only stateLess is read as an array; linkLocal, manual and stateFull each take a
            /// single string, which is null when its key is absent.
            /// </summary>
            public class AddressClass
            {
                /// <summary>
                /// リンクローカルアドレス
                /// </summary>
                [JsonProperty("linkLocal")]
                public string LinkLocal { get; set; }

                /// <summary>
                /// ネットワークが提供するアドレス
                /// </summary>
                [JsonProperty("stateLess")]
                public string[] StateLess { get; set; }

                /// <summary>
                /// ユーザによって振られたアドレス
                /// </summary>
                [JsonProperty("manual")]
                public string Manual { get; set; }

                /// <summary>
                /// ユーザがサーバから受け取ったIPアドレス
                /// </summary>
                [JsonProperty("stateFull")]
                public string StateFull { get; set; }
            }

            /// <summary>
            /// IPv6アドレス
            /// </summary>
            [JsonProperty("address")]
            public AddressClass Address { get; set; }
            /// <summary>
            /// DNSドメイン名
            /// </summary>
            [JsonProperty("domain")]
            public string Domain { get; set; }
        }
        /// <summary>
        /// IPv6情報
        /// </summary>
        [JsonProperty("ipV6")]
        public IpV6Class IpV6 { get; set; }

        /// <summary>
        /// Used both for the top-level "deviceSpecId" and for basicStaticValues.deviceSpecId, and
        /// the two are read independently. The version is a string, so a text comparison orders
        /// "1.10" before "1.9".
        /// </summary>
        public class DeviceSpecIdClass
        {
            /// <summary>
            /// 機種ID
            /// </summary>
            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// 機種ID仕様バージョン
            /// </summary>
            [JsonProperty("version")]
            public string Version { get; set; }
        }

        /// <summary>
        /// 読み取り機種ID
        /// </summary>
        [JsonProperty("deviceSpecId")]
        public DeviceSpecIdClass DeviceSpecId { get; set; }

        /// <summary>
        /// 機器の品名
        /// </summary>
        [JsonProperty("productName")]
        public string ProductName { get; set; }

        /// <summary>
        /// 使用言語
        /// </summary>
        [JsonProperty("activeLanguage")]
        public IDictionary<string, string> ActiveLanguage { get; set; }

        /// <summary>
        /// 変更可能な使用言語
        /// </summary>
        [JsonProperty("selectableLanguage")]
        public IDictionary<string, string[]> SelectableLanguage { get; set; }

        /// <summary>
        /// パネルサイズ
        /// </summary>
        [JsonProperty("panelSize")]
        public IDictionary<string, int> PanelSize { get; set; }

        /// <summary>
        /// One {name, orientation} pair, reused for listOfSupportedPaperSize and for the
        /// listOfScanTo and listOfFax lists of the scan device, so a change here alters all three
        /// lists.
        /// </summary>
        public class NameAndOrientaionClass
        {
            /// <summary>
            /// 名称
            /// </summary>
            [JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// 紙と画像の関係
            /// </summary>
            [JsonProperty("orientation")]
            public string Orientation { get; set; }
        }

        /// <summary>
        /// サポートしている用紙サイズ
        /// </summary>
        [JsonProperty("listOfSupportedPaperSize")]
        public NameAndOrientaionClass[] SupportedPaperSize { get; set; }

        /// <summary>
        /// カラー対応
        /// </summary>
        [JsonProperty("color")]
        public bool Color { get; set; }

        /// <summary>
        /// 両面印刷対応
        /// </summary>
        [JsonProperty("duplex")]
        public bool Duplex { get; set; }

        /// <summary>
        /// コピー機能有無
        /// - true: あり
        /// - false: なし
        /// </summary>
        [JsonProperty("copy")]
        public bool Copy { get; set; }

        /// <summary>
        /// FAX機能有無
        /// - true: あり
        /// - false: なし
        /// </summary>
        [JsonProperty("fax")]
        public bool Fax { get; set; }

        /// <summary>
        /// Bound to "scanDevice". autoDocumentFeeder is a string rather than an enum, so values
        /// beyond those listed above are kept as sent; autoSizeDetection turns each key of its JSON
        /// object into a dictionary entry with a bool value.
        /// </summary>
        public class ScanDeviceClass
        {
            /// <summary>
            /// Keeps scan sizes and fax sizes in separate arrays, so a size listed for scanning
            /// says nothing about fax; either array is null when its key is missing.
            /// </summary>
            public class SupportedDocumentSizeClass
            {
                /// <summary>
                /// 読み取り可能サイズ
                /// </summary>
                [JsonProperty("listOfScanTo")]
                public NameAndOrientaionClass[] ListOfScanTo { get; set; }

                /// <summary>
                /// FAX送信原稿サイズ
                /// </summary>
                [JsonProperty("listOfFax")]
                public NameAndOrientaionClass[] ListOfFax { get; set; }
            }

            /// <summary>
            /// ADF有無
            ///  - yes
            ///  - none
            ///  - ardflip
            /// </summary>
            [JsonProperty("autoDocumentFeeder")]
            public string AutoDocumentFeeder { get; set; }

            /// <summary>
            /// 読み取り可能原稿サイズ
            /// </summary>
            [JsonProperty("supportedDocumentSize")]
            public SupportedDocumentSizeClass SupportedDocumentSize { get; set; }

            /// <summary>
            /// 自動原稿サイズ検知可能な部分
            /// </summary>
            [JsonProperty("autoSizeDetection")]
            public IDictionary<string, bool> AutoSizeDetection { get; set; }
        }
        /// <summary>
        /// 読み取りデバイス
        /// </summary>
        [JsonProperty("scanDevice")]
        public ScanDeviceClass ScanDevice { get; set; }           // 読み取りデバイス。classのため別途定義

        /// <summary>
        /// Capability entries sit in two places, the single Default object and the Compatible
        /// array, so a search for a capabilityId has to check Default and every Compatible element.
        /// </summary>
        public class DisplayCapabilitiesClass
        {
            /// <summary>
            /// Pairs a free-text description with an int capabilityId; absent keys give null and 0.
            /// </summary>
            public class CapabilityClass
            {
                /// <summary>
                /// 機能名称
                /// </summary>
                [JsonProperty("description")]
                public string Description { get; set; }

                /// <summary>
                /// コマンドで使用する機能のバージョン情報
                /// </summary>
                [JsonProperty("capabilityId")]
                public int CapabilityId { get; set; }
            }

            /// <summary>
            /// 標準サポート機能
            /// </summary>
            [JsonProperty("default")]
            public CapabilityClass Default { get; set; }

            /// <summary>
            /// 互換サポート機能
            /// </summary>
            [JsonProperty("compatible")]
            public CapabilityClass[] Compatible { get; set; }
        }
        /// <summary>
        /// タッチパネル機能
        /// </summary>
        [JsonProperty("displayCapabilities")]
        public DisplayCapabilitiesClass DisplayCapabilities { get; set; }

        /// <summary>
        /// Minimum and maximum font sizes are independent ints, and each reads as 0 when its key is
        /// absent.
        /// </summary>
        public class FontCapabilitiesClass
        {
            /// <summary>
            /// Each element pairs a numeric langId with its language name; the array's JSON key is
            /// "implementedLaguage" exactly as written.
            /// </summary>
            public class ImplementedLanguageClass
            {
                /// <summary>
                /// 言語番号
                /// </summary>
                [JsonProperty("langId")]
                public int LangId { get; set; }

                /// <summary>
                /// 言語名
                /// </summary>
                [JsonProperty("language")]
                public string Language { get; set; }
            }
            /// <summary>
            /// フォント最小サイズ
            /// </summary>
            [JsonProperty("minFontSize")]
            public int MinFontSize { get; set; }

            /// <summary>
            /// フォント最大サイズ
            /// </summary>
            [JsonProperty("maxFontSize")]
            public int MaxFontSize { get; set; }

            /// <summary>
            /// 実装されている言語
            /// </summary>
            [JsonProperty("implementedLaguage")]
            public ImplementedLanguageClass[] ImplementedLaguage { get; set; }
        }

        /// <summary>
        /// 実装フォント機能
        /// </summary>
        [JsonProperty("fontCapabilities")]
        public FontCapabilitiesClass FontCapabilities { get; set; }

        /// <summary>
        /// 単位ピクセルサイズ
        /// </summary>
        [JsonProperty("unitToInputSize")]
        public string UnitToInputSize { get; set; }

        /// <summary>
        /// インストール可否
        /// </summary>
        [JsonProperty("installable")]
        public bool[] Installable { get; set; }

        /// <summary>
        /// Holds two integer counts and one name from "addressBook"; a count reads as 0 when its
        /// key is missing, which cannot be told apart from a real zero.
        /// </summary>
        public class AddressBookClass
        {
            /// <summary>
            /// 一般セクション個数
            /// </summary>
            [JsonProperty("section1")]
            public int Section1 { get; set; }

            /// <summary>
            /// アプリ・デバイス設定
            /// </summary>
            [JsonProperty("section2")]
            public int Section2 { get; set; }

            /// <summary>
            /// セクション名称
            /// </summary>
            [JsonProperty("sectionName")]
            public string SectionName { get; set; }
        }

        /// <summary>
        /// アドレス帳使用状況
        /// </summary>
        [JsonProperty("addressBook")]
        public AddressBookClass AddressBook { get; set; }

        /// <summary>
        /// Repeats productName, serialNumber and deviceSpecId inside "basicStaticValues", alongside
        /// areaGroup and the key "SizeArea". These copies are read separately from the top-level
        /// fields of the same names and are not reconciled with them.
        /// </summary>
        public class BasicStaticValuesClass
        {
            /// <summary>機器の品名</summary>
            [JsonProperty("productName")]
            public string ProductName { get; set; }

            /// <summary>シリアル番号</summary>
            [JsonProperty("serialNumber")]
            public string SerialNumber { get; set; }

            /// <summary>読み取り機種ID</summary>
            [JsonProperty("deviceSpecId")]
            public DeviceSpecIdClass DeviceSpecId { get; set; }

            /// <summary>
            /// 出荷国地域コード
            /// </summary>
            [JsonProperty("areaGroup")]
            public string AreaGroup { get; set; }

            /// <summary>
            /// 装置サイズ
            /// </summary>
            [JsonProperty("SizeArea")]
            public string SizeArea { get; set; }
        }

        /// <summary>
        /// 機器情報
        /// </summary>
        [JsonProperty("basicStaticValues")]
        public BasicStaticValuesClass BasicStaticValues { get; set; }

        /// <summary>
        /// コードページの変更に向けた対応地域のタグ情報
        /// </summary>
        [JsonProperty("countryRegion")]
        public string CountryRegion { get; set; }

        /// <summary>
        /// Its color and duplex come from "printDevice" and are separate from the top-level color
        /// and duplex, so the reader must choose which pair to use; numberOfInputTray is 0 when
        /// absent.
        /// </summary>
        public class PrintDeviceClass
        {
            /// <summary>
            /// カラー対応
            /// </summary>
            [JsonProperty("color")]
            public bool Color { get; set; }

            /// <summary>
            /// 両面印刷対応
            /// </summary>
            [JsonProperty("duplex")]
            public bool Duplex { get; set; }

            /// <summary>
            /// トレイ数
            /// </summary>
            [JsonProperty("numberOfInputTray")]
            public int NumberOfInputTray { get; set; }

            /// <summary>
            /// 給紙トレイ有無
            /// </summary>
            [JsonProperty("isExistManualTray")]
            public bool IsExistManualTray { get; set; }
        }

        /// <summary>
        /// プリントデバイス
        /// </summary>
        [JsonProperty("printDevice")]
        public PrintDeviceClass PrintDevice { get; set; }

        /// <summary>
        /// Holds scan image modes as raw ints from listOfSupportedScanImageMode; the array is null
        /// when the key is absent and empty for an empty JSON array.
        /// </summary>
        public class CopyCapabilitiesClass
        {
            /// <summary>
            /// 読み取り機能
            /// </summary>
            [JsonProperty("listOfSupportedScanImageMode")]
            public int[] ListOfSupportedScanImageMode { get; set; }
        }
        /// <summary>
        /// コピーデバイス
        /// </summary>
        [JsonProperty("copyCapabilities")]
        public CopyCapabilitiesClass CopyCapabilities { get; set; }  // コピーデバイス。classのため別途定義
        #endregion Constructors
    }
}
