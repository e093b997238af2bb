/*
 * Describes one stored firm file within a firm group: its id, path, size and a hash as raw bytes.
 * FileHashCode returns the same array reference it was given.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>ファームファイル情報クラス</para>
    /// </summary>
    public class FirmFile
    {
        /// <summary>ファームファイルID</summary>
        public Guid FirmFileId
        {
            get;
            set;
        }

        /// <summary>ファーム配布グループID</summary>
        public Guid FirmGroupId
        {
            get;
            set;
        }
        /// <summary>ファームファイルパス</summary>
        public string FilePath
        {
            get;
            set;
        }
        /// <summary>ファームファイルサイズ</summary>
        public long FileSize
        {
            get;
            set;
        }
        /// <summary>ファームファイルハッシュコード</summary>
        public byte[] FileHashCode
        {
            get;
            set;
        }
    }
}
