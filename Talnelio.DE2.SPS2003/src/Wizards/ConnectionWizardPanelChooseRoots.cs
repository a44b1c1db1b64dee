/*
 * Provides a wizard panel with three tabs: the user picks site collections from a check-box tree,
 * chooses how much content to read, and decides where users and groups come from. The constructor
 * removes tabs and groups that do not fit the store's location or type, then loads saved Options
 * values into the controls. SetRootSites is first called with null to reset the tree, then with a
 * map from each virtual server to its sites; the tree is built sorted and also cached for the find
 * box. Check changes flow through AfterCheck, the parent roll-up and UpdateCheckBoxes. Callers
 * read the final choices back through the public properties.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common.Windows;
using System.Linq;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;
using System.Drawing;
using VirtualServer = Talnelio.Common.SPS2003Handler.VirtualServer;

namespace Talnelio.DE2.SPS2003.Wizards
{
	public class ConnectionWizardPanelChooseRoots : WizardPanel
	{
		private GroupBox groupBoxListTypes;
		private RadioButton radioButtonDocLibs;
		private RadioButton radioButtonAllLibs;
        private GroupBox groupBoxItems;
		private RadioButton radioButtonLatestVersionOnly;
        private RadioButton radioButtonHierarchyOnly;
        private RadioButton radioButtonNoLists;
        private Button buttonChooseDomains;
		private TabControl tabControl1;
		private TabPage tabPageSites;
		private TabPage tabPageActiveDirectory;
		private System.Windows.Forms.CheckBox checkBoxReadSubSites;
		private System.Windows.Forms.Button buttonReverseCheck;
		private System.Windows.Forms.TreeView treeViewServers;
		private System.Windows.Forms.Label labelReading;
		private System.Windows.Forms.PictureBox pictureBoxReading;
        private GroupBox groupBoxUsersAndGroups;
        private RadioButton radioButtonDoNotReadUsersAndGroups;
        private RadioButton radioButtonImportADUsersAndGroups;
        private RadioButton radioButtonReadADUsersAndGroups;
        private Label labelChooseDomains;
        private TextBox textBoxUsersAndGroupsXMLFileLocation;
        private Button buttonBrowseUsersAndGroupsXML;
        /// <summary>
        /// Stays null until the domain chooser returns OK; DomainsToRead projects names from it.
        /// </summary>
        private ADData[] _domainsToRead = null;
        /// <summary>
        /// Set either by the domain chooser on OK or from the provider nodes in the saved domain
        /// data.
        /// </summary>
        private string[] _membershipProvidersToRead = null;
        /// <summary>
        /// Re-entry guard shared by AfterCheck and the parent roll-up while they set Checked on
        /// nodes in code.
        /// </summary>
        private bool _forceCheck;
        /// <summary>
        /// Written only on the UI thread; SetRunningThread posts writes made from other threads.
        /// </summary>
        private bool _threadRunning = false;
        /// <summary>
        /// Its InfoStore drives the migration-API rules, the store-type checks and the casts to
        /// SPS2003InfoStore.
        /// </summary>
        private readonly SPSReader _reader;
        private readonly SPS2003InfoStoreVisualManager _visualManager;
        private CheckBox checkBoxDoNotReadDisabledUsers;
        /// <summary>
        /// Hand-off from SetRootSites to InvokableSetRootSites: keys are VirtualServer objects,
        /// values are enumerables of Site.
        /// </summary>
        private IDictionary _vsToRootSites;

        public ConnectionWizardPanelChooseRoots(SPSReader reader, SPS2003InfoStoreVisualManager visualManager)
        {
            // Both fields are set before the Set* calls below, because those read the reader's
            // InfoStore and the visual manager's image list.
            _reader = reader;
            _visualManager = visualManager;
            InitializeComponent();

            // Server-located stores have no Active Directory tab and no list filter.
            if (visualManager.InfoStore.Location == InfoStoreLocation.Server)
            {
                tabControl1.Controls.Remove(tabPageActiveDirectory);
                tabControl1.Controls.Remove(groupBoxFilterList);
            }
            if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online)
            {
                // Unchecked as well as removed, so ReadNavigation reports false for this store
                // type even though the box can no longer be seen.
                groupBoxAdditionalContent.Controls.Remove(checkBoxReadNavigation);
                checkBoxReadNavigation.Checked = false;
            }
            // File-system sources cannot read web parts or navigation, so those options are
            // cleared and the list filter moves up into the space that is freed.
            if (visualManager.InfoStore.Location == InfoStoreLocation.FileSystem ||
                (_reader.InfoStore.InfoStoreType == InfoStoreType.SPS2003FileSystem) ||
                (_reader.InfoStore.InfoStoreType == InfoStoreType.MsDriveFileSystem))
            {
                tabPageContent.Controls.Remove(groupBoxAdditionalContent);
                // Cleared so ReadWebParts and ReadNavigation report false, since their group is no
                // longer on the page.
                checkBoxReadWebParts.Checked = false;
                checkBoxReadNavigation.Checked = false;
                // Moves the filter group to y = 92, where the removed additional-content group
                // started, with a height of 40.
                groupBoxFilterList.Location = new System.Drawing.Point(6, 92);
                groupBoxFilterList.Size = new Size(460,40);
            }
            // SetContentTabControls enables groups from NumberOfSelectedRootSites, which at this
            // point counts an empty tree.
            SetSitesTab();
            SetContentTabControls();
            SetADTabControls();

            // Loads domains saved earlier so the tooltip and DomainNameList are filled before the
            // user opens the chooser.
            ReadPreviouslySavedDomainInformation();
            // With the migration API, and when the store is not on-premises-as-online and its
            // title does not contain "SharePoint Online", the Sites tab is removed. The site tree
            // is then never shown for such stores.
            if (reader.InfoStore.IsSpoMigrationApiSupported && !reader.InfoStore.IsOnPremiseAsOnline &&
                !reader.InfoStore.Title.Contains("SharePoint Online"))
            {
                tabControl1.Controls.Remove(tabPageSites);
            }

        }

        /// <summary>
        /// Does nothing when the panel starts; the tree is filled only through SetRootSites.
        /// </summary>
        public override void Start()
		{
		}

		/// <summary>
		/// Makes no checks, so the panel is accepted even with no site selected.
		/// </summary>
		public override bool IsValid()
		{
			return true;
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// toolTip1 is created with this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Designer layout and event wiring. Defaults set here are "Latest version only", "All
        /// lists" and "All Folders" checked, plus "Read sub sites" checked but hidden, and a cache
        /// expiry of 1 within 0 to 365. The Set* methods called from the constructor then overwrite
        /// these with saved Options.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionWizardPanelChooseRoots));
            this.buttonChooseDomains = new System.Windows.Forms.Button();
            this.groupBoxItems = new System.Windows.Forms.GroupBox();
            this.radioButtonHierarchyOnly = new System.Windows.Forms.RadioButton();
            this.radioButtonLatestVersionOnly = new System.Windows.Forms.RadioButton();
            this.radioButtonAllVersions = new System.Windows.Forms.RadioButton();
            this.groupBoxListTypes = new System.Windows.Forms.GroupBox();
            this.radioButtonNoLists = new System.Windows.Forms.RadioButton();
            this.radioButtonDocLibs = new System.Windows.Forms.RadioButton();
            this.radioButtonAllLibs = new System.Windows.Forms.RadioButton();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageSites = new System.Windows.Forms.TabPage();
            this.labelFilter = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxFilter = new System.Windows.Forms.TextBox();
            this.buttonReverseCheck = new System.Windows.Forms.Button();
            this.treeViewServers = new System.Windows.Forms.TreeView();
            this.labelReading = new System.Windows.Forms.Label();
            this.pictureBoxReading = new System.Windows.Forms.PictureBox();
            this.tabPageContent = new System.Windows.Forms.TabPage();
            this.radioReadAllSubSite = new System.Windows.Forms.RadioButton();
            this.radioReadImmediateSite = new System.Windows.Forms.RadioButton();
            this.checkBoxReadSubSites = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxFolders = new System.Windows.Forms.GroupBox();
            this.radioButtonNoFolder = new System.Windows.Forms.RadioButton();
            this.radioButtonImmediateChildFolder = new System.Windows.Forms.RadioButton();
            this.radioButtonReadAllFolders = new System.Windows.Forms.RadioButton();
            this.groupBoxAdditionalContent = new System.Windows.Forms.GroupBox();
            this.checkBoxReadNavigation = new System.Windows.Forms.CheckBox();
            this.checkBoxReadWebParts = new System.Windows.Forms.CheckBox();
            this.groupBoxFilterList = new System.Windows.Forms.GroupBox();
            this.labelFilterList = new System.Windows.Forms.Label();
            this.richTextBoxFilterList = new System.Windows.Forms.RichTextBox();
            this.tabPageActiveDirectory = new System.Windows.Forms.TabPage();
            this.viewCurrentlySelecedDomains = new System.Windows.Forms.LinkLabel();
            this.CacheExpiryTimeSelector = new System.Windows.Forms.NumericUpDown();
            this.lblCacheExpiryTime = new System.Windows.Forms.Label();
            this.groupBoxUsersAndGroups = new System.Windows.Forms.GroupBox();
            this.radioButtonReadADUsersAndGroups = new System.Windows.Forms.RadioButton();
            this.buttonBrowseUsersAndGroupsXML = new System.Windows.Forms.Button();
            this.textBoxUsersAndGroupsXMLFileLocation = new System.Windows.Forms.TextBox();
            this.radioButtonDoNotReadUsersAndGroups = new System.Windows.Forms.RadioButton();
            this.checkBoxDoNotReadDisabledUsers = new System.Windows.Forms.CheckBox();
            this.radioButtonImportADUsersAndGroups = new System.Windows.Forms.RadioButton();
            this.labelChooseDomains = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxItems.SuspendLayout();
            this.groupBoxListTypes.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageSites.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReading)).BeginInit();
            this.tabPageContent.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBoxFolders.SuspendLayout();
            this.groupBoxAdditionalContent.SuspendLayout();
            this.groupBoxFilterList.SuspendLayout();
            this.tabPageActiveDirectory.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.CacheExpiryTimeSelector)).BeginInit();
            this.groupBoxUsersAndGroups.SuspendLayout();
            this.SuspendLayout();
            this.buttonChooseDomains.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonChooseDomains.Location = new System.Drawing.Point(343, 167);
            this.buttonChooseDomains.Name = "buttonChooseDomains";
            this.buttonChooseDomains.Size = new System.Drawing.Size(113, 23);
            this.buttonChooseDomains.TabIndex = 3;
            this.buttonChooseDomains.Text = "Choose domains...";
            this.buttonChooseDomains.UseVisualStyleBackColor = true;
            this.buttonChooseDomains.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBoxItems
            // 
            this.groupBoxItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxItems.Controls.Add(this.radioButtonHierarchyOnly);
            this.groupBoxItems.Controls.Add(this.radioButtonLatestVersionOnly);
            this.groupBoxItems.Controls.Add(this.radioButtonAllVersions);
            this.groupBoxItems.Location = new System.Drawing.Point(305, 3);
            this.groupBoxItems.Name = "groupBoxItems";
            this.groupBoxItems.Size = new System.Drawing.Size(158, 75);
            this.groupBoxItems.TabIndex = 16;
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
            // 
            // radioButtonLatestVersionOnly
            // 
            this.radioButtonLatestVersionOnly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonLatestVersionOnly.AutoSize = true;
            this.radioButtonLatestVersionOnly.Checked = true;
            this.radioButtonLatestVersionOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonLatestVersionOnly.Location = new System.Drawing.Point(8, 34);
            this.radioButtonLatestVersionOnly.Name = "radioButtonLatestVersionOnly";
            this.radioButtonLatestVersionOnly.Size = new System.Drawing.Size(119, 18);
            this.radioButtonLatestVersionOnly.TabIndex = 2;
            this.radioButtonLatestVersionOnly.TabStop = true;
            this.radioButtonLatestVersionOnly.Text = "Latest version only";
            // 
            // radioButtonAllVersions
            // 
            this.radioButtonAllVersions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonAllVersions.AutoSize = true;
            this.radioButtonAllVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonAllVersions.Location = new System.Drawing.Point(8, 53);
            this.radioButtonAllVersions.Name = "radioButtonAllVersions";
            this.radioButtonAllVersions.Size = new System.Drawing.Size(123, 18);
            this.radioButtonAllVersions.TabIndex = 1;
            this.radioButtonAllVersions.Text = "All versions (slower)";
            // 
            // groupBoxListTypes
            // 
            this.groupBoxListTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxListTypes.Controls.Add(this.radioButtonNoLists);
            this.groupBoxListTypes.Controls.Add(this.radioButtonDocLibs);
            this.groupBoxListTypes.Controls.Add(this.radioButtonAllLibs);
            this.groupBoxListTypes.Location = new System.Drawing.Point(3, 3);
            this.groupBoxListTypes.Name = "groupBoxListTypes";
            this.groupBoxListTypes.Size = new System.Drawing.Size(133, 75);
            this.groupBoxListTypes.TabIndex = 15;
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
            this.radioButtonDocLibs.Location = new System.Drawing.Point(8, 34);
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
            this.radioButtonAllLibs.Location = new System.Drawing.Point(8, 53);
            this.radioButtonAllLibs.Name = "radioButtonAllLibs";
            this.radioButtonAllLibs.Size = new System.Drawing.Size(62, 18);
            this.radioButtonAllLibs.TabIndex = 1;
            this.radioButtonAllLibs.TabStop = true;
            this.radioButtonAllLibs.Text = "All lists";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageSites);
            this.tabControl1.Controls.Add(this.tabPageContent);
            this.tabControl1.Controls.Add(this.tabPageActiveDirectory);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(480, 217);
            this.tabControl1.TabIndex = 15;
            // 
            // tabPageSites
            // 
            this.tabPageSites.Controls.Add(this.labelFilter);
            this.tabPageSites.Controls.Add(this.label2);
            this.tabPageSites.Controls.Add(this.textBoxFilter);
            this.tabPageSites.Controls.Add(this.buttonReverseCheck);
            this.tabPageSites.Controls.Add(this.treeViewServers);
            this.tabPageSites.Controls.Add(this.labelReading);
            this.tabPageSites.Controls.Add(this.pictureBoxReading);
            this.tabPageSites.Location = new System.Drawing.Point(4, 22);
            this.tabPageSites.Name = "tabPageSites";
            this.tabPageSites.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSites.Size = new System.Drawing.Size(472, 191);
            this.tabPageSites.TabIndex = 0;
            this.tabPageSites.Text = "Sites";
            this.tabPageSites.UseVisualStyleBackColor = true;
            // 
            // labelFilter
            // 
            this.labelFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelFilter.AutoSize = true;
            this.labelFilter.Location = new System.Drawing.Point(6, 142);
            this.labelFilter.Name = "labelFilter";
            this.labelFilter.Size = new System.Drawing.Size(30, 13);
            this.labelFilter.TabIndex = 20;
            this.labelFilter.Text = "Find:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(81, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "Site collections:";
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxFilter.Location = new System.Drawing.Point(42, 139);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Size = new System.Drawing.Size(245, 20);
            this.textBoxFilter.TabIndex = 18;
            this.textBoxFilter.TextChanged += new System.EventHandler(this.textBoxFilter_TextChanged);
            // 
            // buttonReverseCheck
            // 
            this.buttonReverseCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonReverseCheck.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonReverseCheck.Location = new System.Drawing.Point(370, 139);
            this.buttonReverseCheck.Name = "buttonReverseCheck";
            this.buttonReverseCheck.Size = new System.Drawing.Size(96, 23);
            this.buttonReverseCheck.TabIndex = 13;
            this.buttonReverseCheck.Text = "Reverse Check";
            this.buttonReverseCheck.Click += new System.EventHandler(this.buttonReverseCheck_Click);
            // 
            // treeViewServers
            // 
            this.treeViewServers.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.treeViewServers.CheckBoxes = true;
            this.treeViewServers.Location = new System.Drawing.Point(6, 25);
            this.treeViewServers.Name = "treeViewServers";
            this.treeViewServers.ShowLines = false;
            this.treeViewServers.Size = new System.Drawing.Size(460, 108);
            this.treeViewServers.TabIndex = 12;
            this.treeViewServers.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewServers_AfterCheck);
            this.treeViewServers.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewServers_NodeMouseDoubleClick);
            // 
            // labelReading
            // 
            this.labelReading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelReading.AutoSize = true;
            this.labelReading.Location = new System.Drawing.Point(39, 167);
            this.labelReading.Name = "labelReading";
            this.labelReading.Size = new System.Drawing.Size(85, 13);
            this.labelReading.TabIndex = 14;
            this.labelReading.Text = "Scanning sites...";
            this.labelReading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBoxReading
            // 
            this.pictureBoxReading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBoxReading.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxReading.Image")));
            this.pictureBoxReading.Location = new System.Drawing.Point(3, 158);
            this.pictureBoxReading.Name = "pictureBoxReading";
            this.pictureBoxReading.Size = new System.Drawing.Size(30, 30);
            this.pictureBoxReading.TabIndex = 15;
            this.pictureBoxReading.TabStop = false;
            // 
            // tabPageContent
            // 
            this.tabPageContent.Controls.Add(this.radioReadAllSubSite);
            this.tabPageContent.Controls.Add(this.radioReadImmediateSite);
            this.tabPageContent.Controls.Add(this.checkBoxReadSubSites);
            this.tabPageContent.Controls.Add(this.tableLayoutPanel1);
            this.tabPageContent.Controls.Add(this.groupBoxAdditionalContent);
            this.tabPageContent.Controls.Add(this.groupBoxFilterList);
            this.tabPageContent.Location = new System.Drawing.Point(4, 22);
            this.tabPageContent.Name = "tabPageContent";
            this.tabPageContent.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageContent.Size = new System.Drawing.Size(472, 191);
            this.tabPageContent.TabIndex = 2;
            this.tabPageContent.Text = "Content";
            this.tabPageContent.UseVisualStyleBackColor = true;
            // 
            // radioReadAllSubSite
            // 
            this.radioReadAllSubSite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.radioReadAllSubSite.Location = new System.Drawing.Point(200, 173);
            this.radioReadAllSubSite.Name = "radioReadAllSubSite";
            this.radioReadAllSubSite.Size = new System.Drawing.Size(36, 17);
            this.radioReadAllSubSite.TabIndex = 22;
            this.radioReadAllSubSite.TabStop = true;
            this.radioReadAllSubSite.Text = "All";
            this.radioReadAllSubSite.UseVisualStyleBackColor = true;
            this.radioReadAllSubSite.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioReadImmediateSite
            // 
            this.radioReadImmediateSite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.radioReadImmediateSite.Location = new System.Drawing.Point(118, 173);
            this.radioReadImmediateSite.Name = "radioReadImmediateSite";
            this.radioReadImmediateSite.Size = new System.Drawing.Size(75, 17);
            this.radioReadImmediateSite.TabIndex = 21;
            this.radioReadImmediateSite.TabStop = true;
            this.radioReadImmediateSite.Text = "Immediate";
            this.radioReadImmediateSite.UseVisualStyleBackColor = true;
            this.radioReadImmediateSite.CheckedChanged += new System.EventHandler(this.radioReadImmediateSite_CheckedChanged);
            // 
            // checkBoxReadSubSites
            // 
            this.checkBoxReadSubSites.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxReadSubSites.AutoSize = true;
            this.checkBoxReadSubSites.Checked = true;
            this.checkBoxReadSubSites.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxReadSubSites.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxReadSubSites.Location = new System.Drawing.Point(10, 173);
            this.checkBoxReadSubSites.Name = "checkBoxReadSubSites";
            this.checkBoxReadSubSites.Size = new System.Drawing.Size(102, 18);
            this.checkBoxReadSubSites.TabIndex = 17;
            this.checkBoxReadSubSites.Text = "&Read sub sites";
            this.checkBoxReadSubSites.Visible = false;
            this.checkBoxReadSubSites.CheckedChanged += new System.EventHandler(this.checkBoxReadSubSites_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel1.Controls.Add(this.groupBoxListTypes, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxFolders, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxItems, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(466, 91);
            this.tableLayoutPanel1.TabIndex = 20;
            // 
            // groupBoxFolders
            // 
            this.groupBoxFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxFolders.Controls.Add(this.radioButtonNoFolder);
            this.groupBoxFolders.Controls.Add(this.radioButtonImmediateChildFolder);
            this.groupBoxFolders.Controls.Add(this.radioButtonReadAllFolders);
            this.groupBoxFolders.Location = new System.Drawing.Point(142, 3);
            this.groupBoxFolders.Name = "groupBoxFolders";
            this.groupBoxFolders.Size = new System.Drawing.Size(157, 75);
            this.groupBoxFolders.TabIndex = 19;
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
            // 
            // radioButtonImmediateChildFolder
            // 
            this.radioButtonImmediateChildFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonImmediateChildFolder.AutoSize = true;
            this.radioButtonImmediateChildFolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonImmediateChildFolder.Location = new System.Drawing.Point(8, 34);
            this.radioButtonImmediateChildFolder.Name = "radioButtonImmediateChildFolder";
            this.radioButtonImmediateChildFolder.Size = new System.Drawing.Size(142, 18);
            this.radioButtonImmediateChildFolder.TabIndex = 2;
            this.radioButtonImmediateChildFolder.Text = "Immediate Child Folders";
            // 
            // radioButtonReadAllFolders
            // 
            this.radioButtonReadAllFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonReadAllFolders.AutoSize = true;
            this.radioButtonReadAllFolders.Checked = true;
            this.radioButtonReadAllFolders.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonReadAllFolders.Location = new System.Drawing.Point(8, 53);
            this.radioButtonReadAllFolders.Name = "radioButtonReadAllFolders";
            this.radioButtonReadAllFolders.Size = new System.Drawing.Size(79, 18);
            this.radioButtonReadAllFolders.TabIndex = 1;
            this.radioButtonReadAllFolders.TabStop = true;
            this.radioButtonReadAllFolders.Text = "All Folders";
            // 
            // groupBoxAdditionalContent
            // 
            this.groupBoxAdditionalContent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAdditionalContent.Controls.Add(this.checkBoxReadNavigation);
            this.groupBoxAdditionalContent.Controls.Add(this.checkBoxReadWebParts);
            this.groupBoxAdditionalContent.Location = new System.Drawing.Point(6, 92);
            this.groupBoxAdditionalContent.Name = "groupBoxAdditionalContent";
            this.groupBoxAdditionalContent.Size = new System.Drawing.Size(460, 58);
            this.groupBoxAdditionalContent.TabIndex = 18;
            this.groupBoxAdditionalContent.TabStop = false;
            this.groupBoxAdditionalContent.Text = "Additional Content";
            // 
            // checkBoxReadNavigation
            // 
            this.checkBoxReadNavigation.AutoSize = true;
            this.checkBoxReadNavigation.Location = new System.Drawing.Point(8, 38);
            this.checkBoxReadNavigation.Name = "checkBoxReadNavigation";
            this.checkBoxReadNavigation.Size = new System.Drawing.Size(349, 17);
            this.checkBoxReadNavigation.TabIndex = 17;
            this.checkBoxReadNavigation.Text = "Read Navigation information (Top navigation bar and Quick Launch)";
            this.checkBoxReadNavigation.UseVisualStyleBackColor = true;
            // 
            // checkBoxReadWebParts
            // 
            this.checkBoxReadWebParts.AutoSize = true;
            this.checkBoxReadWebParts.Checked = true;
            this.checkBoxReadWebParts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxReadWebParts.Location = new System.Drawing.Point(8, 17);
            this.checkBoxReadWebParts.Name = "checkBoxReadWebParts";
            this.checkBoxReadWebParts.Size = new System.Drawing.Size(157, 17);
            this.checkBoxReadWebParts.TabIndex = 17;
            this.checkBoxReadWebParts.Text = "Read WebParts from pages";
            this.checkBoxReadWebParts.UseVisualStyleBackColor = true;
            // 
            // groupBoxFilterList
            // 
            this.groupBoxFilterList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.groupBoxFilterList.Controls.Add(this.labelFilterList);
            this.groupBoxFilterList.Controls.Add(this.richTextBoxFilterList);
            this.groupBoxFilterList.Location = new System.Drawing.Point(6, 153);
            this.groupBoxFilterList.Name = "groupBoxFilterList";
            this.groupBoxFilterList.Size = new System.Drawing.Size(460, 176);
            this.groupBoxFilterList.TabIndex = 18;
            this.groupBoxFilterList.TabStop = false;
            this.groupBoxFilterList.Text = "Filter By List";
            // 
            // labelFilterList
            // 
            this.labelFilterList.AutoSize = true;
            this.labelFilterList.Location = new System.Drawing.Point(8, 13);
            this.labelFilterList.Name = "labelFilterList";
            this.labelFilterList.Size = new System.Drawing.Size(177, 13);
            this.labelFilterList.TabIndex = 14;
            this.labelFilterList.Text = "Use comma(,) to seperate list names";
            this.labelFilterList.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // richTextBoxFilterList
            // 
            this.richTextBoxFilterList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxFilterList.Location = new System.Drawing.Point(8, 32);
            this.richTextBoxFilterList.Name = "richTextBoxFilterList";
            this.richTextBoxFilterList.Size = new System.Drawing.Size(450, 138);
            this.richTextBoxFilterList.TabIndex = 15;
            this.richTextBoxFilterList.Text = "";
            // 
            // tabPageActiveDirectory
            // 
            this.tabPageActiveDirectory.Controls.Add(this.viewCurrentlySelecedDomains);
            this.tabPageActiveDirectory.Controls.Add(this.CacheExpiryTimeSelector);
            this.tabPageActiveDirectory.Controls.Add(this.lblCacheExpiryTime);
            this.tabPageActiveDirectory.Controls.Add(this.groupBoxUsersAndGroups);
            this.tabPageActiveDirectory.Controls.Add(this.buttonChooseDomains);
            this.tabPageActiveDirectory.Controls.Add(this.labelChooseDomains);
            this.tabPageActiveDirectory.Location = new System.Drawing.Point(4, 22);
            this.tabPageActiveDirectory.Name = "tabPageActiveDirectory";
            this.tabPageActiveDirectory.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageActiveDirectory.Size = new System.Drawing.Size(472, 191);
            this.tabPageActiveDirectory.TabIndex = 1;
            this.tabPageActiveDirectory.Text = "Active Directory";
            this.tabPageActiveDirectory.UseVisualStyleBackColor = true;
            // 
            // viewCurrentlySelecedDomains
            // 
            this.viewCurrentlySelecedDomains.AutoSize = true;
            this.viewCurrentlySelecedDomains.Location = new System.Drawing.Point(9, 200);
            this.viewCurrentlySelecedDomains.Name = "viewCurrentlySelecedDomains";
            this.viewCurrentlySelecedDomains.Size = new System.Drawing.Size(163, 13);
            this.viewCurrentlySelecedDomains.TabIndex = 16;
            this.viewCurrentlySelecedDomains.TabStop = true;
            this.viewCurrentlySelecedDomains.Text = "View Currently Selected Domains";
            this.viewCurrentlySelecedDomains.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.viewCurrentlySelecedDomains_LinkClicked);
            // 
            // CacheExpiryTimeSelector
            // 
            this.CacheExpiryTimeSelector.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.CacheExpiryTimeSelector.Location = new System.Drawing.Point(240, 130);
            this.CacheExpiryTimeSelector.Maximum = new decimal(new int[] { 365, 0, 0, 0 });
            this.CacheExpiryTimeSelector.Name = "CacheExpiryTimeSelector";
            this.CacheExpiryTimeSelector.Size = new System.Drawing.Size(36, 20);
            this.CacheExpiryTimeSelector.TabIndex = 15;
            this.CacheExpiryTimeSelector.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.CacheExpiryTimeSelector.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // lblCacheExpiryTime
            // 
            this.lblCacheExpiryTime.Location = new System.Drawing.Point(9, 132);
            this.lblCacheExpiryTime.Name = "lblCacheExpiryTime";
            this.lblCacheExpiryTime.Size = new System.Drawing.Size(225, 20);
            this.lblCacheExpiryTime.TabIndex = 14;
            this.lblCacheExpiryTime.Text = "Active Directory cache expiry time (in days)";
            // 
            // groupBoxUsersAndGroups
            // 
            this.groupBoxUsersAndGroups.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxUsersAndGroups.Controls.Add(this.radioButtonReadADUsersAndGroups);
            this.groupBoxUsersAndGroups.Controls.Add(this.buttonBrowseUsersAndGroupsXML);
            this.groupBoxUsersAndGroups.Controls.Add(this.textBoxUsersAndGroupsXMLFileLocation);
            this.groupBoxUsersAndGroups.Controls.Add(this.radioButtonDoNotReadUsersAndGroups);
            this.groupBoxUsersAndGroups.Controls.Add(this.checkBoxDoNotReadDisabledUsers);
            this.groupBoxUsersAndGroups.Controls.Add(this.radioButtonImportADUsersAndGroups);
            this.groupBoxUsersAndGroups.Location = new System.Drawing.Point(6, 6);
            this.groupBoxUsersAndGroups.Name = "groupBoxUsersAndGroups";
            this.groupBoxUsersAndGroups.Size = new System.Drawing.Size(460, 114);
            this.groupBoxUsersAndGroups.TabIndex = 12;
            this.groupBoxUsersAndGroups.TabStop = false;
            this.groupBoxUsersAndGroups.Text = "Users and Groups";
            // 
            // radioButtonReadADUsersAndGroups
            // 
            this.radioButtonReadADUsersAndGroups.AutoSize = true;
            this.radioButtonReadADUsersAndGroups.Location = new System.Drawing.Point(6, 19);
            this.radioButtonReadADUsersAndGroups.Name = "radioButtonReadADUsersAndGroups";
            this.radioButtonReadADUsersAndGroups.Size = new System.Drawing.Size(236, 17);
            this.radioButtonReadADUsersAndGroups.TabIndex = 7;
            this.radioButtonReadADUsersAndGroups.TabStop = true;
            this.radioButtonReadADUsersAndGroups.Text = "Read users and groups from Active Directory";
            this.radioButtonReadADUsersAndGroups.UseVisualStyleBackColor = true;
            this.radioButtonReadADUsersAndGroups.CheckedChanged += new System.EventHandler(this.radioButtonReadADUsersAndGroups_CheckedChanged);
            // 
            // buttonBrowseUsersAndGroupsXML
            // 
            this.buttonBrowseUsersAndGroupsXML.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowseUsersAndGroupsXML.Location = new System.Drawing.Point(385, 60);
            this.buttonBrowseUsersAndGroupsXML.Name = "buttonBrowseUsersAndGroupsXML";
            this.buttonBrowseUsersAndGroupsXML.Size = new System.Drawing.Size(69, 23);
            this.buttonBrowseUsersAndGroupsXML.TabIndex = 10;
            this.buttonBrowseUsersAndGroupsXML.Text = "Browse...";
            this.buttonBrowseUsersAndGroupsXML.UseVisualStyleBackColor = true;
            this.buttonBrowseUsersAndGroupsXML.Click += new System.EventHandler(this.buttonBrowseUsersAndGroupsXML_Click);
            // 
            // textBoxUsersAndGroupsXMLFileLocation
            // 
            this.textBoxUsersAndGroupsXMLFileLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxUsersAndGroupsXMLFileLocation.Location = new System.Drawing.Point(196, 61);
            this.textBoxUsersAndGroupsXMLFileLocation.Name = "textBoxUsersAndGroupsXMLFileLocation";
            this.textBoxUsersAndGroupsXMLFileLocation.Size = new System.Drawing.Size(184, 20);
            this.textBoxUsersAndGroupsXMLFileLocation.TabIndex = 9;
            // 
            // radioButtonDoNotReadUsersAndGroups
            // 
            this.radioButtonDoNotReadUsersAndGroups.AutoSize = true;
            this.radioButtonDoNotReadUsersAndGroups.Location = new System.Drawing.Point(6, 87);
            this.radioButtonDoNotReadUsersAndGroups.Name = "radioButtonDoNotReadUsersAndGroups";
            this.radioButtonDoNotReadUsersAndGroups.Size = new System.Drawing.Size(165, 17);
            this.radioButtonDoNotReadUsersAndGroups.TabIndex = 11;
            this.radioButtonDoNotReadUsersAndGroups.TabStop = true;
            this.radioButtonDoNotReadUsersAndGroups.Text = "Do not read users and groups";
            this.radioButtonDoNotReadUsersAndGroups.UseVisualStyleBackColor = true;
            this.radioButtonDoNotReadUsersAndGroups.CheckedChanged += new System.EventHandler(this.radioButtonDoNotReadUsersAndGroups_CheckedChanged);
            // 
            // checkBoxDoNotReadDisabledUsers
            // 
            this.checkBoxDoNotReadDisabledUsers.AutoSize = true;
            this.checkBoxDoNotReadDisabledUsers.Location = new System.Drawing.Point(25, 40);
            this.checkBoxDoNotReadDisabledUsers.Name = "checkBoxDoNotReadDisabledUsers";
            this.checkBoxDoNotReadDisabledUsers.Size = new System.Drawing.Size(151, 17);
            this.checkBoxDoNotReadDisabledUsers.TabIndex = 5;
            this.checkBoxDoNotReadDisabledUsers.Text = "Do not load disabled users";
            this.checkBoxDoNotReadDisabledUsers.UseVisualStyleBackColor = true;
            // 
            // radioButtonImportADUsersAndGroups
            // 
            this.radioButtonImportADUsersAndGroups.AutoSize = true;
            this.radioButtonImportADUsersAndGroups.Location = new System.Drawing.Point(6, 63);
            this.radioButtonImportADUsersAndGroups.Name = "radioButtonImportADUsersAndGroups";
            this.radioButtonImportADUsersAndGroups.Size = new System.Drawing.Size(186, 17);
            this.radioButtonImportADUsersAndGroups.TabIndex = 8;
            this.radioButtonImportADUsersAndGroups.TabStop = true;
            this.radioButtonImportADUsersAndGroups.Text = "Import users and groups from XML";
            this.radioButtonImportADUsersAndGroups.UseVisualStyleBackColor = true;
            this.radioButtonImportADUsersAndGroups.CheckedChanged += new System.EventHandler(this.radioButtonImportADUsersAndGroups_CheckedChanged);
            // 
            // labelChooseDomains
            // 
            this.labelChooseDomains.Location = new System.Drawing.Point(9, 163);
            this.labelChooseDomains.Name = "labelChooseDomains";
            this.labelChooseDomains.Size = new System.Drawing.Size(328, 37);
            this.labelChooseDomains.TabIndex = 4;
            this.labelChooseDomains.Text = "Choose the Active Directory domains and Membership Providers from which to retriev" +
                "e the users and groups in Deployer.";
            // 
            // toolTip1
            // 
            this.toolTip1.Popup += new System.Windows.Forms.PopupEventHandler(this.toolTip1_Popup);
            // 
            // ConnectionWizardPanelChooseRoots
            // 
            this.ClientSize = new System.Drawing.Size(480, 217);
            this.Controls.Add(this.tabControl1);
            this.Name = "ConnectionWizardPanelChooseRoots";
            this.groupBoxItems.ResumeLayout(false);
            this.groupBoxItems.PerformLayout();
            this.groupBoxListTypes.ResumeLayout(false);
            this.groupBoxListTypes.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPageSites.ResumeLayout(false);
            this.tabPageSites.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxReading)).EndInit();
            this.tabPageContent.ResumeLayout(false);
            this.tabPageContent.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBoxFolders.ResumeLayout(false);
            this.groupBoxFolders.PerformLayout();
            this.groupBoxAdditionalContent.ResumeLayout(false);
            this.groupBoxAdditionalContent.PerformLayout();
            this.groupBoxFilterList.ResumeLayout(false);
            this.groupBoxFilterList.PerformLayout();
            this.tabPageActiveDirectory.ResumeLayout(false);
            this.tabPageActiveDirectory.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.CacheExpiryTimeSelector)).EndInit();
            this.groupBoxUsersAndGroups.ResumeLayout(false);
            this.groupBoxUsersAndGroups.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion


		/// <summary>
		/// Each programmatic toggle raises AfterCheck. For a site node, that handler only runs the
		/// roll-up and UpdateCheckBoxes. Example: sites A checked and B unchecked become A
		/// unchecked and B checked, and their web application keeps its state because the set is
		/// still mixed.
		/// </summary>
		private void buttonReverseCheck_Click(object sender, System.EventArgs e)
		{
			// Painting is frozen while many nodes toggle, and each toggle raises AfterCheck.
			// Parents are recomputed once at the end.
			Talnelio.Common.Windows.Utils.FreezePainting(treeViewServers, true);
			foreach (TreeNode node in treeViewServers.Nodes)
			{
				// A web application with no visible sites is toggled itself. Otherwise only its
				// sites are toggled, and the parent is derived from them afterwards.
				if (node.Nodes.Count == 0)
					node.Checked = !node.Checked;
				else
				{
					foreach (TreeNode child in node.Nodes)
						child.Checked = !child.Checked;
				}
			}
			// Painting resumes before the final roll-up, so the parent check boxes redraw with
			// their recomputed state.
			Talnelio.Common.Windows.Utils.FreezePainting(treeViewServers, false);
			SetCheckedVserversAccordingToCheckedSites();
		}

		private void treeViewServers_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Setting Checked on child nodes below raises AfterCheck again for each child. The
			// flag stops that re-entry, so parent and child updates do not cascade.
			if (_forceCheck)
				return;
			// Only a top-level web application node pushes its state down to its sites. A site
			// node is left alone here and only affects its parent through the roll-up below.
			_forceCheck = true;
			// If an VS has been checked, check it's children as well
			if (e.Node.Parent == null)
			{
				// Example: checking a web application with three sites sets all three. Each of
				// those writes raises AfterCheck, which returns at once because _forceCheck is
				// true.
				foreach (object node in e.Node.Nodes)
					((TreeNode)node).Checked = e.Node.Checked;
			}
			_forceCheck = false;
			// Check web applications based on their children
			SetCheckedVserversAccordingToCheckedSites();
			// Re-enables or disables the content groups from the new count of checked sites.
			UpdateCheckBoxes();
		}

		/// <summary>
		/// The sub-sites check box has its own flag, so it can be enabled apart from the tree;
		/// InvokableSetRootSites passes true for both.
		/// </summary>
		public void EnableRootSiteSelectionControls(bool enableControls, bool enableReadSubSites)
		{
			treeViewServers.Enabled = enableControls;
			buttonReverseCheck.Enabled = enableControls;
			checkBoxReadSubSites.Enabled = enableReadSubSites;
            textBoxFilter.Enabled = enableControls;
		}

		/// <summary>
		/// A web application becomes checked when all of its sites are checked, and unchecked when
		/// none are. With a mix, its current state is kept. A web application with no child nodes,
		/// for example one whose sites are all hidden by the find filter, is never changed here.
		/// _forceCheck is held so these writes do not trigger the cascade in AfterCheck.
		/// </summary>
		private void SetCheckedVserversAccordingToCheckedSites()
		{
			_forceCheck = true;
			foreach (TreeNode vsNode in treeViewServers.Nodes)
			{
				bool atLeastOneIsChecked = false;
				bool atLeastOneIsNotChecked = false;
				foreach (object n in vsNode.Nodes)
				{
					if (((TreeNode)n).Checked)
						atLeastOneIsChecked = true;
					else
						atLeastOneIsNotChecked = true;
				}
				if (atLeastOneIsChecked || atLeastOneIsNotChecked)
				{
					if (!atLeastOneIsNotChecked)  // all sites are checked
						vsNode.Checked = true;
					else if (!atLeastOneIsChecked) // no site is checked
						vsNode.Checked = false;
				}
			}
			_forceCheck = false;
		}

		/// <summary>
		/// May be called from a worker thread, so all UI work is marshalled through Invoke. A null
		/// argument means reading has started and the tree is reset. A non-null argument is stored
		/// first so the invoked method can read it.
		/// </summary>
		public void SetRootSites(IDictionary vsToRootSites)
		{
			// Control.Invoke blocks the calling thread until the delegate has run on the UI
			// thread, so the tree is updated when SetRootSites returns.
			if (vsToRootSites == null)
				this.Invoke((MethodInvoker)InvokableStartReadingRootSites);
			else
			{
				// Written on the calling thread before Invoke, so the UI-thread method sees the
				// new map.
				_vsToRootSites = vsToRootSites;
				this.Invoke((MethodInvoker)InvokableSetRootSites);
			}
		}

		/// <summary>
		/// Clears the tree and the node-to-site map together, so SelectedRootSites never sees nodes
		/// from an earlier scan.
		/// </summary>
		private void InvokableStartReadingRootSites()
		{
			labelReading.Text = "Scanning sites...";
			labelReading.Visible = true;
			pictureBoxReading.Visible = true;
			// The sub-site controls stay hidden during the scan and are shown again by
			// InvokableSetRootSites.
			checkBoxReadSubSites.Visible = false;
			treeViewServers.Nodes.Clear();
            _siteNodeToSite.Clear();
            // The find box and Reverse Check stay disabled until EnableRootSiteSelectionControls
            // runs after the sites are loaded.
            textBoxFilter.Enabled = false;
            buttonReverseCheck.Enabled = false;
            radioReadAllSubSite.Visible = false;
            radioReadImmediateSite.Visible = false;
		}

		/// <summary>
		/// Maps each site node, by reference, to its Site. It is used for the sort keys during
		/// insertion and by SelectedRootSites, and it is cleared together with the tree.
		/// </summary>
		private readonly Dictionary<TreeNode, Site> _siteNodeToSite= new Dictionary<TreeNode, Site>();

		/// <summary>
		/// Runs on the UI thread through SetRootSites and reads _vsToRootSites. It appends one
		/// top-level node per virtual server with its sites inserted in sorted order; clearing
		/// happens only in the null call.
		/// </summary>
		private void InvokableSetRootSites()
		{
			labelReading.Visible = false;
			pictureBoxReading.Visible = false;
			checkBoxReadSubSites.Visible = true;
            radioReadAllSubSite.Visible = true;
            radioReadImmediateSite.Visible = true;
            // The sub-site radio buttons are aligned vertically with the sub-sites check box, 2
            // pixels lower, because they are positioned at run time.
            radioReadImmediateSite.Top = checkBoxReadSubSites.Location.Y+2;
            radioReadAllSubSite.Top = checkBoxReadSubSites.Location.Y+2;
			foreach (VirtualServer vs in _vsToRootSites.Keys)
			{
				// The virtual-server icon index is looked up once per server. The same variable is
				// then reused for each site's icon.
				int vsImageIcon = _visualManager.GetImageListIcon(typeof(SPS2003VirtualServer));
                TreeNode vsNode = new TreeNode(vs.Name, vsImageIcon, vsImageIcon);
				treeViewServers.Nodes.Add(vsNode);
                var sites = (IEnumerable)_vsToRootSites[vs];
                // Materialised once into an array so its Length can be used for the pre-check rule
                // and the sequence is enumerated only one time.
                var enumerableSites = sites as object[] ?? sites.Cast<object>().ToArray();
                foreach (Site site in enumerableSites)
				{
				    // The first match wins: an Area or portal area gets the home-area icon
				    // whatever the store title is. Otherwise two title substring checks pick the
				    // icon, and any other site gets the root-site icon.
				    var title = _visualManager.InfoStore.Title;
				    Type type;
                    if (site is Area || site.IsSPS2003PortalArea)
				        type = typeof(SPS2003HomeArea);
				    else if (title.Contains("OneDrive"))
				        type = typeof(SPSOneDriveInfoStore);
				    else if (title.Contains("Teams"))
				        type = typeof(SPSMicrosoftTeamsInfoStore);
				    else
				        type = typeof(SPS2003RootWss);
                    vsImageIcon = _visualManager.GetImageListIcon(type);
					TreeNode siteNode = new TreeNode(site.Name + " (" + site.Url + ")", vsImageIcon, vsImageIcon);
				    // Without the migration API, the node keeps the TreeNode default of unchecked.
				    if (_reader.InfoStore.IsSpoMigrationApiSupported)
				    {
				        // With the migration API, a site is pre-checked only when its web
				        // application has at most one site. A lone site is therefore selected by
				        // default, and larger lists start unchecked.
				        siteNode.Checked = enumerableSites.Length <= 1;
				    }
					// Sort key: a leading "1" puts home areas and portal areas before every other
					// site ("2"), and the node text orders sites alphabetically within each group.
					// For example, "1Portal (…)" sorts before "2Alpha (…)".
					string siteNodeTextToCompare = ((type == typeof(SPS2003HomeArea) ? "1" : "2") + siteNode.Text);
					// Example: with existing keys "1Home" and "2Beta", the new key "2Alpha" passes
					// "1Home" (index becomes 1) and stops at "2Beta", so it is inserted at 1.
					// string.CompareTo uses a culture-sensitive comparison.
					int index = 0;
					// Finds the first existing child whose key is greater than or equal to the new
					// key, so each insert keeps the children sorted. Children with no entry in
					// _siteNodeToSite are skipped and do not move the index.
					for (int i = 0; i < vsNode.Nodes.Count; ++i)
					{
						TreeNode node = vsNode.Nodes[i];

						if (_siteNodeToSite.TryGetValue(node, out Site s))
						{
							// This uses the same Area or portal-area rule that chose the home-area
							// type above, so old and new keys are built the same way.
							string nodeTextToCompare = ((s is Area || s.IsSPS2003PortalArea ) ? "1" : "2") + node.Text;
							if (nodeTextToCompare.CompareTo(siteNodeTextToCompare) >= 0)
								break;
							index++;
						}
					}
					// The map entry is added after the insert, so the loop above never compares
					// the new node against itself.
					vsNode.Nodes.Insert(index, siteNode);
                    _siteNodeToSite[siteNode] = site;
				}
			}
            // Snapshot of every site node and its parent after sorting. The find box rebuilds the
            // tree from this snapshot, so nodes hidden by a filter are not lost.
            _nodesCache = new List<TreeNode>();
            _nodeToParent = new Dictionary<TreeNode, TreeNode>();
            // Only the two tree levels are captured, and the snapshot is rebuilt on every load.
            foreach (TreeNode each in treeViewServers.Nodes)
            {
                foreach (TreeNode node in each.Nodes)
                {
                    _nodesCache.Add(node);
                    // A TreeNode belongs to one parent at a time, so Add never meets a duplicate
                    // key here.
                    _nodeToParent.Add(node, each); 
                }
            }
            // For file-system sources, the Active Directory tab is shown only when the configured
            // domain name separator contains "//". Otherwise it is removed. It is added back only
            // if it is missing, so it is never added twice.
            if (_visualManager.InfoStore.Location == InfoStoreLocation.FileSystem)
            {
                // The cast below is made only for these two file-system store types.
                if (_reader.InfoStore.InfoStoreType == InfoStoreType.SPS2003FileSystem || _reader.InfoStore.InfoStoreType == InfoStoreType.MsDriveFileSystem)
                {
                    // For MsDriveFileSystem, this can add back the tab that SetADTabControls
                    // removed during construction.
                    if (((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration._sps2003NetworkConfiguration.DomainNameSeparator.Contains("//"))
                    {
                        if (!tabControl1.Controls.Contains(tabPageActiveDirectory))
                            tabControl1.Controls.Add(tabPageActiveDirectory);
                    }
                    else
                    {
                        tabControl1.Controls.Remove(tabPageActiveDirectory);
                    }
                }
            }
            // Re-enables the tree, Reverse Check, the find box and the sub-sites check box that
            // the start of the scan had disabled.
            EnableRootSiteSelectionControls(true, true);
		}

        /// <summary>
        /// null means all list templates, an empty array means no lists, and {1} is the value
        /// returned for "Libraries Only".
        /// </summary>
        public int[] ListTemplateIds
		{
			get
			{
                if (radioButtonAllLibs.Checked)
                {
                    return null;
                }
                else if (radioButtonNoLists.Checked)
                {
                    return Talnelio.Common.Collection.EmptyArray<int>.Instance;
                }
                else
                {
                    return new int[]{1};
                }
			}
		}

        public bool ReadAllDocumentVersions
        {
            get
            {
                return this.radioButtonAllVersions.Checked;
            }
        }

        /// <summary>
        /// True when "No items (faster)" is chosen in the item-versions group.
        /// </summary>
        public bool ReadHierarchyOnly
        {
            get
            {
                return this.radioButtonHierarchyOnly.Checked;
            }
        }

        public bool ReadAllFolders
        {
            get
            {
                return this.radioButtonReadAllFolders.Checked;
            }
        }
        public bool ReadImmediateChildFolder
        {
            get
            {
                return this.radioButtonImmediateChildFolder.Checked;
            }
        }

        public bool ReadNoFolders
        {
            get
            {
                return this.radioButtonNoFolder.Checked;
            }
        }


        /// <summary>
        /// Reads the check box even while it is hidden during a scan; its value comes from the
        /// saved option set in SetSitesTab.
        /// </summary>
        public bool ReadSubSites
        {
            get
            {
                return this.checkBoxReadSubSites.Checked;
            }
        }

        public bool ReadImmediateSubsite
        {
            get
            {
                return this.radioReadImmediateSite.Checked;
            }
        }

        public bool ReadAllSubsite
        {
            get
            {
                return this.radioReadAllSubSite.Checked;
            }
        }

        /// <summary>
        /// Returns the raw text; the comma-separated list names are not split here.
        /// </summary>
        public string ListFilterText
        {
            get
            {
                return this.richTextBoxFilterList.Text;
            }
        }

        /// <summary>
        /// Counts the checked site nodes under every web application. When the migration API is
        /// supported, 1 is always returned regardless of what is checked, which keeps the content
        /// groups enabled.
        /// </summary>
        public int NumberOfSelectedRootSites
		{
			// Sites hidden by the find box are detached from the tree, so a checked but hidden
			// site is not counted.
			get
			{
				// Return the number of sites that had been checked
				int rootSitesChecked = 0;
				foreach (TreeNode vsNode in treeViewServers.Nodes)
				{
					foreach (TreeNode siteNode in vsNode.Nodes)
					{
						if (siteNode.Checked)
							++rootSitesChecked;
					}
				}
				if (_reader.InfoStore.IsSpoMigrationApiSupported)
				{
				    return 1;
				}
				return rootSitesChecked;
			}
		}

		/// <summary>
		/// Any state other than None or Libraries Only, including "All lists", maps to
		/// ReadLists.All.
		/// </summary>
		public ReadLists ReadLists
		{
			get
			{
                if (this.radioButtonNoLists.Checked)
                {
                    return ReadLists.None;
                }
                else if (this.radioButtonDocLibs.Checked)
				{
					return ReadLists.Libraries;
				}
				else
				{
					return ReadLists.All;
				}
			}
		}

        public bool ReadADUsersAndGroups
        {
            get
            {
                return radioButtonReadADUsersAndGroups.Checked;
            }
        }

        public bool ImportUsersAndGroups
        {
            get
            {
                return radioButtonImportADUsersAndGroups.Checked;
            }
        }

        public bool DoNotReadUsersAndGroups
        {
            get
            {
                return radioButtonDoNotReadUsersAndGroups.Checked;
            }
        }

        public string UsersAndGroupsXmlFilePath
        {
            get
            {
                return textBoxUsersAndGroupsXMLFileLocation.Text;
            }
        }

        public bool DoNotReadDisabledUsers
        {
            get
            {
                return checkBoxDoNotReadDisabledUsers.Checked;
            }
        }

        /// <summary>
        /// Counts checked top-level nodes only. A web application with mixed sites keeps its last
        /// state, so it can be counted without every one of its sites being checked.
        /// </summary>
        public int SelectedWebApplicationCount
		{
			get
			{
				int webAppsChecked = 0;
				foreach (TreeNode vsNode in treeViewServers.Nodes)
				{
					if (vsNode.Checked)
						++webAppsChecked;
				}
				return webAppsChecked;
			}
		}

		/// <summary>
		/// Only checked nodes that map to a non-null Site are returned. A checked web application
		/// with no visible site nodes contributes nothing.
		/// </summary>
		public SiteCollection SelectedRootSites
		{
			get
			{
				// Return a list of Sites that had been selected by the user
				SiteCollection list = new SiteCollection();
				foreach (TreeNode vsNode in treeViewServers.Nodes)
				{
					foreach (TreeNode siteNode in vsNode.Nodes)
					{
						if (siteNode.Checked)
						{
							if (_siteNodeToSite.TryGetValue(siteNode, out Site site) && site != null)
								list.Add(site);
						}
					}
				}
				return list;
			}
        }

        /// <summary>
        /// Writes to _threadRunning are posted to the UI thread with BeginInvoke, so a setter
        /// called from a worker returns before the value changes.
        /// </summary>
        private void SetRunningThread(bool value)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action<bool>(SetRunningThread), new object[] { value });
            }
            else
                _threadRunning = value;
        }
        public bool ThreadRunning
        {
            // The getter reads the field directly, so a value posted from a worker may not be
            // visible yet.
            get { return _threadRunning; }
            set { SetRunningThread(value); }
        }

        public int CacheExpiryTime
        {
            get
            {
                // The selector's range is 0 to 365 days, so the cast never loses whole days.
                // Setting a value outside that range throws from NumericUpDown.
                return (int)CacheExpiryTimeSelector.Value;
            }
            set
            {
                CacheExpiryTimeSelector.Value = value;
            }
        }

        public string[] DomainsToRead
        {
            get
            {
                // Builds a new array each call, keeping order; for example, two ADData entries
                // give their two Name values. It returns null until the chooser has returned OK.
                if (_domainsToRead != null)
                {
                    string[] domainsToRead = new string[_domainsToRead.Length];
                    for (int count = 0; count < domainsToRead.Length; count++)
                        domainsToRead[count] = _domainsToRead[count].Name;
                    return domainsToRead;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Stored domain data is decrypted, Base64-decoded and binary-deserialised back into tree
        /// nodes. An empty option gives null, and any failure is logged and also gives null.
        /// </summary>
        TreeNode[] _previouslyReadDomains
        {
            get
            {
                try
                {
                    if (Options.OptionPreviouslyReadDomainInfo == String.Empty)
                        return null;

                    // If the deserialised object is not an IEnumerable<TreeNode>, "as" yields null
                    // and ToArray throws. The outer catch then logs the error and returns null.
                    TreeNode[] domains = (Talnelio.Common.Utils.DeserializeBinary(Convert.FromBase64String(Talnelio.Common.Utils.Decrypt(Options.OptionPreviouslyReadDomainInfo))) as System.Collections.Generic.IEnumerable<TreeNode>)
                        .ToArray();

                    // RemoveCache is cleared on every restored domain. A node whose Tag is not a
                    // TrustedDomainInfo is skipped silently.
                    foreach (TreeNode node in domains)
                    {
                        try
                        {
                            (node.Tag as TrustedDomainInfo).RemoveCache = false;
                        }
                        catch
                        {
                        } //if curropted node
                    }

                    return domains;
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERROR, this, "Failed reading previously saved domain information", ex);
                    return null;
                }
            }
        }

        TreeNode[] PreviouslySelectedDomains
        {
            get
            {
                try
                {
                    // Each access to _previouslyReadDomains deserialises the stored data again.
                    // Only the nodes that were checked are returned, and any failure gives null.
                    if (_previouslyReadDomains == null)
                        return null;

                    return _previouslyReadDomains.ToList().Where(treeNode => treeNode.Checked).ToArray();
                }
                catch
                {
                    return null;
                }
                }
        }

        /// <summary>
        /// Null until the chooser returns OK or saved domain data is read; ToolTipText checks for
        /// null.
        /// </summary>
        public List<TrustedDomainInfo> DomainNameList { get; private set; }

        /// <summary>
        /// Returns the field itself, so callers share the same array.
        /// </summary>
        public string[] MembershipProvidersToRead
        {
            get { return _membershipProvidersToRead; }
        }

        /// <summary>
        /// Same marshalling as SetRunningThread: off the UI thread, the label text is updated later
        /// through BeginInvoke.
        /// </summary>
        private void SetReadingText(string value)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetReadingText), new object[] { value });
            }
            else
                labelReading.Text = value;
        }

        public string ReadingText
        {
            get { return labelReading.Text; }
            set { SetReadingText(value); }
        }

        public bool ReadWebParts
        {
            get { return checkBoxReadWebParts.Checked;}
        }

        public bool ReadNavigation
        {
            get { return checkBoxReadNavigation.Checked;}
        }

        /// <summary>
        /// Domain names come first, one per line, followed by provider names. When DomainNameList
        /// is set, a trailing newline always separates the two parts.
        /// </summary>
        public string ToolTipText
        {
            // Example: domains "A" and "B" with provider "P" give "A\nB\nP". An empty domain list
            // with no providers gives "\n".
            get
            {
                string retValue = "";
                if(DomainNameList!=null)
                retValue = string.Join("\n", DomainNameList.Select(x => x.DomainName))+"\n";
                if (MembershipProvidersToRead != null)
                    retValue += string.Join("\n", MembershipProvidersToRead);
                return retValue;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Credentials are set on the static ADData before the chooser opens. The new selection
            // is kept only when the dialog returns OK, and Cancel leaves the previous choice
            // intact.
            ADData.NetCredentials = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration.TargetCredentials;
            // Passed to the chooser together with the current selection.
            string serverDomainName = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration.SPSServerDomainName;

            // The chooser receives the current domains and providers plus a fresh deserialisation
            // of the saved domain nodes; the using block disposes the form after the dialog
            // closes.
            using (DomainChooserForm frm = new DomainChooserForm(_domainsToRead, _membershipProvidersToRead, serverDomainName, _reader, _previouslyReadDomains))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    _domainsToRead = frm.DomainsToRead;
                    _membershipProvidersToRead = frm.MembershipProvidersToRead;
                    DomainNameList = frm.DomainList;
                }
            }
        }

        /// <summary>
        /// Recomputes which groups are enabled. Content groups need at least one selected site,
        /// items and folders also need lists to be read, and the list filter only applies when
        /// "None" is chosen.
        /// </summary>
        private void UpdateCheckBoxes()
        {
            groupBoxListTypes.Enabled = (this.NumberOfSelectedRootSites > 0);
            groupBoxAdditionalContent.Enabled = (this.NumberOfSelectedRootSites > 0);
            groupBoxItems.Enabled = (this.NumberOfSelectedRootSites > 0 && !radioButtonNoLists.Checked);
            groupBoxFolders.Enabled = (this.NumberOfSelectedRootSites > 0 && !radioButtonNoLists.Checked);
            groupBoxFilterList.Enabled = (this.NumberOfSelectedRootSites > 0 && radioButtonNoLists.Checked);

        }

        /// <summary>
        /// Choosing "None" forces "no folders" and "no items" and enables the list filter. The item
        /// and folder groups stay enabled only while the list-type group is enabled.
        /// </summary>
        private void radioButtonNoLists_CheckedChanged(object sender, System.EventArgs e)
        {
            // CheckedChanged fires both when None becomes checked and when it is cleared. These
            // lines therefore also run when the user moves from None to another list type, leaving
            // "None (faster)" and "No items" checked.
            groupBoxItems.Enabled = !radioButtonNoLists.Checked && groupBoxListTypes.Enabled;
            groupBoxFolders.Enabled = !radioButtonNoLists.Checked && groupBoxListTypes.Enabled;
            radioButtonNoFolder.Checked = true;
            radioButtonHierarchyOnly.Checked = true;
            groupBoxFilterList.Enabled = radioButtonNoLists.Checked;
        }

        private void radioButtonLibrariesOnly_CheckedChanged(object sender, System.EventArgs e)
        {
            this.richTextBoxFilterList.Text = string.Empty;
        }

        private void radioButtonAllLists_CheckedChanged(object sender, System.EventArgs e)
        {
            this.richTextBoxFilterList.Text = string.Empty;
        }

        private void textBoxFilter_TextChanged(object sender, EventArgs e)
        {
            // Empties every web application and then re-adds only the cached site nodes whose text
            // contains the filter, ignoring case. Re-adding from _nodesCache keeps the sorted
            // order and keeps each node's checked state. An empty filter restores every node.
            foreach (TreeNode node in treeViewServers.Nodes)
            {
                node.Nodes.Clear();
            }
            foreach (TreeNode node in _nodesCache)
            {
                // Both sides are lower-cased, so the filter "FIN" matches a node whose text starts
                // "Finance". Clearing and re-adding nodes raises no AfterCheck, so web application
                // check states stay as they were.
                if (node.Text.ToLower().Contains( ((TextBox)sender).Text.ToLower()) && _nodeToParent.TryGetValue(node,out TreeNode top))
                {
                    top.Nodes.Add(node);
                }
            }
        }

        private Label labelFilter;
        private Label label2;
        private TextBox textBoxFilter;
        private TabPage tabPageContent;
        private GroupBox groupBoxAdditionalContent;
        private CheckBox checkBoxReadNavigation;
        private CheckBox checkBoxReadWebParts;
        private GroupBox groupBoxFilterList;
        private RichTextBox richTextBoxFilterList;
        private Label labelFilterList;
        private ToolTip toolTip1;
        private NumericUpDown CacheExpiryTimeSelector;
        private Label lblCacheExpiryTime;
        private LinkLabel viewCurrentlySelecedDomains;
        private GroupBox groupBoxFolders;
        private RadioButton radioButtonNoFolder;
        private RadioButton radioButtonImmediateChildFolder;
        private RadioButton radioButtonReadAllFolders;
        private RadioButton radioReadAllSubSite;
        private RadioButton radioReadImmediateSite;
        private RadioButton radioButtonAllVersions;
        private TableLayoutPanel tableLayoutPanel1;

        private void SetSitesTab()
        {
            treeViewServers.ImageList = _visualManager.ImageList;
            // Replaces the designer default of checked with the saved option.
            checkBoxReadSubSites.Checked = Options.OptionReadSubSites;
            // Immediate is selected when neither sub-site option is saved, or when immediate is
            // saved.
            radioReadImmediateSite.Checked = (!Options.OptionReadImmediateSubsite &&
                                              !Options.OptionReadAllSubsite) || Options.OptionReadImmediateSubsite;
            // Without the migration API, the All button keeps its designer state of unchecked.
            // Example: if only the all-sub-sites option is saved, neither sub-site button ends up
            // checked.
            if (_reader.InfoStore.IsSpoMigrationApiSupported)
            {
                radioReadAllSubSite.Checked = Options.OptionReadAllSubsite;
                
            }
        }

        private void SetContentTabControls()
        {
            // Setting a radio button true unchecks its siblings in the same group box, but setting
            // one false changes nothing. Example: if all three saved folder options are false,
            // "All Folders" stays checked from the designer.
            this.radioButtonAllVersions.Checked = Options.OptionReadAllVersions;
            this.radioButtonHierarchyOnly.Checked = Options.OptionReadHierarchyOnly;
            this.radioButtonNoFolder.Checked = Options.OptionReadNoFolders;
            this.radioButtonImmediateChildFolder.Checked = Options.OptionReadImmediateChildFolders;
            this.radioButtonReadAllFolders.Checked = Options.OptionReadAllFolders;

           
            if (Options.OptionReadLists == ReadLists.None)
            {
                // This raises radioButtonNoLists_CheckedChanged, which forces "None (faster)" and
                // "No items". That overrides the folder and version options loaded just above.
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

            checkBoxReadWebParts.Checked = Options.OptionReadWebParts;
            // At construction no sites are loaded yet, so these groups start disabled unless the
            // migration API is supported, in which case the count is always 1.
            groupBoxListTypes.Enabled = (this.NumberOfSelectedRootSites > 0);
            groupBoxAdditionalContent.Enabled = (this.NumberOfSelectedRootSites > 0);
            groupBoxFilterList.Enabled = (this.NumberOfSelectedRootSites > 0);
            groupBoxItems.Enabled = (this.NumberOfSelectedRootSites > 0 && !radioButtonNoLists.Checked);
            groupBoxFolders.Enabled = (this.NumberOfSelectedRootSites > 0 && !radioButtonNoLists.Checked);
        }

        private void SetADTabControls()
        {
            if ((_visualManager.InfoStore.Location == InfoStoreLocation.FileSystem))
            {
                if (_reader.InfoStore.InfoStoreType == InfoStoreType.MsDriveFileSystem)
                    tabControl1.Controls.Remove(tabPageActiveDirectory);
            }

            // Setting a radio true raises the AD handlers, which rewrite the disabled-users check
            // box. The saved value on the next line is applied after the read radio. A later true
            // for Import or Do not read changes the radios again, and the handler then clears that
            // check box. If several saved flags are true, the last one set wins.
            this.radioButtonReadADUsersAndGroups.Checked = Options.OptionReadADUsersAndGroup;
            this.checkBoxDoNotReadDisabledUsers.Checked = Options.OptionDoNotReadDisabledUsers;
            this.radioButtonImportADUsersAndGroups.Checked = Options.OptionImportADUsersAndGroups;
            this.textBoxUsersAndGroupsXMLFileLocation.Text = Options.OptionUsersAndGroupsXMLFileLocation;
            this.radioButtonDoNotReadUsersAndGroups.Checked = Options.OptionDoNotReadUsersAndGroups;
            // A saved value outside 0 to 365 makes NumericUpDown throw here, and the constructor
            // with it.
            this.CacheExpiryTimeSelector.Value = Options.OptionADCacheExpiryTime;
        }

        /// <summary>
        /// The disabled-users check box follows the Active Directory option in both its enabled
        /// state and its value, so leaving that option clears it. The XML path box is always
        /// read-only, and its text is set only through Browse.
        /// </summary>
        private void ModifyADContorolsStaus()
        {
            this.checkBoxDoNotReadDisabledUsers.Enabled = radioButtonReadADUsersAndGroups.Checked;
            this.checkBoxDoNotReadDisabledUsers.Checked = radioButtonReadADUsersAndGroups.Checked;
            this.buttonChooseDomains.Enabled = radioButtonReadADUsersAndGroups.Checked;
            this.textBoxUsersAndGroupsXMLFileLocation.Enabled = false;
            this.buttonBrowseUsersAndGroupsXML.Enabled = radioButtonImportADUsersAndGroups.Checked;
        }

        private void radioButtonReadADUsersAndGroups_CheckedChanged(object sender, EventArgs e)
        {
            ModifyADContorolsStaus();
        }

        private void radioButtonImportADUsersAndGroups_CheckedChanged(object sender, EventArgs e)
        {
            ModifyADContorolsStaus();
        }

        private void radioButtonDoNotReadUsersAndGroups_CheckedChanged(object sender, EventArgs e)
        {
            ModifyADContorolsStaus();
        }

        /// <summary>
        /// The path changes only when the dialog returns OK, and only .xml files are offered.
        /// </summary>
        private void buttonBrowseUsersAndGroupsXML_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "XML Files (*.xml)|*.xml";
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    textBoxUsersAndGroupsXMLFileLocation.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// The refresh replaces DomainNameList and the provider names with the saved selection
        /// whenever saved data exists. The tooltip therefore shows that saved selection, replacing
        /// any result from the chooser.
        /// </summary>
        private void viewCurrentlySelecedDomains_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            toolTip1.RemoveAll();
            RefreshSelectedDomainInformation();
            toolTip1.Show(ToolTipText, viewCurrentlySelecedDomains);
        }

        private void RefreshSelectedDomainInformation()
        {
            this.ReadPreviouslySavedDomainInformation();
        }

        private void ReadPreviouslySavedDomainInformation()
        {
            try
            {
                // Each use of PreviouslySelectedDomains deserialises again, and it reads
                // _previouslyReadDomains twice. This method therefore decodes the stored data up
                // to six times.
                if (PreviouslySelectedDomains == null)
                    return;
                // Checked nodes tagged TrustedDomainInfo become the domain list, and those tagged
                // MembershipProvider supply provider names by node text. If nothing was saved, the
                // current values stay as they are.
                DomainNameList = PreviouslySelectedDomains.ToList().Where(x=>x.Tag is TrustedDomainInfo).Select(x=>x.Tag as TrustedDomainInfo).ToList();
                _membershipProvidersToRead = PreviouslySelectedDomains.ToList().Where(x => x.Tag is MembershipProvider).Select(x => x.Text).ToArray();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Reloads the saved selection just before any tooltip from toolTip1 appears, including the
        /// one shown by the link handler after its own refresh.
        /// </summary>
        private void toolTip1_Popup(object sender, PopupEventArgs e)
        {
            this.ReadPreviouslySavedDomainInformation();
        }

        /// <summary>
        /// Double-clicking toggles only site nodes. Web application nodes are changed only through
        /// the roll-up.
        /// </summary>
        private void treeViewServers_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if(e.Node.Parent!=null)
                e.Node.Checked = !e.Node.Checked;
        }

        /// <summary>
        /// The two sub-site radio buttons are placed directly on the tab page, not in a group box,
        /// so they do not clear each other automatically. Each handler unchecks the other one
        /// instead.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioReadAllSubSite.Checked)
            {
                radioReadImmediateSite.Checked = false;
            }
        }

        /// <summary>
        /// Unchecking disables both sub-site buttons but keeps their checked values, so
        /// ReadImmediateSubsite or ReadAllSubsite can be true while ReadSubSites is false.
        /// </summary>
        private void checkBoxReadSubSites_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxReadSubSites.Checked)
            {
                radioReadImmediateSite.Enabled = true;
                radioReadAllSubSite.Enabled = true;
            }
            else
            {
                radioReadImmediateSite.Enabled = false;
                radioReadAllSubSite.Enabled = false;
            }
        }

        private void radioReadImmediateSite_CheckedChanged(object sender, EventArgs e)
        {
            if (radioReadImmediateSite.Checked)
            {
                radioReadAllSubSite.Checked = false;
            }
        }

        /// <summary>
        /// Built in InvokableSetRootSites; null until the first set of sites has loaded. It holds
        /// each cached site node's web application so the find box can re-add the node under it.
        /// </summary>
        private Dictionary<TreeNode, TreeNode> _nodeToParent;
        private List<TreeNode> _nodesCache;
    }
}
