namespace Talnelio.DE2.XmlStore.Forms
{
    partial class FormMetadataTransformationMappingsBrowser
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnAddMapping = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnView = new System.Windows.Forms.Button();
            this.btnSaveAndClose = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbMappingFiles = new System.Windows.Forms.ListBox();
            this.buttonExportmapping = new System.Windows.Forms.Button();
            this.buttonImportMapping = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(362, 450);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btnAddMapping);
            this.flowLayoutPanel1.Controls.Add(this.btnRemove);
            this.flowLayoutPanel1.Controls.Add(this.btnView);
            this.flowLayoutPanel1.Controls.Add(this.btnSaveAndClose);
            this.flowLayoutPanel1.Controls.Add(this.buttonImportMapping);
            this.flowLayoutPanel1.Controls.Add(this.buttonExportmapping);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(356, 62);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // btnAddMapping
            // 
            this.btnAddMapping.Location = new System.Drawing.Point(278, 3);
            this.btnAddMapping.Name = "btnAddMapping";
            this.btnAddMapping.Size = new System.Drawing.Size(75, 23);
            this.btnAddMapping.TabIndex = 0;
            this.btnAddMapping.Text = "Add";
            this.btnAddMapping.UseVisualStyleBackColor = true;
            this.btnAddMapping.Click += new System.EventHandler(this.AddMapping_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Enabled = false;
            this.btnRemove.Location = new System.Drawing.Point(197, 3);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 1;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.Remove_Click);
            // 
            // btnView
            // 
            this.btnView.Enabled = false;
            this.btnView.Location = new System.Drawing.Point(116, 3);
            this.btnView.Name = "btnView";
            this.btnView.Size = new System.Drawing.Size(75, 23);
            this.btnView.TabIndex = 2;
            this.btnView.Text = "View";
            this.btnView.UseVisualStyleBackColor = true;
            this.btnView.Click += new System.EventHandler(this.View_Click);
            // 
            // btnSaveAndClose
            // 
            this.btnSaveAndClose.AutoSize = true;
            this.btnSaveAndClose.Location = new System.Drawing.Point(30, 3);
            this.btnSaveAndClose.Name = "btnSaveAndClose";
            this.btnSaveAndClose.Size = new System.Drawing.Size(80, 23);
            this.btnSaveAndClose.TabIndex = 3;
            this.btnSaveAndClose.Text = "Save && Close";
            this.btnSaveAndClose.UseVisualStyleBackColor = true;
            this.btnSaveAndClose.Click += new System.EventHandler(this.SaveAndClose_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbMappingFiles);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(3, 71);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(356, 376);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Mapping Files";
            // 
            // lbMappingFiles
            // 
            this.lbMappingFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbMappingFiles.FormattingEnabled = true;
            this.lbMappingFiles.Location = new System.Drawing.Point(3, 16);
            this.lbMappingFiles.Name = "lbMappingFiles";
            this.lbMappingFiles.Size = new System.Drawing.Size(350, 357);
            this.lbMappingFiles.TabIndex = 0;
            this.lbMappingFiles.SelectedValueChanged += new System.EventHandler(this.MappingFiles_SelectedValueChanged);
            // 
            // buttonExportmapping
            // 
            this.buttonExportmapping.AutoSize = true;
            this.buttonExportmapping.Location = new System.Drawing.Point(156, 32);
            this.buttonExportmapping.Name = "buttonExportmapping";
            this.buttonExportmapping.Size = new System.Drawing.Size(96, 23);
            this.buttonExportmapping.TabIndex = 4;
            this.buttonExportmapping.Text = "Export Mappings";
            this.buttonExportmapping.UseVisualStyleBackColor = true;
            this.buttonExportmapping.Click += new System.EventHandler(this.Exportmapping_Click);
            // 
            // buttonImportMapping
            // 
            this.buttonImportMapping.AutoSize = true;
            this.buttonImportMapping.Location = new System.Drawing.Point(258, 32);
            this.buttonImportMapping.Name = "buttonImportMapping";
            this.buttonImportMapping.Size = new System.Drawing.Size(95, 23);
            this.buttonImportMapping.TabIndex = 5;
            this.buttonImportMapping.Text = "Import Mappings";
            this.buttonImportMapping.UseVisualStyleBackColor = true;
            this.buttonImportMapping.Click += new System.EventHandler(this.ImportMapping_Click);
            // 
            // FormMetadataTransformationMappingsBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 450);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FormMetadataTransformationMappingsBrowser";
            this.Text = "Metadata Transformation - Browse Mapping Files";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMetadataTransformationMappingsBrowser_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnAddMapping;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnView;
        private System.Windows.Forms.Button btnSaveAndClose;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox lbMappingFiles;
        private System.Windows.Forms.Button buttonImportMapping;
        private System.Windows.Forms.Button buttonExportmapping;
    }
}
