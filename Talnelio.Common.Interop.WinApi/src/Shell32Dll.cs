using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
    /// <summary>
    /// P/Invoke declarations over shell32 that the common code calls.
    /// </summary>
    public static class Shell32Dll
    {
        /// <summary>
        /// lpResult must be a buffer of at least MAX_PATH characters; a result above 32 is success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Ansi)]
        public static extern int FindExecutableA(string lpFile, string lpDirectory, [Out] string lpResult);
    }
}
