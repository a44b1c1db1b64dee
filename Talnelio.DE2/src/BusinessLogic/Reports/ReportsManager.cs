using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic.Reports
{
	/// <summary>
	/// The reports a user can ask for on a project.
	/// </summary>
	public enum ReportType
	{
		DeploymentProcessReport
	}

	/// <summary>
	/// Writes the reports of a project into its Reports folder.
	/// </summary>
	public class ReportsManager
	{
		private readonly InfoProject _project;

		public ReportsManager(InfoProject project)
		{
			_project = project;
		}

		/// <summary>
		/// Writes the deployment process report: every item of the target stores that was deployed
		/// from a source item, with its source and its parent, and opens it. Returns the file
		/// written, or null when it could not be written.
		/// </summary>
		public string GenerateDeployReport()
		{
			var report = new DeploymentReport(null);
			foreach (InfoStore store in _project.InfoStores)
			{
				if (!store.IsTarget || store.AllItems == null)
					continue;
				foreach (InfoItem item in store.AllItems)
				{
					if (item.DeploySource != null)
						report.AddItem(item.DeploySource, item, item.Parent, true, DeploymentErrorLevel.None, string.Empty);
				}
			}
			report.CloseReport();

			string reportsDir = Path.Combine(_project.ProjectFolder, "Reports");
			try
			{
				Directory.CreateDirectory(reportsDir);
				string fileName = Path.Combine(reportsDir,
					"Deployment Process Report " + DateTime.Now.ToString().Replace(':', '_').Replace('/', '_') + ".xml");
				report.XmlReport.Save(fileName);
				Process.Start(fileName);
				return fileName;
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed writing the deployment process report", ex);
				return null;
			}
		}
	}

	/// <summary>
	/// Asks which report to generate.
	/// </summary>
	public class ReportsForm : Form
	{
		private readonly ListBox _reports = new ListBox();

		public ReportsForm()
		{
			Text = "Reports";
			ClientSize = new Size(320, 180);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;

			_reports.SetBounds(12, 12, 296, 120);
			_reports.Items.Add("Deployment process report");
			_reports.SelectedIndex = 0;

			var ok = new Button { Text = "Generate", DialogResult = DialogResult.OK };
			ok.SetBounds(152, 145, 75, 23);
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(233, 145, 75, 23);
			Controls.AddRange(new Control[] { _reports, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public ReportType GetReportId()
		{
			return (ReportType)_reports.SelectedIndex;
		}
	}
}
