/*
 * A modal dialog for building an ordered list of source-to-target ID mappings. The constructor
 * copies the given entries into a private list and shows each one as a two-column ListView row
 * whose Tag holds the entry. Every add, remove and move then updates the list and the ListView
 * together, so their indices stay matched. The current selection decides which buttons are
 * enabled, and closing with OK is refused while the list is empty.
 */
namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Linq;
    using Actions;
    using MessageBoxes;

	public class SiteTemplateMapEditor : Form
	{
		/// <summary>
		/// Kept in the same order as the listViewValues rows. Entries returns this list itself, and
		/// it changes as the user edits, so Cancel does not undo its contents.
		/// </summary>
		private readonly List<SiteTemplateMapEntry> _entries;
		private System.ComponentModel.IContainer components;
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
		private Button buttonDown;
		private Button buttonUp;
		private ImageList imageList1;

		public SiteTemplateMapEditor()
			: this(null)
		{
		}

		/// <summary>
		/// A null entries argument gives an empty list; the sequence passed in is copied into a new
		/// list.
		/// </summary>
		public SiteTemplateMapEditor(IEnumerable<SiteTemplateMapEntry> entries)
		{
			this.InitializeComponent();

			if (entries != null)
			{
				this._entries = new List<SiteTemplateMapEntry>(entries);
			}
			else
			{
				this._entries = new List<SiteTemplateMapEntry>(0);
			}

			foreach (SiteTemplateMapEntry entry in this._entries)
			{
				ListViewItem item = new ListViewItem(new[] {entry.SourceId, entry.TargetId});
				item.Tag = entry;

				this.listViewValues.Items.Add(item);
			}
		}

		public List<SiteTemplateMapEntry> Entries
		{
			get
			{
				return this._entries;
			}
		}

		private void DeploymentPropertySelector_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only an OK result is checked, so any other DialogResult closes the dialog even with
			// no entries; setting e.Cancel keeps it open after the message.
			if (this.DialogResult == DialogResult.OK && this.listViewValues.Items.Count == 0)
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterAtLeastOneEntry");
				e.Cancel = true;
			}
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			SiteTemplateMapEntry entry = new SiteTemplateMapEntry();
			entry.SourceId = this.textBoxSource.Text.Trim();
			entry.TargetId = this.textBoxTarget.Text.Trim();

			// List.Contains decides duplicates with SiteTemplateMapEntry's equality, comparing the
			// values after trimming.
			if (this._entries.Contains(entry))
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.MappingHasSimilarEntry");
				return;
			}

			this._entries.Add(entry);

			ListViewItem item = new ListViewItem(new[] {entry.SourceId, entry.TargetId});
			item.Tag = entry;

			this.listViewValues.Items.Add(item);

			// Clearing both boxes raises TextChanged, which disables Add until both boxes are
			// filled again.
			this.textBoxSource.Clear();
			this.textBoxTarget.Clear();
			this.textBoxSource.Focus();
		}

		private void textBoxValue_TextChanged(object sender, EventArgs e)
		{
			// Checks the untrimmed text, so a box holding only spaces still enables Add;
			// buttonAdd_Click then trims that value to empty.
			this.buttonAdd.Enabled = !string.IsNullOrEmpty(this.textBoxSource.Text) && !string.IsNullOrEmpty(this.textBoxTarget.Text);
		}

		private void listBoxValues_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.buttonRemove.Enabled = this.listViewValues.SelectedItems.Count > 0;
			// Up needs the first selected row to be below the top, and Down needs the last
			// selected row to be above the bottom, which keeps the Insert calls in the move
			// handlers in range.
			this.buttonUp.Enabled = this.listViewValues.SelectedItems.Count > 0 &&
			                        this.listViewValues.SelectedItems[0].Index > 0;
			this.buttonDown.Enabled = this.listViewValues.SelectedItems.Count > 0 &&
			                          this.listViewValues.SelectedItems[this.listViewValues.SelectedItems.Count - 1].Index <
			                          this.listViewValues.Items.Count - 1;
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in this.listViewValues.SelectedItems)
			{
				SiteTemplateMapEntry entry = (SiteTemplateMapEntry) item.Tag;

				this.listViewValues.Items.Remove(item);
				// Removes by the Tag entry through List.Remove, which uses the entry's equality.
				this._entries.Remove(entry);
			}
		}

		private void buttonUp_Click(object sender, EventArgs e)
		{
			List<int> indexList = new List<int>(this.listViewValues.SelectedIndices.Cast<int>());
			// Ascending order moves the topmost selected row first, so a selected block keeps its
			// order: with rows 2 and 3 selected they become rows 1 and 2, and the old row 1 is
			// pushed down to 3.
			indexList.Sort();

			foreach (int index in indexList)
			{
				ListViewItem item = this.listViewValues.Items[index];

				int actualIndex = item.Index;
				this.listViewValues.Items.RemoveAt(actualIndex);
				this.listViewValues.Items.Insert(actualIndex - 1, item);

				SiteTemplateMapEntry entry = (SiteTemplateMapEntry) item.Tag;
				// The same remove-and-insert at the same index keeps _entries aligned with the
				// rows.
				this._entries.RemoveAt(actualIndex);
				this._entries.Insert(actualIndex - 1, entry);
			}
		}

		private void buttonDown_Click(object sender, EventArgs e)
		{
			List<int> indexList = new List<int>(this.listViewValues.SelectedIndices.Cast<int>());
			indexList.Sort();
			// Descending order moves the bottom row first to make room: with four rows and rows 1
			// and 2 selected, row 2 goes to 3, then row 1 goes to 2.
			indexList.Reverse();

			foreach (int index in indexList)
			{
				ListViewItem item = this.listViewValues.Items[index];

				int actualIndex = item.Index;
				this.listViewValues.Items.RemoveAt(actualIndex);
				this.listViewValues.Items.Insert(actualIndex + 1, item);

				SiteTemplateMapEntry entry = (SiteTemplateMapEntry) item.Tag;
				this._entries.RemoveAt(actualIndex);
				this._entries.Insert(actualIndex + 1, entry);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SiteTemplateMapEditor));
			this.labelValues = new System.Windows.Forms.Label();
			this.labelValue = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.textBoxSource = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.textBoxTarget = new System.Windows.Forms.TextBox();
			this.listViewValues = new System.Windows.Forms.ListView();
			this.columnHeaderSource = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderTarget = new System.Windows.Forms.ColumnHeader();
			this.buttonDown = new System.Windows.Forms.Button();
			this.buttonUp = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			//
			// labelValues
			//
			this.labelValues.AutoSize = true;
			this.labelValues.Location = new System.Drawing.Point(12, 48);
			this.labelValues.Name = "labelValues";
			this.labelValues.Size = new System.Drawing.Size(42, 13);
			this.labelValues.TabIndex = 4;
			this.labelValues.Text = "Values:";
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
			// buttonCancel
			//
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(278, 164);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			//
			// buttonOK
			//
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(197, 164);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			//
			// textBoxSource
			//
			this.textBoxSource.Location = new System.Drawing.Point(12, 25);
			this.textBoxSource.Name = "textBoxSource";
			this.textBoxSource.Size = new System.Drawing.Size(127, 20);
			this.textBoxSource.TabIndex = 1;
			this.textBoxSource.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
			//
			// buttonAdd
			//
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(278, 23);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 3;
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
			this.buttonRemove.TabIndex = 6;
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
			this.listViewValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSource,
            this.columnHeaderTarget});
			this.listViewValues.FullRowSelect = true;
			this.listViewValues.Location = new System.Drawing.Point(12, 64);
			this.listViewValues.Name = "listViewValues";
			this.listViewValues.Size = new System.Drawing.Size(260, 94);
			this.listViewValues.TabIndex = 5;
			this.listViewValues.UseCompatibleStateImageBehavior = false;
			this.listViewValues.View = System.Windows.Forms.View.Details;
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
			// buttonDown
			//
			this.buttonDown.Enabled = false;
			this.buttonDown.ImageKey = "Down.bmp";
			this.buttonDown.ImageList = this.imageList1;
			this.buttonDown.Location = new System.Drawing.Point(278, 122);
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Size = new System.Drawing.Size(23, 23);
			this.buttonDown.TabIndex = 15;
			this.buttonDown.UseVisualStyleBackColor = true;
			this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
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
			this.buttonUp.TabIndex = 14;
			this.buttonUp.UseVisualStyleBackColor = true;
			this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
			//
			// imageList1
			//
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
			this.imageList1.Images.SetKeyName(0, "Up.bmp");
			this.imageList1.Images.SetKeyName(1, "Down.bmp");
			//
			// SiteTemplateMapEditor
			//
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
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
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SiteTemplateMapEditor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Site Template Mapping Editor";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeploymentPropertySelector_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
