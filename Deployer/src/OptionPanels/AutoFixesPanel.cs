/*
 * Each fix setting lives in a static Options member and is edited here through WinForms controls
 * whose handlers keep dependent controls enabled or disabled. The two length text boxes clamp
 * whatever is typed through GetValidFileFolderNameLength, which defers to the current project's
 * first target InfoStore, or to InfoStore's default clamp when there is none. Because handlers are
 * wired inside InitializeComponent, every value that ReadSettings or ResetSettings loads can fire
 * them, so load order matters. Two buttons open modal dialogs, ReplaceIllegalCharsForm and
 * ReplaceReserveName, which save their own changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.OptionPanels
{
    /// <summary>
    /// Options page for the fixes applied during deployment. ReadSettings copies the static Options
    /// into the controls, SaveSettings copies them back, and ResetSettings restores the defaults in
    /// the controls only, except for the character map.
    /// </summary>
    public class AutoFixesPanel : UserControl, IOptionPanel
    {
        #region "Variable Declaration"

        /// <summary>
        /// Container created in InitializeComponent that owns toolTip1, so disposing it also
        /// disposes the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the two lookup radio buttons, so checking one unchecks the other.
        /// </summary>
        private GroupBox groupLookupFailing;
        private RadioButton radioButtonModifyValues;
        private RadioButton radioButtonLeaveValuesAsIs;
        private Button buttonReplaceIlllegalCharacters;
        private Label label2;
        private CheckBox checkBoxTruncateLongFolders;
        private CheckBox checkBoxTruncateLongFiles;
        private ComboBox comboBox1;
        private GroupBox groupBoxLongFileandFolderNames;
        private GroupBox groupBoxIllegalCharacter;
        private GroupBox groupBoxPropertiesValues;
        private CheckBox checkBoxAutoFixHyperLinkURLs;
        private CheckBox checkBoxAutoFixEventOccurrences;
        private CheckBox checkBoxAutoFixDateTime;
        private CheckBox checkBoxAutoFixIntegers;
        private CheckBox checkBoxAutoFixHyperLinkProtocol;
        private ComboBox comboBoxProtocol;
        private GroupBox groupBox1;
        private ToolTip toolTip1;
        private TextBox textBoxMaxFileorFolderNameLength;
        private Label label1;
        private RadioButton radiobuttonDeployWithAlternativeExtension;
        private TextBox textBoxAlternativeExtension;
        private RadioButton radiobuttonDoNotDeployBlockedExtension;
        private Label labelAppendBlockedExtension;
        /// <summary>
        /// Its Checked value is kept even while it is disabled, which is why SaveSettings also
        /// checks Enabled.
        /// </summary>
        private CheckBox cbProblematicOnly;
        private TextBox textBoxCustomListItemLength;
        private Label lblCustomLIstItemLength;
        private Label label3;
        private Button reserveNameMap;

        #endregion

        public AutoFixesPanel()
        {
            // InitializeComponent must run first, because ReadSettings writes to the controls and
            // relies on the handlers it attaches.
            this.InitializeComponent();
            this.ReadSettings();
        }

        #region IOptionPanel Members

        public void ReadSettings()
        {
            // If OptionAutoFixLookup matches neither value, both radio buttons keep their current
            // state.
            if (Options.OptionAutoFixLookup == LookupToChoice.LeaveAsIs)
            {
                this.radioButtonLeaveValuesAsIs.Checked = true;
            }
            else if (Options.OptionAutoFixLookup == LookupToChoice.Modify)
            {
                this.radioButtonModifyValues.Checked = true;
            }

            // At this point the checkbox still holds its previous state. Line 77 then raises
            // CheckedChanged, and that handler sets comboBoxProtocol.Enabled to match.
            if (this.checkBoxAutoFixHyperLinkProtocol.Checked)
            {
                this.comboBoxProtocol.Enabled = true;
            }

            this.checkBoxAutoFixDateTime.Checked = Options.OptionAutoFixDateTimeValues;
            this.checkBoxAutoFixIntegers.Checked = Options.OptionAutoFixIntegerValues;
            this.checkBoxAutoFixHyperLinkProtocol.Checked = Options.OptionAutoFixHyperLinkProtocol;
            this.checkBoxAutoFixHyperLinkURLs.Checked = Options.OptionAutoFixHyperLinkURLs;
            // If the stored protocol is not in the list, IndexOf returns -1 and the selection is
            // cleared. SaveSettings then stores an empty string.
            this.comboBoxProtocol.SelectedIndex = this.comboBoxProtocol.Items.IndexOf(Options.OptionAutoFixHyperLinkDefaultProtocol);
            this.checkBoxAutoFixEventOccurrences.Checked = Options.AutoFixOccurences;
            this.radiobuttonDoNotDeployBlockedExtension.Checked = Options.OptionDoNotDeployBlockedExtension;
            // Setting a radio button to true clears its sibling in groupBox1, but setting one to
            // false checks nothing. This fallback makes sure one of the two ends up checked before
            // line 86 applies the stored alternative flag.
            if (!this.radiobuttonDoNotDeployBlockedExtension.Checked && !this.radiobuttonDeployWithAlternativeExtension.Checked)
            {
                this.radiobuttonDoNotDeployBlockedExtension.Checked = true;
            }
            // When the stored flag is true, checking this button clears the other one, and its
            // CheckedChanged handler enables textBoxAlternativeExtension.
            this.radiobuttonDeployWithAlternativeExtension.Checked = Options.DeployBlockedExtensionWithAlternativeExetension;
            this.textBoxAlternativeExtension.Text = Options.BlockedExtensionAlternativeExtension;
            this.checkBoxTruncateLongFolders.Checked = Options.OptionAutoTruncateLongFolders;
            this.checkBoxTruncateLongFiles.Checked = Options.OptionAutoTruncateLongFiles;
            // Assigning Text raises TextChanged, so the stored length is clamped again against the
            // current target as it is loaded.
            this.textBoxMaxFileorFolderNameLength.Text = Options.OptionMaxFileOrFolderNameLength.ToString();
            this.cbProblematicOnly.Checked = Options.IsProblematicOnly;
            // Assigning Text raises textBoxCustomListItemLength_TextChanged, which clamps the
            // loaded list item length in the same way.
            this.textBoxCustomListItemLength.Text = Options.OptionsMaxCustomListItemLength.ToString();

            // Truncation checkboxes set above may not raise CheckedChanged if their value is
            // unchanged, so the enabled state is synced here explicitly.
            ValidateProblematicCheckBox();
        }

        /// <summary>
        /// Always returns true, and no control value is rejected here. Out-of-range lengths are
        /// clamped instead.
        /// </summary>
        public bool SaveSettings()
        {
            // Any state other than "leave as is" is saved as ModifyValues.
            Options.OptionAutoFixLookup = this.radioButtonLeaveValuesAsIs.Checked ? LookupToChoice.LeaveAsIs : LookupToChoice.Modify;
            Options.OptionAutoFixDateTimeValues = this.checkBoxAutoFixDateTime.Checked;
            Options.OptionAutoFixIntegerValues = this.checkBoxAutoFixIntegers.Checked;
            Options.OptionAutoFixHyperLinkProtocol = this.checkBoxAutoFixHyperLinkProtocol.Checked;
            Options.OptionAutoFixHyperLinkDefaultProtocol = this.comboBoxProtocol.SelectedItem == null ? string.Empty : this.comboBoxProtocol.SelectedItem.ToString();
            Options.OptionAutoFixHyperLinkURLs = this.checkBoxAutoFixHyperLinkURLs.Checked;
            Options.AutoFixOccurences = this.checkBoxAutoFixEventOccurrences.Checked;
            // Both flags come from radio buttons in groupBox1, so at most one of them is saved as
            // true.
            Options.OptionDoNotDeployBlockedExtension = this.radiobuttonDoNotDeployBlockedExtension.Checked;
            Options.DeployBlockedExtensionWithAlternativeExetension = this.radiobuttonDeployWithAlternativeExtension.Checked;
            Options.BlockedExtensionAlternativeExtension = this.textBoxAlternativeExtension.Text;
            Options.OptionAutoTruncateLongFiles = checkBoxTruncateLongFiles.Checked;
            Options.OptionAutoTruncateLongFolders = checkBoxTruncateLongFolders.Checked;
            // The box can be empty, because its TextChanged handler skips empty text. The parse
            // then yields 0, and the clamp decides the stored length.
            Options.OptionMaxFileOrFolderNameLength = GetValidFileFolderNameLength(textBoxMaxFileorFolderNameLength.Text);
            // A checked box that is disabled, because no truncation option is on, is saved as
            // false.
            Options.IsProblematicOnly = cbProblematicOnly.Checked && cbProblematicOnly.Enabled;
            // The list item length goes through the same clamp as file and folder names.
            Options.OptionsMaxCustomListItemLength = Convert.ToInt32(GetValidFileFolderNameLength(textBoxCustomListItemLength.Text));

            return true;
        }

        /// <summary>
        /// Turns the typed text into a length the target accepts. Unparsable or empty text becomes
        /// 0 before clamping, for example "abc" gives 0. Only the first InfoStore marked IsTarget
        /// decides. With no project or no target store, the default clamp is used.
        /// </summary>
        private int GetValidFileFolderNameLength(string length)
        {
            // TryParse accepts a sign, so "-5" reaches the clamp as -5 rather than 0.
            int.TryParse(length, out var newLength);

            // The ?? covers both a null project and a null InfoStores list, and either case falls
            // through to the default clamp.
            var targetInfoStores = DEContext.CurrentProject?.InfoStores ?? Enumerable.Empty<InfoStore>();
            foreach (var infoStore in targetInfoStores)
            {
                if (!infoStore.IsTarget)
                {
                    continue;
                }
                
                return infoStore.GetValidFileFolderNameLength(newLength);
            }

            return InfoStore.GetDefaultValidFileFolderNameLength(newLength);
        }

        /// <summary>
        /// textBoxAlternativeExtension and textBoxCustomListItemLength keep their current text,
        /// since nothing here writes to them.
        /// </summary>
        public void ResetSettings()
        {
            this.radioButtonLeaveValuesAsIs.Checked = true;
            this.checkBoxAutoFixDateTime.Checked = false;
            this.checkBoxAutoFixIntegers.Checked = false;
            // If the box was unchecked, this raises CheckedChanged, which enables
            // comboBoxProtocol.
            this.checkBoxAutoFixHyperLinkProtocol.Checked = true;
            this.checkBoxAutoFixHyperLinkURLs.Checked = false;
            this.comboBoxProtocol.SelectedIndex = this.comboBoxProtocol.Items.IndexOf("http://");
            this.checkBoxAutoFixEventOccurrences.Checked = true;
            // This unchecks radiobuttonDeployWithAlternativeExtension, whose handler then disables
            // the alternative extension box.
            this.radiobuttonDoNotDeployBlockedExtension.Checked = true;
            this.checkBoxTruncateLongFolders.Checked = false;
            this.checkBoxTruncateLongFiles.Checked = false;
            // This raises TextChanged when the text differs, so "128" can be replaced by the clamp
            // for the current target.
            this.textBoxMaxFileorFolderNameLength.Text = "128";
            this.cbProblematicOnly.Checked = false;

            // This writes to Options at once, not on SaveSettings, so the character map is reset
            // even if the dialog is later cancelled.
            Options.OptionInvalidCharsMapping = new InvalidCharsMap();

            // The truncation boxes were set to false above and may raise no event if they were
            // already false, so the enabled state is synced directly.
            ValidateProblematicCheckBox();
        }

        #endregion

        #region "Button Click Events"

        private void buttonReplaceIlllegalCharacters_Click(object sender, EventArgs e)
        {
            // The dialog is modal and its DialogResult is ignored. The using block disposes the
            // form after it closes.
            using (var form = new ReplaceIllegalCharsForm())
            {
                form.ShowDialog();
            }
        }

        #endregion

        #region "Checkbox Click Event"

        private void checkBoxAutoFixHyperLinkProtocol_CheckedChanged(object sender, EventArgs e)
        {
            // Called for user clicks and for programmatic Checked changes during ReadSettings and
            // ResetSettings alike.
            this.comboBoxProtocol.Enabled = this.checkBoxAutoFixHyperLinkProtocol.Checked;
        }

        private void CheckBoxTruncateLongFolders_CheckedChanged(object sender, EventArgs e)
        {
            // Folder truncation only affects cbProblematicOnly. The length box follows file
            // truncation alone.
            ValidateProblematicCheckBox();
        }

        private void checkBoxTruncateLongFiles_CheckedChanged(object sender, EventArgs e)
        {
            // Only file truncation enables the length box. Folder truncation alone leaves it
            // disabled.
            textBoxMaxFileorFolderNameLength.Enabled = checkBoxTruncateLongFiles.Checked;

            ValidateProblematicCheckBox();
        }

        #endregion

        #region "TextBox events"

        private void textBoxMaxFileorFolderNameLength_TextChanged(object sender, EventArgs e)
        {
            // Empty text is left alone so the user can clear the box while typing. Otherwise it
            // would be replaced by the clamped value of 0 at once.
            if (string.IsNullOrEmpty(textBoxMaxFileorFolderNameLength.Text))
            {
                return;
            }

            // Writing Text raises this handler again. The second pass produces the same text, and
            // TextBox raises no event for an unchanged value, so the recursion stops there.
            textBoxMaxFileorFolderNameLength.Text = GetValidFileFolderNameLength(textBoxMaxFileorFolderNameLength.Text).ToString();
        }

        #endregion

        #region "Radio Button events"

        private void radiobuttonDeployWithAlternativeExtension_CheckedChanged(object sender, EventArgs e)
        {
            // Enabled follows Checked, so the text box is usable only while alternative extensions
            // are allowed.
            this.textBoxAlternativeExtension.Enabled = this.radiobuttonDeployWithAlternativeExtension.Checked;
        }

        #endregion

        #region "Private or Internal method"

        /// <summary>
        /// Called from both truncation handlers and at the end of ReadSettings and ResetSettings,
        /// so the enabled state never depends on whether an event fired.
        /// </summary>
        private void ValidateProblematicCheckBox()
        {
            // "Problematic items only" applies only when at least one kind of truncation is on.
            cbProblematicOnly.Enabled = checkBoxTruncateLongFiles.Checked || checkBoxTruncateLongFolders.Checked;
        }

        #endregion

        #region Dispose Method

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                // Disposing the container releases toolTip1 along with any other components
                // registered in it.
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupLookupFailing = new GroupBox();
            this.radioButtonModifyValues = new RadioButton();
            this.radioButtonLeaveValuesAsIs = new RadioButton();
            this.comboBox1 = new ComboBox();
            this.buttonReplaceIlllegalCharacters = new Button();
            this.label2 = new Label();
            this.checkBoxTruncateLongFolders = new CheckBox();
            this.checkBoxTruncateLongFiles = new CheckBox();
            this.groupBoxLongFileandFolderNames = new GroupBox();
            this.textBoxCustomListItemLength = new TextBox();
            this.lblCustomLIstItemLength = new Label();
            this.cbProblematicOnly = new CheckBox();
            this.textBoxMaxFileorFolderNameLength = new TextBox();
            this.label1 = new Label();
            this.groupBoxIllegalCharacter = new GroupBox();
            this.reserveNameMap = new Button();
            this.label3 = new Label();
            this.groupBoxPropertiesValues = new GroupBox();
            this.checkBoxAutoFixHyperLinkURLs = new CheckBox();
            this.checkBoxAutoFixEventOccurrences = new CheckBox();
            this.checkBoxAutoFixDateTime = new CheckBox();
            this.checkBoxAutoFixIntegers = new CheckBox();
            this.checkBoxAutoFixHyperLinkProtocol = new CheckBox();
            this.comboBoxProtocol = new ComboBox();
            this.groupBox1 = new GroupBox();
            this.labelAppendBlockedExtension = new Label();
            this.radiobuttonDoNotDeployBlockedExtension = new RadioButton();
            this.textBoxAlternativeExtension = new TextBox();
            this.radiobuttonDeployWithAlternativeExtension = new RadioButton();
            this.toolTip1 = new ToolTip(components);
            this.groupLookupFailing.SuspendLayout();
            this.groupBoxLongFileandFolderNames.SuspendLayout();
            this.groupBoxIllegalCharacter.SuspendLayout();
            this.groupBoxPropertiesValues.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // groupLookupFailing
            //
            this.groupLookupFailing.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.groupLookupFailing.Controls.Add(this.radioButtonModifyValues);
            this.groupLookupFailing.Controls.Add(this.radioButtonLeaveValuesAsIs);
            this.groupLookupFailing.Controls.Add(this.comboBox1);
            this.groupLookupFailing.Location = new System.Drawing.Point(3, 0);
            this.groupLookupFailing.Name = "groupLookupFailing";
            this.groupLookupFailing.Size = new System.Drawing.Size(487, 59);
            this.groupLookupFailing.TabIndex = 0;
            this.groupLookupFailing.TabStop = false;
            this.groupLookupFailing.Text = "Lookup conversion to Choice property";
            //
            // radioButtonModifyValues
            //
            this.radioButtonModifyValues.AutoSize = true;
            this.radioButtonModifyValues.Location = new System.Drawing.Point(6, 34);
            this.radioButtonModifyValues.Name = "radioButtonModifyValues";
            this.radioButtonModifyValues.Size = new System.Drawing.Size(203, 17);
            this.radioButtonModifyValues.TabIndex = 1;
            this.radioButtonModifyValues.TabStop = true;
            this.radioButtonModifyValues.Text = "Modify values (remove source item Id)";
            this.toolTip1.SetToolTip(this.radioButtonModifyValues, "If you select this option the choice value in target appears as: “Item Value”,\r\n " +
                    "which is the lookup value. ");
            this.radioButtonModifyValues.UseVisualStyleBackColor = true;
            //
            // radioButtonLeaveValuesAsIs
            //
            this.radioButtonLeaveValuesAsIs.AutoSize = true;
            this.radioButtonLeaveValuesAsIs.Location = new System.Drawing.Point(6, 15);
            this.radioButtonLeaveValuesAsIs.Name = "radioButtonLeaveValuesAsIs";
            this.radioButtonLeaveValuesAsIs.Size = new System.Drawing.Size(240, 17);
            this.radioButtonLeaveValuesAsIs.TabIndex = 0;
            this.radioButtonLeaveValuesAsIs.TabStop = true;
            this.radioButtonLeaveValuesAsIs.Text = "Leave values as is (containing source item Id)";
            this.toolTip1.SetToolTip(this.radioButtonLeaveValuesAsIs, "If you select this option, the choice value in target appears as: “Item id;* Item " +
                    "Value”,\r\n where “Item id” is the lookup id and “Item Value” is the lookup val" +
                    "ue. ");
            this.radioButtonLeaveValuesAsIs.UseVisualStyleBackColor = true;
            //
            // comboBox1
            //
            this.comboBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.Enabled = false;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "http://",
            "https://",
            "file://",
            "ftp://",
            "mailto:",
            "msn:",
            "news:",
            "nntp:",
            "pnm://",
            "mms://",
            "outlook:"});
            this.comboBox1.Location = new System.Drawing.Point(351, 135);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(115, 21);
            this.comboBox1.TabIndex = 5;
            //
            // buttonReplaceIlllegalCharacters
            //
            this.buttonReplaceIlllegalCharacters.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.buttonReplaceIlllegalCharacters.Location = new System.Drawing.Point(335, 9);
            this.buttonReplaceIlllegalCharacters.Name = "buttonReplaceIlllegalCharacters";
            this.buttonReplaceIlllegalCharacters.Size = new System.Drawing.Size(130, 23);
            this.buttonReplaceIlllegalCharacters.TabIndex = 1;
            this.buttonReplaceIlllegalCharacters.Text = "Map...";
            this.buttonReplaceIlllegalCharacters.UseVisualStyleBackColor = true;
            this.buttonReplaceIlllegalCharacters.Click += new EventHandler(this.buttonReplaceIlllegalCharacters_Click);
            //
            // label2
            //
            this.label2.Location = new System.Drawing.Point(7, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(289, 17);
            this.label2.TabIndex = 0;
            this.label2.Text = "Map illegal characters in SharePoint to valid values:";
            this.toolTip1.SetToolTip(this.label2, "Select map illegal characters in SharePoint to valid values .");
            //
            // checkBoxTruncateLongFolders
            //
            this.checkBoxTruncateLongFolders.AutoSize = true;
            this.checkBoxTruncateLongFolders.Location = new System.Drawing.Point(7, 19);
            this.checkBoxTruncateLongFolders.Name = "checkBoxTruncateLongFolders";
            this.checkBoxTruncateLongFolders.Size = new System.Drawing.Size(229, 17);
            this.checkBoxTruncateLongFolders.TabIndex = 11;
            this.checkBoxTruncateLongFolders.Text = "Automatically Truncate Long Folder Names";
            this.toolTip1.SetToolTip(this.checkBoxTruncateLongFolders, "Select this option to automatically truncate long folder names while deploying ." +
                    "");
            this.checkBoxTruncateLongFolders.UseVisualStyleBackColor = true;
            this.checkBoxTruncateLongFolders.CheckedChanged += new EventHandler(this.CheckBoxTruncateLongFolders_CheckedChanged);
            //
            // checkBoxTruncateLongFiles
            //
            this.checkBoxTruncateLongFiles.AutoSize = true;
            this.checkBoxTruncateLongFiles.Location = new System.Drawing.Point(7, 40);
            this.checkBoxTruncateLongFiles.Name = "checkBoxTruncateLongFiles";
            this.checkBoxTruncateLongFiles.Size = new System.Drawing.Size(216, 17);
            this.checkBoxTruncateLongFiles.TabIndex = 10;
            this.checkBoxTruncateLongFiles.Text = "Automatically Truncate Long File Names";
            this.toolTip1.SetToolTip(this.checkBoxTruncateLongFiles, "Select this option to automatically truncate long file names while deploying .");
            this.checkBoxTruncateLongFiles.UseVisualStyleBackColor = true;
            this.checkBoxTruncateLongFiles.CheckedChanged += new EventHandler(this.checkBoxTruncateLongFiles_CheckedChanged);
            //
            // groupBoxLongFileandFolderNames
            //
            this.groupBoxLongFileandFolderNames.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.groupBoxLongFileandFolderNames.Controls.Add(this.textBoxCustomListItemLength);
            this.groupBoxLongFileandFolderNames.Controls.Add(this.lblCustomLIstItemLength);
            this.groupBoxLongFileandFolderNames.Controls.Add(this.cbProblematicOnly);
            this.groupBoxLongFileandFolderNames.Controls.Add(this.textBoxMaxFileorFolderNameLength);
            this.groupBoxLongFileandFolderNames.Controls.Add(this.label1);
            this.groupBoxLongFileandFolderNames.Controls.Add(this.checkBoxTruncateLongFiles);
            this.groupBoxLongFileandFolderNames.Controls.Add(this.checkBoxTruncateLongFolders);
            this.groupBoxLongFileandFolderNames.Location = new System.Drawing.Point(3, 309);
            this.groupBoxLongFileandFolderNames.Name = "groupBoxLongFileandFolderNames";
            this.groupBoxLongFileandFolderNames.Size = new System.Drawing.Size(488, 106);
            this.groupBoxLongFileandFolderNames.TabIndex = 3;
            this.groupBoxLongFileandFolderNames.TabStop = false;
            this.groupBoxLongFileandFolderNames.Text = "Long Items, Files and Folders Names";
            //
            // textBoxCustomListItemLength
            //
            this.textBoxCustomListItemLength.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.textBoxCustomListItemLength.Location = new System.Drawing.Point(453, 78);
            this.textBoxCustomListItemLength.Name = "textBoxCustomListItemLength";
            this.textBoxCustomListItemLength.Size = new System.Drawing.Size(28, 20);
            this.textBoxCustomListItemLength.TabIndex = 17;
            this.textBoxCustomListItemLength.Text = "128";
            this.textBoxCustomListItemLength.TextChanged += new EventHandler(this.textBoxCustomListItemLength_TextChanged);
            //
            // lblCustomLIstItemLength
            //
            this.lblCustomLIstItemLength.AutoSize = true;
            this.lblCustomLIstItemLength.Location = new System.Drawing.Point(8, 81);
            this.lblCustomLIstItemLength.Name = "lblCustomLIstItemLength";
            this.lblCustomLIstItemLength.Size = new System.Drawing.Size(387, 13);
            this.lblCustomLIstItemLength.TabIndex = 16;
            this.lblCustomLIstItemLength.Text = "Max Data Item Name Length:Sharepoint Server[128] and Sharepoint Online[255]";
            //
            // cbProblematicOnly
            //
            this.cbProblematicOnly.AutoSize = true;
            this.cbProblematicOnly.Location = new System.Drawing.Point(300, 20);
            this.cbProblematicOnly.Name = "cbProblematicOnly";
            this.cbProblematicOnly.Size = new System.Drawing.Size(133, 17);
            this.cbProblematicOnly.TabIndex = 14;
            this.cbProblematicOnly.Text = "Problematic Items Only";
            this.cbProblematicOnly.UseVisualStyleBackColor = true;
            //
            // textBoxMaxFileorFolderNameLength
            //
            this.textBoxMaxFileorFolderNameLength.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.textBoxMaxFileorFolderNameLength.Enabled = false;
            this.textBoxMaxFileorFolderNameLength.Location = new System.Drawing.Point(453, 57);
            this.textBoxMaxFileorFolderNameLength.Name = "textBoxMaxFileorFolderNameLength";
            this.textBoxMaxFileorFolderNameLength.Size = new System.Drawing.Size(28, 20);
            this.textBoxMaxFileorFolderNameLength.TabIndex = 13;
            this.textBoxMaxFileorFolderNameLength.Text = "128";
            this.textBoxMaxFileorFolderNameLength.TextChanged += new EventHandler(this.textBoxMaxFileorFolderNameLength_TextChanged);
            //
            // label1
            //
            this.label1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(70, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(351, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Max file name length: Sharepoint Server[128] and Sharepoint Online[255]";
            this.toolTip1.SetToolTip(this.label1, "Max file name length is 255 on SharePoint Online and 128 on SharePoint Server. \r\n" +
                    "Size will be automatically truncated to max limit depending on target if set wit" +
                    "h larger value.\r\n");
            //
            // groupBoxIllegalCharacter
            //
            this.groupBoxIllegalCharacter.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.groupBoxIllegalCharacter.Controls.Add(this.reserveNameMap);
            this.groupBoxIllegalCharacter.Controls.Add(this.label3);
            this.groupBoxIllegalCharacter.Controls.Add(this.label2);
            this.groupBoxIllegalCharacter.Controls.Add(this.buttonReplaceIlllegalCharacters);
            this.groupBoxIllegalCharacter.Location = new System.Drawing.Point(4, 183);
            this.groupBoxIllegalCharacter.Name = "groupBoxIllegalCharacter";
            this.groupBoxIllegalCharacter.Size = new System.Drawing.Size(487, 62);
            this.groupBoxIllegalCharacter.TabIndex = 2;
            this.groupBoxIllegalCharacter.TabStop = false;
            this.groupBoxIllegalCharacter.Text = "Illegal Characters";
            //
            // reserveNameMap
            //
            this.reserveNameMap.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.reserveNameMap.Location = new System.Drawing.Point(335, 33);
            this.reserveNameMap.Name = "reserveNameMap";
            this.reserveNameMap.Size = new System.Drawing.Size(130, 23);
            this.reserveNameMap.TabIndex = 3;
            this.reserveNameMap.Text = "Map...";
            this.reserveNameMap.UseVisualStyleBackColor = true;
            this.reserveNameMap.Click += new EventHandler(this.reserveNameMap_Click);
            //
            // label3
            //
            this.label3.Location = new System.Drawing.Point(6, 38);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(289, 17);
            this.label3.TabIndex = 2;
            this.label3.Text = "Map Reserve Names to valid values:";
            this.toolTip1.SetToolTip(this.label3, "Select map illegal characters in SharePoint to valid values .");
            //
            // groupBoxPropertiesValues
            //
            this.groupBoxPropertiesValues.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.groupBoxPropertiesValues.Controls.Add(this.checkBoxAutoFixHyperLinkURLs);
            this.groupBoxPropertiesValues.Controls.Add(this.checkBoxAutoFixEventOccurrences);
            this.groupBoxPropertiesValues.Controls.Add(this.checkBoxAutoFixDateTime);
            this.groupBoxPropertiesValues.Controls.Add(this.checkBoxAutoFixIntegers);
            this.groupBoxPropertiesValues.Controls.Add(this.checkBoxAutoFixHyperLinkProtocol);
            this.groupBoxPropertiesValues.Controls.Add(this.comboBoxProtocol);
            this.groupBoxPropertiesValues.Location = new System.Drawing.Point(3, 58);
            this.groupBoxPropertiesValues.Name = "groupBoxPropertiesValues";
            this.groupBoxPropertiesValues.Size = new System.Drawing.Size(487, 125);
            this.groupBoxPropertiesValues.TabIndex = 1;
            this.groupBoxPropertiesValues.TabStop = false;
            this.groupBoxPropertiesValues.Text = "Properties values";
            //
            // checkBoxAutoFixHyperLinkURLs
            //
            this.checkBoxAutoFixHyperLinkURLs.AutoSize = true;
            this.checkBoxAutoFixHyperLinkURLs.Location = new System.Drawing.Point(7, 83);
            this.checkBoxAutoFixHyperLinkURLs.Name = "checkBoxAutoFixHyperLinkURLs";
            this.checkBoxAutoFixHyperLinkURLs.Size = new System.Drawing.Size(234, 17);
            this.checkBoxAutoFixHyperLinkURLs.TabIndex = 4;
            this.checkBoxAutoFixHyperLinkURLs.Text = "Automatically truncate long Hyperlink values";
            this.toolTip1.SetToolTip(this.checkBoxAutoFixHyperLinkURLs, "Select this option to truncate the long URLs. ");
            this.checkBoxAutoFixHyperLinkURLs.UseVisualStyleBackColor = true;
            //
            // checkBoxAutoFixEventOccurrences
            //
            this.checkBoxAutoFixEventOccurrences.AutoSize = true;
            this.checkBoxAutoFixEventOccurrences.Location = new System.Drawing.Point(7, 105);
            this.checkBoxAutoFixEventOccurrences.Name = "checkBoxAutoFixEventOccurrences";
            this.checkBoxAutoFixEventOccurrences.Size = new System.Drawing.Size(274, 17);
            this.checkBoxAutoFixEventOccurrences.TabIndex = 5;
            this.checkBoxAutoFixEventOccurrences.Text = "Automatically fix Event Occurences greater than 999";
            this.toolTip1.SetToolTip(this.checkBoxAutoFixEventOccurrences, "Select this option to let Deployer fix event occurrences greater than 999 times ." +
                    "");
            this.checkBoxAutoFixEventOccurrences.UseVisualStyleBackColor = true;
            this.checkBoxAutoFixEventOccurrences.Visible = false;
            //
            // checkBoxAutoFixDateTime
            //
            this.checkBoxAutoFixDateTime.AutoSize = true;
            this.checkBoxAutoFixDateTime.Location = new System.Drawing.Point(7, 19);
            this.checkBoxAutoFixDateTime.Name = "checkBoxAutoFixDateTime";
            this.checkBoxAutoFixDateTime.Size = new System.Drawing.Size(189, 17);
            this.checkBoxAutoFixDateTime.TabIndex = 0;
            this.checkBoxAutoFixDateTime.Text = "Automatically fix Date/Time values";
            this.toolTip1.SetToolTip(this.checkBoxAutoFixDateTime, "Select this option to let Deployer fix Date/Time values that are out of valid ran" +
                    "ge, to valid SharePoint values. ");
            this.checkBoxAutoFixDateTime.UseVisualStyleBackColor = true;
            //
            // checkBoxAutoFixIntegers
            //
            this.checkBoxAutoFixIntegers.AutoSize = true;
            this.checkBoxAutoFixIntegers.Location = new System.Drawing.Point(7, 40);
            this.checkBoxAutoFixIntegers.Name = "checkBoxAutoFixIntegers";
            this.checkBoxAutoFixIntegers.Size = new System.Drawing.Size(177, 17);
            this.checkBoxAutoFixIntegers.TabIndex = 1;
            this.checkBoxAutoFixIntegers.Text = "Automatically fix Numeric values";
            this.toolTip1.SetToolTip(this.checkBoxAutoFixIntegers, "Select this option to let Deployer fix numeric values that are out of valid range" +
                    " (Maximum or Minimum values),\r\nto the valid values. ");
            this.checkBoxAutoFixIntegers.UseVisualStyleBackColor = true;
            //
            // checkBoxAutoFixHyperLinkProtocol
            //
            this.checkBoxAutoFixHyperLinkProtocol.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBoxAutoFixHyperLinkProtocol.Location = new System.Drawing.Point(7, 61);
            this.checkBoxAutoFixHyperLinkProtocol.Name = "checkBoxAutoFixHyperLinkProtocol";
            this.checkBoxAutoFixHyperLinkProtocol.Size = new System.Drawing.Size(338, 19);
            this.checkBoxAutoFixHyperLinkProtocol.TabIndex = 2;
            this.checkBoxAutoFixHyperLinkProtocol.Text = "Automatically fix Hyperlink values to include a default protocol:";
            this.checkBoxAutoFixHyperLinkProtocol.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.toolTip1.SetToolTip(this.checkBoxAutoFixHyperLinkProtocol, "Specify whether to automatically add a protocol to values of properties of type H" +
                    "yperLink,\r\n in order to meet SharePoint restrictions. ");
            this.checkBoxAutoFixHyperLinkProtocol.UseVisualStyleBackColor = true;
            this.checkBoxAutoFixHyperLinkProtocol.CheckedChanged += new EventHandler(this.checkBoxAutoFixHyperLinkProtocol_CheckedChanged);
            //
            // comboBoxProtocol
            //
            this.comboBoxProtocol.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBoxProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxProtocol.Enabled = false;
            this.comboBoxProtocol.FormattingEnabled = true;
            this.comboBoxProtocol.Items.AddRange(new object[] {
            "http://",
            "https://",
            "file://",
            "ftp://",
            "mailto:",
            "msn:",
            "news:",
            "nntp:",
            "pnm://",
            "mms://",
            "outlook:"});
            this.comboBoxProtocol.Location = new System.Drawing.Point(351, 58);
            this.comboBoxProtocol.Name = "comboBoxProtocol";
            this.comboBoxProtocol.Size = new System.Drawing.Size(130, 21);
            this.comboBoxProtocol.TabIndex = 3;
            //
            // groupBox1
            //
            this.groupBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.labelAppendBlockedExtension);
            this.groupBox1.Controls.Add(this.radiobuttonDoNotDeployBlockedExtension);
            this.groupBox1.Controls.Add(this.textBoxAlternativeExtension);
            this.groupBox1.Controls.Add(this.radiobuttonDeployWithAlternativeExtension);
            this.groupBox1.Location = new System.Drawing.Point(2, 246);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(488, 64);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Blocked Extensions";
            //
            // labelAppendBlockedExtension
            //
            this.labelAppendBlockedExtension.AutoSize = true;
            this.labelAppendBlockedExtension.Location = new System.Drawing.Point(217, 42);
            this.labelAppendBlockedExtension.Name = "labelAppendBlockedExtension";
            this.labelAppendBlockedExtension.Size = new System.Drawing.Size(158, 13);
            this.labelAppendBlockedExtension.TabIndex = 16;
            this.labelAppendBlockedExtension.Text = "Append blocked extension with:";
            //
            // radiobuttonDoNotDeployBlockedExtension
            //
            this.radiobuttonDoNotDeployBlockedExtension.AutoSize = true;
            this.radiobuttonDoNotDeployBlockedExtension.Checked = true;
            this.radiobuttonDoNotDeployBlockedExtension.Location = new System.Drawing.Point(6, 19);
            this.radiobuttonDoNotDeployBlockedExtension.Name = "radiobuttonDoNotDeployBlockedExtension";
            this.radiobuttonDoNotDeployBlockedExtension.Size = new System.Drawing.Size(225, 17);
            this.radiobuttonDoNotDeployBlockedExtension.TabIndex = 15;
            this.radiobuttonDoNotDeployBlockedExtension.TabStop = true;
            this.radiobuttonDoNotDeployBlockedExtension.Text = "Do not Deploy files with blocked extension";
            this.radiobuttonDoNotDeployBlockedExtension.UseVisualStyleBackColor = true;
            //
            // textBoxAlternativeExtension
            //
            this.textBoxAlternativeExtension.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.textBoxAlternativeExtension.Enabled = false;
            this.textBoxAlternativeExtension.Location = new System.Drawing.Point(427, 39);
            this.textBoxAlternativeExtension.Name = "textBoxAlternativeExtension";
            this.textBoxAlternativeExtension.Size = new System.Drawing.Size(53, 20);
            this.textBoxAlternativeExtension.TabIndex = 14;
            this.toolTip1.SetToolTip(this.textBoxAlternativeExtension, "Value will append as suffix in the blocked extension file");
            //
            // radiobuttonDeployWithAlternativeExtension
            //
            this.radiobuttonDeployWithAlternativeExtension.AutoSize = true;
            this.radiobuttonDeployWithAlternativeExtension.Location = new System.Drawing.Point(6, 40);
            this.radiobuttonDeployWithAlternativeExtension.Name = "radiobuttonDeployWithAlternativeExtension";
            this.radiobuttonDeployWithAlternativeExtension.Size = new System.Drawing.Size(182, 17);
            this.radiobuttonDeployWithAlternativeExtension.TabIndex = 1;
            this.radiobuttonDeployWithAlternativeExtension.Text = "Allow files with blocked extension";
            this.radiobuttonDeployWithAlternativeExtension.UseVisualStyleBackColor = true;
            this.radiobuttonDeployWithAlternativeExtension.CheckedChanged += new EventHandler(this.radiobuttonDeployWithAlternativeExtension_CheckedChanged);
            //
            // AutoFixesPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBoxPropertiesValues);
            this.Controls.Add(this.groupBoxIllegalCharacter);
            this.Controls.Add(this.groupBoxLongFileandFolderNames);
            this.Controls.Add(this.groupLookupFailing);
            this.Name = "AutoFixesPanel";
            this.Size = new System.Drawing.Size(493, 416);
            this.groupLookupFailing.ResumeLayout(false);
            this.groupLookupFailing.PerformLayout();
            this.groupBoxLongFileandFolderNames.ResumeLayout(false);
            this.groupBoxLongFileandFolderNames.PerformLayout();
            this.groupBoxIllegalCharacter.ResumeLayout(false);
            this.groupBoxPropertiesValues.ResumeLayout(false);
            this.groupBoxPropertiesValues.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region "Button Click Events"

        /// <summary>
        /// InitializeComponent sets this box's "128" before attaching this handler, so the designer
        /// value is not clamped when it is assigned.
        /// </summary>
        private void textBoxCustomListItemLength_TextChanged(object sender, EventArgs e)
        {
            // Same rule as the file and folder length box: empty text is skipped, and other text
            // is replaced by its clamped value.
            if (string.IsNullOrEmpty(textBoxCustomListItemLength.Text))
            {
                return;
            }

            // The result passes through the same clamp as file and folder names. For example,
            // "abc" becomes the clamped value of 0.
            textBoxCustomListItemLength.Text = GetValidFileFolderNameLength(textBoxCustomListItemLength.Text).ToString();
        }

        private void reserveNameMap_Click(object sender, EventArgs e)
        {
            // The dialog is modal and its result is ignored. The using block disposes the form
            // once it closes.
            using (var form = new ReplaceReserveName())
            {
                form.ShowDialog();
            }
        }

        #endregion
    }
}
