using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic.GUI
{
	/// <summary>
	/// Lists the commit reports of a store's project written since a time, and opens the one
	/// chosen.
	/// </summary>
	public class ViewCommitReportsForm : Form
	{
		private readonly ListView _reports = new ListView();

		public ViewCommitReportsForm(InfoStore infoStore, DateTime since)
		{
			Text = "Commit Reports";
			ClientSize = new Size(520, 300);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			_reports.Dock = DockStyle.Fill;
			_reports.View = View.Details;
			_reports.FullRowSelect = true;
			_reports.Columns.Add("Report", 340);
			_reports.Columns.Add("Written", 160);

			string dir = Path.Combine(infoStore.InfoProject.ProjectFolder, "Reports");
			if (Directory.Exists(dir))
			{
				foreach (FileInfo file in new DirectoryInfo(dir).GetFiles("Commit Report *.xml")
					.Where(f => f.LastWriteTime >= since)
					.OrderBy(f => f.LastWriteTime))
				{
					_reports.Items.Add(new ListViewItem(new[] { file.Name, file.LastWriteTime.ToString() }) { Tag = file.FullName });
				}
			}

			_reports.ItemActivate += (sender, e) =>
			{
				if (_reports.SelectedItems.Count > 0)
					Process.Start((string)_reports.SelectedItems[0].Tag);
			};
			Controls.Add(_reports);
		}
	}
}
