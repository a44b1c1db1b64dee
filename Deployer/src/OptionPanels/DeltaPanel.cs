/*
 * Edits the delta-deployment settings held in Options: which item versions to deploy, how items
 * that already exist at the target are handled, whether security is deployed, and whether the
 * shared global mapping folder is used. The constructor builds the version choices, hooks
 * ShowHideVersion and then calls ReadSettings, which copies Options into the controls;
 * SaveSettings copies the controls back and ResetSettings restores defaults. Several event
 * handlers write to Options as soon as a control changes, so picking a version choice, an
 * existing-item radio, a security radio or the global mapping box changes Options before
 * SaveSettings runs. The existing-item radios sit in two separate group boxes, so
 * radioButtonExisting_CheckedChanged keeps them mutually exclusive by hand and switches the
 * dependent incremental controls on and off.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;

#endregion

namespace Talnelio.DE2.OptionPanels
{
    /// <summary>
    ///   Class: Delta deployment options panel.
    /// </summary>
    public partial class DeltaPanel : UserControl, IOptionPanel
    {
        #region Private Non-Static Fields

        /// <summary>
        /// The version choices in combo order: index 0 All, 1 Last, 2 ModifiedDate, 3
        /// SpecificMajorAndMinor; the SelectedIndex numbers in ReadSettings and ResetSettings
        /// depend on this order.
        /// </summary>
        private List<DeployVersionOptions> _deployVersionOptionsCollection;

        #endregion

        #region C-tor

        /// <summary>
        ///   Delta deployment options panel constructor.
        /// </summary>
        public DeltaPanel()
        {
            this.InitializeComponent();
            // The handler is hooked and the combo filled before ReadSettings, so the SelectedIndex
            // that ReadSettings sets is in range and its change runs ShowHideVersion to show the
            // matching group box.
            this.comboBoxVersionDeploymentChoiceList.SelectedIndexChanged += this.ShowHideVersion;
            this.PrepareVersionItems();
            this.ReadSettings();
        }

        private void PrepareVersionItems()
        {
            this._deployVersionOptionsCollection = new List<DeployVersionOptions>(4);
            this._deployVersionOptionsCollection.Add(new DeployVersionOptions
            {
                Name = "All Versions",
                VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.All,
                RelatedControl = null
            });
            this._deployVersionOptionsCollection.Add(new DeployVersionOptions
            {
                Name = "Last Versions",
                VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.Last,
                RelatedControl = this.groupBoxOnlyLastVersions
            });
            this._deployVersionOptionsCollection.Add(new DeployVersionOptions
            {
                Name = "Versions By Modified Date",
                VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.ModifiedDate,
                RelatedControl = this.groupBoxModifiedDate
            });
            this._deployVersionOptionsCollection.Add(new DeployVersionOptions
            {
                Name = "Major and Minor Versions",
                VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor,
                RelatedControl = this.groupBoxMajorAndMinorVersion
            });

            // The objects themselves are added, so SelectedItem returns a DeployVersionOptions
            // that ShowHideVersion and SaveSettings cast back.
            this.comboBoxVersionDeploymentChoiceList.Items.AddRange(
                this._deployVersionOptionsCollection.ToArray());
        }

        /// <summary>
        /// The three detail group boxes share one position in the designer, so all are hidden and
        /// at most the selected choice's box is shown again. Options.OptionDeployVersionsDelta is
        /// written here at once, not only in SaveSettings.
        /// </summary>
        private void ShowHideVersion(object sender, EventArgs e)
        {
            this.groupBoxOnlyLastVersions.Visible = false;
            this.groupBoxModifiedDate.Visible = false;
            this.groupBoxMajorAndMinorVersion.Visible = false;
            var options = this.comboBoxVersionDeploymentChoiceList.SelectedItem as DeployVersionOptions;
            // Each change of version choice reloads the condition combo from Options, so a
            // condition picked but not yet saved is replaced by the stored one.
            if (!string.IsNullOrEmpty(Options.OptionDeployVersionModifiedConditionDelta))
            {
                this.comboIncrementalModified.SelectedItem =
                        DeploymentFilter.GetConditionMapping(
                        (DeploymentFilter.DeploymentFilterCondition)
                        Enum.Parse(typeof(DeploymentFilter.DeploymentFilterCondition),
                            Options.OptionDeployVersionModifiedConditionDelta));
            }
            else
                this.comboIncrementalModified.SelectedIndex = 0;
            // The codes 0, 1, 7 and -1 must match SaveSettings and the index mapping in
            // ReadSettings.
            switch (options.VersionDeploymentType)
            {
                case DeployItemsOptions.ItemVersionsDeployment.Last:
                    Options.OptionDeployVersionsDelta = 0;
                    this.groupBoxOnlyLastVersions.Visible = true;
                    break;
                case DeployItemsOptions.ItemVersionsDeployment.ModifiedDate:
                    Options.OptionDeployVersionsDelta = 1;
                    this.groupBoxModifiedDate.Visible = true;
                    break;
                case DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor:
                    Options.OptionDeployVersionsDelta = 7;
                    this.groupBoxMajorAndMinorVersion.Visible = true;
                    break;
                case DeployItemsOptions.ItemVersionsDeployment.All:
                default:
                    Options.OptionDeployVersionsDelta = -1;
                    break;
            }
        }

        /// <summary>
        ///   Public methode to read the control's settings from the entries stored
        ///   in the Options object.
        /// </summary>
        public void ReadSettings()
        {
            // The existing-folders box is always ticked and locked; SaveSettings does not read it.
            this.checkBoxUseExistingContainers.Checked = true;
            this.checkBoxUseExistingContainers.Enabled = false;
            this.checkBoxDeploySecurity.Checked = Options.OptionDeploySecurityDelta;
            // Inverse of the codes written by ShowHideVersion: 0 is Last, -1 All, 7 Major and
            // Minor, and any other value falls to ModifiedDate. Example: a stored 5 selects index
            // 2, and when the index changes ShowHideVersion rewrites the code as 1.
            if (Options.OptionDeployVersionsDelta == 0)
            {
                this.comboBoxVersionDeploymentChoiceList.SelectedIndex = 1;
            }
            else if (Options.OptionDeployVersionsDelta == -1)
            {
                this.comboBoxVersionDeploymentChoiceList.SelectedIndex = 0;
            }
            else if (Options.OptionDeployVersionsDelta == 7)
            {
                this.comboBoxVersionDeploymentChoiceList.SelectedIndex = 3;
            }
            else
            {
                this.comboBoxVersionDeploymentChoiceList.SelectedIndex = 2;
            }
            this.checkBoxApprovedOnly.Checked = Options.OptionDeployApprovedVersionsOnlyDelta;

            this.checkBoxMinorAsMajor.Checked = Options.OptionDeployMinorAsMajorVersionsDelta;

            // Read before the radios are set: ticking security-only stores Overwrite All.
            HandleSecurity handleSecurity = Options.OptionHandleSecurityDelta;
            switch (Options.OptionHandleExistingItemDelta)
            {
                case HandleExistingItem.AddExtension:
                    this.radioButtonExistingSuffix.Checked = true;
                    // With a null sender the handler skips its radio-clearing step and only
                    // recomputes which controls are enabled and OptionHandleExistingItemDelta from
                    // the radios now ticked.
                    this.radioButtonExisting_CheckedChanged(null, null);
                    break;
                case HandleExistingItem.Overwrite:
                    this.radioButtonExistingOverwrite.Checked = true;
                    this.radioButtonExisting_CheckedChanged(null, null);
                    break;
                case HandleExistingItem.Skip:
                    this.radioButtonExistingSkip.Checked = true;
                    this.radioButtonExisting_CheckedChanged(null, null);
                    break;
                case HandleExistingItem.IncrementalMigration:
                    // This case leaves radioButtonIncrementalMigration as it is, and the handler
                    // call rewrites OptionHandleExistingItemDelta from whichever radios are
                    // already ticked.
                    this.radioButtonIncrementalMigration.Enabled = true;
                    this.groupBoxIncrementalOptions.Enabled = true;
                    this.radioButtonExisting_CheckedChanged(null, null);
                    this.checkBoxSkipNewItems.Enabled = true;
                    this.checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItemsDelta;
                    this.checkBoxSkipSecurityforExisting.Enabled = true;
                    break;
                case HandleExistingItem.IncrementalMigrationAddVersion:
                    this.radioButtonIncrementalMigration.Enabled = true;
                    // Ticking this radio raises the handler with it as sender, which clears the
                    // three duplicate-name radios.
                    this.radioButtonIncrementalMigration.Checked = true;
                    this.groupBoxIncrementalOptions.Enabled = true;
                    this.radioButtonIncrementalMigrationAddVersion.Checked = true;
                    this.radioButtonExisting_CheckedChanged(null, null);
                    this.checkBoxSkipNewItems.Enabled = true;
                    this.checkBoxSkipSecurityforExisting.Enabled = true;
                    // The stored check box values are applied after the handler call, so its
                    // enable and clear pass cannot overwrite them.
                    this.checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItemsDelta;
                    this.checkBoxSkipSecurityforExisting.Checked =
                        Options.OptionIncrementalSkipSecurityForExistingItemsDelta;
                    break;
                case HandleExistingItem.IncrementalMigrationUpdateProperties:
                    this.radioButtonIncrementalMigration.Enabled = true;
                    this.radioButtonIncrementalMigration.Checked = true;
                    this.groupBoxIncrementalOptions.Enabled = true;
                    this.radioButtonIncrementalMigrationUpdateProperties.Checked = true;
                    this.radioButtonExisting_CheckedChanged(null, null);
                    this.checkBoxSkipNewItems.Enabled = true;
                    this.checkBoxSkipSecurityforExisting.Enabled = true;
                    this.checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItemsDelta;
                    this.checkBoxSkipSecurityforExisting.Checked =
                        Options.OptionIncrementalSkipSecurityForExistingItemsDelta;
                    break;
                case HandleExistingItem.IncrementalMigrationSecurityOnly:
                    this.radioButtonIncrementalMigration.Enabled = true;
                    this.radioButtonIncrementalMigration.Checked = true;
                    this.groupBoxIncrementalOptions.Enabled = true;
                    // No explicit handler call here: ticking the security-only radio raises it
                    // when the value changes, and that path ticks Overwrite All, so the saved
                    // choice is reapplied by the next switch.
                    this.radioButtonIncrementalMigrationUpdateSecurityOnly.Checked = true;
                    this.checkBoxSkipNewItems.Enabled = false;
                    this.checkBoxSkipSecurityforExisting.Enabled = false;
                    this.checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItemsDelta;
                    break;
            }
            // Each change here raises radioButtonSecurityOption_CheckedChanged, which writes back
            // OverwriteAll or OverwriteMapped only when security-only is ticked and None
            // otherwise. A stored None or any other value shows Overwrite All.
            switch (handleSecurity)
            {
                case HandleSecurity.OverwriteAll:
                    this.radioButtonOverWriteAll.Checked = true;
                    break;
                case HandleSecurity.OverwriteMapped:
                    this.radioButtonOverWriteMapped.Checked = true;
                    break;
                default:
                    this.radioButtonOverWriteAll.Checked = true;
                    break;
            }

            // The control accepts 1 to 1000, so a stored 0 is shown as 1.
            if (Options.OptionDeployNumVersionsDelta != 0)
            {
                this.numericUDVersions.Value = Options.OptionDeployNumVersionsDelta;
            }
            else
            {
                this.numericUDVersions.Value = 1;
            }
            // The value has the form "major;#minor" written by SetMajorMinorNumericValue; "3;#2"
            // shows major 3 and minor 2, and a stored major of 0 is shown as -1. A value without
            // ";#" leaves both controls as they are.
            var majorMinorNumber = Options.OptionDeployNumMajorAndMinorVersionsDelta;
            try
            {
                if (!String.IsNullOrEmpty(majorMinorNumber)
                    && majorMinorNumber.IndexOf(";#") > -1)
                {
                    var majorNumber = int.Parse(majorMinorNumber.Split(new[] { ";#" }, StringSplitOptions.None)[0]);
                    if (majorNumber == 0)
                    {
                        majorNumber = -1;
                    }
                    this.numericUDDeployMajorVerNum.Value = majorNumber;
                    var minorNumber = int.Parse(majorMinorNumber.Split(new[] { ";#" }, StringSplitOptions.None)[1]);
                    this.numericUDDeployMinorVerNum.Value = minorNumber;
                }
            }
            catch (Exception)
            {
            }
            // The stored text is the enum name SaveSettings writes, parsed back and mapped to the
            // combo's item.
            if (!string.IsNullOrEmpty(Options.OptionDeployVersionModifiedConditionDelta))
            {
                this.comboIncrementalModified.SelectedItem =
                        DeploymentFilter.GetConditionMapping(
                        (DeploymentFilter.DeploymentFilterCondition)
                        Enum.Parse(typeof(DeploymentFilter.DeploymentFilterCondition),
                            Options.OptionDeployVersionModifiedConditionDelta));
            }
            else
                this.comboIncrementalModified.SelectedIndex = 0;
            // Same rule as comboIncrementalModified_SelectedIndexChanged: the second picker is
            // shown only for the in-between condition.
            if (DeploymentFilter.GetConditionMapping(this.comboIncrementalModified.SelectedItem.ToString())
                == DeploymentFilter.DeploymentFilterCondition.InBetween)
                this.datetimeIncrementalModifiedDateTime2.Visible = true;
            else
                this.datetimeIncrementalModifiedDateTime2.Visible = false;
            // The stored dates are text formatted with the current culture by SaveSettings; text
            // that fails to parse leaves the picker at its current value.
            DateTime date = DateTime.Now;
            if (!string.IsNullOrEmpty(Options.OptionDeployVersionModifiedDateTime1Delta))
            {
                if (DateTime.TryParse(Options.OptionDeployVersionModifiedDateTime1Delta, out date))
                    this.datetimeIncrementalModifiedDateTime1.Value = date;
            }
            if (!string.IsNullOrEmpty(Options.OptionDeployVersionModifiedDateTime2Delta))
            {
                if (DateTime.TryParse(Options.OptionDeployVersionModifiedDateTime2Delta, out date))
                    this.datetimeIncrementalModifiedDateTime2.Value = date;
            }
            // The box can be ticked only when a mapping path is stored. Ticking it here raises
            // checkBoxUseGlobalMapping_CheckedChanged, which sets the path again and creates the
            // folder if it is missing.
            if (string.IsNullOrEmpty(Options.OptionGlobalMappingPath))
            {
                this.checkBoxUseGlobalMapping.Checked = false;
            }
            else
            {
                this.checkBoxUseGlobalMapping.Checked = Options.OptionUseGlobalMappingDelta;
            }
        }

        /// <summary>
        ///   Public methode to save the control's settings to the entries stored
        ///   in the Options object.
        /// </summary>
        public bool SaveSettings()
        {

            // Same codes as ShowHideVersion, so saving without changing the choice writes the
            // value the handler already stored.
            var selectedVersionDeploymentOption = this.comboBoxVersionDeploymentChoiceList.SelectedItem as DeployVersionOptions;
            switch (selectedVersionDeploymentOption.VersionDeploymentType)
            {
                case DeployItemsOptions.ItemVersionsDeployment.Last:
                    Options.OptionDeployVersionsDelta = 0;
                    break;
                case DeployItemsOptions.ItemVersionsDeployment.ModifiedDate:
                    Options.OptionDeployVersionsDelta = 1;
                    break;
                case DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor:
                    Options.OptionDeployVersionsDelta = 7;
                    break;
                case DeployItemsOptions.ItemVersionsDeployment.All:
                default:
                    Options.OptionDeployVersionsDelta = -1;
                    break;
            }

            Options.OptionDeployApprovedVersionsOnlyDelta = this.checkBoxApprovedOnly.Checked;

            Options.OptionDeployMinorAsMajorVersionsDelta = this.checkBoxMinorAsMajor.Checked;

            // Both dates are saved whatever version choice is selected; the second is saved even
            // while hidden.
            Options.OptionDeployVersionModifiedDateTime1Delta = this.datetimeIncrementalModifiedDateTime1.Value.ToString();
            Options.OptionDeployVersionModifiedDateTime2Delta = this.datetimeIncrementalModifiedDateTime2.Value.ToString();
            this.SetMajorMinorNumericValue();
            Options.OptionDeployNumVersionsDelta = (int)this.numericUDVersions.Value;
            // The condition is stored as its enum name so ReadSettings can restore it with
            // Enum.Parse.
            Options.OptionDeployVersionModifiedConditionDelta =
                 DeploymentFilter.GetConditionMapping(this.comboIncrementalModified.SelectedItem.ToString()).ToString();
            Options.OptionDeploySecurityDelta = this.checkBoxDeploySecurity.Checked;
            // OptionHandleSecurityDelta is not written here; the security radios store it as they
            // change. Security-only mode has no branch below, so the
            // IncrementalMigrationSecurityOnly value left by radioButtonExisting_CheckedChanged
            // stays in place.
            if (this.radioButtonExistingSuffix.Checked)
                Options.OptionHandleExistingItemDelta = HandleExistingItem.AddExtension;
            else if (this.radioButtonExistingOverwrite.Checked)
                Options.OptionHandleExistingItemDelta = HandleExistingItem.Overwrite;
            else if (this.radioButtonExistingSkip.Checked)
                Options.OptionHandleExistingItemDelta = HandleExistingItem.Skip;
            else if (this.radioButtonIncrementalMigration.Checked)
            {
                if (this.radioButtonIncrementalMigrationAddVersion.Checked)
                    Options.OptionHandleExistingItemDelta = HandleExistingItem.IncrementalMigrationAddVersion;
                else if (this.radioButtonIncrementalMigrationUpdateProperties.Checked)
                    Options.OptionHandleExistingItemDelta = HandleExistingItem.IncrementalMigrationUpdateProperties;
                // The two skip flags are written only while incremental migration is ticked;
                // otherwise their stored values are left as they were.
                Options.OptionIncrementalSkipNewItemsDelta = this.checkBoxSkipNewItems.Checked;
                Options.OptionIncrementalSkipSecurityForExistingItemsDelta = this.checkBoxSkipSecurityforExisting.Checked;
            }
            // An empty path also turns off OptionUseNormalGlobalMappingDeploy.
            if (string.IsNullOrEmpty(Options.OptionGlobalMappingPath))
            {
                Options.OptionUseNormalGlobalMappingDeploy = false;
            }
            Options.OptionUseGlobalMappingDelta = this.checkBoxUseGlobalMapping.Checked;
            // Always returns true; no setting is checked for validity.
            return true;
        }

        private void SetMajorMinorNumericValue()
        {
            // The decimal values have no fraction, so major 3 and minor 2 give "3;#2", the form
            // ReadSettings splits on ";#".
            Options.OptionDeployNumMajorAndMinorVersionsDelta =
                string.Format("{0};#{1}", this.numericUDDeployMajorVerNum.Value, this.numericUDDeployMinorVerNum.Value);
        }

        /// <summary>
        ///   Public method to revert to the default settings.
        /// </summary>
        public void ResetSettings()
        {
            this.checkBoxDeploySecurity.Checked = true;
            this.checkBoxApprovedOnly.Checked = false;
            this.checkBoxMinorAsMajor.Checked = false;
            // These assignments raise the same handlers as a user would, so
            // OptionHandleExistingItemDelta, OptionDeployVersionsDelta and the mapping path in
            // Options change here before any SaveSettings call.
            this.radioButtonIncrementalMigration.Checked = true;
            this.radioButtonIncrementalMigrationAddVersion.Checked = true;
            this.comboBoxVersionDeploymentChoiceList.SelectedIndex = 0;
            this.checkBoxUseGlobalMapping.Checked = false;
        }

        #endregion
        #region Talnelio Migration
        /// <summary>
        /// Shared by the three duplicate-name radios, the incremental radio and the three
        /// incremental sub-option radios, and raised both when a radio is ticked and when it is
        /// cleared. It clears the opposite group, disables every dependent control, recomputes
        /// OptionHandleExistingItemDelta and then enables what that value allows.
        /// </summary>
        private void radioButtonExisting_CheckedChanged(object sender, EventArgs e)
        {

            // The incremental radio sits in a different group box from the three duplicate-name
            // radios, so WinForms does not make them exclusive; this branch clears whichever side
            // was not chosen. Sub-option radios and a null sender take neither branch.
            if (sender as RadioButton == this.radioButtonIncrementalMigration)
            {
                this.ChangeValueDisablingEvent(this.radioButtonExistingSkip, false);
                this.ChangeValueDisablingEvent(this.radioButtonExistingSuffix, false);
                this.ChangeValueDisablingEvent(this.radioButtonExistingOverwrite, false);
            }
            else if (sender as RadioButton == this.radioButtonExistingSkip || sender as RadioButton == this.radioButtonExistingSuffix || sender as RadioButton == this.radioButtonExistingOverwrite)
            {
                this.ChangeValueDisablingEvent(this.radioButtonIncrementalMigration, false);
            }
            // Everything dependent is disabled first, so only the branch below decides what is
            // enabled again.
            this.groupBoxIncrementalOptions.Enabled = false;
            this.checkBoxSkipNewItems.Enabled = false;
            this.checkBoxSkipSecurityforExisting.Enabled = false;
            this.groupBoxSecurityOption.Enabled = false;
            // Checked in this order; for example Skip ticked gives Skip, and incremental with
            // Update properties gives IncrementalMigrationUpdateProperties. With incremental
            // ticked but no sub-option, the result is plain IncrementalMigration.
            Options.OptionHandleExistingItemDelta = this.radioButtonExistingSkip.Checked ? HandleExistingItem.Skip :
                this.radioButtonExistingSuffix.Checked ? HandleExistingItem.AddExtension :
                this.radioButtonExistingOverwrite.Checked ? HandleExistingItem.Overwrite :
                this.radioButtonIncrementalMigration.Checked && this.radioButtonIncrementalMigrationAddVersion.Checked ?
                    HandleExistingItem.IncrementalMigrationAddVersion :
                this.radioButtonIncrementalMigration.Checked && this.radioButtonIncrementalMigrationUpdateProperties.Checked ?
                    HandleExistingItem.IncrementalMigrationUpdateProperties :
                this.radioButtonIncrementalMigration.Checked && this.radioButtonIncrementalMigrationUpdateSecurityOnly.Checked ?
                    HandleExistingItem.IncrementalMigrationSecurityOnly : HandleExistingItem.IncrementalMigration;
            // Relies on every incremental member of HandleExistingItem being ordered at or after
            // IncrementalMigration.
            if (Options.OptionHandleExistingItemDelta >= HandleExistingItem.IncrementalMigration)
            {
                this.groupBoxIncrementalOptions.Enabled = true;
                this.groupBoxSecurityOption.Enabled = true;
                if (Options.OptionHandleExistingItemDelta == HandleExistingItem.IncrementalMigrationSecurityOnly)
                {
                    // Security-only always skips new items and never skips the existing items'
                    // ACL, so both boxes are forced and locked.
                    this.checkBoxSkipNewItems.Checked = true;
                    this.checkBoxSkipNewItems.Enabled = false;
                    this.radioButtonOverWriteAll.Enabled = true;
                    this.radioButtonOverWriteMapped.Enabled = true;
                    // Ticking it raises radioButtonSecurityOption_CheckedChanged, which stores
                    // OverwriteAll.
                    this.radioButtonOverWriteAll.Checked = true;
                    this.checkBoxSkipSecurityforExisting.Enabled = false;
                    this.checkBoxSkipSecurityforExisting.Checked = false;
                    return;
                }
                else
                {
                    // Clearing both radios raises radioButtonSecurityOption_CheckedChanged, which
                    // stores HandleSecurity.None in these modes.
                    this.radioButtonOverWriteAll.Enabled = false;
                    this.radioButtonOverWriteMapped.Enabled = false;
                    this.radioButtonOverWriteMapped.Checked = false;
                    this.radioButtonOverWriteAll.Checked = false;
                    this.checkBoxSkipNewItems.Enabled = true;
                    this.checkBoxSkipSecurityforExisting.Enabled = true;
                }
            }
            else
            {
                // Outside incremental migration the skip boxes are cleared, and the step above has
                // already disabled them.
                this.checkBoxSkipNewItems.Checked = false;
                this.checkBoxSkipSecurityforExisting.Checked = false;
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Sets a radio without raising radioButtonExisting_CheckedChanged, so clearing the
        /// opposite group does not run the handler again. The -= works with a new delegate because
        /// delegates compare equal by target and method.
        /// </summary>
        private void ChangeValueDisablingEvent(System.Windows.Forms.RadioButton radio, bool value)
        {
            radio.CheckedChanged -= new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            radio.Checked = value;
            radio.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
        }

        /// <summary>
        /// Raised by both security radios when ticked and when cleared; each run reads the final
        /// state of the radios, so the stored value matches whichever radio ends up ticked.
        /// </summary>
        private void radioButtonSecurityOption_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButtonIncrementalMigrationUpdateSecurityOnly.Checked)
            {
                Options.OptionHandleSecurityDelta = this.radioButtonOverWriteAll.Checked ? HandleSecurity.OverwriteAll : HandleSecurity.OverwriteMapped;
            }
            else
            {
                Options.OptionHandleSecurityDelta = HandleSecurity.None;
            }

        }

        /// <summary>
        /// Shows the second date picker only when the selected condition maps to the in-between
        /// condition.
        /// </summary>
        private void comboIncrementalModified_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.datetimeIncrementalModifiedDateTime2.Visible = DeploymentFilter.GetConditionMapping(this.comboIncrementalModified.SelectedItem.ToString())
                == DeploymentFilter.DeploymentFilterCondition.InBetween;
        }
        #endregion

        /// <summary>
        /// Ticking the box sets the shared mapping folder under the common application data folder,
        /// in Talnelio\Global Configuration, and creates it if it does not exist. Unticking it
        /// clears the path, which makes ReadSettings show the box cleared next time.
        /// </summary>
        private void checkBoxUseGlobalMapping_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxUseGlobalMapping.Checked)
            {
                Options.OptionGlobalMappingPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Global Configuration");
                if (!System.IO.Directory.Exists(Options.OptionGlobalMappingPath))
                    System.IO.Directory.CreateDirectory(Options.OptionGlobalMappingPath);
            }
            else
            {
                // An empty path also makes SaveSettings turn off
                // OptionUseNormalGlobalMappingDeploy.
                Options.OptionGlobalMappingPath = String.Empty;
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // Builds the same folder as checkBoxUseGlobalMapping_CheckedChanged and creates it
            // first, so the shell always has a folder to open.
            var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Global Configuration");
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
            // Passing a folder path to Process.Start opens it through the shell.
            System.Diagnostics.Process.Start(path);
        }


    }
}
