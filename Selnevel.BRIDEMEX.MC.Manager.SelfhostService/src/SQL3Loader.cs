using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.SelfhostService
{
    // sqlite 3.dll will be loaded dynamically, because sqlite 3.dll in DLL root folder is needed by Manager.Core. if it is load statically, it will not 
    // able to overwrite during install, thus cause a failure
    internal static class NativeMethods
    {
        // function prototype
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int sqlite3_callback(IntPtr param, int size, IntPtr rec, IntPtr colName);

        /// <summary>
        /// Returns sqlite's result code and hands back the connection in ppDb; filename must be a
        /// zero-terminated byte string, which Test builds.
        /// </summary>
        public static int sqlite3_open(byte[] filename, out IntPtr ppDb)
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so only the binary
            // matching the process is ever called.
            if (IntPtr.Size == 8)
            {
                return x64.sqlite3_open(filename, out ppDb);
            }
            return x86.sqlite3_open(filename, out ppDb);
        }

        public static int sqlite3_close(IntPtr db)
        {
            if (IntPtr.Size == 8)
            {
                return x64.sqlite3_close(db);
            }
            return x86.sqlite3_close(db);
        }

        public static int sqlite3_exec(IntPtr db, string sql, sqlite3_callback cb, IntPtr callBackParam, out IntPtr errMsg)
        {
            if (IntPtr.Size == 8)
            {
                return x64.sqlite3_exec(db, sql, cb, callBackParam, out errMsg);
            }
            return x86.sqlite3_exec(db, sql, cb, callBackParam, out errMsg);
        }

        public static void sqlite3_free(IntPtr ptr)
        {
            if (IntPtr.Size == 8)
            {
                x64.sqlite3_free(ptr);
            }
            else
            {
                x86.sqlite3_free(ptr);
            }
        }

        private static class x64
        {
            [DllImport(@"bin\x64\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int sqlite3_open(byte[] filename, out IntPtr pDb);

            [DllImport(@"bin\x64\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int sqlite3_close(IntPtr db);

            [DllImport(@"bin\x64\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int sqlite3_exec(IntPtr db, string sql, sqlite3_callback cb, IntPtr callBackParam,
                out IntPtr errMsg);

            [DllImport(@"bin\x64\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void sqlite3_free(IntPtr ptr);
        }

        private static class x86
        {

            [DllImport(@"bin\x86\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int sqlite3_open(byte[] filename, out IntPtr pDb);

            [DllImport(@"bin\x86\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int sqlite3_close(IntPtr db);

            [DllImport(@"bin\x86\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern int sqlite3_exec(IntPtr db, string sql, sqlite3_callback cb, IntPtr callBackParam,
                out IntPtr errMsg);

            [DllImport(@"bin\x86\sqlite3.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void sqlite3_free(IntPtr ptr);
        }
    }

    /// <summary>
    /// we need to make a pre sqlite 3 load check, so we can provide the friendly message to customer,
    /// i.e. the machine need to install Microsoft C++ 2012 runtime libary.
    /// </summary>
    public static class SQL3LoadTester
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public static bool Test(string dbfile, string passwd) 
        {
            if (!File.Exists(dbfile))
            {
                s_logger.Debug("{0} not found", dbfile);
                return true; 
            }

            IntPtr dbHandle = IntPtr.Zero;
            try
            {
                s_logger.Info("try to open sqlite db file using sqlite3.dll.");

                // Re-encodes the path from the system default code page into UTF-8, which
                // sqlite3_open expects. The resize then appends one zero byte as the C terminator,
                // so "a.db" becomes 5 bytes ending in 0.
                byte[] fileName = Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(dbfile));
                Array.Resize(ref fileName, fileName.Length + 1);
                NativeMethods.sqlite3_open(fileName, out dbHandle);
                s_logger.Info("open sqlite3 db file success.");

                //if file has been encrypted, it means faile was been properly loaded
                ExecuteSql(dbHandle, "PRAGMA key ='" + (passwd ?? string.Empty).Replace("'", "''") + "'", null);
                s_logger.Info("open crypted sqlite3 db file success.");
                return true;
            }
            catch (Exception ex) { s_logger.Warn(ex, ex.Message); return false; }
            finally
            {
                // Stays IntPtr.Zero when open never ran, for example when the library could not be
                // loaded, so close is skipped in that case.
                if (dbHandle != IntPtr.Zero)
                {
                    NativeMethods.sqlite3_close(dbHandle);
                }
            }
        }

        /// <summary>
        /// Runs sql through sqlite3_exec and turns a nonzero result code into an Exception holding
        /// the code and sqlite's error text.
        /// </summary>
        private static void ExecuteSql(IntPtr handle, string sql, NativeMethods.sqlite3_callback callback)
        {
            IntPtr errorMsg = IntPtr.Zero;

            try
            {
                // Test passes a null callback, so any result rows are not read.
                int rc = NativeMethods.sqlite3_exec(handle, sql, callback, IntPtr.Zero, out errorMsg);
                if (rc != 0)
                {
                    throw new Exception("SQL execution error (" + rc + "): " + Marshal.PtrToStringAnsi(errorMsg));
                }
            }
            finally
            {
                // Runs on both success and failure; the error text has already been copied into
                // the exception message before this frees it.
                NativeMethods.sqlite3_free(errorMsg);
            }
        }
    }

}
