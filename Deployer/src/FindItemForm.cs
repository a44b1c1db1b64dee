/*
 * Runs a find dialog that searches the item trees of the current project's stores on a
 * BackgroundWorker, matching a regex built from the dialog's text and options against the text of
 * property values. Search state lives across runs: a stack of pending items lets Find Next resume
 * after the last hit, and every option change sets _newSearch so the next run rebuilds the stack
 * from the store roots. buttonFindNext_Click disables the options and starts the worker with a
 * snapshot from FindParams. RunWorkerCompleted re-enables the options and then either selects the
 * single hit or opens a navigation form listing every hit. Settings are loaded from and saved to
 * shared options, a timer animates a spinner during the search, and Ctrl+F or Ctrl+Shift+F switch
 * between find-next and find-all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.ComponentModel;

using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;

using Common = Talnelio.Common;
using MessageBoxes = Talnelio.DE2.MessageBoxes;

namespace Talnelio.DE2
{
	public class FindItemForm : Form
	{
		private Label labelFindWhat;
		private CheckBox checkBoxMatchCase;
		private CheckBox checkBoxMatchWholeWords;
		private CheckBox checkBoxUse;
		private Button buttonFindNext;
		private Button buttonCancel;
		private ComboBox comboBoxFindWhat;
		private ComboBox comboBoxLookIn;
		private Label labelLookIn;
		private GroupBox groupBoxFindOptions;
		private ComboBox comboBoxUse;
		private GroupBox groupBoxFindFilters;
		private ComboBox comboBoxPropertyType;
		private CheckBox checkBoxPropertyType;
		private ComboBox comboBoxItemsTypes;
		private CheckBox checkBoxItemsTypes;
		private ComboBox comboBoxPropertyName;
		private CheckBox checkBoxPropertyName;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private PictureBox pictureBoxSearching;
		private Label labelSearching;
		private System.Windows.Forms.Timer timerSearching;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// When true, the worker collects every matching version instead of stopping at the first
		/// one. Change it through FindAll so that the next search starts over.
		/// </summary>
		bool _findAll;
		/// <summary>
		/// Set by each option-change handler, by FindAll and by cancellation, and cleared by DoWork
		/// when it rebuilds the stack. It also picks which "no results" message is shown.
		/// </summary>
		bool _newSearch;
		/// <summary>
		/// Index (0 to 11) of the spinner slice being drawn; advanced by the timer and reset to 0
		/// when a search completes.
		/// </summary>
		int _searchProgress;

		/// <summary>
		/// Filled on the worker thread and read on the UI thread in RunWorkerCompleted; cleared at
		/// the start of every run, so it holds only that run's hits.
		/// </summary>
		private readonly List<InfoItem> _searchResult = new List<InfoItem>();
		/// <summary>
		/// Depth-first list of pending items. It is kept between runs, so the next Find Next
		/// continues with whatever was left, including the children of the last hit, which are
		/// pushed before that item is tested.
		/// </summary>
		private readonly Stack<InfoItem> _searchStack = new Stack<InfoItem>();

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The item order of comboBoxLookIn, comboBoxUse and comboBoxItemsTypes matters, because
		/// FindParams casts their selected indexes straight to enums.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelFindWhat = new System.Windows.Forms.Label();
			this.checkBoxMatchCase = new System.Windows.Forms.CheckBox();
			this.checkBoxMatchWholeWords = new System.Windows.Forms.CheckBox();
			this.checkBoxUse = new System.Windows.Forms.CheckBox();
			this.buttonFindNext = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.comboBoxFindWhat = new System.Windows.Forms.ComboBox();
			this.comboBoxLookIn = new System.Windows.Forms.ComboBox();
			this.labelLookIn = new System.Windows.Forms.Label();
			this.groupBoxFindOptions = new System.Windows.Forms.GroupBox();
			this.comboBoxUse = new System.Windows.Forms.ComboBox();
			this.groupBoxFindFilters = new System.Windows.Forms.GroupBox();
			this.comboBoxItemsTypes = new System.Windows.Forms.ComboBox();
			this.checkBoxItemsTypes = new System.Windows.Forms.CheckBox();
			this.comboBoxPropertyName = new System.Windows.Forms.ComboBox();
			this.checkBoxPropertyName = new System.Windows.Forms.CheckBox();
			this.comboBoxPropertyType = new System.Windows.Forms.ComboBox();
			this.checkBoxPropertyType = new System.Windows.Forms.CheckBox();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.pictureBoxSearching = new System.Windows.Forms.PictureBox();
			this.labelSearching = new System.Windows.Forms.Label();
			this.timerSearching = new System.Windows.Forms.Timer(this.components);
			this.groupBoxFindOptions.SuspendLayout();
			this.groupBoxFindFilters.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSearching)).BeginInit();
			this.SuspendLayout();
			// 
			// labelFindWhat
			// 
			this.labelFindWhat.AutoSize = true;
			this.labelFindWhat.Location = new System.Drawing.Point(12, 14);
			this.labelFindWhat.Margin = new System.Windows.Forms.Padding(0);
			this.labelFindWhat.Name = "labelFindWhat";
			this.labelFindWhat.Size = new System.Drawing.Size(56, 13);
			this.labelFindWhat.TabIndex = 10;
			this.labelFindWhat.Text = "Fi&nd what:";
			this.labelFindWhat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// checkBoxMatchCase
			// 
			this.checkBoxMatchCase.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxMatchCase.Location = new System.Drawing.Point(6, 19);
			this.checkBoxMatchCase.Name = "checkBoxMatchCase";
			this.checkBoxMatchCase.Size = new System.Drawing.Size(104, 16);
			this.checkBoxMatchCase.TabIndex = 50;
			this.checkBoxMatchCase.Text = "Match &case";
			// 
			// checkBoxMatchWholeWords
			// 
			this.checkBoxMatchWholeWords.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxMatchWholeWords.Location = new System.Drawing.Point(6, 41);
			this.checkBoxMatchWholeWords.Name = "checkBoxMatchWholeWords";
			this.checkBoxMatchWholeWords.Size = new System.Drawing.Size(136, 16);
			this.checkBoxMatchWholeWords.TabIndex = 60;
			this.checkBoxMatchWholeWords.Text = "Match whole word";
			// 
			// checkBoxUse
			// 
			this.checkBoxUse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxUse.Location = new System.Drawing.Point(6, 63);
			this.checkBoxUse.Name = "checkBoxUse";
			this.checkBoxUse.Size = new System.Drawing.Size(136, 16);
			this.checkBoxUse.TabIndex = 70;
			this.checkBoxUse.Text = "Use:";
			this.checkBoxUse.CheckedChanged += new System.EventHandler(this.checkBoxUse_CheckedChanged);
			// 
			// buttonFindNext
			// 
			this.buttonFindNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonFindNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonFindNext.Location = new System.Drawing.Point(132, 406);
			this.buttonFindNext.Name = "buttonFindNext";
			this.buttonFindNext.Size = new System.Drawing.Size(72, 23);
			this.buttonFindNext.TabIndex = 160;
			this.buttonFindNext.Text = "&Find Next";
			this.buttonFindNext.Click += new System.EventHandler(this.buttonFindNext_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(210, 406);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 23);
			this.buttonCancel.TabIndex = 170;
			this.buttonCancel.Text = "Close";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// comboBoxFindWhat
			// 
			this.comboBoxFindWhat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxFindWhat.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.comboBoxFindWhat.Location = new System.Drawing.Point(12, 30);
			this.comboBoxFindWhat.Name = "comboBoxFindWhat";
			this.comboBoxFindWhat.Size = new System.Drawing.Size(270, 21);
			this.comboBoxFindWhat.TabIndex = 20;
			this.comboBoxFindWhat.TextChanged += new System.EventHandler(this.comboBoxFindWhat_TextChanged);
			// 
			// comboBoxLookIn
			// 
			this.comboBoxLookIn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxLookIn.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.comboBoxLookIn.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.comboBoxLookIn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLookIn.Items.AddRange(new object[] {
            "All",
            "Sources Only",
            "Currently Selected Source",
            "Target Only"});
			this.comboBoxLookIn.Location = new System.Drawing.Point(12, 70);
			this.comboBoxLookIn.Name = "comboBoxLookIn";
			this.comboBoxLookIn.Size = new System.Drawing.Size(270, 21);
			this.comboBoxLookIn.TabIndex = 35;
			this.comboBoxLookIn.SelectedIndexChanged += new System.EventHandler(this.comboBoxLookIn_SelectedIndexChanged);
			// 
			// labelLookIn
			// 
			this.labelLookIn.AutoSize = true;
			this.labelLookIn.Location = new System.Drawing.Point(12, 54);
			this.labelLookIn.Margin = new System.Windows.Forms.Padding(0);
			this.labelLookIn.Name = "labelLookIn";
			this.labelLookIn.Size = new System.Drawing.Size(45, 13);
			this.labelLookIn.TabIndex = 30;
			this.labelLookIn.Text = "&Look in:";
			this.labelLookIn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBoxFindOptions
			// 
			this.groupBoxFindOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxFindOptions.Controls.Add(this.comboBoxUse);
			this.groupBoxFindOptions.Controls.Add(this.checkBoxMatchCase);
			this.groupBoxFindOptions.Controls.Add(this.checkBoxMatchWholeWords);
			this.groupBoxFindOptions.Controls.Add(this.checkBoxUse);
			this.groupBoxFindOptions.Location = new System.Drawing.Point(12, 97);
			this.groupBoxFindOptions.Name = "groupBoxFindOptions";
			this.groupBoxFindOptions.Size = new System.Drawing.Size(270, 119);
			this.groupBoxFindOptions.TabIndex = 40;
			this.groupBoxFindOptions.TabStop = false;
			this.groupBoxFindOptions.Text = "Find &options";
			// 
			// comboBoxUse
			// 
			this.comboBoxUse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxUse.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxUse.Enabled = false;
			this.comboBoxUse.Items.AddRange(new object[] {
            "Wildcards",
            "Regular expressions"});
			this.comboBoxUse.Location = new System.Drawing.Point(21, 85);
			this.comboBoxUse.Name = "comboBoxUse";
			this.comboBoxUse.Size = new System.Drawing.Size(243, 21);
			this.comboBoxUse.TabIndex = 80;
			// 
			// groupBoxFindFilters
			// 
			this.groupBoxFindFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxFindFilters.Controls.Add(this.comboBoxItemsTypes);
			this.groupBoxFindFilters.Controls.Add(this.checkBoxItemsTypes);
			this.groupBoxFindFilters.Controls.Add(this.comboBoxPropertyName);
			this.groupBoxFindFilters.Controls.Add(this.checkBoxPropertyName);
			this.groupBoxFindFilters.Controls.Add(this.comboBoxPropertyType);
			this.groupBoxFindFilters.Controls.Add(this.checkBoxPropertyType);
			this.groupBoxFindFilters.Location = new System.Drawing.Point(11, 222);
			this.groupBoxFindFilters.Name = "groupBoxFindFilters";
			this.groupBoxFindFilters.Size = new System.Drawing.Size(271, 171);
			this.groupBoxFindFilters.TabIndex = 90;
			this.groupBoxFindFilters.TabStop = false;
			this.groupBoxFindFilters.Text = "Find f&ilters:";
			// 
			// comboBoxItemsTypes
			// 
			this.comboBoxItemsTypes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxItemsTypes.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.comboBoxItemsTypes.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.comboBoxItemsTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxItemsTypes.Enabled = false;
			this.comboBoxItemsTypes.Items.AddRange(new object[] {
            "All",
            "Items only",
            "Containers only"});
			this.comboBoxItemsTypes.Location = new System.Drawing.Point(21, 41);
			this.comboBoxItemsTypes.Name = "comboBoxItemsTypes";
			this.comboBoxItemsTypes.Size = new System.Drawing.Size(243, 21);
			this.comboBoxItemsTypes.TabIndex = 110;
			this.comboBoxItemsTypes.SelectedIndexChanged += new System.EventHandler(this.comboBoxItemsTypes_SelectedIndexChanged);
			// 
			// checkBoxItemsTypes
			// 
			this.checkBoxItemsTypes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxItemsTypes.Location = new System.Drawing.Point(7, 19);
			this.checkBoxItemsTypes.Name = "checkBoxItemsTypes";
			this.checkBoxItemsTypes.Size = new System.Drawing.Size(136, 16);
			this.checkBoxItemsTypes.TabIndex = 100;
			this.checkBoxItemsTypes.Text = "Items types:";
			this.checkBoxItemsTypes.CheckedChanged += new System.EventHandler(this.checkBoxItemsTypes_CheckedChanged);
			// 
			// comboBoxPropertyName
			// 
			this.comboBoxPropertyName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxPropertyName.Enabled = false;
			this.comboBoxPropertyName.Location = new System.Drawing.Point(21, 90);
			this.comboBoxPropertyName.Name = "comboBoxPropertyName";
			this.comboBoxPropertyName.Size = new System.Drawing.Size(243, 21);
			this.comboBoxPropertyName.TabIndex = 130;
			this.comboBoxPropertyName.SelectedIndexChanged += new System.EventHandler(this.comboBoxPropertyName_SelectedIndexChanged);
			// 
			// checkBoxPropertyName
			// 
			this.checkBoxPropertyName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxPropertyName.Location = new System.Drawing.Point(6, 68);
			this.checkBoxPropertyName.Name = "checkBoxPropertyName";
			this.checkBoxPropertyName.Size = new System.Drawing.Size(136, 16);
			this.checkBoxPropertyName.TabIndex = 120;
			this.checkBoxPropertyName.Text = "Property name:";
			this.checkBoxPropertyName.CheckedChanged += new System.EventHandler(this.checkBoxPropertyName_CheckedChanged);
			// 
			// comboBoxPropertyType
			// 
			this.comboBoxPropertyType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxPropertyType.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.comboBoxPropertyType.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.comboBoxPropertyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPropertyType.Enabled = false;
			this.comboBoxPropertyType.Location = new System.Drawing.Point(21, 139);
			this.comboBoxPropertyType.Name = "comboBoxPropertyType";
			this.comboBoxPropertyType.Size = new System.Drawing.Size(243, 21);
			this.comboBoxPropertyType.TabIndex = 150;
			this.comboBoxPropertyType.SelectedIndexChanged += new System.EventHandler(this.comboBoxPropertyType_SelectedIndexChanged);
			// 
			// checkBoxPropertyType
			// 
			this.checkBoxPropertyType.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxPropertyType.Location = new System.Drawing.Point(6, 117);
			this.checkBoxPropertyType.Name = "checkBoxPropertyType";
			this.checkBoxPropertyType.Size = new System.Drawing.Size(136, 16);
			this.checkBoxPropertyType.TabIndex = 140;
			this.checkBoxPropertyType.Text = "Property type:";
			this.checkBoxPropertyType.CheckedChanged += new System.EventHandler(this.checkBoxPropertyType_CheckedChanged);
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// pictureBoxSearching
			// 
			this.pictureBoxSearching.Location = new System.Drawing.Point(11, 399);
			this.pictureBoxSearching.Name = "pictureBoxSearching";
			this.pictureBoxSearching.Size = new System.Drawing.Size(32, 32);
			this.pictureBoxSearching.TabIndex = 205;
			this.pictureBoxSearching.TabStop = false;
			this.pictureBoxSearching.Visible = false;
			this.pictureBoxSearching.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxSearching_Paint);
			// 
			// labelSearching
			// 
			this.labelSearching.AutoSize = true;
			this.labelSearching.Location = new System.Drawing.Point(46, 411);
			this.labelSearching.Margin = new System.Windows.Forms.Padding(0);
			this.labelSearching.Name = "labelSearching";
			this.labelSearching.Size = new System.Drawing.Size(64, 13);
			this.labelSearching.TabIndex = 180;
			this.labelSearching.Text = "Searching...";
			this.labelSearching.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelSearching.Visible = false;
			// 
			// timerSearching
			// 
			this.timerSearching.Tick += new System.EventHandler(this.timerSearching_Tick);
			// 
			// FindItemForm
			// 
			this.AcceptButton = this.buttonFindNext;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(294, 443);
			this.Controls.Add(this.labelSearching);
			this.Controls.Add(this.pictureBoxSearching);
			this.Controls.Add(this.groupBoxFindFilters);
			this.Controls.Add(this.groupBoxFindOptions);
			this.Controls.Add(this.comboBoxLookIn);
			this.Controls.Add(this.labelLookIn);
			this.Controls.Add(this.comboBoxFindWhat);
			this.Controls.Add(this.buttonFindNext);
			this.Controls.Add(this.labelFindWhat);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.KeyPreview = true;
			this.MaximumSize = new System.Drawing.Size(300, 467);
			this.MinimumSize = new System.Drawing.Size(300, 467);
			this.Name = "FindItemForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Find";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FindItemForm_FormClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FindItemForm_KeyDown);
			this.groupBoxFindOptions.ResumeLayout(false);
			this.groupBoxFindFilters.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSearching)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The property-type list must be bound before ReadFindSettings runs, because that method
		/// finds the saved selection by scanning comboBoxPropertyType.Items.
		/// </summary>
		public FindItemForm()
		{
			InitializeComponent();

			// init the controls
			this.comboBoxPropertyType.DisplayMember = "DisplayName";
			// With DisplayMember and ValueMember set, SelectedValue yields the PropertyType of the
			// chosen entry, and Text yields its DisplayName, which is what gets saved.
			this.comboBoxPropertyType.ValueMember = "Type";
			this.comboBoxPropertyType.DataSource = new List<PropertyTypeDetails>()
																																				{
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "All",
																																										Type = PropertyType.
																																												Undefined
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "Boolean",
																																										Type = PropertyType.
																																												Boolean
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "Choice",
																																										Type = PropertyType.
																																												Choice
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "Currency",
																																										Type = PropertyType.
																																												Currency
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "Date and Time",
																																										Type = PropertyType.
																																												DateTime
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "GUID",
																																										Type = PropertyType.
																																												Guid
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "MultipleChoice",
																																										Type = PropertyType.
																																												MultipleChoice
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "Number",
																																										Type = PropertyType.
																																												Number
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "Text",
																																										Type = PropertyType.
																																												Text
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "User",
																																										Type = PropertyType.
																																												User
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName =
																																												"Note (Rich text)",
																																										Type =
																																												PropertyType.
																																														Note
																																								},
																																						new PropertyTypeDetails()
																																								{
																																										DisplayName = "Lookup",
																																										Type = PropertyType.
																																												Lookup
																																								}
																																				};

			// load saved settings
			ReadFindSettings();

			// restore location
			Talnelio.Common.Options.RestoreFormLocation(this, Talnelio.Common.Options.OptionFindItemFormLocation);

			// after all the setup is finished
			comboBoxFindWhat.Focus();
		}

		/// <summary>
		/// Restores each control from the shared options. Setting a checkbox fires its
		/// CheckedChanged handler only when the value changes; that handler enables the paired
		/// combo and defaults it to index 0, and the next line then applies the saved value. If any
		/// step throws, the exception is logged and the remaining controls keep their current
		/// values.
		/// </summary>
		public void ReadFindSettings()
		{
			try
			{
				comboBoxFindWhat.Text = Talnelio.Common.Options.OptionFindFindWhat;
				// IndexOf returns -1 when the saved text is not one of the items, and that value
				// clears the selection.
				comboBoxLookIn.SelectedIndex = comboBoxLookIn.Items.IndexOf(Talnelio.Common.Options.OptionFindLookin);
				checkBoxMatchCase.Checked = Talnelio.Common.Options.OptionFindoptionsMatchcase;
				checkBoxMatchWholeWords.Checked = Talnelio.Common.Options.OptionFindoptionsMatchwholeword;
				if (checkBoxUse.Checked)
				{
					comboBoxUse.Enabled = true;
				}
				checkBoxUse.Checked = Talnelio.Common.Options.OptionFindoptionsUse;
				comboBoxUse.SelectedIndex = comboBoxUse.Items.IndexOf(Talnelio.Common.Options.OptionFindoptionsUseValue);
				if (checkBoxItemsTypes.Checked)
				{
					comboBoxItemsTypes.Enabled = true;
				}
				checkBoxItemsTypes.Checked = Talnelio.Common.Options.OptionFindfiltersItemstypes;
				comboBoxItemsTypes.SelectedIndex = comboBoxItemsTypes.Items.IndexOf(Talnelio.Common.Options.OptionFindfiltersItemstypesValue);
				if (checkBoxPropertyName.Checked)
				{
					comboBoxPropertyName.Enabled = true;
				}
				checkBoxPropertyName.Checked = Talnelio.Common.Options.OptionFindfiltersPropertyname;
				comboBoxPropertyName.Text = Talnelio.Common.Options.OptionFindfiltersPropertynameValue;
				if (checkBoxPropertyType.Checked)
				{
					comboBoxPropertyType.Enabled = true;
				}
				checkBoxPropertyType.Checked = Talnelio.Common.Options.OptionFindfiltersPropertytype;

				// Matches on DisplayName because SaveFindSettings stores the combo's Text. Each
				// non-matching entry before a hit resets the selection to -1, so the selection
				// stays at -1 when nothing matches. For example, if "Number" was saved, indexes 0
				// to 6 set -1 and index 7 is then selected.
				for (int i = 0; i < comboBoxPropertyType.Items.Count; i++)
				{
					if ((comboBoxPropertyType.Items[i] as PropertyTypeDetails).DisplayName == Talnelio.Common.Options.OptionFindfiltersPropertytypeValue)
					{
						comboBoxPropertyType.SelectedIndex = i;
						break;
					}
					comboBoxPropertyType.SelectedIndex = -1;
				}
			}
			catch (Exception ex)
			{
				Talnelio.Common.Log.WriteLine(Talnelio.Common.LogLevel.Error, "Exception occurred while processing the ReadFindSettings", ex);
			}
		}

		/// <summary>
		/// Writes every control back to the shared options and returns true on every path. If a
		/// combo has no selection, SelectedItem is null and ToString throws. The exception is
		/// logged, and the settings after that line are not written.
		/// </summary>
		public bool SaveFindSettings()
		{
			try
			{
				Talnelio.Common.Options.OptionFindFindWhat = comboBoxFindWhat.Text;
				Talnelio.Common.Options.OptionFindLookin = comboBoxLookIn.SelectedItem.ToString();
				Talnelio.Common.Options.OptionFindoptionsMatchcase = checkBoxMatchCase.Checked;
				Talnelio.Common.Options.OptionFindoptionsMatchwholeword = checkBoxMatchWholeWords.Checked;
				Talnelio.Common.Options.OptionFindoptionsUse = checkBoxUse.Checked;
				Talnelio.Common.Options.OptionFindoptionsUseValue = comboBoxUse.SelectedItem.ToString();
				Talnelio.Common.Options.OptionFindfiltersItemstypes = checkBoxItemsTypes.Checked;
				Talnelio.Common.Options.OptionFindfiltersItemstypesValue = comboBoxItemsTypes.SelectedItem.ToString();
				Talnelio.Common.Options.OptionFindfiltersPropertyname = checkBoxPropertyName.Checked;
				Talnelio.Common.Options.OptionFindfiltersPropertynameValue = comboBoxPropertyName.Text == null
																																				? string.Empty
																																				: comboBoxPropertyName.Text;
				Talnelio.Common.Options.OptionFindfiltersPropertytype = checkBoxPropertyType.Checked;
				Talnelio.Common.Options.OptionFindfiltersPropertytypeValue = comboBoxPropertyType.Text == null
																																						? string.Empty
																																						: comboBoxPropertyType.Text;

			}
			catch (Exception ex)
			{
				Talnelio.Common.Log.WriteLine(Talnelio.Common.LogLevel.Error, "Exception occurred while processing the SaveFindSettings", ex);
			}

			return true;
		}

		/// <summary>
		/// Runs on the worker thread and reads only the FindItemParams snapshot plus MainForm
		/// state. The stack is rebuilt when an option changed or when the previous run used up
		/// every item, so a search that reaches the end starts again from the roots.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			FindItemParams findParams = (FindItemParams)e.Argument;
			_searchResult.Clear();

			if (_newSearch || _searchStack.Count == 0)
			{
				// we need new search (because settings are changed)...
				_newSearch = false;
				_searchStack.Clear();
				InfoProject project = MainForm.Instance.CurrentProject;
				List<InfoStore> stores = new List<InfoStore>();
				// FindParams casts the Look-in combo index to FindLookIn, so these cases depend on
				// the enum values following the combo order.
				switch (findParams.LookIn)
				{
					case FindLookIn.All:
						stores.AddRange(project.InfoStores);
						break;

					case FindLookIn.CurrentlySelectSource:
						stores.Add(MainForm.Instance.CurrentSourceStore);
						break;

					case FindLookIn.OnlySources:
						foreach (InfoStore infoStore in project.InfoStores)
						{
							if (infoStore.Location == InfoStoreLocation.Source)
							{
								stores.Add(infoStore);
							}
						}
						break;

					case FindLookIn.OnlyTarget:
						stores.Add(MainForm.Instance.CurrentTargetStore);
						break;
				}

				// Roots are pushed in store order. Because a stack pops the last item pushed, the
				// last root of the last store is searched first.
				foreach (InfoStore store in stores)
				{
					foreach (CompositeInfoItem root in store.Roots)
					{
						_searchStack.Push(root);
					}
				}
			}

			// compile the regular expression
			String pattern;
			if (findParams.Use == FindUse.Wildcards)
			{
				// Each mode yields a pattern string. Wildcards are converted, regular expressions
				// are used as typed, and plain text is escaped so it matches literally (for
				// example, "a.b" becomes "a\.b").
				pattern = Talnelio.Common.Utils.ConvertWildcardStringToRegexString(findParams.FindText);
			}
			else if (findParams.Use == FindUse.RegularExpresions)
			{
				pattern = findParams.FindText;
			}
			else
			{
				pattern = Regex.Escape(findParams.FindText);
			}

			if (findParams.MatchWholeWords)
			{
				// Lookarounds are used rather than \b, so a pattern whose edges are not word
				// characters still works. With "cat", the text "the cat." matches but "concat"
				// does not.
				pattern = "(?<!\\w)" + pattern + "(?!\\w)";
			}
			RegexOptions regExOptions;
			if (findParams.MatchCase)
			{
				regExOptions = RegexOptions.None;
			}
			else
			{
				regExOptions = RegexOptions.IgnoreCase;
			}
			Regex regEx = new Regex(pattern, regExOptions);

			bool haveFound = false;
			// do the search
			while (_searchStack.Count > 0)
			{
				// Checked once per popped item. Marking the search as new makes the next click
				// start over instead of resuming from a half-walked stack.
				if (backgroundWorker1.CancellationPending)
				{
					// the user canceled the operation
					_newSearch = true;
					break;
				}

				InfoItem searchItem = _searchStack.Pop();
				// The children of a deleted item are never pushed, so its whole subtree is
				// skipped.
				if (searchItem.IsDeleted)
				{
					// this is a deleted item, therefore do nothing
				}
				else
				{
					// Children are pushed in reverse, so the first child is popped first and each
					// subtree is walked in pre-order. Pushing happens before the filter checks, so
					// the descendants of filtered or type-rejected items are still searched.
					if (searchItem is CompositeInfoItem)
					{
						InfoItemCollection children = (searchItem as CompositeInfoItem).Children;
						for (int index = children.Count - 1; index >= 0; index--)
						{
							_searchStack.Push(children[index]);
						}
					}

					if (searchItem.IsFiltered)
					{
						// this item is filtered therefore we don't check any of its versions
						continue;
					}

					if (findParams.FilterItemsType)
					{
						// "Items only" rejects composites and "Containers only" rejects everything
						// else. The "All" entry passes both tests.
						if ((findParams.ItemsType == FindItemTypes.Items && (searchItem is CompositeInfoItem))
								|| ((findParams.ItemsType == FindItemTypes.Containers && !(searchItem is CompositeInfoItem))))
						{
							// user requested container type when this item isn't a container or the 
							// user requested item type when this item is a container
							// in both cases we don't want to check this item
							continue;
						}
					}

					// Versions are walked from oldest to newest through NextVersion. In find-all
					// mode each matching version is added separately, so one item can appear
					// several times.
					InfoItem versionItem = searchItem.OldestVersion;

					while (versionItem != null)
					{
						// we start searching from oldest version
						if (findParams.FilterPropertyName)
						{
							// The property is looked up by display name on each version, and a
							// version without it is skipped.
							InfoItemProperty property = versionItem.PropertySet.GetPropertyByDisplayName(findParams.PropertyName);
							if (property == null)
							{
								// property not exist in this version
								versionItem = versionItem.NextVersion;
								continue;
							}

							if (findParams.FilterPropertyType && !MatchPropertyType(property.PropertyType, findParams.PropertyType))
							{
								// user requested property type that does not match this property therefore this item is rejected
								versionItem = versionItem.NextVersion;
								continue;
							}

							object propertyValue = versionItem.Properties[property];
							if (propertyValue == null)
							{
								// no property value
								versionItem = versionItem.NextVersion;
								continue;
							}

							// Values are compared through ToString, so numbers, dates and the like
							// are matched against their text form.
							string text = propertyValue.ToString();
							if (regEx.IsMatch(text))
							{
								if (!_searchResult.Contains(versionItem))
								{
									_searchResult.Add(versionItem);
								}
								haveFound = true;
								// This break leaves only the version loop; the check after the
								// loop then leaves the stack loop.
								if (!_findAll)
									// we found one and we don't need to search for more
									break;
							}

							versionItem = versionItem.NextVersion;
						}
						else
						{
							// no filter on the property name
							foreach (KeyValuePair<InfoItemProperty, object> item in versionItem.Properties)
							{
								if (item.Value == null)
									// no property value
									continue;

								if (item.Key.IsHidden)
									// this is hidden property we don't want to check this property
									continue;

								if (findParams.FilterPropertyType && !MatchPropertyType(item.Key.PropertyType, findParams.PropertyType))
								{
									// user requested property type that does not match this property therefore we reject this property
									continue;
								}

								string text = item.Value.ToString();
								if (regEx.IsMatch(text))
								{
									haveFound = true;
									if (_searchResult.Contains(versionItem))
										break;
									_searchResult.Add(versionItem);
									break;
								}
							}

							if (haveFound && !_findAll)
								// we found one and we don't need to search for more
								break;

							// we start searching from oldest version
							versionItem = versionItem.NextVersion;
						}
					}

					// Leaving here keeps the rest of the stack for the next Find Next, unless an
					// option change marks the search as new.
					if (haveFound && !_findAll)
						// we found one and we don't need to search for more
						break;
				}
			}
		}

		/// <summary>
		/// Builds the worker's input on the UI thread, so the worker never reads controls. The +1
		/// moves the comboBoxUse index past FindUse.None: index 0 (Wildcards) becomes FindUse value
		/// 1, so the cast relies on the enum order None, Wildcards, RegularExpresions.
		/// </summary>
		public FindItemParams FindParams
		{
			get
			{
				FindItemParams findParams = new FindItemParams(
						this.comboBoxFindWhat.Text,
						(FindLookIn)this.comboBoxLookIn.SelectedIndex,
						this.checkBoxMatchCase.Checked,
						this.checkBoxMatchWholeWords.Checked,
						this.checkBoxUse.Checked ? (FindUse)this.comboBoxUse.SelectedIndex + 1 : FindUse.None);
				findParams.FilterItemsType = this.checkBoxItemsTypes.Checked;
				findParams.FilterPropertyType = this.checkBoxPropertyType.Checked;
				findParams.FilterPropertyName = this.checkBoxPropertyName.Checked;
				if (findParams.FilterItemsType)
				{
					// This cast maps the combo order All, Items only, Containers only onto
					// FindItemTypes.
					findParams.ItemsType = (FindItemTypes)this.comboBoxItemsTypes.SelectedIndex;
				}

				if (findParams.FilterPropertyType)
				{
					// The "All" entry is bound to PropertyType.Undefined. Choosing it turns the type
					// filter off instead of matching nothing, because MatchPropertyType returns
					// false for Unknown.
					if ((PropertyType)this.comboBoxPropertyType.SelectedValue == PropertyType.Undefined)
					{
						// set to "All"
						findParams.FilterPropertyType = false;
					}
					else
					{
						findParams.PropertyType = (PropertyType)this.comboBoxPropertyType.SelectedValue;
					}
				}

				if (findParams.FilterPropertyName)
				{
					// This is free text, so it is matched exactly against the display names in
					// each version's property set.
					findParams.PropertyName = this.comboBoxPropertyName.Text;
				}

				return findParams;
			}
		}

		/// <summary>
		/// Setting the same value again does nothing. A real change forces a new search and updates
		/// the button caption to match the mode.
		/// </summary>
		public bool FindAll
		{
			get { return _findAll; }
			set
			{
				if (_findAll != value)
				{
					_newSearch = true;
					_findAll = value;
					if (_findAll)
					{
						this.buttonFindNext.Text = "&Find All";
					}
					else
					{
						this.buttonFindNext.Text = "&Find Next";
					}
				}
			}
		}

		/// <summary>
		/// Maps each filter value to the group of underlying property types it accepts. For
		/// example, a Number filter accepts Integer, FloatingPoint and Number. A filter value
		/// without a case falls to default and rejects every property.
		/// </summary>
		private static bool MatchPropertyType(PropertyType propType, PropertyType filterPropType)
		{
			switch (filterPropType)
			{
				case PropertyType.Boolean:
					return (propType == PropertyType.Boolean);

				case PropertyType.Choice:
					return (propType == PropertyType.Choice);

				case PropertyType.Currency:
					return (propType == PropertyType.Currency);

				case PropertyType.DateTime:
					return (propType == PropertyType.DateTime);

				case PropertyType.Guid:
					return (propType == PropertyType.Guid);

				case PropertyType.MultipleChoice:
					return (propType == PropertyType.MultipleChoice);

				case PropertyType.Number:
					return (propType == PropertyType.Integer || propType == PropertyType.FloatingPoint || propType == PropertyType.Number);

				case PropertyType.Text:
					return (propType == PropertyType.SharePointPermissionMembers || propType == PropertyType.Note ||
									propType == PropertyType.ShortText || propType == PropertyType.Text);

				case PropertyType.User:
				case PropertyType.UserMulti:
					return (propType == PropertyType.User || propType == PropertyType.UserMulti);

				case PropertyType.Lookup:
					return (propType == PropertyType.Lookup || propType == PropertyType.LookUpMulti);

				default:
					return false;
			}
		}

		/// <summary>
		/// Runs on the UI thread after DoWork returns. It restores the controls first, so the
		/// dialog is usable again whichever branch follows.
		/// </summary>
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// restore the form
			this.pictureBoxSearching.Visible = false;
			this.labelSearching.Visible = false;
			this.timerSearching.Enabled = false;
			this.groupBoxFindFilters.Enabled = true;
			this.groupBoxFindOptions.Enabled = true;
			this.comboBoxLookIn.Enabled = true;
			this.buttonFindNext.Enabled = true;
			this.buttonCancel.Text = "Close";
			this._searchProgress = 0;

			// A cancelled search shows no message and no result.
			if (backgroundWorker1.CancellationPending)
				return;

			if (this._searchResult.Count == 0)
			{
				// In find-next mode _newSearch is normally false here because DoWork cleared it
				// when rebuilding. The NoItems message therefore mainly covers find-all runs.
				if (_findAll == false && _newSearch == false)
				{
					// we finished the search without any item found...
					MessageBoxes.MessageBoxManager.Instance.Show(this, "Find.NoMoreItems");
				}
				else
				{
					MessageBoxes.MessageBoxManager.Instance.Show(this, "Find.NoItems");
				}
				return;
			}

			if (this._findAll)
			{
				// The navigation form takes a message per item; every entry gets an empty string
				// here.
				Dictionary<InfoItem, string> items = new Dictionary<InfoItem, string>(_searchResult.Count);
				foreach (InfoItem item in _searchResult)
				{
					items[item] = "";
				}

				var infoItemsMessageNavigationForm = new InfoItemsMessageNavigationForm(items, MainForm.Instance.CurrentTargetStore, "Find results", "Below is a list of all matching items. Select an item and press \"Go To\" (or double-click it) in order to navigate to that item.");
				infoItemsMessageNavigationForm.Show();
			}
			else
			{
				// select the one and only (i.e.: the first) item found
				InfoItem searchItem = this._searchResult[0];
				if (searchItem == null)
				{
					// No search results we should do nothing
					return;
				}
				else
				{
					// Each store has its own visual manager. If selection throws, the failure is
					// reported as the item no longer existing.
					var visualManager = searchItem.InfoStore.InfoProject.VisualContainer.GetVisualManager(searchItem.InfoStore);
					try
					{
						visualManager.SelectInfoItem(searchItem);
					}
					catch
					{
						// Item not exist or deleted!
						MessageBoxes.MessageBoxManager.Instance.Show(this, "Find.ItemNotExist");
					}
				}
			}
		}

		/// <summary>
		/// Disabling the options and the button keeps settings from changing mid-run, and prevents
		/// a second RunWorkerAsync call, which throws while the worker is busy.
		/// </summary>
		private void buttonFindNext_Click(object sender, EventArgs e)
		{
			// report to the user that we are seraching
			this.pictureBoxSearching.Visible = true;
			this.labelSearching.Visible = true;
			this.timerSearching.Enabled = true;
			this.groupBoxFindFilters.Enabled = false;
			this.groupBoxFindOptions.Enabled = false;
			this.comboBoxLookIn.Enabled = false;
			this.buttonFindNext.Enabled = false;
			this.buttonCancel.Text = "Stop";

			// I will call here the thread
			this.backgroundWorker1.RunWorkerAsync(this.FindParams);
		}

		/// <summary>
		/// Each option handler below marks the search as new, because the pending stack was built
		/// for the old settings.
		/// </summary>
		private void checkBoxUse_CheckedChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
			this.comboBoxUse.Enabled = this.checkBoxUse.Checked;
			// Defaulting to the first entry keeps FindParams from casting -1 when the box is
			// ticked without a choice.
			if (this.comboBoxUse.Enabled && this.comboBoxUse.SelectedIndex == -1)
			{
				comboBoxUse.SelectedIndex = 0;
			}
		}

		private void checkBoxItemsTypes_CheckedChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
			this.comboBoxItemsTypes.Enabled = this.checkBoxItemsTypes.Checked;
			if (this.comboBoxItemsTypes.Enabled && this.comboBoxItemsTypes.SelectedIndex == -1)
			{
				comboBoxItemsTypes.SelectedIndex = 0;
			}
		}

		private void checkBoxPropertyName_CheckedChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
			this.comboBoxPropertyName.Enabled = this.checkBoxPropertyName.Checked;
		}

		private void checkBoxPropertyType_CheckedChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
			this.comboBoxPropertyType.Enabled = this.checkBoxPropertyType.Checked;
			if (this.comboBoxPropertyType.Enabled && this.comboBoxPropertyType.SelectedIndex == -1)
			{
				comboBoxPropertyType.SelectedIndex = 0;
			}
		}

		private void comboBoxFindWhat_TextChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
		}

		private void comboBoxLookIn_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
		}

		private void comboBoxItemsTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
		}

		private void comboBoxPropertyName_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
		}

		private void comboBoxPropertyType_SelectedIndexChanged(object sender, EventArgs e)
		{
			this._newSearch = true;
		}

		/// <summary>
		/// While a search runs, this only requests cancellation, and settings are saved only when
		/// no search is running. Close then triggers FormClosing, which saves the window location.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// cancel the thread
			if (this.backgroundWorker1.IsBusy)
			{
				this.backgroundWorker1.CancelAsync();
			}
			else
			{
				// this probably catch only CANCEL events
				this.SaveFindSettings();
			}

			this.Close();
		}

		/// <summary>
		/// The location is saved on every close path. Cancellation is requested again in case the
		/// form is closed while a search is still running.
		/// </summary>
		private void FindItemForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			Talnelio.Common.Options.OptionFindItemFormLocation = new Talnelio.Common.WindowLocation(this.WindowState, this.Bounds);

			if (this.backgroundWorker1.IsBusy)
			{
				this.backgroundWorker1.CancelAsync();
			}
		}

		/// <summary>
		/// Cycles through 0 to 11 (for example, 11 + 1 = 12, and 12 % 12 = 0). Refresh repaints the
		/// spinner at once.
		/// </summary>
		private void timerSearching_Tick(object sender, EventArgs e)
		{
			this._searchProgress++;
			this._searchProgress = this._searchProgress % 12;
			this.pictureBoxSearching.Refresh();
		}

		/// <summary>
		/// Draws 12 pie slices, each 24 degrees wide and placed every 30 degrees from 4 - 90 = -86
		/// degrees, so slice 3 spans 4 to 28 degrees. The centre 16x16 ellipse is excluded from the
		/// clip, which leaves a ring.
		/// </summary>
		private void pictureBoxSearching_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			GraphicsPath insideEllipsePath = new GraphicsPath();

			insideEllipsePath.AddEllipse(new Rectangle(8, 8, 16, 16));
			Region insideEllipsRegion = new Region(insideEllipsePath);
			e.Graphics.ExcludeClip(insideEllipsRegion);

			GraphicsPath[] piesAray = new GraphicsPath[12];

			for (int i = 0; i <= 11; i++)
			{
				piesAray[i] = new GraphicsPath();
				piesAray[i].AddPie(0, 0, pictureBoxSearching.Size.Width, pictureBoxSearching.Size.Height, 4 + (i * 30) - 90, 24);

				if (i == this._searchProgress)
				{
					using (SolidBrush solidBrush = new SolidBrush(Color.Blue))
					{
						e.Graphics.FillPath(solidBrush, piesAray[i]);
					}
				}
				else
				{
					using (SolidBrush solidBrush = new SolidBrush(Color.Blue))
					{
						e.Graphics.FillPath(solidBrush, piesAray[i]);
					}
				}
			}
		}

		/// <summary>
		/// Binding item for comboBoxPropertyType. Its property names must match the DisplayMember
		/// and ValueMember strings, or the binding breaks.
		/// </summary>
		private class PropertyTypeDetails
		{
			public string DisplayName { get; set; }

			public PropertyType Type { get; set; }
		}

		/// <summary>
		/// KeyPreview lets the form see these keys before the focused child. Ctrl+Shift+F switches
		/// to find-all and Ctrl+F switches back to find-next.
		/// </summary>
		private void FindItemForm_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.F) && e.Control)
			{
				if (e.Shift)
				{
					this.FindAll = true;
				}
				else
				{
					this.FindAll = false;
				}
			}
		}
	}
}
