namespace Talnelio.Common
{
    public partial class LogForm
    {
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.ColumnHeader columnHeaderTime;
        private System.Windows.Forms.ColumnHeader columnHeaderLevel;
        private System.Windows.Forms.ColumnHeader columnHeaderSource;
        private System.Windows.Forms.ColumnHeader columnHeaderMessage;
        private System.Windows.Forms.ComboBox comboBoxLogFilter;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelFilter;
        private Talnelio.Common.Windows.ListViewVirtualModeFiltered listViewLogView;
        private System.Windows.Forms.NumericUpDown numericUpDownMaxLogEntries;
        private System.Windows.Forms.Button buttonViewPrevLogs;
        private System.Windows.Forms.Timer timerUpdateListView;
        private System.Windows.Forms.Label labelMaxLogEntries;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogForm));
            this.listViewLogView = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
            this.columnHeaderTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLevel = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSource = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMessage = new System.Windows.Forms.ColumnHeader();
            this.buttonClose = new System.Windows.Forms.Button();
            this.comboBoxLogFilter = new System.Windows.Forms.ComboBox();
            this.labelFilter = new System.Windows.Forms.Label();
            this.timerUpdateListView = new System.Windows.Forms.Timer(this.components);
            this.numericUpDownMaxLogEntries = new System.Windows.Forms.NumericUpDown();
            this.buttonViewPrevLogs = new System.Windows.Forms.Button();
            this.labelMaxLogEntries = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLogEntries)).BeginInit();
            this.SuspendLayout();
            // 
            // listViewLogView
            // 
            this.listViewLogView.AllFilteredItems = ((System.Collections.ICollection)(resources.GetObject("listViewLogView.AllFilteredItems")));
            this.listViewLogView.AllItems = ((System.Collections.ICollection)(resources.GetObject("listViewLogView.AllItems")));
            this.listViewLogView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewLogView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTime,
            this.columnHeaderLevel,
            this.columnHeaderSource,
            this.columnHeaderMessage});
            this.listViewLogView.FilteringDelay = 100;
            this.listViewLogView.FilterText = "";
            this.listViewLogView.FullRowSelect = true;
            this.listViewLogView.Location = new System.Drawing.Point(8, 40);
            this.listViewLogView.Name = "listViewLogView";
            this.listViewLogView.Size = new System.Drawing.Size(384, 288);
            this.listViewLogView.TabIndex = 4;
            this.listViewLogView.UseCompatibleStateImageBehavior = false;
            this.listViewLogView.View = System.Windows.Forms.View.Details;
            this.listViewLogView.VirtualMode = true;
            // 
            // columnHeaderTime
            // 
            this.columnHeaderTime.Text = "Time";
            this.columnHeaderTime.Width = 79;
            // 
            // columnHeaderLevel
            // 
            this.columnHeaderLevel.Text = "Level";
            // 
            // columnHeaderSource
            // 
            this.columnHeaderSource.Text = "Source";
            // 
            // columnHeaderMessage
            // 
            this.columnHeaderMessage.Text = "Message";
            this.columnHeaderMessage.Width = 171;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClose.Location = new System.Drawing.Point(312, 336);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 6;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // comboBoxLogFilter
            // 
            this.comboBoxLogFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLogFilter.Location = new System.Drawing.Point(48, 8);
            this.comboBoxLogFilter.Name = "comboBoxLogFilter";
            this.comboBoxLogFilter.Size = new System.Drawing.Size(121, 21);
            this.comboBoxLogFilter.TabIndex = 1;
            // 
            // labelFilter
            // 
            this.labelFilter.Location = new System.Drawing.Point(8, 8);
            this.labelFilter.Name = "labelFilter";
            this.labelFilter.Size = new System.Drawing.Size(48, 21);
            this.labelFilter.TabIndex = 0;
            this.labelFilter.Text = "Filter:";
            this.labelFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // timerUpdateListView
            // 
            this.timerUpdateListView.Interval = 500;
            this.timerUpdateListView.Tick += new System.EventHandler(this.OnTimerUpdateListViewTimerTick);
            // 
            // numericUpDownMaxLogEntries
            // 
            this.numericUpDownMaxLogEntries.Location = new System.Drawing.Point(268, 10);
            this.numericUpDownMaxLogEntries.Name = "numericUpDownMaxLogEntries";
            this.numericUpDownMaxLogEntries.Size = new System.Drawing.Size(120, 20);
            this.numericUpDownMaxLogEntries.TabIndex = 3;
            this.numericUpDownMaxLogEntries.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numericUpDownMaxLogEntries.ValueChanged += new System.EventHandler(this.numericUpDownMaxLogEntries_ValueChanged);
            // 
            // buttonViewPrevLogs
            // 
            this.buttonViewPrevLogs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonViewPrevLogs.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonViewPrevLogs.Location = new System.Drawing.Point(231, 336);
            this.buttonViewPrevLogs.Name = "buttonViewPrevLogs";
            this.buttonViewPrevLogs.Size = new System.Drawing.Size(75, 23);
            this.buttonViewPrevLogs.TabIndex = 5;
            this.buttonViewPrevLogs.Text = "View logs...";
            this.buttonViewPrevLogs.UseVisualStyleBackColor = true;
            this.buttonViewPrevLogs.Click += new System.EventHandler(this.buttonViewPrevLogs_Click);
            // 
            // labelMaxLogEntries
            // 
            this.labelMaxLogEntries.AutoSize = true;
            this.labelMaxLogEntries.Location = new System.Drawing.Point(185, 12);
            this.labelMaxLogEntries.Name = "labelMaxLogEntries";
            this.labelMaxLogEntries.Size = new System.Drawing.Size(80, 13);
            this.labelMaxLogEntries.TabIndex = 2;
            this.labelMaxLogEntries.Text = "Max. entries:";
            // 
            // LogForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(400, 366);
            this.Controls.Add(this.labelMaxLogEntries);
            this.Controls.Add(this.buttonViewPrevLogs);
            this.Controls.Add(this.numericUpDownMaxLogEntries);
            this.Controls.Add(this.comboBoxLogFilter);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.listViewLogView);
            this.Controls.Add(this.labelFilter);
            this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(380, 340);
            this.Name = "LogForm";
            this.ShowInTaskbar = false;
            this.Text = "Log";
            this.Load += new System.EventHandler(this.LogForm_Load);
            this.Closed += new System.EventHandler(this.LogForm_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLogEntries)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
