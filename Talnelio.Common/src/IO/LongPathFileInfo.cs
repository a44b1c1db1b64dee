using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.LongPath;

namespace Talnelio.Common.IO {
    public class LongPathFileInfo {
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

        /// <summary>
        /// Initializes a new instance of the LongPathFileInfo class.
        /// </summary>
        /// <param name="path">Th path of the file.</param>
        #region Constructors (1) 

        public LongPathFileInfo(string path) {
            ToFileInfoLongPath(path);
        }

        #endregion Constructors 

        /// <summary>
        /// Fills all the other properties with the relevant information based upon 
        /// the supplied file path.
        /// </summary>
        /// <param name="path">The path to the file of interest.</param>
        #region Methods (1) 

        public void ToFileInfoLongPath(string path) {
            // Normalized only for the handle call. The other properties are taken from the raw
            // path, so they keep whatever form the caller used.
            string normalizedPath = LongPathCommon.NormalizeLongPath(path);

            Exists = LongPathFile.Exists(path);
            // Without a dot in the name the extension is empty. "x\report.pdf" gives "pdf".
            int lastDot = path.LastIndexOf('.');
            Extension = lastDot > path.LastIndexOfAny(new[] { '\\', '/' }) ? path.Substring(lastDot + 1) : string.Empty;
            FullName = LongPathCommon.GetFullName(path);
            // Name and Directory split at the last separator, a backslash or (outside Windows) a
            // slash. "C:\a\b.txt" gives "b.txt" and "C:\a".
            int lastIndexOfBackSlash = path.LastIndexOfAny(new[] { '\\', '/' });
            Name = path.Substring(lastIndexOfBackSlash + 1);
            Directory = path.Substring(0, lastIndexOfBackSlash);

            BY_HANDLE_FILE_INFORMATION fileData;
            // The handle is opened share-read only, so a file another process holds open for
            // writing makes this throw.
            SafeFileHandle handle = LongPathFile.GetFileHandle(normalizedPath,
             FileMode.Open, FileAccess.Read, FileShare.Read, FileOptions.None);
            Kernel32Dll.GetFileInformationByHandle(handle, out fileData);
            handle.Close();
            FileAttributes fileAttributes = LongPathFile.GetFileAttributes(path);
            long creationTimeRaw = LongPathCommon.FromFileTime(fileData.CreationTime);
            long lastAccessTimeRaw = LongPathCommon.FromFileTime(fileData.LastAccessTime);
            long lastWriteTimeRaw = LongPathCommon.FromFileTime(fileData.LastWriteTime);

            Attributes = fileAttributes;
            CreationTime = DateTime.FromFileTime(creationTimeRaw);
            LastAccessTime = DateTime.FromFileTime(lastAccessTimeRaw);
            LastWriteTime = DateTime.FromFileTime(lastWriteTimeRaw);
            // High and low 32-bit halves joined into a 64-bit size.
            Length = ((long) fileData.FileSizeHigh) << 32 | fileData.FileSizeLow;
        }

        #endregion Methods 
    }
}
