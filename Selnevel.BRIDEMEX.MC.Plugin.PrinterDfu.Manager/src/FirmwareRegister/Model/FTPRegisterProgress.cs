/*
 * Builds the JSON payloads that report firmware registration progress, and converts a deserialized
 * CUploadFirmInfoData into the FirmwareDetail payload. Convert picks the firm group flagged as
 * target and turns it into a base set, its rule file and its additional sets. It also maps the
 * device products and the flagged update-rule versions, and derives a family-type confirmation
 * from the warning info. FirmwareDetail, RegisterEnded and Processing share
 * IRegisterProgressDetail, while RegisterProgressInfo pairs a RegisterProgress value with a detail
 * held as a string. Properties marked with StringEnumConverter are written as enum names rather
 * than numbers.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;
using BaseSetInfo = Selnevel.BRIDEMEX.MC.CdsService.Model.BaseSetInfo;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    /// <summary>
    /// ファームセット登録 Xmlデータを FTPファームサーバー登録プログレスバージョンへ変更
    /// </summary>
    public class FirmwareDetail : IRegisterProgressDetail
    {
        public FirmwareDetail() { }

        /// <summary>ルールファイルバージョン</summary>
        [JsonProperty("ruleFormatVersion")]
        public string RuleFormatVersion { get; set; }

        /// <summary>ファイル名 xxxxx.xxx</summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>更新方法 ALL_UPDATE（すべて更新）、ONLY_DIFFERENCE（差分更新）</summary>
        [JsonProperty("updateRange"), JsonConverter(typeof(StringEnumConverter))]
        public UpdateRange UpdateRange { get; set; }

        /// <summary>ファームコンポーネント ファミリータイプ情報</summary>
        [JsonProperty("firmwareFamilyTypeInfo")]
        public FirmwareFamilyTypeInfo FirmwareFamilyTypeInfo { get; set; }

        /// <summary>ベースセット情報 レコード</summary>
        [JsonProperty("baseSetInfo")]
        public BaseSetInfo BaseSetInfo { get; set; }

        /// <summary>ルールファイル レコード</summary>
        [JsonProperty("ruleFile")]
        public RuleFile RuleFile { get; set; }

        /// <summary>対象機種製品 レコード配列</summary>
        [JsonProperty("deviceProducts")]
        public DeviceProduct[] DeviceProducts { get; set; }

        /// <summary>アップデートルール レコード</summary>
        [JsonProperty("updateRule")]
        public string[] UpdateRule { get; set; }

        /// <summary>追加セット情報 レコード</summary>
        [JsonProperty("additionalSets")]
        public AdditionalSet[] AdditionalSets { get; set; }

        /// <summary>比較可能フラグ true or false</summary>
        [JsonProperty("forwardCompatible")]
        public bool ForwardCompatible { get; set; }
    }

    /// <summary>
    /// Maps the XML upload model from the Common namespace to CdsService.Model records. The
    /// BaseSetInfo alias makes the unqualified name refer to the CdsService type, not the XML one.
    /// </summary>
    public static class CUploadFirmInfoDataExtension
    {
        /// <summary>
        /// CUploadFirmInfoDataをFirmwareDetailに変換
        /// </summary>
        public static FirmwareDetail Convert(this CUploadFirmInfoData from, string fileName = "")
        {
            // FileName and UpdateRange are set before the null check. A null source therefore
            // still yields a detail carrying the file name and OnlyDifference, with every other
            // property at its default.
            var firmwareDetail = new FirmwareDetail()
            {
                //ルール上存在しないが、フィーチャーよりCDSへ渡す必要があるため
                FileName = fileName,

                //ルール上存在しないが、フィーチャーよりCDSへ渡す必要があるため
                UpdateRange = UpdateRange.OnlyDifference
            };

            if (from == null)
            {
                return firmwareDetail;
            }

            // A source without rule file info is rejected, since RuleFormatVersion, RuleFile and
            // UpdateRule all come from it.
            if (from.RuleFileInfo == null)
            {
                throw new ArgumentException("Rulefile is null. {0}.", firmwareDetail.FileName);
            }

            firmwareDetail.RuleFormatVersion = from.RuleFileInfo.FormatVersion;

            // Expects FirmInfoList to be non-null and each entry to have BaseSetInfo and
            // FirmVersionFileInfo. If no entry is flagged, baseSetFirm is null: BaseSetInfo,
            // RuleFile and AdditionalSets become null.
            var baseSetFirm = from.FirmInfoList.FirstOrDefault(f => f.BaseSetInfo.FirmVersionFileInfo.TargetFirmFlag);
            firmwareDetail.BaseSetInfo = Convert(baseSetFirm);
            firmwareDetail.FirmwareFamilyTypeInfo = ConvertToFamilyType(from);
            // DeviceProductForRegistInfoList must be non-null, because Select throws
            // ArgumentNullException on null; null entries become null array elements.
            firmwareDetail.DeviceProducts = from.DeviceProductForRegistInfoList.Select(Convert).ToArray();
            // The rule file is keyed by the base set's id, so without a flagged base set there is
            // no rule file, even when RuleFileInfo exists.
            firmwareDetail.RuleFile = baseSetFirm == null ? null : Convert(baseSetFirm.BaseSetInfo.BaseSetId, from.RuleFileInfo);
            // UpdateRuleInfoList must be non-null. Example: entries (v1, true), (v2, null) and
            // (v3, false) give an array holding only v1.
            firmwareDetail.UpdateRule = from.RuleFileInfo.UpdateRuleInfoList
                .Where(r => r.UpdateFlag.HasValue && r.UpdateFlag.Value)
                .Select(r => r.FirmGroupVersion)
                .ToArray();
            // Null when there is no base set or its AddSetInfoList is null. Otherwise each entry
            // is tagged with the base set's id, in list order.
            firmwareDetail.AdditionalSets = baseSetFirm?.AddSetInfoList
                ?.Select(a => Convert(baseSetFirm.BaseSetInfo.BaseSetId, a))
                .ToArray();
            firmwareDetail.ForwardCompatible = from.DisplayCompatibleFlag;

            return firmwareDetail;
        }

        /// <summary>
        /// Copies the group-level id, name and version together with the base-set id, info, label
        /// and product codes. UpdateCount, UpdateCountDataBand, the paths and the components are
        /// not carried over, and DeviceProductInfoList must be non-null.
        /// </summary>
        private static BaseSetInfo Convert(FirmInfo from)
        {
            if (from == null)
            {
                return null;
            }

            // Each converted base set starts with Status Stop, whatever the source data says.
            return new BaseSetInfo()
            {
                DeviceProductCodes = from.BaseSetInfo.DeviceProductInfoList
                    .Select(p => p.DeviceProductCode)
                    .ToArray(),
                BaseSetId = from.BaseSetInfo.BaseSetId,
                FirmGroupId = from.FirmGroupId,
                FirmInfo = from.BaseSetInfo.FirmInfo,
                FirmLabel = from.BaseSetInfo.FirmLabel,
                FirmGroupName = from.FirmGroupName,
                FirmGroupVersion = from.FirmGroupVersion,

                Status = BaseStatus.Stop,

                //ルール上存在しないが、CDSから取得する値
                FileDir = "",

                //ルール上存在しないが、ファイル存在チェックは一旦見送るため
                FileExists = true,
            };
        }

        /// <summary>
        /// Returns null when there is no warning info or the result is -1; otherwise it builds a
        /// confirmation from the result code.
        /// </summary>
        private static FirmwareFamilyTypeInfo ConvertToFamilyType(CUploadFirmInfoData from)
        {
            if (from == null)
            {
                return null;
            }
            if (from.FirmKindWarnInfo == null)
            {
                return null;
            }
            if (-1 == from.FirmKindWarnInfo.FirmKindWarnResult)
            {
                return null;
            }

            // Example: result 1 gives ConfirmDifferentCase, 2 gives ConfirmSameCase, and 0 or any
            // unlisted value such as 5 gives NoNeedConfirmation.
            var item = new FirmwareFamilyTypeInfo()
            {
                ConfirmationType = from.FirmKindWarnInfo.FirmKindWarnResult switch
                {
                    //0.ファームウェア一致
                    0 => FamilyKindConfirmationType.NoNeedConfirmation,
                    //1.今までと別系列のファームウェア
                    1 => FamilyKindConfirmationType.ConfirmDifferentCase,
                    //2.今のファームウェアが別系列のファームウェア
                    2 => FamilyKindConfirmationType.ConfirmSameCase,
                    _ => FamilyKindConfirmationType.NoNeedConfirmation,
                },
            };

            // If the list is null or has no kind-0 entry, CurrentFamilyKind stays at the enum
            // default and CurrentVersion stays null. The Selected pair below behaves the same for
            // kind 1.
            var c = from.FirmKindWarnInfo.FirmwareKindInfoList?.FirstOrDefault(f => f.FirmwareKind == 0);
            if (c != null)
            {
                item.CurrentFamilyKind = c.FirmwareSeriesId;
                item.CurrentVersion = c.FirmwareVersion;
            }

            var s = from.FirmKindWarnInfo.FirmwareKindInfoList?.FirstOrDefault(f => f.FirmwareKind == 1);
            if (s != null)
            {
                item.SelectedFamilyKind = s.FirmwareSeriesId;
                item.SelectedVersion = s.FirmwareVersion;
            }

            return item;
        }

        /// <summary>
        /// Keeps only the product code and the data band range; the registration flag, the counts
        /// and the out-firm types have no place in DeviceProduct.
        /// </summary>
        private static DeviceProduct Convert(DeviceProductForRegistInfo from)
        {
            if (from == null)
            {
                return null;
            }

            return new DeviceProduct()
            {
                DataBandFrom = from.DataBandFrom,
                DataBandTo = from.DataBandTo,
                DeviceProductCode = from.DeviceProductCode,
            };
        }

        /// <summary>
        /// baseSetId comes from the chosen base set and links each additional set back to it; the
        /// add-set file path and component list are dropped.
        /// </summary>
        private static AdditionalSet Convert(long baseSetId, AddSetInfo from)
        {
            if (from == null)
            {
                return null;
            }

            return new AdditionalSet()
            {
                AdditionalSetId = from.AddSetId,
                BaseSetId = baseSetId,
                FirmInfo = from.FirmInfo,
                FirmLabel = from.FirmLabel,
                UpdateCount = from.UpdateCount,
            };
        }

        /// <summary>
        /// ComfirmDate becomes ExportTime, and AttributeAllUpdate is passed as is, null included.
        /// </summary>
        private static RuleFile Convert(long baseSetId, RuleFileInfo from)
        {
            if (from == null)
            {
                return null;
            }

            return new RuleFile()
            {
                BaseSetId = baseSetId,
                AllUpdate = from.AttributeAllUpdate,
                ExportTime = from.ComfirmDate,
                FormatVersion = from.FormatVersion,
            };
        }
    }

    /// <summary>
    /// 登録終了情報
    /// </summary>
    public class RegisterEnded : IRegisterProgressDetail
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("registerResult"), JsonConverter(typeof(StringEnumConverter))]
        public RegisterResult RegisterResult { get; set; }

        /// <summary>
        /// Defaults to an empty array, so an unset list serializes as an empty JSON array rather
        /// than null.
        /// </summary>
        [JsonProperty("resultDetails")]
        public ResultDetail[] ResultDetails { get; set; } = Array.Empty<ResultDetail>();
    }

    /// <summary>表示メッセージ</summary>
    public class ResultDetail
    {
        /// <summary>
        /// Models the SubTitleIdWithSetIds form of AdditionalDetail; SetIds defaults to an empty
        /// array.
        /// </summary>
        public class WithSetId
        {
            [JsonProperty("subTitleId")]
            public string SubTitleId { get; set; }
            [JsonProperty("setIds")]
            public string[] SetIds { get; set; } = Array.Empty<string>();
        }
        /// <summary>
        /// Models the SubTitleIdWithDataBandItems form; From and To carry the data band bounds as
        /// text, like DataBandFrom and DataBandTo on DeviceProduct.
        /// </summary>
        public class WithDataBand
        {
            [JsonProperty("subTitleId")]
            public string SubTitleId { get; set; }
            [JsonProperty("from")]
            public string From { get; set; }
            [JsonProperty("to")]
            public string To { get; set; }
        }

        /// <summary>メッセージコード</summary>
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        /// <summary>追加説明の型の判別情報: "AdditionalDetail"の型を表す</summary>
        [JsonProperty("additionalType"), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MessageAdditionalType AdditionalType { get; set; }

        /// <summary>FWのみ更新したのでスキップ</summary>
        [JsonIgnore]
        public bool IsSkippedOnlyFirmwareUpdates { get; set; }

        /// <summary>メッセージに追加する説明</summary>
        /// <remarks>
        /// 追加説明が存在しない場合は、JSON中から欠落させること。
        /// 追加説明が存在する場合は、"AdditionalType" メンバの値からこのメンバの表す"AdditionalDetail"の型が判別可能。
        /// --AdditionalType: SubTitleIdWithSetIds               --&gt; WithSetId       (メンバ："SubTitleId"(文字列), "SetIds"(セットID文字列の配列))
        /// --AdditionalType: SubTitleIdWithDataBandItems        --&gt; WithDataBand    (メンバ："SubTitleId"(文字列), "From"("DataBand"情報文字列), "To"("DataBand"情報文字列))
        /// </remarks>
        [JsonProperty("additionalDetail")]
        public string AdditionalDetail { get; set; }

        /// <summary>表示メッセージ構成ID</summary>
        [JsonProperty("subMessageIds")]
        public string[] SubMessageIds { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// ファームコンポーネント ファミリータイプ情報
    /// </summary>
    public class FirmwareFamilyTypeInfo
    {
        /// <summary>ファームコンポーネント 有効系列チェック結果</summary>
        [JsonProperty("confirmationType"), JsonConverter(typeof(StringEnumConverter))]
        public FamilyKindConfirmationType ConfirmationType { get; set; }
        
        /// <summary>現在のプリンター系列</summary>
        [JsonProperty("currentFamilyKind"), JsonConverter(typeof(StringEnumConverter))]
        public FamilyKind CurrentFamilyKind { get; set; }

        /// <summary>新しいプリンター系列</summary>
        [JsonProperty("selectedFamilyKind"), JsonConverter(typeof(StringEnumConverter))]
        public FamilyKind SelectedFamilyKind { get; set; }

        /// <summary>現在のプリンター系列のファームウェアバージョン</summary>
        [JsonProperty("currentVersion")]
        public string CurrentVersion { get; set; }

        /// <summary>新しいプリンター系列のファームウェアバージョン</summary>
        [JsonProperty("selectedVersion")]
        public string SelectedVersion { get; set; }
    }
    /// <summary>
    /// 実行情報
    /// </summary>
    public class Processing : IRegisterProgressDetail
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Processed, Total and Parcentage are set independently; nothing here derives the
        /// percentage from the two counts.
        /// </summary>
        [JsonProperty("processed")]
        public int Processed { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        /// <summary>
        /// The JSON key keeps the spelling parcentage, so readers must use that key.
        /// </summary>
        [JsonProperty("parcentage")]
        public int Parcentage { get; set; }
    }
    /// <summary>
    /// 表示情報
    /// </summary>
    public class RegisterProgressInfo
    {
        [JsonProperty("progress"), JsonConverter(typeof(StringEnumConverter))]
        public RegisterProgress Progress { get; set; }

        /// <summary>
        /// Holds text, not an IRegisterProgressDetail object, so a FirmwareDetail, Processing or
        /// RegisterEnded instance has to be turned into a string to be stored here.
        /// </summary>
        [JsonProperty("detail")]
        public string Detail { get; set; }
    }

}
