#region Using Directives

using System;
using System.Threading;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Commands;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.FileSystem.MessageBoxes;

#endregion

namespace Talnelio.DE2.FileSystem
{
	/// <summary>
	/// Command for starting the AddFileSystemRootCommand
	/// The AddFileSystemRootCommand is Async and it is run in a separate
	/// thread. It has a progress window that shows its status.
	/// </summary>
	public class StartAddFileSystemRootCommand : InfoStoreVisualManagerCommandBase
	{
		public StartAddFileSystemRootCommand()
		{}

		public StartAddFileSystemRootCommand(InfoStoreVisualManager manager, InfoItem activeItem)
			:base(manager, activeItem)
		{
		}

		public override string Description
		{
			get{return "Add New File System Root";}
		}

		/// <summary>
		/// Disabled once the store is in HyperWave mode, since a store holds roots of one kind
		/// only.
		/// </summary>
		protected override bool ConcreteEnabled
		{
			get
			{			
				if (!base.ConcreteEnabled)
					return false;

				return this.InfoStore.InfoStoreType != InfoStoreType.HyperWave && this.InfoStore.InfoProject.IsReady;
			}
		}


		protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
		{
			// This command supports 0 or multiple selected items
			return true;
		}

		/// <summary>
		/// Loops on the dialog until the input passes every check or the user cancels.
		/// </summary>
		protected override bool ConcreteExecute()
		{   
			_progressStatusIndicator.Update(0.0d, "Reading root location");

			NewFileSystemRootForm dialog = new NewFileSystemRootForm((FileSystemInfoStore)this.InfoStore);

			bool succes = false;
			do
			{
				// Get Root Name and Root Location from user
				if (dialog.ShowDialog() == DialogResult.Cancel)
					break;

				// Check location to see if exceeds the limit
				if (!Validation.IsValidPathLength(dialog.RootLocation))
				{
					MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "PathTooLong");
					succes = false;
					continue;
				}
				succes = true;

				// check to see if root exists either in read location or name. Not allowed
				foreach (FileSystemRootFolder root in ((FileSystemInfoStore)_manager.InfoStore).Roots)
				{
					string msgType = String.Empty;

					// Name and location are compared exactly here, while nesting checks ignore
					// case.
					if ((root.Name == dialog.RootName) ||
						(root.Url == dialog.RootLocation))
						msgType = "ItemAlreadyExist";
					else if (dialog.RootLocation.StartsWith(root.Url + @"\", StringComparison.InvariantCultureIgnoreCase))
						msgType = "AlreadyContainsParentFolder";
					else if (root.Url.StartsWith(dialog.RootLocation + @"\", StringComparison.InvariantCultureIgnoreCase))
						msgType = "AlreadyContainsChildFolder";

					if (!String.IsNullOrEmpty(msgType))
					{
						MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, msgType, root.Name + " [" + root.Url + "]");
						succes = false;
						// One conflict is enough; the dialog is shown again with the entered
						// values.
						break;
					}
				}
			}
			while (!succes);
			

			//Continue AddItem procedure if root location does not exist i both name and path
			if (succes)
			{
				// Put InfoStore into FileSystem mode
				this.InfoStore.InfoStoreType = InfoStoreType.FileSystem;

				// Create new Command to Read File System Root
				AddFileSystemRootCommand cmd = new AddFileSystemRootCommand(_manager.InfoStore as FileSystemInfoStore, dialog.RootName, dialog.RootLocation, Talnelio.Common.Options.OptionAnalyze,dialog.ModificationFilter,dialog.CreationFilter,dialog.AccessFilter);


				//Check Command Manager
				DateTime startTime = DateTime.Now;
				// Polls for up to two seconds, twice a second, for the target to become ready
				// before reporting it busy.
				while ((DateTime.Now - startTime).TotalSeconds < 2.0d)
				{
					if (cmd.Enabled)
					{
						// The handler is attached before ExecuteAsync starts the command, so a read
						// that ends at once on the worker thread still reaches it.
						cmd.Executed += new EventHandler<CommandExecutedEventArgs>(OnAddFileSystemRootCommandExecuted);
						cmd.ExecuteAsync();
						return true;
					}
					Thread.Sleep(500);
				}
				MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "TargetBusy");
			}
			// Returns true even on cancel or busy, since the dialog step itself completed.
			return true;
		}

		private void OnAddFileSystemRootCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			e.Command.Executed -= new EventHandler<CommandExecutedEventArgs>(OnAddFileSystemRootCommandExecuted);

			// A stopped load is neither saved nor reported.
			if (CommandManager.ThreadCommand != null && CommandManager.ThreadCommand.RequiresProgressStatusIndicator && CommandManager.ThreadCommand.CurrentSubIndicator != null && CommandManager.ThreadCommand.CurrentSubIndicator.StopSignaled)
				return;

			if (_manager == null || _manager.InfoStore == null || _manager.InfoStore.InfoProject == null)
				return;

			// Save Changes

			SaveProjectCommand cmd = new SaveProjectCommand(_manager.InfoStore.InfoProject);
			if (cmd.Enabled)
			{
				cmd.ExecuteAsync();
			}


			if (this.InfoStore != null &&
				this.InfoStore.InfoProject != null &&
				this.InfoStore.InfoProject.VisualContainer != null &&
				this.InfoStore.InfoProject.VisualContainer.CurrentForm != null)
			{
				// Notify user of exceptions
				String[] failedFiles = ((AddFileSystemRootCommand)e.Command).FailedFiles;
				// Null means the read was stopped; an empty array means nothing failed.
				if (failedFiles == null || failedFiles.Length == 0)
					return;

				// The warning is queued for the main thread because this handler may run on the
				// worker thread.
				CommandManager.AddMainThreadPendingCommands(new ShowRemarkTextSaveAsFormCommand(this.InfoStore.InfoProject.VisualContainer.CurrentForm,
																								"Warning",
																								failedFiles.Length.ToString() + " files were not loaded.",
																								string.Join("\n", failedFiles),
																								"Files not loaded"));

			}
		}
	}
}
