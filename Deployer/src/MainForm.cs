/*
 * Hosts the open project's stores. Source stores appear as tabs in the upper tab control and
 * target stores in the lower one, and each gets a panel, a Data menu entry and an optional toolbar
 * from its visual manager. Menu and toolbar clicks go through a FormCommandManager to command
 * types. DEContext project events drive OpenProject, which adds each store through AddStore, and
 * CloseProject, which removes each through RemoveStore; those two keep the store, tab page and
 * toolbar dictionaries in step. Command events, which may come from worker threads, fill status
 * fields that a UI timer draws. The command manager is created in MainForm_Load, so registering
 * store commands needs Load to have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Forms;
using OpenFileDialog=System.Windows.Forms.OpenFileDialog;
using SaveFileDialog=System.Windows.Forms.SaveFileDialog;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.CSV;
using Talnelio.Common.Commands;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.Main;
using Talnelio.DE2.Properties;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.Helper_classes.Dashboard;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

// ReSharper disable AssignNullToNotNullAttribute
namespace Talnelio.DE2
// ReSharper restore AssignNullToNotNullAttribute
{
	/// <summary>
	/// Implements IInfoStoreVisualContainer, so projects and visual managers call back into this
	/// form to add stores, report selection, focus and drag-drop, and ask for the current source or
	/// target store.
	/// </summary>
	public class MainForm : Form, IInfoStoreVisualContainer
	{
		#region - Designer fields -

		private StatusStrip statusBar;
		private MenuStrip mainMenu;
		private ToolStrip toolBar;
		private Panel panelMain;
		private TabControl tabControlTargets;
		private ToolStripStatusLabel statusBarPanelText;
		private ToolStripMenuItem menuItemFileSave;
		private ToolStripMenuItem menuItemFileOpen;
		private ToolStripStatusLabel statusBarPanelStatusText;
		private ToolStripProgressBar statusBarPanelProgress;
		private ToolStripStatusLabel statusBarPanelLight;
		private ToolStripButton toolBarButtonFileNew;
		private ToolStripButton toolBarButtonFileOpen;
		private ToolStripButton toolBarButtonFileSave;
		private ToolStripButton toolBarButtonAutoMigration;
		private ToolStripButton toolBarButtonPostVerification;
		private ImageList imageListToolbar;
		private ToolStripMenuItem menuItemFileNew;
		private ToolStripMenuItem menuItemFile;
		private ToolStripMenuItem menuItemFileClose;
		private ToolStripSeparator menuItemFileSplitter1;
		private ToolStripMenuItem menuItemFileExit;
		private ToolTip toolTip;
		/// <summary>
		/// Enabled at design time with the Timer default interval; each tick refreshes the title,
		/// throttles status bar redraws, records the source pane height ratio and pulls one queued
		/// auto deploy-commit item.
		/// </summary>
		private System.Windows.Forms.Timer _timer;
		/// <summary>
		/// Not started or wired here; it is handed to the FormCommandManager created in
		/// MainForm_Load.
		/// </summary>
		private System.Windows.Forms.Timer _timerForCommandManager;
		private ImageList imageListLights;
		private ToolStripButton toolBarButtonMetadataEditor;
		private ToolStripSeparator toolBarButtonSep1;
		private ToolStripSeparator toolBarButtonSep2;
		private ToolStripButton toolBarButtonShowProperties;
		private ToolStripMenuItem menuItemView;
		private ToolStripMenuItem menuItemTools;
		private ToolStripMenuItem menuItemViewProperties;
		private ToolStripMenuItem menuItemViewMetadataEditor;
		private ToolStripMenuItem menuItemHelp;
		private ToolStripMenuItem menuItemHelpAbout;
		private ToolStripMenuItem menuItemInformation;
		private ToolStripMenuItem menuItemGettingStartedWizard;
		private ToolStripStatusLabel statusBarPanelListStatus;
		private ToolStripMenuItem menuItemToolsOptions;
		private ToolStripButton toolBarButtonNavigateUp;
		private ToolStripButton toolBarButtonNavigateDeployed;
		private ToolStripMenuItem menuItemFileSaveAs;
		private ToolStripMenuItem menuItemToolsWiseUpdate;
		private ToolStripMenuItem menuItemToolsWisePreMigrationAnalyzer;
		private ToolStripMenuItem menuItemViewNavigateDeployed;
		private ToolStripContainer tsc;
		private ToolStripMenuItem menuItemViewLog;
		private ToolStripSeparator menuItemEditSplitter1;
		private ToolStripMenuItem menuItemViewFindReplace;
		private ToolStripMenuItem menuItemViewFind;
		private ToolStripMenuItem menuItemViewFindAll;
		private ToolStripMenuItem menuItemViewFindProblems;
		private ToolStripSeparator menuItemEditSplitter2;
		private ToolStripMenuItem menuItemViewReplace;
		private TabControl tabControlSources;
		private ToolStripMenuItem menuItemViewNavigateUp;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem deploymentRulesToolStripMenuItem;
		private SplitContainer splitContainer1;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem menuItemViewDeployerUserGuide;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem menuItemShowExecutionReport;
		private ToolStripMenuItem menuitemcustomize;
		private ImageList imageListTabIcons;
		private ToolStripSplitButton menuItemViewMode;
		private ToolStripMenuItem SmallIconsToolStripMenuItem;
		private ToolStripMenuItem listToolStripMenuItem;
		private ToolStripMenuItem detailsToolStripMenuItem;
		private ToolStripMenuItem tilesToolStripMenuItem;
		private ToolStripMenuItem menuItemViewDashboard;
		private ToolStripMenuItem closeDashboardToolStripMenuItem;
		private ToolStripMenuItem mergePropertiesToolStripMenuItem;
		/// <summary>
		/// Ticks every 20000 ms once enabled; its handler turns it off for the length of each check
		/// and back on afterwards, so checks never overlap.
		/// </summary>
		private System.Windows.Forms.Timer _timerSecurityUpdates;
		/// <summary>
		/// Made visible when a directory user or group change is found, and hidden again when its
		/// balloon is clicked.
		/// </summary>
		private NotifyIcon _deployerNotifyIcon;
		private IContainer components;
		/// <summary>
		/// Added only to target store toolbars, and only when that store has commands; it carries
		/// the "Overwrite All" and "Overwrite Mapped" items that AddStore moves into dropDown.
		/// </summary>
		private ToolStripDropDownButton dropDownButton1;
		/// <summary>
		/// Cleared and refilled by each AddStore call that has toolbar commands, so it holds the
		/// overwrite items of the store added last with commands.
		/// </summary>
		private ToolStripDropDown dropDown;

		#endregion

		/// <summary>
		/// Disposes the designer container, which owns the image lists, timers, tool tip and notify
		/// icon created with it in InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls with layout suspended and resumes it at the end. Toolbar items, the
		/// view mode split button and the overwrite drop-down are all routed to
		/// toolBar_ButtonClick. Most menu items get no handler here; the constructor wires them by
		/// walking the menu. The pre-migration analyzer item is also a leaf in that walk, so one
		/// click runs both ExecutePreMigrationAnalyzer and OnMenuItemClick.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			tsc = new ToolStripContainer();
			splitContainer1 = new SplitContainer();
			tabControlSources = new TabControl();
			imageListTabIcons = new ImageList(components);
			tabControlTargets = new TabControl();
			toolBar = new ToolStrip();
			imageListToolbar = new ImageList(components);
			toolBarButtonFileNew = new ToolStripButton();
			toolBarButtonFileOpen = new ToolStripButton();
			toolBarButtonFileSave = new ToolStripButton();
			toolBarButtonSep1 = new ToolStripSeparator();
			toolBarButtonMetadataEditor = new ToolStripButton();
			toolBarButtonShowProperties = new ToolStripButton();
			toolBarButtonAutoMigration = new ToolStripButton();
			toolBarButtonPostVerification = new ToolStripButton();
			toolBarButtonSep2 = new ToolStripSeparator();
			toolBarButtonNavigateUp = new ToolStripButton();
			toolBarButtonNavigateDeployed = new ToolStripButton();
			menuItemViewMode = new ToolStripSplitButton();
			listToolStripMenuItem = new ToolStripMenuItem();
			detailsToolStripMenuItem = new ToolStripMenuItem();
			SmallIconsToolStripMenuItem = new ToolStripMenuItem();
			dropDownButton1 = new ToolStripDropDownButton();
			dropDown = new ToolStripDropDown();
			tilesToolStripMenuItem = new ToolStripMenuItem();
			statusBar = new StatusStrip();
			statusBarPanelLight = new ToolStripStatusLabel();
			statusBarPanelText = new ToolStripStatusLabel();
			statusBarPanelProgress = new ToolStripProgressBar();
			statusBarPanelStatusText = new ToolStripStatusLabel();
			statusBarPanelListStatus = new ToolStripStatusLabel();
			mainMenu = new MenuStrip();
			menuItemFile = new ToolStripMenuItem();
			menuItemFileNew = new ToolStripMenuItem();
			menuItemFileOpen = new ToolStripMenuItem();
			menuItemFileClose = new ToolStripMenuItem();
			menuItemFileSave = new ToolStripMenuItem();
			menuItemFileSaveAs = new ToolStripMenuItem();
			toolStripSeparator2 = new ToolStripSeparator();
			menuItemFileExit = new ToolStripMenuItem();
			menuItemView = new ToolStripMenuItem();
			menuItemViewProperties = new ToolStripMenuItem();
			menuItemViewMetadataEditor = new ToolStripMenuItem();
			menuItemViewNavigateUp = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			menuItemViewNavigateDeployed = new ToolStripMenuItem();
			menuItemViewLog = new ToolStripMenuItem();
			menuItemEditSplitter1 = new ToolStripSeparator();
			menuItemViewFindReplace = new ToolStripMenuItem();
			menuItemViewFind = new ToolStripMenuItem();
			menuItemViewFindAll = new ToolStripMenuItem();
			menuItemViewFindProblems = new ToolStripMenuItem();
			menuItemEditSplitter2 = new ToolStripSeparator();
			menuItemViewReplace = new ToolStripMenuItem();
			toolStripSeparator3 = new ToolStripSeparator();
			menuItemShowExecutionReport = new ToolStripMenuItem();
			menuItemViewDashboard = new ToolStripMenuItem();
			closeDashboardToolStripMenuItem = new ToolStripMenuItem();
			menuItemInformation = new ToolStripMenuItem();
			menuItemTools = new ToolStripMenuItem();
			menuItemToolsWiseUpdate = new ToolStripMenuItem();
			menuItemToolsWisePreMigrationAnalyzer = new ToolStripMenuItem();
			deploymentRulesToolStripMenuItem = new ToolStripMenuItem();
			menuItemFileSplitter1 = new ToolStripSeparator();
			menuItemToolsOptions = new ToolStripMenuItem();
			menuitemcustomize = new ToolStripMenuItem();
			menuItemHelp = new ToolStripMenuItem();
			menuItemViewDeployerUserGuide = new ToolStripMenuItem();
			menuItemGettingStartedWizard = new ToolStripMenuItem();
			toolStripMenuItem1 = new ToolStripSeparator();
			menuItemHelpAbout = new ToolStripMenuItem();
			mergePropertiesToolStripMenuItem = new ToolStripMenuItem();
			panelMain = new Panel();
			toolTip = new ToolTip(components);
			_timer = new System.Windows.Forms.Timer(components);
			_timerForCommandManager = new System.Windows.Forms.Timer(components);
			imageListLights = new ImageList(components);
			_timerSecurityUpdates = new System.Windows.Forms.Timer(components);
			_deployerNotifyIcon = new NotifyIcon(components);
			tsc.ContentPanel.SuspendLayout();
			tsc.TopToolStripPanel.SuspendLayout();
			tsc.SuspendLayout();
			((ISupportInitialize)splitContainer1).BeginInit();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			toolBar.SuspendLayout();
			statusBar.SuspendLayout();
			mainMenu.SuspendLayout();
			SuspendLayout();
			// 
			// tsc
			// 
			tsc.AllowDrop = true;
			tsc.BottomToolStripPanel.BackColor = SystemColors.Control;
			tsc.ContentPanel.BackColor = SystemColors.Control;
			tsc.ContentPanel.Controls.Add(splitContainer1);
			tsc.ContentPanel.Size = new Size(805, 517);
			tsc.Dock = DockStyle.Fill;
			tsc.Location = new Point(0, 24);
			tsc.Name = "tsc";
			tsc.RightToolStripPanel.BackColor = SystemColors.Control;
			tsc.Size = new Size(805, 542);
			tsc.TabIndex = 3;
			tsc.TabStop = false;
			tsc.TopToolStripPanel.BackColor = SystemColors.Control;
			tsc.TopToolStripPanel.Controls.Add(toolBar);
			// 
			// dropDownButton1
			// 
			dropDownButton1.Text = "Security Only Migration";
			dropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			dropDownButton1.Image = Resources.securityonlymigration;
			dropDownButton1.DropDown = dropDown;
			dropDownButton1.ShowDropDownArrow = true;
			dropDownButton1.DropDownDirection = ToolStripDropDownDirection.Right;
			// The drop-down's own event: Mono raises no DropDownItemClicked for a drop-down given to the button, and
			// Windows raises the button's from this one, so a click runs the handler once on both.
			dropDown.ItemClicked += toolBar_ButtonClick;
			// 
			// splitContainer1
			// 
			splitContainer1.BackColor = SystemColors.Control;
			splitContainer1.Dock = DockStyle.Fill;
			splitContainer1.Location = new Point(0, 0);
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Orientation = Orientation.Horizontal;
			splitContainer1.Panel1.BackColor = SystemColors.AppWorkspace;
			splitContainer1.Panel1.Controls.Add(tabControlSources);
			splitContainer1.Panel2.BackColor = SystemColors.AppWorkspace;
			splitContainer1.Panel2.Controls.Add(tabControlTargets);
			splitContainer1.Size = new Size(805, 517);
			splitContainer1.SplitterDistance = 203;
			splitContainer1.SplitterWidth = 5;
			splitContainer1.TabIndex = 3;
			splitContainer1.TabStop = false;
			// 
			// tabControlSources
			// 
			tabControlSources.Dock = DockStyle.Fill;
			tabControlSources.ImageList = imageListTabIcons;
			tabControlSources.ItemSize = new Size(65, 18);
			tabControlSources.Location = new Point(0, 0);
			tabControlSources.Name = "tabControlSources";
			tabControlSources.SelectedIndex = 0;
			tabControlSources.Size = new Size(805, 203);
			tabControlSources.TabIndex = 3;
			tabControlSources.SelectedIndexChanged += tabControlSources_SelectedIndexChanged;
			// 
			// imageListTabIcons
			// 
			imageListTabIcons.ColorDepth = ColorDepth.Depth24Bit;
			imageListTabIcons.ImageSize = new Size(16, 16);
			imageListTabIcons.TransparentColor = Color.Fuchsia;
			// 
			// tabControlTargets
			// 
			tabControlTargets.Alignment = TabAlignment.Bottom;
			tabControlTargets.Dock = DockStyle.Fill;
			tabControlTargets.ImageList = imageListTabIcons;
			tabControlTargets.Location = new Point(0, 0);
			tabControlTargets.Name = "tabControlTargets";
			tabControlTargets.SelectedIndex = 0;
			tabControlTargets.Size = new Size(805, 309);
			tabControlTargets.TabIndex = 2;
			tabControlTargets.SelectedIndexChanged += tabControlTargets_SelectedIndexChanged;
			// 
			// toolBar
			// 
			toolBar.Dock = DockStyle.None;
			toolBar.ImageList = imageListToolbar;
			toolBar.Items.AddRange(new ToolStripItem[]
			{
				toolBarButtonFileNew,
				toolBarButtonFileOpen,
				toolBarButtonFileSave,
				toolBarButtonSep1,
				toolBarButtonMetadataEditor,
				toolBarButtonShowProperties,
				toolBarButtonSep2,
				toolBarButtonNavigateUp,
				toolBarButtonNavigateDeployed,
				menuItemViewMode,
				toolBarButtonAutoMigration,
				toolBarButtonPostVerification
			});
			toolBar.Location = new Point(3, 0);
			toolBar.Name = "toolBar";
			toolBar.Size = new Size(270, 25);
			toolBar.TabIndex = 0;
			toolBar.ItemClicked += toolBar_ButtonClick;
			// 
			// imageListToolbar
			// 
			imageListToolbar.ImageStream = (ImageListStreamer)resources.GetObject("imageListToolbar.ImageStream");
			imageListToolbar.TransparentColor = Color.Fuchsia;
			imageListToolbar.Images.SetKeyName(0, "");
			imageListToolbar.Images.SetKeyName(1, "");
			imageListToolbar.Images.SetKeyName(2, "");
			imageListToolbar.Images.SetKeyName(3, "");
			imageListToolbar.Images.SetKeyName(4, "");
			imageListToolbar.Images.SetKeyName(5, "");
			imageListToolbar.Images.SetKeyName(6, "");
			imageListToolbar.Images.SetKeyName(7, "");
			imageListToolbar.Images.SetKeyName(8, "");
			imageListToolbar.Images.SetKeyName(9, "");
			imageListToolbar.Images.SetKeyName(10, "FindProblems.bmp");
			imageListToolbar.Images.SetKeyName(11, "Content.bmp");
			imageListToolbar.Images.SetKeyName(12, "Views.bmp");
			// 
			// toolBarButtonFileNew
			// 
			toolBarButtonFileNew.ImageIndex = 0;
			toolBarButtonFileNew.Name = "toolBarButtonFileNew";
			toolBarButtonFileNew.Size = new Size(23, 22);
			toolBarButtonFileNew.ToolTipText = "New Blank Project";
			// 
			// toolBarButtonFileOpen
			// 
			toolBarButtonFileOpen.ImageIndex = 1;
			toolBarButtonFileOpen.Name = "toolBarButtonFileOpen";
			toolBarButtonFileOpen.Size = new Size(23, 22);
			toolBarButtonFileOpen.ToolTipText = "Open";
			// 
			// toolBarButtonFileSave
			// 
			toolBarButtonFileSave.ImageIndex = 2;
			toolBarButtonFileSave.Name = "toolBarButtonFileSave";
			toolBarButtonFileSave.Size = new Size(23, 22);
			toolBarButtonFileSave.ToolTipText = "Save";
			// 
			// toolBarButtonSep1
			// 
			toolBarButtonSep1.Name = "toolBarButtonSep1";
			toolBarButtonSep1.Size = new Size(6, 25);
			// 
			// toolBarButtonMetadataEditor
			// 
			toolBarButtonMetadataEditor.ImageIndex = 3;
			toolBarButtonMetadataEditor.Name = "toolBarButtonMetadataEditor";
			toolBarButtonMetadataEditor.Size = new Size(23, 22);
			toolBarButtonMetadataEditor.ToolTipText = "Metadata Editor";
			// 
			// toolBarButtonShowProperties
			// 
			toolBarButtonShowProperties.ImageIndex = 4;
			toolBarButtonShowProperties.Name = "toolBarButtonShowProperties";
			toolBarButtonShowProperties.Size = new Size(23, 22);
			toolBarButtonShowProperties.ToolTipText = "Properties Window";
			// 
			// toolBarButtonSep2
			// 
			toolBarButtonSep2.Name = "toolBarButtonSep2";
			toolBarButtonSep2.Size = new Size(6, 25);
			// 
			// toolBarButtonNavigateUp
			// 
			toolBarButtonNavigateUp.ImageIndex = 6;
			toolBarButtonNavigateUp.Name = "toolBarButtonNavigateUp";
			toolBarButtonNavigateUp.Size = new Size(23, 22);
			toolBarButtonNavigateUp.ToolTipText = "Up";
			// 
			// toolBarButtonNavigateDeployed
			// 
			toolBarButtonNavigateDeployed.ImageIndex = 7;
			toolBarButtonNavigateDeployed.Name = "toolBarButtonNavigateDeployed";
			toolBarButtonNavigateDeployed.Size = new Size(23, 22);
			toolBarButtonNavigateDeployed.ToolTipText = "Find Source/Target";
			// 
			// toolBarButtonAutoMigration
			// 
			toolBarButtonAutoMigration.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolBarButtonAutoMigration.Image = Resources.auto_migration;
			toolBarButtonAutoMigration.ImageTransparentColor = Color.Magenta;
			toolBarButtonAutoMigration.Name = "toolBarButtonAutoMigration";
			toolBarButtonAutoMigration.Size = new Size(23, 22);
			toolBarButtonAutoMigration.Text = "Import Migration Plan";
			// 
			// toolBarButtonPostVerification
			// 
			toolBarButtonPostVerification.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolBarButtonPostVerification.Image = Resources.post_verification;
			toolBarButtonPostVerification.ImageTransparentColor = Color.Magenta;
			toolBarButtonPostVerification.Name = "toolBarButtonPostVerification";
			toolBarButtonPostVerification.Size = new Size(23, 22);
			toolBarButtonPostVerification.Text = "Migration Verification";
			// 
			// menuItemViewMode
			// 
			menuItemViewMode.DisplayStyle = ToolStripItemDisplayStyle.Image;
			menuItemViewMode.DropDownItems.AddRange(new ToolStripItem[]
			{
				listToolStripMenuItem,
				detailsToolStripMenuItem
			});
			menuItemViewMode.ImageIndex = 12;
			menuItemViewMode.ImageTransparentColor = Color.Fuchsia;
			menuItemViewMode.Name = "menuItemViewMode";
			menuItemViewMode.Size = new Size(32, 22);
			menuItemViewMode.Text = "Views";
			menuItemViewMode.DropDownItemClicked += toolBar_ButtonClick;
			// 
			// listToolStripMenuItem
			// 
			listToolStripMenuItem.Name = "listToolStripMenuItem";
			listToolStripMenuItem.Size = new Size(109, 22);
			listToolStripMenuItem.Text = "List";
			// 
			// detailsToolStripMenuItem
			// 
			detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
			detailsToolStripMenuItem.Size = new Size(109, 22);
			detailsToolStripMenuItem.Text = "Details";
			// 
			// SmallIconsToolStripMenuItem
			// 
			SmallIconsToolStripMenuItem.Name = "SmallIconsToolStripMenuItem";
			SmallIconsToolStripMenuItem.Size = new Size(152, 22);
			SmallIconsToolStripMenuItem.Text = "Small Icons";
			// 
			// tilesToolStripMenuItem
			// 
			tilesToolStripMenuItem.Name = "tilesToolStripMenuItem";
			tilesToolStripMenuItem.Size = new Size(152, 22);
			tilesToolStripMenuItem.Text = "Tiles";
			// 
			// statusBar
			// 
			statusBar.Items.AddRange(new ToolStripItem[]
			{
				statusBarPanelLight,
				statusBarPanelText,
				statusBarPanelProgress,
				statusBarPanelStatusText,
				statusBarPanelListStatus
			});
			statusBar.Location = new Point(0, 566);
			statusBar.Name = "statusBar";
			statusBar.Size = new Size(805, 22);
			statusBar.TabIndex = 0;
			// 
			// statusBarPanelLight
			// 
			statusBarPanelLight.AutoSize = false;
			statusBarPanelLight.Name = "statusBarPanelLight";
			statusBarPanelLight.Size = new Size(53, 17);
			statusBarPanelLight.TextAlign = ContentAlignment.MiddleLeft;
			statusBarPanelLight.Paint += statusBarPanelLight_Paint;
			// 
			// statusBarPanelText
			// 
			statusBarPanelText.AutoSize = false;
			statusBarPanelText.Name = "statusBarPanelText";
			statusBarPanelText.Size = new Size(307, 17);
			statusBarPanelText.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// statusBarPanelProgress
			// 
			statusBarPanelProgress.AutoSize = false;
			statusBarPanelProgress.Name = "statusBarPanelProgress";
			statusBarPanelProgress.Size = new Size(100, 16);
			statusBarPanelProgress.Step = 1;
			statusBarPanelProgress.Style = ProgressBarStyle.Continuous;
			statusBarPanelProgress.Value = 100;
			// 
			// statusBarPanelStatusText
			// 
			statusBarPanelStatusText.AutoSize = false;
			statusBarPanelStatusText.Name = "statusBarPanelStatusText";
			statusBarPanelStatusText.Size = new Size(345, 17);
			statusBarPanelStatusText.Spring = true;
			statusBarPanelStatusText.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// statusBarPanelListStatus
			// 
			statusBarPanelListStatus.Name = "statusBarPanelListStatus";
			statusBarPanelListStatus.Size = new Size(0, 0);
			statusBarPanelListStatus.TextAlign = ContentAlignment.MiddleRight;
			// 
			// mainMenu
			// 
			mainMenu.BackColor = SystemColors.Control;
			mainMenu.ImageList = imageListToolbar;
			mainMenu.Items.AddRange(new ToolStripItem[]
			{
				menuItemFile,
				menuItemView,
				menuItemInformation,
				menuItemTools,
				menuItemHelp
			});
			mainMenu.Location = new Point(0, 0);
			mainMenu.Name = "mainMenu";
			mainMenu.Size = new Size(805, 24);
			mainMenu.TabIndex = 0;
			mainMenu.Text = "mainMenu";
			// 
			// menuItemFile
			// 
			menuItemFile.DropDownItems.AddRange(new ToolStripItem[]
			{
				menuItemFileNew,
				menuItemFileOpen,
				menuItemFileClose,
				menuItemFileSave,
				menuItemFileSaveAs,
				toolStripSeparator2,
				menuItemFileExit
			});
			menuItemFile.Name = "menuItemFile";
			menuItemFile.Size = new Size(37, 20);
			menuItemFile.Text = "&File";
			// 
			// menuItemFileNew
			// 
			menuItemFileNew.Name = "menuItemFileNew";
			menuItemFileNew.ShortcutKeys = Keys.N | Keys.Control;
			menuItemFileNew.Size = new Size(155, 22);
			menuItemFileNew.Text = "&New...";
			// 
			// menuItemFileOpen
			// 
			menuItemFileOpen.Name = "menuItemFileOpen";
			menuItemFileOpen.ShortcutKeys = Keys.O | Keys.Control;
			menuItemFileOpen.Size = new Size(155, 22);
			menuItemFileOpen.Text = "&Open...";
			// 
			// menuItemFileClose
			// 
			menuItemFileClose.Enabled = false;
			menuItemFileClose.Name = "menuItemFileClose";
			menuItemFileClose.ShortcutKeys = Keys.F4 | Keys.Control;
			menuItemFileClose.Size = new Size(155, 22);
			menuItemFileClose.Text = "&Close";
			// 
			// menuItemFileSave
			// 
			menuItemFileSave.Name = "menuItemFileSave";
			menuItemFileSave.ShortcutKeys = Keys.S | Keys.Control;
			menuItemFileSave.Size = new Size(155, 22);
			menuItemFileSave.Text = "&Save";
			// 
			// menuItemFileSaveAs
			// 
			menuItemFileSaveAs.Name = "menuItemFileSaveAs";
			menuItemFileSaveAs.ShortcutKeys = Keys.F12;
			menuItemFileSaveAs.Size = new Size(155, 22);
			menuItemFileSaveAs.Text = "Save &As...";
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new Size(152, 6);
			// 
			// menuItemFileExit
			// 
			menuItemFileExit.Name = "menuItemFileExit";
			menuItemFileExit.Size = new Size(155, 22);
			menuItemFileExit.Text = "E&xit";
			// 
			// menuItemView
			// 
			menuItemView.DropDownItems.AddRange(new ToolStripItem[]
			{
				menuItemViewProperties,
				menuItemViewMetadataEditor,
				menuItemViewNavigateUp,
				toolStripSeparator1,
				menuItemViewNavigateDeployed,
				menuItemViewLog,
				menuItemEditSplitter1,
				menuItemViewFindReplace,
				toolStripSeparator3,
				menuItemShowExecutionReport,
				menuItemViewDashboard,
				closeDashboardToolStripMenuItem
			});
			menuItemView.Name = "menuItemView";
			menuItemView.Size = new Size(44, 20);
			menuItemView.Text = "&View";
			// 
			// menuItemViewProperties
			// 
			menuItemViewProperties.Name = "menuItemViewProperties";
			menuItemViewProperties.ShortcutKeys = Keys.F4;
			menuItemViewProperties.Size = new Size(236, 22);
			menuItemViewProperties.Text = "P&roperties";
			// 
			// menuItemViewMetadataEditor
			// 
			menuItemViewMetadataEditor.Name = "menuItemViewMetadataEditor";
			menuItemViewMetadataEditor.ShortcutKeys = Keys.F9;
			menuItemViewMetadataEditor.Size = new Size(236, 22);
			menuItemViewMetadataEditor.Text = "&Metadata Editor";
			// 
			// menuItemViewNavigateUp
			// 
			menuItemViewNavigateUp.Name = "menuItemViewNavigateUp";
			menuItemViewNavigateUp.Size = new Size(236, 22);
			menuItemViewNavigateUp.Text = "Navigate up";
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new Size(233, 6);
			// 
			// menuItemViewNavigateDeployed
			// 
			menuItemViewNavigateDeployed.Name = "menuItemViewNavigateDeployed";
			menuItemViewNavigateDeployed.Size = new Size(236, 22);
			menuItemViewNavigateDeployed.Text = "&Find Source/Target";
			// 
			// menuItemViewLog
			// 
			menuItemViewLog.Name = "menuItemViewLog";
			menuItemViewLog.Size = new Size(236, 22);
			menuItemViewLog.Text = "&Log Window";
			// 
			// menuItemEditSplitter1
			// 
			menuItemEditSplitter1.Name = "menuItemEditSplitter1";
			menuItemEditSplitter1.Size = new Size(233, 6);
			// 
			// menuItemViewFindReplace
			// 
			menuItemViewFindReplace.DropDownItems.AddRange(new ToolStripItem[]
			{
				menuItemViewFind,
				menuItemViewFindAll,
				menuItemViewFindProblems,
				menuItemEditSplitter2,
				menuItemViewReplace
			});
			menuItemViewFindReplace.Name = "menuItemViewFindReplace";
			menuItemViewFindReplace.Size = new Size(236, 22);
			menuItemViewFindReplace.Text = "Find";
			// 
			// menuItemViewFind
			// 
			menuItemViewFind.Name = "menuItemViewFind";
			menuItemViewFind.ShortcutKeys = Keys.F | Keys.Control;
			menuItemViewFind.Size = new Size(191, 22);
			menuItemViewFind.Text = "Find";
			// 
			// menuItemViewFindAll
			// 
			menuItemViewFindAll.Name = "menuItemViewFindAll";
			menuItemViewFindAll.ShortcutKeys = Keys.F | Keys.Shift | Keys.Control;
			menuItemViewFindAll.Size = new Size(191, 22);
			menuItemViewFindAll.Text = "Find All";
			// 
			// menuItemViewFindProblems
			// 
			menuItemViewFindProblems.Name = "menuItemViewFindProblems";
			menuItemViewFindProblems.ShortcutKeys = Keys.P | Keys.Control;
			menuItemViewFindProblems.Size = new Size(191, 22);
			menuItemViewFindProblems.Text = "Find Problems";
			// 
			// menuItemEditSplitter2
			// 
			menuItemEditSplitter2.Name = "menuItemEditSplitter2";
			menuItemEditSplitter2.Size = new Size(188, 6);
			// 
			// menuItemViewReplace
			// 
			menuItemViewReplace.Enabled = false;
			menuItemViewReplace.Name = "menuItemViewReplace";
			menuItemViewReplace.ShortcutKeys = Keys.H | Keys.Control;
			menuItemViewReplace.Size = new Size(191, 22);
			menuItemViewReplace.Text = "Replace";
			// 
			// toolStripSeparator3
			// 
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new Size(233, 6);
			// 
			// menuItemShowExecutionReport
			// 
			menuItemShowExecutionReport.Name = "menuItemShowExecutionReport";
			menuItemShowExecutionReport.ShortcutKeys = Keys.E | Keys.Control;
			menuItemShowExecutionReport.Size = new Size(236, 22);
			menuItemShowExecutionReport.Text = "Show Execution Report";
			// 
			// menuItemViewDashboard
			// 
			menuItemViewDashboard.Name = "menuItemViewDashboard";
			menuItemViewDashboard.ShortcutKeys = Keys.D | Keys.Control;
			menuItemViewDashboard.Size = new Size(236, 22);
			menuItemViewDashboard.Text = "&Show Dashboard";
			// 
			// closeDashboardToolStripMenuItem
			// 
			closeDashboardToolStripMenuItem.Name = "closeDashboardToolStripMenuItem";
			closeDashboardToolStripMenuItem.ShortcutKeys = Keys.R | Keys.Control;
			closeDashboardToolStripMenuItem.Size = new Size(236, 22);
			closeDashboardToolStripMenuItem.Text = "Close Dashboard";
			// 
			// menuItemInformation
			// 
			menuItemInformation.Name = "menuItemInformation";
			menuItemInformation.Size = new Size(43, 20);
			menuItemInformation.Text = "&Data";
			// 
			// menuItemTools
			// 
			menuItemTools.DropDownItems.AddRange(new ToolStripItem[]
			{
				menuItemToolsWiseUpdate,
				menuItemToolsWisePreMigrationAnalyzer,
				deploymentRulesToolStripMenuItem,
				menuItemFileSplitter1,
				menuItemToolsOptions,
				menuitemcustomize
			});
			menuItemTools.Name = "menuItemTools";
			menuItemTools.Size = new Size(46, 20);
			menuItemTools.Text = "&Tools";
			// 
			// menuItemToolsWiseUpdate
			// 
			menuItemToolsWiseUpdate.Enabled = false;
			menuItemToolsWiseUpdate.Name = "menuItemToolsWiseUpdate";
			menuItemToolsWiseUpdate.Size = new Size(265, 22);
			menuItemToolsWiseUpdate.Text = "&Check for Updates...";
			// 
			// menuItemToolsWisePreMigrationAnalyzer
			// 
			menuItemToolsWisePreMigrationAnalyzer.Name = "menuItemToolsWisePreMigrationAnalyzer";
			menuItemToolsWisePreMigrationAnalyzer.ShortcutKeys = Keys.P | Keys.Shift | Keys.Alt;
			menuItemToolsWisePreMigrationAnalyzer.Size = new Size(265, 22);
			menuItemToolsWisePreMigrationAnalyzer.Text = "&Pre-Migration Analyzer";
			menuItemToolsWisePreMigrationAnalyzer.ToolTipText = "Execute Pre-Migration Analyzer";
			menuItemToolsWisePreMigrationAnalyzer.Click += ExecutePreMigrationAnalyzer;
			// 
			// deploymentRulesToolStripMenuItem
			// 
			deploymentRulesToolStripMenuItem.Name = "deploymentRulesToolStripMenuItem";
			deploymentRulesToolStripMenuItem.ShortcutKeys = Keys.F8;
			deploymentRulesToolStripMenuItem.Size = new Size(265, 22);
			deploymentRulesToolStripMenuItem.Text = "&Deployment Rules";
			// 
			// menuItemFileSplitter1
			// 
			menuItemFileSplitter1.Name = "menuItemFileSplitter1";
			menuItemFileSplitter1.Size = new Size(262, 6);
			// 
			// menuItemToolsOptions
			// 
			menuItemToolsOptions.Name = "menuItemToolsOptions";
			menuItemToolsOptions.Size = new Size(265, 22);
			menuItemToolsOptions.Text = "&Options...";
			// 
			// menuitemcustomize
			// 
			menuitemcustomize.Name = "menuitemcustomize";
			menuitemcustomize.Size = new Size(265, 22);
			menuitemcustomize.Text = "C&ustomize...";
			// 
			// menuItemHelp
			// 
			menuItemHelp.DropDownItems.AddRange(new ToolStripItem[]
			{
				menuItemViewDeployerUserGuide,
				menuItemGettingStartedWizard,
				toolStripMenuItem1,
				menuItemHelpAbout
			});
			menuItemHelp.Name = "menuItemHelp";
			menuItemHelp.Size = new Size(44, 20);
			menuItemHelp.Text = "&Help";
			// 
			// menuItemViewDeployerUserGuide
			// 
			menuItemViewDeployerUserGuide.Name = "menuItemViewDeployerUserGuide";
			menuItemViewDeployerUserGuide.Size = new Size(209, 22);
			menuItemViewDeployerUserGuide.Text = "View Deployer User &Guide";
			menuItemViewDeployerUserGuide.ShortcutKeys = Keys.F1;
			// 
			// menuItemGettingStartedWizard
			// 
			menuItemGettingStartedWizard.Name = "menuItemGettingStartedWizard";
			menuItemGettingStartedWizard.Size = new Size(209, 22);
			menuItemGettingStartedWizard.Text = "Getting &Started";
			menuItemGettingStartedWizard.ShortcutKeys = Keys.F1 | Keys.Shift;
			// 
			// toolStripMenuItem1
			// 
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new Size(206, 6);
			// 
			// menuItemHelpAbout
			// 
			menuItemHelpAbout.Name = "menuItemHelpAbout";
			menuItemHelpAbout.Size = new Size(209, 22);
			menuItemHelpAbout.Text = "&About the Product...";
			// 
			// mergePropertiesToolStripMenuItem
			// 
			mergePropertiesToolStripMenuItem.Name = "mergePropertiesToolStripMenuItem";
			mergePropertiesToolStripMenuItem.Size = new Size(265, 22);
			mergePropertiesToolStripMenuItem.Text = "&Merge Properties";
			// 
			// panelMain
			// 
			panelMain.BackColor = SystemColors.Control;
			panelMain.BorderStyle = BorderStyle.Fixed3D;
			panelMain.Dock = DockStyle.Fill;
			panelMain.Location = new Point(0, 0);
			panelMain.Name = "panelMain";
			panelMain.Size = new Size(805, 588);
			panelMain.TabIndex = 2;
			// 
			// _timer
			// 
			_timer.Enabled = true;
			_timer.Tick += _timer_Tick;
			// 
			// imageListLights
			// 
			imageListLights.ImageStream = (ImageListStreamer)resources.GetObject("imageListLights.ImageStream");
			imageListLights.TransparentColor = Color.Fuchsia;
			imageListLights.Images.SetKeyName(0, "");
			imageListLights.Images.SetKeyName(1, "");
			imageListLights.Images.SetKeyName(2, "");
			imageListLights.Images.SetKeyName(3, "");
			// 
			// _timerSecurityUpdates
			// 
			_timerSecurityUpdates.Interval = 20000;
			_timerSecurityUpdates.Tick += OnSecurityUpdatedTimerTick;
			// 
			// _deployerNotifyIcon
			// 
			_deployerNotifyIcon.BalloonTipIcon = ToolTipIcon.Info;
			_deployerNotifyIcon.BalloonTipText = "Talnelio Deployer";
			_deployerNotifyIcon.BalloonTipTitle = "Talnelio Deployer Notification";
			_deployerNotifyIcon.Icon = (Icon)resources.GetObject("_deployerNotifyIcon.Icon");
			_deployerNotifyIcon.Text = "Deployer Notification";
			_deployerNotifyIcon.BalloonTipClicked += OnNotifyIconBalloonClicked;
			// 
			// MainForm
			// 
			AutoScaleBaseSize = new Size(5, 13);
			BackColor = SystemColors.Control;
			ClientSize = new Size(805, 588);
			Controls.Add(tsc);
			Controls.Add(statusBar);
			Controls.Add(mainMenu);
			Controls.Add(panelMain);
			Icon = (Icon)resources.GetObject("$this.Icon");
			KeyPreview = true;
			MinimumSize = new Size(232, 128);
			Name = "MainForm";
			Closing += MainForm_Closing;
			Load += MainForm_Load;
			SizeChanged += MainForm_SizeChanged;
			tsc.ContentPanel.ResumeLayout(false);
			tsc.TopToolStripPanel.ResumeLayout(false);
			tsc.TopToolStripPanel.PerformLayout();
			tsc.ResumeLayout(false);
			tsc.PerformLayout();
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)splitContainer1).EndInit();
			splitContainer1.ResumeLayout(false);
			toolBar.ResumeLayout(false);
			toolBar.PerformLayout();
			statusBar.ResumeLayout(false);
			statusBar.PerformLayout();
			mainMenu.ResumeLayout(false);
			mainMenu.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		// ReSharper disable once MemberCanBePrivate.Global
		public MainForm() : this(null, false)
		{ }

		/// <summary>
		/// Chains to the main constructor with no startup project, then records which startup
		/// dialog Load should run.
		/// </summary>
		public MainForm(bool startNewOrOpenProject, string filename) : this(null, false)
		{
			// With no file name the flag requests the new-project window; with a file name it
			// requests opening that file, and Load acts only when the path is non-empty.
			if (string.IsNullOrEmpty(filename))
			{
				_startNewProjectWindowStartup = startNewOrOpenProject;
			}
			else
			{
				_startOpenProjectWindowStartup = startNewOrOpenProject;
				_openProjectFilePath = filename;
			}
		}

		/// <summary>
		/// _timer_Tick redraws the status bar only when more than this much time has passed since
		/// the last redraw; command events that call UpdateStatusBar directly also reset that
		/// clock.
		/// </summary>
		private static readonly TimeSpan TimeBetweenStatusBarUpdates = TimeSpan.FromMilliseconds(250);
		private DateTime _lastStatusBarUpdate = DateTime.Now;

		/// <summary>
		/// Written by progress events, possibly off the UI thread, and copied into the right-hand
		/// status label on the next status bar redraw.
		/// </summary>
		private string _nextProgressStatusText = "";

		/// <summary>
		/// Maps each recent-file menu item to its path, so a click can find its file and the next
		/// refresh can remove the old items.
		/// </summary>
		private readonly Dictionary<ToolStripMenuItem, string> _recentFiles= new Dictionary<ToolStripMenuItem, string>(); 

		/// <summary>
		/// Holds the toolbar commands each store returned, so RemoveStore can unregister exactly
		/// those items from the command manager.
		/// </summary>
		private readonly Dictionary<InfoStore, ToolStripItem[]> _infoStoreToToolBarCommands =
			new Dictionary<InfoStore, ToolStripItem[]>();

		/// <summary>
		/// Stores currently shown, in the order added; AddStore and RemoveStore keep this list and
		/// the dictionaries below in step.
		/// </summary>
		private readonly List<InfoStore> _infoStores = new List<InfoStore>();
		private readonly Dictionary<InfoStore, InfoStoreVisualManager> _infoStoreVisualManagers = new Dictionary<InfoStore, InfoStoreVisualManager>();
		private readonly Dictionary<InfoStore, ToolStrip> _toolStrips = new Dictionary<InfoStore, ToolStrip>(); 
		/// <summary>
		/// Reverse lookup from tab page to store; selection handlers use it to turn the selected
		/// tab into the current store.
		/// </summary>
		private readonly Dictionary<TabPage, InfoStore> _tabPageToInfoStore = new Dictionary<TabPage, InfoStore>();
		/// <summary>
		/// Lets the shared enabled and arguments callbacks find the visual manager that owns a
		/// toolbar command item.
		/// </summary>
		private readonly Dictionary<ToolStripItem, InfoStoreVisualManager> _visualManagerCommandItemsVisualManager =
			new Dictionary<ToolStripItem, InfoStoreVisualManager>();

		/// <summary>
		/// Set by the constructor, so Instance returns the form built most recently.
		/// </summary>
		private static MainForm _instance;

		private InfoProject _currProject;

		private MetadataForm _metadataForm;
		private FindItemForm _findForm;
		private InfoItemsMessageNavigationForm _problematicItemsForm;

		private PropertyGridForm _propertyGridForm;

		private bool _dragAndDropInProgress;
		private InfoStoreVisualManager _dragSource;
		private InfoItemCollection _draggedItems;
		private InfoItemCollection _lastItemsSelected;
		private InfoStoreVisualManager _lastVisualManager;
		/// <summary>
		/// Holds -1 until the source tabs have been visible for one timer tick;
		/// MainForm_SizeChanged ignores values of zero or less.
		/// </summary>
		private double _lastTabControlSourcesToHeightRatio = -1;
		/// <summary>
		/// Null until MainForm_Load creates it; InitializeCommandManager, AddStore, RemoveStore and
		/// the click handlers all use it.
		/// </summary>
		private FormCommandManager _commandManager;

		/// <summary>
		/// The startup fields are set by the constructors and read once in MainForm_Load.
		/// </summary>
		private readonly string _startupProject;
		private readonly bool _startCommitStartupProject;
		private readonly bool _startNewProjectWindowStartup;
		private readonly bool _startOpenProjectWindowStartup;
		private readonly string _openProjectFilePath;
		private readonly bool _startDeltaCommit;
		private readonly bool _startAutoMigration;
		private OpenProjectCommand _openCmd;
		private LoadProjectCommand _loadCmd;

		/// <summary>
		/// Last focused visual manager whose store is a source; the overwrite commands read their
		/// arguments from it rather than from the target toolbar that holds them.
		/// </summary>
		private InfoStoreVisualManager _sourceVisualManager;
		/// <summary>
		/// Starts as Green, the enum's zero value; UpdateStatusBar changes it and invalidates the
		/// light area.
		/// </summary>
		private StatusLight _currLight;

		// ReSharper disable once FunctionComplexityOverflow
		public MainForm(string startupProject, bool startCommitStartupProject, bool deltaCommit = false, bool automigration = false)
		{
			// Main constructor: builds the controls, wires every menu item, subscribes to command
			// and project events and creates the window handle. Opening any startup project is
			// left to MainForm_Load.
			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Deployer started with project: {0}", startupProject ?? "(null)");
			if (startupProject != null && startCommitStartupProject) Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Commit will start automatically after the project is loaded.");
			_instance = this;
			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Initializing components");
			InitializeComponent();

			menuItemViewFindReplace.Text = "Find";
			menuItemEditSplitter2.Visible = false;
			menuItemViewReplace.Visible = false;

			SetupMenuImages();
			Text = Branding.FullProductName;
			SetStyle(ControlStyles.DoubleBuffer, true);

			// Menu events
			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Initializing menu items");

			// A relative path, so File.Exists resolves it against the process's current directory,
			// as does the later launch.
			if (!File.Exists(PreMigrationAnalyzerPath))
			{
				menuItemToolsWisePreMigrationAnalyzer.Enabled = false;
			}

			// Breadth-first walk of the menu tree: items with children get the popup handler that
			// refreshes their children's enabled state, and leaves get the click handler that runs
			// their command.
			Queue queue = new Queue(mainMenu.Items);
			while (queue.Count > 0)
			{
				ToolStripMenuItem child = queue.Dequeue() as ToolStripMenuItem;
				if (child != null)
				{
					if (child.DropDownItems.Count > 0)
					{
						child.DropDownOpening += OnMenuItemPopup;
					}
					else
					{
						child.Click += OnMenuItemClick;
					}

					foreach (ToolStripItem childChild in child.DropDownItems)
					{
						if (childChild is ToolStripMenuItem)
						{
							queue.Enqueue(childChild);
						}
					}
				}
			}

			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Initializing command manager");

			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Initializing recent files");
			// Runs before the handle exists, when InvokeRequired is false, so the recent-file
			// items are built directly on this thread.
			UpdateRecentFilesMenuItems();

			// Commands events
			CommandManager.CommandStarted += OnCommandStarted;
			// The command lifecycle handlers subscribed here may be raised on other threads; the
			// started, executed and failed paths marshal to the UI thread, while the progress
			// handler only stores values for the timer to draw.
			CommandManager.CommandProgressStatusUpdated += OnCommandProgressStatusUpdated;
			CommandManager.CommandExecuted += OnCommandExecuted;
			CommandManager.CommandFailed += OnCommandFailed;

			// remember startup project
			_startupProject = startupProject;
			_startDeltaCommit = deltaCommit;
			_startAutoMigration = automigration;
			_startCommitStartupProject = startCommitStartupProject;
			// Opening and closing a project reach this form through these events, not through
			// direct calls from the commands.
			DEContext.ProjectOpened += DEContext_ProjectOpened;
			DEContext.ProjectClosed += DEContext_ProjectClosed;
			// The handle is made here, on the form's thread: for a form shown without one, Mono raises
			// Load while it makes it, before it notes its thread, so during Load (and the startup open
			// it starts) InvokeRequired answered false on other threads, which made the stores' tabs.
			CreateHandle();
			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Constructor ended");
		}

		/// <summary>
		/// Polls for directory changes. It reads the second line of the project's security file as
		/// local user and group times, asks the directory service for its times, and shows a
		/// balloon and rewrites the file when either service time is newer.
		/// </summary>
		private void OnSecurityUpdatedTimerTick(object sender, EventArgs e)
		{
			_timerSecurityUpdates.Enabled = false;
			try
			{
				if (CanShowNotificationForO365AdService())
				{
					string dataFile = Path.Combine(
						CurrentProject.ProjectFolder,
						"o365_security_updates.txt");

					// Line index 1 is the data row under the header that this method writes. A
					// file with fewer than two lines makes Split throw, and the catch below logs
					// it.
					var sdata = File.ReadLines(dataFile).ElementAtOrDefault(1).Split(',');
					bool needSync = false;
					string localUserUpdatedTime = sdata.ElementAtOrDefault(0);
					string localGroupUpdatedTime = sdata.ElementAtOrDefault(1);
					var serviceUserUpdatedOn = Talnelio.Common.ServiceClientManager.O365ADServiceClient.ReadFromService(x => x.GetLastUpdated("user_token"), true);
					var serviceGroupUpdatedOn = Talnelio.Common.ServiceClientManager.O365ADServiceClient.ReadFromService(x => x.GetLastUpdated("group_token"), true);
					DateTime localuserUpdatedOn;
					// A missing or unparsable time leaves DateTime.MinValue, so any real service
					// time counts as newer and the balloon appears.
					DateTime.TryParse(localUserUpdatedTime, out localuserUpdatedOn);
					DateTime localGroupUpdatedOn;
					DateTime.TryParse(localGroupUpdatedTime, out localGroupUpdatedOn);
					var isUserUpdated = serviceUserUpdatedOn > localuserUpdatedOn;
					needSync = serviceGroupUpdatedOn > localGroupUpdatedOn;

					if (isUserUpdated || needSync)
					{
						this._deployerNotifyIcon.Visible = true;
						this._deployerNotifyIcon.ShowBalloonTip(6000, "New User/Group Found", "Please update securities to include new values", ToolTipIcon.Info);
						var data = new StringBuilder();
						CsvWriter.AddCsvRow(data, new object[] { "User Updated On", "Group Updated On", "Synchronized" });
						CsvWriter.AddCsvRow(data, new object[] { serviceUserUpdatedOn, serviceGroupUpdatedOn, false });
						// Stores the service times as the new local ones, so later ticks stay
						// quiet until the service reports a later change.
						File.WriteAllText(dataFile, data.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				Log.DebugWrite(ex, "Failed to check security updated");
			}

			// Re-enabled on every path, because the catch swallows any failure of the check.
			_timerSecurityUpdates.Enabled = true;
		}

		/// <summary>
		/// Checks whether notification can be shown for updated users for Active directory
		/// </summary>
		/// <returns></returns>
		private bool CanShowNotificationForO365AdService()
		{
			// Notifications need an open project, reading directory data through the service, and
			// a loaded target store. A SPS2010 target qualifies only when the on-premise-as-online
			// option is set.
			if (CurrentProject == null)
			{
				return false;
			}

			if(Options.OptionReadFromAD != ReadADSecurityEnum.Service)
			{
				return false;
			}

			var target = GetTargetInfoStore();
			if (target == null || target.AllItems == null || (!Options.OptionIsTargetOnPremiseAsOnline && target.InfoStoreType == InfoStoreType.SPS2010))
			{
				return false;
			}

			return true;
		}

		private void OnNotifyIconBalloonClicked(object sender, EventArgs e)
		{
			this._deployerNotifyIcon.Visible = false;
		}

		// ReSharper disable once MemberCanBePrivate.Global
		public void ShowDashBoardPanelOnTop()
		{
			// Each call creates a fresh dashboard panel after loading the recent projects, then
			// docks it over the content panel. Failures are logged, not thrown.
			try
			{
				DashboardHelper.GetRecentlyOpenedProjects();
				Dashboard = new DashBoardPanel();
				tsc.ContentPanel.Controls.Add(Dashboard);
				Dashboard.BringToFront();
				Dashboard.Dock = DockStyle.Fill;
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.INFO, "Failed to Load Dashboard'{0}' Problem connecting Link Resolver Service.", ex.InnerException);
			}
		}

		public void RemoveDashBoardPanel()
		{
			if(Dashboard != null)
			{
				// Disposal runs through the panel's Invoke, so it happens on the thread that owns
				// the panel whichever thread raised the project event.
				Dashboard.Invoke(new Action(() =>
					{
						Dashboard.Dispose();
					}));
				Dashboard = null;
			}
		}

		/// <summary>
		/// Clears the project's stores first, then shows the dashboard over the now empty content
		/// area.
		/// </summary>
		private void DEContext_ProjectClosed(object sender, EventArgs e)
		{
			CloseProject();
			ShowDashBoardPanelOnTop();
		}

		private void DEContext_ProjectOpened(object sender, ProjectOpenedEventArgs e)
		{
			try
			{
				// The dashboard is removed before the stores are added so it does not cover them.
				// Errors while opening are shown to the user.
				RemoveDashBoardPanel();
				OpenProject(e.Project);
			}
			catch (Exception ex)
			{
				ShowException(ex, "Opening the project failed");
			}
		}

		/// <summary>
		/// Updates the recent-project entry when the file is already known and registers it with
		/// the project id otherwise; either outcome is only logged.
		/// </summary>
		private void RegisterOrUpdateRecentProject(InfoProject project)
		{
			if (DashboardHelper.CheckIfProjectExists(project.ProjectFilePath))
			{
				if (DashboardHelper.UpdateRecentlyOpenedProject(project.ProjectFilePath))
				{
					Log.WriteLine(LogLevel.WARNING, "DashboardHelper","Updating Recent Project Detail succeed.");
				}
				else
				{
					Log.WriteLine(LogLevel.WARNING, "DashboardHelper","Updating Recent Project Detail failed.");
				}
			}
			else
			{
				if (DashboardHelper.RegisterRecentlyOpenedProject(project.ProjectId, project.ProjectFilePath))
				{
					Log.WriteLine(LogLevel.WARNING, "DashboardHelper","Registering Recent Project details succeed.");
				}
				else
				{
					Log.WriteLine(LogLevel.WARNING, "DashboardHelper","Registering Recent Project details failed.");
				}
			}
		}

		/// <summary>
		/// Reuses the toolbar image list so each menu item shows the same picture as its toolbar
		/// button, for example index 2 for both Save entries.
		/// </summary>
		private void SetupMenuImages()
		{
			menuItemFileNew.Image = imageListToolbar.Images[0];
			menuItemFileSave.Image = imageListToolbar.Images[2];
			menuItemFileSaveAs.Image = imageListToolbar.Images[2];
			menuItemFileOpen.Image = imageListToolbar.Images[1];
			menuItemViewMetadataEditor.Image = imageListToolbar.Images[3];
			menuItemViewNavigateDeployed.Image = imageListToolbar.Images[7];
			menuItemViewNavigateUp.Image = imageListToolbar.Images[6];
			menuItemViewProperties.Image = imageListToolbar.Images[4];
			menuItemToolsOptions.Image = imageListToolbar.Images[5];
			menuItemViewFind.Image = imageListToolbar.Images[9];
			menuItemViewFindAll.Image = imageListToolbar.Images[9];
			menuItemViewFindProblems.Image = imageListToolbar.Images[10];
		}
        
		#region - Menus -

		// Menu Restore last Location code
		private static readonly Regex FormLocationRegEx = new Regex(@"(-?\d+)\s*\,\s*(-?\d+)\s*\,\s*(\d+)\s*\,\s*(\d+)", RegexOptions.Compiled);

		/// <summary>
		/// Applies the saved bounds: "max" maximizes, and "x,y,w,h" is used only when it fits the
		/// primary screen. For example "100,50,800,600" on 1920x1080 passes, since 900 &lt; 1920
		/// and 650 &lt; 1080, and sets the bounds. A zero or negative position, or a size that
		/// overflows the screen, maximizes instead. Text that does not match leaves the designer
		/// defaults.
		/// </summary>
		private void RestoreLastFormLocation()
		{
			try
			{
				string value = Options.OptionLastMainFormBounds;

				if (value != null)
				{
					if (string.Compare(value, "max", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						WindowState = FormWindowState.Maximized;
					}
					else
					{
						// The regex accepts a minus sign only on x and y, so a negative width or
						// height never matches, and values beyond int range make int.Parse throw,
						// which the empty catch absorbs.
						Match match = FormLocationRegEx.Match(value);
						if (match.Length > 0)
						{
							int x = int.Parse(match.Groups[1].Value);
							int y = int.Parse(match.Groups[2].Value);
							int cx = int.Parse(match.Groups[3].Value);
							int cy = int.Parse(match.Groups[4].Value);

							Size displaySize = Screen.PrimaryScreen.Bounds.Size;
							if (x > 0 && y > 0 &&
								cx > MinimumSize.Width && x + cx < displaySize.Width &&
								cy > MinimumSize.Height && y + cy < displaySize.Height)
							{
								Left = x;
								Top = y;
								Width = cx;
								Height = cy;
								return;
							}
							else
							{
								WindowState = FormWindowState.Maximized;
							}
						}
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Saves "max" when maximized and "left,top,width,height" when normal. A minimized window
		/// writes nothing, so its last normal or maximized bounds stay saved.
		/// </summary>
		private void SaveFormLocation()
		{
			try
			{
				string value = WindowState == FormWindowState.Maximized ? "max"
					: WindowState == FormWindowState.Minimized ? null
					: string.Format("{0},{1},{2},{3}", Left, Top, Width, Height);
				if (value != null)
				{
					Options.OptionLastMainFormBounds = value;
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Shared enabled predicates for command items whose state depends only on whether a
		/// project is loaded or ready.
		/// </summary>
		static class CommandsEnabledChecker
		{
			public static readonly Predicate<object> AlwaysTrue = o => true;
			public static readonly Predicate<object> ProjectLoaded = o => DEContext.CurrentProject != null;
			public static readonly Predicate<object> ProjectReady = o => DEContext.CurrentProject != null && DEContext.CurrentProject.IsReady;
		}

		/// <summary>
		/// Binds each button and menu item to a command type. The optional third argument is an
		/// enabled predicate or an argument provider, and a fourth is passed on to the command.
		/// Toolbar and menu items for the same action share a command type, so both follow the same
		/// state.
		/// </summary>
		private void InitializeCommandManager()
		{
			_commandManager.AddCommandItem(toolBarButtonFileNew, typeof(StartNewProjectCommand), 
				o => StartNewProjectCommand.IsEnabled);
			_commandManager.AddCommandItem(toolBarButtonFileOpen, typeof(StartOpenProjectCommand), 
				o => StartOpenProjectCommand.IsEnabled);
			_commandManager.AddCommandItem(toolBarButtonFileSave, typeof(StartSaveProjectCommand));

			_commandManager.AddCommandItem(toolBarButtonMetadataEditor, typeof(ViewMetadataEditorCommand), 
				o => ViewMetadataEditorCommand.IsEnabled);
			_commandManager.AddCommandItem(toolBarButtonShowProperties, typeof(ViewPropertiesWindowCommand), 
				o => ViewPropertiesWindowCommand.IsEnabled);
			// The argument provider passes the focused visual manager and its first selected item,
			// read at the moment of the click.
			_commandManager.AddCommandItem(toolBarButtonNavigateUp, typeof(StartNavigateUpCommand), GetVisualManagerActiveItemArgs);
			_commandManager.AddCommandItem(toolBarButtonNavigateDeployed, typeof(StartNavigateDeployedSourceTargetCommand), GetVisualManagerActiveItemArgs);			

			_commandManager.AddCommandItem(toolBarButtonAutoMigration, typeof(StartAutoMigrationCommand));
			_commandManager.AddCommandItem(toolBarButtonPostVerification, typeof(StartPostMigrationVerificationCommand));
			_commandManager.AddCommandItem(menuItemViewMode, typeof(ViewModeCommand), GetFocusedInfoStoreAsArgs);
			_commandManager.AddCommandItem(detailsToolStripMenuItem, typeof(DetailsViewModeCommand), GetFocusedInfoStoreAsArgs);
			_commandManager.AddCommandItem(listToolStripMenuItem, typeof(ListViewModeCommand), GetFocusedInfoStoreAsArgs);

			_commandManager.AddCommandItem(menuItemFileNew, typeof(StartNewProjectCommand));
			_commandManager.AddCommandItem(menuItemFileOpen, typeof(StartOpenProjectCommand), 
				o => StartOpenProjectCommand.IsEnabled);
			_commandManager.AddCommandItem(menuItemFileClose, typeof(StartCloseProjectCommand));
			_commandManager.AddCommandItem(menuItemFileSave, typeof(StartSaveProjectCommand));
			_commandManager.AddCommandItem(menuItemFileSaveAs, typeof(StartSaveAsCommand));
			_commandManager.AddCommandItem(menuItemFileExit, typeof(ExitCommand), CommandsEnabledChecker.AlwaysTrue);

			_commandManager.AddCommandItem(menuItemViewMetadataEditor, typeof(ViewMetadataEditorCommand));
            _commandManager.AddCommandItem(menuItemViewProperties, typeof(ViewPropertiesWindowCommand));
			_commandManager.AddCommandItem(menuItemViewDashboard, typeof(ViewDashboardWindowCommand));
			_commandManager.AddCommandItem(closeDashboardToolStripMenuItem, typeof(CloseDashboardWindowCommand), o => CloseDashboardWindowCommand.IsEnabled);
			_commandManager.AddCommandItem(menuItemViewNavigateDeployed, typeof(StartNavigateDeployedSourceTargetCommand), GetVisualManagerActiveItemArgs);
			_commandManager.AddCommandItem(menuItemViewNavigateUp, typeof(StartNavigateUpCommand), GetVisualManagerActiveItemArgs);
			_commandManager.AddCommandItem(menuItemShowExecutionReport, typeof(StartViewExecutionReportCommand), GetVisualManagerActiveItemArgs);
			_commandManager.AddCommandItem(menuItemViewLog, typeof(ShowLogFormCommand));
			// The same find command serves both entries, told apart by the trailing flag, false
			// for Find and true for Find All.
			_commandManager.AddCommandItem(menuItemViewFind, typeof(FindItemCommand), CommandsEnabledChecker.ProjectReady, false);
			_commandManager.AddCommandItem(menuItemViewFindAll, typeof(FindItemCommand), CommandsEnabledChecker.ProjectReady, true);
			_commandManager.AddCommandItem(menuItemViewFindProblems, typeof(FindProblematicItemsCommand), CommandsEnabledChecker.ProjectReady);

			_commandManager.AddCommandItem(deploymentRulesToolStripMenuItem, typeof(ShowRulesFormCommand), CommandsEnabledChecker.AlwaysTrue);
            _commandManager.AddCommandItem(menuItemToolsOptions, typeof(ShowOptionsFormCommand), CommandsEnabledChecker.AlwaysTrue);
            _commandManager.AddCommandItem(menuitemcustomize, typeof(ShowCustomizeCommand),CommandsEnabledChecker.AlwaysTrue);

			_commandManager.AddCommandItem(menuItemHelpAbout, typeof(ShowAboutBoxCommand), CommandsEnabledChecker.AlwaysTrue);
			_commandManager.AddCommandItem(mergePropertiesToolStripMenuItem, typeof(ShowMergePropertiesFormCommand), CommandsEnabledChecker.AlwaysTrue);
			_commandManager.AddCommandItem(menuItemViewDeployerUserGuide, typeof(ShowRequirementsCommand), CommandsEnabledChecker.AlwaysTrue);
			_commandManager.AddCommandItem(menuItemGettingStartedWizard, typeof(ShowGettingStartedWizardCommand), CommandsEnabledChecker.AlwaysTrue);
		}

		#endregion

		#region Main Form events

		/// <summary>
		/// Start-up sequence: restore window bounds, set up separate logs, create and fill the
		/// command manager, hide the empty store tabs, then open or create any project requested on
		/// the command line. Finally it trims the trace log, optionally shows the wizard, and puts
		/// the dashboard on top.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "After load started");
			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Restoring saved location");
			RestoreLastFormLocation();

			//Initializing Command and Exception logs 
			Log.SetSeparateLogFile("Commands", "Commands");
			Log.SetSeparateLogFile("ExceptionsLog", "ExceptionsLog");
            if (tabControlTargets.TabPages.Count > 0)
            {
                tabControlTargets.SelectedTab = tabControlTargets.TabPages[0];
            }
			
			Log.SetSeparateLogFile("ConversionErrors", "ConversionErrors");

			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Initializing FormCommandManager");
			// Must come before InitializeCommandManager and before any command that may add
			// stores, since both register items with this manager.
			_commandManager = new FormCommandManager(_timerForCommandManager);

			InitializeCommandManager();

			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Updating command items");
			_commandManager.UpdateItems();

			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Updating status bar");
			UpdateStatusBar();

			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Hiding tabs");
            if(tabControlSources.TabPages.Count > 0)
            {
                tabControlSources.SelectedTab = tabControlSources.TabPages[0];
            }
			// The tabs stay hidden and the target pane collapsed until AddStore shows them for the
			// first store.
			tabControlSources.Visible = false;
			tabControlTargets.Visible = false;
			splitContainer1.Panel2Collapsed = true;

			// Either delta commit or auto migration selects the auto-open command; otherwise a
			// plain open runs, committing afterwards when the constructor flag asks for it.
			if (_startupProject != null)
			{
				Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Opening startup project");
				if (_startDeltaCommit || _startAutoMigration)
				{
					new StartAutoOpenProjectCommand(_startupProject, false, _startDeltaCommit, _startAutoMigration, _infoStoreVisualManagers).Execute();
				}
				else
				{
					new StartOpenProjectCommand(_startupProject, false, _startCommitStartupProject, _infoStoreVisualManagers).Execute();
				}
			}

			if(_startNewProjectWindowStartup)
			{
				new StartNewProjectCommand().Execute();
			}

			if(_startOpenProjectWindowStartup && !string.IsNullOrEmpty(_openProjectFilePath))
			{
				new StartOpenProjectCommand(_openProjectFilePath).Execute();
			}
			ClearWCFLogs();

            if (Options.ShowGettingStartedWizard)
            { new ShowGettingStartedWizardCommand().Execute(); }

			// Shown last so it covers the layout; if a startup project is opened later,
			// DEContext_ProjectOpened removes it.
			ShowDashBoardPanelOnTop();
			Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "After load ended");
		}

		/// <summary>
		/// Deletes the trace log beside the executable once it exceeds the configured size. Any
		/// failure, including a missing file, is only logged.
		/// </summary>
		private static void ClearWCFLogs()
		{
			var filepath = "";
			try
			{
				Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "ClearWCFLogs");
				filepath = Utils.GetExeFilePath().TrimEnd(StringSplits.BackSlash) + "\\app_tracelog.svclog";
				int size;
				// An unset or unparsable option leaves size 0, which falls back to 5242880 bytes.
				// With a 10000000 limit and a 6000000 byte file the file is kept.
				int.TryParse(Options.OptionMaxWCFLogSize.ToString(), out size);
				size = size == 0 ? 5242880 : size; //5MB default
				if (File.Exists(filepath))
				{
					var fileInfo = new FileInfo(filepath);
					if (fileInfo.Length > size)
					{
						try
						{
							Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Max log size allowed: {0}, log file size {1}. Trying to delete log file", size, fileInfo.Length);
							File.Delete(filepath);
							Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Successfully deleted {0}", filepath);
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Failed to delete Log {0}", filepath, ex);
						}
						return;
					}
					Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "Max log size allowed: {0}, log file size {1}. No need to delete log file", size, fileInfo.Length);
				}
			}
			catch (FileNotFoundException)
			{
				Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "ClearWCFLogs:\r\n{0} was not found", filepath);
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.INFO, typeof(MainForm).Name, "An error occurred on ClearWCFLogs", ex);
			}
		} 

		/// <summary>
		/// Rebuilds the recent-file entries from up to four options, inserting them just above the
		/// separator before Exit.
		/// </summary>
		protected void UpdateRecentFilesMenuItems()
		{
			// Marshals asynchronously, so a call from another thread returns before the menu has
			// changed.
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdateRecentFilesMenuItems));
				return;
			}

			bool firstUpdate = true;
			// The separator is inserted only on the first build; later rebuilds remove just the
			// file items and reuse the same position.
			if (_recentFiles.Count > 0)
			{
				// Remove and setup variables required for update.
				firstUpdate = false;
				foreach (ToolStripMenuItem o in _recentFiles.Keys)
				{
					menuItemFile.DropDownItems.Remove(o);
				}
				_recentFiles.Clear();
			}

			// With the designer's File menu, Exit is at index 6, so the position is 5, the
			// separator before Exit. The first build puts a new separator at 5 and the files from
			// 6 on, leaving the old separator between them and Exit.
			int position = menuItemFile.DropDownItems.IndexOf(menuItemFileExit) - 1;
			for (int index = 1; index <= 4; index++)
			{
				string fileName = Options.GetOptionRecentFiles(index);
				if (fileName != null && fileName.Trim().Length > 0)
				{
					// The leading ampersand makes the slot number the item's mnemonic, so "&2
					// path" is picked with 2.
					ToolStripMenuItem recentFileItem = new ToolStripMenuItem(String.Format("&{0} {1}", index, fileName), null, OnRecentFileMenuItemClick);

					// A first slot that is empty skips the separator even when later slots hold
					// files.
					if (index == 1 && firstUpdate)
						menuItemFile.DropDownItems.Insert(position++, new ToolStripSeparator());
					menuItemFile.DropDownItems.Insert(position++, recentFileItem);
					_recentFiles.Add(recentFileItem, fileName);
				}
			}
		}

		/// <summary>
		/// Opens the clicked recent file when the open command allows it; a failed open refreshes
		/// command states at once.
		/// </summary>
		protected void OnRecentFileMenuItemClick(object sender, EventArgs e)
		{
			string fileName = _recentFiles[(ToolStripMenuItem) sender];
			if (fileName != null)
			{
				StartOpenProjectCommand cmd = new StartOpenProjectCommand(fileName);
				if (cmd.Enabled)
				{
					if (!cmd.Execute())
						UpdateItems();
				}
			}
		}

		/// <summary>
		/// Shared by the main toolbar, store toolbars, the view-mode split button and the overwrite
		/// drop-down.
		/// </summary>
		private void toolBar_ButtonClick(object sender, ToolStripItemClickedEventArgs e)
		{
			// A click on a split button that is pressed, which happens while its drop-down is
			// open, is ignored; the chosen drop-down item arrives through DropDownItemClicked
			// instead.
			if(e.ClickedItem is ToolStripSplitButton && ((ToolStripSplitButton)e.ClickedItem).Pressed)
			{ return; }

			_commandManager.OnItemActivated(e.ClickedItem);
			_commandManager.UpdateItems();
		}

		private void OnMenuItemClick(object sender, EventArgs e)
		{
			_commandManager.OnItemActivated(sender as ToolStripItem);
			_commandManager.UpdateItems();
		}

		/// <summary>
		/// Recomputes the enabled state of each child the command manager handles just before the
		/// submenu opens.
		/// </summary>
		private void OnMenuItemPopup(object sender, EventArgs e)
		{
			foreach (ToolStripItem o in ((ToolStripMenuItem) sender).DropDownItems)
			{
				if (o is ToolStripMenuItem && _commandManager.Handles(o))
				{
					o.Enabled = _commandManager.IsItemActive(o);
				}
			}
		}

		#endregion

		#region - IInfoStoreVisualContainer Members -

		/// <summary>
		/// Adds a store without replacing an existing one of the same kind and location.
		/// </summary>
		public InfoStorePanel AddStore(InfoStore infoStore, InfoStoreLocation location)
		{
			return AddStore(infoStore, location, false);
		}

		private delegate InfoStorePanel AddStoreDelegate(InfoStore infoStore, InfoStoreLocation location, bool replaceExisting);

		/// <summary>
		/// Shows a store. It creates the visual manager and its panel, puts the panel in a tab page
		/// of the source or target tab control, and restores that pane's saved splitter. It then
		/// adds the Data menu entry and builds a toolbar for the store's commands. The tab is
		/// selected last and the change event is raised.
		/// </summary>
		public InfoStorePanel AddStore(InfoStore infoStore, InfoStoreLocation location, bool replaceExisting)
			// IInfoStoreVisualContainer Members
		{
			if (InvokeRequired)
			{
				// Marshals synchronously, so a caller on another thread gets back the panel built
				// on the UI thread.
				return (InfoStorePanel)Invoke(new AddStoreDelegate(AddStore), infoStore, location, replaceExisting);
			}

			tabControlSources.Visible = true;
			tabControlTargets.Visible = true;
			splitContainer1.Panel2Collapsed = false;

			// The manager is recorded before any earlier store is removed, so replacing a store
			// never drops the new manager's entry.
			InfoStoreVisualManager visualManager = infoStore.CreateVisualManager();
			visualManager.VisualContainer = this;
			_infoStoreVisualManagers[infoStore] = visualManager;
			visualManager.ItemSelectionChanged += OnItemSelectionChanged;
			InfoStorePanel panel = visualManager.CreatePanel();
			panel.Dock = DockStyle.Fill;

			// Only the first store of the same type and location found is removed, which avoids
			// changing the list further while looping over it.
			if (replaceExisting)
			{
				// Dispose of the existing store of the same type at the same location

				foreach (InfoStore existingInfoStore in _infoStores)
				{
					// ReSharper disable once PossibleUnintendedLinearSearchInSet Justification: _infoStores set contains at most 2 items.
					if (existingInfoStore.GetType() == infoStore.GetType() && existingInfoStore.Location == location)
					{
						RemoveStore(existingInfoStore);
						break; // we can do this since tehre can be only one store of the same type at the same location
					}
				}
			}

			TabPage tabPage = new TabPage(infoStore.Title)
			{
				Name = infoStore.Title
			};

			// Tab icons are keyed by store type: the first store of a type adds its image, and
			// later stores of that type reuse it. A manager returning no image leaves the tab
			// without an icon.
			if (imageListTabIcons.Images.IndexOfKey(infoStore.InfoStoreType.ToString()) != -1)
			{
				tabPage.ImageIndex = imageListTabIcons.Images.IndexOfKey(infoStore.InfoStoreType.ToString());
			}
			else
			{
				Image inforStoreImage = visualManager.GetTabImage();
				if (inforStoreImage != null)
				{
					imageListTabIcons.Images.Add(infoStore.InfoStoreType.ToString(), inforStoreImage);
					tabPage.ImageIndex = imageListTabIcons.Images.Count - 1;
				}
			}

			if (location == InfoStoreLocation.Source)
			{
				tabControlSources.TabPages.Add(tabPage);
				tabPage.Parent = tabControlSources;

				// To avoid problems with multi-selection, select the first tabpage
				if (tabControlSources.TabCount == 1)
				{
					tabControlSources.SelectedIndex = 0;
				}
			}
			else if (location == InfoStoreLocation.Target)
			{
				tabControlTargets.TabPages.Add(tabPage);
				tabPage.Parent = tabControlTargets;

				// To avoid problems with multi-selection, select the first tabpage
				if (tabControlTargets.TabCount == 1)
				{
					tabControlTargets.SelectedIndex = 0;
				}
			}
			// The panel is the tab page's first child, which RemoveStore and GetPanelOfStore rely
			// on to find it again.
			tabPage.Controls.Add(panel);
			panel.Parent = tabPage;
			// Add throws for a tab page already present, but each call makes a new page, so each
			// store gets one entry.
			_tabPageToInfoStore.Add(tabPage, infoStore);

			// Splitter positions are remembered per location and per kind: SharePoint, file
			// system, or any other kind, which uses the XML option.
			InfoStoreGenericType infoStoreType = InfoStoreUtility.GetInfoStoreGenericType(infoStore);

			if (location == InfoStoreLocation.Source)
			{
				if (infoStoreType == InfoStoreGenericType.SharePoint)
				{
					Options.RestoreSplitterLocation(panel.Splitter, Options.OptionSourceSpsSplitterPosition);
				}
				else if (infoStoreType == InfoStoreGenericType.FileSystem)
				{
					Options.RestoreSplitterLocation(panel.Splitter, Options.OptionSourceFsSplitterPosition);
				}
				else
				{
					Options.RestoreSplitterLocation(panel.Splitter, Options.OptionSourceXmlSplitterPosition);
				}
			}
			else
			{
				if (infoStoreType == InfoStoreGenericType.SharePoint)
				{
					Options.RestoreSplitterLocation(panel.Splitter, Options.OptionTargetSpsSplitterPosition);
				}
				else if (infoStoreType == InfoStoreGenericType.FileSystem)
				{
					Options.RestoreSplitterLocation(panel.Splitter, Options.OptionTargetFsSplitterPosition);
				}
				else
				{
					Options.RestoreSplitterLocation(panel.Splitter, Options.OptionTargetXmlSplitterPosition);
				}
			}

			menuItemInformation.DropDownItems.Add(visualManager.MenuItem);

			// Each command item carries its command type in Tag, which is passed to the command
			// manager as the type to run.
			ToolStripItem[] commands = visualManager.GetToolBarButtons();
			if (commands != null && commands.Length > 0)
			{
				// Cleared first, so the overwrite drop-down holds only the items of this store.
				dropDown.Items.Clear();
				ToolStrip toolStrip = CreateToolBar(infoStore);
				foreach (ToolStripItem ci in commands)
				{
					// The overwrite commands go into the shared drop-down, not the store's
					// toolbar; their arguments come from the last focused source manager.
					if (ci.Text.Equals("Overwrite All") || ci.Text.Equals("Overwrite Mapped"))
					{
						dropDown.Items.Add(ci);
					}
					else
					{
						toolStrip.Items.Add(ci);
					}
					// Separators are only laid out; every other item is registered with shared
					// callbacks that look up its owning manager.
					if (!(ci is ToolStripSeparator))
					{
						_visualManagerCommandItemsVisualManager.Add(ci, visualManager);
						_commandManager.AddCommandItem(ci, (Type) ci.Tag, GetVisualManagerCommandItemEnabled, GetVisualManagerCommandItemArgs);
					}
				}
				// Places the new toolbar to the right of each strip already shown with a lower
				// TabIndex. For example, with the main toolbar at TabIndex 0 ending at x=273, a
				// strip with order 101 moves to x=274.
				foreach (ToolStrip toolItem in tsc.TopToolStripPanel.Controls)
				{
					if (toolStrip.TabIndex > toolItem.TabIndex)
					{
						toolStrip.Location = new Point(1 + Math.Max(toolStrip.Location.X, toolItem.Right), 0);
					}
				}

				// Only target toolbars get the overwrite drop-down button, so the button moves to
				// whichever target toolbar was built last.
				if (infoStore.Location == InfoStoreLocation.Target)
				{
					toolStrip.Items.Add(dropDownButton1);
				}

				tsc.TopToolStripPanel.Controls.Add(toolStrip);

				_toolStrips.Add(infoStore, toolStrip);
				_infoStoreToToolBarCommands.Add(infoStore, commands);
			}

			((TabControl)tabPage.Parent).SelectedTab = tabPage;
			tabPage.Refresh();

			// Added to the list last, after the tab, menu and toolbar exist.
			_infoStores.Add(infoStore);

			// Raises the event with the current target store even when a source store was added.
			RaiseInfoStoreChangedEvent(CurrentTargetStore);

			return panel;
		}

		/// <summary>
		/// Builds an empty toolbar titled with the store name and gives it a sort order in
		/// TabIndex. The order is the location's numeric value times 100, plus 1 for file system, 2
		/// for other kinds and 3 for SharePoint. For example, a location with value 1 and a
		/// file-system store give 101. AddStore and ResetToolStripLocation place strips left to
		/// right by this order.
		/// </summary>
		private ToolStrip CreateToolBar(InfoStore infoStore)
		{
			ToolStripLabel toolLabel = new ToolStripLabel(infoStore.Title + ":");
			ToolStrip toolStrip = new ToolStrip
			{
				Dock = DockStyle.None,
				GripStyle = ToolStripGripStyle.Visible,
				ImageList = imageListToolbar,
				Size = new Size(300, 25),
				Name = infoStore.Title,
				Items = { toolLabel }
			};
			toolStrip.ItemClicked += toolBar_ButtonClick;

			int order = (int) infoStore.Location*100;

			if (InfoStoreUtility.GetInfoStoreGenericType(infoStore.InfoStoreType) == InfoStoreGenericType.FileSystem)
			{
				order += 1;
			}
			else if (InfoStoreUtility.GetInfoStoreGenericType(infoStore.InfoStoreType) == InfoStoreGenericType.SharePoint)
			{
				order += 3;
			}
			else
			{
				order += 2;
			}
			toolStrip.TabIndex = order;
			return toolStrip;
		}

		/// <summary>
		/// Clears all four tool panels and puts the main toolbar and every store toolbar back in
		/// the top panel, sorted by TabIndex. Each strip is pushed right of every strip with a
		/// lower order.
		/// </summary>
		public void ResetToolStripLocation()
		{
			var toolBars = new List<ToolStrip>();
			this.tsc.TopToolStripPanel.Controls.Clear();
			tsc.RightToolStripPanel.Controls.Clear();
			tsc.BottomToolStripPanel.Controls.Clear();
			tsc.LeftToolStripPanel.Controls.Clear();
			toolBar.Location = this.tsc.TopToolStripPanel.Location;
			tsc.TopToolStripPanel.Controls.Add(toolBar);
			foreach (var toolItem in _toolStrips.Values)
			{
				toolItem.Location = new Point(0, 0);
				toolBars.Add(toolItem);
			}
			toolBars.Add(toolBar);
			toolBars.Sort(new ToolStripComparer());
			// The list is sorted, so every strip compared against has already been given its final
			// position when the next strip is placed.
			for (int i = 0; i < toolBars.Count; i++)
			{
				var item = toolBars[i];
				foreach (var toolItem in toolBars)
				{
					if (item.TabIndex > toolItem.TabIndex)
					{
						item.Location = new Point(1 + Math.Max(item.Location.X, toolItem.Right), 0);
					}
				}
				this.tsc.TopToolStripPanel.Controls.Add(item);
			}
		}

		/// <summary>
		/// Orders toolbars by ascending TabIndex; equal orders are never reported as equal.
		/// </summary>
		private class ToolStripComparer : IComparer<ToolStrip>
		{
			public int Compare(ToolStrip x, ToolStrip y)
			{
				return x.TabIndex < y.TabIndex ? -1 : 1;
			}
		}

		/// <summary>
		/// Raised by the current project when a store is added after opening; it shows the store at
		/// its own location.
		/// </summary>
		private void OnInfoStoreAdded(object sender, InfoStoreEventArgs e)
		{
			InfoStore infoStore = e.InfoStore;
			AddStore(infoStore, infoStore.Location);
		}

		/// <summary>
		/// Compares by reference, so only the exact store instance the project removed is taken off
		/// screen.
		/// </summary>
		private void OnInfoStoreRemoved(object sender, InfoStoreEventArgs e)
		{
			foreach (InfoStore infoStore in _infoStores)
			{
				if (ReferenceEquals(infoStore, e.InfoStore))
				{
					RemoveStore(infoStore);
					break;
				}
			}
		}

		public delegate void InfoStoreChangedEventHandler(object sender, InfoStoreEventArgs e);

		public event InfoStoreChangedEventHandler InfoStoreChanged;

		private void RaiseInfoStoreChangedEvent(InfoStore infoStore)
		{
			if (InfoStoreChanged != null)
				InfoStoreChanged(this, new InfoStoreEventArgs(infoStore));
		}

		/// <summary>
		/// Linear search of the tab map by reference; returns null when the store has no tab, which
		/// RemoveStore treats as already removed.
		/// </summary>
		private TabPage GetTabPageOfStore(InfoStore infoStore)
		{
			TabPage found = null;

			foreach (TabPage tabPage in _tabPageToInfoStore.Keys)
			{
				if (ReferenceEquals(_tabPageToInfoStore[tabPage], infoStore))
				{
					found = tabPage;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Returns the panel AddStore placed on the store's tab, or null when the store is not
		/// shown.
		/// </summary>
		public InfoStorePanel GetPanelOfStore(InfoStore infoStore)
		{
			TabPage tabPage = GetTabPageOfStore(infoStore);
			return tabPage == null ? null : tabPage.Controls.OfType<InfoStorePanel>().FirstOrDefault(); ;
		}

		private delegate void RemoveStoreDelegate(InfoStore infoStore);

		/// <summary>
		/// Undoes AddStore on the UI thread. It saves the splitter position to the option it was
		/// restored from, detaches the panel and menu entry, and unregisters the store's commands.
		/// It then removes the tab page, the map entries and the toolbar from whichever tool panel
		/// holds it, and disposes the visual manager.
		/// </summary>
		private void RemoveStore(InfoStore infoStore)
		{
			if (InvokeRequired)
			{
				Invoke(new RemoveStoreDelegate(RemoveStore), infoStore);
				return;
			}

			TabPage tabPage = GetTabPageOfStore(infoStore);
			if (tabPage == null)
			{
				return;
			}

			// The panel is the first child of the page, as AddStore placed it there.
			InfoStorePanel panel = (InfoStorePanel) (tabPage.Controls[0]);
			InfoStoreGenericType type = InfoStoreUtility.GetInfoStoreGenericType(infoStore);

			if (infoStore.Location == InfoStoreLocation.Source)
			{
				if (type == InfoStoreGenericType.SharePoint)
				{
					Options.OptionSourceSpsSplitterPosition = panel.Splitter.SplitPosition;
				}
				else if (type == InfoStoreGenericType.FileSystem)
				{
					Options.OptionSourceFsSplitterPosition = panel.Splitter.SplitPosition;
				}
				else
				{
					Options.OptionSourceXmlSplitterPosition = panel.Splitter.SplitPosition;
				}
			}
			else
			{
				if (type == InfoStoreGenericType.SharePoint)
				{
					Options.OptionTargetSpsSplitterPosition = panel.Splitter.SplitPosition;
				}
				else if (type == InfoStoreGenericType.FileSystem)
				{
					Options.OptionTargetFsSplitterPosition = panel.Splitter.SplitPosition;
				}
				else
				{
					Options.OptionTargetXmlSplitterPosition = panel.Splitter.SplitPosition;
				}
			}

			// Panel events are detached before its manager is removed and disposed, so no handler
			// runs against a disposed manager.
			panel.DisposeEvents();
			
			InfoStoreVisualManager visualManager = panel.InfoStoreVisualManager;

			menuItemInformation.DropDownItems.Remove(visualManager.MenuItem);
			visualManager.ItemSelectionChanged -= OnItemSelectionChanged;

			menuItemInformation.DropDownItems.Remove(visualManager.MenuItem);

			ToolStripItem[] commands;

			// Each registered command item is removed from the command manager and the manager
			// map, and its image key is removed from the shared toolbar image list.
			if (_infoStoreToToolBarCommands.TryGetValue(infoStore, out commands) && commands!=null)
			{
				foreach (ToolStripItem toolStripItem in commands)
				{
					toolBar.Items.Remove(toolStripItem);
					imageListToolbar.Images.RemoveByKey(toolStripItem.ImageKey);

					_commandManager.RemoveCommandItem(toolStripItem);
					_visualManagerCommandItemsVisualManager.Remove(toolStripItem);
				}
				_infoStoreToToolBarCommands.Remove(infoStore);
			}

			// Mono moves the active control out of a removed page through its tab control, which then
			// reads its selected tab at the old index: the tab control takes it first.
			if (tabPage.Contains(tabPage.Parent.GetContainerControl().ActiveControl))
				tabPage.Parent.Select();
			((TabControl) tabPage.Parent).TabPages.Remove(tabPage);
			// The store leaves every map here, so GetTabPageOfStore and GetCurrentStore stop
			// finding it.
			_tabPageToInfoStore.Remove(tabPage);
			_infoStores.Remove(infoStore);
			_infoStoreVisualManagers.Remove(infoStore);

			ToolStrip toolStrip;
			// A user may have dragged the toolbar to any side, so it is removed from all four
			// panels.
			if (_toolStrips.TryGetValue(infoStore, out toolStrip))
			{
				tsc.TopToolStripPanel.Controls.Remove(toolStrip);
				tsc.RightToolStripPanel.Controls.Remove(toolStrip);
				tsc.LeftToolStripPanel.Controls.Remove(toolStrip);
				tsc.BottomToolStripPanel.Controls.Remove(toolStrip);
				_toolStrips.Remove(infoStore);
			}

			visualManager.DisposeEvents();
			visualManager.Dispose();
			ResumeLayout();
		}

		/// <summary>
		/// Adds an image under a new numeric string key and returns the key. The search starts at
		/// the image count and steps up past keys in use, so with 13 images and "13" already taken
		/// it returns "14".
		/// </summary>
		public string AddToolBarImage(Image image)
		{
			string newKey = imageListToolbar.Images.Count.ToString();
			while (imageListToolbar.Images.ContainsKey(newKey))
			{
				int i = Convert.ToInt32(newKey);
				i++;
				newKey = i.ToString();
			}
			imageListToolbar.Images.Add(newKey, image);
			return newKey;
		}

		private delegate void OpenProjectDelegate(InfoProject project);

		// IInfoStoreVisualContainer Members
		private void OpenProject(InfoProject project)
		{
			// Rejects a null project before marshalling, so the caller's thread gets the
			// exception.
			if (project == null)
			{
				throw new NullReferenceException("project");
			}

			// Synchronous marshal: the caller waits until all stores are on screen.
			if (InvokeRequired)
			{
				Invoke(new OpenProjectDelegate(OpenProject), project);
				return;
			}
			// The recent-project record is updated before the project becomes current.
			RegisterOrUpdateRecentProject(project);
			_currProject = project;
			_currProject.VisualContainer = this;
			_currProject.InfoStoreRemoved += OnInfoStoreRemoved;
			_currProject.InfoStoreAdded += OnInfoStoreAdded;
			panelMain.BackColor = SystemColors.Control;
			tsc.ContentPanel.BackColor = SystemColors.Control;
			splitContainer1.BackColor = SystemColors.Control;
			splitContainer1.Panel1.BackColor = SystemColors.Control;
			splitContainer1.Panel2.BackColor = SystemColors.Control;

			toolBarButtonPostVerification.Visible = true;
			toolBarButtonAutoMigration.Visible = true;
			// Auto migration and verification buttons are shown by default and hidden when any
			// target is an online SharePoint type or is flagged as on-premise-as-online.
			foreach (InfoStore infoStore in _currProject.InfoStores)
			{
				AddStore(infoStore, infoStore.Location);
				if (infoStore.Location == InfoStoreLocation.Target)
				{
					if (infoStore.InfoStoreType.Equals(InfoStoreType.SPS2010Online) ||
						infoStore.InfoStoreType.Equals(InfoStoreType.SPS2013Online))
					{
						toolBarButtonPostVerification.Visible = false;
						toolBarButtonAutoMigration.Visible = false;
					}
					if (infoStore.IsOnPremiseAsOnline)
					{
						toolBarButtonPostVerification.Visible = false;
						toolBarButtonAutoMigration.Visible = false;
					}
				}
			}

			// AddStore selects each new tab in turn; the first tab on each side is selected again
			// once all stores are in.
			if (tabControlSources.TabCount > 0)
			{
				tabControlSources.SelectedIndex = 0;
			}
			if (tabControlTargets.TabCount > 0)
			{
				tabControlTargets.SelectedIndex = 0;
			}

			// Updates the title and moves this project's file to the top of the recent list.
			UpdateCurrentProjectFile();
			UpdateRecentFiles(project.ProjectFilePath);
		}

		internal void CloseProject()
		{
			// Asynchronous marshal, so a worker thread that closes the project does not wait for
			// the tabs to be removed.
			if (InvokeRequired)
			{
				BeginInvoke(new Action(CloseProject));
				return;
			}
			// Layout is suspended before the null check; the early return for no project skips the
			// matching ResumeLayout.
			SuspendLayout();
			if (_currProject == null)
			{
				return;
			}

			if (_metadataForm != null)
			{
				_metadataForm.Dispose();
				_metadataForm = null;
			}

			// Selection and focus references are cleared before the stores go, so nothing keeps
			// using a manager that RemoveStore disposes.
			_lastItemsSelected = null;
			_lastVisualManager = null;
			_focusedVisualManager = null;
			foreach (InfoStore infoStore in _currProject.InfoStores)
			{
				RemoveStore(infoStore);
			}

			try
			{
				// Resets the auto and delta migration plan status of this project file through
				// their services; a failure is only logged.
				AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(_currProject.ProjectFilePath, MigrationPlanStatus.NotInitialized, ""), true);
				DeltaMigrationServiceClient.Fetch(x => x.UpdateDeltaMigrationPlanStatus(_currProject.ProjectFilePath, MigrationPlanStatus.NotInitialized), true);
			}
			catch (Exception exx)
			{
				Log.WriteLine(LogLevel.INFO, "Failed to update auto migration status", exx);
			}

			// Restores the empty workspace look and collapsed target pane set up at load.
			panelMain.BackColor = SystemColors.AppWorkspace;
			tsc.ContentPanel.BackColor = SystemColors.AppWorkspace;
			splitContainer1.Panel1.BackColor = SystemColors.AppWorkspace;
			splitContainer1.Panel2.BackColor = SystemColors.AppWorkspace;
			tabControlSources.Visible = false;
			tabControlTargets.Visible = false;
			splitContainer1.Panel2Collapsed = true;

			_currProject.InfoStoreRemoved -= OnInfoStoreRemoved;

			_currProject = null;
			// A null sender and null items clear the remembered selection and notify listeners
			// that nothing is selected; the following call empties the item count label.
			OnItemSelectionChanged(null, new InfoItemsEventArgs(null));
			NotifySelectionChanged(0, 0);
			ResumeLayout();
		}

		/// <summary>
		/// Puts the trimmed file name first and keeps up to three other saved names, skipping any
		/// that match it without regard to case. For example, with saved A, B, C, D and new C, the
		/// slots become C, A, B, D.
		/// </summary>
		internal void UpdateRecentFiles(string newFileName)
		{
			if (newFileName == null)
			{
				throw new ArgumentNullException("newFileName");
			}
			newFileName = newFileName.Trim();
			if (newFileName.Length == 0)
			{
				throw new ArgumentException("newFileName");
			}

			List<string> fileNames = new List<string> {newFileName};

			for (int fileIndex = 1; fileIndex <= 4; fileIndex++)
			{
				string fileName = Options.GetOptionRecentFiles(fileIndex);
				if (fileName != null && string.Compare(fileName, newFileName, true) != 0)
				{
					fileNames.Add(fileName);
					if (fileNames.Count >= 4)
					{
						break;
					}
				}
			}

			// Writes only as many slots as there are names, so slots beyond the list keep their
			// old values.
			for (int i = 1; i <= fileNames.Count; i++)
			{
				Options.SetOptionRecentFile(i, fileNames[i - 1]);
			}

			UpdateRecentFilesMenuItems();
		}

		#endregion

		#region event ItemSelectionChanged

		public event EventHandler<InfoItemsEventArgs> ItemSelectionChanged;

		/// <summary>
		/// Remembers the last selection so ShowProperties can replay it to a newly opened property
		/// window, then forwards the event and refreshes command states.
		/// </summary>
		private void OnItemSelectionChanged(object sender, InfoItemsEventArgs e)
		{
			_lastItemsSelected = e.Items;
			_lastVisualManager = (InfoStoreVisualManager) sender;

			if (ItemSelectionChanged != null)
			{
				ItemSelectionChanged(sender, e);
			}
			UpdateItems();
		}

		#endregion

		#region - Misc Routines -

		/// <summary>
		/// Title is "file name - product name", with an asterisk after an unsaved file name, for
		/// example "plan.xml* - " followed by the product name. The title is set only when it
		/// changes, so the timer can call this often without redrawing.
		/// </summary>
		private void UpdateCurrentProjectFile()
		{
			string formText = String.Empty;
			if (_currProject != null)
			{
				string s = Path.GetFileName(_currProject.ProjectFilePath);
				if (_currProject.Modified)
				{
					s += "*";
				}
				formText += s + " - ";
			}
			formText += Branding.FullProductName;
			if (Text != formText)
			{
				Text = formText;
			}
		}

		#endregion

		#region - Drag and drop -

		// Call back function for starting a drag drop operation

		public void NotifyStartDragDrop(InfoStoreVisualManager dragSource, InfoItemCollection draggedItems)
		{
			// Only one drag may be in progress; a second start throws until NotifyEndDragDrop
			// runs.
			if (_dragAndDropInProgress)
			{
				throw new InvalidOperationException();
			}

			_dragAndDropInProgress = true;
			_draggedItems = draggedItems;
			_dragSource = dragSource;

			if (DragDropStarted != null)
			{
				DragDropStarted(this, new InfoDragEventArgs(dragSource, draggedItems));
			}
		}

		// Call back function for ending a drag drop operation

		public void NotifyEndDragDrop(InfoStoreVisualManager dragTarget, InfoItem targetItem, DragDropAction action)
		{
			// Ends the drag. Dropping nowhere, dragging nothing, or dropping a single item on
			// itself just clears the state. Otherwise it raises DragDropEnded, and for Copy asks
			// the source store and then the target store to copy. The flag is cleared first, so a
			// new drag may start even if the copy throws.
			if (!_dragAndDropInProgress)
			{
				throw new InvalidOperationException();
			}

			_dragAndDropInProgress = false;

			if (targetItem == null || _draggedItems.Count == 0 || _draggedItems.Count == 1 && ReferenceEquals(_draggedItems[0], targetItem))
			{
				_draggedItems = null;
				_dragSource = null;
				return;
			}

			if (DragDropEnded != null)
			{
				DragDropEnded(this, new InfoDragDropEventArgs(_dragSource, dragTarget, _draggedItems, targetItem, action));
			}

			if (action == DragDropAction.Copy)
			{
				// The first dragged item's store stands for the whole source side.
				_draggedItems[0].InfoStore.CopyItemsFromSource(_draggedItems, targetItem);
				targetItem.InfoStore.CopyItemsToTarget(_draggedItems, targetItem);
			}

			_draggedItems = null;
			_dragSource = null;
		}

		public bool DragAndDropInProgress
		{
			get { return _dragAndDropInProgress; }
		}

		public event EventHandler<InfoDragEventArgs> DragDropStarted;

		public event EventHandler<InfoDragDropEventArgs> DragDropEnded;

		#endregion

		#region - Statuses -

		private void OnCommandStarted(object sender, CommandEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<CommandEventArgs>(OnCommandStarted), sender, e);
				return;
			}
			UpdateStatusBar();
			UpdateItems();
		}

		/// <summary>
		/// Maps progress 0 to 1 onto the bar's 0 to 100, so 0.37 becomes 37. Exactly 0 becomes -1:
		/// the bar stays visible but keeps its value. A value outside the range leaves the previous
		/// number and still updates the text.
		/// </summary>
		private void OnCommandProgressStatusUpdated(object sender, ProgressStatusEventArgs e)
		{
			if (e.Progress >= 0 && e.Progress <= 1)
			{
				_nextProgressStatusValue = (int) (e.Progress*100);
				if (_nextProgressStatusValue == 0)
				{
					_nextProgressStatusValue = -1; // hack for the '0' case. 0 is not allowed therefore just it to -1
				}
			}

			_nextProgressStatusText = e.Status;
		}

		/// <summary>
		/// Progress shown by the next status bar redraw: 0 hides the bar, -1 shows it without
		/// changing its value, and 1 to 100 set it.
		/// </summary>
		private int _nextProgressStatusValue;

		/// <summary>
		/// The progress fields are reset before marshalling, on the raising thread, so the next
		/// redraw shows no progress even if the rest of the handler runs later.
		/// </summary>
		private void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			// reset status
			_nextProgressStatusValue = 0;
			_nextProgressStatusText = "";
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<CommandExecutedEventArgs>(OnCommandExecuted), sender, e);
				return;
			}
			UpdateItems();
		}

		/// <summary>
		/// A failure with no exception is ignored. Otherwise the message names the command by its
		/// description or, when that is empty, by its type, and the error dialog is shown.
		/// </summary>
		private void OnCommandFailed(object sender, CommandFailedEventArgs e)
		{
			if (e.Exception == null) return;
			string message = "Operation ";
			if (!String.IsNullOrEmpty(e.Command.Description))
			{
				message += "'" + e.Command.Description + "'";
			}
			else
			{
				message += "of type '" + e.Command.GetType() + "' ";
			}
			message += " failed";

			ShowException(e.Exception, message);
		}

		/// <summary>
		/// While set and commands are running, the status bar shows this text with a red light in
		/// place of the running command.
		/// </summary>
		private string _forceStatus;
		internal string ForceStatus
		{
			get { return _forceStatus; }
			set { _forceStatus = value; }
		}

		/// <summary>
		/// Guards MainForm_Closing against running the exit command again when closing is raised
		/// while it still runs.
		/// </summary>
		private bool _runningExitCommand;

		private delegate void ShowExceptionHandler(Exception ex, string message);


		/// <summary>
		/// Shows an exception on the UI thread. Thread aborts are dropped, exceptions whose source
		/// is the cloud license helper get a plain message box, and all others are logged and shown
		/// in the unhandled exception dialog.
		/// </summary>
		internal void ShowException(Exception ex, string message)
		{
			if (ex is System.Threading.ThreadAbortException)
			{
				return; // workaround for hidden bug, last known shown repro:
				//open an exist xml and deploy some stuff, then exit the deployer while deploying, 
				//now wait for an exception
				//anyway, this condition is lame - (".NET bug, caused by the call chain Jamper->NetBlockCopy->internal_block_copy")
			}

			if (InvokeRequired)
			{
				BeginInvoke(new ShowExceptionHandler(ShowException), ex, message);
				return;
			}

			Log.WriteLine(LogLevel.ERROR, this, "Unhandled Exception", ex);

			if (ex.Source.Equals("Talnelio.Common.License.CloudLicenseHelper"))
			{
				MessageBox.Show(ex.Message,"Error!!",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			using (UnhandledExceptionDialog d = new UnhandledExceptionDialog(ex, message))
			{
				d.ShowDialog(this);
			}
		}

		/// <summary>
		/// Picks the status text and light. No running command gives "Ready" in green and clears
		/// the progress bar. A forced status gives red. Otherwise it uses the last running
		/// command's description, red when it has no async parent and yellow when it has. Yellow
		/// blinks through GetCurrYelloStatusLight.
		/// </summary>
		private void UpdateStatusBar()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(UpdateStatusBar));
				return;
			}

			String newStatusText = "";
			StatusLight newLightState;


			if (CommandManager.RunningCommands.Count == 0)
			{
				newStatusText = "Ready";
				newLightState = StatusLight.Green;
				_nextProgressStatusValue = 0; //clearing the Progress bar 
			}
			else if (_forceStatus != null)
			{
				newStatusText = _forceStatus;
				newLightState = StatusLight.Red;
			}
			else
			{
				bool isSync = false;
				// The last running command is taken as the main one, and its description becomes
				// the status text.
				Command mainCommand = CommandManager.RunningCommands.LastOrDefault();
				if (mainCommand != null)
				{
					isSync = !ContainsAsyncCommand(mainCommand);
					newStatusText = mainCommand.Description;
				}
				newLightState = isSync ? StatusLight.Red : StatusLight.Yellow;
			}

			if (newLightState == StatusLight.Yellow)
			{
				newLightState = GetCurrYelloStatusLight();
			}


			// Only the light's area of the status bar is invalidated, and only when the light
			// changes.
			if (newLightState != _currLight)
			{
				_currLight = newLightState;
				statusBar.Invalidate(new Rectangle(0, 0, statusBarPanelLight.Width, statusBar.Height));
			}


			// -1 leaves the bar's value alone; 0 hides the bar and shrinks it to width 0 so the
			// text labels take the space.
			if(_nextProgressStatusValue != -1) //-1 is a dummy value
			{ statusBarPanelProgress.Value = _nextProgressStatusValue; }
			statusBarPanelProgress.Visible = _nextProgressStatusValue != 0;
			statusBarPanelProgress.Width = statusBarPanelProgress.Visible ? 100 : 0;
			statusBarPanelText.Text = newStatusText;
			statusBarPanelStatusText.Text = _nextProgressStatusText;

			_lastStatusBarUpdate = DateTime.Now; // must appear here but not in the check of need-to-update since the timer calls still
			// mean "application is running"
		}

		/// <summary>
		/// Walks up the parent chain looking for an Async command. A command without a parent
		/// returns false before its own flag is read, so a top-level command never counts as async.
		/// </summary>
		private bool ContainsAsyncCommand(Command command)
		{
			if (command.Parent == null)
			{
				return false;
			}
			if (command.Async)
			{
				return true;
			}
			return ContainsAsyncCommand(command.Parent);
		}

		#endregion

		#region - InfoStore-related properties and methods -

		// utility function
		public InfoStore CurrentSourceStore
		{
			// Read from other threads by commands, so the lookup is marshalled to the UI thread
			// and returns synchronously.
			get
			{
				if (InvokeRequired)
				{
					return (InfoStore) Invoke(new GetCurrentStoreDelegate(GetCurrentStore), InfoStoreLocation.Source);
				}
				return GetCurrentStore(InfoStoreLocation.Source);
			}
		}

		private delegate InfoStore GetCurrentStoreDelegate(InfoStoreLocation location);

		/// <summary>
		/// Maps the selected tab to its store. A selected tab missing from the map, such as one
		/// being added or removed, gives null.
		/// </summary>
		private InfoStore GetCurrentStore(InfoStoreLocation location)
		{
			// A tab page being added or removed (Mono raises the selection change meanwhile) is not in
			// the map: it has no store.
			InfoStore store;
			if (location == InfoStoreLocation.Source)
			{
				if (tabControlSources.SelectedTab != null)
					return _tabPageToInfoStore.TryGetValue(tabControlSources.SelectedTab, out store) ? store : null;
				return null;
			}

			if (location == InfoStoreLocation.Target)
			{
				// When the target tab control reports no selection but has exactly one tab, that
				// tab's store is returned anyway.
				if (tabControlTargets.SelectedIndex != -1)
					return _tabPageToInfoStore.TryGetValue(tabControlTargets.SelectedTab, out store) ? store : null;
				if (tabControlTargets.TabCount == 1)
					return _tabPageToInfoStore.TryGetValue(tabControlTargets.TabPages[0], out store) ? store : null;
				return null;
			}

			return null;
		}

		// utility function
		public InfoStore CurrentTargetStore
		{
			get
			{
				if (InvokeRequired)
				{
					return (InfoStore) Invoke(new GetCurrentStoreDelegate(GetCurrentStore), InfoStoreLocation.Target);
				}
				return GetCurrentStore(InfoStoreLocation.Target);
			}
		}

		#endregion

		public static MainForm Instance
		{
			get { return _instance; }
		}

		public InfoProject CurrentProject
		{
			get { return _currProject; }
		}

		public DashBoardPanel Dashboard { get; private set; }

		/// <summary>
		/// Always true; no limit is applied here to adding stores.
		/// </summary>
		public bool CanAddStores
		{
			get { return true; }
		}

		public ToolTip ToolTip
		{
			get { return toolTip; }
		}

		/// <summary>
		/// Runs on the UI thread at the timer's rate. Status bar redraws are throttled, while the
		/// title check and queue poll run every tick.
		/// </summary>
		private void _timer_Tick(object sender, EventArgs e)
		{
			UpdateCurrentProjectFile();

			if (DateTime.Now - _lastStatusBarUpdate > TimeBetweenStatusBarUpdates)
			{
				UpdateStatusBar();
			}

			if (tabControlSources.Visible)
			{
				// Records the source pane's share of the form height while visible, so
				// MainForm_SizeChanged can keep that share.
				_lastTabControlSourcesToHeightRatio = (double) tabControlSources.Height/Height;
			}

			StartAutoDeployCommitProcess();
		}

		/// <summary>
		/// Takes at most one queued item per tick. It runs a deploy-commit for that item's manager
		/// when the command allows, then executes the queued command with the result, false when
		/// the deploy-commit was disabled.
		/// </summary>
		private void StartAutoDeployCommitProcess()
		{
			object cmdObj= AutoMigration.GetDeployCommitCommandFromQueue();
			if (cmdObj != null && cmdObj is AutoDeployCommitItemSupplyCommand)
			{
				AutoDeployCommitItemSupplyCommand command = cmdObj as AutoDeployCommitItemSupplyCommand;
				StartAutoDeployCommitCommand startAutoDeployCommitCommand = new StartAutoDeployCommitCommand(command.Manager, command.Item);
				bool isAllCommandExecuted = false;
				if (startAutoDeployCommitCommand.Enabled)
				{
					isAllCommandExecuted =  startAutoDeployCommitCommand.Execute();
				}
				command.IsAllCommandExecuted = isAllCommandExecuted;
				command.Execute();
			}
		}

		/// <summary>
		/// The numeric values double as indices into the light image list, so their order must
		/// match the images.
		/// </summary>
		enum StatusLight
		{
			Green = 0, Yellow = 1, Red = 2, None = 3
		}

		/// <summary>
		/// Draws the light image at the left of the status bar. Any drawing error is logged and the
		/// paint carries on.
		/// </summary>
		private void statusBarPanelLight_Paint(object sender, PaintEventArgs sbdevent)
		{
			try
			{
				if (sender == statusBarPanelLight)
				{
					var state = _currLight;
					if (state == StatusLight.Yellow)
					{
						state = GetCurrYelloStatusLight();
					}
					// Yellow becomes None in the second half of each second, so the light blinks
					// as the timer repaints.
					Image image = imageListLights.Images[(int) state];
					sbdevent.Graphics.DrawImage(image, statusBarPanelLight.Bounds.Left + 2, 1);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(this, "statusBar_DrawItem failed", ex);
			}
		}

		/// <summary>
		/// Returns None when the current time's millisecond is above 500, else Yellow; for example
		/// at 12:00:00.750 it returns None.
		/// </summary>
		private static StatusLight GetCurrYelloStatusLight()
		{
			return DateTime.Now.Millisecond > 500 ? StatusLight.None : StatusLight.Yellow;
		}

		/// <summary>
		/// Creates the property window once and restores and activates it on later calls. It then
		/// replays the last selection so the grid shows the current items.
		/// </summary>
		public void ShowProperties()
		{
			if (_propertyGridForm == null)
			{
				_propertyGridForm = new PropertyGridForm {Owner = this};
				_propertyGridForm.Show();
			}
			else
			{
				_propertyGridForm.Restore();
				_propertyGridForm.Activate();
			}
			if (_lastItemsSelected != null && _lastVisualManager != null)
			{
				ItemSelectionChanged(_lastVisualManager,
				                      new InfoItemsEventArgs(_lastItemsSelected));
			}
		}

		/// <summary>
		/// Refuses with a message while the current target store is busy. Otherwise it shows the
		/// deployment dialog modally and returns the items chosen, or null when the dialog is not
		/// confirmed.
		/// </summary>
		public InfoItemCollection ShowDeploymentTarget(InfoItemCollection sourceItems, ActionType action)
		{
			if (!CurrentTargetStore.IsReady)
			{
				MessageBoxManager.Instance.Show(this, "TargetBusy");
				return null;
			}

			InfoItemCollection deployedItems = null;

			using (DeploymentForm form = new DeploymentForm(CurrentTargetStore, sourceItems, action))
			{
				form.Owner = this;
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					deployedItems = form.SelectedItems;
				}
			}

			return deployedItems;
		}

		public InfoStore GetTargetInfoStore()
		{
			return CurrentTargetStore;
		}

		public InfoStore GetSourceInfoStore()
		{
			return CurrentSourceStore;
		}

		/// <summary>
		/// Switches the target tab to the given store's page; a store without a page is ignored.
		/// </summary>
		public void SetTargetInfoStoreFocus(InfoStore targetInfoStore)
		{
			TabPage tabPage = GetTabPageOfStore(targetInfoStore);
			if (tabPage != null)
			{
				tabControlTargets.SelectedTab = tabPage;
			}
		}

		public void SetSourceInfoStoreFocus(InfoStore sourceInfoStore)
		{
			TabPage tabPage = GetTabPageOfStore(sourceInfoStore);
			if (tabPage != null)
			{
				tabControlSources.SelectedTab = tabPage;
			}
		}

		/// <summary>
		/// verification does rules on the fly, so we need to refresh the items
		/// </summary>
		internal void RefreshAllVisualManagers()
		{
			// Every shown store's manager re-reads its items, not only the selected ones.
			foreach (InfoStoreVisualManager ism in _infoStoreVisualManagers.Values)
			{
				ism.RefreshItems();
			}
		}

		/// <summary>
		/// Runs the exit command once. While it runs, project-open events are detached, so nothing
		/// new opens during shutdown. If the command declines, closing is cancelled and the handler
		/// is attached again. The window bounds are saved either way.
		/// </summary>
		private void MainForm_Closing(object sender, CancelEventArgs e)
		{
			DEContext.ProjectOpened -= DEContext_ProjectOpened;
			if (!_runningExitCommand)
			{
				_runningExitCommand = true;
				try
				{
					ExitCommand cmd = new ExitCommand();
					if (cmd.Enabled)
					{
						if (!cmd.Execute())
						{
							e.Cancel = true;
							DEContext.ProjectOpened += DEContext_ProjectOpened;
						}
					}
				}
				finally
				{
					_runningExitCommand = false;
				}
			}
			SaveFormLocation();
		}

		private delegate void NotifySelectionChangedDelegate(int selectedCount, int totalCount);

		/// <summary>
		/// Shows the list counts in the status bar, for example (3, 10) gives "10 items, 3
		/// selected", (0, 10) gives "10 items", (2, 0) gives "2 selected" and (0, 0) clears the
		/// label. It then refreshes command states.
		/// </summary>
		public void NotifySelectionChanged(int selectedCount, int totalCount)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new NotifySelectionChangedDelegate(NotifySelectionChanged), selectedCount, totalCount);
				return;
			}

			string s = string.Empty;
			if (totalCount > 0)
			{
				s = totalCount + " items";
			}
			if (selectedCount > 0 && totalCount > 0)
			{
				s += ", " + selectedCount + " selected";
			}
			else if (selectedCount > 0)
			{
				s += selectedCount + " selected";
			}
			statusBarPanelListStatus.Text = s;
			UpdateItems();
		}

		private InfoStoreVisualManager _focusedVisualManager;

		public void NotifyVisualManagerFocused(InfoStoreVisualManager vm)
		{
			_focusedVisualManager = vm;
		}

		public InfoStoreVisualManager FocusedVisualManager
		{
			get { return _focusedVisualManager; }
		}

		/// <summary>
		/// The store of the focused visual manager, or null when no manager has reported focus
		/// since the last project close.
		/// </summary>
		InfoStore FocusedInfoStore
		{
			get { return _focusedVisualManager != null ? _focusedVisualManager.InfoStore : null; }
		}

		/// <summary>
		/// Tell the InfoStore of the item to select it. If the InfoStore can't be found, nothign happens.
		/// </summary>
		/// <param name="item">The item to select</param>
		public void SelectInfoItem(InfoItem item)
		{
			InfoStoreVisualManager vm;

			// A store without a visual manager entry, such as one not shown, is ignored.
			if (!_infoStoreVisualManagers.TryGetValue(item.InfoStore, out vm))
			{
				return;
			}
			if (vm != null)
			{
				vm.SelectInfoItem(item);
			}
		}

		/// <summary>
		/// Chooses the store a view-mode command acts on: the focused one first, then the selected
		/// source, then the selected target, which may itself be null.
		/// </summary>
		private object[] GetFocusedInfoStoreAsArgs()
		{
			if (FocusedInfoStore != null)
				return new object[] {FocusedInfoStore};
			if (CurrentSourceStore != null)
				return new object[] {CurrentSourceStore};
			return new object[] {CurrentTargetStore};
		}

		/// <summary>
		/// Also remembers the focused manager when it belongs to a source store, so the overwrite
		/// commands on the target toolbar can act on that source.
		/// </summary>
		private object[] GetVisualManagerActiveItemArgs()
		{
			if (_focusedVisualManager != null && _focusedVisualManager.InfoStore != null 
						&& _focusedVisualManager.InfoStore.Location == InfoStoreLocation.Source)
			{
				_sourceVisualManager = _focusedVisualManager;
			}

			return GetVisualManagerActiveItemArgs(_focusedVisualManager);
		}

		/// <summary>
		/// Arguments for a store toolbar command come from its own manager, except the two
		/// overwrite commands, which use the last focused source manager.
		/// </summary>
		private object[] GetVisualManagerCommandItemArgs(ToolStripItem item)
		{
			InfoStoreVisualManager visualManager = _visualManagerCommandItemsVisualManager[item];
			if (item.Text.Equals("Overwrite All") || item.Text.Equals("Overwrite Mapped"))
			{
				visualManager = _sourceVisualManager;
			}
			return GetVisualManagerActiveItemArgs(visualManager);
		}

		private delegate bool GetVisualManagerCommandItemEnabledDelegate(object item);

		/// <summary>
		/// A store toolbar command is enabled only with a project open and while its store's tab is
		/// the one selected in its tab control. Checks from another thread are marshalled first.
		/// </summary>
		private bool GetVisualManagerCommandItemEnabled(object item)
		{
			if (CurrentProject == null)
			{
				return false;
			}
			InfoStore infoStore = _visualManagerCommandItemsVisualManager[(ToolStripItem)item].InfoStore;
			TabPage tabPage = GetTabPageOfStore(infoStore);

			if (tabPage.InvokeRequired 
				|| (tabPage.Parent != null && tabPage.Parent.InvokeRequired)
				|| (((TabControl) tabPage.Parent).SelectedTab != null && ((TabControl) tabPage.Parent).SelectedTab.InvokeRequired))
			{
				return (bool) Invoke(new GetVisualManagerCommandItemEnabledDelegate(GetVisualManagerCommandItemEnabled), item);
			}

			return ((TabControl) tabPage.Parent).SelectedTab == tabPage;
		}

		/// <summary>
		/// Returns the manager and its first selected item, or a null item when there is no
		/// selection.
		/// </summary>
		private static object[] GetVisualManagerActiveItemArgs(InfoStoreVisualManager vm)
		{
			InfoItem item = null;

			if (vm != null && vm.SelectedItems != null && vm.SelectedItems.Count > 0)
			{
				item = vm.SelectedItems[0];
			}

			return new object[] {vm, item};
		}

		/// <summary>
		/// Creates the metadata window with the current source and target stores and reuses it
		/// until it closes. It is restored if minimized and brought to the front.
		/// </summary>
		public MetadataForm ShowMetadataForm()
		{
			if (_metadataForm == null)
			{
				_metadataForm = new MetadataForm(Instance.CurrentSourceStore, Instance.CurrentTargetStore);
				_metadataForm.Closed += _metadataForm_Closed;
			}

			_metadataForm.Show();
			if (_metadataForm.WindowState == FormWindowState.Minimized)
			{
				_metadataForm.WindowState = FormWindowState.Normal;
			}

			_metadataForm.BringToFront();
			return _metadataForm;
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a store that is not shown;
		/// SelectInfoItem uses TryGetValue instead.
		/// </summary>
		public InfoStoreVisualManager GetVisualManager(InfoStore infoStore)
		{
			return _infoStoreVisualManagers[infoStore];
		}

		/// <summary>
		/// Dropping the reference makes the next ShowMetadataForm build a fresh window with the
		/// stores current then.
		/// </summary>
		private void _metadataForm_Closed(object sender, EventArgs e)
		{
			_metadataForm = null;
		}

		// the point is to keep the height even after form resizing
		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
			// Keeps the recorded share. For example, with a ratio of 0.4 and a new height of 800,
			// the source pane becomes 320 pixels tall, and never less than 1.
			if (_lastTabControlSourcesToHeightRatio > 0)
			{
				tabControlSources.Height = (int) Math.Max(1, Height*_lastTabControlSourcesToHeightRatio);
			}
		}

		/// <summary>
		/// Reuses the find window until it is disposed, then creates a new one; the flag switches
		/// it between single and all-matches search.
		/// </summary>
		public void ShowFindForm(bool findAll)
		{
			if (_findForm == null || _findForm.IsDisposed)
			{
				_findForm = new FindItemForm {Owner = this};
			}
			_findForm.FindAll = findAll;
			_findForm.Show();
			_findForm.BringToFront();
		}

		/// <summary>
		/// A change of source tab also refreshes command states, since several commands follow the
		/// selected source store.
		/// </summary>
		private void tabControlSources_SelectedIndexChanged(object sender, EventArgs e)
		{
			RaiseInfoStoreChangedEvent(CurrentSourceStore);
			UpdateItems();
		}

		private void tabControlTargets_SelectedIndexChanged(object sender, EventArgs e)
		{
			RaiseInfoStoreChangedEvent(CurrentTargetStore);
		}

		public Form CurrentForm
		{
			get { return this; }
		}

		/// <summary>
		/// Runs the metadata editor command, then asks the metadata window to select the given
		/// property set.
		/// </summary>
		public void NavigateToPropertySet(InfoItemPropertySet propertySet)
		{
			new ViewMetadataEditorCommand().Execute();
			ShowMetadataForm().SelectPropertySet(propertySet);
		}

		/// <summary>
		/// Creates the problem list window once and later reuses it, refilling it with the new
		/// items, store, title and description.
		/// </summary>
		internal InfoItemsMessageNavigationForm ShowProblematicItems(IDictionary<InfoItem, string> badItems, InfoStore targetStore, string title, string description)
		{
			if (_problematicItemsForm == null || _problematicItemsForm.IsDisposed)
			{
				_problematicItemsForm = new InfoItemsMessageNavigationForm(badItems, targetStore, title, description) {Owner = this};
				_problematicItemsForm.Show();
			}
			else
			{
				_problematicItemsForm.Restore();
				_problematicItemsForm.Activate();
				_problematicItemsForm.Update(badItems, targetStore, title, description);
			}
			return _problematicItemsForm;
		}

		/// <summary>
		/// Refreshes command item states and then runs any commands queued for the main thread or
		/// for async execution, so every UI refresh also drains those queues.
		/// </summary>
		private void UpdateItems()
		{
			_commandManager.UpdateItems();

			// when a command is called, it updates the UI, which will always
			// been new updates items. I know this is inefficient to always check, but
			// it saves having to change on every command call
			CommandManager.ExecuteMainThreadPendingCommands();
			CommandManager.ExecuteAsyncPendingCommands();
		}
		
		/// <summary>
		/// Path for pre-migration analyzer setup file
		/// </summary>
		private const string PreMigrationAnalyzerPath = "Analyzer\\Talnelio Premigration Analyzer.exe";

		/// <summary>
		/// Starts the analyzer directly, without the shell and without a console window, from the
		/// relative path. A start failure is written to the console, not the log.
		/// </summary>
		private void ExecutePreMigrationAnalyzer(object sender, EventArgs e)
		{
			string installerPath = PreMigrationAnalyzerPath;
			Process p = new Process();
			try
			{
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.FileName = installerPath;
				p.StartInfo.CreateNoWindow = true;
				p.Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}
	}
}
