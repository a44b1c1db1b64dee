/*
 * Lists file system entries that match a wildcard, using the Win32 FindFirstFileW and
 * FindNextFileW calls, with optional recursion. It also offers helpers that shorten a path for
 * display, sanitize folder names, and rebuild a path from its directory names. Dir splits the
 * scope into a directory and a pattern. DirInternal collects the matches in one directory, and
 * when recursive it calls SubdirectoryMatches, which calls DirInternal again for each
 * subdirectory, so the two recurse into each other. The static constructor sets up the
 * invalid-handle sentinel and the reserved folder name list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Specialized;

using Talnelio.Common;

namespace Talnelio.Common
{
	using Talnelio.Common.Interop.WinApi;

	public class DirUtil
	{
		#region static fields
		/// <summary>
		/// This is the -1 handle that FindFirstFileW returns when the search cannot start or
		/// nothing matches.
		/// </summary>
		static readonly IntPtr INVALID_HANDLE_VALUE;
		const int ERROR_NO_MORE_FILES = 18;
		const int FILE_ATTRIBUTE_DIRECTORY = 16;
		static readonly string[] s_invalidFolders;
		#endregion

		#region properties
		public static string[] InvalidFolderNames
		{
			get
			{
				// The array is cloned so that callers cannot change the shared list used by
				// GetValidFileSystemFolderName.
				return (string[])s_invalidFolders.Clone();
			}
		}
		#endregion

		#region static constructor
		static DirUtil()
		{
			INVALID_HANDLE_VALUE = new IntPtr(-1);
			s_invalidFolders = new string[]
			{
				("squiggles"),
				("self"),
				("parent"),
				("null"),
				("semicolon"),
				("paipe"),
				("colon"),
				("equal"),
				("plus"),
				("tilda"),
				("PRN"),
				("AUX"),
				("CON"),
				("NUL"),
				("CLOCK$"),
				("COM1"),
				("COM2"),
				("COM3"),
				("LPT1"),
				("LPT2"),
				("LPT3"),
			};
		}
		#endregion

		#region Path related
		public static string CompactPath(string longPathName, int wantedLength)
		{
			// The capacity and the count passed to the API include the terminating null. With
			// wantedLength 20, the buffer holds 21 characters and the result is at most 20
			// characters long.
			StringBuilder sb = new StringBuilder(wantedLength + 1);

			ShlwApiDll.PathCompactPathEx(sb, longPathName, wantedLength + 1, 0);

			return sb.ToString();
		}
		#endregion

		#region public static methods
		#region Dir equivalent

		public static string[] Dir(string searchScope, bool recursive, bool showDirs, bool dirsOnly)
		{
			// For example, "C:\\data\\*.txt" splits into dir "C:\\data\\" and pattern "*.txt".
			// With no backslash, i is -1, so dir is "" and the whole scope becomes the pattern.
			int i = searchScope.LastIndexOf('\\');
			string dir = searchScope.Substring(0, i + 1);
			string pattern = searchScope.Substring(i + 1);
			return DirInternal(dir, pattern, recursive, showDirs, dirsOnly);
		}

		static string[] DirInternal(string dir, string pattern, bool recursive, bool showDirs, bool dirsOnly)
		{
			WIN32_FIND_DATAW fd = default(WIN32_FIND_DATAW);

			StringCollection sc = new StringCollection();

			IntPtr h = Kernel32Dll.FindFirstFileW(dir + pattern, ref fd);

			if (h == INVALID_HANDLE_VALUE)
			{
				// Even when nothing matches here, a recursive search still descends, because
				// subdirectories may hold matches.
				return recursive ? SubdirectoryMatches(dir, pattern, showDirs, dirsOnly) : Collection.EmptyArray<string>.Instance;
			}
			do
			{
				if (fd.cFileName != "." && fd.cFileName != "..")
				{
					bool isDir = (fd.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) == FILE_ATTRIBUTE_DIRECTORY;
					// With dirsOnly set, only directories are kept and showDirs is ignored.
					// Otherwise showDirs decides whether directories are listed along with files.
					if (dirsOnly ? isDir : (showDirs || !isDir))
					{
						sc.Add(dir + fd.cFileName);
					}
				}
			}
			while (Kernel32Dll.FindNextFileW(h, ref fd) != 0);
			int ret = Kernel32Dll.GetLastError();
			if (ret == ERROR_NO_MORE_FILES)
			{
				Kernel32Dll.FindClose(h);
			}
			if (recursive)
			{
				// Subdirectory results are appended after this directory's own matches, so a
				// directory's entries come before those of its children.
				sc.AddRange(SubdirectoryMatches(dir, pattern, showDirs, dirsOnly));
			}
			string[] ret1 = new string[sc.Count];
			sc.CopyTo(ret1, 0);
			return ret1;
		}

		static string[] SubdirectoryMatches(string dir, string pattern, bool showDirs, bool dirsOnly)
		{
			// Every subdirectory is entered, whatever its name, and searched with the same pattern.
			StringCollection sc = new StringCollection();
			WIN32_FIND_DATAW fd = default(WIN32_FIND_DATAW);
			IntPtr h = Kernel32Dll.FindFirstFileW(dir + "*", ref fd);
			if (h == INVALID_HANDLE_VALUE)
			{
				return Collection.EmptyArray<string>.Instance;
			}
			do
			{
				if (fd.cFileName != "." && fd.cFileName != ".." && (fd.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) == FILE_ATTRIBUTE_DIRECTORY)
				{
					// The trailing backslash is added because DirInternal joins dir and pattern by
					// plain concatenation.
					sc.AddRange(DirInternal(dir + fd.cFileName + "\\", pattern, true, showDirs, dirsOnly));
				}
			}
			while (Kernel32Dll.FindNextFileW(h, ref fd) != 0);
			Kernel32Dll.FindClose(h);
			string[] ret = new string[sc.Count];
			sc.CopyTo(ret, 0);
			return ret;
		}
		#endregion

		#region GetValidFileSystemName
		public static string GetValidFileSystemFolderName(string path)
		{
			// The path is split on '/', '\\' and the path-list separator. Empty tokens, such as
			// those from "x//y", are skipped, and the kept segments are rejoined with '\\'.
			string[] tokens = path.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar, Path.PathSeparator });
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < tokens.Length; ++i)
			{
				if (string.IsNullOrEmpty(tokens[i]))
				{
					continue;
				}
				string s;
				s = FileUtil.GetValidFileSystemName(tokens[i]);
				// Trim spaces or dots...
				// Remove spaces and dots following name
				s = s.TrimEnd(new char[] { ' ', '.' });
				// Remove spaces and dots preceding name
				s = s.TrimStart(new char[] { ' ', '.' });
				string[] invalidNames = InvalidFolderNames;
				for (int j = 0; j < invalidNames.Length; j++)
				{
					string invalidname = invalidNames[j];
					//always ignoring case

					int comp = string.Compare(s, invalidname, true);
					if (comp == 0)
					{
						s += ("CDAADADu");
					}
				}

				sb.Append(s);
				sb.Append("\\");
			}
			// This removes the trailing backslash that follows the last segment.
			return sb.ToString().TrimEnd(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar, Path.PathSeparator });
		}
		#endregion
		#region IsValid
		public static bool IsValid(string path)
		{
			// The regex is built on every call, and IsMatch succeeds if the pattern matches
			// anywhere in the path.
			Regex re = new Regex("KCCDDuKADOACODD");
			return re.IsMatch(path);
		}
		#endregion
		#region RemoveTrailingSpaceofFolderNames
		public static string RemoveTrailingSpaceofFolderNames(string folderPath)
		{
			string Files = "";
			try
			{
				// The Uri constructor rejects relative paths, and any exception like that leads to
				// the catch, which returns the input unchanged.
				Uri uri = new Uri(folderPath);
				DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

				do
				{
					// Walking from the leaf up to the root, each directory name is prepended, so
					// the path is rebuilt from DirectoryInfo.Name values.
					Files = Path.Combine(dirInfo.Name, Files);

					// For a UNC path, reaching the top level combines the accumulated names with a
					// fixed prefix and the Uri host.
					if (uri.IsUnc && dirInfo.Parent == null)
					{
						// Captures shared for uppermost folder extraction
						return Path.Combine(("ODADAddyCDADDO") + uri.Host, Files);
					}

					// Get the parent directory.
					dirInfo = dirInfo.Parent;
				}
				while (dirInfo != null);
				if (Files != "")
				{
					return Files;
				}
				return folderPath;
			}
			catch
			{
				return folderPath;
			}
		}
		#endregion
		#endregion
	}
}
