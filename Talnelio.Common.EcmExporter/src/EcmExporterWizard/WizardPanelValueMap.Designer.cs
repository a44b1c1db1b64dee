namespace Talnelio.Common.EcmExporterWizard
{
    public partial class WizardPanelValueMap
    {
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private System.Windows.Forms.SplitContainer splitContainerLists;
        private System.Windows.Forms.ListView lstMappedItems;
        private System.Windows.Forms.Button btnMap;
        private System.Windows.Forms.Button btnUnMap;
        private System.Windows.Forms.ColumnHeader colSourceValue;
        private System.Windows.Forms.ColumnHeader colTargetValue;
        private System.Windows.Forms.ListBox lstProperty;
        private System.Windows.Forms.ListBox lstAvProperty;

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.splitContainerLists = new System.Windows.Forms.SplitContainer();
            this.lstProperty = new System.Windows.Forms.ListBox();
            this.lstAvProperty = new System.Windows.Forms.ListBox();
            this.lstMappedItems = new System.Windows.Forms.ListView();
            this.colSourceValue = new System.Windows.Forms.ColumnHeader();
            this.colTargetValue = new System.Windows.Forms.ColumnHeader();
            this.btnMap = new System.Windows.Forms.Button();
            this.btnUnMap = new System.Windows.Forms.Button();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.splitContainerLists.Panel1.SuspendLayout();
            this.splitContainerLists.Panel2.SuspendLayout();
            this.splitContainerLists.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.splitContainerMain.Location = new System.Drawing.Point(8, 8);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerMain.Panel1.Controls.Add(this.splitContainerLists);
            this.splitContainerMain.Panel2.Controls.Add(this.lstMappedItems);
            this.splitContainerMain.Size = new System.Drawing.Size(625, 475);
            this.splitContainerMain.SplitterDistance = 301;
            this.splitContainerMain.TabIndex = 8;
            // 
            // splitContainerLists
            // 
            this.splitContainerLists.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerLists.Location = new System.Drawing.Point(0, 0);
            this.splitContainerLists.Name = "splitContainerLists";
            this.splitContainerLists.Panel1.Controls.Add(this.lstProperty);
            this.splitContainerLists.Panel2.Controls.Add(this.lstAvProperty);
            this.splitContainerLists.Size = new System.Drawing.Size(625, 301);
            this.splitContainerLists.SplitterDistance = 301;
            this.splitContainerLists.TabIndex = 2;
            // 
            // lstProperty
            // 
            this.lstProperty.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstProperty.Location = new System.Drawing.Point(0, 0);
            this.lstProperty.Name = "lstProperty";
            this.lstProperty.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstProperty.Size = new System.Drawing.Size(301, 301);
            this.lstProperty.Sorted = true;
            this.lstProperty.TabIndex = 0;
            // 
            // lstAvProperty
            // 
            this.lstAvProperty.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAvProperty.Location = new System.Drawing.Point(0, 0);
            this.lstAvProperty.Name = "lstAvProperty";
            this.lstAvProperty.Size = new System.Drawing.Size(320, 301);
            this.lstAvProperty.Sorted = true;
            this.lstAvProperty.TabIndex = 0;
            // 
            // lstMappedItems
            // 
            this.lstMappedItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSourceValue,
            this.colTargetValue});
            this.lstMappedItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstMappedItems.FullRowSelect = true;
            this.lstMappedItems.HideSelection = false;
            this.lstMappedItems.Location = new System.Drawing.Point(0, 0);
            this.lstMappedItems.Name = "lstMappedItems";
            this.lstMappedItems.Size = new System.Drawing.Size(625, 170);
            this.lstMappedItems.TabIndex = 0;
            this.lstMappedItems.UseCompatibleStateImageBehavior = false;
            this.lstMappedItems.View = System.Windows.Forms.View.Details;
            this.lstMappedItems.SizeChanged += new System.EventHandler(this.lstMappedItems_SizeChanged);
            // 
            // colSourceValue
            // 
            this.colSourceValue.Tag = "50";
            this.colSourceValue.Text = "key";
            this.colSourceValue.Width = 290;
            // 
            // colTargetValue
            // 
            this.colTargetValue.Tag = "50";
            this.colTargetValue.Text = "data";
            this.colTargetValue.Width = 300;
            // 
            // btnMap
            // 
            this.btnMap.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnMap.Location = new System.Drawing.Point(640, 8);
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(65, 25);
            this.btnMap.TabIndex = 9;
            this.btnMap.Text = "Map";
            this.btnMap.UseVisualStyleBackColor = true;
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // btnUnMap
            // 
            this.btnUnMap.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnUnMap.Location = new System.Drawing.Point(640, 290);
            this.btnUnMap.Name = "btnUnMap";
            this.btnUnMap.Size = new System.Drawing.Size(65, 23);
            this.btnUnMap.TabIndex = 10;
            this.btnUnMap.Text = "Unmap";
            this.btnUnMap.UseVisualStyleBackColor = true;
            this.btnUnMap.Click += new System.EventHandler(this.btnUnMap_Click);
            // 
            // WizardPanelValueMap
            // 
            this.ClientSize = new System.Drawing.Size(714, 483);
            this.Controls.Add(this.btnUnMap);
            this.Controls.Add(this.btnMap);
            this.Controls.Add(this.splitContainerMain);
            this.Location = new System.Drawing.Point(8, 32);
            this.Name = "WizardPanelValueMap";
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            this.splitContainerMain.ResumeLayout(false);
            this.splitContainerLists.Panel1.ResumeLayout(false);
            this.splitContainerLists.Panel2.ResumeLayout(false);
            this.splitContainerLists.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
