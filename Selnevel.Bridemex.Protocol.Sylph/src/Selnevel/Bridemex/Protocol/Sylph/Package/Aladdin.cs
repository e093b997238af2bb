/*
 * Reads an application's metadata out of a tar package. The package is unpacked into a new temp
 * directory and the first meta.tar found there is located. That inner tar is unpacked into a
 * second temp directory, and its package/meta.js is parsed as JSON into Meta. Both temp trees are
 * deleted in finally blocks whether parsing succeeds or throws. Meta stays null when the inner tar
 * has no package/meta.js; a package with no meta.tar anywhere makes File.OpenRead receive null and
 * construction throws.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Tar;
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Package
{
    /// <summary>
    /// ネイチャーパッカー形式のパッケージファイルを取り扱うクラス。
    /// </summary>
    public class Aladdin
    {
        #region Constructors

        public Aladdin(string path)
        {
            using (FileStream fileStream = File.OpenRead(path))
            {
                Ctor(fileStream);
            }
        }

        public Aladdin(Stream st)
        {
            Ctor(st);
        }

        #endregion

        #region Methods

        private void Ctor(Stream stream)
        {
            // A fresh GUID folder under temp/sylph keeps separate constructions from writing into
            // the same directory.
            string tempPath = Path.Combine(Path.GetTempPath(), "sylph", Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempPath);
            try
            {
                ExtractContents(stream, tempPath);
                string metaFilePath = GetMetaFilePath(tempPath);
                this.Meta = GetMeta(metaFilePath);
            }
            finally
            {
                Directory.Delete(tempPath, true);
            }
        }

        private static void ExtractContents(Stream stream, string destinationDirectory)
        {
            // Normalizes the root to a full path ending in exactly one separator, so the prefix
            // test below cannot match a sibling such as "/tmp/sylph/g2" for root "/tmp/sylph/g".
            string root = Path.GetFullPath(destinationDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (TarInputStream tarStream = new TarInputStream(stream, System.Text.Encoding.ASCII))
            {
                TarEntry entry;
                while ((entry = tarStream.GetNextEntry()) != null)
                {
                    // Leading separators are stripped so that a name such as "/a.txt" is joined
                    // under root; Path.Combine would otherwise return the rooted name on its own.
                    string name = entry.Name.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    string target = Path.GetFullPath(Path.Combine(root, name));
                    // Appending a separator lets an entry that resolves to root itself, such as
                    // "./", pass. An entry such as "../x" resolves outside root, fails the prefix
                    // test and stops extraction with InvalidDataException.
                    if (!(target + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Invalid entry name in package: " + entry.Name);
                    }

                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        // Parent directories are created for every file because the tar may list a
                        // file before its directory entry, or without one.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // File.Create truncates an existing file, so when two entries share a name
                        // the later one wins.
                        using (FileStream outStream = File.Create(target))
                        {
                            tarStream.CopyEntryContents(outStream);
                        }
                    }
                }
            }
        }

        private const string MetaFileName = "meta.tar";

        private static string GetMetaFilePath(string dir)
        {
            // Checks this directory's files before descending, then tries each subdirectory in the
            // order Directory.GetDirectories returns them; the first match wins, and null means
            // none exists anywhere.
            string[] metaTar = Directory.GetFiles(dir, MetaFileName);
            if (metaTar.Any())
            {
                return metaTar.ElementAt(0);
            }

            foreach (string subDir in Directory.GetDirectories(dir))
            {
                string metaFilePath = GetMetaFilePath(subDir);
                if (metaFilePath != null)
                {
                    return metaFilePath;
                }
            }
            return null;
        }

        private AladdinApp GetMeta(string path)
        {
            string tempPath = Path.Combine(Path.GetTempPath(), "sylph", "meta", Guid.NewGuid().ToString());
            string tempFileName = Path.Combine(tempPath, "package", "meta.js");

            Directory.CreateDirectory(tempPath);
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    ExtractContents(stream, tempPath);
                    if (File.Exists(tempFileName))
                    {
                        // The return sits inside try, so the finally still deletes the temp tree
                        // after the JSON text has been read into memory.
                        return JsonConvert.DeserializeObject<AladdinApp>(File.ReadAllText(tempFileName));
                    }
                }
            }
            finally
            {
                Directory.Delete(tempPath, true);
            }
            return null;
        }

        #endregion

        #region Properties

        public AladdinApp Meta
        {
            get;
            private set;
        }

        #endregion
    }
}
