/*
 * A dialog that counts how often each distinct non-null value of one property occurs among a
 * collection of items, then lists each value with its count. The constructor stores the property
 * and items and starts a background thread running CalculateUsage. That thread builds a
 * value-to-count dictionary and passes it to SetUsageInfo, which moves the call onto the UI thread
 * with Invoke before filling the list. listViewValuesUsage_ColumnClick installs a comparer that
 * sorts column 0 as text and column 1 as integers, and flips the direction when the same column is
 * chosen twice in a row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.BusinessLogic.GUI {
	/// <summary>
	/// Summary description for PropertyValuesUsageDetails.
	/// </summary>
	public class PropertyValuesUsageDetails : Form {
		private ListView listViewValuesUsage;
		private ColumnHeader columnHeaderValue;
		private ColumnHeader columnHeaderCount;
		private Button buttonClose;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private readonly InfoItemProperty _property;
		private readonly InfoItemCollection _sourceItems;

		public PropertyValuesUsageDetails(InfoItemProperty property, InfoItemCollection sourceItems) {
			InitializeComponent();
			_property = property;
			_sourceItems = sourceItems;
			// Counting runs on a separate thread so the constructor returns at once. That thread
			// uses the invariant culture. The window handle is created first so the result can be
			// passed back to this thread.
			IntPtr handle = this.Handle;
			new System.Threading.Thread(CalculateUsage) { CurrentCulture = System.Globalization.CultureInfo.InvariantCulture }.Start();
		}

		private void CalculateUsage() {
			// Returning here never calls SetUsageInfo, so with no items the list simply stays
			// empty.
			if (_sourceItems == null || _sourceItems.Count == 0)
				return;

			// Keys are matched by the values' own Equals and GetHashCode; for values "a", "b", "a"
			// the result is a→2, b→1.
			Dictionary<object, int> valueUsageDict = new Dictionary<object, int>();

			using (IInfoItemEnumerator enumerator = new ItemsEnumerator()) {
				enumerator.SkipBroken = true;
				enumerator.SkipDeleted = true;
				enumerator.SetItems(_sourceItems);
				while(enumerator.MoveNext()) {
					InfoItem item = enumerator.Current;
					// Items without the property are skipped, and so are null values, so neither
					// gets a row.
					if (item.PropertySet.Contains(_property)) {
						object oValue = item.Properties[_property];
						if (oValue != null) {
							int usage = 0;
							if (valueUsageDict.ContainsKey(oValue))
								usage = valueUsageDict[oValue];
							usage ++;
							valueUsageDict[oValue] = usage;
						}
					}
				}
			}

			SetUsageInfo(valueUsageDict);
		}

		private delegate void SetUsageInfoDelegate(Dictionary<object,int> valueToUsage);

		private void SetUsageInfo(Dictionary<object, int> valueToUsage) {
			// True when called from the worker thread, so Invoke re-enters this method on the UI
			// thread. If the form is closed before or during that call, the exceptions are
			// swallowed and the counts are dropped.
			if (this.InvokeRequired) {
				try {
					this.Invoke(new SetUsageInfoDelegate(SetUsageInfo), new object[] { valueToUsage });
				}
				catch (ObjectDisposedException) {
				}
				catch (InvalidOperationException) {
				}
			}
			else {
				// By the time the marshalled call runs, the user may already have closed the
				// dialog.
				if (this.IsDisposed || this.Disposing)
					return;
				// The rows are collected into one array sized to the dictionary and added with a
				// single AddRange. Because the list's Sorting is Ascending, they first appear
				// ordered by value text.
				ListViewItem[] lvis = new ListViewItem[valueToUsage.Count];
				int lviIndex = 0;
				foreach (KeyValuePair<object, int> pair in valueToUsage) {
					// The count is stored as text, and SimpleListViewItemComparer parses it back
					// to sort numerically.
					ListViewItem lvi = new ListViewItem(new string[] {pair.Key.ToString(), pair.Value.ToString()});
					lvis[lviIndex ++ ] = lvi;
				}
				listViewValuesUsage.Items.AddRange(lvis);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.listViewValuesUsage = new System.Windows.Forms.ListView();
			this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderCount = new System.Windows.Forms.ColumnHeader();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listViewValuesUsage
			// 
			this.listViewValuesUsage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewValuesUsage.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderValue,
            this.columnHeaderCount});
			this.listViewValuesUsage.FullRowSelect = true;
			this.listViewValuesUsage.Location = new System.Drawing.Point(8, 8);
			this.listViewValuesUsage.Name = "listViewValuesUsage";
			this.listViewValuesUsage.Size = new System.Drawing.Size(292, 212);
			this.listViewValuesUsage.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewValuesUsage.TabIndex = 0;
			this.listViewValuesUsage.UseCompatibleStateImageBehavior = false;
			this.listViewValuesUsage.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderValue
			// 
			this.columnHeaderValue.Text = "Value";
			this.columnHeaderValue.Width = 209;
			// 
			// columnHeaderCount
			// 
			this.columnHeaderCount.Text = "Usage";
			this.columnHeaderCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(224, 232);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 1;
			this.buttonClose.Text = "&Close";
			// 
			// PropertyValuesUsageDetails
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(304, 262);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.listViewValuesUsage);
			this.Icon = Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertyValuesUsageDetails";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Property values usage";
			this.ResumeLayout(false);

		}
		#endregion

		private void listViewValuesUsage_ColumnClick(object sender, ColumnClickEventArgs e) {
			// Clicking the same column as the current comparer toggles its direction. A new
			// column, or no earlier comparer, starts ascending; for example, two clicks on Usage
			// give ascending, then descending.
			PropertyValuesUsageDetails.SimpleListViewItemComparer comparer = new PropertyValuesUsageDetails.SimpleListViewItemComparer(e.Column);
			if (listViewValuesUsage.ListViewItemSorter is SimpleListViewItemComparer) {
				SimpleListViewItemComparer prevComparer = listViewValuesUsage.ListViewItemSorter as SimpleListViewItemComparer;
				if (comparer.ColumnIndex == prevComparer.ColumnIndex) {
					if (prevComparer.Sorting == SortOrder.Ascending)
						comparer.Sorting = SortOrder.Descending;
					else
						comparer.Sorting = SortOrder.Ascending;
				}
			}
			listViewValuesUsage.ListViewItemSorter = comparer;
			listViewValuesUsage.Sort();
		}

		class SimpleListViewItemComparer : System.Collections.IComparer {
			private readonly int _col;
			private SortOrder _sorting = SortOrder.Ascending;
			public SimpleListViewItemComparer(int column) {_col=column;}
			public int Compare(Object x, Object y) {
				// Text order uses string.Compare with the UI thread's culture, and descending
				// order just swaps the operands.
				if (_col == 0) {
					// text
					if (_sorting == SortOrder.Ascending)
						return string.Compare(((ListViewItem)x).SubItems[_col].Text, ((ListViewItem)y).SubItems[_col].Text);
					else
						return string.Compare(((ListViewItem)y).SubItems[_col].Text, ((ListViewItem)x).SubItems[_col].Text);
				} else if (_col == 1) {
					// numbers
					int xN = 0;
					// Missing, blank or unparsable counts stay 0 because parse failures are caught
					// and ignored.
					int yN = 0;
					try {
						if (((ListViewItem)x).SubItems.Count > _col) {
							if (((ListViewItem)x).SubItems[_col].Text != null && ((ListViewItem)x).SubItems[_col].Text.Trim().Length > 0) {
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
						if (xN > yN) return -1; else if (xN == yN) return 0; else return 1;
					}
				}
				else
					return 0;
			}
			/// <summary>
			/// Set by the column-click handler after construction, and read back there to decide
			/// the next direction.
			/// </summary>
			public SortOrder Sorting {get {return _sorting;}set {_sorting = value; }}
			public int ColumnIndex {get{return _col;}}
		}
	}
}
