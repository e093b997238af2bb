using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Storage
{
    /// <summary>
    /// Records of the stored files (SYS_StorageFiles); the files themselves are handled by
    /// StorageManager.
    /// </summary>
    public class StorageProvider : ProviderDisposable
    {
        private readonly DbAccessor db;

        public StorageProvider() : base(new DbAccessor())
        {
            this.db = this.DbAccessor as DbAccessor;
        }

        public StorageFile GetFile(string logicalPath)
        {
            return ModelConverter.FileFromEntity(db.GetFile(logicalPath));
        }

        public IEnumerable<StorageFile> GetFiles()
        {
            return db.GetFiles().AsEnumerable().Select(ModelConverter.FileFromEntity).ToList();
        }

        /// <summary>
        /// The records whose logical path matches the regular expression (CdsService's CdsServiceProvider).
        /// </summary>
        public IEnumerable<StorageFile> GetFiles(string i_pattern)
        {
            return GetFiles().Where(f => System.Text.RegularExpressions.Regex.IsMatch(f.LogicalPath, i_pattern)).ToList();
        }

        public StorageFile SetFile(StorageFile file)
        {
            return ModelConverter.FileFromEntity(db.SetFile(ModelConverter.FileToEntity(file, db)));
        }

        public StorageFile DeleteFile(string logicalPath)
        {
            return ModelConverter.FileFromEntity(db.DeleteFile(db.GetFile(logicalPath)));
        }
    }
}
