/*
 * Implements the Save As command for the open project. The command is enabled only when a project
 * is open and every info store is ready. Execution repeatedly shows the new-project dialog until
 * the user cancels or the name and folder pass validation. A destination equal to the current
 * project file is saved in place. Any other destination starts an asynchronous SaveAsCommand while
 * a modal wait form blocks. The command's Executed handler runs on the UI thread, reports failure
 * or records the recent file, and closes that form.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Main;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Path = System.IO.Path;

namespace Talnelio.DE2
{
	public class StartSaveAsCommand : Command
	{
		/// <summary>
		/// Holds the chosen project name so the asynchronous completion handler can add it to the
		/// recent files list.
		/// </summary>
		private string _projectFullName;
		private Form _saveAsForm;

		/// <summary>
		/// Description text
		/// </summary>
		public override string Description
		{
			get { return "Save project As..."; }
		}

		/// <summary>
		/// Determines if this command enabled to execute
		/// </summary>
		protected override bool ConcreteEnabled
		{
			get
			{
				if (MainForm.Instance.CurrentProject == null)
					return false;
				
				foreach (InfoStore infoStore in MainForm.Instance.CurrentProject.InfoStores)
				{
					if (!infoStore.IsReady)
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Concrete execute method.
		/// </summary>
		/// <returns></returns>
		protected override bool ConcreteExecute()
		{
		    string fullFileName, projectFullName, projectFullFolder;
            bool success = false;
		    
			do
			{
			    // Each pass starts as valid; any failed check below clears the flag and shows the
			    // dialog again.
			    success = true;
				using (NewProjectDialog dlg = new NewProjectDialog(true))
				{
					if (dlg.ShowDialog(MainForm.Instance) != DialogResult.OK)
						return false;

					fullFileName = Path.Combine(dlg.ProjectFullFolder, dlg.ProjectFullName).ToLower().TrimEnd();
					string fullFolder = dlg.ProjectFullFolder.ToLower();
					// Both length checks use the lower-cased, right-trimmed combined path. They
					// reserve 3 + 61 = 64 extra characters for "Log" and 7 + 61 = 68 for
					// "Reports".
					if (!Validation.IsValidPathLength(fullFileName, "Log".Length + 40 + 20 + 1))
					{
						MessageBoxManager.Instance.Show(MainForm.Instance, "PathTooLong");
					    success = false;
					}
					else if (!Validation.IsValidPathLength(fullFileName, "Reports".Length + 40 + 20 + 1))
					{
						MessageBoxManager.Instance.Show(MainForm.Instance, "PathTooLong");
					    success = false;
					}
					else if (fullFolder.StartsWith(MainForm.Instance.CurrentProject.ProjectFolder.ToLower() + @"\") == true)
					{
						MessageBoxManager.Instance.Show(MainForm.Instance, "ProjectSameFolder");
					    success = false;
					}

				    projectFullName = dlg.ProjectFullName;
				    projectFullFolder = dlg.ProjectFullFolder;
				}
			} while (!success);

			// The comparison is case-insensitive, so choosing the current file under different
			// casing falls back to a plain asynchronous save without the wait form.
			if (string.Compare(fullFileName, MainForm.Instance.CurrentProject.ProjectFilePath, true) == 0)
			{
				new SaveProjectCommand(MainForm.Instance.CurrentProject).ExecuteAsync();
			}
			else
			{
				_saveAsForm = new MessageDialogForm("Please wait while project is saving...");

				try
				{
					_projectFullName = projectFullName;
					var saveAsCmd = new SaveAsCommand(MainForm.Instance.CurrentProject, projectFullName,projectFullFolder);
					saveAsCmd.Executed += OnSaveAsCommandExecuted;
					saveAsCmd.ExecuteAsync();

					// ShowDialog blocks here until OnSaveAsCommandExecuted closes the form from
					// the UI thread.
					_saveAsForm.ShowDialog(MainForm.Instance);
				}
				catch
				{
					_saveAsForm.Close();
				}
			}

			return true;
		}
		
		private void OnSaveAsCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			// The save runs asynchronously, so completion can arrive on another thread. The
			// handler re-invokes itself on the main form's thread before touching UI.
			if (MainForm.Instance.InvokeRequired)
			{
				MainForm.Instance.Invoke(new EventHandler<CommandExecutedEventArgs>(OnSaveAsCommandExecuted), new[] { sender, e });
				return;
			}

			// Unsubscribes so this instance's handler runs once per started save.
			e.Command.Executed -= OnSaveAsCommandExecuted;

			if (!e.Command.Succeeded)
				MessageBoxManager.Instance.Show(MainForm.Instance, "FailedSaveAs", e.Command.ExitMessage);
			else
				MainForm.Instance.UpdateRecentFiles(_projectFullName);

			if (_saveAsForm != null)
			{
				_saveAsForm.Close();
				_saveAsForm.Dispose();
			}
		}
	}
}
