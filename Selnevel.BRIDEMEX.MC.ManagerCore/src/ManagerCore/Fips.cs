/*
 * Reports whether the Windows FIPS algorithm policy registry value is set to 1.
 */
using Microsoft.Win32;

namespace Selnevel.BRIDEMEX.MC.ManagerCore
{
    /// <summary>
    /// Provides methods for determining if Windows is in FIPS mode
    /// </summary>
    public static class Fips
    {
        /// <summary>
        /// This is read once when the type initializes and then cached, so IsInFipsMode misses a
        /// policy change until restart. IsWindowsInFipsMode reads the registry on every call.
        /// </summary>
        static private bool s_isInFipsMode = IsWindowsInFipsMode();

        public static bool IsWindowsInFipsMode()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy"))
            {
                if (key != null)
                {
                    if ((int)key.GetValue("Enabled", 0) == 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool IsInFipsMode()
        {
            return s_isInFipsMode;
        }
    }
}
