using System;
using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
    /// <summary>
    /// Header of a WM_NOTIFY message (Win32 NMHDR).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NMHDR
    {
        public IntPtr hwndFrom;
        public IntPtr idFrom;
        public int code;
    }
}
