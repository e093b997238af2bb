/*
 * Holds a base set record with its firm group, display strings, status, delivery protocol and two
 * update counts. Status and Protocol start as Public and Http. The _Status and _Protocol byte
 * properties read and write those same enums, so setting either side changes the other.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>基本セット情報クラス</para>
    /// </summary>
    public class BaseSet
    {
        /// <summary>基本セットID</summary>
        public long BaseSetId
        {
            get;
            set;
        }

        /// <summary>ファーム配布グループID </summary>
        public Guid FirmGroupId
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

        /// <summary>ステータス(Enum値)</summary>
        public BaseStatus Status
        {
            get;
            set;
        } = BaseStatus.Public;

        /// <summary>確認用のステータス</summary>
        public byte _Status
        {
            // Enum casts are unchecked, so any byte is accepted on set, even one that no
            // BaseStatus member defines.
            get { return (byte)Status; }
            set { Status = (BaseStatus)value; }
        }

        /// <summary>支給プロトコル(Enum値)</summary>
        public Protocol Protocol
        {
            get;
            set;
        } = Protocol.Http;

        /// <summary>確認用の支給プロトコル</summary>
        public byte _Protocol
        {
            // Same pattern as _Status: any byte is cast straight into Protocol without a range
            // check.
            get { return (byte)Protocol; }
            set { Protocol = (Protocol)value; }
        }

        /// <summary>更新件数</summary>
        public int UpdateCount
        {
            get;
            set;
        }

        /// <summary>データバンドの更新件数</summary>
        public int UpdateCountDataBand
        {
            // Counted separately from UpdateCount, and nothing here keeps the two in step.
            get;
            set;
        }
    }
}
