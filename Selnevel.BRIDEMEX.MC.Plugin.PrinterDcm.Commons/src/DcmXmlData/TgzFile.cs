/*
 * Reads and writes gzip-compressed tar archives that carry a dcm.xml file, possibly with other
 * files. Decompression can extract the whole archive into a folder, extract only a dcm.xml entry
 * after a path check, or read dcm.xml straight into a string; the on-disk paths then find dcm.xml
 * by walking the folder recursively. IsDscCreate scans the entries to see whether a DSC_CREATE
 * file sits in the same directory as dcm.xml. Compress turns a directory tree into an archive
 * placed beside that directory, writing dcm.xml first in each folder. Because GZipStream is built
 * without leaveOpen, the Stream overloads close the caller's stream when they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    public static class TgzFile
    {
        public const string DCM_XMLFILENAME = "dcm.xml";
        public const string DSC_CREATE_FILENAME = "DSC_CREATE";

        private const string DCM_DATA_FILE_SUFFIX = ".dcm";

        /// <summary>
        /// Returns the extraction folder and the first dcm.xml path found in it, or an empty string
        /// as the second item if there is none. The folder is outputDirectory plus the archive name
        /// cut at its first ".dcm", so "site.dcm.tgz" extracts into outputDirectory\site.
        /// </summary>
        public static Tuple<string, string> Decompress(string tgzFilePath, string outputDirectory)
        {
            using (var inStream = File.OpenRead(tgzFilePath))
            using (var gzipStream = new GZipStream(inStream, CompressionMode.Decompress))
            using (var tarArchive = TarArchive.CreateInputTarArchive(gzipStream, Encoding.ASCII))
            {
                outputDirectory = GetTargetFolderPath(tgzFilePath, outputDirectory);
                tarArchive.ExtractContents(outputDirectory);
                var dcmFilePath = GetFilePathByName(outputDirectory, DCM_XMLFILENAME);
                return new Tuple<string, string>(outputDirectory, dcmFilePath);
            }
        }

        /// <summary>
        /// isSpecialFile chooses between writing only a dcm.xml entry and extracting every entry.
        /// Either way the result comes from searching all of outputDirectory, so any dcm.xml
        /// already in that folder tree can also be found.
        /// </summary>
        public static string Decompress(Stream stream, string outputDirectory, bool isSpecialFile = true)
        {
            using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
            {
                if (isSpecialFile)
                {
                    using (var tarArchive = new TarInputStream(gzipStream, Encoding.ASCII))
                    {
                        ExtractSpecialFile(outputDirectory, tarArchive);
                    }
                }
                else
                {
                    using (var tarArchive = TarArchive.CreateInputTarArchive(gzipStream, Encoding.ASCII))
                    {
                        tarArchive.ExtractContents(outputDirectory);
                    }
                }
            }

            return GetFilePathByName(outputDirectory, DCM_XMLFILENAME);
        }

        /// <summary>
        /// Returns the first dcm.xml entry decoded as UTF-8 without writing to disk, or an empty
        /// string if no entry has that name. Entries match on file name alone, so a dcm.xml in any
        /// subfolder counts.
        /// </summary>
        public static string ExtractDcmXmlFile(Stream stream)
        {
            using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
            using (var tarArchive = new TarInputStream(gzipStream, Encoding.ASCII))
            {
                TarEntry currentEntry;
                while ((currentEntry = tarArchive.GetNextEntry()) != null)
                {
                    if (Path.GetFileName(currentEntry.Name) != DCM_XMLFILENAME) continue;

                    using (var outStream = new MemoryStream())
                    {
                        var count = 2048;
                        var data = new byte[count];
                        // TarInputStream.Read stops at the end of the current entry, so this loop
                        // copies exactly one entry's bytes.
                        while ((count = tarArchive.Read(data, 0, data.Length)) > 0)
                        {
                            outStream.Write(data, 0, count);
                        }

                        outStream.Position = 0;
                        return Encoding.UTF8.GetString(outStream.ToArray());
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes only the first dcm.xml entry whose path resolves inside outputDirectory, then
        /// stops. It does nothing when either argument is null or the directory is empty.
        /// </summary>
        private static void ExtractSpecialFile(string outputDirectory, TarInputStream tarArchive)
        {
            if (tarArchive == null || string.IsNullOrEmpty(outputDirectory)) return;

            TarEntry currentEntry;
            while ((currentEntry = tarArchive.GetNextEntry()) != null)
            {
                if (Path.GetFileName(currentEntry.Name) != DCM_XMLFILENAME) continue;

                // The leading "/" gives a separator when the name is later appended to
                // outputDirectory by plain string concatenation, e.g. "out" + "/a/dcm.xml".
                currentEntry.Name = currentEntry.Name.StartsWith("/") ? currentEntry.Name : "/" + currentEntry.Name;
                var entryPath = GetEntryPathInDirectory(outputDirectory, currentEntry.Name);
                // An entry that would land outside outputDirectory is skipped, and the search goes
                // on to the next dcm.xml.
                if (entryPath == null) continue;

                var dirName = Path.GetDirectoryName(entryPath);
                Directory.CreateDirectory(dirName);

                using (var outStream = File.Create(entryPath))
                {
                    var count = 2048;
                    var data = new byte[count];
                    while ((count = tarArchive.Read(data, 0, data.Length)) > 0)
                    {
                        outStream.Write(data, 0, count);
                    }

                    outStream.Flush();
                    outStream.Close();
                }

                break;
            }
        }

        /// <summary>
        /// Joins outputDirectory and entryName, resolves the result to an absolute path, and
        /// returns it only if it starts with the base directory's absolute path, compared
        /// case-insensitively; otherwise it returns null. For "C:\out" and "/../x/dcm.xml" the full
        /// path is C:\x\dcm.xml, which fails the prefix "C:\out\", so the result is null.
        /// </summary>
        private static string GetEntryPathInDirectory(string outputDirectory, string entryName)
        {
            var basePath = Path.GetFullPath(outputDirectory);
            // The trailing separator stops a sibling folder such as "C:\output2" from passing as
            // inside "C:\out".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(outputDirectory + entryName);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// True only if there is a dcm.xml file entry and a DSC_CREATE entry whose directory equals
        /// dcm.xml's directory. Directory entries are ignored. If there are several dcm.xml
        /// entries, the last one's directory is used.
        /// </summary>
        public static bool IsDscCreate(Stream stream)
        {
            string dirPath = null;
            var filePaths = new List<string>();
            using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
            using (var tarArchive = new TarInputStream(gzipStream, Encoding.ASCII))
            {
                TarEntry currentEntry;
                while ((currentEntry = tarArchive.GetNextEntry()) != null)
                {
                    if (currentEntry.IsDirectory) continue;

                    var currentFileName = Path.GetFileName(currentEntry.Name);
                    if (currentFileName == DCM_XMLFILENAME)
                    {
                        dirPath = Path.GetDirectoryName(currentEntry.Name);
                    }
                    else if (currentFileName == DSC_CREATE_FILENAME)
                    {
                        filePaths.Add(Path.GetDirectoryName(currentEntry.Name));
                    }
                }
            }

            return dirPath != null && filePaths.Contains(dirPath);
        }

        public static bool IsDscCreate(string dscFilePath)
        {
            using (var inStream = File.OpenRead(dscFilePath))
            {
                return IsDscCreate(inStream);
            }
        }

        /// <summary>
        /// Compress a directory to tgz file
        /// </summary>
        /// <param name="sourceDirectory">source directory</param>
        /// <param name="tgzFileName">tgz file name</param>
        /// <returns>tgz file path</returns>
        public static string Compress(string sourceDirectory, string tgzFileName)
        {
            // The archive goes into the parent of sourceDirectory. Trimming trailing separators
            // first means "C:\data\pkg\" gives the parent "C:\data", so the output is
            // C:\data\<tgzFileName>.
            var tgzFilePath = Path.Combine(Path.GetDirectoryName(sourceDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), tgzFileName);

            using (var outStream = File.Create(tgzFilePath))
            using (var gzStream = new GZipOutputStream(outStream))
            {
                // Level 1 is the fastest deflate setting and gives less compression than higher
                // levels.
                gzStream.SetLevel(1);
                var tarArchive = TarArchive.CreateOutputTarArchive(gzStream);

                AddDirectoryFilesToTar(tarArchive, sourceDirectory, string.Empty);

                // Closing the tar archive here, before the usings end, writes the tar
                // end-of-archive blocks into the gzip stream.
                tarArchive.Close();

                return tgzFilePath;
            }
        }

        /// <summary>
        /// Strips the name from the first ".dcm" onward, or keeps the whole name if it has none:
        /// "a.dcm.tgz" gives "a" and "a.tgz" gives "a.tgz".
        /// </summary>
        private static string GetTargetFolderPath(string tgzFilePath, string outputDirectory)
        {
            var tgzFileName = Path.GetFileName(tgzFilePath);
            return tgzFileName.IndexOf(DCM_DATA_FILE_SUFFIX) != -1
                ? Path.Combine(outputDirectory, tgzFileName.Remove(tgzFileName.IndexOf(DCM_DATA_FILE_SUFFIX)))
                : Path.Combine(outputDirectory, tgzFileName);
        }

        /// <summary>
        /// GetFiles lists a folder's own files before it descends into subfolders, so a match at
        /// the top level wins over deeper ones. Returns an empty string if nothing matches.
        /// </summary>
        private static string GetFilePathByName(string dirPath, string fileName)
        {
            var filePaths = new List<string>();
            GetFiles(dirPath, filePaths);
            foreach (var path in filePaths)
            {
                if (Path.GetFileName(path) == fileName)
                {
                    return path;
                }
            }

            return string.Empty;
        }

        private static void GetFiles(string dirPath, List<string> fileNames)
        {
            var files = Directory.GetFiles(dirPath);
            foreach (var file in files)
            {
                fileNames.Add(file);
            }
            var dirs = Directory.GetDirectories(dirPath);
            foreach (var dir in dirs)
            {
                GetFiles(dir, fileNames);
            }
        }

        /// <summary>
        /// dirName builds up the relative path from the root, so entry names look like sub\dcm.xml
        /// and not absolute paths. Only files get entries, so empty subfolders are left out.
        /// </summary>
        private static void AddDirectoryFilesToTar(TarArchive tarArchive, string sourceDirectory, string dirName)
        {
            //Add file
            var files = Directory.GetFiles(sourceDirectory);
            foreach (var file in OrderedFileNames(files))
            {
                var entry = TarEntry.CreateEntryFromFile(file);
                entry.Name = Path.Combine(dirName, Path.GetFileName(file));
                tarArchive.WriteEntry(entry, true);
            }

            //Add directory
            var dirs = Directory.GetDirectories(sourceDirectory);
            foreach (var dir in dirs)
            {
                AddDirectoryFilesToTar(tarArchive, dir, Path.Combine(dirName, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// Lazily yields dcm.xml first, then every other file in its original order, so in each
        /// folder dcm.xml comes before its neighbours in the tar.
        /// </summary>
        private static IEnumerable<string> OrderedFileNames(string[] fileNames)
        {
            var dcmXml = fileNames.FirstOrDefault(file => Path.GetFileName(file) == DCM_XMLFILENAME);
            if (!string.IsNullOrEmpty(dcmXml))
            {
                yield return dcmXml;
            }

            foreach (var file in fileNames.Where(file => Path.GetFileName(file) != DCM_XMLFILENAME))
            {
                yield return file;
            }
        }
    }
}
