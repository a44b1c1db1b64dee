/*
 * Stops any running root-adding commands of either kind, file system or HyperWave. It is enabled
 * only while such a command runs and the store is not saving. It signals stop on the progress
 * indicator of each running one that has an indicator. Each add command checks that signal after
 * its read returns, then removes the root of that name.
 */
#region Using Directives

using System;

using Talnelio.Common.Commands;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.FileSystem
{
	/// <summary>
	/// Command for stopping the AddFileSystemRootCommand
	/// </summary>
	public class StopAddFileSystemRootCommand : InfoStoreVisualManagerCommandBase
	{
		public StopAddFileSystemRootCommand(InfoStoreVisualManager manager, InfoItem infoItem)
			:base(manager, infoItem)
		{
		}

		public override string Description
		{
			get{return "Stop adding file system root";}
		}

		public override bool CanExecuteAsync
		{
			get{return true;}
		}

		protected override bool ConcreteEnabled
		{
			get
			{			
				if (!base.ConcreteEnabled)
					return false;

				return CommandManager.GetRunningCommands(new Type[] { typeof(AddFileSystemRootCommand), typeof(AddHyperWaveRootCommand) } ).Length > 0 && 
					!_manager.InfoStore.IsSaving;
			}
		}

		protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
		{
			// This command supports 0 or multiple selected items
			return true;
		}

		protected override bool ConcreteExecute()
		{			
			// Only Cancel the AddFileSystemRootCommand
			foreach(Command cmd in CommandManager.GetRunningCommands(new Type[] { typeof(AddFileSystemRootCommand), typeof(AddHyperWaveRootCommand) } ))
				if (cmd.RequiresProgressStatusIndicator)
					cmd.GetProgressStatusIndicator().SignalStop();

			return true;
		}
	}
}
