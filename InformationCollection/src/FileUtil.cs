/*
 * Two file helpers. Compress zips a folder and then deletes it, and does nothing if the folder is
 * absent. Create replaces any existing file at the path with the given text.
 */
using System.IO;

namespace InformationCollection
{
    public static class FileUtil
    {
        public static void Compress(string sourceFolder, string destPath)
        {
            if (Directory.Exists(sourceFolder))
            {
                System.IO.Compression.ZipFile.CreateFromDirectory(sourceFolder, destPath);
                // The delete runs only after the archive call returns, so an exception from the
                // zip leaves the folder in place.
                Directory.Delete(sourceFolder, true);
            }
        }

        public static void Create(string content, string destPath)
        {
            if (File.Exists(destPath))
            {
                File.Delete(destPath);
            }

            using (TextWriter writer = File.CreateText(destPath))
            {
                writer.Write(content);
            }
        }
    }
}
