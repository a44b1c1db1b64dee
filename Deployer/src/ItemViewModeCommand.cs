/*
 * Switches the item grid in one store's panel between list view layouts. The abstract base holds
 * the store and the target View and applies that View. Each subclass only sets its own View in its
 * constructor, which runs after the base constructor has set Details, so the subclass value wins.
 * ListViewModeCommand also widens the first column.
 */
using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2
{
	public abstract class ItemViewModeCommand : Command
	{
		/// <summary>
		/// Layout applied to the panel's grid; it is Details unless a subclass constructor replaces
		/// it.
		/// </summary>
		protected View _viewMode;
		protected InfoStore _infoStore;

		public ItemViewModeCommand(InfoStore infoStore)
			:base()
		{
			_viewMode = View.Details;
			_infoStore = infoStore;
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				// A null store disables every view mode command.
				return _infoStore != null;
			}
		}

		protected override bool ConcreteExecute()
		{
				InfoStorePanel panel = MainForm.Instance.GetPanelOfStore(_infoStore);
				// A store with no panel on the main form is left unchanged, yet the command still
				// reports success.
				if (panel != null)
				{
					panel.Grid.View = _viewMode;
				}
				return true;
		}
	} //end class ItemViewModeCommand

	#region DetailsViewModeCommand

	public class DetailsViewModeCommand : ItemViewModeCommand
	{
		public DetailsViewModeCommand(InfoStore infoStore)
			: base(infoStore)
		{
			_viewMode = View.Details;
		}

		public override string Description
		{
			get { return "Details View Mode"; }
		}
	} //end class DetailsViewModeCommand

	#endregion
	#region SmallIconsViewModeCommand

	public class SmallIconsViewModeCommand : ItemViewModeCommand
	{
		public SmallIconsViewModeCommand(InfoStore infoStore)
			: base(infoStore)
		{
			_viewMode = View.SmallIcon;
		}
		public override string Description
		{
			get { return "Small Icons View Mode"; }
		}
	} //end class SmallIconsViewModeCommand

	#endregion
	#region TilesViewModeCommand

	public class TileViewModeCommand : ItemViewModeCommand
	{
		public TileViewModeCommand(InfoStore infoStore)
			: base(infoStore)
		{
			_viewMode = View.Tile;
		}
		public override string Description
		{
			get { return "Tile View Mode"; }
		}
	} //end class TileViewModeCommand

	#endregion
	#region ListViewModeCommand

	public class ListViewModeCommand : ItemViewModeCommand
	{
		public ListViewModeCommand(InfoStore infoStore)
			: base(infoStore)
		{
			_viewMode = View.List;
		}

		public override string Description
		{
			get { return "List View Mode"; }
		}

		protected override bool ConcreteExecute()
		{
			InfoStorePanel panel = MainForm.Instance.GetPanelOfStore(_infoStore);
			if (panel != null)
			{
				panel.Grid.View = _viewMode;
				// The width is set only when the grid has at least one column, so that index 0
				// exists.
				if ((panel.Grid.Columns != null) && (panel.Grid.Columns.Count > 0))
				{
					// The first column gets a fixed width of 300 in List layout.
					panel.Grid.Columns[0].Width = 300;
				}
			}
			return true;
		}
	} //end class ListViewModeCommand

	#endregion
} //end namespace Talnelio.DE2
