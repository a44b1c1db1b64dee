/*
 * Wraps three shlwapi.dll exports. Only auto-complete checks the platform first; the other two are
 * called directly, so they need Windows.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Talnelio.Common.Interop.WinApi
{
    public static class ShlwApiDll
    {
		[DllImport("shlwapi.dll", EntryPoint="SHAutoComplete")]
		private static extern Int32 SHAutoCompleteNative(IntPtr hwndEdit, SHAutoCompleteFlags dwFlags);

		/// <summary>
		/// Outside Windows there is no shlwapi: Mono's text boxes get no shell auto-complete, and S_OK is returned.
		/// </summary>
		public static Int32 SHAutoComplete(IntPtr hwndEdit, SHAutoCompleteFlags dwFlags)
		{
			// .NET resolves a DllImport only when it is first called, so this check means shlwapi
			// is never loaded on other platforms.
			return Environment.OSVersion.Platform == PlatformID.Win32NT ? SHAutoCompleteNative(hwndEdit, dwFlags) : 0;
		}

		/// <summary>
		/// CharSet.Auto chooses the Unicode or ANSI export. The caller sizes pszOut to hold cchMax
		/// characters.
		/// </summary>
		[DllImport("shlwapi.dll", EntryPoint="PathCompactPathEx", CharSet = CharSet.Auto)]
		public static extern bool PathCompactPathEx([Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);

		/// <summary>
		/// Writes a readable size string into pszBuf and returns a pointer to it, or zero on
		/// failure.
		/// </summary>
		[DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr StrFormatByteSize(long qdw, [Out] StringBuilder pszBuf, int cchBuf);
    }
}
