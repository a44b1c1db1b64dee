/*
 * A modal WinForms dialog that gathers the options for reloading one item and keeps them in the
 * shared Options settings. The constructor builds the controls, removes or disables groups
 * depending on whether the store is a destination and on the kind of item, then copies the saved
 * Options values into the controls. While the dialog is open, CheckedChanged handlers keep
 * dependent controls in step: the subsite radios follow their checkbox, the security and metadata
 * boxes follow the folder and version choices, and the item and folder groups follow the list
 * choice. On close, the closing handler may probe the link resolver service and cancel the close,
 * then writes the control states back to Options. The public properties read the controls
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>Dialog for choosing the options used when reloading an item.</summary>
	public class ReloadItemForm : Form
	{
		#region Members...
		/// <summary>
		/// The item being reloaded. Its type decides which controls apply, and its store's Location
		/// decides whether the service probe runs on close. Both the constructor's source branch
		/// and the closing handler read its InfoStore.
		/// </summary>
		private readonly InfoItem _loadedItem;
		/// <summary>
		/// Set in the constructor from the manager's store Location. Only when it is true are the
		/// web part and navigation options written back on close.
		/// </summary>
		private bool _fromSource = false;

		private Button buttonOK;
		private Button buttonCancel;
		private CheckBox checkBoxReadSubSites;
		private GroupBox groupBoxAdditionalContent;
		private CheckBox checkBoxReadNavigation;
		private CheckBox checkBoxReadWebParts;
		private GroupBox groupBoxItems;
		private RadioButton radioButtonHierarchyOnly;
		private RadioButton radioButtonLatestVersionOnly;
		private RadioButton radioButtonAllVersions;
		private GroupBox groupBoxListTypes;
		private RadioButton radioButtonNoLists;
		private RadioButton radioButtonDocLibs;
		private RadioButton radioButtonAllLibs;
		private GroupBox groupBoxFolders;
		private RadioButton radioButtonNoFolder;
		private RadioButton radioButtonImmediateChildFolder;
		private RadioButton radioButtonReadAllFolders;
		private RadioButton radioReadImmediateSubsite;
		private RadioButton radioReadAllSubsite;
		private CheckBox checkBoxUpdateLRSDB;
		/// <summary>Required designer variable.</summary>
		private IContainer components;
		/// <summary>
		/// Enabled only while some folders or some item versions are chosen. See the radio handlers
		/// below.
		/// </summary>
		private CheckBox ReadSecurity;
		private CheckBox ReadMetadata;
		private GroupBox groupBoxReadSubSite;
		private GroupBox groupBoxUpdateMigationDB;
		private GroupBox groupBoxReadOption;
		private ToolTip toolTip;
		#endregion

		#region Methods...
		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose(bool disposing)
		{
			// components holds the tooltip, so disposing it also releases the tooltip.
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>Required method for Designer support - do not modify
		/// the contents of this method with the code editor.</summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.checkBoxReadSubSites = new System.Windows.Forms.CheckBox();
			this.groupBoxAdditionalContent = new System.Windows.Forms.GroupBox();
			this.checkBoxReadNavigation = new System.Windows.Forms.CheckBox();
			this.checkBoxReadWebParts = new System.Windows.Forms.CheckBox();
			this.groupBoxItems = new System.Windows.Forms.GroupBox();
			this.radioButtonHierarchyOnly = new System.Windows.Forms.RadioButton();
			this.radioButtonLatestVersionOnly = new System.Windows.Forms.RadioButton();
			this.radioButtonAllVersions = new System.Windows.Forms.RadioButton();
			this.groupBoxListTypes = new System.Windows.Forms.GroupBox();
			this.radioButtonNoLists = new System.Windows.Forms.RadioButton();
			this.radioButtonDocLibs = new System.Windows.Forms.RadioButton();
			this.radioButtonAllLibs = new System.Windows.Forms.RadioButton();
			this.groupBoxFolders = new System.Windows.Forms.GroupBox();
			this.radioButtonNoFolder = new System.Windows.Forms.RadioButton();
			this.radioButtonImmediateChildFolder = new System.Windows.Forms.RadioButton();
			this.radioButtonReadAllFolders = new System.Windows.Forms.RadioButton();
			this.radioReadImmediateSubsite = new System.Windows.Forms.RadioButton();
			this.radioReadAllSubsite = new System.Windows.Forms.RadioButton();
			this.checkBoxUpdateLRSDB = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.ReadSecurity = new System.Windows.Forms.CheckBox();
			this.ReadMetadata = new System.Windows.Forms.CheckBox();
			this.groupBoxReadSubSite = new System.Windows.Forms.GroupBox();
			this.groupBoxUpdateMigationDB = new System.Windows.Forms.GroupBox();
			this.groupBoxReadOption = new System.Windows.Forms.GroupBox();
			this.groupBoxAdditionalContent.SuspendLayout();
			this.groupBoxItems.SuspendLayout();
			this.groupBoxListTypes.SuspendLayout();
			this.groupBoxFolders.SuspendLayout();
			this.groupBoxReadSubSite.SuspendLayout();
			this.groupBoxUpdateMigationDB.SuspendLayout();
			this.groupBoxReadOption.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(164, 243);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 24);
			this.buttonOK.TabIndex = 10;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(250, 243);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 24);
			this.buttonCancel.TabIndex = 11;
			this.buttonCancel.Text = "Cancel";
			// 
			// checkBoxReadSubSites
			// 
			this.checkBoxReadSubSites.AutoSize = true;
			this.checkBoxReadSubSites.Checked = true;
			this.checkBoxReadSubSites.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxReadSubSites.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxReadSubSites.Location = new System.Drawing.Point(6, 11);
			this.checkBoxReadSubSites.Name = "checkBoxReadSubSites";
			this.checkBoxReadSubSites.Size = new System.Drawing.Size(102, 18);
			this.checkBoxReadSubSites.TabIndex = 2;
			this.checkBoxReadSubSites.Text = "Read sub sites";
			this.checkBoxReadSubSites.CheckedChanged += new System.EventHandler(this.checkBoxReadSubSites_CheckedChanged);
			// 
			// groupBoxAdditionalContent
			// 
			this.groupBoxAdditionalContent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.groupBoxAdditionalContent.Controls.Add(this.checkBoxReadNavigation);
			this.groupBoxAdditionalContent.Controls.Add(this.checkBoxReadWebParts);
			this.groupBoxAdditionalContent.Location = new System.Drawing.Point(13, 173);
			this.groupBoxAdditionalContent.MaximumSize = new System.Drawing.Size(470, 0);
			this.groupBoxAdditionalContent.MinimumSize = new System.Drawing.Size(470, 0);
			this.groupBoxAdditionalContent.Name = "groupBoxAdditionalContent";
			this.groupBoxAdditionalContent.Size = new System.Drawing.Size(470, 66);
			this.groupBoxAdditionalContent.TabIndex = 21;
			this.groupBoxAdditionalContent.TabStop = false;
			this.groupBoxAdditionalContent.Text = "Additional Content";
			// 
			// checkBoxReadNavigation
			// 
			this.checkBoxReadNavigation.AutoSize = true;
			this.checkBoxReadNavigation.Location = new System.Drawing.Point(8, 42);
			this.checkBoxReadNavigation.Name = "checkBoxReadNavigation";
			this.checkBoxReadNavigation.Size = new System.Drawing.Size(349, 17);
			this.checkBoxReadNavigation.TabIndex = 17;
			this.checkBoxReadNavigation.Text = "Read Navigation information (Top navigation bar and Quick Launch)";
			this.checkBoxReadNavigation.UseVisualStyleBackColor = true;
			// 
			// checkBoxReadWebParts
			// 
			this.checkBoxReadWebParts.AutoSize = true;
			this.checkBoxReadWebParts.Location = new System.Drawing.Point(8, 19);
			this.checkBoxReadWebParts.Name = "checkBoxReadWebParts";
			this.checkBoxReadWebParts.Size = new System.Drawing.Size(157, 17);
			this.checkBoxReadWebParts.TabIndex = 17;
			this.checkBoxReadWebParts.Text = "Read WebParts from pages";
			this.checkBoxReadWebParts.UseVisualStyleBackColor = true;
			// 
			// groupBoxItems
			// 
			this.groupBoxItems.Controls.Add(this.radioButtonHierarchyOnly);
			this.groupBoxItems.Controls.Add(this.radioButtonLatestVersionOnly);
			this.groupBoxItems.Controls.Add(this.radioButtonAllVersions);
			this.groupBoxItems.Location = new System.Drawing.Point(330, 41);
			this.groupBoxItems.Name = "groupBoxItems";
			this.groupBoxItems.Size = new System.Drawing.Size(152, 88);
			this.groupBoxItems.TabIndex = 20;
			this.groupBoxItems.TabStop = false;
			this.groupBoxItems.Text = "Read Item Versions";
			// 
			// radioButtonHierarchyOnly
			// 
			this.radioButtonHierarchyOnly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonHierarchyOnly.AutoSize = true;
			this.radioButtonHierarchyOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonHierarchyOnly.Location = new System.Drawing.Point(8, 16);
			this.radioButtonHierarchyOnly.Name = "radioButtonHierarchyOnly";
			this.radioButtonHierarchyOnly.Size = new System.Drawing.Size(107, 18);
			this.radioButtonHierarchyOnly.TabIndex = 3;
			this.radioButtonHierarchyOnly.Text = "No items (faster)";
			this.radioButtonHierarchyOnly.CheckedChanged += new System.EventHandler(this.radioButtonHierarchyOnly_CheckedChanged);
			// 
			// radioButtonLatestVersionOnly
			// 
			this.radioButtonLatestVersionOnly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonLatestVersionOnly.AutoSize = true;
			this.radioButtonLatestVersionOnly.Checked = true;
			this.radioButtonLatestVersionOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonLatestVersionOnly.Location = new System.Drawing.Point(8, 40);
			this.radioButtonLatestVersionOnly.Name = "radioButtonLatestVersionOnly";
			this.radioButtonLatestVersionOnly.Size = new System.Drawing.Size(119, 18);
			this.radioButtonLatestVersionOnly.TabIndex = 2;
			this.radioButtonLatestVersionOnly.TabStop = true;
			this.radioButtonLatestVersionOnly.Text = "Latest version only";
			this.radioButtonLatestVersionOnly.CheckedChanged += new System.EventHandler(this.radioButtonLatestVersionOnly_CheckedChanged);
			// 
			// radioButtonAllVersions
			// 
			this.radioButtonAllVersions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonAllVersions.AutoSize = true;
			this.radioButtonAllVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonAllVersions.Location = new System.Drawing.Point(8, 64);
			this.radioButtonAllVersions.Name = "radioButtonAllVersions";
			this.radioButtonAllVersions.Size = new System.Drawing.Size(123, 18);
			this.radioButtonAllVersions.TabIndex = 1;
			this.radioButtonAllVersions.Text = "All versions (slower)";
			this.radioButtonAllVersions.CheckedChanged += new System.EventHandler(this.radioButtonAllVersions_CheckedChanged);
			// 
			// groupBoxListTypes
			// 
			this.groupBoxListTypes.Controls.Add(this.radioButtonNoLists);
			this.groupBoxListTypes.Controls.Add(this.radioButtonDocLibs);
			this.groupBoxListTypes.Controls.Add(this.radioButtonAllLibs);
			this.groupBoxListTypes.Location = new System.Drawing.Point(12, 41);
			this.groupBoxListTypes.Name = "groupBoxListTypes";
			this.groupBoxListTypes.Size = new System.Drawing.Size(136, 88);
			this.groupBoxListTypes.TabIndex = 19;
			this.groupBoxListTypes.TabStop = false;
			this.groupBoxListTypes.Text = "List Types";
			// 
			// radioButtonNoLists
			// 
			this.radioButtonNoLists.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonNoLists.AutoSize = true;
			this.radioButtonNoLists.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonNoLists.Location = new System.Drawing.Point(8, 16);
			this.radioButtonNoLists.Name = "radioButtonNoLists";
			this.radioButtonNoLists.Size = new System.Drawing.Size(57, 18);
			this.radioButtonNoLists.TabIndex = 3;
			this.radioButtonNoLists.Text = "None";
			this.radioButtonNoLists.CheckedChanged += new System.EventHandler(this.radioButtonNoLists_CheckedChanged);
			// 
			// radioButtonDocLibs
			// 
			this.radioButtonDocLibs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonDocLibs.AutoSize = true;
			this.radioButtonDocLibs.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonDocLibs.Location = new System.Drawing.Point(8, 40);
			this.radioButtonDocLibs.Name = "radioButtonDocLibs";
			this.radioButtonDocLibs.Size = new System.Drawing.Size(94, 18);
			this.radioButtonDocLibs.TabIndex = 2;
			this.radioButtonDocLibs.Text = "Libraries Only";
			// 
			// radioButtonAllLibs
			// 
			this.radioButtonAllLibs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonAllLibs.AutoSize = true;
			this.radioButtonAllLibs.Checked = true;
			this.radioButtonAllLibs.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonAllLibs.Location = new System.Drawing.Point(8, 64);
			this.radioButtonAllLibs.Name = "radioButtonAllLibs";
			this.radioButtonAllLibs.Size = new System.Drawing.Size(62, 18);
			this.radioButtonAllLibs.TabIndex = 1;
			this.radioButtonAllLibs.TabStop = true;
			this.radioButtonAllLibs.Text = "All lists";
			// 
			// groupBoxFolders
			// 
			this.groupBoxFolders.Controls.Add(this.radioButtonNoFolder);
			this.groupBoxFolders.Controls.Add(this.radioButtonImmediateChildFolder);
			this.groupBoxFolders.Controls.Add(this.radioButtonReadAllFolders);
			this.groupBoxFolders.Location = new System.Drawing.Point(157, 41);
			this.groupBoxFolders.Name = "groupBoxFolders";
			this.groupBoxFolders.Size = new System.Drawing.Size(165, 88);
			this.groupBoxFolders.TabIndex = 22;
			this.groupBoxFolders.TabStop = false;
			this.groupBoxFolders.Text = "Read Folders";
			// 
			// radioButtonNoFolder
			// 
			this.radioButtonNoFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonNoFolder.AutoSize = true;
			this.radioButtonNoFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonNoFolder.Location = new System.Drawing.Point(8, 16);
			this.radioButtonNoFolder.Name = "radioButtonNoFolder";
			this.radioButtonNoFolder.Size = new System.Drawing.Size(92, 18);
			this.radioButtonNoFolder.TabIndex = 3;
			this.radioButtonNoFolder.Text = "None (faster)";
			this.radioButtonNoFolder.CheckedChanged += new System.EventHandler(this.radioButtonNoFolder_CheckedChanged);
			// 
			// radioButtonImmediateChildFolder
			// 
			this.radioButtonImmediateChildFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonImmediateChildFolder.AutoSize = true;
			this.radioButtonImmediateChildFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonImmediateChildFolder.Location = new System.Drawing.Point(8, 40);
			this.radioButtonImmediateChildFolder.Name = "radioButtonImmediateChildFolder";
			this.radioButtonImmediateChildFolder.Size = new System.Drawing.Size(142, 18);
			this.radioButtonImmediateChildFolder.TabIndex = 2;
			this.radioButtonImmediateChildFolder.Text = "Immediate Child Folders";
			this.radioButtonImmediateChildFolder.CheckedChanged += new System.EventHandler(this.radioButtonImmediateChildFolder_CheckedChanged);
			// 
			// radioButtonReadAllFolders
			// 
			this.radioButtonReadAllFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonReadAllFolders.AutoSize = true;
			this.radioButtonReadAllFolders.Checked = true;
			this.radioButtonReadAllFolders.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonReadAllFolders.Location = new System.Drawing.Point(8, 64);
			this.radioButtonReadAllFolders.Name = "radioButtonReadAllFolders";
			this.radioButtonReadAllFolders.Size = new System.Drawing.Size(79, 18);
			this.radioButtonReadAllFolders.TabIndex = 1;
			this.radioButtonReadAllFolders.TabStop = true;
			this.radioButtonReadAllFolders.Text = "All Folders";
			this.radioButtonReadAllFolders.CheckedChanged += new System.EventHandler(this.radioButtonReadAllFolders_CheckedChanged);
			// 
			// radioReadImmediateSubsite
			// 
			this.radioReadImmediateSubsite.AutoSize = true;
			this.radioReadImmediateSubsite.Location = new System.Drawing.Point(132, 9);
			this.radioReadImmediateSubsite.Name = "radioReadImmediateSubsite";
			this.radioReadImmediateSubsite.Size = new System.Drawing.Size(73, 17);
			this.radioReadImmediateSubsite.TabIndex = 23;
			this.radioReadImmediateSubsite.TabStop = true;
			this.radioReadImmediateSubsite.Text = "Immediate";
			this.radioReadImmediateSubsite.UseVisualStyleBackColor = true;
			this.radioReadImmediateSubsite.CheckedChanged += new System.EventHandler(this.radioReadImmediateSubsite_CheckedChanged);
			// 
			// radioReadAllSubsite
			// 
			this.radioReadAllSubsite.AutoSize = true;
			this.radioReadAllSubsite.Location = new System.Drawing.Point(222, 10);
			this.radioReadAllSubsite.Name = "radioReadAllSubsite";
			this.radioReadAllSubsite.Size = new System.Drawing.Size(36, 17);
			this.radioReadAllSubsite.TabIndex = 24;
			this.radioReadAllSubsite.TabStop = true;
			this.radioReadAllSubsite.Text = "All";
			this.radioReadAllSubsite.UseVisualStyleBackColor = true;
			this.radioReadAllSubsite.CheckedChanged += new System.EventHandler(this.radioReadAllSubsite_CheckedChanged);
			// 
			// checkBoxUpdateLRSDB
			// 
			this.checkBoxUpdateLRSDB.AutoSize = true;
			this.checkBoxUpdateLRSDB.Location = new System.Drawing.Point(8, 12);
			this.checkBoxUpdateLRSDB.Name = "checkBoxUpdateLRSDB";
			this.checkBoxUpdateLRSDB.Size = new System.Drawing.Size(125, 17);
			this.checkBoxUpdateLRSDB.TabIndex = 18;
			this.checkBoxUpdateLRSDB.Text = "Update Migration DB";
			this.checkBoxUpdateLRSDB.UseVisualStyleBackColor = true;
			this.checkBoxUpdateLRSDB.CheckedChanged += new System.EventHandler(this.LRSDBCheckedBoxClickEvent);
			// 
			// ReadSecurity
			// 
			this.ReadSecurity.AutoSize = true;
			this.ReadSecurity.Location = new System.Drawing.Point(6, 14);
			this.ReadSecurity.Name = "ReadSecurity";
			this.ReadSecurity.Size = new System.Drawing.Size(93, 17);
			this.ReadSecurity.TabIndex = 25;
			this.ReadSecurity.Text = "Read Security";
			this.ReadSecurity.UseVisualStyleBackColor = true;
			// 
			// ReadMetadata
			// 
			this.ReadMetadata.AutoSize = true;
			this.ReadMetadata.Location = new System.Drawing.Point(122, 14);
			this.ReadMetadata.Name = "ReadMetadata";
			this.ReadMetadata.Size = new System.Drawing.Size(100, 17);
			this.ReadMetadata.TabIndex = 26;
			this.ReadMetadata.Text = "Read Metadata";
			this.ReadMetadata.UseVisualStyleBackColor = true;
			// 
			// groupBoxReadSubSite
			// 
			this.groupBoxReadSubSite.Controls.Add(this.checkBoxReadSubSites);
			this.groupBoxReadSubSite.Controls.Add(this.radioReadImmediateSubsite);
			this.groupBoxReadSubSite.Controls.Add(this.radioReadAllSubsite);
			this.groupBoxReadSubSite.Location = new System.Drawing.Point(12, 2);
			this.groupBoxReadSubSite.Name = "groupBoxReadSubSite";
			this.groupBoxReadSubSite.Size = new System.Drawing.Size(310, 33);
			this.groupBoxReadSubSite.TabIndex = 27;
			this.groupBoxReadSubSite.TabStop = false;
			// 
			// groupBoxUpdateMigationDB
			// 
			this.groupBoxUpdateMigationDB.Controls.Add(this.checkBoxUpdateLRSDB);
			this.groupBoxUpdateMigationDB.Location = new System.Drawing.Point(330, 2);
			this.groupBoxUpdateMigationDB.Name = "groupBoxUpdateMigationDB";
			this.groupBoxUpdateMigationDB.Size = new System.Drawing.Size(153, 33);
			this.groupBoxUpdateMigationDB.TabIndex = 28;
			this.groupBoxUpdateMigationDB.TabStop = false;
			// 
			// groupBoxReadOption
			// 
			this.groupBoxReadOption.Controls.Add(this.ReadSecurity);
			this.groupBoxReadOption.Controls.Add(this.ReadMetadata);
			this.groupBoxReadOption.Location = new System.Drawing.Point(12, 129);
			this.groupBoxReadOption.Name = "groupBoxReadOption";
			this.groupBoxReadOption.Size = new System.Drawing.Size(470, 38);
			this.groupBoxReadOption.TabIndex = 29;
			this.groupBoxReadOption.TabStop = false;
			// 
			// ReloadItemForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(495, 279);
			this.Controls.Add(this.groupBoxReadOption);
			this.Controls.Add(this.groupBoxUpdateMigationDB);
			this.Controls.Add(this.groupBoxReadSubSite);
			this.Controls.Add(this.groupBoxFolders);
			this.Controls.Add(this.groupBoxItems);
			this.Controls.Add(this.groupBoxAdditionalContent);
			this.Controls.Add(this.groupBoxListTypes);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReloadItemForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReloadItemForm_Closing);
			this.groupBoxAdditionalContent.ResumeLayout(false);
			this.groupBoxAdditionalContent.PerformLayout();
			this.groupBoxItems.ResumeLayout(false);
			this.groupBoxItems.PerformLayout();
			this.groupBoxListTypes.ResumeLayout(false);
			this.groupBoxListTypes.PerformLayout();
			this.groupBoxFolders.ResumeLayout(false);
			this.groupBoxFolders.PerformLayout();
			this.groupBoxReadSubSite.ResumeLayout(false);
			this.groupBoxReadSubSite.PerformLayout();
			this.groupBoxUpdateMigationDB.ResumeLayout(false);
			this.groupBoxUpdateMigationDB.PerformLayout();
			this.groupBoxReadOption.ResumeLayout(false);
			this.groupBoxReadOption.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A null manager throws before any control is created.
		/// </summary>
		public ReloadItemForm(InfoStoreVisualManager manager, InfoItem loadedItem)
		{
			if (manager == null)
			{
				throw new NullReferenceException("manager");
			}
			// The title is set before InitializeComponent, which does not assign Text here, so it
			// stays.
			Text = $"Load {manager.InfoStore.Title} Items";
			// Every control field stays null until this runs, so all of the control setup below
			// must come after it.
			InitializeComponent();
			// The tooltip is registered on the component container, which Dispose releases.
			AssignToolTip(checkBoxUpdateLRSDB, "Selecting this option will register information of items, available in the list being loaded, into LinkResolverService database.\r\nThis information will further be used to identify existing item during deployment, even when the items of list are not loaded.");
			// The as cast gives a null Owner when the visual container is not a Form.
			Owner = manager.VisualContainer as Form;
			_loadedItem = loadedItem;

			// A destination store drops the web part and navigation box, and shrinks the dialog by
			// its height; the boxes are unchecked so the getters report false.
			if (manager.InfoStore.Location == InfoStoreLocation.Target)
			{
				_fromSource = false;
				Controls.Remove(groupBoxAdditionalContent);
				// Removing the group does not change its Height, so the form shrinks by the
				// designer's 66 pixels.
				Height -= groupBoxAdditionalContent.Height;
				checkBoxReadNavigation.Checked = false;
				checkBoxReadWebParts.Checked = false;
			}
			else
			{
				_fromSource = true;
				// A source store has no migration DB step, so that box is removed and reads as
				// unchecked.
				groupBoxUpdateMigationDB.Controls.Remove(checkBoxUpdateLRSDB);
				// A Group store keeps the web part box but loses the navigation box. The
				// navigation box is still unchecked so that ReadNavigation reports false.
				if (_loadedItem.InfoStore.InfoStoreType == InfoStoreType.Group)
				{
					groupBoxAdditionalContent.Controls.Remove(checkBoxReadNavigation);
					checkBoxReadNavigation.Checked = false;
				}

				// These store types have no pages or navigation to read, so the whole box is
				// removed as for a destination.
				if ((_loadedItem.InfoStore.InfoStoreType == InfoStoreType.InternalGroup) ||
					(_loadedItem.InfoStore.InfoStoreType == InfoStoreType.SPS2010))
				{
					Controls.Remove(groupBoxAdditionalContent);
					// A Group store can also reach this branch, so the box may already have had
					// navigation removed. Unchecking again is harmless.
					Height -= groupBoxAdditionalContent.Height;
					checkBoxReadNavigation.Checked = false;
					checkBoxReadWebParts.Checked = false;
				}

				// Navigation applies only to sites and virtual servers; web parts also apply to
				// document libraries.
				if ((!(_loadedItem is SPS2003Site)) && (!(_loadedItem is SPS2003VirtualServer)))
				{
					// Disabled and unchecked: ReadNavigation then reads false, and the closing
					// handler leaves the saved navigation option alone.
					checkBoxReadNavigation.Enabled = false;
					checkBoxReadNavigation.Checked = false;
					if (!(_loadedItem is SPS2003DocumentLibrary))
					{
						checkBoxReadWebParts.Enabled = false;
						checkBoxReadWebParts.Checked = false;
					}
					else
					{
						// A document library offers only web parts, so only that saved default is
						// loaded.
						checkBoxReadWebParts.Checked = Options.OptionReadWebParts;
					}
				}
				else
				{
					checkBoxReadNavigation.Checked = Options.OptionReadNavigation;
					checkBoxReadWebParts.Checked = Options.OptionReadWebParts;
				}
			}

			// This check runs for both source and destination stores. Any item other than a site
			// or a virtual server has its subsite and list-type controls disabled.
			if ((!(_loadedItem is SPS2003Site)) && (!(_loadedItem is SPS2003VirtualServer)))
			{
				checkBoxReadSubSites.Enabled = false;
				// ListTemplateIds tests radioButtonAllLibs.Enabled to detect this disabled state.
				foreach (Control item in groupBoxListTypes.Controls)
				{
					item.Enabled = false;
				}
				radioReadImmediateSubsite.Enabled = false;
				radioReadAllSubsite.Enabled = false;
			}

			// Assigning Checked raises CheckedChanged only when the value changes. For example, a
			// saved false here fires checkBoxReadSubSites_CheckedChanged, which disables both
			// subsite radios.
			checkBoxReadSubSites.Checked = Options.OptionReadSubSites;
			// Checking one radio clears its siblings in the same group box. If both saved flags
			// are false, Latest version only keeps its designer check.
			radioButtonAllVersions.Checked = Options.OptionReadAllVersions;
			radioButtonHierarchyOnly.Checked = Options.OptionReadHierarchyOnly;

			// Each true assignment raises the radio's handler, which can overwrite the security
			// and metadata boxes. The block below then restores the saved values for them.
			radioButtonNoFolder.Checked = Options.OptionReadNoFolders;
			radioButtonImmediateChildFolder.Checked = Options.OptionReadImmediateChildFolders;
			radioButtonReadAllFolders.Checked = Options.OptionReadAllFolders;

			// Immediate is selected when the saved options name neither subsite mode, so one of
			// the two subsite radios is always checked after load. Example: both saved flags false
			// gives Immediate checked, All unchecked.
			radioReadImmediateSubsite.Checked = ((!Options.OptionReadImmediateSubsite) && (!Options.OptionReadAllSubsite)) || Options.OptionReadImmediateSubsite;
			// If both saved flags are true, this second assignment wins, and the subsite handler
			// clears Immediate.
			radioReadAllSubsite.Checked = Options.OptionReadAllSubsite;

			// With no folders and no items, the saved security and metadata values are not loaded,
			// so the boxes keep their designer state.
			if (radioButtonNoFolder.Checked && radioButtonHierarchyOnly.Checked)
			{
				this.ReadMetadata.Enabled = false;
				this.ReadSecurity.Enabled = false;
			}
			else
			{
				this.ReadMetadata.Checked = Options.OptionLoadFolderMetaData;
				this.ReadSecurity.Checked = Options.OptionReadSecurity;
			}
			// Any ReadLists value other than None or Libraries maps to All lists.
			if (Options.OptionReadLists == ReadLists.None)
			{
				radioButtonNoLists.Checked = true;
			}
			else if (Options.OptionReadLists == ReadLists.Libraries)
			{
				radioButtonDocLibs.Checked = true;
			}
			else
			{
				radioButtonAllLibs.Checked = true;
			}
		}

		/// <summary>
		/// For a source store the box is removed from its group before it can be clicked, so this
		/// stays at its designer value of false.
		/// </summary>
		public bool UpdateLRSDBForSelectedList => checkBoxUpdateLRSDB.Checked;

		public bool ReadNoFolders => radioButtonNoFolder.Checked;

		public bool ReadImmediateChildFolders => radioButtonImmediateChildFolder.Checked;

		public bool ReadAllFolders => radioButtonReadAllFolders.Checked;

		public bool ReadAllDocumentVersions => radioButtonAllVersions.Checked;

		public bool ReadHierarchyOnly => radioButtonHierarchyOnly.Checked;

		public bool ReadSubSites => checkBoxReadSubSites.Checked;

		/// <summary>
		/// Reports the radio's state even while it is disabled, so it can be true while
		/// ReadSubSites is false.
		/// </summary>
		public bool ReadImmediateSubsite => radioReadImmediateSubsite.Checked;

		public bool ReadAllSubsite => radioReadAllSubsite.Checked;

		/// <summary>
		/// False whenever the constructor unchecked the box for the store or item type.
		/// </summary>
		public bool ReadWebParts => checkBoxReadWebParts.Checked;

		public bool ReadNavigation => checkBoxReadNavigation.Checked;

		/// <summary>
		/// Null means that no template filter applies. Callers must treat null and an empty array
		/// differently.
		/// </summary>
		public int[] ListTemplateIds
		{
			get
			{
				// A disabled list-type group (any item other than a site or virtual server) yields
				// null, the same as "All lists", so the saved list choice never narrows a reload
				// of a single list or folder.
				if (!radioButtonAllLibs.Enabled)
				{
					return null;
				}
				// All lists applies no filter, the same as a disabled group.
				if (radioButtonAllLibs.Checked)
				{
					return null;
				}
				if (radioButtonNoLists.Checked)
				{
					// An empty array means no list templates; null means no filter. Callers must
					// keep these two cases distinct.
					return Talnelio.Common.Collection.EmptyArray<int>.Instance;
				}
				// Only "Libraries Only" reaches here and yields the single template id 1.
				return new[] { 1 };
			}
		}
        #endregion


        #region Events...

        /// <summary>
        /// On OK with a destination store and the migration DB box checked, the link resolver
        /// service is probed; a thrown probe counts as not running, and answering No cancels the
        /// close so the dialog stays open. Settings below are saved on every close, including
        /// Cancel and a cancelled close.
        /// </summary>
        private void ReloadItemForm_Closing(object sender, FormClosingEventArgs e)
		{
			// 1. When Update LRS DB is checked,
			//    Check for Services and Applications->Link Resolver Service to be started.
			// 2. When Talnelio LRS service is stopped/not found, ask user if we would like to continue without updating LRS DB or abort the action.
			if (((Form)sender).DialogResult == DialogResult.OK)
			{
				// Any saved list filter text is cleared whenever the dialog is accepted.
				Options.OptionsListFilterText = string.Empty;
				// Update Options
				if (_loadedItem.InfoStore.Location == InfoStoreLocation.Target && checkBoxUpdateLRSDB.Checked)
				{
					bool servicerunning = true;
					try
					{
						// The result of the probe replaces the default of true. An exception is
						// handled below.
						servicerunning = LinkResolverServiceClient.TestConnectivity(true);
					}
					catch (Exception)
					{
						// Any exception from the probe is treated as a stopped service rather than
						// escaping the close.
						servicerunning = false;
					}
					if (!servicerunning)
					{
						// Only Major and Minor of the entry assembly's version go into the message
						// text.
						Version talnelioDeployerVersion = Assembly.GetEntryAssembly().GetName().Version;
						DialogResult r =
				MessageBoxManager.Instance.Show(null,
				   String.Format("The status of 'Talnelio Deployer {0}.{1} Link Resolver Service' is stopped. To update LRS DB, this service must be started. Would you like to continue without starting it?", talnelioDeployerVersion.Major, talnelioDeployerVersion.Minor),
				   "Warning",
				   MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						// Cancelling keeps the dialog open with its DialogResult still OK. The
						// Options writes below still run.
						if (r == DialogResult.No)
							e.Cancel = true;
					}
				}
			}
			// Save settings...
			Options.OptionReadSubSites = checkBoxReadSubSites.Checked;
			// These writes run on every close, including Cancel, so the next dialog opens with the
			// last choices shown.
			Options.OptionReadAllVersions = radioButtonAllVersions.Checked;
			Options.OptionReadHierarchyOnly = radioButtonHierarchyOnly.Checked;
			Options.OptionReadAllFolders = radioButtonReadAllFolders.Checked;
			Options.OptionReadNoFolders = radioButtonNoFolder.Checked;
			Options.OptionReadImmediateChildFolders = radioButtonImmediateChildFolder.Checked;
			Options.OptionReadImmediateSubsite = radioReadImmediateSubsite.Checked;
			Options.OptionReadAllSubsite = radioReadAllSubsite.Checked;

			// The inverse of the constructor's mapping: None maps to None, Libraries Only to
			// Libraries, and anything else to All.
			if (radioButtonNoLists.Checked)
			{
				Options.OptionReadLists = ReadLists.None;
			}
			else if (radioButtonDocLibs.Checked)
			{
				Options.OptionReadLists = ReadLists.Libraries;
			}
			else
			{
				Options.OptionReadLists = ReadLists.All;
			}

			// Web part and navigation defaults are written back only where this dialog offered
			// them, so a reload of another item type leaves the saved values intact.
			if (_fromSource)
			{
				// A document library offered only web parts, so the saved navigation default is
				// left unchanged.
				if (_loadedItem is SPS2003DocumentLibrary)
				{
					Options.OptionReadWebParts = checkBoxReadWebParts.Checked;
				}
				else if ((_loadedItem is SPS2003Site) || (_loadedItem is SPS2003VirtualServer))
				{
					Options.OptionReadNavigation = checkBoxReadNavigation.Checked;
					Options.OptionReadWebParts = checkBoxReadWebParts.Checked;
				}
			}
			// A disabled box keeps its last Checked state, and that state is saved as it is.
			Options.OptionLoadFolderMetaData = ReadMetadata.Checked;
			Options.OptionReadSecurity = ReadSecurity.Checked;
		}

		/// <summary>
		/// Disabling a group leaves its radios' Checked state as it was, so ReadHierarchyOnly and
		/// the folder getters still report it.
		/// </summary>
		private void radioButtonNoLists_CheckedChanged(object sender, EventArgs e)
		{
			// A folder keeps the item and folder groups enabled even with "None" lists, since it
			// is already inside a list.
			groupBoxItems.Enabled = !radioButtonNoLists.Checked || _loadedItem is SPS2003Folder;
			groupBoxFolders.Enabled = !radioButtonNoLists.Checked || _loadedItem is SPS2003Folder;
		}

		/// <summary>
		/// Also raised from the constructor when the saved ReadSubSites value differs from the
		/// designer's true.
		/// </summary>
		private void checkBoxReadSubSites_CheckedChanged(object sender, EventArgs e)
		{
			// The subsite depth radios follow the checkbox only while it is enabled, so they stay
			// disabled for items that cannot have subsites.
			if (checkBoxReadSubSites.Enabled && checkBoxReadSubSites.Checked)
			{
				// Neither radio is checked here, so the subsite choice made before the box was
				// unchecked comes back.
				radioReadImmediateSubsite.Enabled = true;
				radioReadAllSubsite.Enabled = true;
			}
			else
			{
				radioReadImmediateSubsite.Enabled = false;
				radioReadAllSubsite.Enabled = false;
			}
		}

		private void radioReadImmediateSubsite_CheckedChanged(object sender, EventArgs e)
		{
			// The two subsite radios sit in a group box alongside a checkbox, and each handler
			// clears the other so only one mode is set at a time.
			if (radioReadImmediateSubsite.Checked)
			{
				radioReadAllSubsite.Checked = false;
			}
		}

		private void radioReadAllSubsite_CheckedChanged(object sender, EventArgs e)
		{
			if (radioReadAllSubsite.Checked)
			{
				radioReadImmediateSubsite.Checked = false;
			}
		}

		/// <summary>
		/// Registers the message on the shared toolTip for the control.
		/// </summary>
		private void AssignToolTip(Control control, string message)
		{
			this.toolTip.SetToolTip(control, message);
		}

		/// <summary>
		/// Checking the migration DB box forces no folders and no items, which in turn disables the
		/// security and metadata boxes; unchecking it restores nothing.
		/// </summary>
		private void LRSDBCheckedBoxClickEvent(object seder, EventArgs e)
		{
			// There is no else branch: unchecking the box leaves the forced choices in place.
			if (checkBoxUpdateLRSDB.Checked)
			{
				// No folders is set first, so that when hierarchy-only is set next, its handler
				// sees both radios checked.
				radioButtonNoFolder.Checked = true;
				radioButtonHierarchyOnly.Checked = true;
			}
		}

		/// <summary>
		/// Setting no folders alone, while an item-version radio is checked, leaves security and
		/// metadata as they were.
		/// </summary>
		private void radioButtonNoFolder_CheckedChanged(object sender, EventArgs e)
		{
			// Security and metadata are disabled only when both no folders and no items are
			// chosen; the two handlers check the pair so either order of clicks reaches this
			// state.
			if (this.radioButtonNoFolder.Checked && this.radioButtonHierarchyOnly.Checked)
			{
				this.ReadMetadata.Enabled = false;
				this.ReadSecurity.Enabled = false;
			}
		}

		/// <summary>
		/// Any choice other than "no folders" and "no items" re-enables and re-checks security and
		/// metadata, overwriting the user's earlier choice for these two boxes.
		/// </summary>
		private void radioButtonImmediateChildFolder_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires on both check and uncheck, so this also runs when the radio is
			// cleared by a sibling.
			this.ReadMetadata.Enabled = true;
			this.ReadSecurity.Enabled = true;
			this.ReadMetadata.Checked = true;
			this.ReadSecurity.Checked = true;
		}

		private void radioButtonLatestVersionOnly_CheckedChanged(object sender, EventArgs e)
		{
			// The same reset as the folder handlers. It also runs when Latest version only is
			// cleared by a sibling.
			this.ReadMetadata.Enabled = true;
			this.ReadSecurity.Enabled = true;
			this.ReadMetadata.Checked = true;
			this.ReadSecurity.Checked = true;
		}

		private void radioButtonReadAllFolders_CheckedChanged(object sender, EventArgs e)
		{
			// The same reset, raised both when All Folders is chosen and when it is cleared.
			this.ReadMetadata.Enabled = true;
			this.ReadSecurity.Enabled = true;
			this.ReadMetadata.Checked = true;
			this.ReadSecurity.Checked = true;
		}

		private void radioButtonAllVersions_CheckedChanged(object sender, EventArgs e)
		{
			// The same reset for All versions, on both check and uncheck.
			this.ReadMetadata.Enabled = true;
			this.ReadSecurity.Enabled = true;
			this.ReadMetadata.Checked = true;
			this.ReadSecurity.Checked = true;
		}

		private void radioButtonHierarchyOnly_CheckedChanged(object sender, EventArgs e)
		{
			// The mirror of the no-folders handler. Choosing no items alone, while some folders
			// are selected, changes nothing.
			if (this.radioButtonHierarchyOnly.Checked &&
				this.radioButtonNoFolder.Checked)
			{
				this.ReadMetadata.Enabled = false;
				this.ReadSecurity.Enabled = false;
			}
		}

		#endregion

	}
}
