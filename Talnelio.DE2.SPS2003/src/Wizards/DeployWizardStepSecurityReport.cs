/*
 * Runs the security deployment step of the deploy wizard and keeps a report of it. Initialize may
 * start the deployment at once: when the options ask for security and the target is not a file
 * system, it calls AllowMovingNext. That call starts a DeploySecurityCommand asynchronously, and a
 * 500 ms timer then polls until the command's Executed handler sets _finished. When it does,
 * UpdateUi stops the progress display and changes the button flags. When no deployment is left
 * running, Initialize asks the source handler for a security report and saves it as XML under the
 * project's Reports folder.
 */
namespace Talnelio.DE2.SPS2003.Wizards
{
	using System;
	using System.IO;
	using System.Windows.Forms;

	using Talnelio.Common;
	using Talnelio.Common.Windows.Wizard;

	using DE2.BusinessLogic;
	using DE2.BusinessLogic.Security;
	using DE2.SPS2003.MessageBoxes;
	using DE2.SPS2003.Security;
	
	public class DeployWizardStepSecurityReport : WizardStep
	{
		private bool _finished;
		private DeploySecurityCommand _deploySecurityCommand;
		/// <summary>
		/// Set when starting the deployment threw, so that later calls to AllowMovingNext let the
		/// wizard move on instead of trying again.
		/// </summary>
		private bool _deployedAndFailed;
		private readonly DeployWizardPanelSecurityReport _panel;
		private readonly InfoStore _targetInfoStore;
		private Timer _timer;

		public DeployWizardStepSecurityReport(WizardManager manager, InfoStore targetInfoStore)
			: base(manager)
		{
			_panel = new DeployWizardPanelSecurityReport(targetInfoStore);
			Panel = _panel;
			Type = PageType.Standard;
			Title = "Deploy Security";
			Description = string.Empty;

			SetButtonValues(true, true, false, false, RaiseButtonEvent.Raise);
			_targetInfoStore = targetInfoStore;
			// The command finishes asynchronously, so the UI is updated by polling _finished on
			// this timer rather than from the Executed handler.
			_timer = new Timer { Interval = 500 };
			_timer.Tick += _timer_Tick;
		}

		
		private void _timer_Tick(object sender, System.EventArgs e)
		{
			UpdateUi();
		}

		private void UpdateUi()
		{
			if (_finished)
			{
				_timer.Stop();

				_panel.StopProgress();
				SetButtonValues(true, false, false, false, RaiseButtonEvent.DoNotRaise);
			}
		}
		protected override void Initialize()
		{
			if (((DeployWizard)_manager).DeployOptions.DeploySecurity && _targetInfoStore.InfoStoreType != InfoStoreType.FileSystem)
			{
				try
				{
					// If the deployment has started, AllowMovingNext returns false and
					// SecurityDeploymentRunning is true, so the report below is skipped for now.
					if (AllowMovingNext())
					{
						_manager.ProceedToNextStep();
						return;
					}
					if (SecurityDeploymentRunning)
					{
						SetButtonValues(false, false, true, false, RaiseButtonEvent.DoNotRaise);
						return;
					}
				}
				catch (Exception e)
				{
					// Failures are only logged, and control falls through to building the report.
					Log.WriteLine(LogLevel.Error, this, "Failed automatically deploying security", e);
				}
			}
			SecurityDeployReport report = ((DeployWizard)_manager).SourceHandler.DeploySecurity(((DeployWizard)_manager).DeployOptions, true);
			if (report.HasContent)
			{
				// SaveReport returns an empty string if the Reports folder can't be created, so
				// the panel may get an empty file name.
				string file = SaveReport(report);
				_panel.ReportFilename = file;
			}
		}

		private string SaveReport(SecurityDeployReport report)
		{
			string path = Path.Combine(_targetInfoStore.InfoProject.ProjectFolder, "Reports");
			if (!Directory.Exists(path))
			{
				try
				{
					Directory.CreateDirectory(path);
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.Critical, this, "Failed creating Reports subdirectory", ex);
					MessageBoxManager.Instance.Show(_targetInfoStore.InfoProject.VisualContainer.CurrentForm, "CantCreateReportsDir", ex.Message);
					return string.Empty;
				}
			}
			// The default date-time text can contain ':' and '/', which are not allowed in file
			// names, so each is replaced with '_'.
			string file = path + "\\Security Deploy Report " + DateTime.Now.ToString().Replace(":", "_").Replace("/", "_") + ".xml";
			report.CloseReport();
			report.XmlReport.Save(file);
			Log.WriteLine(LogLevel.Critical, this, "Security deployment report '{0}' saved successfully.", file);
			return file;
		}

		public override bool AllowMovingBack()
		{
			return true;
		}

		public override bool AllowMovingNext()
		{
			if (_deployedAndFailed)
			{
				return true;
			}
			if (_finished)
			{
				return true;
			}
			try
			{
				// Starts the asynchronous deployment and returns false to hold the wizard on this
				// step until the command reports completion.
				if (_panel.DeploySecurity)
				{
					_finished = false;
					_deploySecurityCommand = new DeploySecurityCommand(((DeployWizard)_manager).SourceHandler, ((DeployWizard)_manager).DeployOptions);
					_deploySecurityCommand.Executed += DeploySecurityCommandExecuted;
					_timer.Start();
					_deploySecurityCommand.ExecuteAsync();
					_panel.StartProgress();
					return false;
				}
				return true;
			}
			catch
			{
				_deployedAndFailed = true;
				throw;
			}
		}

		void DeploySecurityCommandExecuted(object sender, Talnelio.Common.Commands.CommandExecutedEventArgs e)
		{
			// Unsubscribes first so that each command instance signals completion only once.
			_deploySecurityCommand.Executed -= DeploySecurityCommandExecuted;

			_finished = true;
			NextEnabled = true;
		}

		public override bool AllowMovingDone()
		{
			return true;
		}

		private bool SecurityDeploymentRunning
		{
			get
			{
				return _deploySecurityCommand != null && !_finished;
			}
		}
	}
}
