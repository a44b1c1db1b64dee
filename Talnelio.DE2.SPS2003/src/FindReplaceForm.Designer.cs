using System.Windows.Forms;
namespace Talnelio.DE2.SPS2003
{
    partial class FindReplaceForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TextBox textBox_Find;
        private TextBox textBox_Replace;
        private Label label1;
        private Label label2;
        private Button button_Find;
        private Button button_InverseSelection;
        private Button button_Rename;
        private Label label_TotalItems;
        private Label label_SelectedItems;
        private Button button_Cancel;
        private CheckBox checkBox_MatchCase;
        private BindingSource dataItemBindingSource;
        private DataGridView dataItemDataGridView;
        private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private CheckBox checkBox_ReplaceSuffix;
        private DataGridViewImageColumn dataGridViewIconColumn;
        private DataGridViewTextBoxColumn Url;
        private ProgressBar progressBar1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.ComponentModel.BackgroundWorker backgroundWorker2;
        private System.ComponentModel.BackgroundWorker displayItemBGWorker;
        private Button buttonTruncateLongFilename;
        private System.ComponentModel.BackgroundWorker bgwTruncateLongFilename;
        private CheckBox checkBox_ReplaceName;
        private TextBox txtBox_FindReplaceFilePath;
        private Button btn_BrowseFileReplaceMapFile;
        private OpenFileDialog openFindReplaceFileDialog;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ComboBox comboBox_SelectItem;
        private CheckBox chkBox_Folder;
        private CheckBox chkBox_Document;
        private Label lbl_SelectItem;
        private Button button_add_mapping;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.textBox_Find = new System.Windows.Forms.TextBox();
            this.textBox_Replace = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button_Find = new System.Windows.Forms.Button();
            this.button_InverseSelection = new System.Windows.Forms.Button();
            this.button_Rename = new System.Windows.Forms.Button();
            this.label_TotalItems = new System.Windows.Forms.Label();
            this.label_SelectedItems = new System.Windows.Forms.Label();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.checkBox_MatchCase = new System.Windows.Forms.CheckBox();
            this.dataItemDataGridView = new System.Windows.Forms.DataGridView();
            this.checkBox_ReplaceSuffix = new System.Windows.Forms.CheckBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
            this.displayItemBGWorker = new System.ComponentModel.BackgroundWorker();
            this.buttonTruncateLongFilename = new System.Windows.Forms.Button();
            this.bgwTruncateLongFilename = new System.ComponentModel.BackgroundWorker();
            this.checkBox_ReplaceName = new System.Windows.Forms.CheckBox();
            this.txtBox_FindReplaceFilePath = new System.Windows.Forms.TextBox();
            this.btn_BrowseFileReplaceMapFile = new System.Windows.Forms.Button();
            this.openFindReplaceFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.comboBox_SelectItem = new System.Windows.Forms.ComboBox();
            this.chkBox_Folder = new System.Windows.Forms.CheckBox();
            this.chkBox_Document = new System.Windows.Forms.CheckBox();
            this.lbl_SelectItem = new System.Windows.Forms.Label();
            this.button_add_mapping = new System.Windows.Forms.Button();
            this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataItemBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataItemDataGridView)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataItemBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // textBox_Find
            // 
            this.textBox_Find.Location = new System.Drawing.Point(38, 9);
            this.textBox_Find.Name = "textBox_Find";
            this.textBox_Find.Size = new System.Drawing.Size(104, 20);
            this.textBox_Find.TabIndex = 1;
            // 
            // textBox_Replace
            // 
            this.textBox_Replace.Location = new System.Drawing.Point(293, 10);
            this.textBox_Replace.Name = "textBox_Replace";
            this.textBox_Replace.Size = new System.Drawing.Size(104, 20);
            this.textBox_Replace.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Find:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(241, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "&Replace:";
            // 
            // button_Find
            // 
            this.button_Find.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Find.Location = new System.Drawing.Point(658, 39);
            this.button_Find.Name = "button_Find";
            this.button_Find.Size = new System.Drawing.Size(74, 23);
            this.button_Find.TabIndex = 7;
            this.button_Find.Text = "&List Items";
            this.button_Find.UseVisualStyleBackColor = true;
            this.button_Find.Click += new System.EventHandler(this.button_Find_Click);
            // 
            // button_InverseSelection
            // 
            this.button_InverseSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_InverseSelection.Location = new System.Drawing.Point(590, 367);
            this.button_InverseSelection.Name = "button_InverseSelection";
            this.button_InverseSelection.Size = new System.Drawing.Size(142, 23);
            this.button_InverseSelection.TabIndex = 13;
            this.button_InverseSelection.Text = "&Inverse Selection";
            this.button_InverseSelection.UseVisualStyleBackColor = true;
            this.button_InverseSelection.Click += new System.EventHandler(this.button_InverseSelection_Click);
            // 
            // button_Rename
            // 
            this.button_Rename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Rename.Location = new System.Drawing.Point(538, 409);
            this.button_Rename.Name = "button_Rename";
            this.button_Rename.Size = new System.Drawing.Size(93, 23);
            this.button_Rename.TabIndex = 18;
            this.button_Rename.Text = "Rename Items";
            this.button_Rename.UseVisualStyleBackColor = true;
            this.button_Rename.Click += new System.EventHandler(this.button_Rename_Click);
            // 
            // label_TotalItems
            // 
            this.label_TotalItems.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_TotalItems.AutoSize = true;
            this.label_TotalItems.Location = new System.Drawing.Point(12, 343);
            this.label_TotalItems.Name = "label_TotalItems";
            this.label_TotalItems.Size = new System.Drawing.Size(34, 13);
            this.label_TotalItems.TabIndex = 9;
            this.label_TotalItems.Text = "Total:";
            // 
            // label_SelectedItems
            // 
            this.label_SelectedItems.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_SelectedItems.AutoSize = true;
            this.label_SelectedItems.Location = new System.Drawing.Point(100, 343);
            this.label_SelectedItems.Name = "label_SelectedItems";
            this.label_SelectedItems.Size = new System.Drawing.Size(52, 13);
            this.label_SelectedItems.TabIndex = 10;
            this.label_SelectedItems.Text = "Selected:";
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(637, 409);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(95, 23);
            this.button_Cancel.TabIndex = 19;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // checkBox_MatchCase
            // 
            this.checkBox_MatchCase.AutoSize = true;
            this.checkBox_MatchCase.Location = new System.Drawing.Point(152, 11);
            this.checkBox_MatchCase.Name = "checkBox_MatchCase";
            this.checkBox_MatchCase.Size = new System.Drawing.Size(83, 17);
            this.checkBox_MatchCase.TabIndex = 2;
            this.checkBox_MatchCase.Text = "Match Case";
            this.checkBox_MatchCase.UseVisualStyleBackColor = true;
            // 
            // dataItemDataGridView
            // 
            this.dataItemDataGridView.AllowUserToAddRows = false;
            this.dataItemDataGridView.AllowUserToDeleteRows = false;
            this.dataItemDataGridView.AllowUserToOrderColumns = true;
            this.dataItemDataGridView.AllowUserToResizeRows = false;
            this.dataItemDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataItemDataGridView.AutoGenerateColumns = false;
            this.dataItemDataGridView.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dataItemDataGridView.CausesValidation = false;
            this.dataItemDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataItemDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataItemDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewCheckBoxColumn1,
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            this.dataItemDataGridView.DataSource = this.dataItemBindingSource;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataItemDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataItemDataGridView.Location = new System.Drawing.Point(12, 82);
            this.dataItemDataGridView.MultiSelect = false;
            this.dataItemDataGridView.Name = "dataItemDataGridView";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataItemDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataItemDataGridView.RowHeadersVisible = false;
            this.dataItemDataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataItemDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataItemDataGridView.ShowCellErrors = false;
            this.dataItemDataGridView.ShowCellToolTips = false;
            this.dataItemDataGridView.ShowEditingIcon = false;
            this.dataItemDataGridView.ShowRowErrors = false;
            this.dataItemDataGridView.Size = new System.Drawing.Size(720, 224);
            this.dataItemDataGridView.TabIndex = 8;
            this.dataItemDataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.DataGridView_CurrentCellDirtyStateChanged);
            // 
            // checkBox_ReplaceSuffix
            // 
            this.checkBox_ReplaceSuffix.AutoSize = true;
            this.checkBox_ReplaceSuffix.Location = new System.Drawing.Point(435, 54);
            this.checkBox_ReplaceSuffix.Name = "checkBox_ReplaceSuffix";
            this.checkBox_ReplaceSuffix.Size = new System.Drawing.Size(114, 17);
            this.checkBox_ReplaceSuffix.TabIndex = 6;
            this.checkBox_ReplaceSuffix.Text = "Replace extension";
            this.checkBox_ReplaceSuffix.UseVisualStyleBackColor = true;
            this.checkBox_ReplaceSuffix.CheckedChanged += new System.EventHandler(this.checkBox_ReplaceSuffix_CheckedChanged);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(15, 413);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(368, 16);
            this.progressBar1.TabIndex = 17;
            this.progressBar1.Visible = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // backgroundWorker2
            // 
            this.backgroundWorker2.WorkerReportsProgress = true;
            this.backgroundWorker2.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker2_DoWork);
            this.backgroundWorker2.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker2_ProgressChanged);
            this.backgroundWorker2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker2_RunWorkerCompleted);
            // 
            // displayItemBGWorker
            // 
            this.displayItemBGWorker.WorkerReportsProgress = true;
            this.displayItemBGWorker.WorkerSupportsCancellation = true;
            this.displayItemBGWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.displayItemBGWorker_DoWork);
            this.displayItemBGWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.displayItemBGWorker_ProgressChanged);
            this.displayItemBGWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.displayItemBGWorker_RunWorkerCompleted);
            // 
            // buttonTruncateLongFilename
            // 
            this.buttonTruncateLongFilename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonTruncateLongFilename.Location = new System.Drawing.Point(389, 409);
            this.buttonTruncateLongFilename.Name = "buttonTruncateLongFilename";
            this.buttonTruncateLongFilename.Size = new System.Drawing.Size(142, 23);
            this.buttonTruncateLongFilename.TabIndex = 14;
            this.buttonTruncateLongFilename.Text = "Truncate long item name";
            this.buttonTruncateLongFilename.UseVisualStyleBackColor = true;
            this.buttonTruncateLongFilename.Click += new System.EventHandler(this.buttonTruncateLongFilename_Click);
            // 
            // bgwTruncateLongFilename
            // 
            this.bgwTruncateLongFilename.WorkerReportsProgress = true;
            this.bgwTruncateLongFilename.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwTruncateLongFilename_DoWork);
            this.bgwTruncateLongFilename.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwTruncateLongFilename_ProgressChanged);
            this.bgwTruncateLongFilename.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwTruncateLongFilename_RunWorkerCompleted);
            // 
            // checkBox_ReplaceName
            // 
            this.checkBox_ReplaceName.AutoSize = true;
            this.checkBox_ReplaceName.Checked = true;
            this.checkBox_ReplaceName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_ReplaceName.Location = new System.Drawing.Point(435, 34);
            this.checkBox_ReplaceName.Name = "checkBox_ReplaceName";
            this.checkBox_ReplaceName.Size = new System.Drawing.Size(95, 17);
            this.checkBox_ReplaceName.TabIndex = 5;
            this.checkBox_ReplaceName.Text = "Replace name";
            this.checkBox_ReplaceName.UseVisualStyleBackColor = true;
            this.checkBox_ReplaceName.CheckedChanged += new System.EventHandler(this.checkBox_ReplaceName_CheckedChanged);
            // 
            // txtBox_FindReplaceFilePath
            // 
            this.txtBox_FindReplaceFilePath.Location = new System.Drawing.Point(6, 11);
            this.txtBox_FindReplaceFilePath.Name = "txtBox_FindReplaceFilePath";
            this.txtBox_FindReplaceFilePath.Size = new System.Drawing.Size(306, 20);
            this.txtBox_FindReplaceFilePath.TabIndex = 20;
            // 
            // btn_BrowseFileReplaceMapFile
            // 
            this.btn_BrowseFileReplaceMapFile.Location = new System.Drawing.Point(318, 9);
            this.btn_BrowseFileReplaceMapFile.Name = "btn_BrowseFileReplaceMapFile";
            this.btn_BrowseFileReplaceMapFile.Size = new System.Drawing.Size(75, 23);
            this.btn_BrowseFileReplaceMapFile.TabIndex = 21;
            this.btn_BrowseFileReplaceMapFile.Text = "Browse";
            this.btn_BrowseFileReplaceMapFile.UseVisualStyleBackColor = true;
            this.btn_BrowseFileReplaceMapFile.Click += new System.EventHandler(this.btn_BrowseFileReplaceMapFile_Click);
            // 
            // openFindReplaceFileDialog
            // 
            this.openFindReplaceFileDialog.FileName = "openFindReplaceFileDialog";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 9);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(417, 67);
            this.tabControl1.TabIndex = 23;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.textBox_Find);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.checkBox_MatchCase);
            this.tabPage1.Controls.Add(this.textBox_Replace);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(409, 41);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Single Input";
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage2.Controls.Add(this.txtBox_FindReplaceFilePath);
            this.tabPage2.Controls.Add(this.btn_BrowseFileReplaceMapFile);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(409, 41);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Use Mapping File";
            // 
            // comboBox_SelectItem
            // 
            this.comboBox_SelectItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_SelectItem.FormattingEnabled = true;
            this.comboBox_SelectItem.Items.AddRange(new object[] {
            "All Items",
            "Problematic Items"});
            this.comboBox_SelectItem.Location = new System.Drawing.Point(452, 337);
            this.comboBox_SelectItem.Name = "comboBox_SelectItem";
            this.comboBox_SelectItem.Size = new System.Drawing.Size(121, 21);
            this.comboBox_SelectItem.TabIndex = 24;
            this.comboBox_SelectItem.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectItem_SelectedIndexChanged);
            // 
            // chkBox_Folder
            // 
            this.chkBox_Folder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkBox_Folder.AutoSize = true;
            this.chkBox_Folder.Checked = true;
            this.chkBox_Folder.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBox_Folder.Location = new System.Drawing.Point(590, 340);
            this.chkBox_Folder.Name = "chkBox_Folder";
            this.chkBox_Folder.Size = new System.Drawing.Size(55, 17);
            this.chkBox_Folder.TabIndex = 26;
            this.chkBox_Folder.Text = "Folder";
            this.chkBox_Folder.UseVisualStyleBackColor = true;
            this.chkBox_Folder.CheckedChanged += new System.EventHandler(this.chkBox_Folder_CheckedChanged);
            // 
            // chkBox_Document
            // 
            this.chkBox_Document.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkBox_Document.AutoSize = true;
            this.chkBox_Document.Checked = true;
            this.chkBox_Document.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBox_Document.Location = new System.Drawing.Point(658, 340);
            this.chkBox_Document.Name = "chkBox_Document";
            this.chkBox_Document.Size = new System.Drawing.Size(75, 17);
            this.chkBox_Document.TabIndex = 27;
            this.chkBox_Document.Text = "Document";
            this.chkBox_Document.UseVisualStyleBackColor = true;
            this.chkBox_Document.CheckedChanged += new System.EventHandler(this.chkBox_Document_CheckedChanged);
            // 
            // lbl_SelectItem
            // 
            this.lbl_SelectItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbl_SelectItem.AutoSize = true;
            this.lbl_SelectItem.Location = new System.Drawing.Point(408, 340);
            this.lbl_SelectItem.Name = "lbl_SelectItem";
            this.lbl_SelectItem.Size = new System.Drawing.Size(40, 13);
            this.lbl_SelectItem.TabIndex = 28;
            this.lbl_SelectItem.Text = "Select:";
            // 
            // button_add_mapping
            // 
            this.button_add_mapping.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_add_mapping.Location = new System.Drawing.Point(555, 39);
            this.button_add_mapping.Name = "button_add_mapping";
            this.button_add_mapping.Size = new System.Drawing.Size(97, 23);
            this.button_add_mapping.TabIndex = 29;
            this.button_add_mapping.Text = "Add To Mapping";
            this.button_add_mapping.UseVisualStyleBackColor = true;
            this.button_add_mapping.Click += new System.EventHandler(this.button_add_Click);
            // 
            // dataGridViewCheckBoxColumn1
            // 
            this.dataGridViewCheckBoxColumn1.DataPropertyName = "Checked";
            this.dataGridViewCheckBoxColumn1.FalseValue = "false";
            this.dataGridViewCheckBoxColumn1.HeaderText = "";
            this.dataGridViewCheckBoxColumn1.MinimumWidth = 20;
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            this.dataGridViewCheckBoxColumn1.TrueValue = "true";
            this.dataGridViewCheckBoxColumn1.Width = 20;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "OldName";
            this.dataGridViewTextBoxColumn1.HeaderText = "Old Name";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 200;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "NewName";
            this.dataGridViewTextBoxColumn2.HeaderText = "New Name";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 200;
            // 
            // dataItemBindingSource
            // 
            this.dataItemBindingSource.DataSource = typeof(Talnelio.DE2.SPS2003.FindReplaceDataItem);
            // 
            // FindReplaceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(744, 444);
            this.Controls.Add(this.button_add_mapping);
            this.Controls.Add(this.lbl_SelectItem);
            this.Controls.Add(this.chkBox_Document);
            this.Controls.Add(this.chkBox_Folder);
            this.Controls.Add(this.comboBox_SelectItem);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.checkBox_ReplaceName);
            this.Controls.Add(this.buttonTruncateLongFilename);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button_InverseSelection);
            this.Controls.Add(this.checkBox_ReplaceSuffix);
            this.Controls.Add(this.dataItemDataGridView);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.label_SelectedItems);
            this.Controls.Add(this.label_TotalItems);
            this.Controls.Add(this.button_Rename);
            this.Controls.Add(this.button_Find);
            this.MinimumSize = new System.Drawing.Size(760, 480);
            this.Name = "FindReplaceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Find & Replace";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FindReplaceForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dataItemDataGridView)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataItemBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
