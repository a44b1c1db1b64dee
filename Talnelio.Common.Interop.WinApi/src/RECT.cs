using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
    // A window rectangle as the WM_MOVING message's lParam carries it.
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
