using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>支給対象ファーム情報のファーム部品とファームファイルの情報を管理するクラス</para>
    /// </summary>
    public class FirmComponentFileInfo
    {
        /// <summary>
        /// ファーム部品ID
        /// </summary>
        public System.Guid FirmComponentId
        {
            // Flat join of a firmware part and its file; the same part appears once for each of
            // its files.
            get;
            set;
        }

        /// <summary>
        /// 基本セットID
        /// </summary>
        public long SetId
        {
            get;
            set;
        }

        /// <summary>
        /// ファームタイプ
        /// </summary>
        public string FirmType
        {
            get;
            set;
        }

        /// <summary>
        /// バージョン情報
        /// </summary>
        public string FirmVersion
        {
            get;
            set;
        }

        /// <summary>
        /// 配布対象外フラグ
        /// </summary>
        public bool NoDlFlag
        {
            // There is no DlFlag view here, unlike FirmComponent, so read this flag as negative.
            get;
            set;
        }

        /// <summary>
        /// ファームファイルID
        /// </summary>
        public Guid FirmFileId
        {
            get;
            set;
        }

        /// <summary>
        /// ファームファイルパス
        /// </summary>
        public string FilePath
        {
            get;
            set;
        }

        /// <summary>
        /// ファームファイルサイズ
        /// </summary>
        public long FileSize
        {
            // Size in bytes, to be checked along with FileHashCode against the delivered file.
            get;
            set;
        }

        /// <summary>
        /// ファームファイルハッシュコード
        /// </summary>
        public byte[] FileHashCode
        {
            // Raw hash bytes; the array is shared as it is, with no copy made.
            get;
            set;
        }
    };
}
