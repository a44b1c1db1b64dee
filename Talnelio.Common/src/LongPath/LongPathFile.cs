using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Talnelio.Common.Interop.WinApi;


namespace Talnelio.Common.LongPath {
    public static class LongPathFile {
        #region Methods (10) 

        // <summary>
        // Determines whether the specified file exists, with support for long names.
        // </summary>
        // <param name="path">The path of the file to check if it exists.</param>
        // <returns>True if the path references an existing file, seen under a path up to
        // 32,767 characters in length.</returns>
        public static bool Exists(string path) {
            bool pathWasAdded;
            // True when the lookup finds the file and did not have to add the path.
            return LongPathCommon.IsInExtendedPathCache(path, out pathWasAdded) && !pathWasAdded;
        }

        // <summary>
        // Deletes the specified file, without support for wildcards in the file name.
        // </summary>
        // <param name="path">The path of the file to delete.</param>
        public static void Delete(string path) {
            // Normalizing puts the path in the form the wide-character Win32 calls take, which is
            // what allows paths beyond the usual limit.
            string alteredPath = LongPathCommon.NormalizeLongPath(path);

            // Wildcards are not expanded, so the name must match a single file exactly.
            bool success = Kernel32Dll.DeleteFile(alteredPath);
            if (!success) {
                // The Win32 call only returns false, so the error code is turned into a managed
                // exception here. This must run right after the failing call, before anything else
                // can change the last error.
                throw LongPathCommon.GetExceptionFromLastError();
            }
        }

        // <summary>
        // Moves the specified file, with support for long names.
        // </summary>
        // <param name="sourcePath">The path of the file to move.</param>
        // <param name="destinationPath">The destination path for the file.</param>
        public static void Move(string sourcePath, string destinationPath) {
            string normSourcePath = LongPathCommon.NormalizeLongPath(sourcePath, "sourcePath");
            string normDestPath = LongPathCommon.NormalizeLongPath(destinationPath, "destPath");

            // The Win32 move refuses an existing destination unless asked otherwise, so a move
            // onto an existing file fails here.
            bool success = Kernel32Dll.MoveFile(normSourcePath, normDestPath);
            if (!success) {
                throw LongPathCommon.GetExceptionFromLastError();
            }
        }

        // <summary>
        // Copies an existing file to a new file, with support for long names.
        // </summary>
        // <param name="sourcePath">The path of the file to copy.</param>
        // <param name="destinationPath">The destination path for the copied file.</param>
        // <param name="overwrite">True if the file can be overwritten; false otherwise.</param>
        public static void Copy(string sourcePath, string destinationPath, bool overwrite) {
            string normSourcePath = LongPathCommon.NormalizeLongPath(sourcePath, "sourcePath");
            string normDestPath = LongPathCommon.NormalizeLongPath(destinationPath, "destPath");

            // The third Win32 argument means "fail if the destination exists", the reverse of
            // overwrite, hence the negation. With overwrite false and an existing target, the copy
            // fails and throws.
            bool success = Kernel32Dll.CopyFile(normSourcePath, normDestPath, !overwrite);
            if (!success) {
                throw LongPathCommon.GetExceptionFromLastError();
            }
        }

        /// <summary>Opens a FileStream on the specified path, having the specified
        /// mode with read, write, or read/write access.</summary>
        /// <param name="path">The path of the file to open.</param>
        /// <param name="mode">A FileMode value that specifies whether a file is created or
        ///   overwritten.</param>
        /// <param name="access">A FileAccess value that specifies the operations that can be
        ///   performed on the file.</param>
        /// <returns>An unshared FileStream that provides access to the specified file.</returns>
        public static FileStream Open(string path, FileMode mode, FileAccess access) {
            // FileShare.None locks out every other opener, including this process, until the
            // stream is closed.
            return Open(path, mode, access, FileShare.None, 0, FileOptions.None);
        }

        /// <summary>Opens a FileStream on the specified path, having the specified
        /// mode with read, write, or read/write access.</summary>
        /// <param name="path">The path of the file to open.</param>
        /// <param name="mode">A FileMode value that specifies whether a file is created or
        ///   overwritten.</param>
        /// <param name="access">A FileAccess value that specifies the operations that can be
        ///   performed on the file.</param>
        /// <param name="share">Specifies how the file will be shared by processes.</param>
        /// <returns>A FileStream that provides access to the specified file.</returns>
        public static FileStream Open(
         string path, FileMode mode, FileAccess access, FileShare share) {
            return Open(path, mode, access, share, 0, FileOptions.None);
        }

