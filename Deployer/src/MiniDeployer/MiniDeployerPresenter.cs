/*
 * Runs the open, load and commit steps for one project file as a chain of asynchronous commands.
 * Each step is started from the previous command's Executed callback, while Application.Run keeps
 * the progress window's message loop going. One ProgressStatusIndicator takes each command's
 * sub-indicator with adjoining bounds from 0 to 1 and relays its status to the view. The Cancelled
 * flag is set by the view and checked between steps, and CancelCommit also signals the active
 * command to stop. Every ending goes through CommitFinished, which closes the view.
 */
using System.IO;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Main;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DE2.MiniDeployer
{
	public class MiniDeployerPresenter
	{
		#region Commit
		private string _projectFile;
		private InfoProject _project;
		/// <summary>
		/// Holds the overall status and progress; StatusUpdated forwards its updates to the view
		/// while CommitProject runs.
		/// </summary>
		private readonly ProgressStatusIndicator _psi = new ProgressStatusIndicator();
		private bool _cancelled;
	    private OpenProjectCommand _openCmd;
	    private LoadProjectCommand _loadCmd;
	    private ConcreteCommitCommand _commitCmd;
		private IMiniDeployer _view;

		public bool Cancelled
		{
			get { return _cancelled; }
			set { _cancelled = value; }
		}

		public bool CommitCompleted { get; set; }

		/// <summary>
		/// Blocks until the view closes. The first command is launched before Application.Run, and
		/// the loop ends when CommitFinished calls CloseView. The subscription is removed
		/// afterwards so that a later call does not forward updates twice.
		/// </summary>
		public void CommitProject(string projectFile)
		{
			_psi.ProgressStatusUpdated += StatusUpdated;
			_projectFile = projectFile;
			using (_view = new MiniDeployer(this))
			{
				// _view must already be assigned here, because StartCommit writes progress to it.
				StartCommit();
				Application.Run(_view as Form);
			}
			_psi.ProgressStatusUpdated -= StatusUpdated;
		}

		private void StartCommit()
		{
			_view.ShowProgress(@"Opening project...", null);
			_openCmd = new OpenProjectCommand(_projectFile);
			_openCmd.Executed += OnProjectOpened;
			// The three steps attach with the bounds 0–0.01, 0.01–0.1 and 0.1–1, which together
			// cover the whole range from 0 to 1.
			if (_openCmd.RequiresProgressStatusIndicator)
				_psi.AttachSubIndicator(_openCmd.CurrentSubIndicator, 0, 0.01);
			_openCmd.ExecuteAsync();
			// Runs after the command has been launched, and shows only the file name part of the
			// path.
			_view.SetProjectName(Path.GetFileName(_projectFile));
		}

		private void OnProjectOpened(object sender, CommandExecutedEventArgs e)
		{
			// The open command may not have attached a sub-indicator, so the detach is guarded.
			if (_psi.SubIndicator != null) _psi.DetachSubIndicator();
			_view.ShowProgress(@"Project opened.", null);
			_openCmd.Executed -= OnProjectOpened;
			// A failed open shows its exit message, if any, with MainForm.Instance as owner, then
			// ends the run.
			if (!_openCmd.Succeeded)
			{
				if (_openCmd.ExitMessage != null)
				{
					MessageBoxManager.Instance.Show(MainForm.Instance, _openCmd.ExitMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				CommitFinished();
				return;
			}

			// A cancel requested during the open is honoured here, before loading starts.
			if (Cancelled)
			{
				CommitFinished();
				return;
			}

			_project = _openCmd.CurrentProject;
			// Clearing the field keeps CancelCommit from signalling an open command that has
			// already finished.
			_openCmd = null;
			_view.ShowProgress(@"Loading project...", null);
			_loadCmd = new LoadProjectCommand(_project);
			_loadCmd.Executed += OnProjectLoaded;
			if (_loadCmd.RequiresProgressStatusIndicator)
				_psi.AttachSubIndicator(_loadCmd.CurrentSubIndicator, 0.01, 0.1);
			_loadCmd.ExecuteAsync();
		}

		private void OnProjectLoaded(object sender, CommandExecutedEventArgs e)
		{
			_psi.DetachSubIndicator();
			_view.ShowProgress(@"Project loaded.", null);
			_loadCmd.Executed -= OnProjectLoaded;
			_loadCmd = null;
			if (Cancelled)
			{
				CommitFinished();
				return;
			}

			// Only the first store located at Target is committed. A project without one ends the
			// run with no message.
			InfoStore target = null;
			foreach (var store in _project.InfoStores)
			{
				if (store.Location == InfoStoreLocation.Target)
				{
					target = store;
					break;
				}
			}
			if (target is null)
			{
				CommitFinished();
				return;
			}

			var checkPermissionsCommand = new CheckPermissionCommand(target);
			// The permission check runs synchronously inside this callback. If it fails, an error
			// is shown and the run ends.
			if (checkPermissionsCommand.Execute())
			{
				_view.ShowProgress(@"Migrating project...", null);
				_commitCmd = target.GetCommitCommand();
				if (_commitCmd.RequiresProgressStatusIndicator)
					_psi.AttachSubIndicator(_commitCmd.CurrentSubIndicator, 0.1, 1);
				// The handler is subscribed before ExecuteAsync so that completion cannot be
				// missed.
				_commitCmd.Executed += OnCommitFinished;
				_commitCmd.ExecuteAsync();
			}
			else
			{
				MessageBoxManager.Instance.Show(MainForm.Instance, @"Schedule migration unsuccessful. Could not connect to the target site. Please check that the target is reachable or have sufficient permissions.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				CommitFinished();
			}
		}

		private void OnCommitFinished(object sender, CommandExecutedEventArgs e)
		{
			_psi.DetachSubIndicator();
			_view.ShowProgress(@"Migration finished", null);
			_commitCmd.Executed -= OnCommitFinished;
			_commitCmd = null;
			// This is set before CommitFinished closes the view, so the view's FormClosed handler
			// does not mark the run as cancelled.
			CommitCompleted = true;
			CommitFinished();
		}

		private void StatusUpdated(object sender, ProgressStatusEventArgs e)
		{
			// Reads the aggregated values from _psi instead of the event args. The view marshals
			// the call to its UI thread itself.
			_view.ShowProgress(_psi.Status, _psi.Progress);
		}

		/// <summary>
		/// Called by the view's cancel button. Only commands that are still referenced receive a
		/// stop signal, and the Cancelled flag covers the gaps between steps.
		/// </summary>
		internal void CancelCommit()
		{
			_view.ShowProgress(@"Migration cancelled.", null);
			Cancelled = true;
			if (_openCmd != null && _openCmd.RequiresProgressStatusIndicator)
				_openCmd.GetProgressStatusIndicator().SignalStop();
			if (_loadCmd != null && _loadCmd.RequiresProgressStatusIndicator)
				_loadCmd.GetProgressStatusIndicator().SignalStop();
			if (_commitCmd != null && _commitCmd.RequiresProgressStatusIndicator)
				_commitCmd.GetProgressStatusIndicator().SignalStop();
		}

	    /// <summary>
	    /// Reached from every ending, whether success, failure or cancel. Closing the view ends
	    /// Application.Run in CommitProject.
	    /// </summary>
	    private void CommitFinished()
	    {
	        if (_openCmd != null)
	        {
	            _openCmd = null;
	        }

	        if (_loadCmd != null)
	        {
	            _loadCmd = null;
	        }

	        if (_commitCmd != null)
	        {
	            _commitCmd = null;
	        }

	        _view.CloseView();
	    }

	    #endregion

		}
}
