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
    public class FileSelector : SelectorDialog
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

        protected override bool IsComplete()
        {
            if (!_required || SelectedFilename.Length > 0)
                return true;
            MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustSelectA", "file.");
            return false;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelFilename = CreateLabel("labelFilename", "File:", 12, 15, 0);
            this.textBoxFilename = new System.Windows.Forms.TextBox();
            this.buttonBrowse = CreateButton("buttonBrowse", "&Browse...", 278, 10, 2, this.buttonBrowse_Click);
            this.SuspendLayout();
            // 
            // textBoxFilename
            // 
            this.textBoxFilename.Location = new System.Drawing.Point(48, 12);
            this.textBoxFilename.Name = "textBoxFilename";
            this.textBoxFilename.Size = new System.Drawing.Size(224, 20);
            this.textBoxFilename.TabIndex = 1;
            // 
            // FileSelector
            // 
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textBoxFilename);
            this.Controls.Add(this.labelFilename);
            this.InitializeDialog("FileSelector", "File Selector", 365, 81, 3, true);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label labelFilename;
        private TextBox textBoxFilename;
        private Button buttonBrowse;
    }
}
