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
	public class ListTemplateMapEditor : Form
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
		private void ListTemplateMapEditor_FormClosing(object sender, FormClosingEventArgs e)
		{
			if ((DialogResult == DialogResult.OK) && (listViewValues.Items.Count == 0))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAtLeastOneEntry");
				e.Cancel = true;
			}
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
			this.buttonCancel = new Button();
			this.buttonOK = new Button();
			this.labelValue = new Label();
			this.textBoxSource = new TextBox();
			this.textBoxTarget = new TextBox();
			this.checkBoxPreferExisting = new CheckBox();
			this.buttonAdd = new Button();
			this.buttonRemove = new Button();
			this.listViewValues = new ListView();
			this.columnHeaderSource = new ColumnHeader();
			this.columnHeaderTarget = new ColumnHeader();
			this.columnHeaderPreferExisting = new ColumnHeader();
			this.SuspendLayout();
			// 
			// labelValue
			// 
			this.labelValue.AutoSize = true;
			this.labelValue.Location = new System.Drawing.Point(12, 9);
			this.labelValue.Name = "labelValue";
			this.labelValue.TabIndex = 0;
			this.labelValue.Text = "Add mapping entries (source, target):";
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
			// 
			// buttonAdd
			// 
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(318, 23);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 4;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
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
			// 
			// columnHeaderSource
			// 
			this.columnHeaderSource.Text = "Source";
			this.columnHeaderSource.Width = 96;
			// 
			// columnHeaderTarget
			// 
			this.columnHeaderTarget.Text = "Target";
			this.columnHeaderTarget.Width = 96;
			// 
			// columnHeaderPreferExisting
			// 
			this.columnHeaderPreferExisting.Text = "Prefer existing";
			this.columnHeaderPreferExisting.Width = 96;
			// 
			// buttonRemove
			// 
			this.buttonRemove.Enabled = false;
			this.buttonRemove.Location = new System.Drawing.Point(318, 52);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(75, 23);
			this.buttonRemove.TabIndex = 6;
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.UseVisualStyleBackColor = true;
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(237, 164);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(318, 164);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// ListTemplateMapEditor
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(405, 199);
			this.Controls.Add(this.labelValue);
			this.Controls.Add(this.textBoxSource);
			this.Controls.Add(this.textBoxTarget);
			this.Controls.Add(this.checkBoxPreferExisting);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.listViewValues);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ListTemplateMapEditor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "List Template Mapping Editor";
			this.FormClosing += new FormClosingEventHandler(this.ListTemplateMapEditor_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Button buttonCancel;
		private Button buttonOK;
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
