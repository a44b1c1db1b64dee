using System;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common.Windows
{
    /// <summary>
    /// Wraps the native tree view messages so nodes can carry a state image and an overlay index,
    /// callable from any thread.
    /// </summary>
    public class TreeViewEx : TreeView
    {
        private const int CONST_TVM_GETIMAGELIST = 0x1108;
        private const int CONST_TVM_SETIMAGELIST = 0x1109;
        private const int CONST_TVM_GETITEM = 0x110C;
        private const int CONST_TVM_SETITEM = 0x110D;

        private const int CONST_TVIS_STATEIMAGEMASK = 0xF000;
        private const int CONST_TVIF_STATE = 8;
        private const int CONST_TVIF_ALL = 15;
        private const int CONST_TVSIL_STATE = 2;

        private ImageList imageList = null;

        /// <summary>
        /// Gets or sets the state image list.
        /// </summary>
        public ImageList StateImageList
        {
            get
            {
                return imageList;
            }
            set
            {
                this.imageList = value;

                // Attach the StateImageList to the TreeView
                if (imageList != null)
                {
                    // The list read back from the control must match the one just set. Setting
                    // the property to null only clears the field and sends nothing to the control.
                    User32Dll.SendMessage(this.Handle, (IntPtr)CONST_TVM_SETIMAGELIST, (IntPtr)CONST_TVSIL_STATE, imageList.Handle);
                    if (User32Dll.SendMessage(this.Handle, (IntPtr)CONST_TVM_GETIMAGELIST, (IntPtr)CONST_TVSIL_STATE, IntPtr.Zero) != imageList.Handle)
                    {
                        throw new ArgumentException($"Failed to set state image list for TreeView control");
                    }
                }
            }
        }
		
        /// <summary>
        /// Sets the state image of the item.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="imageIndex">Index of the image.</param>
        public void SetStateImage(TreeNode node, int imageIndex)
        {
            // Without a state image list there is nothing to index, so the call is silently
            // ignored.
            if(imageList == null)
                return;

            if (InvokeRequired)
            {
                // Re-enters on the UI thread and blocks until the native call has run there.
                this.Invoke(new SetStateImageInvoker(SetStateImage), node, imageIndex);
                return;
            };
            TVITEM item = new TVITEM();
            item.mask = CONST_TVIF_STATE;
            item.stateMask = CONST_TVIS_STATEIMAGEMASK;
            item.hItem = node.Handle;
            // The state image index lives in bits 12 to 15, so index 3 becomes 0x3000. Only 0 to
            // 15 fit within the state image mask.
            item.state = (uint)(imageIndex << 12);
            TVITEM item1 = item;
            User32Dll.SendMessage(this.Handle, (IntPtr)CONST_TVM_SETITEM, IntPtr.Zero, ref item1);                
        }
		
        private delegate void SetStateImageInvoker(TreeNode node, int imageIndex);

        /// <summary>
        /// Delegate for the GetStateImage method.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private delegate int GetStateImageInvoker(TreeNode node);

        /// <summary>
        /// Get the state image of the item
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public int GetStateImage(TreeNode node)
        {
            if (InvokeRequired)
                return (int)this.Invoke(new GetStateImageInvoker(GetStateImage), node);

            TVITEM item = new TVITEM();
            item.mask = CONST_TVIF_ALL;
            item.stateMask = CONST_TVIS_STATEIMAGEMASK;
            item.hItem = node.Handle;

            TVITEM item1 = item;
            User32Dll.SendMessage(this.Handle, (IntPtr)CONST_TVM_GETITEM, IntPtr.Zero, ref item1);
            // Shifting back by 12 turns 0x3000 into index 3. Overlay bits below bit 12 are dropped
            // by the shift.
            return (int)(item1.state >> 12);
        }

        private const int CONST_TVIS_OVERLAYMASK = 0xF00;

        private delegate bool SetNodeOverlayImageInvoker(TreeNode node, int overlayIndex);

        // Sets the overlay for an specific node
        // Valid index range is from 0 to 4, where 0 removes the overlay
        // Returns false if the overlay is already set or could not be set
        public bool SetNodeOverlayImage(
            TreeNode node,
            int overlayIndex)
        {
            if (InvokeRequired)
            {
                // Invoke returns object, so the result is cast back to bool.
                return (bool)Invoke(new SetNodeOverlayImageInvoker(SetNodeOverlayImage), node, overlayIndex);
            }

            try
            {
                // Overlay indexes outside 0 to 4 are rejected without touching the control.
                if (overlayIndex < 0 || overlayIndex > 4)
                {
                    return false;
                }

                TVITEM item;
                item = new TVITEM();

                item.mask = CONST_TVIF_ALL;
                item.hItem = node.Handle;
                item.stateMask = CONST_TVIS_OVERLAYMASK;
                // The current state is read first, so that an unchanged overlay reports false.
                User32Dll.SendMessage(this.Handle, (IntPtr)CONST_TVM_GETITEM, IntPtr.Zero, ref item);

                // The overlay sits in bits 8 to 11, so index 2 compares as 0x200.
                if ((int)(item.state & CONST_TVIS_OVERLAYMASK) == overlayIndex << 8)
                {
                    return false;
                }

                item.mask = CONST_TVIF_ALL;
                // Only the overlay bits are written, which leaves the state image and other flags
                // as they were.
                item.stateMask = CONST_TVIS_OVERLAYMASK;
                item.state = (uint)(overlayIndex << 8);
                User32Dll.SendMessage(this.Handle, (IntPtr)CONST_TVM_SETITEM, IntPtr.Zero, ref item);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }

    public class TalnelioTreeView : TreeView
    {
        protected override void WndProc(ref Message m)
        {
            // A left double click (message 515) is answered with a zero result and never reaches the base tree view.
            if (m.Msg == (int)WindowsMessages.WM_LBUTTONDBLCLK)
            {
                m.Result = IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
