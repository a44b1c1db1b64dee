using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common.LongPath
{
    /// <summary>
    /// Directory operations with support for long names, the counterpart of LongPathFile.
    /// </summary>
    public static class LongPathDirectory
    {
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public static IEnumerable<string> EnumerateDirectoriesRecursive(string path, string searchPattern, SearchOption searchOption)
        {
            return WindowsForm(path, Directory.EnumerateDirectories(path, searchPattern, searchOption));
        }

        /// <summary>
        /// The callers split paths at backslashes, as on Windows; outside Windows (with Mono's
        /// MONO_IOMAP) the part below the given path is joined with backslashes too.
        /// </summary>
        private static IEnumerable<string> WindowsForm(string path, IEnumerable<string> found)
        {
            if (Path.DirectorySeparatorChar == '\\')
                return found;
            string root = path.TrimEnd('/', '\\');
            return found.Select(p => root + p.Substring(root.Length).Replace('/', '\\'));
        }

        /// <summary>
        /// With Errors.IgnoreInaccessible, folders that can't be read are passed over with what is
        /// below them; otherwise the first one throws.
        /// </summary>
        public static IEnumerable<string> EnumerateDirectoriesRecursive(string path, string searchPattern, SearchOption searchOption, Errors errors)
        {
            if ((errors & Errors.IgnoreInaccessible) == 0)
                return EnumerateDirectoriesRecursive(path, searchPattern, searchOption);
            var found = new List<string>();
            var pending = new Stack<string>();
            pending.Push(path);
            while (pending.Count > 0)
            {
                string[] children;
                try
                {
                    children = Directory.GetDirectories(pending.Pop(), searchPattern);
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                foreach (var child in children)
                {
                    found.Add(child);
                    if (searchOption == SearchOption.AllDirectories)
                        pending.Push(child);
                }
            }
            return WindowsForm(path, found);
        }

        public static IEnumerable<string> EnumerateFilesRecursive(string path, string searchPattern, SearchOption searchOption)
        {
            return WindowsForm(path, Directory.EnumerateFiles(path, searchPattern, searchOption));
        }

        /// <summary>
        /// [0] creation, [1] last access, [2] last write, in local time.
        /// </summary>
        public static DateTime[] GetCreationAccessAndModifiedDates(string path)
        {
            return new[] { Directory.GetCreationTime(path), Directory.GetLastAccessTime(path), Directory.GetLastWriteTime(path) };
        }

        public static FileAttributes GetDirectoryAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        /// <summary>
        /// A handle on the directory itself (opened with backup semantics), for
        /// GetFileInformationByHandle.
        /// </summary>
        public static SafeFileHandle GetFileHandle(string normalizedPath, FileAccess access, FileShare share, FileOptions options)
        {
            var handle = Kernel32Dll.CreateFile(normalizedPath, LongPathCommon.ConvertTo(access), (uint)share, IntPtr.Zero,
                OPEN_EXISTING, (uint)options | FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
            if (handle.IsInvalid)
                throw LongPathCommon.GetExceptionFromLastError();
            return handle;
        }
    }
}
