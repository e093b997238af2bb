/*
 * Builds a plain-text machine report from WMI and registry queries and writes it to a file. Get
 * stacks labelled sections in a fixed order, each filled by one WmiUtil call. Save writes that
 * text to environment.txt in the given folder.
 */
using System.Text;

namespace InformationCollection
{
    public static class EnvironmentInfo
    {
        private static readonly string SAVE_FILE_NAME = "environment.txt";

        public static void Save(string destFolder)
        {
            FileUtil.Create(Get(), destFolder + SAVE_FILE_NAME);
        }

        public static string Get()
        {
            StringBuilder res = new StringBuilder();

            res.AppendLine("=========OS Info========");
            res.AppendLine(WmiUtil.GetOsInfo());

            res.AppendLine("=========Total Memory========");
            res.AppendLine(WmiUtil.GetTotalMemoryInfo());
            // The memory line has no trailing newline of its own, so this blank line separates it
            // from the next section; the same holds for the .NET line below.
            res.AppendLine();

            res.AppendLine("=========CPU Info========");
            res.AppendLine(WmiUtil.GetCpuInfo());

            res.AppendLine("=========Disk Info========");
            res.AppendLine(WmiUtil.GetDiskInfo());

            res.AppendLine("=========.Net Framework Version========");
            res.AppendLine(WmiUtil.GetDotNetVersion());
            res.AppendLine();

            res.AppendLine("=========Running Service Info========");
            res.AppendLine(WmiUtil.GetRunningServiceInfo());

            res.AppendLine("=========Windows Update History========");
            res.AppendLine(WmiUtil.GetWinowsUpdateInfo());

            return res.ToString();
        }
    }
}
