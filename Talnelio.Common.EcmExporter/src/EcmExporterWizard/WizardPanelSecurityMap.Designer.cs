using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.Common.EcmExporterWizard
{
    public partial class WizardPanelSecurityMap
    {
        private IContainer components;
        private TabControl tabControl;
        private TabPage tabPageSecurity;
        private TableLayoutPanel tableLayoutPanelSecurity;
        private FlowLayoutPanel flowLayoutPanelSourceFilter;
        private CheckBox cbSourceUsers;
        private CheckBox cbSourceGroups;
        private FlowLayoutPanel flowLayoutPanelTargetFilter;
        private CheckBox cbTargetUsers;
        private CheckBox cbTargetGroups;
        private FlowLayoutPanel flowLayoutPanelMapButtons;
        private Button _buttonSetAsMapping;
        private Button _buttonSuggestMapping;
        private TabPage tabPageRoles;
        private TableLayoutPanel tableLayoutPanelMain;
        private TableLayoutPanel tableLayoutPanelTop;
        private PHTextBox tbMappedFilter;
        private FlowLayoutPanel flowLayoutPanelMappedButtons;
        private Button _buttonLogClear;
        private ListView _mappedItemsList;
        private Label labelMapped;
        private PHTextBox tbTargetFilter;
        private PHTextBox tbSourceFilter;
        private PHTextBox textBoxTargetUrl;
        private ListView _targetList;
        private ColumnHeader columnHeaderTarget;
        private ListView _sourceList;
        private ColumnHeader columnHeaderSource;
        private ColumnHeader columnHeaderMappedSource;
        private ColumnHeader columnHeaderMappedTarget;
        private TableLayoutPanel tableLayoutPanelRoles;
        private ListView _roleMappedList;
        private ColumnHeader columnHeaderRoleMappedSource;
        private ColumnHeader columnHeaderRoleMappedTarget;
        private FlowLayoutPanel flowLayoutPanelRoleButtons;
        private Button _buttonRoleMap;
        private Button _buttonRoleSuggest;
        private FlowLayoutPanel flowLayoutPanelRoleMappedButtons;
        private Button _buttonRoleClear;
        private Label labelRoleMapped;
        private PHTextBox tbRoleMappedFilter;
        private PHTextBox tbRoleTargetFilter;
        private PHTextBox tbRoleSourceFilter;
        private ListView _roleListTarget;
        private ColumnHeader columnHeaderRoleTarget;
        private ListView _roleListSource;
        private ColumnHeader columnHeaderRoleSource;
        private Button btnImport;
        private ToolTip toolTip;
        private TableLayoutPanel tableLayoutPanelUrl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.tabControl = new TabControl();
            this.tabPageSecurity = new TabPage();
            this.tableLayoutPanelSecurity = new TableLayoutPanel();
            this._mappedItemsList = new ListView();
            this.columnHeaderMappedSource = new ColumnHeader();
            this.columnHeaderMappedTarget = new ColumnHeader();
            this.flowLayoutPanelSourceFilter = new FlowLayoutPanel();
            this.cbSourceUsers = new CheckBox();
            this.cbSourceGroups = new CheckBox();
            this.flowLayoutPanelTargetFilter = new FlowLayoutPanel();
            this.cbTargetUsers = new CheckBox();
            this.cbTargetGroups = new CheckBox();
            this.flowLayoutPanelMapButtons = new FlowLayoutPanel();
            this._buttonSetAsMapping = new Button();
            this._buttonSuggestMapping = new Button();
            this.flowLayoutPanelMappedButtons = new FlowLayoutPanel();
            this._buttonLogClear = new Button();
            this.labelMapped = new Label();
            this.tbMappedFilter = new PHTextBox();
            this.tbTargetFilter = new PHTextBox();
            this.tbSourceFilter = new PHTextBox();
            this._targetList = new ListView();
            this.columnHeaderTarget = new ColumnHeader();
            this._sourceList = new ListView();
            this.columnHeaderSource = new ColumnHeader();
            this.tabPageRoles = new TabPage();
            this.tableLayoutPanelRoles = new TableLayoutPanel();
            this._roleMappedList = new ListView();
            this.columnHeaderRoleMappedSource = new ColumnHeader();
            this.columnHeaderRoleMappedTarget = new ColumnHeader();
            this.flowLayoutPanelRoleButtons = new FlowLayoutPanel();
            this._buttonRoleMap = new Button();
            this._buttonRoleSuggest = new Button();
            this.flowLayoutPanelRoleMappedButtons = new FlowLayoutPanel();
            this._buttonRoleClear = new Button();
            this.labelRoleMapped = new Label();
            this.tbRoleMappedFilter = new PHTextBox();
            this.tbRoleTargetFilter = new PHTextBox();
            this.tbRoleSourceFilter = new PHTextBox();
            this._roleListTarget = new ListView();
            this.columnHeaderRoleTarget = new ColumnHeader();
            this._roleListSource = new ListView();
            this.columnHeaderRoleSource = new ColumnHeader();
            this.tableLayoutPanelMain = new TableLayoutPanel();
            this.tableLayoutPanelTop = new TableLayoutPanel();
            this.tableLayoutPanelUrl = new TableLayoutPanel();
            this.btnImport = new Button();
            this.textBoxTargetUrl = new PHTextBox();
            this.toolTip = new ToolTip(this.components);
            this.tabControl.SuspendLayout();
            this.tabPageSecurity.SuspendLayout();
            this.tableLayoutPanelSecurity.SuspendLayout();
            this.flowLayoutPanelSourceFilter.SuspendLayout();
            this.flowLayoutPanelTargetFilter.SuspendLayout();
            this.flowLayoutPanelMapButtons.SuspendLayout();
            this.flowLayoutPanelMappedButtons.SuspendLayout();
            this.tabPageRoles.SuspendLayout();
            this.tableLayoutPanelRoles.SuspendLayout();
            this.flowLayoutPanelRoleButtons.SuspendLayout();
            this.flowLayoutPanelRoleMappedButtons.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanelTop.SuspendLayout();
            this.tableLayoutPanelUrl.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageSecurity);
            this.tabControl.Controls.Add(this.tabPageRoles);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(3, 43);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(708, 437);
            this.tabControl.TabIndex = 4;
            // 
            // tabPageSecurity
            // 
            this.tabPageSecurity.Controls.Add(this.tableLayoutPanelSecurity);
            this.tabPageSecurity.Location = new Point(4, 22);
            this.tabPageSecurity.Name = "tabPageSecurity";
            this.tabPageSecurity.Padding = new Padding(3);
            this.tabPageSecurity.Size = new Size(700, 411);
            this.tabPageSecurity.TabIndex = 0;
            this.tabPageSecurity.Text = "Users and Groups";
            this.tabPageSecurity.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelSecurity
            // 
            this.tableLayoutPanelSecurity.ColumnCount = 3;
            this.tableLayoutPanelSecurity.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelSecurity.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelSecurity.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            this.tableLayoutPanelSecurity.Controls.Add(this._mappedItemsList, 0, 4);
            this.tableLayoutPanelSecurity.Controls.Add(this.flowLayoutPanelSourceFilter, 0, 1);
            this.tableLayoutPanelSecurity.Controls.Add(this.flowLayoutPanelTargetFilter, 1, 1);
            this.tableLayoutPanelSecurity.Controls.Add(this.flowLayoutPanelMapButtons, 2, 0);
            this.tableLayoutPanelSecurity.Controls.Add(this.flowLayoutPanelMappedButtons, 2, 4);
            this.tableLayoutPanelSecurity.Controls.Add(this.labelMapped, 0, 3);
            this.tableLayoutPanelSecurity.Controls.Add(this.tbMappedFilter, 0, 5);
            this.tableLayoutPanelSecurity.Controls.Add(this.tbTargetFilter, 1, 2);
            this.tableLayoutPanelSecurity.Controls.Add(this.tbSourceFilter, 0, 2);
            this.tableLayoutPanelSecurity.Controls.Add(this._targetList, 1, 0);
            this.tableLayoutPanelSecurity.Controls.Add(this._sourceList, 0, 0);
            this.tableLayoutPanelSecurity.Dock = DockStyle.Fill;
            this.tableLayoutPanelSecurity.Location = new Point(3, 3);
            this.tableLayoutPanelSecurity.Name = "tableLayoutPanelSecurity";
            this.tableLayoutPanelSecurity.RowCount = 6;
            this.tableLayoutPanelSecurity.RowStyles.Add(new RowStyle(SizeType.Percent, 65F));
            this.tableLayoutPanelSecurity.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            this.tableLayoutPanelSecurity.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelSecurity.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelSecurity.RowStyles.Add(new RowStyle(SizeType.Percent, 35F));
            this.tableLayoutPanelSecurity.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelSecurity.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelSecurity.Size = new Size(694, 405);
            this.tableLayoutPanelSecurity.TabIndex = 2;
            // 
            // _mappedItemsList
            // 
            this._mappedItemsList.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderMappedSource,
            this.columnHeaderMappedTarget});
            this.tableLayoutPanelSecurity.SetColumnSpan(this._mappedItemsList, 2);
            this._mappedItemsList.Dock = DockStyle.Fill;
            this._mappedItemsList.FullRowSelect = true;
            this._mappedItemsList.HideSelection = false;
            this._mappedItemsList.Location = new Point(3, 272);
            this._mappedItemsList.Name = "_mappedItemsList";
            this._mappedItemsList.Size = new Size(608, 103);
            this._mappedItemsList.TabIndex = 1;
            this._mappedItemsList.UseCompatibleStateImageBehavior = false;
            this._mappedItemsList.View = View.Details;
            this._mappedItemsList.SelectedIndexChanged += new System.EventHandler(this._mappedItemsList_SelectedIndexChanged);
            // 
            // columnHeaderMappedSource
            // 
            this.columnHeaderMappedSource.Text = "Source";
            this.columnHeaderMappedSource.Width = 196;
            // 
            // columnHeaderMappedTarget
            // 
            this.columnHeaderMappedTarget.Text = "Target";
            this.columnHeaderMappedTarget.Width = 204;
            // 
            // flowLayoutPanelSourceFilter
            // 
            this.flowLayoutPanelSourceFilter.Controls.Add(this.cbSourceUsers);
            this.flowLayoutPanelSourceFilter.Controls.Add(this.cbSourceGroups);
            this.flowLayoutPanelSourceFilter.Dock = DockStyle.Fill;
            this.flowLayoutPanelSourceFilter.Location = new Point(3, 206);
            this.flowLayoutPanelSourceFilter.Name = "flowLayoutPanelSourceFilter";
            this.flowLayoutPanelSourceFilter.Size = new Size(301, 21);
            this.flowLayoutPanelSourceFilter.TabIndex = 5;
            // 
            // cbSourceUsers
            // 
            this.cbSourceUsers.AutoSize = true;
            this.cbSourceUsers.Checked = true;
            this.cbSourceUsers.CheckState = CheckState.Checked;
            this.cbSourceUsers.Location = new Point(3, 3);
            this.cbSourceUsers.Name = "cbSourceUsers";
            this.cbSourceUsers.Size = new Size(53, 17);
            this.cbSourceUsers.TabIndex = 7;
            this.cbSourceUsers.Text = "Users";
            this.cbSourceUsers.UseVisualStyleBackColor = true;
            this.cbSourceUsers.CheckedChanged += new System.EventHandler(this.cbSource_CheckedChanged);
            // 
            // cbSourceGroups
            // 
            this.cbSourceGroups.AutoSize = true;
            this.cbSourceGroups.Checked = true;
            this.cbSourceGroups.CheckState = CheckState.Checked;
            this.cbSourceGroups.Location = new Point(62, 3);
            this.cbSourceGroups.Name = "cbSourceGroups";
            this.cbSourceGroups.Size = new Size(60, 17);
            this.cbSourceGroups.TabIndex = 8;
            this.cbSourceGroups.Text = "Groups";
            this.cbSourceGroups.UseVisualStyleBackColor = true;
            this.cbSourceGroups.CheckedChanged += new System.EventHandler(this.cbSource_CheckedChanged);
            // 
            // flowLayoutPanelTargetFilter
            // 
            this.flowLayoutPanelTargetFilter.Controls.Add(this.cbTargetUsers);
            this.flowLayoutPanelTargetFilter.Controls.Add(this.cbTargetGroups);
            this.flowLayoutPanelTargetFilter.Dock = DockStyle.Fill;
            this.flowLayoutPanelTargetFilter.Location = new Point(310, 206);
            this.flowLayoutPanelTargetFilter.Name = "flowLayoutPanelTargetFilter";
            this.flowLayoutPanelTargetFilter.Size = new Size(301, 21);
            this.flowLayoutPanelTargetFilter.TabIndex = 6;
            // 
            // cbTargetUsers
            // 
            this.cbTargetUsers.AutoSize = true;
            this.cbTargetUsers.Checked = true;
            this.cbTargetUsers.CheckState = CheckState.Checked;
            this.cbTargetUsers.Location = new Point(3, 3);
            this.cbTargetUsers.Name = "cbTargetUsers";
            this.cbTargetUsers.Size = new Size(53, 17);
            this.cbTargetUsers.TabIndex = 9;
            this.cbTargetUsers.Text = "Users";
            this.cbTargetUsers.UseVisualStyleBackColor = true;
            this.cbTargetUsers.CheckedChanged += new System.EventHandler(this.cbTarget_CheckedChanged);
            // 
            // cbTargetGroups
            // 
            this.cbTargetGroups.AutoSize = true;
            this.cbTargetGroups.Checked = true;
            this.cbTargetGroups.CheckState = CheckState.Checked;
            this.cbTargetGroups.Location = new Point(62, 3);
            this.cbTargetGroups.Name = "cbTargetGroups";
            this.cbTargetGroups.Size = new Size(60, 17);
            this.cbTargetGroups.TabIndex = 10;
            this.cbTargetGroups.Text = "Groups";
            this.cbTargetGroups.UseVisualStyleBackColor = true;
            this.cbTargetGroups.CheckedChanged += new System.EventHandler(this.cbTarget_CheckedChanged);
            // 
            // flowLayoutPanelMapButtons
            // 
            this.flowLayoutPanelMapButtons.Controls.Add(this._buttonSetAsMapping);
            this.flowLayoutPanelMapButtons.Controls.Add(this._buttonSuggestMapping);
            this.flowLayoutPanelMapButtons.Dock = DockStyle.Fill;
            this.flowLayoutPanelMapButtons.Location = new Point(617, 3);
            this.flowLayoutPanelMapButtons.Name = "flowLayoutPanelMapButtons";
            this.flowLayoutPanelMapButtons.Size = new Size(74, 197);
            this.flowLayoutPanelMapButtons.TabIndex = 7;
            // 
            // _buttonSetAsMapping
            // 
            this._buttonSetAsMapping.Enabled = false;
            this._buttonSetAsMapping.Location = new Point(3, 3);
            this._buttonSetAsMapping.Name = "_buttonSetAsMapping";
            this._buttonSetAsMapping.Size = new Size(65, 23);
            this._buttonSetAsMapping.TabIndex = 0;
            this._buttonSetAsMapping.Text = "Map";
            this._buttonSetAsMapping.UseVisualStyleBackColor = true;
            this._buttonSetAsMapping.Click += new System.EventHandler(this._buttonSetAsMapping_Click);
            // 
            // _buttonSuggestMapping
            // 
            this._buttonSuggestMapping.Location = new Point(3, 32);
            this._buttonSuggestMapping.Name = "_buttonSuggestMapping";
            this._buttonSuggestMapping.Size = new Size(65, 23);
            this._buttonSuggestMapping.TabIndex = 1;
            this._buttonSuggestMapping.Text = "Suggest";
            this._buttonSuggestMapping.UseVisualStyleBackColor = true;
            this._buttonSuggestMapping.Click += new System.EventHandler(this._buttonSuggestMapping_Click);
            // 
            // flowLayoutPanelMappedButtons
            // 
            this.flowLayoutPanelMappedButtons.Controls.Add(this._buttonLogClear);
            this.flowLayoutPanelMappedButtons.Dock = DockStyle.Fill;
            this.flowLayoutPanelMappedButtons.Location = new Point(617, 272);
            this.flowLayoutPanelMappedButtons.Name = "flowLayoutPanelMappedButtons";
            this.flowLayoutPanelMappedButtons.Size = new Size(74, 103);
            this.flowLayoutPanelMappedButtons.TabIndex = 14;
            // 
            // _buttonLogClear
            // 
            this._buttonLogClear.Enabled = false;
            this._buttonLogClear.Location = new Point(3, 3);
            this._buttonLogClear.Name = "_buttonLogClear";
            this._buttonLogClear.Size = new Size(65, 23);
            this._buttonLogClear.TabIndex = 0;
            this._buttonLogClear.Text = "Remove";
            this._buttonLogClear.UseVisualStyleBackColor = true;
            this._buttonLogClear.Click += new System.EventHandler(this._buttonLogClear_Click);
            // 
            // labelMapped
            // 
            this.labelMapped.AutoSize = true;
            this.tableLayoutPanelSecurity.SetColumnSpan(this.labelMapped, 2);
            this.labelMapped.Location = new Point(3, 256);
            this.labelMapped.Name = "labelMapped";
            this.labelMapped.Size = new Size(49, 13);
            this.labelMapped.TabIndex = 0;
            this.labelMapped.Text = "Mappings";
            // 
            // tbMappedFilter
            // 
            this.tableLayoutPanelSecurity.SetColumnSpan(this.tbMappedFilter, 2);
            this.tbMappedFilter.Dock = DockStyle.Top;
            this.tbMappedFilter.ForeColor = Color.Gray;
            this.tbMappedFilter.Location = new Point(3, 381);
            this.tbMappedFilter.Name = "tbMappedFilter";
            this.tbMappedFilter.PlaceHolderText = "Filter mappings";
            this.tbMappedFilter.Size = new Size(608, 20);
            this.tbMappedFilter.TabIndex = 6;
            this.tbMappedFilter.Text = "Filter mappings";
            this.tbMappedFilter.TextChanged += new System.EventHandler(this.tbMappedFilter_TextChanged);
            // 
            // tbTargetFilter
            // 
            this.tbTargetFilter.Dock = DockStyle.Top;
            this.tbTargetFilter.ForeColor = Color.Gray;
            this.tbTargetFilter.Location = new Point(310, 233);
            this.tbTargetFilter.Name = "tbTargetFilter";
            this.tbTargetFilter.PlaceHolderText = "Filter target";
            this.tbTargetFilter.Size = new Size(301, 20);
            this.tbTargetFilter.TabIndex = 15;
            this.tbTargetFilter.Text = "Filter target";
            this.tbTargetFilter.TextChanged += new System.EventHandler(this.tbTargetFilter_TextChanged);
            // 
            // tbSourceFilter
            // 
            this.tbSourceFilter.Dock = DockStyle.Top;
            this.tbSourceFilter.ForeColor = Color.Gray;
            this.tbSourceFilter.Location = new Point(3, 233);
            this.tbSourceFilter.Name = "tbSourceFilter";
            this.tbSourceFilter.PlaceHolderText = "Filter source";
            this.tbSourceFilter.Size = new Size(301, 20);
            this.tbSourceFilter.TabIndex = 16;
            this.tbSourceFilter.Text = "Filter source";
            this.tbSourceFilter.TextChanged += new System.EventHandler(this.tbSourceFilter_TextChanged);
            // 
            // _targetList
            // 
            this._targetList.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderTarget});
            this._targetList.Dock = DockStyle.Fill;
            this._targetList.FullRowSelect = true;
            this._targetList.HideSelection = false;
            this._targetList.Location = new Point(310, 3);
            this._targetList.MultiSelect = false;
            this._targetList.Name = "_targetList";
            this._targetList.Size = new Size(301, 197);
            this._targetList.TabIndex = 19;
            this._targetList.UseCompatibleStateImageBehavior = false;
            this._targetList.View = View.Details;
            this._targetList.SelectedIndexChanged += new System.EventHandler(this.SecurityLists_SelectedIndexChanged);
            // 
            // columnHeaderTarget
            // 
            this.columnHeaderTarget.Text = "Target";
            this.columnHeaderTarget.Width = 238;
            // 
            // _sourceList
            // 
            this._sourceList.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderSource});
            this._sourceList.Dock = DockStyle.Fill;
            this._sourceList.FullRowSelect = true;
            this._sourceList.HideSelection = false;
            this._sourceList.Location = new Point(3, 3);
            this._sourceList.Name = "_sourceList";
            this._sourceList.Size = new Size(301, 197);
            this._sourceList.TabIndex = 20;
            this._sourceList.UseCompatibleStateImageBehavior = false;
            this._sourceList.View = View.Details;
            this._sourceList.SelectedIndexChanged += new System.EventHandler(this.SecurityLists_SelectedIndexChanged);
            // 
            // columnHeaderSource
            // 
            this.columnHeaderSource.Text = "Source";
            this.columnHeaderSource.Width = 238;
            // 
            // tabPageRoles
            // 
            this.tabPageRoles.Controls.Add(this.tableLayoutPanelRoles);
            this.tabPageRoles.Location = new Point(4, 22);
            this.tabPageRoles.Name = "tabPageRoles";
            this.tabPageRoles.Padding = new Padding(3);
            this.tabPageRoles.Size = new Size(700, 411);
            this.tabPageRoles.TabIndex = 1;
            this.tabPageRoles.Text = "Roles";
            this.tabPageRoles.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelRoles
            // 
            this.tableLayoutPanelRoles.ColumnCount = 3;
            this.tableLayoutPanelRoles.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelRoles.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelRoles.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            this.tableLayoutPanelRoles.Controls.Add(this._roleMappedList, 0, 3);
            this.tableLayoutPanelRoles.Controls.Add(this.flowLayoutPanelRoleButtons, 2, 0);
            this.tableLayoutPanelRoles.Controls.Add(this.flowLayoutPanelRoleMappedButtons, 2, 3);
            this.tableLayoutPanelRoles.Controls.Add(this.labelRoleMapped, 0, 2);
            this.tableLayoutPanelRoles.Controls.Add(this.tbRoleMappedFilter, 0, 4);
            this.tableLayoutPanelRoles.Controls.Add(this.tbRoleTargetFilter, 1, 1);
            this.tableLayoutPanelRoles.Controls.Add(this.tbRoleSourceFilter, 0, 1);
            this.tableLayoutPanelRoles.Controls.Add(this._roleListTarget, 1, 0);
            this.tableLayoutPanelRoles.Controls.Add(this._roleListSource, 0, 0);
            this.tableLayoutPanelRoles.Dock = DockStyle.Fill;
            this.tableLayoutPanelRoles.Location = new Point(3, 3);
            this.tableLayoutPanelRoles.Name = "tableLayoutPanelRoles";
            this.tableLayoutPanelRoles.RowCount = 5;
            this.tableLayoutPanelRoles.RowStyles.Add(new RowStyle(SizeType.Percent, 63.94231F));
            this.tableLayoutPanelRoles.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelRoles.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelRoles.RowStyles.Add(new RowStyle(SizeType.Percent, 36.05769F));
            this.tableLayoutPanelRoles.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelRoles.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelRoles.Size = new Size(694, 405);
            this.tableLayoutPanelRoles.TabIndex = 3;
            // 
            // _roleMappedList
            // 
            this._roleMappedList.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderRoleMappedSource,
            this.columnHeaderRoleMappedTarget});
            this.tableLayoutPanelRoles.SetColumnSpan(this._roleMappedList, 2);
            this._roleMappedList.Dock = DockStyle.Fill;
            this._roleMappedList.FullRowSelect = true;
            this._roleMappedList.HideSelection = false;
            this._roleMappedList.Location = new Point(3, 259);
            this._roleMappedList.Name = "_roleMappedList";
            this._roleMappedList.Size = new Size(608, 116);
            this._roleMappedList.TabIndex = 1;
            this._roleMappedList.UseCompatibleStateImageBehavior = false;
            this._roleMappedList.View = View.Details;
            this._roleMappedList.SelectedIndexChanged += new System.EventHandler(this._roleMappedList_SelectedIndexChanged);
            // 
            // columnHeaderRoleMappedSource
            // 
            this.columnHeaderRoleMappedSource.Text = "Source";
            this.columnHeaderRoleMappedSource.Width = 196;
            // 
            // columnHeaderRoleMappedTarget
            // 
            this.columnHeaderRoleMappedTarget.Text = "Target";
            this.columnHeaderRoleMappedTarget.Width = 204;
            // 
            // flowLayoutPanelRoleButtons
            // 
            this.flowLayoutPanelRoleButtons.Controls.Add(this._buttonRoleMap);
            this.flowLayoutPanelRoleButtons.Controls.Add(this._buttonRoleSuggest);
            this.flowLayoutPanelRoleButtons.Dock = DockStyle.Fill;
            this.flowLayoutPanelRoleButtons.Location = new Point(617, 3);
            this.flowLayoutPanelRoleButtons.Name = "flowLayoutPanelRoleButtons";
            this.flowLayoutPanelRoleButtons.Size = new Size(74, 211);
            this.flowLayoutPanelRoleButtons.TabIndex = 7;
            // 
            // _buttonRoleMap
            // 
            this._buttonRoleMap.Enabled = false;
            this._buttonRoleMap.Location = new Point(3, 3);
            this._buttonRoleMap.Name = "_buttonRoleMap";
            this._buttonRoleMap.Size = new Size(65, 23);
            this._buttonRoleMap.TabIndex = 0;
            this._buttonRoleMap.Text = "Map";
            this._buttonRoleMap.UseVisualStyleBackColor = true;
            this._buttonRoleMap.Click += new System.EventHandler(this._buttonRoleMap_Click);
            // 
            // _buttonRoleSuggest
            // 
            this._buttonRoleSuggest.Enabled = false;
            this._buttonRoleSuggest.Location = new Point(3, 32);
            this._buttonRoleSuggest.Name = "_buttonRoleSuggest";
            this._buttonRoleSuggest.Size = new Size(65, 23);
            this._buttonRoleSuggest.TabIndex = 1;
            this._buttonRoleSuggest.Text = "Suggest";
            this._buttonRoleSuggest.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanelRoleMappedButtons
            // 
            this.flowLayoutPanelRoleMappedButtons.Controls.Add(this._buttonRoleClear);
            this.flowLayoutPanelRoleMappedButtons.Dock = DockStyle.Fill;
            this.flowLayoutPanelRoleMappedButtons.Location = new Point(617, 259);
            this.flowLayoutPanelRoleMappedButtons.Name = "flowLayoutPanelRoleMappedButtons";
            this.flowLayoutPanelRoleMappedButtons.Size = new Size(74, 116);
            this.flowLayoutPanelRoleMappedButtons.TabIndex = 14;
            // 
            // _buttonRoleClear
            // 
            this._buttonRoleClear.Enabled = false;
            this._buttonRoleClear.Location = new Point(3, 3);
            this._buttonRoleClear.Name = "_buttonRoleClear";
            this._buttonRoleClear.Size = new Size(65, 23);
            this._buttonRoleClear.TabIndex = 0;
            this._buttonRoleClear.Text = "Remove";
            this._buttonRoleClear.UseVisualStyleBackColor = true;
            this._buttonRoleClear.Click += new System.EventHandler(this._buttonRoleClear_Click);
            // 
            // labelRoleMapped
            // 
            this.labelRoleMapped.AutoSize = true;
            this.tableLayoutPanelRoles.SetColumnSpan(this.labelRoleMapped, 2);
            this.labelRoleMapped.Location = new Point(3, 243);
            this.labelRoleMapped.Name = "labelRoleMapped";
            this.labelRoleMapped.Size = new Size(49, 13);
            this.labelRoleMapped.TabIndex = 0;
            this.labelRoleMapped.Text = "Mappings";
            // 
            // tbRoleMappedFilter
            // 
            this.tableLayoutPanelRoles.SetColumnSpan(this.tbRoleMappedFilter, 2);
            this.tbRoleMappedFilter.Dock = DockStyle.Top;
            this.tbRoleMappedFilter.ForeColor = Color.Gray;
            this.tbRoleMappedFilter.Location = new Point(3, 381);
            this.tbRoleMappedFilter.Name = "tbRoleMappedFilter";
            this.tbRoleMappedFilter.PlaceHolderText = "Filter mappings";
            this.tbRoleMappedFilter.Size = new Size(608, 20);
            this.tbRoleMappedFilter.TabIndex = 6;
            this.tbRoleMappedFilter.Text = "Filter mappings";
            this.tbRoleMappedFilter.TextChanged += new System.EventHandler(this.tbRoleMappedFilter_TextChanged);
            // 
            // tbRoleTargetFilter
            // 
            this.tbRoleTargetFilter.Dock = DockStyle.Top;
            this.tbRoleTargetFilter.ForeColor = Color.Gray;
            this.tbRoleTargetFilter.Location = new Point(310, 220);
            this.tbRoleTargetFilter.Name = "tbRoleTargetFilter";
            this.tbRoleTargetFilter.PlaceHolderText = "Filter target";
            this.tbRoleTargetFilter.Size = new Size(301, 20);
            this.tbRoleTargetFilter.TabIndex = 15;
            this.tbRoleTargetFilter.Text = "Filter target";
            this.tbRoleTargetFilter.TextChanged += new System.EventHandler(this.tbRoleTargetFilter_TextChanged);
            // 
            // tbRoleSourceFilter
            // 
            this.tbRoleSourceFilter.Dock = DockStyle.Top;
            this.tbRoleSourceFilter.ForeColor = Color.Gray;
            this.tbRoleSourceFilter.Location = new Point(3, 220);
            this.tbRoleSourceFilter.Name = "tbRoleSourceFilter";
            this.tbRoleSourceFilter.PlaceHolderText = "Filter source";
            this.tbRoleSourceFilter.Size = new Size(301, 20);
            this.tbRoleSourceFilter.TabIndex = 16;
            this.tbRoleSourceFilter.Text = "Filter source";
            this.tbRoleSourceFilter.TextChanged += new System.EventHandler(this.tbRoleSourceFilter_TextChanged);
            // 
            // _roleListTarget
            // 
            this._roleListTarget.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderRoleTarget});
            this._roleListTarget.Dock = DockStyle.Fill;
            this._roleListTarget.FullRowSelect = true;
            this._roleListTarget.HideSelection = false;
            this._roleListTarget.Location = new Point(310, 3);
            this._roleListTarget.MultiSelect = false;
            this._roleListTarget.Name = "_roleListTarget";
            this._roleListTarget.Size = new Size(301, 211);
            this._roleListTarget.TabIndex = 19;
            this._roleListTarget.UseCompatibleStateImageBehavior = false;
            this._roleListTarget.View = View.Details;
            this._roleListTarget.SelectedIndexChanged += new System.EventHandler(this.RoleListSource_SelectedIndexChanged);
            // 
            // columnHeaderRoleTarget
            // 
            this.columnHeaderRoleTarget.Text = "Target";
            this.columnHeaderRoleTarget.Width = 238;
            // 
            // _roleListSource
            // 
            this._roleListSource.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderRoleSource});
            this._roleListSource.Dock = DockStyle.Fill;
            this._roleListSource.FullRowSelect = true;
            this._roleListSource.HideSelection = false;
            this._roleListSource.Location = new Point(3, 3);
            this._roleListSource.Name = "_roleListSource";
            this._roleListSource.Size = new Size(301, 211);
            this._roleListSource.TabIndex = 20;
            this._roleListSource.UseCompatibleStateImageBehavior = false;
            this._roleListSource.View = View.Details;
            this._roleListSource.SelectedIndexChanged += new System.EventHandler(this.RoleListSource_SelectedIndexChanged);
            // 
            // columnHeaderRoleSource
            // 
            this.columnHeaderRoleSource.Text = "Source";
            this.columnHeaderRoleSource.Width = 238;
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.tabControl, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelTop, 0, 0);
            this.tableLayoutPanelMain.Dock = DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 4;
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.Size = new Size(714, 483);
            this.tableLayoutPanelMain.TabIndex = 6;
            // 
            // tableLayoutPanelTop
            // 
            this.tableLayoutPanelTop.ColumnCount = 1;
            this.tableLayoutPanelTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelTop.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelTop.Controls.Add(this.tableLayoutPanelUrl, 0, 0);
            this.tableLayoutPanelTop.Dock = DockStyle.Top;
            this.tableLayoutPanelTop.Location = new Point(3, 3);
            this.tableLayoutPanelTop.Name = "tableLayoutPanelTop";
            this.tableLayoutPanelTop.RowCount = 1;
            this.tableLayoutPanelTop.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelTop.Size = new Size(708, 34);
            this.tableLayoutPanelTop.TabIndex = 6;
            // 
            // tableLayoutPanelUrl
            // 
            this.tableLayoutPanelUrl.ColumnCount = 2;
            this.tableLayoutPanelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 94F));
            this.tableLayoutPanelUrl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanelUrl.Controls.Add(this.btnImport, 1, 0);
            this.tableLayoutPanelUrl.Controls.Add(this.textBoxTargetUrl, 0, 0);
            this.tableLayoutPanelUrl.Dock = DockStyle.Fill;
            this.tableLayoutPanelUrl.Location = new Point(3, 3);
            this.tableLayoutPanelUrl.Name = "tableLayoutPanelUrl";
            this.tableLayoutPanelUrl.RowCount = 1;
            this.tableLayoutPanelUrl.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelUrl.Size = new Size(702, 28);
            this.tableLayoutPanelUrl.TabIndex = 0;
            // 
            // btnImport
            // 
            this.btnImport.AutoSize = true;
            this.btnImport.Location = new Point(611, 3);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new Size(86, 22);
            this.btnImport.TabIndex = 1;
            this.btnImport.Text = "Load";
            this.toolTip.SetToolTip(this.btnImport, "Load the security entities of the target site");
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // textBoxTargetUrl
            // 
            this.textBoxTargetUrl.Dock = DockStyle.Top;
            this.textBoxTargetUrl.ForeColor = Color.Gray;
            this.textBoxTargetUrl.Location = new Point(3, 3);
            this.textBoxTargetUrl.Name = "textBoxTargetUrl";
            this.textBoxTargetUrl.PlaceHolderText = "Target site URL";
            this.textBoxTargetUrl.Size = new Size(602, 20);
            this.textBoxTargetUrl.TabIndex = 2;
            this.toolTip.SetToolTip(this.textBoxTargetUrl, "The URL of the target site");
            // 
            // WizardPanelSecurityMap
            // 
            this.ClientSize = new Size(714, 483);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.MinimumSize = new Size(730, 520);
            this.Name = "WizardPanelSecurityMap";
            this.Text = "Security Mapping";
            this.tabControl.ResumeLayout(false);
            this.tabPageSecurity.ResumeLayout(false);
            this.tableLayoutPanelSecurity.ResumeLayout(false);
            this.tableLayoutPanelSecurity.PerformLayout();
            this.flowLayoutPanelSourceFilter.ResumeLayout(false);
            this.flowLayoutPanelSourceFilter.PerformLayout();
            this.flowLayoutPanelTargetFilter.ResumeLayout(false);
            this.flowLayoutPanelTargetFilter.PerformLayout();
            this.flowLayoutPanelMapButtons.ResumeLayout(false);
            this.flowLayoutPanelMappedButtons.ResumeLayout(false);
            this.tabPageRoles.ResumeLayout(false);
            this.tableLayoutPanelRoles.ResumeLayout(false);
            this.tableLayoutPanelRoles.PerformLayout();
            this.flowLayoutPanelRoleButtons.ResumeLayout(false);
            this.flowLayoutPanelRoleMappedButtons.ResumeLayout(false);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelTop.ResumeLayout(false);
            this.tableLayoutPanelUrl.ResumeLayout(false);
            this.tableLayoutPanelUrl.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
