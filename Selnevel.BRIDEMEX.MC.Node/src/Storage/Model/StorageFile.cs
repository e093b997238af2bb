using System;
using System.IO;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Storage.Model
{
    /// <summary>
    /// A stored file: its logical path (the key callers use), its original name and where it lies
    /// under StorageManager.StorageRootDir (FolderId/FileId).
    /// </summary>
    public class StorageFile
    {
        public StorageFile(string i_logicalPath, string i_fileName, string i_folderId, string i_fileId, DateTime i_timeStamp)
        {
            LogicalPath = i_logicalPath;
            FileName = i_fileName;
            FolderId = i_folderId;
            FileId = i_fileId;
            TimeStamp = i_timeStamp;
        }

        [JsonProperty("logicalPath")]
        public string LogicalPath { get; private set; }

        [JsonProperty("fileName")]
        public string FileName { get; private set; }

        [JsonProperty("folderId")]
        public string FolderId { get; private set; }

        [JsonProperty("fileId")]
        public string FileId { get; private set; }

        [JsonProperty("timeStamp")]
        public DateTime TimeStamp { get; private set; }

        /// <summary>
        /// Path relative to StorageManager.StorageRootDir.
        /// </summary>
        [JsonIgnore]
        public string PhysicalPath => Path.Combine(FolderId, FileId);
    }
}
