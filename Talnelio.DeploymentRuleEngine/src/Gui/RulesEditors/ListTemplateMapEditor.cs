using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.Actions;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Dialog that edits an ordered list of source-to-target list template number pairs, each
	/// telling whether an existing (auto-created) target list is preferred. Entries are tried in
	/// the order they were added. On OK the caller reads Entries.
	/// </summary>
	public class ListTemplateMapEditor : SelectorDialog
	{
		/// <summary>
		/// Mirrors listViewValues index for index.
		/// </summary>
		private readonly List<ListTemplateMapEntry> _entries;

		public ListTemplateMapEditor(IEnumerable<ListTemplateMapEntry> entries)
		{
			InitializeComponent();
			_entries = entries != null ? new List<ListTemplateMapEntry>(entries) : new List<ListTemplateMapEntry>(0);
			foreach (ListTemplateMapEntry entry in _entries)
			{
				listViewValues.Items.Add(CreateItem(entry));
			}
		}

		public List<ListTemplateMapEntry> Entries => _entries;

		private static ListViewItem CreateItem(ListTemplateMapEntry entry)
		{
			return new ListViewItem(new[] {entry.SourceServerTemplate.ToString(), entry.TargetServerTemplate.ToString(), entry.PreferExisting ? "Yes" : "No"}) {Tag = entry};
		}

		/// <summary>
		/// Blocks OK while the list is empty. Cancel always closes.
		/// </summary>
		protected override bool IsComplete()
		{
			return HasEntries(listViewValues.Items.Count);
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			ListTemplateMapEntry entry = new ListTemplateMapEntry();
			if (!int.TryParse(textBoxSource.Text, out entry.SourceServerTemplate))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.SourceValueIsNotAValidListServerTemplate");
				return;
			}
			if (!int.TryParse(textBoxTarget.Text, out entry.TargetServerTemplate))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.TargetValueIsNotAValidListServerTemplate");
				return;
			}
			entry.PreferExisting = checkBoxPreferExisting.Checked;
			if (_entries.Contains(entry))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.MappingHasSimilarEntry");
				return;
			}

			_entries.Add(entry);
			listViewValues.Items.Add(CreateItem(entry));

			textBoxSource.Clear();
			textBoxTarget.Clear();
			textBoxSource.Focus();
		}

		private void textBoxValue_TextChanged(object sender, EventArgs e)
		{
			buttonAdd.Enabled = !String.IsNullOrEmpty(textBoxSource.Text) && (!String.IsNullOrEmpty(textBoxTarget.Text));
		}

		private void listViewValues_SelectedIndexChanged(object sender, EventArgs e)
		{
			buttonRemove.Enabled = listViewValues.SelectedItems.Count > 0;
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in listViewValues.SelectedItems)
			{
				_entries.Remove((ListTemplateMapEntry) item.Tag);
				listViewValues.Items.Remove(item);
			}
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.labelValue = CreateLabel("labelValue", "Add mapping entries (source, target):", 12, 9, 0);
			this.textBoxSource = new TextBox();
			this.textBoxTarget = new TextBox();
			this.checkBoxPreferExisting = new CheckBox();
			this.buttonAdd = CreateButton("buttonAdd", "&Add", 318, 23, 4, this.buttonAdd_Click);
			this.buttonRemove = CreateButton("buttonRemove", "&Remove", 318, 52, 6, this.buttonRemove_Click);
			this.listViewValues = new ListView();
			this.columnHeaderSource = new ColumnHeader();
			this.columnHeaderTarget = new ColumnHeader();
			this.columnHeaderPreferExisting = new ColumnHeader();
			this.SuspendLayout();
			// 
			// textBoxSource
			// 
			this.textBoxSource.Location = new System.Drawing.Point(12, 25);
			this.textBoxSource.Name = "textBoxSource";
			this.textBoxSource.Size = new System.Drawing.Size(90, 20);
			this.textBoxSource.TabIndex = 1;
			this.textBoxSource.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
			// 
			// textBoxTarget
			// 
			this.textBoxTarget.Location = new System.Drawing.Point(108, 25);
			this.textBoxTarget.Name = "textBoxTarget";
			this.textBoxTarget.Size = new System.Drawing.Size(90, 20);
			this.textBoxTarget.TabIndex = 2;
			this.textBoxTarget.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
			// 
			// checkBoxPreferExisting
			// 
			this.checkBoxPreferExisting.AutoSize = true;
			this.checkBoxPreferExisting.Location = new System.Drawing.Point(204, 27);
			this.checkBoxPreferExisting.Name = "checkBoxPreferExisting";
			this.checkBoxPreferExisting.TabIndex = 3;
			this.checkBoxPreferExisting.Text = "Prefer existing";
			this.checkBoxPreferExisting.UseVisualStyleBackColor = true;
			this.buttonAdd.Enabled = false;
			this.buttonRemove.Enabled = false;
			// 
			// listViewValues
			// 
			this.listViewValues.Columns.AddRange(new[]
			{
				this.columnHeaderSource,
				this.columnHeaderTarget,
				this.columnHeaderPreferExisting
			});
			this.listViewValues.FullRowSelect = true;
			this.listViewValues.Location = new System.Drawing.Point(12, 52);
			this.listViewValues.Name = "listViewValues";
			this.listViewValues.Size = new System.Drawing.Size(300, 106);
			this.listViewValues.TabIndex = 5;
			this.listViewValues.UseCompatibleStateImageBehavior = false;
			this.listViewValues.View = View.Details;
			this.listViewValues.SelectedIndexChanged += new System.EventHandler(this.listViewValues_SelectedIndexChanged);
			this.columnHeaderSource.Text = "Source";
			this.columnHeaderSource.Width = 96;
			this.columnHeaderTarget.Text = "Target";
			this.columnHeaderTarget.Width = 96;
			this.columnHeaderPreferExisting.Text = "Prefer existing";
			this.columnHeaderPreferExisting.Width = 96;
			// 
			// ListTemplateMapEditor
			// 
			this.Controls.Add(this.labelValue);
			this.Controls.Add(this.textBoxSource);
			this.Controls.Add(this.textBoxTarget);
			this.Controls.Add(this.checkBoxPreferExisting);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.listViewValues);
			this.Controls.Add(this.buttonRemove);
			this.InitializeDialog("ListTemplateMapEditor", "List Template Mapping Editor", 405, 199, 7, true);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Label labelValue;
		private TextBox textBoxSource;
		private TextBox textBoxTarget;
		private CheckBox checkBoxPreferExisting;
		private Button buttonAdd;
		private Button buttonRemove;
		private ListView listViewValues;
		private ColumnHeader columnHeaderSource;
		private ColumnHeader columnHeaderTarget;
		private ColumnHeader columnHeaderPreferExisting;
	}
}
