using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>ファーム配布グループ情報</para>
    /// </summary>
    public class FirmGroup
    {
        /// <summary> ファーム配布グループID </summary>
        public Guid FirmGroupId
        {
            // Describes a firmware group and the folder that holds its files.
            get;
            set;
        }

        /// <summary> ファーム配布グループ名 </summary>
        public string FirmGroupName
        {
            get;
            set;
        }

        /// <summary> ファーム配布グループversion </summary>
        public string FirmGroupVersion
        {
            get;
            set;
        }

        /// <summary> ファイル配置場所 </summary>
        public string FileDir
        {
            get;
            set;
        }

        /// <summary> ファイル配置場所の存在有無 </summary>
        public bool FileExists
        {
            // Worked out at run time from FileDir, not taken from the group record.
            get;
            set;
        }
    }
}
