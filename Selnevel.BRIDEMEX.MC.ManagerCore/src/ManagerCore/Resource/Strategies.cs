/*
 * Reads every file in a named subfolder of Resource/strategies into a dictionary, keyed by file
 * name without extension, with the file's text as the value.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NLog;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Resource
{
    public static class Strategies
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static string s_strategiesPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resource", "strategies");

        public static Dictionary<string, string> GetStrategies(string directoryName)
        {
            var strategies = new Dictionary<string, string>();
            var directory = new DirectoryInfo(Path.Combine(s_strategiesPath, directoryName));

            // A missing folder yields an empty dictionary rather than an error.
            if (!directory.Exists) return strategies;

            foreach (var file in directory.GetFiles())
            {
                string content = ReadFileContent(file.FullName);
                if (content != null)
                {
                    // Two files with the same base name but different extensions make Add throw.
                    strategies.Add(Path.GetFileNameWithoutExtension(file.Name), content);
                }
            }

            return strategies;
        }

        private static string ReadFileContent(string filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception)
            {
                // An unreadable file is logged and skipped, so the other files still load.
                logger.Info("Failed to read file. path:" + filePath + ".");
                return null;
            }
        }
    }
}
