/*
 * Defines plain data carriers for drag operations between info store views: DragData wraps a
 * collection of items, InfoDragEventArgs pairs the originating manager with the dragged items, and
 * InfoDragDropEventArgs adds the receiving manager, the item dropped on and the requested action.
 * All fields are public and are set only by the shown constructors, with no validation.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common.IoC;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
	#region Drag and drop data

	public class DragData
	{
		public InfoItemCollection	InfoItems;
	}

    /// <summary>
    /// Holds data related to a Drag event.
    /// </summary>
    public class InfoDragEventArgs : EventArgs
    {
        public InfoStoreVisualManager Source;
        public InfoItemCollection DraggedItems;

        public InfoDragEventArgs(InfoStoreVisualManager source, InfoItemCollection draggedItems)
        {
            Source = source;
            DraggedItems = draggedItems;
        }
    }

	/// <summary>
	/// Holds data related to a Drag'n'Drop event.
	/// </summary>
    public class InfoDragDropEventArgs : EventArgs
	{
		public InfoStoreVisualManager	Source;
        public InfoStoreVisualManager    Target;
        public InfoItemCollection DraggedItems;
        public InfoItem TargetItem;
		public DragDropAction	Action;

		/// <summary>
		/// Each argument is stored exactly as passed, so any of them, including the target item,
		/// may be null.
		/// </summary>
		public InfoDragDropEventArgs(InfoStoreVisualManager source, InfoStoreVisualManager target, InfoItemCollection draggedItems, InfoItem targetItem, DragDropAction action)
		{
			Source = source;
			Target = target;
            DraggedItems = draggedItems;
            TargetItem = targetItem;
			Action = action;
		}
	}

	#endregion
}