        /// <summary>Opens a FileStream on the specified path, having the specified
        /// mode, with read, write, or read/write access, and the specified sharing
        /// option.</summary>
        /// <param name="path">The path of the file to open.</param> 
        /// <param name="mode">A FileMode value that specifies whether a file is created or
        ///   overwritten.</param>
        /// <param name="access">A FileAccess value that specifies the operations that can be
        ///   performed on the file.</param>
        /// <param name="share">Specifies how the file will be shared by processes.</param>
        /// <param name="bufferSize">The number of bytes buffered for reads and writes
        ///   to the file.</param>
        /// <param name="options">The FileOptions value.</param>
        /// <returns>A FileStream that provides access to the specified file.</returns>
        public static FileStream Open(string path, FileMode mode, FileAccess access,
         FileShare share, int bufferSize, FileOptions options) {
            // Zero is taken as "use the default" and becomes 1024 bytes, because the stream
            // constructor rejects a size of zero.
            if (bufferSize == 0) {
                bufferSize = 1024;
            }
            // Outside Windows there is no kernel32 handle to wrap: the stream opens the path itself.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
                return new FileStream(path, mode, access, share, bufferSize, options);
            }
            // The stream's async flag is taken from the options, so it always matches how the
            // handle was opened. A mismatch between the two makes the stream constructor fail.
            return new FileStream(
             GetFileHandle(LongPathCommon.NormalizeLongPath(path), mode, access, share, options),
             access, bufferSize, (options & FileOptions.Asynchronous) == FileOptions.Asynchronous);
        }

        public static SafeFileHandle GetFileHandle(string normalizedPath, FileMode mode,
         FileAccess access, FileShare share, FileOptions options) {
            // FileAccess values do not match the Win32 access rights, so they need converting. The
            // other enums are cast directly below.
            var eAccess = LongPathCommon.ConvertTo(access);
            // FileShare, FileMode and FileOptions share their numeric values with the Win32 share
            // flags, creation dispositions and file flags, so a plain cast passes them straight
            // through.
            var handle = Kernel32Dll.CreateFile(normalizedPath, eAccess, (UInt32) share, IntPtr.Zero,
             (UInt32) mode, (UInt32) options, IntPtr.Zero);
            // Failure comes back as an invalid handle, not an exception, so it is checked here and
            // turned into one.
            if (handle.IsInvalid) {
                throw LongPathCommon.GetExceptionFromLastError();
            }
            return handle;
        }

        //<summary>
        // Gets the creation, access, and modified dates for a file given its path,
        // without using a FileInfo instance.</summary>
        // <param name="path">The file, the dates of which are to be retrieved.</param>
        // <returns>An array holding the creation, last access and last write times.</returns>
        public static DateTime[] GetCreationAccessAndModifiedDates(string path) {
            // Fixed order: [0] creation, [1] last access, [2] last write.
            var datesArray = new DateTime[3];
            BY_HANDLE_FILE_INFORMATION fileData;
            SafeFileHandle handle = GetFileHandle(LongPathCommon.NormalizeLongPath(path), FileMode.Open,
                 FileAccess.Read, FileShare.ReadWrite, FileOptions.None);
            Kernel32Dll.GetFileInformationByHandle(handle, out fileData);
            // The handle is closed before the conversions because they need only the copied
            // structure.
            handle.Close();
            long creationTimeRaw = LongPathCommon.FromFileTime(fileData.CreationTime);
            long lastAccessTimeRaw = LongPathCommon.FromFileTime(fileData.LastAccessTime);
            long lastWriteTimeRaw = LongPathCommon.FromFileTime(fileData.LastWriteTime);
            // The raw value counts 100-nanosecond ticks since 1601 UTC. FromFileTime converts it
            // to local time.
            datesArray[0] = DateTime.FromFileTime(creationTimeRaw);
            datesArray[1] = DateTime.FromFileTime(lastAccessTimeRaw);
            datesArray[2] = DateTime.FromFileTime(lastWriteTimeRaw);
            return datesArray;
        }

        //<summary>
        // Gets the FileAttributes for a given file.</summary>
        // <param name="path">The file for which the attributes are to be retrieved.</param>
        // <returns>A bitmask of FileAttributes that represents the attributes of the file.</returns>
        public static FileAttributes GetFileAttributes(string path) {
            // The path goes to Win32 unnormalized, so this call gets no long-path handling.
            return Kernel32Dll.GetFileAttributes(path);
        }

        #endregion
    }
}
