using System;
using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
    /// <summary>
    /// P/Invoke declarations over comctl32 that the common code calls.
    /// </summary>
    public static class ComCtl32
    {
        [DllImport("comctl32.dll")]
        public static extern bool ImageList_SetOverlayImage(IntPtr himl, int iImage, int iOverlay);
    }
}
