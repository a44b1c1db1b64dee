/*
 * Takes a one-time snapshot of a directory's metadata through long-path helpers. The constructor
 * fills every property by slicing the path string and by reading a handle opened on the normalized
 * path. Nothing refreshes the values later except another call to ToFileInfoLongPath, and because
 * the properties have public setters, callers can also overwrite them.
 */
using System;
using System.IO;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Principal;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.LongPath;

namespace Talnelio.Common.IO {
    public class LongPathDirectoryInfo {
        #region Properties (10) 

        public FileAttributes Attributes { get; set; }

        public DateTime CreationTime { get; set; }

        public string Directory { get; set; }

        public bool Exists { get; set; }

        public string Extension { get; set; }

        public string FullName { get; set; }

        public DateTime LastAccessTime { get; set; }

        public DateTime LastWriteTime { get; set; }

        public long Length { get; set; }

        public string Name { get; set; }

        #endregion Properties 

        #region Constructors (1) 

        public LongPathDirectoryInfo(string path) {
            ToFileInfoLongPath(path);
        }

        #endregion Constructors 

        #region Methods (1) 

        public void ToFileInfoLongPath(string path) {
            string normalizedPath = LongPathCommon.NormalizeLongPath(path);

            // With no dot in the last segment, the extension is empty. For
            // "a\b.txt" the result is "txt", without the dot.
            int lastDot = path.LastIndexOf('.');
            Extension = lastDot > path.LastIndexOfAny(new[] { '\\', '/' }) ? path.Substring(lastDot + 1) : string.Empty;
            FullName = LongPathCommon.GetFullName(path);
            Name = path;
            // The parent ends at the last separator, a backslash or (outside Windows) a slash.
            Directory = path.Substring(0, path.LastIndexOfAny(new[] { '\\', '/' }));

            BY_HANDLE_FILE_INFORMATION fileData;
            // The handle is opened for reading with FileShare.ReadWrite, so other readers and
            // writers are not blocked. It is closed as soon as the size and times are copied out.
            var handle = LongPathDirectory.GetFileHandle(normalizedPath,
             FileAccess.Read, FileShare.ReadWrite, FileOptions.None);
            Kernel32Dll.GetFileInformationByHandle(handle, out fileData);
            handle.Close();
            FileAttributes fileAttributes = LongPathDirectory.GetDirectoryAttributes(path);
            // DateTime.FromFileTime reads each raw value as 100-nanosecond intervals since 1601
            // UTC and returns local time.
            long creationTimeRaw = LongPathCommon.FromFileTime(fileData.CreationTime);
            long lastAccessTimeRaw = LongPathCommon.FromFileTime(fileData.LastAccessTime);
            long lastWriteTimeRaw = LongPathCommon.FromFileTime(fileData.LastWriteTime);

            Attributes = fileAttributes;
            // Exists reflects only the directory bit, so a path that names a file gives false.
            Exists = (fileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
            CreationTime = DateTime.FromFileTime(creationTimeRaw);
            LastAccessTime = DateTime.FromFileTime(lastAccessTimeRaw);
            LastWriteTime = DateTime.FromFileTime(lastWriteTimeRaw);
            // The size is the high word shifted up 32 bits and ORed with the low word: high 1 and
            // low 5 give 4,294,967,301.
            Length = ((long) fileData.FileSizeHigh) << 32 | fileData.FileSizeLow;
        }

        #endregion Methods 
    }
}
