/*
 * Static helpers that call native functions through the interop wrappers: they register an
 * image-list entry as an overlay, switch a control's redraw on or off, synthesize a left-button
 * release and compare a text's measured area with a control's area. The methods share no state and
 * need no call order.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common.Windows
{
    public static class Utils
    {
        private const int CONST_WM_SETREDRAW = 11;
        private const uint MOUSEEVENTF_LEFTUP = 4;

        public static void SetImageListOverlayImage(
            ImageList imageList,
            int overlayIndex /* 1 based */,
            int imageIndex)
        {
            if (imageList == null)
            {
                throw new ArgumentNullException("imageList");
            }
            
            if (imageIndex < 0 || imageIndex > (imageList.Images.Count - 1))
            {
                throw new ArgumentOutOfRangeException("imageIndex");
            }

            // Overlay slots run from 1 to 4. Zero is rejected here, unlike in SetNodeOverlayImage,
            // where 0 clears a node's overlay.
            if (overlayIndex < 1 || overlayIndex > 4)
            {
                throw new ArgumentOutOfRangeException("overlayIndex");
            }

            ComCtl32.ImageList_SetOverlayImage(
                imageList.Handle,
                imageIndex,
                overlayIndex);
        }

        public static void FreezePainting(Control control, bool freeze)
        {
            // Passing true sends 0 and turns redraw off. Painting stays off until this is called
            // again with false.
            User32Dll.SendMessage(
                    control.Handle,
                    (IntPtr)CONST_WM_SETREDRAW,
                    (IntPtr)(freeze ? 0 /*false*/ : 1 /* true*/),
                    IntPtr.Zero);
        }

        public static void SendLeftMouseUp()
        {
            User32Dll.mouse_event(
                MOUSEEVENTF_LEFTUP,
                0,
                0,
                0,
                IntPtr.Zero);
        }

        public static Boolean TextOverflowsControl(Control control, String text)
        {
            Size sz = TextRenderer.MeasureText(text, control.Font);
            // Only the areas are compared. For example, a 100x20 control (2000) with 150x12 text
            // (1800) reports no overflow, even though the text is wider.
            if (control.Height * control.Width < sz.Width * sz.Height)
                return true;
            return false;
        }
    }
}
