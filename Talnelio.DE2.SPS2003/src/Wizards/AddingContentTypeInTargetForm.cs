/*
 * Shows a modal check-list of content types, grouped by their Group, from which the user picks
 * those to add to the target. Items already used in the source lists start checked and grayed, and
 * the ItemCheck handler keeps them checked. Items from the previous selection start checked but
 * can be cleared. After the dialog returns OK, the caller reads SelectedContentTypes, which yields
 * the content types tagged on the checked items.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.MetaData;

namespace Talnelio.DE2.SPS2003.Wizards
{
	public class AddingContentTypeInTargetForm : Form
	{
	
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonCheckAll;
		private System.Windows.Forms.Button buttonClearAll;
		private System.Windows.Forms.Button buttonOK;
        private Label label1;
        private Label label2;
        private ListView listView1;
        private ColumnHeader columnHeaderTitle;
        private ColumnHeader columnHeaderDescription;
        private List<SPS2007ContentType> _siteContentTypes;
        private List<SPS2007ContentType> _contentTypes;
        private List<Talnelio.DE2.BusinessLogic.InfoItemPropertySet> _propertysets;
        private List<string> _sourceListCT;
        private Talnelio.DE2.BusinessLogic.PropertyMapping _mapper;
        private List<string> _peviouslySelectedContentTypes;



		/// <summary>
		/// The content-type and previous-selection sequences are copied into new lists.
		/// sourceListCT is kept by reference, so later changes the caller makes to it affect which
		/// items the ItemCheck handler locks.
		/// </summary>
		public AddingContentTypeInTargetForm(IEnumerable<SPS2007ContentType> contentTypes, IEnumerable<string> peviouslySelectedContentTypes, List<string> sourceListCT, Talnelio.DE2.BusinessLogic.PropertyMapping mapper, List<Talnelio.DE2.BusinessLogic.InfoItemPropertySet> propertysets, List<SPS2007ContentType> siteContentTypes)
		{
            
            // Must run before UpdateListView, which fills the listView1 created here.
            InitializeComponent();

            //Keep the site content types in memory so it doesn't have to be regotten
            _siteContentTypes = siteContentTypes;

            _contentTypes = new List<SPS2007ContentType>(contentTypes);

            _sourceListCT = sourceListCT;

            _propertysets = propertysets;

            _peviouslySelectedContentTypes = new List<string>(peviouslySelectedContentTypes);

            _mapper = mapper;

            UpdateListView(contentTypes, peviouslySelectedContentTypes, sourceListCT);

		}

        /// <summary>
        /// Clears the items but not the groups, so groups from an earlier call are reused by key
        /// rather than added again.
        /// </summary>
        private void UpdateListView(IEnumerable<SPS2007ContentType> contentTypes, IEnumerable<string> peviouslySelectedContentTypes, List<string> sourceListCT)
        {
            //Clear all the items from the listView
            listView1.Items.Clear();

            //Loop through each options Document Content Type
            foreach (SPS2007ContentType documentContentType in contentTypes)
            {
                // Check to see if there is group that this list belongs to
                // in the listview
                var group = listView1.Groups[documentContentType.Group] ??
                            listView1.Groups.Add(documentContentType.Group, documentContentType.Group);

                //Determine whether this list is checked in the source lists
                bool isInSourceList = sourceListCT.Contains(documentContentType.Name);

                // Create the list item and add the document content type to it for later use
                var listItem = new ListViewItem(new[] { documentContentType.Name, documentContentType.Description }, group)
                {
                    // SelectedContentTypes and the ItemCheck handler both read this Tag back, so
                    // it must stay the SPS2007ContentType.
                    Tag = documentContentType,
                    Checked = isInSourceList || peviouslySelectedContentTypes.Contains(documentContentType.Name)
                };

                // A source-list item is always checked here, since isInSourceList alone sets
                // Checked.
                if (isInSourceList)
                {
                    //this makes the content type look different in the list if it already exists on the site
                    listItem.ForeColor = System.Drawing.SystemColors.GrayText;
                }

                listView1.Items.Add(listItem);
            }
        }


        #region Control Button Code

		/// <summary>
		/// Setting Checked raises ItemCheck for each item. Focus moves to OK so that Enter
		/// confirms.
		/// </summary>
		private void buttonCheckAll_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem lvi in listView1.Items)
			{
				lvi.Checked = true;
			}

			buttonOK.Focus();
		}

		/// <summary>
		/// Source-list items stay checked even here, because ItemCheck forces their new value back
		/// to Checked.
		/// </summary>
		private void buttonClearAll_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem lvi in listView1.Items)
			{
				lvi.Checked = false;
			}

            buttonOK.Focus();
		}

		#endregion

		#region InitializeComponent

		/// <summary>
		/// OK and Cancel close the dialog through their DialogResult values and have no Click
		/// handlers. The ItemCheck hook wired below is what locks source-list items.
		/// </summary>
		private void InitializeComponent()
		{
			buttonOK = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            buttonCheckAll = new System.Windows.Forms.Button();
            buttonClearAll = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            listView1 = new System.Windows.Forms.ListView();
            columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
            columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
            SuspendLayout();
            // 
            // buttonOK
            //
            buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            buttonOK.Location = new System.Drawing.Point(160, 264);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 3;
            buttonOK.Text = "OK";
            //
            // buttonCancel
            //
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            buttonCancel.Location = new System.Drawing.Point(248, 264);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Cancel";
            //
            // buttonCheckAll
            //
            buttonCheckAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
            buttonCheckAll.Location = new System.Drawing.Point(396, 47);
            buttonCheckAll.Name = "buttonCheckAll";
            buttonCheckAll.Size = new System.Drawing.Size(75, 23);
            buttonCheckAll.TabIndex = 0;
            buttonCheckAll.Text = "Chec&k All";
            buttonCheckAll.Click += new System.EventHandler(this.buttonCheckAll_Click);
            //
            // buttonClearAll
            //
            buttonClearAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
            buttonClearAll.Location = new System.Drawing.Point(396, 76);
            buttonClearAll.Name = "buttonClearAll";
            buttonClearAll.Size = new System.Drawing.Size(75, 23);
            buttonClearAll.TabIndex = 1;
            buttonClearAll.Text = "&Clear All";
            buttonClearAll.Click += new System.EventHandler(this.buttonClearAll_Click);
            //
            // label1
            //
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(256, 16);
            label1.TabIndex = 7;
            label1.Text = "&Select content type to add to the target location:";
            //
            // label2
            //
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            label2.Location = new System.Drawing.Point(12, 25);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(407, 13);
            label2.TabIndex = 6;
            label2.Text = "Notice that this change will be applied immediately after you press OK.";
            //
            // listView1
            //
            listView1.CheckBoxes = true;
            listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeaderTitle,
            columnHeaderDescription});
            listView1.HideSelection = false;
            listView1.Location = new System.Drawing.Point(12, 47);
            listView1.Name = "listView1";
            listView1.Size = new System.Drawing.Size(378, 211);
            listView1.TabIndex = 9;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = System.Windows.Forms.View.Details;
            listView1.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listView1_ItemCheck);
            //
            // columnHeaderTitle
            //
            columnHeaderTitle.Text = "Title";
            columnHeaderTitle.Width = 185;
            //
            // columnHeaderDescription
            //
            columnHeaderDescription.Text = "Description";
            columnHeaderDescription.Width = 164;
            //
            // AddingContentTypeInTargetForm
            //
            AcceptButton = buttonOK;
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(483, 299);
            Controls.Add(listView1);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(buttonCheckAll);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(buttonClearAll);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddingContentTypeInTargetForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Adding Content Type to Target";
            ResumeLayout(false);
            PerformLayout();
		}

		#endregion

        #region Public Props
        /// <summary>
        /// Gets the SelectedTargetOption.
        /// </summary>
        /// <value>The selected target content types.</value>
        public IEnumerable<SPS2007ContentType> SelectedContentTypes
        {
            // The query is lazy: it reads the checked items each time it is enumerated, not when
            // the property is read, and it includes the locked source-list items.
            get
            {
                //Using some fancy LINQ magic here
                return listView1.CheckedItems.Cast<ListViewItem>().Where(lvi => lvi.Tag is SPS2007ContentType)
                            .Select(lvi => lvi.Tag as SPS2007ContentType);
            }
        }

        #endregion

        /// <summary>
        /// Runs before the check state changes, so assigning e.NewValue overrides the state the
        /// user or code asked for.
        /// </summary>
        private void listView1_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Get the 2007 Document Content Type from the check list item
            SPS2007ContentType ct = listView1.Items[e.Index].Tag as SPS2007ContentType;
            // Items without a content-type tag are left to change freely.
            if (ct == null) return;

            // Check to see if the content type exists in the source lists
            if (_sourceListCT.Contains(ct.Name))
            {
                //Make sure the content type is checked so it can't be unchecked only way to
                //get it to be unchecked is to remove the content type from the source lists
                e.NewValue = CheckState.Checked;
            }
        }
	}
}
