/*
 * Joins a firm component to a firm file under one base set by their ids alone.
 * FirmComponentFileInfo holds these same three ids alongside the component and file details.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>支給対象ファイル情報のファーム部品とファームファイルの情報を管理するクラス</para>
    /// </summary>
    public class FirmComponentFirmFile
    {
        /// <summary>ファーム部品ID</summary>
        public Guid FirmComponentId
        {
            get;
            set;
        }

        /// <summary>ファームファイルID</summary>
        public Guid FirmFileId
        {
            get;
            set;
        }

        /// <summary>基本セットID</summary>
        public long SetId
        {
            get;
            set;
        }
    }
}
