/*
 * Manages the external updater program that installs and removes plugins. TryUpdateUpdator takes
 * an updater.zip out of a downloaded package and unpacks it over the agent's updater folder.
 * CallUpdater runs updater\mca-updater.exe from the agent directory with the given arguments. A
 * package must be processed by TryUpdateUpdator before CallUpdater runs for its new updater to be
 * used.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using NLog;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Plugins
{
    internal static class PluginInstaller
    {
        private const string UpdaterPath = @"updater\";
        private const string Updater = @"updater\mca-updater.exe";
        private const string UpdaterZip = @"updater.zip";

        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One random subfolder under the system temp directory per process. Extracted archives are
        /// not deleted here.
        /// </summary>
        private static readonly string m_tmpFoler = Path.Combine(Path.GetTempPath(), "renrilio-agent", Path.GetRandomFileName());

        public static void TryUpdateUpdator(string baseDir, string packagePath)
        {
            using (var packageStrem = new FileStream(packagePath, FileMode.Open, FileAccess.Read))
            using (var archive = new ZipArchive(packageStrem))
            {
                var entry = archive.GetEntry(UpdaterZip);
                if (entry == null)
                    return;

                if (!Directory.Exists(m_tmpFoler))
                    Directory.CreateDirectory(m_tmpFoler);

                // The GUID suffix keeps each extraction distinct inside the shared temp folder.
                var zipFilePath = m_tmpFoler + @"\" + UpdaterZip + "_" + Guid.NewGuid();
                entry.ExtractToFile(zipFilePath, true);
                s_logger.Info("Update updater executable.");

                // This is plain concatenation, so baseDir must end with a directory separator, as
                // AppDomain's BaseDirectory normally does.
                var updaterPath = baseDir + UpdaterPath;
                // The old folder is deleted first because ExtractToDirectory throws if a target
                // file already exists.
                if (Directory.Exists(updaterPath))
                    Directory.Delete(updaterPath, true);
                ZipFile.ExtractToDirectory(zipFilePath, updaterPath);
            }
        }

        /// <summary>
        /// Blocks until the updater exits. Its output streams are redirected and drained
        /// asynchronously, so a chatty updater cannot fill the pipe.
        /// </summary>
        public static void CallUpdater(string workingDir, string args)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(Path.Combine(workingDir, Updater), args)
                {
                    WorkingDirectory = workingDir,
                    UseShellExecute = false,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            process.Start();
            // No OutputDataReceived or ErrorDataReceived handlers are attached, so the lines read
            // are discarded.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
        }
    }
}
