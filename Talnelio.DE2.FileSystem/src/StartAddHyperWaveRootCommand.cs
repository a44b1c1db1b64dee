#region Using Directives

using System;
using System.Threading;
using System.Windows.Forms;

using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.FileSystem.MessageBoxes;
using Talnelio.Common;


#endregion

namespace Talnelio.DE2.FileSystem
{
	/// <summary>
	/// Command for starting to ad the Hyper Wave Root
	/// The AddHyperWaveRootCommand is Async and it is run in a separate
	/// thread. It has a progress window that shows its status.
	/// </summary>
	public class StartAddHyperWaveRootCommand : InfoStoreVisualManagerCommandBase
	{
		public StartAddHyperWaveRootCommand()
		{}

		public StartAddHyperWaveRootCommand(InfoStoreVisualManager manager, InfoItem activeItem)
			:base(manager, activeItem)
		{
		}

		public override string Description
		{
			get{return "Add New HyperWave Root";}
		}

		/// <summary>
		/// Disabled once the store is in file-system mode.
		/// </summary>
		protected override bool ConcreteEnabled
		{
			get
			{			
				if (!base.ConcreteEnabled)
					return false;

				return this.InfoStore.InfoStoreType != DE2.BusinessLogic.InfoStoreType.FileSystem && this.InfoStore.InfoProject.IsReady;
			}
		}


		protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
		{
			// This command supports 0 or multiple selected items
			return true;
		}

		protected override bool ConcreteExecute()
		{   
			
			_progressStatusIndicator.Update(0.0d, "Reading root location");

			// Same loop as the file-system start: the dialog repeats until the checks pass or the
			// user cancels.
			NewHyperWaveRootForm dialog = new NewHyperWaveRootForm((FileSystemInfoStore)this.InfoStore);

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
						break;
					}
				}
			}
			while (!succes);

			//Continue AddItem procedure if root location does not exist i both name and path
			if (succes)
			{
				// Put InfoStore into HyperWave mode
				this.InfoStore.InfoStoreType = InfoStoreType.HyperWave;

				// Create new Command to Read HyperWave Root
				AddHyperWaveRootCommand cmd = new AddHyperWaveRootCommand(_manager.InfoStore as FileSystemInfoStore, dialog.RootName, dialog.RootLocation, Options.OptionAnalyze, Options.OptionHideInternalProperties, dialog.PropertiesType, dialog.ModificationFilter, dialog.CreationFilter, dialog.AccessFilter);
				//Check Command Manager

				DateTime startTime = DateTime.Now;
				// Waits up to two seconds, in half-second steps, for the command to be enabled.
				while ((DateTime.Now - startTime).TotalSeconds < 2.0d)
				{
					if (cmd.Enabled)
					{
						cmd.Executed += new EventHandler<CommandExecutedEventArgs>(OnAddHyperWaveRootCommandExecuted);
						cmd.ExecuteAsync();
						return true;
					}
					Thread.Sleep(500);
				}
				MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "TargetBusy");
			}


			return true;
		}

		/// <summary>
		/// Unlike the file-system handler, this one saves and reports even after a stop was
		/// signalled.
		/// </summary>
		private void OnAddHyperWaveRootCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			e.Command.Executed -= new EventHandler<CommandExecutedEventArgs>(OnAddHyperWaveRootCommandExecuted);

			// Save Changes
			SaveProjectCommand cmd = new SaveProjectCommand(_manager.InfoStore.InfoProject);
			if (cmd.Enabled)
			{
				cmd.ExecuteAsync();
			}

			// Notify user of exceptions
			String[] failedFiles = ((AddHyperWaveRootCommand)e.Command).FailedFiles;
			// Null here means the load was stopped.
			if (failedFiles == null || failedFiles.Length == 0)
				return;

			CommandManager.AddMainThreadPendingCommands(new ShowRemarkTextSaveAsFormCommand(this.InfoStore.InfoProject.VisualContainer.CurrentForm,
																							"Warning",
																							failedFiles.Length.ToString() + " files were not loaded.",
																							string.Join("\n", failedFiles),
																							"Files not loaded"));
		}
	}
}
