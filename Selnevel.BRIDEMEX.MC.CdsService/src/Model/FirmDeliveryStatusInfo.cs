/*
 * Gathers a delivery's status details. These are the set and serial number, firm group and label
 * text, time setting type, and server and device end times. It also holds the operator types that
 * reserved and cancelled, the delivery status, a result code, and the planned firm type and
 * version. Each enum property has an underscore-prefixed int twin that casts in both directions,
 * so either form can be filled. OperatorTypeCan and its twin are nullable, so a delivery with no
 * cancellation operator keeps null through the int view as well.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>引き渡し状況情報クラス(ファーム支給情報)</para>
    /// </summary>
    public class FirmDeliveryStatusInfo
    {
        /// <summary>引き渡しID</summary>
        public long DeliveryId
        {
            get;
            set;
        }

        /// <summary>基本セットID</summary>
        public long BaseSetId
        {
            get;
            set;
        }

        /// <summary>製造番号</summary>
        public string Serialnumber
        {
            get;
            set;
        }

        /// <summary>ファーム配布グループ名</summary>
        public string FirmGroupName
        {
            get;
            set;
        }

        /// <summary>基本ソフト識別表示</summary>
        public string FirmInfo
        {
            get;
            set;
        }

        /// <summary>本体画面ファームラベル表示情報</summary>
        public string FirmLabel
        {
            get;
            set;
        }

        /// <summary>設定情報時刻有効無効(Enum値)</summary>
        public TimeSettingsType TimeSettingsType
        {
            get;
            set;
        }

        /// <summary>確認用の設定時刻有効無効</summary>
        public int _TimeSettingsType
        {
            get
            {
                return (int)TimeSettingsType;
            }
            set
            {
                TimeSettingsType = (TimeSettingsType)value;
            }
        }

        /// <summary>引き渡し終了日時(サーバ時刻)</summary>
        public DateTime DeliveryTime
        {
            // Non-nullable, unlike DeliveryDeviceTime, so an unset value reads as
            // DateTime.MinValue.
            get;
            set;
        }

        /// <summary>引き渡し終了日時(デバイス時刻)</summary>
        public DateTime? DeliveryDeviceTime
        {
            // Nullable, so a missing device-side time stays null rather than becoming
            // DateTime.MinValue.
            get;
            set;
        }
        
        /// <summary>予約オペレータタイプ(Enum値)</summary>
        public OperatorType OperatorTypeRsv
        {
            // Non-nullable, so without assignment this holds the OperatorType value 0.
            get;
            set;
        }

        /// <summary>確認用の予約オペレータタイプ</summary>
        public int _OperatorTypeRsv
        {
            get
            {
                return (int)OperatorTypeRsv;
            }
            set
            {
                OperatorTypeRsv = (OperatorType)value;
            }
        }

        /// <summary>取消オペレータタイプ(Enum値)</summary>
        public OperatorType? OperatorTypeCan
        {
            get;
            set;
        }

        /// <summary>確認用の取消オペレータタイプ</summary>
        public int? _OperatorTypeCan
        {
            get
            {
                // Null reads as null; otherwise the enum is cast to int, so a member whose value
                // is 2 reads as 2.
                return OperatorTypeCan == null ? (int?)null : (int)OperatorTypeCan;
            }
            set
            {
                // A null int clears the enum to null. Any other int is cast unchecked, even one
                // that no OperatorType member defines.
                OperatorTypeCan = (value == null ? (OperatorType?)null : (OperatorType?)value);
            }
        }

        /// <summary>引き渡し状態(Enum値)</summary>
        public DeliveryStatus Status
        {
            get;
            set;
        }

        /// <summary>確認用の引き渡し状態</summary>
        public int _Status
        {
            // Like the other twins, both directions are unchecked casts between DeliveryStatus and
            // int.
            get
            {
                return (int)Status;
            }
            set
            {
                Status = (DeliveryStatus)value;
            }
        }

        /// <summary>結果コード</summary>
        public int ResultCode
        {
            // A plain int with no enum twin, so it is stored and read exactly as given.
            get;
            set;
        }

        /// <summary>ファームタイプ</summary>
        public string FirmType
        {
            get;
            set;
        }

        /// <summary>支給予定バージョン情報</summary>
        public string FirmVersionRsv
        {
            get;
            set;
        }
    }
}
