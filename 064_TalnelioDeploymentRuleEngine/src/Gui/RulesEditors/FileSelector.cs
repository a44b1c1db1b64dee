using System;
using System.Windows.Forms;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Dialog that picks a file name, typed or browsed for with the given filter (with
    /// checkFileExists the browse dialog accepts only existing files). With required, OK needs a
    /// name.
    /// </summary>
    public class FileSelector : Form
    {
        private readonly bool _checkFileExists;
        private readonly string _filter;
        private readonly bool _required;

        public FileSelector(string selectedFilename, bool checkFileExists, string filter, bool required)
        {
            InitializeComponent();
            _checkFileExists = checkFileExists;
            _filter = filter;
            _required = required;
            textBoxFilename.Text = selectedFilename ?? string.Empty;
        }

        public string SelectedFilename
        {
            get { return textBoxFilename.Text.Trim(); }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = _filter;
                dialog.CheckFileExists = _checkFileExists;
                if (SelectedFilename.Length > 0)
                    dialog.FileName = SelectedFilename;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    textBoxFilename.Text = dialog.FileName;
            }
        }

        private void FileSelector_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && _required && SelectedFilename.Length == 0)
            {
                MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustSelectA", "file.");
                e.Cancel = true;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelFilename = new System.Windows.Forms.Label();
            this.textBoxFilename = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(278, 46);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(197, 46);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // labelFilename
            // 
            this.labelFilename.AutoSize = true;
            this.labelFilename.Location = new System.Drawing.Point(12, 15);
            this.labelFilename.Name = "labelFilename";
            this.labelFilename.Size = new System.Drawing.Size(26, 13);
            this.labelFilename.TabIndex = 0;
            this.labelFilename.Text = "File:";
            // 
            // textBoxFilename
            // 
            this.textBoxFilename.Location = new System.Drawing.Point(48, 12);
            this.textBoxFilename.Name = "textBoxFilename";
            this.textBoxFilename.Size = new System.Drawing.Size(224, 20);
            this.textBoxFilename.TabIndex = 1;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(278, 10);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "&Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // FileSelector
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(365, 81);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textBoxFilename);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelFilename);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileSelector";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Selector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FileSelector_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button buttonCancel;
        private Button buttonOK;
        private Label labelFilename;
        private TextBox textBoxFilename;
        private Button buttonBrowse;
    }
}
