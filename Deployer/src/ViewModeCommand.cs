/*
 * Switches the item grid of one info store's panel between the Details and List views. The switch
 * runs a ListViewModeCommand or DetailsViewModeCommand for that store. The panel is looked up once
 * when the command is built. Because the command may run asynchronously, every grid access is
 * marshalled to the grid's thread.
 */
using System.Windows.Forms;
using Talnelio.Common.Windows;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;


namespace Talnelio.DE2
{
	/// <summary>
	/// Toggles the item grid of an InfoStore between details and list view.
	/// </summary>
	internal class ViewModeCommand : Command
	{
		private InfoStore _infoStore;
		private InfoStorePanel _panel;
		public ViewModeCommand(InfoStore infoStore)
		{
			_infoStore = infoStore;
			// The panel is fetched once here; later changes to which panel shows the store are not
			// picked up.
			_panel = MainForm.Instance.GetPanelOfStore(_infoStore);
		}

		public override string Description
		{
			get { return ""; }
		}

		protected override bool ConcreteEnabled
		{
			// Only the store is checked; the panel found in the constructor is not.
			get { return _infoStore != null; }
		}

		protected override bool ConcreteExecute()
		{
		    if (_panel.Grid.InvokeRequired)
		    {
		        // BeginInvoke queues the switch and returns at once, so true is returned before
		        // the view has changed.
		        _panel.Grid.BeginInvoke(new MethodInvoker(ChangeGridView));
		    }
		    else
		    {
		        ChangeGridView();
		    }
           
			return true;
		}

		private void ChangeGridView()
		{
			// Rechecked so the method is also correct when called directly from a background
			// thread.
			if (_panel.Grid.InvokeRequired)
			{
				_panel.Grid.BeginInvoke(new MethodInvoker(ChangeGridView));
				return;
			}
			ItemViewModeCommand itemModeCommand = null;
					
				
			
			// Details becomes List and List becomes Details. Any other view leaves itemModeCommand
			// null, so nothing runs.
			if (_panel.Grid.View == View.Details)
			{
				itemModeCommand = new ListViewModeCommand(_infoStore);
				
			}
			else if (_panel.Grid.View == View.List)
			{
				itemModeCommand = new DetailsViewModeCommand(_infoStore);
				
			}

			if (itemModeCommand != null)
			{
					itemModeCommand.Execute();

			}

		}

		/// <summary>
		/// Allows asynchronous execution, which is why ConcreteExecute and ChangeGridView marshal
		/// to the grid's thread.
		/// </summary>
		public override bool CanExecuteAsync
		{
			get
			{
				return true;
			}
		}
	}
}
