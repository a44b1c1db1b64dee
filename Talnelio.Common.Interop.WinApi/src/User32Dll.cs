using System;
using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
    /// <summary>
    /// P/Invoke declarations over user32 that the common code calls.
    /// </summary>
    public static class User32Dll
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, IntPtr msg, IntPtr wParam, ref TVITEM lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, IntPtr msg, IntPtr wParam, ref POINT lParam);

        [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        private static extern bool LockWindowUpdateNative(IntPtr hWndLock);

        /// <summary>Outside Windows there is no user32: no window's drawing is locked.</summary>
        public static bool LockWindowUpdate(IntPtr hWndLock)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && LockWindowUpdateNative(hWndLock);
        }

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, IntPtr lpszWindow);

        [DllImport("user32.dll")]
        public static extern void mouse_event(uint dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SystemParametersInfo(SystemParametersInfo uiAction, int uiParam, ref NONCLIENTMETRICS pvParam, int fWinIni);
    }
}
