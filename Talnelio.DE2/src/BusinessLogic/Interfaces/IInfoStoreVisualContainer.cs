using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// The window that holds the info store panels (the main form, the metadata editor): the visual
	/// managers reach the other stores, the toolbar and the drag and drop state through it.
	/// </summary>
	public interface IInfoStoreVisualContainer
	{
		Form CurrentForm { get; }
		ToolTip ToolTip { get; }
		bool DragAndDropInProgress { get; }

		event EventHandler<InfoDragDropEventArgs> DragDropEnded;
		event EventHandler<InfoItemsEventArgs> ItemSelectionChanged;

		string AddToolBarImage(Image image);
		InfoStoreVisualManager GetVisualManager(InfoStore infoStore);
		InfoStore GetSourceInfoStore();
		InfoStore GetTargetInfoStore();
		void SetSourceInfoStoreFocus(InfoStore sourceInfoStore);
		void SetTargetInfoStoreFocus(InfoStore targetInfoStore);
		void NotifyStartDragDrop(InfoStoreVisualManager dragSource, InfoItemCollection draggedItems);
		void NotifyEndDragDrop(InfoStoreVisualManager dragTarget, InfoItem targetItem, DragDropAction action);
		void NotifySelectionChanged(int selectedCount, int totalCount);
		void NotifyVisualManagerFocused(InfoStoreVisualManager vm);
		void ShowProperties();
		InfoItemCollection ShowDeploymentTarget(InfoItemCollection sourceItems, ActionType action);
		void NavigateToPropertySet(InfoItemPropertySet propertySet);
		InfoStorePanel AddStore(InfoStore infoStore, InfoStoreLocation location, bool replaceExisting);
	}
}

namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// A control that shows info items (the tree, the grids).
	/// </summary>
	public interface IInfoStoreVisualControl
	{
		Talnelio.DE2.BusinessLogic.InfoItem GetInfoItemAtCursor();
	}
}

namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// A visual manager that gives the icons for the property sets and properties of its store.
	/// </summary>
	public interface IPropertiesInfoStoreVisualSupport
	{
		System.Drawing.Image PropertySetIcon { get; }
		System.Drawing.Image PropertyItemIcon { get; }
	}
}
