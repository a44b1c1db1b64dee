/*
 * Asks the user to confirm removing a file system root, then removes it asynchronously. When the
 * root has deployed descendants, the user is warned first, and a Yes starts an undeploy of all
 * items whose completion handler goes on to the removal. PerformRemove runs a
 * RemoveFileSystemRootCommand, and once that has executed the project is saved. Each handler
 * detaches itself when it runs.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.FileSystem.MessageBoxes;
#endregion

namespace Talnelio.DE2.FileSystem
{
	/// <summary>
	/// Command for deleting a File system root from the project
	/// </summary>
	public class StartRemoveFileSystemRootCommand : InfoStoreVisualManagerCommand
	{
		#region Constructors

		public StartRemoveFileSystemRootCommand()
		{}
		public StartRemoveFileSystemRootCommand(InfoStoreVisualManager manager, InfoItem item)
			:base(manager, item)
		{}

		public StartRemoveFileSystemRootCommand(InfoStoreVisualManager manager, InfoItemCollection items)
			:base(manager, items)
		{}

		#endregion  Constructors

		#region CommandBase Implemintation

		#region Properties

		public override string Description
		{
			get{return "Removing file system root";}
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				if (!base.ConcreteEnabled)
					return false;

				// Enabled only with a selection whose first item is a FileSystemRootFolder in a
				// ready store.
				if (this._infoItem == null)
					return false;

				if (this.FirstItem.InfoStore.IsReady == false || !(this.FirstItem is FileSystemRootFolder))
					return false;
				return true;
			}
		}
		#endregion Properties

		#region Methods

		protected override bool ConcreteExecute()
		{
			// Returns true as soon as the undeploy or the removal is started, before either has
			// finished. A No answer to either prompt returns false.
			if (DeployedItemsExists())
			{
				if (MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "RemoveRootWithDeployedItems") == DialogResult.Yes)
				{
					UnDeployAllItemsCommand cmd = new UnDeployAllItemsCommand(_manager);
					cmd.Executed += new EventHandler<CommandExecutedEventArgs>(OnUnDeployAllItemsCommandExecuted);
					cmd.ExecuteAsync();
				}
				else
					return false;

			}
			else
			{
				string msgStr = (_infoItem != null ? "of root '" + this.FirstItem.Url + "'" : "");

				if(MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "RemoveRoot", msgStr) == DialogResult.Yes)
					PerformRemove();
				else
					return false;
			}
			
			return true;
		}
		
		private void PerformRemove()
		{
			RemoveFileSystemRootCommand removeCmd = new RemoveFileSystemRootCommand((FileSystemInfoStore)this.FirstItem.InfoStore, _infoItem);

			_progressStatusIndicator.Update(0.0d, String.Format("Removing {0} from project", _manager.InfoStore.Title));
			removeCmd.Executed += new EventHandler<CommandExecutedEventArgs>(removeCmd_Executed);
			removeCmd.ExecuteAsync();
		}

		/// <summary>
		/// The cast relies on ConcreteEnabled having checked that the first item is a
		/// FileSystemRootFolder. For example, a root with 0 deployed descendants takes the plain
		/// confirmation path.
		/// </summary>
		private bool DeployedItemsExists()
		{
			if ((this.FirstItem as FileSystemRootFolder).NumDeployedDescendants > 0 )
				return true;
			else
				return false;
		}

		#endregion Methods 
		#endregion CommandBase Implemintation
		#region Private Methods

		private void OnUnDeployAllItemsCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			UnDeployAllItemsCommand cmdDeploy = e.Command as UnDeployAllItemsCommand;

			if(cmdDeploy != null)
				cmdDeploy.Executed -= new EventHandler<CommandExecutedEventArgs>(OnUnDeployAllItemsCommandExecuted);
			// PerformRemove runs whatever the undeploy's outcome, since the event arguments are
			// not checked.
			PerformRemove();
		}

		private void removeCmd_Executed(object sender, CommandExecutedEventArgs e)
		{
			e.Command.Executed -= new EventHandler<CommandExecutedEventArgs>(removeCmd_Executed);

			SaveProjectCommand cmd = new SaveProjectCommand(_manager.InfoStore.InfoProject);
			
			if(cmd.Enabled)
				cmd.ExecuteAsync();
		}
		#endregion Private Methods

	}
}
