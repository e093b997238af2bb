/*
 * Exposes the SQLite functions open, close, exec and free to managed code. Each public wrapper has
 * the same signature as its import and picks the 64-bit or the 32-bit sqlite3.dll at run time from
 * the process pointer size, so callers never choose a build. The nested x64 and x86 classes hold
 * the actual imports. Only the class whose methods are called gets its library loaded, because
 * P/Invoke binds a DLL on the first call.
 */
using System;
using System.Runtime.InteropServices;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The file name goes over as raw bytes, and SQLite reads them as a zero-terminated UTF-8
        /// string, so the caller has to put a 0 byte at the end. The handle written to ppDb must
        /// later be handed to sqlite3_close.
        /// </summary>
        public static int sqlite3_open(byte[] filename, out IntPtr ppDb)
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one. Loading the DLL built
            // for the other width fails with BadImageFormatException.
            if (IntPtr.Size == 8)
            {
                return x64.sqlite3_open(filename, out ppDb);
            }
            else
            {
                return x86.sqlite3_open(filename, out ppDb);
            }
        }

        public static int sqlite3_close(IntPtr db)
        {
            if (IntPtr.Size == 8)
            {
                return x64.sqlite3_close(db);
            }
            else
            {
                return x86.sqlite3_close(db);
            }
        }

        /// <summary>
        /// When the SQL fails, errMsg receives a message allocated by SQLite, and it has to be
        /// released through sqlite3_free below.
        /// </summary>
        public static int sqlite3_exec(IntPtr db, string sql, sqlite3_callback cb, IntPtr callBackParam, out IntPtr errMsg)
        {
            if (IntPtr.Size == 8)
            {
                return x64.sqlite3_exec(db, sql, cb, callBackParam, out errMsg);
            }
            else
            {
                return x86.sqlite3_exec(db, sql, cb, callBackParam, out errMsg);
            }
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

        /// <summary>
        /// Cdecl matches the native imports. SQLite calls this once per result row with the column
        /// count, the value array and the name array, and a nonzero return aborts exec. The
        /// delegate instance must stay referenced until sqlite3_exec returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int sqlite3_callback(IntPtr param, int size, IntPtr rec, IntPtr colName);

        private static class x64
        {
            /// <summary>
            /// The relative paths keep each build in its own subfolder, so both DLLs can ship side
            /// by side.
            /// </summary>
            [DllImport("x64\\sqlite3.dll", EntryPoint = "sqlite3_open", CallingConvention = CallingConvention.Cdecl)]
            internal extern static int sqlite3_open(byte[] filename, out IntPtr pDb);

            [DllImport("x64\\sqlite3.dll", EntryPoint = "sqlite3_close", CallingConvention = CallingConvention.Cdecl)]
            internal extern static int sqlite3_close(IntPtr db);

            [DllImport("x64\\sqlite3.dll", EntryPoint = "sqlite3_exec", CallingConvention = CallingConvention.Cdecl)]
            internal extern static int sqlite3_exec(IntPtr db, string sql, sqlite3_callback cb, IntPtr callBackParam, out IntPtr errMsg);

            [DllImport("x64\\sqlite3.dll", EntryPoint = "sqlite3_free", CallingConvention = CallingConvention.Cdecl)]
            internal extern static void sqlite3_free(IntPtr ptr);
        }

        private static class x86
        {
            [DllImport("x86\\sqlite3.dll", EntryPoint = "sqlite3_open", CallingConvention = CallingConvention.Cdecl)]
            internal extern static int sqlite3_open(byte[] filename, out IntPtr pDb);

            [DllImport("x86\\sqlite3.dll", EntryPoint = "sqlite3_close", CallingConvention = CallingConvention.Cdecl)]
            internal extern static int sqlite3_close(IntPtr db);

            [DllImport("x86\\sqlite3.dll", EntryPoint = "sqlite3_exec", CallingConvention = CallingConvention.Cdecl)]
            internal extern static int sqlite3_exec(IntPtr db, string sql, sqlite3_callback cb, IntPtr callBackParam, out IntPtr errMsg);

            [DllImport("x86\\sqlite3.dll", EntryPoint = "sqlite3_free", CallingConvention = CallingConvention.Cdecl)]
            internal extern static void sqlite3_free(IntPtr ptr);
        }
    }
}
