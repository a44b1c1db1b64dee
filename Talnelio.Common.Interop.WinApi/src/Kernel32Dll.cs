using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Talnelio.Common.Interop.WinApi
{
    /// <summary>
    /// P/Invoke declarations over kernel32 that the common code calls.
    /// </summary>
    public static class Kernel32Dll
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "DeleteFileW")]
        public static extern bool DeleteFile(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "MoveFileW")]
        public static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CopyFileW")]
        public static extern bool CopyFile(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileW")]
        private static extern SafeFileHandle CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "GetFileInformationByHandle")]
        private static extern bool GetFileInformationByHandleW(SafeFileHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetFileAttributesW")]
        private static extern FileAttributes GetFileAttributesW(string lpFileName);

        private static bool OnWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Outside Windows there is no kernel32: the handle then stands for the file or folder's
        /// path (without the \\?\ or \\?\UNC\ prefix), which GetFileInformationByHandle reads.
        /// </summary>
        public static SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile)
        {
            if (OnWindows)
                return CreateFileW(lpFileName, dwDesiredAccess, dwShareMode, lpSecurityAttributes, dwCreationDisposition, dwFlagsAndAttributes, hTemplateFile);
            string path = lpFileName.StartsWith(@"\\?\UNC\") ? @"\\" + lpFileName.Substring(8) : lpFileName.StartsWith(@"\\?\") ? lpFileName.Substring(4) : lpFileName;
            if (!File.Exists(path) && !Directory.Exists(path))
                return new SafeFileHandle(new IntPtr(-1), false);
            var handle = new IntPtr(System.Threading.Interlocked.Increment(ref _lastPathHandle));
            lock (_handlePaths)
                _handlePaths[handle] = path;
            return new SafeFileHandle(handle, false);
        }

        public static bool GetFileInformationByHandle(SafeFileHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation)
        {
            if (OnWindows)
                return GetFileInformationByHandleW(hFile, out lpFileInformation);
            lpFileInformation = new BY_HANDLE_FILE_INFORMATION();
            string path;
            lock (_handlePaths)
            {
                if (!_handlePaths.TryGetValue(hFile.DangerousGetHandle(), out path))
                    return false;
                _handlePaths.Remove(hFile.DangerousGetHandle());
            }
            FileSystemInfo info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            lpFileInformation.FileAttributes = (uint)info.Attributes;
            lpFileInformation.CreationTime = ToFileTime(info.CreationTimeUtc);
            lpFileInformation.LastAccessTime = ToFileTime(info.LastAccessTimeUtc);
            lpFileInformation.LastWriteTime = ToFileTime(info.LastWriteTimeUtc);
            var file = info as FileInfo;
            if (file != null)
            {
                lpFileInformation.FileSizeHigh = (uint)(file.Length >> 32);
                lpFileInformation.FileSizeLow = (uint)file.Length;
            }
            return true;
        }

        public static FileAttributes GetFileAttributes(string lpFileName)
        {
            return OnWindows ? GetFileAttributesW(lpFileName) : File.GetAttributes(lpFileName);
        }

        private static System.Runtime.InteropServices.ComTypes.FILETIME ToFileTime(DateTime utc)
        {
            long value = utc.ToFileTimeUtc();
            return new System.Runtime.InteropServices.ComTypes.FILETIME { dwHighDateTime = (int)(value >> 32), dwLowDateTime = (int)value };
        }

        private static long _lastPathHandle = 0x10000;
        private static readonly System.Collections.Generic.Dictionary<IntPtr, string> _handlePaths = new System.Collections.Generic.Dictionary<IntPtr, string>();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int GetCompressedFileSizeA(string lpFileName, ref int lpFileSizeHigh);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetCompressedFileSizeW(string lpFileName, ref int lpFileSizeHigh);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindFirstFileW(string lpFileName, ref WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int FindNextFileW(IntPtr hFindFile, ref WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateToolhelp32Snapshot(CreateToolhelp32SnapshotFlags dwFlags, uint th32ProcessID);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool IsWow64Process(IntPtr hProcess, ref bool wow64Process);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateActCtxW")]
        private static extern IntPtr CreateActCtxW(ref ACTCTX actctx);

        /// <summary>
        /// Outside Windows there are no activation contexts: the call fails with INVALID_HANDLE_VALUE.
        /// </summary>
        public static IntPtr CreateActCtx(ref ACTCTX actctx)
        {
            return OnWindows ? CreateActCtxW(ref actctx) : new IntPtr(-1);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ActivateActCtx(IntPtr hActCtx, ref IntPtr lpCookie);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeactivateActCtx(int dwFlags, IntPtr lpCookie);
    }
}
