/*
 * Reads hardware, OS, service and update details from WMI, plus the .NET Framework 4.x release
 * from the registry, and formats each as report text. Every WMI query goes through
 * GetManagementCollection, which selects all instances of the class named by a WmiType member. The
 * five WMI-backed Get methods catch any exception and return GET_FAIL filled with its message.
 * GetDotNetVersion and ServiceExist have no such catch and let errors reach the caller.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Text;

namespace InformationCollection
{
    public static class WmiUtil
    {
        /// <summary>
        /// Member names become WMI class names through ToString, so renaming one changes the query.
        /// </summary>
        internal enum WmiType
        {
            Win32_PhysicalMemory,
            Win32_Processor,
            Win32_LogicalDisk,
            Win32_Service,
            Win32_QuickFixEngineering,
            Win32_OperatingSystem,
        }

        /// <summary>
        /// Public so that ProgramInfo can reuse it; {0} takes an exception message.
        /// </summary>
        public static readonly string GET_FAIL = "Failed to get info since {0}";

        private static readonly string QUERY_STRING_PREFIX = "SELECT * FROM ";

        /// <summary>
        /// Bytes per gigabyte (1024³); every division by it is integer division and truncates.
        /// </summary>
        private static readonly ulong SIZE_TO_GB = 1024 * 1024 * 1024;

        private static readonly string MEMORY_SYNTAX_CAPACITY = "Capacity";
        private static readonly string MEMORY_RESULT = "Total: {0} GB";

        private static readonly string CPU_SYNTAX_NAME = "Name";
        private static readonly string CPU_SYNTAX_NUMBEROFCORES = "NumberOfCores";
        private static readonly string CPU_RESULT_NAME = "Name: ";
        private static readonly string CPU_RESULT_CORES = "Cores: ";

        private static readonly string DISK_SYNTAX_NAME = "Name";
        private static readonly string DISK_SYNTAX_SIZE = "Size";
        private static readonly string DISK_SYNTAX_FREESPACE = "FreeSpace";
        private static readonly string DISK_RESULT_VOLUME = "Volume: ";
        private static readonly string DISK_RESULT_TOTAL = "Total: {0} GB";
        private static readonly string DISK_RESULT_AVAILABLE = "Available: {0} GB";

        private static readonly string SERVICE_SYNTAX_NAME = "Name";
        private static readonly string SERVICE_SYNTAX_STATE = "State";
        private static readonly string SERVICE_SYNTAX_PATH = "PathName";
        private static readonly string SERVICE_STATE_RUNNING = "Running";

        private static readonly string QFE_SYNTAX_HOTFIXID = "HotFixID";

        private static readonly string OS_SYNTAX_CAPTION = "Caption";
        private static readonly string OS_SYNTAX_VERSION = "Version";
        private static readonly string OS_RESULT_OS = "OS: ";
        private static readonly string OS_RESULT_VERSION = "Version: ";

        public static string GetTotalMemoryInfo()
        {
            try
            {
                ulong totalMemory = 0;
                foreach (ManagementObject obj in GetManagementCollection(WmiType.Win32_PhysicalMemory.ToString()))
                {
                    // Each module is truncated to whole GB before summing: two 8589934592-byte
                    // modules give 8 + 8 = 16, while a 536870912-byte module adds 0. The cast to
                    // ulong matches WMI's uint64 Capacity.
                    totalMemory += (ulong)obj[MEMORY_SYNTAX_CAPACITY] / SIZE_TO_GB;
                }
                return string.Format(MEMORY_RESULT, totalMemory);
            }
            catch (Exception ex)
            {
                return string.Format(GET_FAIL, ex.Message);
            }
        }

        public static string GetCpuInfo()
        {
            try
            {
                StringBuilder res = new StringBuilder();
                // Writes one Name line and one Cores line for each processor instance, so a
                // machine with several sockets lists each one.
                foreach (ManagementObject obj in GetManagementCollection(WmiType.Win32_Processor.ToString()))
                {
                    res.AppendLine(CPU_RESULT_NAME + obj[CPU_SYNTAX_NAME].ToString());
                    res.AppendLine(CPU_RESULT_CORES + obj[CPU_SYNTAX_NUMBEROFCORES].ToString());
                }
                return res.ToString();
            }
            catch (Exception ex)
            {
                return string.Format(GET_FAIL, ex.Message);
            }
        }

        public static string GetDiskInfo()
        {
            try
            {
                StringBuilder res = new StringBuilder();
                foreach (ManagementObject obj in GetManagementCollection(WmiType.Win32_LogicalDisk.ToString()))
                {
                    // Disks that report no Size are skipped. For the rest, sizes are shown in
                    // whole GB: 256060514304 bytes shows as 238.
                    if (obj[DISK_SYNTAX_SIZE] != null)
                    {
                        res.AppendLine(DISK_RESULT_VOLUME + obj[DISK_SYNTAX_NAME].ToString());
                        res.AppendLine(string.Format(DISK_RESULT_TOTAL, ((ulong)obj[DISK_SYNTAX_SIZE] / SIZE_TO_GB).ToString()));
                        res.AppendLine(string.Format(DISK_RESULT_AVAILABLE, ((ulong)obj[DISK_SYNTAX_FREESPACE] / SIZE_TO_GB).ToString()));
                        res.AppendLine();
                    }
                }
                return res.ToString();
            }
            catch (Exception ex)
            {
                return string.Format(GET_FAIL, ex.Message);
            }
        }

        public static string GetRunningServiceInfo()
        {
            try
            {
                StringBuilder res = new StringBuilder();
                foreach (ManagementObject obj in GetManagementCollection(WmiType.Win32_Service.ToString()))
                {
                    // Exact, case-sensitive comparison with Running; services in any other state
                    // are left out.
                    if (obj[SERVICE_SYNTAX_STATE].ToString().Equals(SERVICE_STATE_RUNNING))
                    {
                        res.AppendLine(obj[SERVICE_SYNTAX_NAME].ToString());
                    }
                }
                return res.ToString();
            }
            catch (Exception ex)
            {
                return string.Format(GET_FAIL, ex.Message);
            }
        }

        public static string GetWinowsUpdateInfo()
        {
            try
            {
                StringBuilder res = new StringBuilder();
                foreach (ManagementObject obj in GetManagementCollection(WmiType.Win32_QuickFixEngineering.ToString()))
                {
                    // One hotfix ID per line, in the order WMI returns them.
                    res.AppendLine(obj[QFE_SYNTAX_HOTFIXID].ToString());
                }
                return res.ToString();
            }
            catch (Exception ex)
            {
                return string.Format(GET_FAIL, ex.Message);
            }
        }

        public static string GetOsInfo()
        {
            try
            {
                StringBuilder res = new StringBuilder();
                foreach (ManagementObject obj in GetManagementCollection(WmiType.Win32_OperatingSystem.ToString()))
                {
                    res.AppendLine(OS_RESULT_OS + obj[OS_SYNTAX_CAPTION].ToString());
                    res.AppendLine(OS_RESULT_VERSION + obj[OS_SYNTAX_VERSION].ToString());
                }
                return res.ToString();
            }
            catch (Exception ex)
            {
                return string.Format(GET_FAIL, ex.Message);
            }
        }

        public static string GetDotNetVersion()
        {
            // Opens the 32-bit view of HKLM, so the same key is read from both 32- and 64-bit
            // processes. A missing key or Release value yields the not-detected message.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    int releaseKey = (int)ndpKey.GetValue("Release");
                    // E.g. a Release of 394802 fails the three 4.7 checks and matches 4.6.2,
                    // giving "4.6.2 (release=394802)".
                    return string.Format("{0} (release={1})", CheckFor45PlusVersion(releaseKey), releaseKey);
                }
                else
                {
                    return ".NET Framework Version 4.5 or later is not detected.";
                }
            }

            // Checking the version using >= enables forward compatibility.
            string CheckFor45PlusVersion(int releaseKey)
            {
                // Thresholds run from highest to lowest, so the first match is the newest version
                // the key reaches; a value below every threshold falls through to the final
                // message.
                if (releaseKey >= 461808)
                    return "4.7.2 or later";
                if (releaseKey >= 461308)
                    return "4.7.1";
                if (releaseKey >= 460798)
                    return "4.7";
                if (releaseKey >= 394802)
                    return "4.6.2";
                if (releaseKey >= 394254)
                    return "4.6.1";
                if (releaseKey >= 393295)
                    return "4.6";
                if (releaseKey >= 379893)
                    return "4.5.2";
                if (releaseKey >= 378675)
                    return "4.5.1";
                if (releaseKey >= 378389)
                    return "4.5";

                return "No 4.5 or later version detected";
            }
        }

        /// <summary>
        /// Scans every Win32_Service instance for an exact match on Name. The out values are reset
        /// to empty first, so a miss returns false with both empty, while a hit returns the first
        /// match's State and raw PathName.
        /// </summary>
        public static bool ServiceExist(string serviceName, out string serviceState, out string servicePath)
        {
            serviceState = string.Empty;
            servicePath = string.Empty;
            foreach (ManagementObject obj in GetManagementCollection(WmiType.Win32_Service.ToString()))
            {
                if (obj[SERVICE_SYNTAX_NAME].ToString().Equals(serviceName))
                {
                    serviceState = obj[SERVICE_SYNTAX_STATE].ToString();
                    servicePath = obj[SERVICE_SYNTAX_PATH].ToString();
                    return true;
                }
            }

            return false;
        }

        private static ManagementObjectCollection GetManagementCollection(string wmiType)
        {
            // The query is the prefix plus the class name, e.g. SELECT * FROM Win32_Service, run
            // against the searcher's default namespace.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(QUERY_STRING_PREFIX + wmiType);
            return searcher.Get();
        }

    }
}
