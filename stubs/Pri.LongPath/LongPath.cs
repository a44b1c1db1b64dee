// Stand-in for Pri.LongPath: the same calls as System.IO's File, Directory, Path and FileInfo,
// done by System.IO itself (Mono has no MAX_PATH limit to work around). Only the members the
// project calls.
using System.IO;

namespace Pri.LongPath
{
    public static class File
    {
        public static FileStream OpenRead(string path) { return System.IO.File.OpenRead(path); }
        public static FileStream Open(string path, FileMode mode) { return System.IO.File.Open(path, mode); }
        public static FileStream Create(string path) { return System.IO.File.Create(path); }
        public static bool Exists(string path) { return System.IO.File.Exists(path); }
        public static StreamWriter CreateText(string path) { return System.IO.File.CreateText(path); }
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) { return System.IO.File.Open(path, mode, access, share); }
        public static FileAttributes GetAttributes(string path) { return System.IO.File.GetAttributes(path); }
        public static void SetAttributes(string path, FileAttributes attributes) { System.IO.File.SetAttributes(path, attributes); }
        public static void Copy(string source, string destination) { System.IO.File.Copy(source, destination); }
        public static void Delete(string path) { System.IO.File.Delete(path); }
        public static void WriteAllText(string path, string contents) { System.IO.File.WriteAllText(path, contents); }
    }

    public static class Directory
    {
        public static bool Exists(string path) { return System.IO.Directory.Exists(path); }
        public static DirectoryInfo CreateDirectory(string path) { System.IO.Directory.CreateDirectory(path); return new DirectoryInfo(path); }
        public static string[] GetFiles(string path) { return System.IO.Directory.GetFiles(path); }
        public static string[] GetFileSystemEntries(string path) { return System.IO.Directory.GetFileSystemEntries(path); }
        public static void Delete(string path, bool recursive) { System.IO.Directory.Delete(path, recursive); }
        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption) { return System.IO.Directory.GetFiles(path, searchPattern, searchOption); }
    }

    public static class Path
    {
        public static string Combine(string path1, string path2) { return System.IO.Path.Combine(path1, path2); }
        public static string GetFileName(string path) { return System.IO.Path.GetFileName(path); }
        public static string GetExtension(string path) { return System.IO.Path.GetExtension(path); }
        public static string GetFullPath(string path) { return System.IO.Path.GetFullPath(path); }
        public static char[] GetInvalidPathChars() { return System.IO.Path.GetInvalidPathChars(); }
        public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
        public static readonly char AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;
        public static readonly char PathSeparator = System.IO.Path.PathSeparator;
        public static readonly char VolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;
    }

    public class FileInfo
    {
        private readonly System.IO.FileInfo _info;

        public FileInfo(string fileName) { _info = new System.IO.FileInfo(fileName); }

        public bool Exists { get { return _info.Exists; } }
        public string FullName { get { return _info.FullName; } }
        public string Name { get { return _info.Name; } }
        public long Length { get { return _info.Length; } }
        public string DirectoryName { get { return _info.DirectoryName; } }

        public FileStream Open(FileMode mode, FileAccess access, FileShare share) { return _info.Open(mode, access, share); }
    }

    public class DirectoryInfo
    {
        private readonly System.IO.DirectoryInfo _info;

        public DirectoryInfo(string path) { _info = new System.IO.DirectoryInfo(path); }

        public bool Exists { get { return _info.Exists; } }
        public string FullName { get { return _info.FullName; } }
        public string Name { get { return _info.Name; } }
        public DirectoryInfo Parent { get { return _info.Parent == null ? null : new DirectoryInfo(_info.Parent.FullName); } }
        public DirectoryInfo Root { get { return new DirectoryInfo(_info.Root.FullName); } }
    }
}
