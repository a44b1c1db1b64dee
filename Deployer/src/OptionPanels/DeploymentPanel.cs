/*
 * Binds the deployment options held as static members of Talnelio.Common.Options to this panel's
 * text boxes and check boxes. ReadSettings copies every option into its control, and SaveSettings
 * copies each control back. ResetSettings puts default values into the controls only, so the
 * defaults reach Options only if SaveSettings runs afterwards. The panel keeps no copy of the
 * values beyond its controls. A check box decides whether the two flat-filter text boxes can be
 * edited, and a browse button fills the find-and-replace path from a file dialog.
 */
using System.Windows.Forms;

namespace Talnelio.DE2.OptionPanels
{
    public partial class DeploymentPanel : UserControl, IOptionPanel
    {
        public DeploymentPanel()
        {
            // This creates the controls, so it must run before the tooltip and ReadSettings use
            // them, or those calls would hit unset fields.
            this.InitializeComponent();
            this.toolTip1.SetToolTip(this.checkBoxDeployCorruptedVersion, "Set this flag to False to prevent deploying corrupted or physically non existing file versions");
            // Loads the stored option values so the panel opens showing them rather than the
            // designer's values.
            this.ReadSettings();
        }

        /// <summary>
        /// Each text option goes to a text box and each boolean option to a check box, one control
        /// per option.
        /// </summary>
        public void ReadSettings()
        {
            this.textBoxEntityMappingSuggestors.Text = Talnelio.Common.Options.OptionEntityMappingSuggestors;
            this.textBoxGroupMappingSuggestors.Text = Talnelio.Common.Options.OptionGroupMappingSuggestors;
            this.textBoxSourceFieldToCheckForDuplicates.Text = Talnelio.Common.Options.OptionSourceFieldToCheckForDuplicates;
            this.textBoxTargetFieldToCheckForDuplicates.Text = Talnelio.Common.Options.OptionTargetFieldToCheckForDuplicates;
            this.textBoxSourcePropertiesInCommitReport.Text = Talnelio.Common.Options.OptionSourcePropertiesInCommitReport;
            this.textBoxTargetPropertyInCommitReport.Text = Talnelio.Common.Options.OptionTargetPropertyInCommitReport;
            this.checkBoxDeployCorruptedVersion.Checked = Talnelio.Common.Options.OptionDeployCorruptFileVersions;
            this.checkBoxIgnoreMigrationDB.Checked = Talnelio.Common.Options.OptionIgnoreMigrationDBDuringDeployment;
            this.checkBoxDeployFlatExceptCd.Checked = Talnelio.Common.Options.OptionFlatteningStructureExceptFirstLevelCompoundDocument;
            this.txtFlatFliterSourceProperty.Text = Talnelio.Common.Options.OptionDeployFlatFilterSourceProperty;
            this.txtFlatFilterSourcePropertyValue.Text = Talnelio.Common.Options.OptionDeployFlatFilterSourcePropertyValue;
            this.textBox_FindAndReplaceFilePath.Text = Talnelio.Common.Options.OptionFindAndReplaceMappingFilePath;
        }

        /// <summary>
        /// Writes every control value into Options without any checks, so empty text is stored as
        /// empty, and it returns true in every case.
        /// </summary>
        public bool SaveSettings()
        {
            Talnelio.Common.Options.OptionEntityMappingSuggestors = this.textBoxEntityMappingSuggestors.Text;
            Talnelio.Common.Options.OptionGroupMappingSuggestors = this.textBoxGroupMappingSuggestors.Text;
            Talnelio.Common.Options.OptionSourceFieldToCheckForDuplicates = this.textBoxSourceFieldToCheckForDuplicates.Text;
            Talnelio.Common.Options.OptionTargetFieldToCheckForDuplicates = this.textBoxTargetFieldToCheckForDuplicates.Text;
            Talnelio.Common.Options.OptionSourcePropertiesInCommitReport = this.textBoxSourcePropertiesInCommitReport.Text;
            Talnelio.Common.Options.OptionTargetPropertyInCommitReport = this.textBoxTargetPropertyInCommitReport.Text;
            Talnelio.Common.Options.OptionDeployCorruptFileVersions = this.checkBoxDeployCorruptedVersion.Checked;
            Talnelio.Common.Options.OptionIgnoreMigrationDBDuringDeployment = this.checkBoxIgnoreMigrationDB.Checked;
            Talnelio.Common.Options.OptionFindAndReplaceMappingFilePath = this.textBox_FindAndReplaceFilePath.Text;
            Talnelio.Common.Options.OptionFlatteningStructureExceptFirstLevelCompoundDocument = this.checkBoxDeployFlatExceptCd.Checked;
            Talnelio.Common.Options.OptionDeployFlatFilterSourceProperty = this.txtFlatFliterSourceProperty.Text;
            Talnelio.Common.Options.OptionDeployFlatFilterSourcePropertyValue = this.txtFlatFilterSourcePropertyValue.Text;
            return true;
        }

        /// <summary>
        /// Changes only the controls, not Options. Calling ReadSettings before SaveSettings would
        /// bring back the stored values and drop these defaults.
        /// </summary>
        public void ResetSettings()
        {
            // The comma-separated names are kept as one string, exactly as the text box holds it.
            this.textBoxEntityMappingSuggestors.Text = "ByEmail,ById,ByName,ByRegex,ByProvider,ByDisplayName,ByLoginToDisplay";
            this.textBoxGroupMappingSuggestors.Text = "ById,ByName,ByDisplayName,ByeRoomName";
            this.textBoxSourceFieldToCheckForDuplicates.Text = string.Empty;
            this.textBoxTargetFieldToCheckForDuplicates.Text = string.Empty;
            this.textBoxSourcePropertiesInCommitReport.Text = "[Default]";
            this.textBoxTargetPropertyInCommitReport.Text = "[Default]";
            this.checkBoxDeployCorruptedVersion.Checked = true;
            this.checkBoxIgnoreMigrationDB.Checked = false;
            this.checkBoxDeployFlatExceptCd.Checked = false;
            this.txtFlatFliterSourceProperty.Text = string.Empty;
            this.txtFlatFilterSourcePropertyValue.Text = string.Empty;
            this.textBox_FindAndReplaceFilePath.Text = string.Empty;
        }

        private void checkBoxDeployFlatExceptCd_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both filter boxes follow the check box: they are editable when it is checked and
            // disabled otherwise. Disabling them keeps their text, so SaveSettings still stores
            // it.
            if (this.checkBoxDeployFlatExceptCd.Checked)
            {
                this.txtFlatFliterSourceProperty.Enabled = true;
                this.txtFlatFilterSourcePropertyValue.Enabled = true;
                return;
            }
            this.txtFlatFliterSourceProperty.Enabled = false;
            this.txtFlatFilterSourcePropertyValue.Enabled = false;
        }

        private void BtnBrowse_Click(object sender, System.EventArgs e)
        {
            // The using block disposes of the dialog once it closes.
            using (var openFileDialog = new OpenFileDialog
            {
                Title = "Browse XML File",
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = "xml",
                Filter = "XML files (*.XML)|*.xml;*.XML",
                FilterIndex = 1,
                RestoreDirectory = true,
                ReadOnlyChecked = true,
                ShowReadOnly = true
            })
            {
                // CheckFileExists means only an existing file can be confirmed. On Cancel the path
                // text box keeps its old value, and the read-only choice shown in the dialog is
                // never read back.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                    this.textBox_FindAndReplaceFilePath.Text = openFileDialog.FileName;
            }
        }
    }
}
