/*
 * Shows a dialog that lists the given properties as checkable rows with a display name and a type
 * label, and returns the checked ones through PropertiesToAdd. The constructor builds the rows,
 * records a two-way mapping between each row and its property, and then starts a background count.
 * That count tallies how many source items set each property. When it completes on the UI thread,
 * the count is written into the Usage column of the matching rows. Clicking a column header sorts
 * the rows with a nested comparer that toggles the order on repeated clicks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic.GUI {
	/// <summary>
	/// Summary description for PropertiesMissingInTargetForm.
	/// </summary>
	public class PropertiesMissingInTargetForm : Form {
		/// <summary>
		/// May be null. It is read only by the background count, which treats null or empty as
		/// nothing to count.
		/// </summary>
		private readonly InfoItemCollection _sourceItems;
		private BackgroundWorker backgroundWorker1;
		private Button buttonCancel;
		private Button buttonCheckAll;
		private Button buttonClearAll;
		private Button buttonOK;
		private CheckBox checkBoxApplyAll;
		private ColumnHeader columnHeaderTitle;
		private ColumnHeader columnHeaderType;
		private ColumnHeader columnHeaderUsage;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private Container components;
		private Label label1;
		private Label label2;
		private Label label3;
		private ListView listViewMissingProperties;

		/// <summary>
		/// Without source items no usage counts are shown.
		/// </summary>
		public PropertiesMissingInTargetForm(IEnumerable<InfoItemProperty> properties) : this(properties, null) { }

		/// <summary>
		/// Must be called on the UI thread, because it creates the controls and starts the worker
		/// whose completion touches the rows.
		/// </summary>
		public PropertiesMissingInTargetForm(
			IEnumerable<InfoItemProperty> properties, InfoItemCollection sourceItems) {
			_sourceItems = sourceItems;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The checkbox is hidden and unchecked, so ApplyToAll reads false while it stays
			// hidden.
			checkBoxApplyAll.Checked = false;
			checkBoxApplyAll.Visible = false;

			List<ListViewItem> lvis = new List<ListViewItem>();
			foreach (InfoItemProperty property in properties) {
				string displayText = property.DisplayName;
				// For example, display name "Due Date" and name "DueDate" give "Due Date
				// (DueDate)".
				displayText += " (" + property.Name + ")";
				string typeText = property.PropertyType.ToString();
				// Lookup kinds get fixed display names. Every other type shows its enum name.
				if (property.IsLookupProperty) {
					if (property.PropertyType == PropertyType.Lookup)
						typeText = "Lookup";
					else if (property.PropertyType == PropertyType.LookUpMulti)
						typeText = "MultiLookup";
				}
				else if (property.IsGridChoiceProperty) {
					typeText = "Rating";
				}
				// Each row starts with two subitems, title and type. The Usage subitem is added
				// later by the completed handler.
				ListViewItem lvi = new ListViewItem(new string[] {displayText, typeText});
				lvis.Add(lvi);
				// Dictionary.Add throws ArgumentException if the same property appears twice in
				// properties.
				_lviToProperty.Add(lvi, property);
				_propertyToLvi.Add(property, lvi);
				_displayTextToProperty.Add(displayText);
			}

			// The rows are added in one call. Because the designer sets Sorting to Ascending, they
			// appear ordered by the title text.
			listViewMissingProperties.Items.AddRange(lvis.ToArray());
			// The usage count runs in the background after the rows exist. RunWorkerCompleted runs
			// on the UI thread, so it can safely fill the Usage column of these rows.
			backgroundWorker1.RunWorkerAsync();
		}

		/// <summary>
		/// Each read rebuilds a new array from the current check states. With nothing checked, it
		/// is empty.
		/// </summary>
		public InfoItemProperty[] PropertiesToAdd {
			get {
				List<InfoItemProperty> props = new List<InfoItemProperty>();
				for (int i = 0; i < listViewMissingProperties.Items.Count; i++) {
					InfoItemProperty prop;
					// Only rows that are checked and also mapped to a property are returned, in
					// the list's current display order.
					if (listViewMissingProperties.Items[i].Checked && _lviToProperty.TryGetValue(listViewMissingProperties.Items[i], out prop))
						props.Add(prop);
				}
				return props.ToArray();
			}
		}

		public bool ApplyToAll {
			get { return checkBoxApplyAll.Checked; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Only the explicit Dispose path releases the designer components. The finalizer path
			// skips managed objects.
			if (disposing) {
				if (components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertiesMissingInTargetForm));
			this.label3 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonCheckAll = new System.Windows.Forms.Button();
			this.checkBoxApplyAll = new System.Windows.Forms.CheckBox();
			this.buttonClearAll = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.listViewMissingProperties = new System.Windows.Forms.ListView();
			this.columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderType = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderUsage = new System.Windows.Forms.ColumnHeader();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(9, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(468, 56);
			this.label3.TabIndex = 5;
			this.label3.Text = resources.GetString("label3.Text");
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(142, 269);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(291, 269);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonCheckAll
			// 
			this.buttonCheckAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCheckAll.Location = new System.Drawing.Point(394, 121);
			this.buttonCheckAll.Name = "buttonCheckAll";
			this.buttonCheckAll.Size = new System.Drawing.Size(75, 23);
			this.buttonCheckAll.TabIndex = 0;
			this.buttonCheckAll.Text = "Chec&k All";
			this.buttonCheckAll.Click += new System.EventHandler(this.buttonCheckAll_Click);
			// 
			// checkBoxApplyAll
			// 
			this.checkBoxApplyAll.Location = new System.Drawing.Point(9, 231);
			this.checkBoxApplyAll.Name = "checkBoxApplyAll";
			this.checkBoxApplyAll.Size = new System.Drawing.Size(240, 27);
			this.checkBoxApplyAll.TabIndex = 9;
			this.checkBoxApplyAll.Text = "&Apply to all targets using this property set";
			// 
			// buttonClearAll
			// 
			this.buttonClearAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClearAll.Location = new System.Drawing.Point(394, 150);
			this.buttonClearAll.Name = "buttonClearAll";
			this.buttonClearAll.Size = new System.Drawing.Size(75, 23);
			this.buttonClearAll.TabIndex = 1;
			this.buttonClearAll.Text = "&Clear All";
			this.buttonClearAll.Click += new System.EventHandler(this.buttonClearAll_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(9, 102);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(256, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "&Select properties to add to the target location:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.label2.Location = new System.Drawing.Point(9, 77);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(407, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "Notice that this change will be applied immediately after you press OK.";
			// 
			// listViewMissingProperties
			// 
			this.listViewMissingProperties.CheckBoxes = true;
			this.listViewMissingProperties.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTitle,
            this.columnHeaderType,
            this.columnHeaderUsage});
			this.listViewMissingProperties.FullRowSelect = true;
			this.listViewMissingProperties.HideSelection = false;
			this.listViewMissingProperties.Location = new System.Drawing.Point(9, 121);
			this.listViewMissingProperties.Name = "listViewMissingProperties";
			this.listViewMissingProperties.Size = new System.Drawing.Size(377, 112);
			this.listViewMissingProperties.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewMissingProperties.TabIndex = 8;
			this.listViewMissingProperties.UseCompatibleStateImageBehavior = false;
			this.listViewMissingProperties.View = System.Windows.Forms.View.Details;
			this.listViewMissingProperties.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewMissingProperties_ColumnClick);
			// 
			// columnHeaderTitle
			// 
			this.columnHeaderTitle.Text = "Missing Property";
			this.columnHeaderTitle.Width = 185;
			// 
			// columnHeaderType
			// 
			this.columnHeaderType.Text = "Type";
			this.columnHeaderType.Width = 117;
			// 
			// columnHeaderUsage
			// 
			this.columnHeaderUsage.Text = "Usage";
			this.columnHeaderUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeaderUsage.Width = 53;
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// PropertiesMissingInTargetForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(483, 298);
			this.Controls.Add(this.listViewMissingProperties);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBoxApplyAll);
			this.Controls.Add(this.buttonCheckAll);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.buttonClearAll);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertiesMissingInTargetForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Missing Properties in Target";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Orders rows for ListViewItemSorter. One instance is created per header click, and its
		/// Sorting is set before Sort runs.
		/// </summary>
		class SimpleListViewItemComparer : System.Collections.IComparer {
			private readonly int _col;
			private SortOrder _sorting = SortOrder.Ascending;
			public SimpleListViewItemComparer(int column) {_col=column;}
			public SortOrder Sorting {get {return _sorting;}set {_sorting = value; }}
			public int ColumnIndex {get{return _col;}}
			public int Compare(Object x, Object y) {
				// The Usage column is compared as an integer, so "10" sorts after "9". A row with
				// an empty, missing or unparsable count sorts as 0.
				if (_col == 2) {
					// numbers
					int xN = 0;
					int yN = 0;
					try {
						// A row may not yet have a Usage subitem while the count is still running.
						// That row then sorts as 0.
						if (((ListViewItem)x).SubItems.Count > _col) {
							if (((ListViewItem)x).SubItems[_col].Text != null && ((ListViewItem)x).SubItems[_col].Text.Trim().Length > 0) {
								// A FormatException or OverflowException is swallowed by the empty
								// catch below, leaving the value at 0.
								xN = int.Parse(((ListViewItem)x).SubItems[_col].Text);
							}
						}
					}
					catch {}
					try {
						if (((ListViewItem)y).SubItems.Count > _col) {
							if (((ListViewItem)y).SubItems[_col].Text != null && ((ListViewItem)y).SubItems[_col].Text.Trim().Length > 0) {
								yN = int.Parse(((ListViewItem)y).SubItems[_col].Text);
							}
						}
					}
					catch{}
					if (_sorting == SortOrder.Ascending) {
						if (xN > yN) return 1; else if (xN == yN) return 0; else return -1;
					} else {
						// Descending returns the inverse of the ascending result, so larger counts
						// come first.
						if (xN > yN) return -1; else if (xN == yN) return 0; else return 1;
					}
				} else {
					// Columns 0 and 1 use culture-aware string comparison. Descending simply swaps
					// the arguments.
					if (_sorting == SortOrder.Ascending)
						return string.Compare(((ListViewItem)x).SubItems[_col].Text, ((ListViewItem)y).SubItems[_col].Text);
					else
						return string.Compare(((ListViewItem)y).SubItems[_col].Text, ((ListViewItem)x).SubItems[_col].Text);
				}
			}
		}

		private readonly HashSet<string> _displayTextToProperty = new HashSet<string>();
		/// <summary>
		/// Filled together with _propertyToLvi in the constructor. PropertiesToAdd uses this
		/// direction, and the completed handler uses the reverse one.
		/// </summary>
		private readonly Dictionary<ListViewItem, InfoItemProperty> _lviToProperty = new Dictionary<ListViewItem, InfoItemProperty>();
		private readonly Dictionary<InfoItemProperty, ListViewItem> _propertyToLvi = new Dictionary<InfoItemProperty,ListViewItem>(); 

		private void buttonCheckAll_Click(object sender, EventArgs e) {
			for (int i = 0; i < listViewMissingProperties.Items.Count; i++) {
				listViewMissingProperties.Items[i].Checked = true;
			}
			// After checking every row, focus moves to OK so the user can confirm straight away.
			buttonOK.Focus();
		}

		private void buttonClearAll_Click(object sender, EventArgs e) {
			for (int i = 0; i < listViewMissingProperties.Items.Count; i++) {
				listViewMissingProperties.Items[i].Checked = false;
			}
		}

		private void listViewMissingProperties_ColumnClick(object sender, ColumnClickEventArgs e) {
			// Clicking the column already sorted flips the order. Clicking any other column starts
			// ascending.
			PropertiesMissingInTargetForm.SimpleListViewItemComparer comparer = new PropertiesMissingInTargetForm.SimpleListViewItemComparer(e.Column);
			// On the first click no comparer is set yet, so the check fails and the sort starts
			// ascending.
			if (listViewMissingProperties.ListViewItemSorter is SimpleListViewItemComparer) {
				SimpleListViewItemComparer prevComparer = listViewMissingProperties.ListViewItemSorter as SimpleListViewItemComparer;
				// The same column clicked twice flips the order. For example, Ascending, then
				// Descending, then Ascending again.
				if (comparer.ColumnIndex == prevComparer.ColumnIndex) {
					if (prevComparer.Sorting == SortOrder.Ascending)
						comparer.Sorting = SortOrder.Descending;
					else
						comparer.Sorting = SortOrder.Ascending;
				}
			}
			// Storing the new comparer lets the next click read its column and order.
			listViewMissingProperties.ListViewItemSorter = comparer;
			listViewMissingProperties.Sort();
		}

		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e) {
			// With no source items the result stays null and the Usage column stays blank.
			if (_sourceItems == null || _sourceItems.Count == 0)
				return;

			// Keyed by property object, so counts merge only for properties that compare equal as
			// dictionary keys.
			Dictionary<InfoItemProperty, int> usages = new Dictionary<InfoItemProperty, int>();
			// This counts every property set on each source item, not only the missing ones. The
			// completed handler ignores properties that have no row.
			using (IInfoItemEnumerator items = new ItemsEnumerator(_sourceItems)) {
				while (items.MoveNext()) {
					foreach (var pair in items.Current.Properties) {
						int usageCount = 0;
						if (usages.ContainsKey(pair.Key)) {
							usageCount = usages[pair.Key];
						}
						// For example, with three source items of which two set property P,
						// usages[P] ends at 2.
						usageCount ++;
						usages[pair.Key] = usageCount;
					}
				}
			}
			// This dictionary is passed to the completed handler through e.Result.
			e.Result = usages;
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			// This is null when DoWork returned early, which leaves every Usage cell blank.
			Dictionary<InfoItemProperty, int> usages = e.Result as Dictionary<InfoItemProperty, int>;
			if (usages == null)
				return;
			
			foreach (KeyValuePair<InfoItemProperty, int> pair in usages) {
				ListViewItem usageLvi;
				// Each counted property is mapped back to its row through the dictionary that the
				// constructor filled.
				if (_propertyToLvi.TryGetValue(pair.Key, out usageLvi) && usageLvi != null) {
					// Rows are built with only two subitems, so the first count fills index 2 (the
					// Usage column) by adding a subitem.
					if (usageLvi.SubItems.Count > 2)
						usageLvi.SubItems[2].Text = pair.Value.ToString();
					else
						usageLvi.SubItems.Add(pair.Value.ToString());
				}
			}
		}
	}
}
