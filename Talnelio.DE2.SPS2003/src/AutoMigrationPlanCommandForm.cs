using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Lets the user enter the rows of an auto migration plan (source, target, project and
	/// schedule of each migration). On OK, MigrationPlanItems holds the complete rows, each new
	/// and pending.
	/// </summary>
	public class AutoMigrationPlanCommandForm : Form
	{
		private readonly BindingList<MigrationPlanItem> _rows = new BindingList<MigrationPlanItem>();
		private readonly DataGridView gridPlan = new DataGridView();

		public AutoMigrationPlanCommandForm()
		{
			Text = "Auto Migration Plan";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(760, 360);

			_rows.AddingNew += (sender, e) => e.NewObject = new MigrationPlanItem { Schedule = DateTime.Now, UsingMigrationAPI = "True" };

			gridPlan.Location = new Point(12, 12);
			gridPlan.Size = new Size(736, 300);
			gridPlan.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gridPlan.AutoGenerateColumns = false;
			gridPlan.AllowUserToAddRows = true;
			AddColumn("ECM", "Source system");
			AddColumn("SourcePath", "Source path");
			AddColumn("SiteCollectionUrl", "Site collection URL");
			AddColumn("TargetUrl", "Target URL");
			AddColumn("ProjectPath", "Project path");
			AddColumn("UsingMigrationAPI", "Migration API");
			AddColumn("Schedule", "Schedule");
			gridPlan.DataSource = _rows;
			Controls.Add(gridPlan);

			var ok = new Button { Text = "OK", Location = new Point(592, 324), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			ok.Click += OnOk;
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(673, 324), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void AddColumn(string property, string header)
		{
			gridPlan.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = header, Width = 100 });
		}

		/// <summary>The plan rows confirmed with OK; null until then.</summary>
		public List<MigrationPlanItem> MigrationPlanItems { get; private set; }

		private void OnOk(object sender, EventArgs e)
		{
			gridPlan.EndEdit();
			var items = _rows.Where(row => !string.IsNullOrEmpty(row.SourcePath) || !string.IsNullOrEmpty(row.TargetUrl) || !string.IsNullOrEmpty(row.ProjectPath)).ToList();
			if (items.Any(row => string.IsNullOrEmpty(row.SourcePath) || string.IsNullOrEmpty(row.TargetUrl) || string.IsNullOrEmpty(row.ProjectPath)))
			{
				MessageBox.Show(this, "Each row needs a source path, a target URL and a project path.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			foreach (MigrationPlanItem item in items)
			{
				item.CreatedDate = DateTime.Now;
				item.Status = MigrationPlanStatus.Pending.ToString();
			}
			MigrationPlanItems = items;
			DialogResult = DialogResult.OK;
		}
	}
}
