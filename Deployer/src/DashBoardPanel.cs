using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.SPS2003.Helper_classes.Dashboard;

namespace Talnelio.DE2
{
	/// <summary>
	/// The start page over the main window's content while no project is open: buttons for a new
	/// or an existing project, the recently opened projects (a double click opens one) and the
	/// details of past commits, both as the dashboard service gives them.
	/// </summary>
	public class DashBoardPanel : UserControl
	{
		private readonly ListView _recentProjects;
		private readonly ListView _commits;

		public DashBoardPanel()
		{
			BackColor = SystemColors.Window;

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
			var newButton = new Button { Text = "New Project...", AutoSize = true };
			var openButton = new Button { Text = "Open Project...", AutoSize = true };
			newButton.Click += (sender, e) => new StartNewProjectCommand().Execute();
			openButton.Click += (sender, e) => new StartOpenProjectCommand().Execute();
			buttons.Controls.Add(newButton);
			buttons.Controls.Add(openButton);

			_recentProjects = CreateList("Project", "Path", "Opened", "Machine");
			_recentProjects.DoubleClick += OnRecentProjectDoubleClick;
			_commits = CreateList("Project", "Source", "Target", "Started", "Ended", "Items", "Failed items", "Status");

			var tabs = new TabControl { Dock = DockStyle.Fill };
			var recentPage = new TabPage("Recent Projects");
			recentPage.Controls.Add(_recentProjects);
			var commitsPage = new TabPage("Commits");
			commitsPage.Controls.Add(_commits);
			tabs.TabPages.Add(recentPage);
			tabs.TabPages.Add(commitsPage);

			Controls.Add(tabs);
			Controls.Add(buttons);

			LoadDetails();
		}

		private static ListView CreateList(params string[] columns)
		{
			var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
			foreach (var column in columns)
				list.Columns.Add(column, 140);
			return list;
		}

		private void LoadDetails()
		{
			try
			{
				// Either list is null when the service has none.
				var recentProjects = DashboardHelper.GetRecentlyOpenedProjects();
				foreach (var project in recentProjects ?? new System.Collections.Generic.List<RecentProjects>())
				{
					var item = new ListViewItem(new[] { project.ProjectName, project.ProjectPath, project.OpenedAt.ToString(), project.MachineName });
					item.Tag = project.ProjectPath;
					_recentProjects.Items.Add(item);
				}
				var commits = DashboardHelper.GetCommitDetails();
				foreach (var commit in commits ?? new System.Collections.Generic.List<CommitDetails>())
				{
					_commits.Items.Add(new ListViewItem(new[] { commit.ProjectName, commit.SourceECM, commit.TargetECM, commit.StartAt.ToString(), commit.EndAt.ToString(), commit.ItemCount, commit.FailedItemCount, commit.Status }));
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Warning, typeof(DashBoardPanel).Name, "Dashboard details not read: {0}", ex.Message);
			}
		}

		private void OnRecentProjectDoubleClick(object sender, EventArgs e)
		{
			if (_recentProjects.SelectedItems.Count == 0)
				return;
			var path = _recentProjects.SelectedItems[0].Tag as string;
			if (!string.IsNullOrEmpty(path))
				new StartOpenProjectCommand(path).Execute();
		}
	}
}
