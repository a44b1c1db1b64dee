using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic.GUI
{
	/// <summary>
	/// Mapping editor: lists the mapping files the deploy wizard saved in the project
	/// (Mappings\&lt;kind&gt;\*) and those in the global mapping folder (Options.OptionGlobalMappingPath
	/// \&lt;kind&gt;\*), which a delta or global-mapping deploy reads. Project files can be copied to
	/// the global folder, global files removed, and a file opened.
	/// </summary>
	public class GlobalMapping : Form
	{
		private readonly string _projectMappingsFolder;
		private readonly ListView listViewProject = new ListView();
		private readonly ListView listViewGlobal = new ListView();

		public GlobalMapping(string projectFolder)
		{
			_projectMappingsFolder = Path.Combine(projectFolder, "Mappings");

			Text = "Mapping Editor";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(760, 400);

			SetUpList(listViewProject, "Project mappings", new Point(12, 12));
			SetUpList(listViewGlobal, "Global mappings (" + (Options.OptionGlobalMappingPath ?? string.Empty) + ")", new Point(388, 12));

			AddButton("Copy to global >>", new Point(12, 364), CopyToGlobal);
			AddButton("Remove", new Point(388, 364), RemoveGlobal);
			AddButton("Close", new Point(673, 364), (sender, e) => Close());

			listViewProject.ItemActivate += OpenFile;
			listViewGlobal.ItemActivate += OpenFile;

			FillLists();
		}

		private void SetUpList(ListView list, string caption, Point location)
		{
			list.Location = location;
			list.Size = new Size(360, 340);
			list.View = View.Details;
			list.FullRowSelect = true;
			list.Columns.Add(caption, 340);
			Controls.Add(list);
		}

		private void AddButton(string text, Point location, EventHandler onClick)
		{
			var button = new Button { Text = text, Location = location, AutoSize = true };
			button.Click += onClick;
			Controls.Add(button);
		}

		private static void Fill(ListView list, string folder)
		{
			list.Items.Clear();
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				return;
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f))
			{
				// Shown as "<kind>\<file>", the path below the mappings folder.
				string relative = file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				list.Items.Add(new ListViewItem(relative) { Tag = file });
			}
		}

		private void FillLists()
		{
			Fill(listViewProject, _projectMappingsFolder);
			Fill(listViewGlobal, Options.OptionGlobalMappingPath);
		}

		private void CopyToGlobal(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(Options.OptionGlobalMappingPath))
			{
				MessageBox.Show(this, "No global mapping folder is set in the options.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			foreach (ListViewItem item in listViewProject.SelectedItems)
			{
				string target = Path.Combine(Options.OptionGlobalMappingPath, item.Text);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy((string)item.Tag, target, true);
			}
			FillLists();
		}

		private void RemoveGlobal(object sender, EventArgs e)
		{
			if (listViewGlobal.SelectedItems.Count == 0 ||
				MessageBox.Show(this, "Remove the selected global mapping files?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			foreach (ListViewItem item in listViewGlobal.SelectedItems)
				File.Delete((string)item.Tag);
			FillLists();
		}

		private void OpenFile(object sender, EventArgs e)
		{
			var list = (ListView)sender;
			if (list.SelectedItems.Count > 0)
				Process.Start((string)list.SelectedItems[0].Tag);
		}
	}
}
