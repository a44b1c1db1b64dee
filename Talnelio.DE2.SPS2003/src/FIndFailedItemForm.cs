using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Collects the items that failed in the project's commit reports (Reports\Commit Report
	/// *.xml, items with Status="Failed"), lists them and writes them to Reports\Failed Items.csv.
	/// </summary>
	public class FIndFailedItemForm : Form
	{
		public const string FailedItemsFileName = "Failed Items.csv";

		private readonly string _reportsFolder;
		private readonly ListView listViewItems = new ListView();

		public FIndFailedItemForm(string projectFolder)
		{
			_reportsFolder = Path.Combine(projectFolder, "Reports");
			FailedItems = new List<string[]>();

			Text = "Failed Items";
			ClientSize = new Size(640, 360);
			listViewItems.Dock = DockStyle.Fill;
			listViewItems.View = View.Details;
			listViewItems.FullRowSelect = true;
			foreach (string column in new[] { "Action", "Source", "Target", "Message", "Report" })
				listViewItems.Columns.Add(column, 120);
			Controls.Add(listViewItems);
		}

		/// <summary>Action, source, target, message and report file of each failed item.</summary>
		public List<string[]> FailedItems { get; private set; }

		public void ReadReport()
		{
			FailedItems.Clear();
			listViewItems.Items.Clear();

			if (Directory.Exists(_reportsFolder))
			{
				foreach (FileInfo file in new DirectoryInfo(_reportsFolder).GetFiles("Commit Report *.xml").OrderBy(f => f.LastWriteTime))
				{
					var report = new XmlDocument { XmlResolver = null };
					try
					{
						report.Load(file.FullName);
					}
					catch (XmlException)
					{
						// A report whose commit never closed is incomplete; it is left out.
						continue;
					}
					foreach (XmlElement item in report.SelectNodes("//Item[@Status='Failed']"))
					{
						var row = new[] { item.GetAttribute("Action"), item.GetAttribute("Source"), item.GetAttribute("Target"), item.GetAttribute("Message"), file.Name };
						FailedItems.Add(row);
						listViewItems.Items.Add(new ListViewItem(row));
					}
				}
			}

			if (FailedItems.Count == 0)
			{
				MessageBox.Show("No failed items were found in the commit reports.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			string csvPath = Path.Combine(_reportsFolder, FailedItemsFileName);
			var csv = new StringBuilder("Action,Source,Target,Message,Report").AppendLine();
			foreach (string[] row in FailedItems)
				csv.AppendLine(string.Join(",", row.Select(value => "\"" + value.Replace("\"", "\"\"") + "\"")));
			File.WriteAllText(csvPath, csv.ToString(), Encoding.UTF8);

			MessageBox.Show(string.Format("{0} failed item(s) were found in the commit reports and written to '{1}'.", FailedItems.Count, csvPath),
				Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
