/*
 * Generates a report chosen in a modal form, after making sure the current target store has no
 * unsaved changes. When changes exist and the user agrees, the project is saved asynchronously. A
 * new instance of this command is then queued to run on the main thread after the save command,
 * and that instance shows the report form.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2
{
	public class ShowReportsFormCommand : Command
	{
		#region Commands Overrides

		public override string Description
		{
			get{ return "Generate a report";}
		}

        protected override bool ConcreteEnabled
        {
            get
            {
                // Enabled for an open project that is not still loading.
                return MainForm.Instance.CurrentProject != null && !MainForm.Instance.CurrentProject.IsLoading;
            }
        }

		protected override bool ConcreteExecute()
		{
			InfoStoreDbHandler handler;

            if (MainForm.Instance.CurrentProject.StoresDbHandlers.TryGetValue(MainForm.Instance.CurrentTargetStore, out handler) && handler.HasUnsavedModifications)
			{
				// Answering No cancels the report and returns false.
				if (MessageBoxes.MessageBoxManager.Instance.Show(MainForm.Instance, "WarnSaveBeforeAction") == DialogResult.No)
				{
					return false;
				}

                var save = new BusinessLogic.SaveProjectCommand(MainForm.Instance.CurrentProject);
				if (!save.Enabled)
				{
					MessageBoxes.MessageBoxManager.Instance.Show(MainForm.Instance, "CantSave");
					return false;
				}

				CommandManager.ExecuteOnMainThreadAfterCommand(save, new ShowReportsFormCommand());
				save.ExecuteAsync();

				return true;
			}
			using (ReportsForm reportsForm = new ReportsForm())
			{
				if (reportsForm.ShowDialog() == DialogResult.OK)
				{
					ReportType reportType = reportsForm.GetReportId();
					ReportsManager report = new ReportsManager(MainForm.Instance.CurrentProject);
					switch (reportType)
					{
                        case ReportType.DeploymentProcessReport:
                            report.GenerateDeployReport();
							break;

						// Report types other than DeploymentProcessReport produce nothing.
						default:					
							break;
					}
				}
			}
			return true;
		}

		#endregion
	} //end class ShowReportsFormCommand
} //end namespace Talnelio.DE2
