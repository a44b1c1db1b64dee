using System;
using System.IO;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Talnelio.Common.LongPath
{
    /// <summary>
    /// Path forms and conversions shared by the long-path file and directory helpers.
    /// </summary>
    internal static class LongPathCommon
    {
        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPathPrefix = @"\\?\UNC\";
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;

        /// <summary>
        /// The path in the extended form ("\\?\C:\..." or "\\?\UNC\server\share\...") that the wide
        /// Win32 calls take beyond MAX_PATH.
        /// </summary>
        internal static string NormalizeLongPath(string path)
        {
            return NormalizeLongPath(path, "path");
        }

        internal static string NormalizeLongPath(string path, string parameterName)
        {
            if (path == null)
                throw new ArgumentNullException(parameterName);
            if (path.StartsWith(LongPathPrefix, StringComparison.Ordinal))
                return path;
            if (path.StartsWith(@"\\", StringComparison.Ordinal))
                return LongUncPathPrefix + path.Substring(2);
            return LongPathPrefix + path;
        }

        internal static string GetFullName(string path)
        {
            return path.StartsWith(LongUncPathPrefix, StringComparison.Ordinal) ? @"\\" + path.Substring(LongUncPathPrefix.Length)
                : path.StartsWith(LongPathPrefix, StringComparison.Ordinal) ? path.Substring(LongPathPrefix.Length)
                : path;
        }

        internal static long FromFileTime(FILETIME fileTime)
        {
            return ((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime;
        }

        /// <summary>Win32 access rights for a FileAccess value.</summary>
        internal static uint ConvertTo(FileAccess access)
        {
            uint rights = 0;
            if ((access & FileAccess.Read) == FileAccess.Read)
                rights |= GENERIC_READ;
            if ((access & FileAccess.Write) == FileAccess.Write)
                rights |= GENERIC_WRITE;
            return rights;
        }

        internal static Exception GetExceptionFromLastError()
        {
            return new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Whether the file exists on disk; pathWasAdded is always false, as nothing is kept.
        /// </summary>
        internal static bool IsInExtendedPathCache(string path, out bool pathWasAdded)
        {
            pathWasAdded = false;
            return File.Exists(path);
        }
    }
}
