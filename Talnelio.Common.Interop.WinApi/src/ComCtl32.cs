using System;
using System.Runtime.InteropServices;

namespace Talnelio.Common.Interop.WinApi
{
    /// <summary>
    /// P/Invoke declarations over comctl32 that the common code calls.
    /// </summary>
    public static class ComCtl32
    {
        [DllImport("comctl32.dll", EntryPoint = "ImageList_SetOverlayImage")]
        private static extern bool ImageList_SetOverlayImageNative(IntPtr himl, int iImage, int iOverlay);

        /// <summary>
        /// Outside Windows there is no comctl32: Mono's image lists draw no overlays, so none is set.
        /// </summary>
        public static bool ImageList_SetOverlayImage(IntPtr himl, int iImage, int iOverlay)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && ImageList_SetOverlayImageNative(himl, iImage, iOverlay);
        }
    }
}
