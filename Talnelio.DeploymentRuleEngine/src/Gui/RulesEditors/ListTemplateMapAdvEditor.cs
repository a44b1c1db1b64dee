/*
 * A modal dialog for editing an ordered list of source-to-target list template number pairs. The
 * constructor copies the given entries into _entries and shows each one as a ListView row whose
 * Tag holds that entry. Add, Remove, Up and Down then change the rows and _entries together, so
 * row i matches _entries[i]. A caller reads Entries after ShowDialog returns OK, and closing with
 * OK is refused while the list is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.Actions;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	public class ListTemplateMapAdvEditor : Form
	{
		/// <summary>
		/// Kept in the same order as the listViewValues rows, because the move handlers use one
		/// index for both.
		/// </summary>
		private readonly List<ListTemplateMapAdvEntry> _entries;

		#region Windows Form Designer

		private IContainer components;
		private Button buttonCancel;
		private Button buttonOK;
		private Label labelValues;
		private TextBox textBoxSource;
		private Label labelValue;
		private Button buttonAdd;
		private Button buttonRemove;
		private TextBox textBoxTarget;
		private ListView listViewValues;
		private ColumnHeader columnHeaderSource;
		private ColumnHeader columnHeaderTarget;
		private Button buttonUp;
		private Button buttonDown;
		private ImageList imageList1;

		#endregion

		#region Constructor

		public ListTemplateMapAdvEditor()
			: this(null)
		{
		}

		public ListTemplateMapAdvEditor(IEnumerable<ListTemplateMapAdvEntry> entries)
		{
			InitializeComponent();

			// Copying into a new list means edits never change the caller's sequence; the edited
			// result is read back through Entries.
			if (entries != null)
			{
				_entries = new List<ListTemplateMapAdvEntry>(entries);
			}
			else
			{
				_entries = new List<ListTemplateMapAdvEntry>(0);
			}

			foreach (ListTemplateMapAdvEntry entry in _entries)
			{
				listViewValues.Items.Add(
					new ListViewItem(new[] {entry.SourceServerTemplate.ToString(), entry.TargetServerTemplate.ToString()}) {Tag = entry}
				);
			}
		}

		#endregion

		#region Properties

		public List<ListTemplateMapAdvEntry> Entries => _entries;

		#endregion

		#region Event Handelers


		private void DeploymentPropertySelector_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only the OK result is checked, so Cancel or closing the window can still leave the
			// list empty.
			if ((DialogResult == DialogResult.OK) && (listViewValues.Items.Count == 0))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAtLeastOneEntry");
				e.Cancel = true;
			}
		}


		private void buttonAdd_Click(object sender, EventArgs e)
		{
			ListTemplateMapAdvEntry entry = new ListTemplateMapAdvEntry();

			// TryParse writes straight into the new entry's fields; if either box fails to parse,
			// a message is shown and nothing is added.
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

			// List.Contains uses the entry type's Equals to find a duplicate, and a duplicate is
			// not added.
			if (_entries.Contains(entry))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.MappingHasSimilarEntry");
				return;
			}

			_entries.Add(entry);

			var item = new ListViewItem(new[] {entry.SourceServerTemplate.ToString(), entry.TargetServerTemplate.ToString()}) {Tag = entry};
			listViewValues.Items.Add(item);

			textBoxSource.Clear();
			textBoxTarget.Clear();
			textBoxSource.Focus();
		}


		private void textBoxValue_TextChanged(object sender, EventArgs e)
		{
			// Checks only that both boxes have text; whether the text is a number is checked when
			// Add is clicked.
			buttonAdd.Enabled = !String.IsNullOrEmpty(textBoxSource.Text) && (!String.IsNullOrEmpty(textBoxTarget.Text));
		}

		private void listBoxValues_SelectedIndexChanged(object sender, EventArgs e)
		{
			buttonRemove.Enabled = listViewValues.SelectedItems.Count > 0;
			// Up is enabled only when the first selected row is below row 0, and Down only when
			// the last selected row is above the final row, so the moves below stay in range.
			buttonUp.Enabled = (listViewValues.SelectedItems.Count > 0) && (listViewValues.SelectedItems[0].Index > 0);
			buttonDown.Enabled = (listViewValues.SelectedItems.Count > 0) && (listViewValues.SelectedItems[listViewValues.SelectedItems.Count - 1].Index < listViewValues.Items.Count - 1);
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in listViewValues.SelectedItems)
			{
				ListTemplateMapAdvEntry entry = (ListTemplateMapAdvEntry) item.Tag;
				listViewValues.Items.Remove(item);
				_entries.Remove(entry);
			}
		}

		private void buttonUp_Click(object sender, EventArgs e)
		{
			List<int> selectedindices = listViewValues.SelectedIndices.Cast<int>().ToList();
			// Ascending order moves the topmost row first: with rows 2 and 3 selected, row 2 goes
			// to 1, then row 3 goes to 2, and the block keeps its order.
			selectedindices.Sort();
			foreach (int selectedindex in selectedindices)
			{
				ListViewItem currentItem = listViewValues.Items[selectedindex];
				int i = currentItem.Index;
				listViewValues.Items.RemoveAt(i);
				listViewValues.Items.Insert(i - 1, currentItem);
				ListTemplateMapAdvEntry value = (ListTemplateMapAdvEntry) currentItem.Tag;
				// The same index is used on _entries so the list stays in step with the rows.
				_entries.RemoveAt(i);
				_entries.Insert(i - 1, value);
			}
		}

		private void buttonDown_Click(object sender, EventArgs e)
		{
			List<int> selectedindices = listViewValues.SelectedIndices.Cast<int>().ToList();
			selectedindices.Sort();
			// Descending order moves the lowest row first: with rows 1 and 2 selected, row 2 goes
			// to 3, then row 1 goes to 2.
			selectedindices.Reverse();
			foreach (int selectedindex in selectedindices)
			{
				ListViewItem currentItem = listViewValues.Items[selectedindex];
				int i = currentItem.Index;
				listViewValues.Items.RemoveAt(i);
				listViewValues.Items.Insert(i + 1, currentItem);
				ListTemplateMapAdvEntry value = (ListTemplateMapAdvEntry) currentItem.Tag;
				_entries.RemoveAt(i);
				_entries.Insert(i + 1, value);
			}
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ListTemplateMapAdvEditor));
			this.buttonCancel = new Button();
			this.buttonOK = new Button();
			this.labelValues = new Label();
			this.textBoxSource = new TextBox();
			this.labelValue = new Label();
			this.buttonAdd = new Button();
			this.buttonRemove = new Button();
			this.textBoxTarget = new TextBox();
			this.listViewValues = new ListView();
			this.columnHeaderSource = new ColumnHeader();
			this.columnHeaderTarget = new ColumnHeader();
			this.buttonUp = new Button();
			this.imageList1 = new ImageList(this.components);
			this.buttonDown = new Button();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(278, 164);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(197, 164);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// labelValues
			// 
			this.labelValues.AutoSize = true;
			this.labelValues.Location = new System.Drawing.Point(12, 48);
			this.labelValues.Name = "labelValues";
			this.labelValues.Size = new System.Drawing.Size(42, 13);
			this.labelValues.TabIndex = 5;
			this.labelValues.Text = "Values:";
			// 
			// textBoxSource
			// 
			this.textBoxSource.Location = new System.Drawing.Point(12, 25);
			this.textBoxSource.Name = "textBoxSource";
			this.textBoxSource.Size = new System.Drawing.Size(127, 20);
			this.textBoxSource.TabIndex = 1;
			this.textBoxSource.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
			// 
			// labelValue
			// 
			this.labelValue.AutoSize = true;
			this.labelValue.Location = new System.Drawing.Point(12, 9);
			this.labelValue.Name = "labelValue";
			this.labelValue.Size = new System.Drawing.Size(106, 13);
			this.labelValue.TabIndex = 0;
			this.labelValue.Text = "Add mapping entries:";
			// 
			// buttonAdd
			// 
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(278, 23);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 4;
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Enabled = false;
			this.buttonRemove.Location = new System.Drawing.Point(278, 64);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(75, 23);
			this.buttonRemove.TabIndex = 7;
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.UseVisualStyleBackColor = true;
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// textBoxTarget
			// 
			this.textBoxTarget.Location = new System.Drawing.Point(145, 25);
			this.textBoxTarget.Name = "textBoxTarget";
			this.textBoxTarget.Size = new System.Drawing.Size(127, 20);
			this.textBoxTarget.TabIndex = 2;
			this.textBoxTarget.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
			// 
			// listViewValues
			// 
			this.listViewValues.Columns.AddRange(new[]
			{
				this.columnHeaderSource,
				this.columnHeaderTarget
			});
			this.listViewValues.FullRowSelect = true;
			this.listViewValues.Location = new System.Drawing.Point(12, 64);
			this.listViewValues.Name = "listViewValues";
			this.listViewValues.Size = new System.Drawing.Size(260, 94);
			this.listViewValues.TabIndex = 6;
			this.listViewValues.UseCompatibleStateImageBehavior = false;
			this.listViewValues.View = View.Details;
			this.listViewValues.SelectedIndexChanged += new System.EventHandler(this.listBoxValues_SelectedIndexChanged);
			// 
			// columnHeaderSource
			// 
			this.columnHeaderSource.Text = "Source";
			this.columnHeaderSource.Width = 128;
			// 
			// columnHeaderTarget
			// 
			this.columnHeaderTarget.Text = "Target";
			this.columnHeaderTarget.Width = 128;
			// 
			// buttonUp
			// 
			this.buttonUp.AutoSize = true;
			this.buttonUp.Enabled = false;
			this.buttonUp.ImageKey = "Up.bmp";
			this.buttonUp.ImageList = this.imageList1;
			this.buttonUp.Location = new System.Drawing.Point(278, 93);
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.Size = new System.Drawing.Size(23, 23);
			this.buttonUp.TabIndex = 10;
			this.buttonUp.UseVisualStyleBackColor = true;
			this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = (ImageListStreamer) resources.GetObject("imageList1.ImageStream");
			this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
			this.imageList1.Images.SetKeyName(0, "Up.bmp");
			this.imageList1.Images.SetKeyName(1, "Down.bmp");
			// 
			// buttonDown
			// 
			this.buttonDown.Enabled = false;
			this.buttonDown.ImageKey = "Down.bmp";
			this.buttonDown.ImageList = this.imageList1;
			this.buttonDown.Location = new System.Drawing.Point(278, 122);
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Size = new System.Drawing.Size(23, 23);
			this.buttonDown.TabIndex = 11;
			this.buttonDown.UseVisualStyleBackColor = true;
			this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
			// 
			// ListTemplateMapAdvEditor
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(365, 199);
			this.Controls.Add(this.buttonDown);
			this.Controls.Add(this.buttonUp);
			this.Controls.Add(this.listViewValues);
			this.Controls.Add(this.textBoxTarget);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.textBoxSource);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelValue);
			this.Controls.Add(this.labelValues);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ListTemplateMapAdvEditor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "List Template Mapping Editor";
			this.FormClosing += new FormClosingEventHandler(this.DeploymentPropertySelector_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
