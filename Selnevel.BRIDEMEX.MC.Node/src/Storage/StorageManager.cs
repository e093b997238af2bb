using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Storage
{
    /// <summary>
    /// Keeps uploaded files under StorageRootDir, each under a new id, and their records (logical
    /// path, original name) through StorageProvider.
    /// </summary>
    public class StorageManager
    {
        public static string StorageRootDir { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "storage");

        private const string FolderId = "files";

        /// <summary>
        /// The record of the file at logicalPath; null when none.
        /// </summary>
        public StorageFile Get(string logicalPath, bool needHide = false)
        {
            using (var provider = new StorageProvider())
            {
                return provider.GetFile(logicalPath);
            }
        }

        /// <summary>
        /// Writes the whole stream (a seekable one from its start, wherever the caller left it) to a
        /// new file and records it under logicalPath (replacing the record).
        /// </summary>
        public StorageFile Save(string logicalPath, string fileName, Stream stream)
        {
            var file = new StorageFile(logicalPath, fileName, FolderId, Guid.NewGuid().ToString("N"), DateTime.UtcNow);
            var physical = Path.Combine(StorageRootDir, file.PhysicalPath);
            Directory.CreateDirectory(Path.GetDirectoryName(physical));
            using (var output = File.Create(physical))
            {
                if (stream.CanSeek)
                    stream.Position = 0;
                stream.CopyTo(output);
            }
            using (var provider = new StorageProvider())
            {
                var old = provider.GetFile(logicalPath);
                var saved = provider.SetFile(file);
                if (old != null)
                {
                    File.Delete(Path.Combine(StorageRootDir, old.PhysicalPath));
                }
                return saved;
            }
        }

        /// <summary>
        /// Saves the file at filePath as Save(logicalPath, fileName, stream) does.
        /// </summary>
        public StorageFile Save(string logicalPath, string fileName, string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return Save(logicalPath, fileName, stream);
            }
        }

        /// <summary>
        /// The content of the file at logicalPath; null when there is no such file.
        /// </summary>
        public Stream Load(string logicalPath)
        {
            var file = Get(logicalPath);
            return file == null ? null : Load(file);
        }

        public Stream Load(StorageFile file)
        {
            var physical = Path.Combine(StorageRootDir, file.PhysicalPath);
            return File.Exists(physical) ? File.OpenRead(physical) : null;
        }

        /// <summary>
        /// Removes the file and its record; returns the removed record, null when none.
        /// </summary>
        public StorageFile Delete(string logicalPath)
        {
            if (string.IsNullOrEmpty(logicalPath))
            {
                return null;
            }
            using (var provider = new StorageProvider())
            {
                var file = provider.DeleteFile(logicalPath);
                if (file != null)
                {
                    File.Delete(Path.Combine(StorageRootDir, file.PhysicalPath));
                }
                return file;
            }
        }

        /// <summary>
        /// Saves each (logical path, file name, local file path) in turn.
        /// </summary>
        public void AddSave(IEnumerable<Tuple<string, string, string>> files)
        {
            foreach (var f in files)
            {
                using (var stream = File.OpenRead(f.Item3))
                {
                    Save(f.Item1, f.Item2, stream);
                }
            }
        }

        /// <summary>
        /// The records whose logical path matches the pattern.
        /// </summary>
        public ICollection<StorageFile> List(string pattern, bool needHide = false)
        {
            using (var provider = new StorageProvider())
            {
                return provider.GetFiles(pattern).ToList();
            }
        }

        public StorageFile Delete(StorageFile file)
        {
            return Delete(file?.LogicalPath);
        }
    }
}
