using System;
using System.IO;
using System.IO.Compression;

namespace Selnevel.BRIDEMEX.MC.Installer
{
    public static class PlugginInstaller
    {
        public const string Updater = "updater.exe";
        public const string UpdaterPath = @"updater\";

        private const string ConfigDir = @"resource\plugins\";
        private const string UpdaterZip = "updater.zip";
        /// <summary>
        /// This path is computed once per process, so every call shares one random folder under the
        /// temp directory; each extraction still gets its own GUID-named file.
        /// </summary>
        private static readonly string m_tmpFoler = Path.Combine(Path.GetTempPath(), @"xmc", Path.GetRandomFileName());


        public static void TryUpdateUpdator(string webappPath, string packagePath)
        {
            using (FileStream fileStream = new FileStream(packagePath, FileMode.Open, FileAccess.Read))
            using (ZipArchive archive = new ZipArchive(fileStream))
            {
                var zipEntry = archive.GetEntry(UpdaterZip);
                if (zipEntry != null)
                {
                    if (!Directory.Exists(m_tmpFoler))
                    {
                        Directory.CreateDirectory(m_tmpFoler);
                    }

                    string tmpString = m_tmpFoler + "\\updater.zip_" + Guid.NewGuid().ToString();
                    zipEntry.ExtractToFile(tmpString, true);

                    string installPath = webappPath + UpdaterPath;
                    // The existing updater folder is deleted first because ExtractToDirectory
                    // fails when a target file already exists.
                    if (Directory.Exists(installPath))
                    {
                        Directory.Delete(installPath, true);
                    }

                    ZipFile.ExtractToDirectory(tmpString, installPath);
                }
            }
        }

        public static Result Install(string webappPath, string packagePath, string uri)
        {
            // Exceptions from opening or extracting the package are not caught here and reach the
            // caller of Install or InstallPlugin.
            TryUpdateUpdator(webappPath, packagePath);

            string args = $"--app={FormatArgument(webappPath)} --configDir={FormatArgument(webappPath + ConfigDir)} --install={FormatArgument(packagePath)}";
            return InstallerRunner.Exec(webappPath, webappPath + UpdaterPath + Updater, args);
        }

        public static Result Uninstall(string webappPath, string packageName, string uri)
        {
            string args = $"--app={FormatArgument(webappPath)} --configDir={FormatArgument(webappPath + ConfigDir)} --uninstall={FormatArgument(packageName)}";
            return InstallerRunner.Exec(webappPath, webappPath + UpdaterPath + Updater, args);
        }


        public static bool InstallPlugin(string webappPath, string packagePath, string uri, out string stdout, out string stderr)
        {
            Result result = Install(webappPath, packagePath, uri);
            stdout = result.StandardOutput;
            stderr = result.StandardError;

            return result.ExitCode == 0;
        }

        public static bool UninstallPlugin(string webappPath, string name, string uri, out string stdout, out string stderr)
        {
            Result result = Uninstall(webappPath, name, uri);

            stdout = result.StandardOutput;
            stderr = result.StandardError;

            return result.ExitCode == 0;
        }

        static string FormatArgument(string arg)
        {
            // Quotes are stripped and one trailing backslash is dropped so it cannot escape the
            // closing quote; for example, C:\app\ becomes "C:\app".
            arg = arg.Replace("\"", "");
            if (arg.EndsWith(@"\"))
            {
                arg = arg.Substring(0, arg.Length - 1);
            }
            return $"\"{arg}\"";
        }
    }
}
