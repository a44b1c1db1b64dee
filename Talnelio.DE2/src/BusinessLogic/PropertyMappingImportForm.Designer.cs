using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic
{
    public partial class PropertyMappingImportForm : MappingImportForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.checkBoxAutoAddMissing = new System.Windows.Forms.CheckBox();
			this.checkBox_ShowImportReport = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// checkBoxAutoAddMissing
			// 
			this.checkBoxAutoAddMissing.AutoSize = true;
			this.checkBoxAutoAddMissing.Location = new System.Drawing.Point(12, 78);
			this.checkBoxAutoAddMissing.Name = "checkBoxAutoAddMissing";
			this.checkBoxAutoAddMissing.Size = new System.Drawing.Size(195, 17);
			this.checkBoxAutoAddMissing.TabIndex = 3;
			this.checkBoxAutoAddMissing.Text = "Automatically add missing properties";
			this.checkBoxAutoAddMissing.UseVisualStyleBackColor = true;
			// 
			// checkBox_ShowImportReport
			// 
			this.checkBox_ShowImportReport.AutoSize = true;
			this.checkBox_ShowImportReport.Location = new System.Drawing.Point(12, 101);
			this.checkBox_ShowImportReport.Name = "checkBox_ShowImportReport";
			this.checkBox_ShowImportReport.Size = new System.Drawing.Size(114, 17);
			this.checkBox_ShowImportReport.TabIndex = 7;
			this.checkBox_ShowImportReport.Text = "Show import report";
			this.checkBox_ShowImportReport.UseVisualStyleBackColor = true;
			this.checkBox_ShowImportReport.CheckedChanged += new System.EventHandler(this.checkBox_ShowImportReport_CheckedChanged);
			// 
			// PropertyMappingImportForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(345, 182);
			this.Controls.Add(this.checkBox_ShowImportReport);
			this.Controls.Add(this.checkBoxAutoAddMissing);
			this.Name = "PropertyMappingImportForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Property Mapping";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PropertyMappingImportForm_FormClosing);
			this.Controls.SetChildIndex(this.checkBoxOverwriteExisting, 0);
			this.Controls.SetChildIndex(this.checkBoxAutoAddMissing, 0);
			this.Controls.SetChildIndex(this.checkBox_ShowImportReport, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.CheckBox checkBoxAutoAddMissing;
		private System.Windows.Forms.CheckBox checkBox_ShowImportReport;
	}
}
