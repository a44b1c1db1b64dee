/*
 * Shows the deploy mapping options and copies them between its controls and the static Options and
 * Utils settings. The constructor builds the controls and loads the stored values; SaveSettings
 * writes them back, folding the property mapping radio buttons and exception check boxes into one
 * PropertyMappingDialogs flag value. The CheckedChanged handlers enable or disable the dependent
 * check boxes as the property mapping mode changes. The global mapping check box handler sets or
 * clears the shared global mapping path at once, creating its folder under the common application
 * data directory.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.OptionPanels
{
  public partial class MappingsPanel : UserControl, IOptionPanel
  {
    
    public MappingsPanel()
    {
      InitializeComponent();
      // ReadSettings must follow InitializeComponent because it sets Checked on the controls
      // created there; those changes also fire the CheckedChanged handlers, so the enabled states
      // match the loaded values.
      ReadSettings();
    }
    public void ReadSettings()
    {
      // Any value other than Always or AnyUnmapped, DefaultUnmapped included, selects the third
      // radio button.
      switch (Options.OptionDeployShowMappingDialogs)
      {
        case ShowMappingDialogs.Always:
          radioButtonsDeployShowDialogAlways.Checked = true;
          break;
        case ShowMappingDialogs.AnyUnmapped:
          radioButtonsDeployShowDialogAnyUnmapped.Checked = true;
          break;
        default:
          radioButtonsDeployShowDialogDefaultUnmapped.Checked = true;
          break;
      }
      checkBoxDeployShowDialogBooleanProperties.Checked = Options.OptionDeployShowBoolMappingDialog;
      checkBoxDeployShowDialogApprovalStatusProperties.Checked = Options.OptionDeployShowApprovalStatusMappingDialogs;
      checkBoxShowOnlyRelevantValues.Checked = Options.OptionShowOnlyRelevantValues;

      PropertyMappingDialogs propertyMappingDialogs = Options.OptionPropertyMappingDialogs;

      // The three mode buttons share a group box, so checking one unchecks the others; if the
      // stored value holds several mode flags, the last one set wins, HideAlways over HideRE over
      // ShowAlways.
      radioButtonPropertyMappingShowAlways.Checked = (propertyMappingDialogs & PropertyMappingDialogs.ShowAlways) > 0;
      checkBoxHideForEmptyContainer.Checked = (propertyMappingDialogs & PropertyMappingDialogs.HideForEmptyContainer) > 0;
      radioButtonPropertyMappingHideRE.Checked = (propertyMappingDialogs & PropertyMappingDialogs.HideIfProvidedByRuleEngine) > 0;
      radioButtonPropertyMappingHideAlways.Checked = (propertyMappingDialogs & PropertyMappingDialogs.HideAlways) > 0;
      // A stored value with no mode flag, such as 0, leaves every mode button unchecked after the
      // lines above, so ShowAlways is chosen as the fallback.
      if (!radioButtonPropertyMappingShowAlways.Checked && !radioButtonPropertyMappingHideRE.Checked && !radioButtonPropertyMappingHideAlways.Checked)
      {
        radioButtonPropertyMappingShowAlways.Checked = true;
      }
      // The exception boxes are read whatever the mode, even though only the hide modes enable
      // them.
      checkBoxPropertyMappingMissingProps.Checked = (propertyMappingDialogs & PropertyMappingDialogs.ExceptionShowIfMissingProperties) > 0;
      checkBoxPropertyMappingUnmapped.Checked = (propertyMappingDialogs & PropertyMappingDialogs.ExceptionShowIfUnmapped) > 0;

      cbAddMissingPropertiesInTarget.Checked = Utils.AutoAddMissingProperties;

      // Without a global mapping path the box is shown unchecked, whatever the stored flag says.
      if (string.IsNullOrEmpty(Options.OptionGlobalMappingPath))
      {
        checkBoxNormalUseGlobalMapping.Checked = false;
        return;
      }
      checkBoxNormalUseGlobalMapping.Checked = Options.OptionUseNormalGlobalMappingDeploy;
    }

    /// <summary>
    /// Always returns true; nothing here can reject the entered values.
    /// </summary>
    public bool SaveSettings()
    {
      // Save Radio Button + Show common to both
      Options.OptionDeployShowMappingDialogs = radioButtonsDeployShowDialogAlways.Checked ? ShowMappingDialogs.Always :
                                               radioButtonsDeployShowDialogAnyUnmapped.Checked ? ShowMappingDialogs.AnyUnmapped :
                                               ShowMappingDialogs.DefaultUnmapped;

      // Check Box Bool Show Mapping
      Options.OptionDeployShowBoolMappingDialog = checkBoxDeployShowDialogBooleanProperties.Checked;

      // Check Box Approval Status Show Mapping
      Options.OptionDeployShowApprovalStatusMappingDialogs = checkBoxDeployShowDialogApprovalStatusProperties.Checked;

      // check box Show relevant values  Mapping
      Options.OptionShowOnlyRelevantValues = checkBoxShowOnlyRelevantValues.Checked;
      // Save Radio Button + Show common to both
      Options.OptionDeployShowMappingDialogs = radioButtonsDeployShowDialogAlways.Checked ? ShowMappingDialogs.Always :
                                               radioButtonsDeployShowDialogAnyUnmapped.Checked ? ShowMappingDialogs.AnyUnmapped :
                                               ShowMappingDialogs.DefaultUnmapped;

      // The flags are built from zero. HideForEmptyContainer is kept only with ShowAlways, while
      // the exception flags are added whenever their boxes are checked, even if disabled. Example:
      // Hide if provided by Rule Engine plus the missing properties box gives
      // HideIfProvidedByRuleEngine | ExceptionShowIfMissingProperties.
      PropertyMappingDialogs propertyMappingDialogs = 0;
      if (radioButtonPropertyMappingShowAlways.Checked)
      {
        propertyMappingDialogs |= PropertyMappingDialogs.ShowAlways;
        if (checkBoxHideForEmptyContainer.Checked)
        {
          propertyMappingDialogs |= PropertyMappingDialogs.HideForEmptyContainer;
        }
      }
      else if (radioButtonPropertyMappingHideRE.Checked)
      {
        propertyMappingDialogs |= PropertyMappingDialogs.HideIfProvidedByRuleEngine;
      }
      else if (radioButtonPropertyMappingHideAlways.Checked)
      {
        propertyMappingDialogs |= PropertyMappingDialogs.HideAlways;
      }
      if (checkBoxPropertyMappingMissingProps.Checked)
      {
        propertyMappingDialogs |= PropertyMappingDialogs.ExceptionShowIfMissingProperties;
      }
      if (checkBoxPropertyMappingUnmapped.Checked)
      {
        propertyMappingDialogs |= PropertyMappingDialogs.ExceptionShowIfUnmapped;
      }
      Options.OptionPropertyMappingDialogs = propertyMappingDialogs;

      // The path tested here is the one the global mapping check box handler last wrote, so a box
      // unchecked before saving also clears the delta option.
      if (string.IsNullOrEmpty(Options.OptionGlobalMappingPath))
      {
        Options.OptionUseGlobalMappingDelta = false;
      }
      
      Options.OptionUseNormalGlobalMappingDeploy = checkBoxNormalUseGlobalMapping.Checked;
      // Writes the same fixed folder path that the check box handler uses.
      if (Options.OptionUseNormalGlobalMappingDeploy)
        Options.OptionGlobalMappingPath =
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Talnelio",
            "Global Configuration");

      Utils.AutoAddMissingProperties = cbAddMissingPropertiesInTarget.Checked;
      return true;
    }

    /// <summary>
    /// Only the controls are changed, but each change fires its handler; unchecking the global
    /// mapping box while it was checked clears the path in Options at once.
    /// </summary>
    public void ResetSettings()
    {
      // Radio Buttons
      radioButtonsDeployShowDialogAnyUnmapped.Checked = true;

      // Check Boxes
      checkBoxDeployShowDialogBooleanProperties.Checked = false;
      checkBoxDeployShowDialogApprovalStatusProperties.Checked = false;
      checkBoxShowOnlyRelevantValues.Checked = false;

      // Radio Buttons
      radioButtonPropertyMappingShowAlways.Checked = true;
      
      // Check Boxes
      checkBoxHideForEmptyContainer.Checked = false;
      checkBoxPropertyMappingMissingProps.Checked = false;
      cbAddMissingPropertiesInTarget.Checked = false;
      checkBoxNormalUseGlobalMapping.Checked = false;
    }

    /// <summary>
    /// The handler ignores whether its button became checked or unchecked and always applies the
    /// same enabled states.
    /// </summary>
    private void radioButtonPropertyMappingShowAlways_CheckedChanged(object sender, EventArgs e)
    {
      checkBoxHideForEmptyContainer.Enabled = true;
      checkBoxPropertyMappingMissingProps.Enabled = false;
      checkBoxPropertyMappingUnmapped.Enabled = false;
    }

    /// <summary>
    /// Both hide modes enable the exception boxes and disable the empty container box, the reverse
    /// of Show always.
    /// </summary>
    private void radioButtonPropertyMappingHideAlways_CheckedChanged(object sender, EventArgs e)
    {
      checkBoxPropertyMappingMissingProps.Enabled = true;
      checkBoxPropertyMappingUnmapped.Enabled = true;
      checkBoxHideForEmptyContainer.Enabled = false;
    }

    private void radioButtonPropertyMappingHideRE_CheckedChanged(object sender, EventArgs e)
    {
      checkBoxPropertyMappingMissingProps.Enabled = true;
      checkBoxPropertyMappingUnmapped.Enabled = true;
      checkBoxHideForEmptyContainer.Enabled = false;
    }

    /// <summary>
    /// Writes Options immediately instead of waiting for SaveSettings, so Cancel-like paths that
    /// skip saving still keep the new path.
    /// </summary>
    private void checkBoxNormalUseGlobalMapping_CheckedChanged(object sender, EventArgs e)
    {
      if (checkBoxNormalUseGlobalMapping.Checked)
      {
        Options.OptionGlobalMappingPath =
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Talnelio",
            "Global Configuration");
        if (!Directory.Exists(Options.OptionGlobalMappingPath))
        {
          Directory.CreateDirectory(Options.OptionGlobalMappingPath);
        }
      }
      else {
        Options.OptionGlobalMappingPath = string.Empty;
      }
    }

    /// <summary>
    /// Builds the same folder path used for global mapping and creates it if missing, so the start
    /// call has a folder to open.
    /// </summary>
    private void btnBrowse_Click(object sender, EventArgs e)
    {
      var path =
        Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
          "Talnelio",
          "Global Configuration");

      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }

      System.Diagnostics.Process.Start(path);
    }
  }
}
