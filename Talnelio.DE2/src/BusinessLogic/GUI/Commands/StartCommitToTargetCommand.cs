using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.GUI.Commands
{
	/// <summary>
	/// Commits the pending commands of a target store: the project is saved first when it has
	/// unsaved changes, then the pending commit window runs the commit. Targets with their own
	/// steps derive from it.
	/// </summary>
	public class StartCommitToTargetCommand : InfoStoreVisualManagerCommandBase
	{
		private readonly bool _showWarningMessage;
		private readonly bool _enableWhenNothingToCommit;

		public StartCommitToTargetCommand()
		{
		}

		public StartCommitToTargetCommand(InfoStoreVisualManager manager, InfoItem activeItem)
			: this(manager, activeItem, true, false)
		{
		}

		public StartCommitToTargetCommand(InfoStoreVisualManager manager, InfoItem activeItem, bool showWarningMessage, bool enableWhenNothingToCommit)
			: base(manager, activeItem)
		{
			_showWarningMessage = showWarningMessage;
			_enableWhenNothingToCommit = enableWhenNothingToCommit;
		}

		/// <summary>
		/// Whether the user is warned before the commit (and when there is nothing to commit).
		/// </summary>
		public bool ShowWarningMessage
		{
			get { return _showWarningMessage; }
		}

		public override string Description
		{
			get { return "Commit"; }
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				return _manager != null && InfoStore != null && InfoStore.IsTarget && InfoStore.InfoProject != null
					&& (_enableWhenNothingToCommit || InfoStore.ExecutedCommandsCount > 0);
			}
		}

		protected override bool ConcreteExecute()
		{
			InfoStoreDbHandler dbHandler;
			if (InfoStore.InfoProject.StoresDbHandlers.TryGetValue(InfoStore, out dbHandler) && dbHandler.HasUnsavedModifications)
			{
				var save = new SaveProjectCommand(InfoStore.InfoProject);
				if (!save.Enabled)
				{
					MessageBoxes.MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm, "Commit.CantCommit");
					return false;
				}
				// The commit runs again once the project is saved.
				CommandManager.ExecuteOnMainThreadAfterCommand(save, (Command)Clone());
				save.Execute();
				return true;
			}

			if (InfoStore.ExecutedCommandsCount == 0)
			{
				if (_showWarningMessage)
					MessageBoxes.MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm, "NothingToCommit");
				return true;
			}

			var report = new ExecutionReport();
			var commit = new CommitToTargetCommand(InfoStore);
			commit.Parent = CommandManager.ThreadCommand;
			using (var commandsDlg = new PendingCommitCommandsForm(InfoStore, "Commit", report, commit, null, false))
			{
				commandsDlg.Start();
				commandsDlg.ShowDialog();
			}
			return true;
		}
	}

	/// <summary>
	/// Runs the commit of a store and saves its project.
	/// </summary>
	public class CommitToTargetCommand : ConcreteCommitCommand
	{
		private readonly InfoStore _infoStore;
		private readonly IExecutionReport _report = new ExecutionReport();

		public CommitToTargetCommand(InfoStore infoStore)
		{
			_infoStore = infoStore;
		}

		public override string Description
		{
			get { return "Commit to " + _infoStore.Title; }
		}

		public override bool CanExecuteAsync
		{
			get { return true; }
		}

		public override IExecutionReport ExecutionReport
		{
			get { return _report; }
		}

		public override string CommitReportFilename
		{
			get { return _infoStore.CommitReportFilename; }
		}

		protected override bool ConcreteExecute()
		{
			_infoStore.Commit(_report);
			_infoStore.InfoProject.Save();
			return true;
		}
	}
}
