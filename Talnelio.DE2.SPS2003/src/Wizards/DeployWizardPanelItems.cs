/*
 * A WinForms wizard page that shows and edits how selected items are deployed: what happens to
 * duplicate and existing files, which versions are sent, list changes, views, folder hierarchy,
 * InfoPath levels, WebParts and package re-migration. The constructor builds the controls and
 * restores them from the shared static Options and the DeployItemsOptions it is given. It then
 * shows, hides or disables groups based on the target, the first item's store, and whether files
 * and security are deployed. Most control handlers write each change at once to the shared
 * Options, and many also write to the panel's own options, so there is no separate save step. Many
 * restore steps assign Checked, Value or SelectedIndex, which raise those same handlers, so the
 * order of the constructor's steps decides which stored value ends up in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003.Wizards {
	/// <summary>
	/// Wizard page for item deployment options. Each control writes straight into both
	/// DeployItemsOptions and the shared Options, and the constructor restores the controls from
	/// the shared Options.
	/// </summary>
	internal class DeployWizardPanelItems : WizardPanel {
		private RadioButton radioButtonExistingSuffix;
		private RadioButton radioButtonExistingOverwrite;
		private RadioButton radioButtonIncrementalMigration;
		private ToolTip toolTipIncrementalMigration;
		private RadioButton radioButtonExistingSkip;
		private GroupBox groupBox2;
		private GroupBox groupBox3;
		private GroupBox groupBox5;
		private CheckBox checkBoxChangeListsToSupportMajorVersions;
		private GroupBox groupBox1;
		private CheckBox checkBoxSupportAttachments;
		private CheckBox checkBoxApprovedOnly;
		private NumericUpDown numericUDVersions;
		private CheckBox checkBoxUseExistingContainers;
		private CheckBox checkBoxRequireApproval;
		private CheckBox checkBoxMultiResponse;
		private GroupBox groupViews;
		private RadioButton radioReplaceViews;
		private RadioButton radioAddViews;
		private RadioButton radioDoNotMigrateViews;
		private Label labelVersions;

		private TabControl tabItemsHandling;
		private TabPage tabItems;
		private TabPage tabLists;
		private TabPage tabAdvanced;
		private GroupBox groupBoxMigrationAPI;
		private GroupBox groupInfoPathFormTemplate;
		private Label labelInfoPathFormTemplate;
		private Label labelInfoPathTemplateDeployLevel;
		private ComboBox comboBoxFormTemplateOptions;
		private GroupBox groupBoxFolderHierarchy;
		private Label labelFolderHierarchy;
		private ComboBox comboBoxProperties;
		private CheckBox checkBoxFolderHierarchy;
		/// <summary>
		/// Filled once by PrepareVersionItems. The combo holds these same objects, so
		/// ShowHideVersion can cast SelectedItem back to DeployVersionOptions.
		/// </summary>
		private System.Collections.Generic.List<DeployVersionOptions> _deployVersionOptionsCollection;
		private IContainer components;
		private Label labelInfoPathFormTemplateDescription;
		private Label labelFolderHierarchyDescription;
		private Label labelMigrationAPIDescription;
		private CheckBox checkBoxChangeListsToSupportMinorVersions;
		private DateTimePicker datetimeIncrementalModifiedDateTime1;
		private DateTimePicker datetimeIncrementalModifiedDateTime2;
		private ComboBox comboIncrementalModified;
		private CheckBox checkBoxMinorAsMajor;
		private RadioButton radioButtonIncrementalMigrationUpdateProperties;
		private RadioButton radioButtonIncrementalMigrationAddVersion;
		private GroupBox groupBoxIncrementalOptions;
		private GroupBox groupBoxMajorAndMinorVersion;
		private Label label3;
		private Label label2;
		private MajorVersionNumericDropDown numericUDDeployMajorVerNum;
		private NumericUpDown numericUDDeployMinorVerNum;
		private GroupBox groupBoxOnlyLastVersions;
		private ComboBox comboBoxVersionDeploymentChoiceList;
		private GroupBox groupBoxModifiedDate;
		private Label label4;
		private Label label5;
		private Label label7;
		private CheckBox cbDeployLastMinorAsMajor;
		private CheckBox checkBoxSkipNewItems;
		private RadioButton radioButtonIncrementalMigrationUpdateSecurityOnly;
		private GroupBox groupBoxDuplicateFileNames;
		private GroupBox groupBoxIncrementalMigration;
		private GroupBox groupBoxSkipOption;
		private GroupBox groupBoxSecurityOption;
		private RadioButton radioButtonOverWriteAll;
		private RadioButton radioButtonOverWriteMapped;
		private CheckBox chkbxRetryPackageRetry;
		private GroupBox groupBox4;
		private CheckBox checkBoxDeployWebParts;
		private Label label1;
		private CheckBox checkBoxSkipSecurityOfExistingItems;

		/// <summary>
		/// The panel's own options, set once by the constructor. It supplies Target, Items,
		/// HandleExisting, DeployFiles and DeploySecurity, and many handlers write their values to
		/// it alongside the shared Options.
		/// </summary>
		private readonly DeployItemsOptions _options;

		/// <summary>
		/// The order of this list fixes the combo indexes the constructor uses when it restores
		/// OptionDeployVersions.
		/// </summary>
		private void PrepareVersionItems() {
			// The capacity of 4 matches the four modes added below.
			_deployVersionOptionsCollection = new List<DeployVersionOptions>(4);
			_deployVersionOptionsCollection.Add(new DeployVersionOptions {
				Name = "All Versions",
				VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.All,
				RelatedControl = null
			});
			// All has no detail group. Each other mode names the group that ShowHideVersion
			// reveals for it.
			_deployVersionOptionsCollection.Add(new DeployVersionOptions {
				Name = "Last Versions",
				VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.Last,
				RelatedControl = groupBoxOnlyLastVersions
			});
			_deployVersionOptionsCollection.Add(new DeployVersionOptions {
				Name = "Versions By Modified Date",
				VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.ModifiedDate,
				RelatedControl = groupBoxModifiedDate
			});
			_deployVersionOptionsCollection.Add(new DeployVersionOptions {
				Name = "Major and Minor Versions",
				VersionDeploymentType = DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor,
				RelatedControl = groupBoxMajorAndMinorVersion
			});
			// Adding the items does not select one, so ShowHideVersion first runs when the
			// constructor sets SelectedIndex.
			comboBoxVersionDeploymentChoiceList.Items.AddRange(_deployVersionOptionsCollection.ToArray());
		}

		/// <summary>
		/// Shows only the detail group for the chosen version mode and stores that mode in both
		/// option stores. The three detail groups share one location, so all are hidden first.
		/// </summary>
		private void ShowHideVersion(object sender, EventArgs e) {
			groupBoxOnlyLastVersions.Visible = false;
			groupBoxModifiedDate.Visible = false;
			groupBoxMajorAndMinorVersion.Visible = false;
			// The switch below dereferences this value, so the handler must only run with a
			// selected entry. The constructor sets an index before anything else could raise it.
			DeployVersionOptions deployVersionItem = comboBoxVersionDeploymentChoiceList.SelectedItem as DeployVersionOptions;

			//This code add for incremental modified date
			if (!string.IsNullOrEmpty(Options.OptionDeployVersionModifiedCondition)) {
				// Enum.Parse throws if the stored condition is not a DeploymentFilterCondition
				// name. An empty value selects the first operator, ">".
				comboIncrementalModified.SelectedItem = DeploymentFilter.GetConditionMapping((DeploymentFilter.DeploymentFilterCondition)Enum.Parse(typeof(DeploymentFilter.DeploymentFilterCondition), Options.OptionDeployVersionModifiedCondition));
			} else {
				// When the index actually changes, this raises
				// comboIncrementalModified_SelectedIndexChanged, which stores the ">" operator in
				// both option stores.
				comboIncrementalModified.SelectedIndex = 0;
			}

			// OptionDeployVersions uses the codes 0 = Last, 1 = ModifiedDate, 7 =
			// SpecificMajorAndMinor and -1 = All. The constructor maps them back to combo indexes,
			// so these codes and that mapping must change together.
			switch (deployVersionItem.VersionDeploymentType) {
				case DeployItemsOptions.ItemVersionsDeployment.Last:
					_options.ItemVersionsOption = DeployItemsOptions.ItemVersionsDeployment.Last;
					Options.OptionDeployVersions = 0;
					groupBoxOnlyLastVersions.Visible = true;
					break;

				case DeployItemsOptions.ItemVersionsDeployment.ModifiedDate:
					_options.ItemVersionsOption = DeployItemsOptions.ItemVersionsDeployment.ModifiedDate;
					Options.OptionDeployVersions = 1;
					groupBoxModifiedDate.Visible = true;
					break;

				case DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor:
					_options.ItemVersionsOption = DeployItemsOptions.ItemVersionsDeployment.SpecificMajorAndMinor;
					Options.OptionDeployVersions = 7;
					groupBoxMajorAndMinorVersion.Visible = true;
					break;

				// The All entry lands here, as would any mode not listed above. No detail group is
				// shown for it.
				default:
					_options.ItemVersionsOption = DeployItemsOptions.ItemVersionsDeployment.All;
					Options.OptionDeployVersions = -1;
					break;
			}
		}

		/// <summary>
		/// Maps each combo text to every property sharing that display name and type.
		/// FillComboBoxProperties fills it, using the same keys as the combo items, and
		/// SetComboBoxSelectedProperty looks the selected text up here.
		/// </summary>
		private readonly Dictionary<string, List<InfoItemProperty>> _displayNameToProperty = new Dictionary<string, List<InfoItemProperty>>();

		/// <summary>
		/// The restore runs in a fixed order: existing-item handling from the panel's options, then
		/// the version mode, the checkboxes, the shared existing-item handling, views, counts,
		/// dates, and finally target- and source-dependent visibility. Later steps can override
		/// what earlier handlers wrote.
		/// </summary>
		public DeployWizardPanelItems(DeployItemsOptions options) {
			InitializeComponent();
			// The handler is attached before the items are added, so the first SelectedIndex
			// assignment below already runs ShowHideVersion.
			comboBoxVersionDeploymentChoiceList.SelectedIndexChanged += ShowHideVersion;
			PrepareVersionItems();
			// The combo holds the enum values themselves, so
			// comboBoxFormTemplateOptions_SelectedIndexChanged can cast the selection straight
			// back.
			comboBoxFormTemplateOptions.Items.AddRange(new object[] {
				InfoPathTemplateHandling.OneContentTypePerTemplate,
				InfoPathTemplateHandling.OneContentTypePerTemplateAndFormLevel});

			// Handlers that read _options must not be raised before this assignment.
			_options = options;
			SPS2003BaseList list = null;
			// IsSubclassOf is false for the exact SPS2003BaseList type, so only derived list types
			// are taken here. A folder target uses its parent list instead.
			if (options.Target.GetType().IsSubclassOf(typeof(SPS2003BaseList))) {
				list = options.Target as SPS2003BaseList;
			} else if (options.Target is SPS2003Folder) {
				list = ((SPS2003Folder)options.Target).GetParentList();
			}

			// Starts enabled. The checks below and in FillComboBoxProperties may disable it again.
			groupBoxFolderHierarchy.Enabled = true;
			// Folder hierarchy creation stays enabled when the target list is unknown. It is
			// turned off only for a list that reports it cannot hold folders.
			if (list != null && !list.CanSupportFolders) groupBoxFolderHierarchy.Enabled = false;

			// The hierarchy checkbox starts unchecked, so the combo starts disabled. While it is
			// disabled, SetComboBoxSelectedProperty writes nothing, even when filling the combo
			// changes the selection.
			comboBoxProperties.Enabled = checkBoxFolderHierarchy.Checked;
			// Sorted is set before filling, so the items appear in alphabetical order and index 0
			// is the alphabetically first entry rather than the first one found.
			comboBoxProperties.Sorted = true;

			FillComboBoxProperties();
			// The width is computed after filling, so it fits the longest entry added.
			comboBoxProperties.Width = Utils.GetOptimunComboBoxWidth(comboBoxProperties);

			// Stays disabled unless an incremental mode below turns it on.
			groupBoxIncrementalOptions.Enabled = false;

			// This first pass comes from the panel's own options. The switch on the shared
			// Options.OptionHandleExistingItem below runs afterwards and sets the radios again, so
			// the shared value is the one that shows. An unknown handling value throws
			// DEUnexpectedException.
			switch (options.HandleExisting) {
				// The designer already checks the suffix radio, so this assignment raises no
				// CheckedChanged. That is why the shared value is written by hand here.
				case DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew:
					radioButtonExistingSuffix.Checked = true;
					Options.OptionHandleExistingItem = HandleExistingItem.AddExtension;
					break;
				case DeployItemsOptions.ExistingItemsHandling.Skip:
					// Checking another radio in the duplicate-name group unchecks the suffix
					// radio. It also raises radioButtonExisting_CheckedChanged, which recomputes
					// HandleExisting and the shared value from the radios.
					radioButtonExistingSkip.Checked = true;
					break;
				case DeployItemsOptions.ExistingItemsHandling.Overwrite:
					radioButtonExistingOverwrite.Checked = true;
					radioButtonIncrementalMigration.Enabled = true;
					break;
				// The add-version sub-radio is checked by the designer. So when the incremental
				// radio is checked here, the handler stores IncrementalMigrationAddVersion, not
				// plain IncrementalMigration.
				case DeployItemsOptions.ExistingItemsHandling.IncrementalMigration:
					radioButtonIncrementalMigration.Enabled = true;
					// Through its handler, checking the incremental radio unchecks the Skip,
					// Suffix and Overwrite radios, because those sit in another group box.
					radioButtonIncrementalMigration.Checked = true;
					groupBoxIncrementalOptions.Enabled = true;
					break;
				case DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationAddVersion:
					radioButtonIncrementalMigration.Enabled = true;
					radioButtonIncrementalMigration.Checked = true;
					groupBoxIncrementalOptions.Enabled = true;
					radioButtonIncrementalMigrationAddVersion.Checked = true;
					break;
				case DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationUpdateProperties:
					radioButtonIncrementalMigration.Enabled = true;
					radioButtonIncrementalMigration.Checked = true;
					groupBoxIncrementalOptions.Enabled = true;
					radioButtonIncrementalMigrationUpdateProperties.Checked = true;
					break;
				case DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationSecurityOnly:
					radioButtonIncrementalMigration.Enabled = true;
					radioButtonIncrementalMigration.Checked = true;
					groupBoxIncrementalOptions.Enabled = true;
					radioButtonIncrementalMigrationUpdateSecurityOnly.Checked = true;
					break;
				default:
					throw new DEUnexpectedException();
			}

			// The indexes follow the add order in PrepareVersionItems: 0 All, 1 Last, 2
			// ModifiedDate, 3 SpecificMajorAndMinor. Any code other than 0, -1 or 7 falls back to
			// ModifiedDate. Setting SelectedIndex raises ShowHideVersion, which writes the code
			// back to the options.
			if (Options.OptionDeployVersions == 0) {
				comboBoxVersionDeploymentChoiceList.SelectedIndex = 1;
			} else if (Options.OptionDeployVersions == -1) {
				comboBoxVersionDeploymentChoiceList.SelectedIndex = 0;
			} else if (Options.OptionDeployVersions == 7) {
				comboBoxVersionDeploymentChoiceList.SelectedIndex = 3;
			} else {
				comboBoxVersionDeploymentChoiceList.SelectedIndex = 2;
			}

			// Each assignment raises its CheckedChanged handler only when the value differs from
			// the designer state. Only then does the handler write back to the stores.
			checkBoxApprovedOnly.Checked = Options.OptionDeployApprovedVersionsOnly;
			checkBoxMinorAsMajor.Checked = Options.OptionDeployMinorAsMajorVersions;

			cbDeployLastMinorAsMajor.Checked = Options.OptionDeployLastMinorAsMajorVersions;

			// Major is restored before minor. Turning major off disables and clears the minor box
			// through its handler, and the next line then sets minor from the saved value.
			checkBoxChangeListsToSupportMajorVersions.Checked = Options.OptionChangeListToSupportMajorVersions;
			checkBoxChangeListsToSupportMinorVersions.Checked = Options.OptionChangeListToSupportMinorVersions;
			checkBoxMultiResponse.Checked = Options.OptionChangeListToAllowMultiResponse;
			checkBoxSupportAttachments.Checked = Options.OptionChangeListToSupportAttachements;
			checkBoxRequireApproval.Checked = Options.OptionChangeListToRequireContentApproval;
			checkBoxDeployWebParts.Checked = Options.OptionDeployWebParts;

			// Restores the incremental sub-options. For security-only, the skip checkboxes are
			// disabled and the overwrite-all/mapped group is enabled. For the other incremental
			// modes it is the reverse.
			switch (Options.OptionHandleExistingItem) {
				case HandleExistingItem.AddExtension:
					radioButtonExistingSuffix.Checked = true;
					break;
				case HandleExistingItem.Overwrite:
					radioButtonExistingOverwrite.Checked = true;
					radioButtonIncrementalMigration.Enabled = true;
					break;
				case HandleExistingItem.Skip:
					radioButtonExistingSkip.Checked = true;
					break;
				case HandleExistingItem.IncrementalMigration:
					radioButtonIncrementalMigration.Enabled = true;
					groupBoxIncrementalOptions.Enabled = true;
					checkBoxSkipNewItems.Enabled = true;
					checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItems;
					checkBoxSkipSecurityOfExistingItems.Enabled = true;
					checkBoxSkipSecurityOfExistingItems.Checked = Options.OptionIncrementalSkipSecurityForExistingItems;
					groupBoxSkipOption.Enabled = true;
					break;
				case HandleExistingItem.IncrementalMigrationAddVersion:
					radioButtonIncrementalMigration.Enabled = true;
					radioButtonIncrementalMigration.Checked = true;
					groupBoxIncrementalOptions.Enabled = true;
					radioButtonIncrementalMigrationAddVersion.Checked = true;
					checkBoxSkipNewItems.Enabled = true;
					checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItems;
					checkBoxSkipSecurityOfExistingItems.Enabled = true;
					checkBoxSkipSecurityOfExistingItems.Checked = Options.OptionIncrementalSkipSecurityForExistingItems;
					// Disabling the security group for add-version and update-properties matches
					// what radioButtonExisting_CheckedChanged does for those modes.
					groupBoxSecurityOption.Enabled = false;
					break;
				case HandleExistingItem.IncrementalMigrationUpdateProperties:
					radioButtonIncrementalMigration.Enabled = true;
					radioButtonIncrementalMigration.Checked = true;
					groupBoxIncrementalOptions.Enabled = true;
					radioButtonIncrementalMigrationUpdateProperties.Checked = true;
					checkBoxSkipNewItems.Enabled = true;
					checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItems;
					checkBoxSkipSecurityOfExistingItems.Enabled = true;
					checkBoxSkipSecurityOfExistingItems.Checked = Options.OptionIncrementalSkipSecurityForExistingItems;
					groupBoxSecurityOption.Enabled = false;
					break;
				case HandleExistingItem.IncrementalMigrationSecurityOnly:
					radioButtonIncrementalMigration.Enabled = true;
					radioButtonIncrementalMigration.Checked = true;
					groupBoxIncrementalOptions.Enabled = true;
					radioButtonIncrementalMigrationUpdateSecurityOnly.Checked = true;
					checkBoxSkipNewItems.Enabled = false;
					checkBoxSkipNewItems.Checked = Options.OptionIncrementalSkipNewItems;
					checkBoxSkipSecurityOfExistingItems.Enabled = false;
					groupBoxSecurityOption.Enabled = true;
					break;
			}

			// Any other value matches no case, and the designer checks none of the three view
			// radios, so none stays selected.
			switch (Options.OptionHandleViews) {
				case HandleViews.DoNotMigrate:
					radioDoNotMigrateViews.Checked = true;
					break;
				case HandleViews.Add:
					radioAddViews.Checked = true;
					break;
				case HandleViews.Replace:
					radioReplaceViews.Checked = true;
					break;
			}

			// Zero means no count was saved. The spinner minimum is 1, so 1 is used instead.
			if (Options.OptionDeployNumVersions != 0) {
				// NumericUpDown throws on values outside its range, so a saved count must lie
				// between the spinner's minimum of 1 and maximum of 1000.
				numericUDVersions.Value = Options.OptionDeployNumVersions;
			} else {
				numericUDVersions.Value = 1;
			}

			string strMajorMinor = Options.OptionDeployNumMajorAndMinorVersions;
			try {
				// The stored format is "major;#minor", for example "3;#1". If either part fails to
				// parse or is out of the spinner range, the exception is swallowed and the
				// spinners keep their designer default of -1.
				if (!string.IsNullOrEmpty(strMajorMinor) && strMajorMinor.IndexOf(";#") > -1) {
					// Index 0 is the text before ";#". For "3;#1" this gives 3.
					int intOptionVal = int.Parse(strMajorMinor.Split(new[] { ";#" }, StringSplitOptions.None)[0]);
					// A stored major of 0 is shown as -1, because the spinner treats 0 as a value
					// to step over. For example, "0;#2" shows major -1 and minor 2.
					if (intOptionVal == 0) intOptionVal = -1;
					numericUDDeployMajorVerNum.Value = intOptionVal;
					// Index 1 is the text after ";#". The minor spinner keeps the NumericUpDown
					// default maximum of 100, so a larger stored value throws and is swallowed.
					intOptionVal = int.Parse(strMajorMinor.Split(new[] { ";#" }, StringSplitOptions.None)[1]);
					numericUDDeployMinorVerNum.Value = intOptionVal;
				}
			} catch (Exception) {
			}

			//This code add for incremental modified date
			if (!string.IsNullOrEmpty(Options.OptionDeployVersionModifiedCondition)) {
				comboIncrementalModified.SelectedItem = DeploymentFilter.GetConditionMapping(
					(DeploymentFilter.DeploymentFilterCondition)
					Enum.Parse(typeof(DeploymentFilter.DeploymentFilterCondition), Options.OptionDeployVersionModifiedCondition)
					);
			} else {
				comboIncrementalModified.SelectedIndex = 0;
			}

			// Requires a selected operator. The second date picker is shown only for "between" ("[
			// ]").
			if (DeploymentFilter.GetConditionMapping(comboIncrementalModified.SelectedItem.ToString()) == DeploymentFilter.DeploymentFilterCondition.InBetween) {
				datetimeIncrementalModifiedDateTime2.Visible = true;
			} else {
				datetimeIncrementalModifiedDateTime2.Visible = false;
			}

			DateTime dateTime = DateTime.Now;
			// Setting the first picker runs its ValueChanged handler, which stores both pickers, so
			// the second saved date is read before that.
			string savedDateTime2 = Options.OptionDeployVersionModifiedDateTime2;

			// If TryParse fails, dateTime becomes DateTime.MinValue and the picker is clamped to
			// MinDate. Out-of-range dates are clamped because assigning them to Value would throw.
			if (!string.IsNullOrEmpty(Options.OptionDeployVersionModifiedDateTime1)) {
				// The handler stores dates with DateTime.ToString() and this line reads them with
				// DateTime.TryParse, both in the current culture. A saved date therefore reads
				// back only under a culture that can parse that text.
				DateTime.TryParse(Options.OptionDeployVersionModifiedDateTime1, out dateTime);
				if (dateTime < datetimeIncrementalModifiedDateTime1.MinDate) {
					datetimeIncrementalModifiedDateTime1.Value = datetimeIncrementalModifiedDateTime1.MinDate;
				} else if (dateTime > datetimeIncrementalModifiedDateTime1.MaxDate) {
					datetimeIncrementalModifiedDateTime1.Value = datetimeIncrementalModifiedDateTime1.MaxDate;
				} else {
					datetimeIncrementalModifiedDateTime1.Value = dateTime;
				}
			}
			// This uses the copy taken before the first picker's handler overwrote the stored
			// second date.
			if (!string.IsNullOrEmpty(savedDateTime2)) {
				DateTime.TryParse(savedDateTime2, out dateTime);
				if (dateTime < datetimeIncrementalModifiedDateTime2.MinDate) {
					datetimeIncrementalModifiedDateTime2.Value = datetimeIncrementalModifiedDateTime2.MinDate;
				} else if (dateTime > datetimeIncrementalModifiedDateTime2.MaxDate) {
					datetimeIncrementalModifiedDateTime2.Value = datetimeIncrementalModifiedDateTime2.MaxDate;
				} else {
					datetimeIncrementalModifiedDateTime2.Value = dateTime;
				}
			}

			// Setting SelectedItem raises comboBoxFormTemplateOptions_SelectedIndexChanged, which
			// writes the same level back. Any other stored level leaves the combo with no
			// selection.
			switch (Options.OptionInfoPathTemplateDeployLevel) {
				case HandleInfoPathTemplates.OneContentTypePerTemplate:
					comboBoxFormTemplateOptions.SelectedItem = InfoPathTemplateHandling.OneContentTypePerTemplate;
					break;
				case HandleInfoPathTemplates.OneContentTypePerTemplateAndFormLevel:
					comboBoxFormTemplateOptions.SelectedItem = InfoPathTemplateHandling.OneContentTypePerTemplateAndFormLevel;
					break;
			}

			// "Use existing folders hierarchy" applies only to document library and folder
			// targets. For any other target the shared option is also forced to false, so a value
			// kept from an earlier run does not carry over.
			if (options.Target is SPS2003DocumentLibrary || options.Target is SPS2003Folder) {
				checkBoxUseExistingContainers.Checked = Options.OptionDeployUseExistingContainers;
			} else {
				checkBoxUseExistingContainers.Checked = false;
				checkBoxUseExistingContainers.Enabled = false;
				Options.OptionDeployUseExistingContainers = false;
			}

			// Hidden unless the first item's store qualifies below.
			groupViews.Visible = false;
			// Only the first item is inspected, so Items must not be empty. Its store decides
			// whether the views group appears for the whole selection.
			if (options.Items[0].InfoStore is SPS2003InfoStore || (options.Items[0].InfoStore.InfoStoreType == InfoStoreType.SPWSS)) {
				groupViews.Visible = true;
			}

			// InfoPath template options appear only for Documentum file-system items whose
			// ItemExtractionMode is "InfoPath", compared without regard to case. In that case
			// folder hierarchy creation is turned off.
			if (options.Items[0].InfoStore.InfoStoreType == InfoStoreType.DocumentumFileSystem) {
				// The "as string" cast yields null for a missing or non-string value, and the
				// check below treats null as not InfoPath.
				string itemExtractionMode = options.Items[0].Properties["ItemExtractionMode"] as string;
				bool itemIsInfoPath = (!string.IsNullOrEmpty(itemExtractionMode)) &&
											(String.Compare(itemExtractionMode, "InfoPath", true) == 0);
				groupInfoPathFormTemplate.Visible = false;
				if (itemIsInfoPath) {
					groupInfoPathFormTemplate.Visible = true;
					groupBoxFolderHierarchy.Enabled = false;
				}
			} else {
				groupInfoPathFormTemplate.Visible = false;
			}

			// Only the group's Enabled state changes here. The WebParts checkbox keeps the value
			// restored from Options earlier.
			if (options.Target.InfoStore.InfoStoreType == InfoStoreType.Contents || options.Target.InfoStore.InfoStoreType == InfoStoreType.TfsServerVersionControlFileSystem) {
				this.groupBox4.Enabled = false;
			}

			// Without file deployment, the duplicate, incremental and version groups are all
			// disabled. Without security deployment, a saved security-only choice is moved to
			// "update properties" before that radio is disabled.
			if (!_options.DeployFiles) {
				groupBoxDuplicateFileNames.Enabled = false;
				groupBoxIncrementalMigration.Enabled = false;
				groupBox3.Enabled = false;
			} else if (!_options.DeploySecurity) {
				if (radioButtonIncrementalMigrationUpdateSecurityOnly.Checked) {
					// Checking update-properties unchecks security-only in the same group box. Its
					// handler then stores IncrementalMigrationUpdateProperties before the
					// security-only radio is disabled.
					radioButtonIncrementalMigrationUpdateProperties.Checked = true;
				}
				radioButtonIncrementalMigrationUpdateSecurityOnly.Enabled = false;
			}

			// Package re-migration is cleared every time the panel is built, whatever was saved
			// before.
			Options.OptionPakageReMigration = chkbxRetryPackageRetry.Checked = false;

			// The Migration API group stays visible only when the shared options say the Migration
			// API is in use.
			if (!Options.OptionMigrationApi_IsUsing) {
				this.groupBoxMigrationAPI.Visible = false;
			}
		}

		/// <summary>
		/// Fills the folder-hierarchy combo with single-valued, non-binary properties from every
		/// visible property set reachable from the selected items. The do-while dequeues before
		/// checking, so _options.Items must hold at least one item.
		/// </summary>
		private void FillComboBoxProperties() {
			// The queue starts with the selected top-level items.
			Queue<InfoItem> itemsQueue = new Queue<InfoItem>(_options.Items);
			Dictionary<string, InfoItemPropertySet> propSets = new Dictionary<string, InfoItemPropertySet>();
			// Breadth-first walk. The children of composite items are queued, so nested items
			// contribute their property sets too. Sets are de-duplicated by name, and the first
			// one seen wins.
			do {
				// A composite item's children are queued whether or not its own property set is
				// hidden.
				InfoItem item = itemsQueue.Dequeue();
				if (item is CompositeInfoItem) {
					foreach (InfoItem child in ((CompositeInfoItem)item).Children) {
						itemsQueue.Enqueue(child);
					}
				}

				// A hidden set is left out. Its item's children were already queued above, so
				// their own sets are still considered.
				if (!item.PropertySet.IsHidden && !propSets.ContainsKey(item.PropertySet.Name))
					propSets.Add(item.PropertySet.Name, item.PropertySet);
			} while (itemsQueue.Count > 0);

			Dictionary<string, List<InfoItemProperty>> commonProps = new Dictionary<string, List<InfoItemProperty>>();	// displayName vs. props w/ that displayName
			Dictionary<string, string> nameToDisplay = new Dictionary<string, string>();								// prop name vs. display name from hash

			// for hashing the displayNames with property types
			Dictionary<string, string> hashToDisplay = new Dictionary<string, string>();
			// for incrementing a count for display names that aren't being displayed with a property type
			Dictionary<string, int> displayToCountOfNamesWithoutTypes = new Dictionary<string, int>();

			// Holds property names already taken, so each name is offered at most once across all
			// sets.
			HashSet<string> excludePropSet = new HashSet<string>();
			InfoItemProperty folderHierarchyProp = null;
			foreach (InfoItemPropertySet propSet in propSets.Values) {
				foreach (InfoItemProperty prop in propSet) {
					// A property name is taken once. A later property with the same name in
					// another set is skipped, so the first set's definition is the one offered.
					if (excludePropSet.Contains(prop.Name) || prop.AllowMultipleValues || prop.PropertyType == PropertyType.WebPageBinary) {
						continue;
					}

					// The saved property name is matched without regard to case.
					if (string.Compare(prop.Name, Options.OptionFolderHierarchyPropertyName, true) == 0) {
						folderHierarchyProp = prop;
					}

					excludePropSet.Add(prop.Name);

					// Properties sharing both display name and type share one combo entry and are
					// collected into one list.
					string propHashString = GetPropertyHashString(prop);

					string propDisplayString;
					// On a miss, TryGetValue leaves propDisplayString null, which the next test
					// treats as a new display name and type pair.
					hashToDisplay.TryGetValue(propHashString, out propDisplayString);
					if (string.IsNullOrEmpty(propDisplayString)) {
						propDisplayString = prop.DisplayName;

						// Disambiguates display names that clash across types. The first "Title"
						// is shown bare. When a "Title" of another type arrives, the first entry
						// is renamed to, for example, "Title (Text)", and the new one becomes
						// "Title (Number)". The rename runs only while the count is 1, so it
						// happens once per display name.
						if (!displayToCountOfNamesWithoutTypes.ContainsKey(prop.DisplayName)) {
							displayToCountOfNamesWithoutTypes.Add(prop.DisplayName, 1);
						} else {
							if (displayToCountOfNamesWithoutTypes[prop.DisplayName] == 1) {
								// The first property with this display name was stored under the
								// bare display name, so it is found under that key.
								List<InfoItemProperty> oldProps = commonProps[prop.DisplayName];
								commonProps.Remove(prop.DisplayName);
								string oldHashString = GetPropertyHashString(oldProps[0]);
								string oldDisplayString = GetPropertyDisplayString(oldProps[0]);
								commonProps.Add(oldDisplayString, oldProps);
								hashToDisplay[oldHashString] = oldDisplayString;
							}

							propDisplayString = GetPropertyDisplayString(prop);
							displayToCountOfNamesWithoutTypes[prop.DisplayName]++;
						}

						commonProps.Add(propDisplayString, new List<InfoItemProperty>());
						hashToDisplay[propHashString] = propDisplayString;
					}
					// Two properties with different internal names but the same display name and
					// type, such as two Text "Title" properties from different sets, share this
					// one list.
					commonProps[propDisplayString].Add(prop);
					// Names are unique here because excludePropSet already filtered repeats, so
					// Add cannot meet a duplicate key.
					nameToDisplay.Add(prop.Name, propDisplayString);
				}
			}

			// The combo is sorted, so the order of this dictionary does not affect the order
			// shown.
			foreach (KeyValuePair<string, List<InfoItemProperty>> entry in commonProps) {
				string propDisplayString = entry.Key;
				comboBoxProperties.Items.Add(propDisplayString);
				// Add throws on a repeated key, so this method must run only once per panel. The
				// constructor is its only caller.
				_displayNameToProperty.Add(propDisplayString, entry.Value);
			}

			// Restores the saved property by name. If it is absent, the first entry is chosen. If
			// there are no entries, the whole group is disabled.
			if (folderHierarchyProp != null) {
				// The saved property's name always has a display entry, since it was added to
				// nameToDisplay in the same pass. Setting SelectedItem raises
				// comboBoxProperties_SelectedIndexChanged, which writes nothing while the combo is
				// disabled.
				comboBoxProperties.SelectedItem = nameToDisplay[folderHierarchyProp.Name];
				if (comboBoxProperties.SelectedItem == null)
					comboBoxProperties.SelectedIndex = 0;
			} else if (comboBoxProperties.Items.Count > 0) {
				// Because the combo is sorted, this picks the alphabetically first entry.
				comboBoxProperties.SelectedItem = comboBoxProperties.Items[0];
			} else {
				groupBoxFolderHierarchy.Enabled = false;
			}
		}

		/// <summary>
		/// Tab-separated key used only for lookup. GetPropertyDisplayString gives the user-visible
		/// form.
		/// </summary>
		private static string GetPropertyHashString(InfoItemProperty prop) {
			return prop.DisplayName + "\t" + prop.PropertyType.ToString();
		}

		/// <summary>
		/// For a Number property shown as "Size", this gives "Size (Number)". It is used only when
		/// one display name appears with more than one type.
		/// </summary>
		private static string GetPropertyDisplayString(InfoItemProperty prop) {
			return prop.DisplayName + " (" + prop.PropertyType.ToString() + ")";
		}

		/// <summary>
		/// components owns the ToolTip created with it in InitializeComponent, so disposing
		/// components also releases the tooltip.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Nothing is prepared when the page is shown, because the constructor has already restored
		/// every control.
		/// </summary>
		public override void Start() {
		}

		/// <summary>
		/// This panel never blocks the wizard. Every choice is written to the options as soon as it
		/// changes.
		/// </summary>
		public override bool IsValid() {
		  return true;
		}

		/// <summary>
		/// Shared by the Skip, Suffix, Overwrite and incremental radios and by the incremental
		/// sub-mode radios.
		/// </summary>
		private void radioButtonExisting_CheckedChanged(object sender, EventArgs e) {
			// The incremental radio clears the three duplicate-name radios, and any duplicate-name
			// radio clears the incremental radio. The sub-mode radios match neither branch, so
			// they only recompute the mode below.
			if ((sender as RadioButton) == this.radioButtonIncrementalMigration) {
				ChangeValueDisablingEvent(this.radioButtonExistingSkip, false);
				ChangeValueDisablingEvent(this.radioButtonExistingSuffix, false);
				ChangeValueDisablingEvent(this.radioButtonExistingOverwrite, false);
			} else if ((sender as RadioButton) == this.radioButtonExistingSkip || (sender as RadioButton) == this.radioButtonExistingSuffix || (sender as RadioButton) == this.radioButtonExistingOverwrite) {
				ChangeValueDisablingEvent(this.radioButtonIncrementalMigration, false);
			}
			// All dependent controls are disabled first. They are re-enabled below only for the
			// incremental modes.
			groupBoxIncrementalOptions.Enabled = false;
			checkBoxSkipNewItems.Enabled = false;
			checkBoxSkipSecurityOfExistingItems.Enabled = false;
			groupBoxSkipOption.Enabled = false;
			groupBoxSecurityOption.Enabled = false;
			// Order matters. The three plain modes are checked first, and an incremental choice
			// with no sub-mode checked falls through to plain IncrementalMigration.
			_options.HandleExisting =
				radioButtonExistingSkip.Checked ? DeployItemsOptions.ExistingItemsHandling.Skip :
				radioButtonExistingSuffix.Checked ? DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew :
				radioButtonExistingOverwrite.Checked ? DeployItemsOptions.ExistingItemsHandling.Overwrite :
				(radioButtonIncrementalMigration.Checked && radioButtonIncrementalMigrationAddVersion.Checked) ?
				DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationAddVersion :
				(radioButtonIncrementalMigration.Checked && radioButtonIncrementalMigrationUpdateProperties.Checked) ?
				DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationUpdateProperties :
				(radioButtonIncrementalMigration.Checked && radioButtonIncrementalMigrationUpdateSecurityOnly.Checked) ? DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationSecurityOnly :
				DeployItemsOptions.ExistingItemsHandling.IncrementalMigration;
			// The cast keeps the numeric value, so ExistingItemsHandling and HandleExistingItem
			// must declare the same value for each mode.
			Options.OptionHandleExistingItem = (HandleExistingItem)_options.HandleExisting;
			// Relies on the HandleExistingItem enum order. Every incremental mode is declared at
			// or after IncrementalMigration, and Skip, AddExtensionToNew and Overwrite come before
			// it. Reordering the enum changes which groups get enabled here.
			if (Options.OptionHandleExistingItem >= HandleExistingItem.IncrementalMigration) {
				groupBoxIncrementalOptions.Enabled = true;
				groupBoxSkipOption.Enabled = true;
				// Security-only forces "skip new items" on and locked, and selects "Overwrite all"
				// by default.
				if (Options.OptionHandleExistingItem == HandleExistingItem.IncrementalMigrationSecurityOnly) {
					// Checking this raises checkBoxSkipNewItems_CheckedChanged, which stores true
					// in the shared options.
					checkBoxSkipNewItems.Checked = true;
					checkBoxSkipNewItems.Enabled = false;
					radioButtonOverWriteAll.Enabled = true;
					radioButtonOverWriteMapped.Enabled = true;
					radioButtonOverWriteAll.Checked = true;
					groupBoxSecurityOption.Enabled = true;								  
					checkBoxSkipSecurityOfExistingItems.Checked = false;
				} else {
					radioButtonOverWriteAll.Enabled = false;
					radioButtonOverWriteMapped.Enabled = false;
					radioButtonOverWriteMapped.Checked = false;
					radioButtonOverWriteAll.Checked = false;
					checkBoxSkipNewItems.Enabled = true;
					checkBoxSkipSecurityOfExistingItems.Enabled = true;
					groupBoxSecurityOption.Enabled = false;
					checkBoxSkipNewItems.Checked = false;
				}
			} else {
				// The plain modes always clear skip-new-items, and its handler stores false.
				checkBoxSkipNewItems.Checked = false;
			}
		}

		/// <summary>
		/// The overwrite-all/mapped choice counts only in security-only mode. Every other mode
		/// stores None and copies the security descriptor as it is.
		/// </summary>
		private void radioButtonSecurityOption_CheckedChanged(object sender, EventArgs e) {
			// Switching between the two radios raises this handler twice, once for the radio being
			// unchecked and once for the one being checked. The second call sees the final state
			// and stores the right value.
			if (radioButtonIncrementalMigrationUpdateSecurityOnly.Checked) {
				Options.OptionHandleSecurity = radioButtonOverWriteAll.Checked ? HandleSecurity.OverwriteAll : HandleSecurity.OverwriteMapped;
			} else {
				Options.OptionHandleSecurity = HandleSecurity.None;
			}
		}

		/// <summary>
		/// The incremental radio sits in a different group box from the Skip, Suffix and Overwrite
		/// radios, so WinForms does not make them exclusive. The handler unchecks the other side by
		/// hand. The handler is detached while setting Checked so that this does not re-enter
		/// radioButtonExisting_CheckedChanged and recompute HandleExisting halfway through.
		/// </summary>
		private void ChangeValueDisablingEvent(RadioButton radio, bool value) {
			radio.CheckedChanged -= new EventHandler(radioButtonExisting_CheckedChanged);
			radio.Checked = value; //comment this line if you want to disable/enable event only.
			radio.CheckedChanged += new EventHandler(radioButtonExisting_CheckedChanged);
		}

		/// <summary>
		/// Only the shared options are written here.
		/// </summary>
		private void checkBoxSkipNewItems_CheckedChanged(object sender, EventArgs e) {
			Options.OptionIncrementalSkipNewItems = checkBoxSkipNewItems.Checked;
		}

		private void checkBoxSkipSecurityOfExistingItems_CheckedChanged(object sender, EventArgs e) {
			Options.OptionIncrementalSkipSecurityForExistingItems = checkBoxSkipSecurityOfExistingItems.Checked;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeployWizardPanelItems));
			this.radioButtonExistingSuffix = new System.Windows.Forms.RadioButton();
			this.radioButtonExistingOverwrite = new System.Windows.Forms.RadioButton();
			this.radioButtonIncrementalMigration = new System.Windows.Forms.RadioButton();
			this.radioButtonIncrementalMigrationUpdateSecurityOnly = new System.Windows.Forms.RadioButton();
			this.radioButtonExistingSkip = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.checkBoxUseExistingContainers = new System.Windows.Forms.CheckBox();
			this.groupBoxDuplicateFileNames = new System.Windows.Forms.GroupBox();
			this.groupBoxIncrementalMigration = new System.Windows.Forms.GroupBox();
			this.groupBoxIncrementalOptions = new System.Windows.Forms.GroupBox();
			this.radioButtonOverWriteMapped = new System.Windows.Forms.RadioButton();
			this.radioButtonOverWriteAll = new System.Windows.Forms.RadioButton();
			this.groupBoxSkipOption = new System.Windows.Forms.GroupBox();
			this.groupBoxSecurityOption = new System.Windows.Forms.GroupBox();
			this.checkBoxSkipSecurityOfExistingItems = new System.Windows.Forms.CheckBox();
			this.checkBoxSkipNewItems = new System.Windows.Forms.CheckBox();
			this.radioButtonIncrementalMigrationAddVersion = new System.Windows.Forms.RadioButton();
			this.radioButtonIncrementalMigrationUpdateProperties = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.comboBoxVersionDeploymentChoiceList = new System.Windows.Forms.ComboBox();
			this.cbDeployLastMinorAsMajor = new System.Windows.Forms.CheckBox();
			this.checkBoxMinorAsMajor = new System.Windows.Forms.CheckBox();
			this.checkBoxApprovedOnly = new System.Windows.Forms.CheckBox();
			this.groupBoxModifiedDate = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.comboIncrementalModified = new System.Windows.Forms.ComboBox();
			this.datetimeIncrementalModifiedDateTime1 = new System.Windows.Forms.DateTimePicker();
			this.datetimeIncrementalModifiedDateTime2 = new System.Windows.Forms.DateTimePicker();
			this.groupBoxOnlyLastVersions = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.numericUDVersions = new System.Windows.Forms.NumericUpDown();
			this.labelVersions = new System.Windows.Forms.Label();
			this.groupBoxMajorAndMinorVersion = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.numericUDDeployMajorVerNum = new Talnelio.DE2.SPS2003.Wizards.DeployWizardPanelItems.MajorVersionNumericDropDown();
			this.numericUDDeployMinorVerNum = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.checkBoxChangeListsToSupportMajorVersions = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBoxChangeListsToSupportMinorVersions = new System.Windows.Forms.CheckBox();
			this.checkBoxMultiResponse = new System.Windows.Forms.CheckBox();
			this.checkBoxSupportAttachments = new System.Windows.Forms.CheckBox();
			this.checkBoxRequireApproval = new System.Windows.Forms.CheckBox();
			this.groupViews = new System.Windows.Forms.GroupBox();
			this.radioReplaceViews = new System.Windows.Forms.RadioButton();
			this.radioAddViews = new System.Windows.Forms.RadioButton();
			this.radioDoNotMigrateViews = new System.Windows.Forms.RadioButton();
			this.tabItemsHandling = new System.Windows.Forms.TabControl();
			this.tabItems = new System.Windows.Forms.TabPage();
			this.tabLists = new System.Windows.Forms.TabPage();
			this.tabAdvanced = new System.Windows.Forms.TabPage();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.checkBoxDeployWebParts = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBoxMigrationAPI = new System.Windows.Forms.GroupBox();
			this.chkbxRetryPackageRetry = new System.Windows.Forms.CheckBox();
			this.labelMigrationAPIDescription = new System.Windows.Forms.Label();
			this.groupBoxFolderHierarchy = new System.Windows.Forms.GroupBox();
			this.labelFolderHierarchyDescription = new System.Windows.Forms.Label();
			this.checkBoxFolderHierarchy = new System.Windows.Forms.CheckBox();
			this.labelFolderHierarchy = new System.Windows.Forms.Label();
			this.comboBoxProperties = new System.Windows.Forms.ComboBox();
			this.groupInfoPathFormTemplate = new System.Windows.Forms.GroupBox();
			this.labelInfoPathFormTemplateDescription = new System.Windows.Forms.Label();
			this.labelInfoPathFormTemplate = new System.Windows.Forms.Label();
			this.comboBoxFormTemplateOptions = new System.Windows.Forms.ComboBox();
			this.labelInfoPathTemplateDeployLevel = new System.Windows.Forms.Label();
			this.toolTipIncrementalMigration = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox2.SuspendLayout();
			this.groupBoxDuplicateFileNames.SuspendLayout();
			this.groupBoxIncrementalMigration.SuspendLayout();
			this.groupBoxIncrementalOptions.SuspendLayout();
			this.groupBoxSkipOption.SuspendLayout();
			this.groupBoxSecurityOption.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBoxModifiedDate.SuspendLayout();
			this.groupBoxOnlyLastVersions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).BeginInit();
			this.groupBoxMajorAndMinorVersion.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMajorVerNum)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMinorVerNum)).BeginInit();
			this.groupBox5.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupViews.SuspendLayout();
			this.tabItemsHandling.SuspendLayout();
			this.tabItems.SuspendLayout();
			this.tabLists.SuspendLayout();
			this.tabAdvanced.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBoxMigrationAPI.SuspendLayout();
			this.groupBoxFolderHierarchy.SuspendLayout();
			this.groupInfoPathFormTemplate.SuspendLayout();
			this.SuspendLayout();
			// 
			// radioButtonExistingSuffix
			// 
			this.radioButtonExistingSuffix.AutoSize = true;
			this.radioButtonExistingSuffix.Checked = true;
			this.radioButtonExistingSuffix.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingSuffix.Location = new System.Drawing.Point(10, 19);
			this.radioButtonExistingSuffix.Name = "radioButtonExistingSuffix";
			this.radioButtonExistingSuffix.Size = new System.Drawing.Size(182, 18);
			this.radioButtonExistingSuffix.TabIndex = 1;
			this.radioButtonExistingSuffix.TabStop = true;
			this.radioButtonExistingSuffix.Text = "&Add a numeric suffix to new files";
			this.radioButtonExistingSuffix.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
			// 
			// radioButtonExistingOverwrite
			// 
			this.radioButtonExistingOverwrite.AutoSize = true;
			this.radioButtonExistingOverwrite.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingOverwrite.Location = new System.Drawing.Point(10, 69);
			this.radioButtonExistingOverwrite.Name = "radioButtonExistingOverwrite";
			this.radioButtonExistingOverwrite.Size = new System.Drawing.Size(143, 18);
			this.radioButtonExistingOverwrite.TabIndex = 3;
			this.radioButtonExistingOverwrite.Text = "&Overwrite matching files";
			this.toolTipIncrementalMigration.SetToolTip(this.radioButtonExistingOverwrite, "Set this option to overwrite the matching files. Files/Items will be overwritten " +
					"based on \r\nthe value of the property specified in Options window.");
			this.radioButtonExistingOverwrite.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
			// 
			// radioButtonIncrementalMigration
			// 
			this.radioButtonIncrementalMigration.AutoSize = true;
			this.radioButtonIncrementalMigration.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonIncrementalMigration.Location = new System.Drawing.Point(6, 10);
			this.radioButtonIncrementalMigration.Name = "radioButtonIncrementalMigration";
			this.radioButtonIncrementalMigration.Size = new System.Drawing.Size(131, 18);
			this.radioButtonIncrementalMigration.TabIndex = 4;
			this.radioButtonIncrementalMigration.Text = "&Incremental migration";
			this.toolTipIncrementalMigration.SetToolTip(this.radioButtonIncrementalMigration, "Check this option to update properties of existing item. Depending on version set" +
					"ting of container Library,\r\nitem version may increase.");
			this.radioButtonIncrementalMigration.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
			// 
			// radioButtonIncrementalMigrationUpdateSecurityOnly
			// 
			this.radioButtonIncrementalMigrationUpdateSecurityOnly.AutoSize = true;
			this.radioButtonIncrementalMigrationUpdateSecurityOnly.Location = new System.Drawing.Point(6, 60);
			this.radioButtonIncrementalMigrationUpdateSecurityOnly.Name = "radioButtonIncrementalMigrationUpdateSecurityOnly";
			this.radioButtonIncrementalMigrationUpdateSecurityOnly.Size = new System.Drawing.Size(121, 17);
			this.radioButtonIncrementalMigrationUpdateSecurityOnly.TabIndex = 8;
			this.radioButtonIncrementalMigrationUpdateSecurityOnly.Text = "Update security only";
			this.radioButtonIncrementalMigrationUpdateSecurityOnly.UseVisualStyleBackColor = true;
			// 
			// radioButtonExistingSkip
			// 
			this.radioButtonExistingSkip.AutoSize = true;
			this.radioButtonExistingSkip.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonExistingSkip.Location = new System.Drawing.Point(10, 44);
			this.radioButtonExistingSkip.Name = "radioButtonExistingSkip";
			this.radioButtonExistingSkip.Size = new System.Drawing.Size(138, 18);
			this.radioButtonExistingSkip.TabIndex = 2;
			this.radioButtonExistingSkip.Text = "&Skip files with matches";
			this.radioButtonExistingSkip.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.checkBoxUseExistingContainers);
			this.groupBox2.Controls.Add(this.groupBoxDuplicateFileNames);
			this.groupBox2.Controls.Add(this.groupBoxIncrementalMigration);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(4, 2);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(574, 144);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "&File Deploy Options:";
			// 
			// checkBoxUseExistingContainers
			// 
			this.checkBoxUseExistingContainers.AutoSize = true;
			this.checkBoxUseExistingContainers.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxUseExistingContainers.Location = new System.Drawing.Point(7, 117);
			this.checkBoxUseExistingContainers.Name = "checkBoxUseExistingContainers";
			this.checkBoxUseExistingContainers.Size = new System.Drawing.Size(169, 18);
			this.checkBoxUseExistingContainers.TabIndex = 5;
			this.checkBoxUseExistingContainers.Text = "Use existing folders hierarchy";
			this.checkBoxUseExistingContainers.CheckedChanged += new System.EventHandler(this.checkBoxUseExistingContainers_CheckedChanged);
			// 
			// groupBoxDuplicateFileNames
			// 
			this.groupBoxDuplicateFileNames.Controls.Add(this.radioButtonExistingSkip);
			this.groupBoxDuplicateFileNames.Controls.Add(this.radioButtonExistingOverwrite);
			this.groupBoxDuplicateFileNames.Controls.Add(this.radioButtonExistingSuffix);
			this.groupBoxDuplicateFileNames.Location = new System.Drawing.Point(6, 18);
			this.groupBoxDuplicateFileNames.Name = "groupBoxDuplicateFileNames";
			this.groupBoxDuplicateFileNames.Size = new System.Drawing.Size(193, 95);
			this.groupBoxDuplicateFileNames.TabIndex = 9;
			this.groupBoxDuplicateFileNames.TabStop = false;
			this.groupBoxDuplicateFileNames.Text = "Duplicate File Names";
			// 
			// groupBoxIncrementalMigration
			// 
			this.groupBoxIncrementalMigration.Controls.Add(this.radioButtonIncrementalMigration);
			this.groupBoxIncrementalMigration.Controls.Add(this.groupBoxIncrementalOptions);
			this.groupBoxIncrementalMigration.Location = new System.Drawing.Point(203, 7);
			this.groupBoxIncrementalMigration.Name = "groupBoxIncrementalMigration";
			this.groupBoxIncrementalMigration.Size = new System.Drawing.Size(369, 132);
			this.groupBoxIncrementalMigration.TabIndex = 10;
			this.groupBoxIncrementalMigration.TabStop = false;
			// 
			// groupBoxIncrementalOptions
			// 
			this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonOverWriteMapped);
			this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonOverWriteAll);
			this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonIncrementalMigrationUpdateSecurityOnly);
			this.groupBoxIncrementalOptions.Controls.Add(this.groupBoxSkipOption);
			this.groupBoxIncrementalOptions.Controls.Add(this.groupBoxSecurityOption);
			this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonIncrementalMigrationAddVersion);
			this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonIncrementalMigrationUpdateProperties);
			this.groupBoxIncrementalOptions.Location = new System.Drawing.Point(9, 24);
			this.groupBoxIncrementalOptions.Name = "groupBoxIncrementalOptions";
			this.groupBoxIncrementalOptions.Size = new System.Drawing.Size(358, 103);
			this.groupBoxIncrementalOptions.TabIndex = 8;
			this.groupBoxIncrementalOptions.TabStop = false;
			// 
			// radioButtonOverWriteMapped
			// 
			this.radioButtonOverWriteMapped.AutoSize = true;
			this.radioButtonOverWriteMapped.Location = new System.Drawing.Point(100, 8);
			this.radioButtonOverWriteMapped.Name = "radioButtonOverWriteMapped";
			this.radioButtonOverWriteMapped.Size = new System.Drawing.Size(111, 17);
			this.radioButtonOverWriteMapped.TabIndex = 10;
			this.radioButtonOverWriteMapped.Text = "Overwrite mapped";
			this.radioButtonOverWriteMapped.UseVisualStyleBackColor = true;
			this.radioButtonOverWriteMapped.CheckedChanged += new System.EventHandler(this.radioButtonSecurityOption_CheckedChanged);
			// 
			// radioButtonOverWriteAll
			// 
			this.radioButtonOverWriteAll.AutoSize = true;
			this.radioButtonOverWriteAll.Location = new System.Drawing.Point(5, 8);
			this.radioButtonOverWriteAll.Name = "radioButtonOverWriteAll";
			this.radioButtonOverWriteAll.Size = new System.Drawing.Size(83, 17);
			this.radioButtonOverWriteAll.TabIndex = 9;
			this.radioButtonOverWriteAll.Text = "Overwrite all";
			this.radioButtonOverWriteAll.UseVisualStyleBackColor = true;
			this.radioButtonOverWriteAll.CheckedChanged += new System.EventHandler(this.radioButtonSecurityOption_CheckedChanged);
			// 
			// groupBoxSkipOption
			// 
			this.groupBoxSkipOption.Controls.Add(this.checkBoxSkipSecurityOfExistingItems);
			this.groupBoxSkipOption.Controls.Add(this.checkBoxSkipNewItems);
			this.groupBoxSkipOption.Enabled = false;
			this.groupBoxSkipOption.Location = new System.Drawing.Point(187, 7);
			this.groupBoxSkipOption.Name = "groupBoxSkipOption";
			this.groupBoxSkipOption.Size = new System.Drawing.Size(168, 52);
			this.groupBoxSkipOption.TabIndex = 10;
			this.groupBoxSkipOption.TabStop = false;
			// 
			// groupBoxSecurityOption
			// 
			this.groupBoxSecurityOption.Controls.Add(this.radioButtonOverWriteAll);
			this.groupBoxSecurityOption.Controls.Add(this.radioButtonOverWriteMapped);
			this.groupBoxSecurityOption.Enabled = false;
			this.groupBoxSecurityOption.Location = new System.Drawing.Point(30, 72);
			this.groupBoxSecurityOption.Name = "groupBoxSecurityOption";
			this.groupBoxSecurityOption.Size = new System.Drawing.Size(240, 28);
			this.groupBoxSecurityOption.TabIndex = 11;
			this.groupBoxSecurityOption.TabStop = false;
			// 
			// checkBoxSkipSecurityOfExistingItems
			// 
			this.checkBoxSkipSecurityOfExistingItems.AutoSize = true;
			this.checkBoxSkipSecurityOfExistingItems.Location = new System.Drawing.Point(5, 27);
			this.checkBoxSkipSecurityOfExistingItems.Name = "checkBoxSkipSecurityOfExistingItems";
			this.checkBoxSkipSecurityOfExistingItems.Size = new System.Drawing.Size(150, 17);
			this.checkBoxSkipSecurityOfExistingItems.TabIndex = 9;
			this.checkBoxSkipSecurityOfExistingItems.Text = "Skip ACL for exisiting Items";
			this.checkBoxSkipSecurityOfExistingItems.UseVisualStyleBackColor = true;
			this.checkBoxSkipSecurityOfExistingItems.CheckedChanged += new System.EventHandler(this.checkBoxSkipSecurityOfExistingItems_CheckedChanged);
			// 
			// checkBoxSkipNewItems
			// 
			this.checkBoxSkipNewItems.AutoSize = true;
			this.checkBoxSkipNewItems.Location = new System.Drawing.Point(5, 10);
			this.checkBoxSkipNewItems.Name = "checkBoxSkipNewItems";
			this.checkBoxSkipNewItems.Size = new System.Drawing.Size(97, 17);
			this.checkBoxSkipNewItems.TabIndex = 8;
			this.checkBoxSkipNewItems.Text = "Skip new items";
			this.checkBoxSkipNewItems.UseVisualStyleBackColor = true;
			this.checkBoxSkipNewItems.CheckedChanged += new System.EventHandler(this.checkBoxSkipNewItems_CheckedChanged);
			// 
			// radioButtonIncrementalMigrationAddVersion
			// 
			this.radioButtonIncrementalMigrationAddVersion.AutoSize = true;
			this.radioButtonIncrementalMigrationAddVersion.Checked = true;
			this.radioButtonIncrementalMigrationAddVersion.Location = new System.Drawing.Point(6, 10);
			this.radioButtonIncrementalMigrationAddVersion.Name = "radioButtonIncrementalMigrationAddVersion";
			this.radioButtonIncrementalMigrationAddVersion.Size = new System.Drawing.Size(153, 17);
			this.radioButtonIncrementalMigrationAddVersion.TabIndex = 6;
			this.radioButtonIncrementalMigrationAddVersion.TabStop = true;
			this.radioButtonIncrementalMigrationAddVersion.Text = "Add version to existing item";
			this.radioButtonIncrementalMigrationAddVersion.UseVisualStyleBackColor = true;
			this.radioButtonIncrementalMigrationAddVersion.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
			// 
			// radioButtonIncrementalMigrationUpdateProperties
			// 
			this.radioButtonIncrementalMigrationUpdateProperties.AutoSize = true;
			this.radioButtonIncrementalMigrationUpdateProperties.Location = new System.Drawing.Point(6, 35);
			this.radioButtonIncrementalMigrationUpdateProperties.Name = "radioButtonIncrementalMigrationUpdateProperties";
			this.radioButtonIncrementalMigrationUpdateProperties.Size = new System.Drawing.Size(177, 17);
			this.radioButtonIncrementalMigrationUpdateProperties.TabIndex = 7;
			this.radioButtonIncrementalMigrationUpdateProperties.Text = "Update properties of last version";
			this.radioButtonIncrementalMigrationUpdateProperties.UseVisualStyleBackColor = true;
			this.radioButtonIncrementalMigrationUpdateProperties.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.groupBox3.Controls.Add(this.comboBoxVersionDeploymentChoiceList);
			this.groupBox3.Controls.Add(this.cbDeployLastMinorAsMajor);
			this.groupBox3.Controls.Add(this.checkBoxMinorAsMajor);
			this.groupBox3.Controls.Add(this.checkBoxApprovedOnly);
			this.groupBox3.Controls.Add(this.groupBoxModifiedDate);
			this.groupBox3.Controls.Add(this.groupBoxOnlyLastVersions);
			this.groupBox3.Controls.Add(this.groupBoxMajorAndMinorVersion);
			this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox3.Location = new System.Drawing.Point(6, 7);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(284, 150);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Deploy &Versions:";
			// 
			// comboBoxVersionDeploymentChoiceList
			// 
			this.comboBoxVersionDeploymentChoiceList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxVersionDeploymentChoiceList.FormattingEnabled = true;
			this.comboBoxVersionDeploymentChoiceList.Location = new System.Drawing.Point(9, 17);
			this.comboBoxVersionDeploymentChoiceList.Name = "comboBoxVersionDeploymentChoiceList";
			this.comboBoxVersionDeploymentChoiceList.Size = new System.Drawing.Size(270, 21);
			this.comboBoxVersionDeploymentChoiceList.TabIndex = 9;
			// 
			// cbDeployLastMinorAsMajor
			// 
			this.cbDeployLastMinorAsMajor.AutoSize = true;
			this.cbDeployLastMinorAsMajor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbDeployLastMinorAsMajor.Location = new System.Drawing.Point(7, 130);
			this.cbDeployLastMinorAsMajor.Name = "cbDeployLastMinorAsMajor";
			this.cbDeployLastMinorAsMajor.Size = new System.Drawing.Size(191, 18);
			this.cbDeployLastMinorAsMajor.TabIndex = 2;
			this.cbDeployLastMinorAsMajor.Text = "Deploy last minor version as major";
			this.cbDeployLastMinorAsMajor.UseVisualStyleBackColor = true;
			this.cbDeployLastMinorAsMajor.CheckedChanged += new System.EventHandler(this.CheckBoxLastMinorAsMajor_CheckedChanged);
			// 
			// checkBoxMinorAsMajor
			// 
			this.checkBoxMinorAsMajor.AutoSize = true;
			this.checkBoxMinorAsMajor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxMinorAsMajor.Location = new System.Drawing.Point(7, 113);
			this.checkBoxMinorAsMajor.Name = "checkBoxMinorAsMajor";
			this.checkBoxMinorAsMajor.Size = new System.Drawing.Size(162, 18);
			this.checkBoxMinorAsMajor.TabIndex = 2;
			this.checkBoxMinorAsMajor.Text = "Deploy all versions as major";
			this.checkBoxMinorAsMajor.UseVisualStyleBackColor = true;
			this.checkBoxMinorAsMajor.CheckedChanged += new System.EventHandler(this.checkBoxMinorAsMajor_CheckedChanged);
			// 
			// checkBoxApprovedOnly
			// 
			this.checkBoxApprovedOnly.AutoSize = true;
			this.checkBoxApprovedOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxApprovedOnly.Location = new System.Drawing.Point(7, 96);
			this.checkBoxApprovedOnly.Name = "checkBoxApprovedOnly";
			this.checkBoxApprovedOnly.Size = new System.Drawing.Size(177, 18);
			this.checkBoxApprovedOnly.TabIndex = 5;
			this.checkBoxApprovedOnly.Text = "Deploy only a&pproved versions";
			this.toolTipIncrementalMigration.SetToolTip(this.checkBoxApprovedOnly, "Only approved versions will be deployed.\n Works only on Documentum and Sharepoint" +
					" as Source. ");
			this.checkBoxApprovedOnly.CheckedChanged += new System.EventHandler(this.checkBoxApprovedOnly_CheckedChanged);
			// 
			// groupBoxModifiedDate
			// 
			this.groupBoxModifiedDate.Controls.Add(this.label7);
			this.groupBoxModifiedDate.Controls.Add(this.comboIncrementalModified);
			this.groupBoxModifiedDate.Controls.Add(this.datetimeIncrementalModifiedDateTime1);
			this.groupBoxModifiedDate.Controls.Add(this.datetimeIncrementalModifiedDateTime2);
			this.groupBoxModifiedDate.Location = new System.Drawing.Point(9, 32);
			this.groupBoxModifiedDate.Name = "groupBoxModifiedDate";
			this.groupBoxModifiedDate.Size = new System.Drawing.Size(270, 61);
			this.groupBoxModifiedDate.TabIndex = 8;
			this.groupBoxModifiedDate.TabStop = false;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(4, 14);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(47, 13);
			this.label7.TabIndex = 5;
			this.label7.Text = "Modified";
			// 
			// comboIncrementalModified
			// 
			this.comboIncrementalModified.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboIncrementalModified.Items.AddRange(new object[] {
									">",
									"<",
									"=",
									"!=",
									">=",
									"<=",
									"[ ]"});
			this.comboIncrementalModified.Location = new System.Drawing.Point(53, 12);
			this.comboIncrementalModified.Name = "comboIncrementalModified";
			this.comboIncrementalModified.Size = new System.Drawing.Size(40, 21);
			this.comboIncrementalModified.TabIndex = 2;
			this.comboIncrementalModified.SelectedIndexChanged += new System.EventHandler(this.comboIncrementalModified_SelectedIndexChanged);
			// 
			// datetimeIncrementalModifiedDateTime1
			// 
			this.datetimeIncrementalModifiedDateTime1.CustomFormat = "MM/dd/yyyy hh:mm:ss tt";
			this.datetimeIncrementalModifiedDateTime1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.datetimeIncrementalModifiedDateTime1.Location = new System.Drawing.Point(99, 12);
			this.datetimeIncrementalModifiedDateTime1.Name = "datetimeIncrementalModifiedDateTime1";
			this.datetimeIncrementalModifiedDateTime1.Size = new System.Drawing.Size(166, 20);
			this.datetimeIncrementalModifiedDateTime1.TabIndex = 3;
			this.datetimeIncrementalModifiedDateTime1.ValueChanged += new System.EventHandler(this.datetimeIncrementalModifiedDateTime_ValueChanged);
			// 
			// datetimeIncrementalModifiedDateTime2
			// 
			this.datetimeIncrementalModifiedDateTime2.CustomFormat = "MM/dd/yyyy hh:mm:ss tt";
			this.datetimeIncrementalModifiedDateTime2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.datetimeIncrementalModifiedDateTime2.Location = new System.Drawing.Point(99, 36);
			this.datetimeIncrementalModifiedDateTime2.Name = "datetimeIncrementalModifiedDateTime2";
			this.datetimeIncrementalModifiedDateTime2.Size = new System.Drawing.Size(166, 20);
			this.datetimeIncrementalModifiedDateTime2.TabIndex = 4;
			this.datetimeIncrementalModifiedDateTime2.ValueChanged += new System.EventHandler(this.datetimeIncrementalModifiedDateTime_ValueChanged);
			// 
			// groupBoxOnlyLastVersions
			// 
			this.groupBoxOnlyLastVersions.Controls.Add(this.label4);
			this.groupBoxOnlyLastVersions.Controls.Add(this.numericUDVersions);
			this.groupBoxOnlyLastVersions.Controls.Add(this.labelVersions);
			this.groupBoxOnlyLastVersions.Location = new System.Drawing.Point(9, 32);
			this.groupBoxOnlyLastVersions.Name = "groupBoxOnlyLastVersions";
			this.groupBoxOnlyLastVersions.Size = new System.Drawing.Size(270, 61);
			this.groupBoxOnlyLastVersions.TabIndex = 7;
			this.groupBoxOnlyLastVersions.TabStop = false;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(5, 17);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(47, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Only last";
			// 
			// numericUDVersions
			// 
			this.numericUDVersions.Location = new System.Drawing.Point(55, 14);
			this.numericUDVersions.Maximum = new decimal(new int[] {
									1000,
									0,
									0,
									0});
			this.numericUDVersions.Minimum = new decimal(new int[] {
									1,
									0,
									0,
									0});
			this.numericUDVersions.Name = "numericUDVersions";
			this.numericUDVersions.Size = new System.Drawing.Size(63, 20);
			this.numericUDVersions.TabIndex = 2;
			this.numericUDVersions.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUDVersions.Value = new decimal(new int[] {
									1,
									0,
									0,
									0});
			this.numericUDVersions.ValueChanged += new System.EventHandler(this.numericUDVersions_ValueChanged);
			this.numericUDVersions.Validating += new System.ComponentModel.CancelEventHandler(this.numericUDVersions_Validating);
			// 
			// labelVersions
			// 
			this.labelVersions.AutoSize = true;
			this.labelVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelVersions.Location = new System.Drawing.Point(124, 18);
			this.labelVersions.Name = "labelVersions";
			this.labelVersions.Size = new System.Drawing.Size(50, 13);
			this.labelVersions.TabIndex = 4;
			this.labelVersions.Text = "Versions.";
			// 
			// groupBoxMajorAndMinorVersion
			// 
			this.groupBoxMajorAndMinorVersion.Controls.Add(this.label5);
			this.groupBoxMajorAndMinorVersion.Controls.Add(this.numericUDDeployMajorVerNum);
			this.groupBoxMajorAndMinorVersion.Controls.Add(this.numericUDDeployMinorVerNum);
			this.groupBoxMajorAndMinorVersion.Controls.Add(this.label3);
			this.groupBoxMajorAndMinorVersion.Controls.Add(this.label2);
			this.groupBoxMajorAndMinorVersion.Location = new System.Drawing.Point(9, 32);
			this.groupBoxMajorAndMinorVersion.Name = "groupBoxMajorAndMinorVersion";
			this.groupBoxMajorAndMinorVersion.Size = new System.Drawing.Size(270, 61);
			this.groupBoxMajorAndMinorVersion.TabIndex = 6;
			this.groupBoxMajorAndMinorVersion.TabStop = false;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(47, 13);
			this.label5.TabIndex = 4;
			this.label5.Text = "Only last";
			// 
			// numericUDDeployMajorVerNum
			// 
			this.numericUDDeployMajorVerNum.Location = new System.Drawing.Point(59, 14);
			this.numericUDDeployMajorVerNum.Minimum = new decimal(new int[] {
									1,
									0,
									0,
									-2147483648});
			this.numericUDDeployMajorVerNum.Name = "numericUDDeployMajorVerNum";
			this.numericUDDeployMajorVerNum.Size = new System.Drawing.Size(34, 20);
			this.numericUDDeployMajorVerNum.TabIndex = 3;
			this.numericUDDeployMajorVerNum.Value = new decimal(new int[] {
									1,
									0,
									0,
									-2147483648});
			this.numericUDDeployMajorVerNum.ValueChanged += new System.EventHandler(this.numericMajorVersionFilter_ValueChanged);
			// 
			// numericUDDeployMinorVerNum
			// 
			this.numericUDDeployMinorVerNum.Location = new System.Drawing.Point(129, 14);
			this.numericUDDeployMinorVerNum.Minimum = new decimal(new int[] {
									1,
									0,
									0,
									-2147483648});
			this.numericUDDeployMinorVerNum.Name = "numericUDDeployMinorVerNum";
			this.numericUDDeployMinorVerNum.Size = new System.Drawing.Size(34, 20);
			this.numericUDDeployMinorVerNum.TabIndex = 2;
			this.numericUDDeployMinorVerNum.Value = new decimal(new int[] {
									1,
									0,
									0,
									-2147483648});
			this.numericUDDeployMinorVerNum.ValueChanged += new System.EventHandler(this.numericMinorVersionFilter_ValueChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(165, 17);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(79, 13);
			this.label3.TabIndex = 1;
			this.label3.Text = "Minor Versions.";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(96, 17);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(33, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "Major";
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.groupBox3);
			this.groupBox5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox5.Location = new System.Drawing.Point(4, 145);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(576, 160);
			this.groupBox5.TabIndex = 0;
			this.groupBox5.TabStop = false;
			// 
			// checkBoxChangeListsToSupportMajorVersions
			// 
			this.checkBoxChangeListsToSupportMajorVersions.AutoSize = true;
			this.checkBoxChangeListsToSupportMajorVersions.Checked = true;
			this.checkBoxChangeListsToSupportMajorVersions.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxChangeListsToSupportMajorVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxChangeListsToSupportMajorVersions.Location = new System.Drawing.Point(12, 24);
			this.checkBoxChangeListsToSupportMajorVersions.Name = "checkBoxChangeListsToSupportMajorVersions";
			this.checkBoxChangeListsToSupportMajorVersions.Size = new System.Drawing.Size(209, 18);
			this.checkBoxChangeListsToSupportMajorVersions.TabIndex = 0;
			this.checkBoxChangeListsToSupportMajorVersions.Text = "Change lists to support major v&ersions";
			this.checkBoxChangeListsToSupportMajorVersions.CheckedChanged += new System.EventHandler(this.checkBoxChangeLists_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.checkBoxChangeListsToSupportMinorVersions);
			this.groupBox1.Controls.Add(this.checkBoxMultiResponse);
			this.groupBox1.Controls.Add(this.checkBoxSupportAttachments);
			this.groupBox1.Controls.Add(this.checkBoxChangeListsToSupportMajorVersions);
			this.groupBox1.Controls.Add(this.checkBoxRequireApproval);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(570, 144);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "&Lists:";
			// 
			// checkBoxChangeListsToSupportMinorVersions
			// 
			this.checkBoxChangeListsToSupportMinorVersions.AutoSize = true;
			this.checkBoxChangeListsToSupportMinorVersions.Checked = true;
			this.checkBoxChangeListsToSupportMinorVersions.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxChangeListsToSupportMinorVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxChangeListsToSupportMinorVersions.Location = new System.Drawing.Point(28, 48);
			this.checkBoxChangeListsToSupportMinorVersions.Name = "checkBoxChangeListsToSupportMinorVersions";
			this.checkBoxChangeListsToSupportMinorVersions.Size = new System.Drawing.Size(209, 18);
			this.checkBoxChangeListsToSupportMinorVersions.TabIndex = 4;
			this.checkBoxChangeListsToSupportMinorVersions.Text = "Change lists to support minor versions";
			this.checkBoxChangeListsToSupportMinorVersions.CheckedChanged += new System.EventHandler(this.checkBoxChangeListsToSupportMinorVersions_CheckedChanged);
			// 
			// checkBoxMultiResponse
			// 
			this.checkBoxMultiResponse.AutoSize = true;
			this.checkBoxMultiResponse.Checked = true;
			this.checkBoxMultiResponse.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxMultiResponse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxMultiResponse.Location = new System.Drawing.Point(12, 96);
			this.checkBoxMultiResponse.Name = "checkBoxMultiResponse";
			this.checkBoxMultiResponse.Size = new System.Drawing.Size(247, 18);
			this.checkBoxMultiResponse.TabIndex = 2;
			this.checkBoxMultiResponse.Text = "Change surveys to support multiple responses";
			this.checkBoxMultiResponse.CheckedChanged += new System.EventHandler(this.checkBoxMultiResponse_CheckedChanged);
			// 
			// checkBoxSupportAttachments
			// 
			this.checkBoxSupportAttachments.AutoSize = true;
			this.checkBoxSupportAttachments.Checked = true;
			this.checkBoxSupportAttachments.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxSupportAttachments.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxSupportAttachments.Location = new System.Drawing.Point(12, 72);
			this.checkBoxSupportAttachments.Name = "checkBoxSupportAttachments";
			this.checkBoxSupportAttachments.Size = new System.Drawing.Size(200, 18);
			this.checkBoxSupportAttachments.TabIndex = 1;
			this.checkBoxSupportAttachments.Text = "Change lists to support a&ttachments";
			this.checkBoxSupportAttachments.CheckedChanged += new System.EventHandler(this.checkBoxSupportAttachments_CheckedChanged);
			// 
			// checkBoxRequireApproval
			// 
			this.checkBoxRequireApproval.AutoSize = true;
			this.checkBoxRequireApproval.Checked = true;
			this.checkBoxRequireApproval.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxRequireApproval.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxRequireApproval.Location = new System.Drawing.Point(12, 120);
			this.checkBoxRequireApproval.Name = "checkBoxRequireApproval";
			this.checkBoxRequireApproval.Size = new System.Drawing.Size(219, 18);
			this.checkBoxRequireApproval.TabIndex = 3;
			this.checkBoxRequireApproval.Text = "Change lists to require content approval";
			this.checkBoxRequireApproval.CheckedChanged += new System.EventHandler(this.checkBoxRequireApproval_CheckedChanged);
			// 
			// groupViews
			// 
			this.groupViews.Controls.Add(this.radioReplaceViews);
			this.groupViews.Controls.Add(this.radioAddViews);
			this.groupViews.Controls.Add(this.radioDoNotMigrateViews);
			this.groupViews.Location = new System.Drawing.Point(6, 156);
			this.groupViews.Name = "groupViews";
			this.groupViews.Size = new System.Drawing.Size(574, 93);
			this.groupViews.TabIndex = 3;
			this.groupViews.TabStop = false;
			this.groupViews.Text = "Views:";
			// 
			// radioReplaceViews
			// 
			this.radioReplaceViews.AutoSize = true;
			this.radioReplaceViews.Location = new System.Drawing.Point(12, 64);
			this.radioReplaceViews.Name = "radioReplaceViews";
			this.radioReplaceViews.Size = new System.Drawing.Size(95, 17);
			this.radioReplaceViews.TabIndex = 2;
			this.radioReplaceViews.TabStop = true;
			this.radioReplaceViews.Text = "Replace views";
			this.radioReplaceViews.UseVisualStyleBackColor = true;
			this.radioReplaceViews.CheckedChanged += new System.EventHandler(this.radioViews_CheckedChanged);
			// 
			// radioAddViews
			// 
			this.radioAddViews.AutoSize = true;
			this.radioAddViews.Location = new System.Drawing.Point(12, 41);
			this.radioAddViews.Name = "radioAddViews";
			this.radioAddViews.Size = new System.Drawing.Size(74, 17);
			this.radioAddViews.TabIndex = 1;
			this.radioAddViews.TabStop = true;
			this.radioAddViews.Text = "Add views";
			this.radioAddViews.UseVisualStyleBackColor = true;
			this.radioAddViews.CheckedChanged += new System.EventHandler(this.radioViews_CheckedChanged);
			// 
			// radioDoNotMigrateViews
			// 
			this.radioDoNotMigrateViews.AutoSize = true;
			this.radioDoNotMigrateViews.Location = new System.Drawing.Point(12, 18);
			this.radioDoNotMigrateViews.Name = "radioDoNotMigrateViews";
			this.radioDoNotMigrateViews.Size = new System.Drawing.Size(124, 17);
			this.radioDoNotMigrateViews.TabIndex = 0;
			this.radioDoNotMigrateViews.TabStop = true;
			this.radioDoNotMigrateViews.Text = "Do not migrate views";
			this.radioDoNotMigrateViews.UseVisualStyleBackColor = true;
			this.radioDoNotMigrateViews.CheckedChanged += new System.EventHandler(this.radioViews_CheckedChanged);
			// 
			// tabItemsHandling
			// 
			this.tabItemsHandling.Controls.Add(this.tabItems);
			this.tabItemsHandling.Controls.Add(this.tabLists);
			this.tabItemsHandling.Controls.Add(this.tabAdvanced);
			this.tabItemsHandling.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabItemsHandling.Location = new System.Drawing.Point(0, 0);
			this.tabItemsHandling.Name = "tabItemsHandling";
			this.tabItemsHandling.SelectedIndex = 0;
			this.tabItemsHandling.Size = new System.Drawing.Size(584, 334);
			this.tabItemsHandling.TabIndex = 5;
			// 
			// tabItems
			// 
			this.tabItems.BackColor = System.Drawing.SystemColors.Control;
			this.tabItems.Controls.Add(this.groupBox5);
			this.tabItems.Controls.Add(this.groupBox2);
			this.tabItems.Location = new System.Drawing.Point(4, 22);
			this.tabItems.Name = "tabItems";
			this.tabItems.Padding = new System.Windows.Forms.Padding(3);
			this.tabItems.Size = new System.Drawing.Size(576, 308);
			this.tabItems.TabIndex = 0;
			this.tabItems.Text = "Items";
			// 
			// tabLists
			// 
			this.tabLists.BackColor = System.Drawing.SystemColors.Control;
			this.tabLists.Controls.Add(this.groupBox1);
			this.tabLists.Controls.Add(this.groupViews);
			this.tabLists.Location = new System.Drawing.Point(4, 22);
			this.tabLists.Name = "tabLists";
			this.tabLists.Padding = new System.Windows.Forms.Padding(3);
			this.tabLists.Size = new System.Drawing.Size(576, 308);
			this.tabLists.TabIndex = 1;
			this.tabLists.Text = "Lists";
			// 
			// tabAdvanced
			// 
			this.tabAdvanced.BackColor = System.Drawing.SystemColors.Control;
			this.tabAdvanced.Controls.Add(this.groupBox4);
			this.tabAdvanced.Controls.Add(this.groupBoxMigrationAPI);
			this.tabAdvanced.Controls.Add(this.groupBoxFolderHierarchy);
			this.tabAdvanced.Controls.Add(this.groupInfoPathFormTemplate);
			this.tabAdvanced.Location = new System.Drawing.Point(4, 22);
			this.tabAdvanced.Name = "tabAdvanced";
			this.tabAdvanced.Padding = new System.Windows.Forms.Padding(3);
			this.tabAdvanced.Size = new System.Drawing.Size(576, 308);
			this.tabAdvanced.TabIndex = 2;
			this.tabAdvanced.Text = "Advanced";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.checkBoxDeployWebParts);
			this.groupBox4.Controls.Add(this.label1);
			this.groupBox4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox4.Location = new System.Drawing.Point(8, 212);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(565, 90);
			this.groupBox4.TabIndex = 8;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "WebParts: ";
			// 
			// checkBoxDeployWebParts
			// 
			this.checkBoxDeployWebParts.AutoSize = true;
			this.checkBoxDeployWebParts.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxDeployWebParts.Location = new System.Drawing.Point(7, 24);
			this.checkBoxDeployWebParts.Name = "checkBoxDeployWebParts";
			this.checkBoxDeployWebParts.Size = new System.Drawing.Size(162, 18);
			this.checkBoxDeployWebParts.TabIndex = 3;
			this.checkBoxDeployWebParts.Text = "Deploy WebParts on pages";
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(6, 45);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(556, 49);
			this.label1.TabIndex = 0;
			this.label1.Text = "In order for this feature to work, the Link Resolver component is required. With" +
					"out it, WebParts might not migrate successfully.";
			// 
			// groupBoxMigrationAPI
			// 
			this.groupBoxMigrationAPI.Controls.Add(this.chkbxRetryPackageRetry);
			this.groupBoxMigrationAPI.Controls.Add(this.labelMigrationAPIDescription);
			this.groupBoxMigrationAPI.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxMigrationAPI.Location = new System.Drawing.Point(3, 126);
			this.groupBoxMigrationAPI.Name = "groupBoxMigrationAPI";
			this.groupBoxMigrationAPI.Size = new System.Drawing.Size(570, 80);
			this.groupBoxMigrationAPI.TabIndex = 7;
			this.groupBoxMigrationAPI.TabStop = false;
			this.groupBoxMigrationAPI.Text = "Migration API";
			// 
			// chkbxRetryPackageRetry
			// 
			this.chkbxRetryPackageRetry.AutoSize = true;
			this.chkbxRetryPackageRetry.Location = new System.Drawing.Point(12, 19);
			this.chkbxRetryPackageRetry.Name = "chkbxRetryPackageRetry";
			this.chkbxRetryPackageRetry.Size = new System.Drawing.Size(132, 17);
			this.chkbxRetryPackageRetry.TabIndex = 5;
			this.chkbxRetryPackageRetry.Text = "Package Re-Migration";
			this.chkbxRetryPackageRetry.UseVisualStyleBackColor = true;
			this.chkbxRetryPackageRetry.CheckedChanged += new System.EventHandler(this.chkbxRetryPackageRetry_CheckedChanged);
			// 
			// labelMigrationAPIDescription
			// 
			this.labelMigrationAPIDescription.Location = new System.Drawing.Point(9, 39);
			this.labelMigrationAPIDescription.Name = "labelMigrationAPIDescription";
			this.labelMigrationAPIDescription.Size = new System.Drawing.Size(559, 30);
			this.labelMigrationAPIDescription.TabIndex = 8;
			this.labelMigrationAPIDescription.Text = "Select this option when remigrating items (if source contents are remigrated to e" +
					"xact target location, Deployer will not consume additional license). ";
			// 
			// groupBoxFolderHierarchy
			// 
			this.groupBoxFolderHierarchy.Controls.Add(this.labelFolderHierarchyDescription);
			this.groupBoxFolderHierarchy.Controls.Add(this.checkBoxFolderHierarchy);
			this.groupBoxFolderHierarchy.Controls.Add(this.labelFolderHierarchy);
			this.groupBoxFolderHierarchy.Controls.Add(this.comboBoxProperties);
			this.groupBoxFolderHierarchy.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxFolderHierarchy.Location = new System.Drawing.Point(3, 3);
			this.groupBoxFolderHierarchy.Name = "groupBoxFolderHierarchy";
			this.groupBoxFolderHierarchy.Size = new System.Drawing.Size(570, 123);
			this.groupBoxFolderHierarchy.TabIndex = 6;
			this.groupBoxFolderHierarchy.TabStop = false;
			this.groupBoxFolderHierarchy.Text = "Folder Hierarchy Creation";
			// 
			// labelFolderHierarchyDescription
			// 
			this.labelFolderHierarchyDescription.Location = new System.Drawing.Point(9, 39);
			this.labelFolderHierarchyDescription.Name = "labelFolderHierarchyDescription";
			this.labelFolderHierarchyDescription.Size = new System.Drawing.Size(559, 49);
			this.labelFolderHierarchyDescription.TabIndex = 5;
			this.labelFolderHierarchyDescription.Text = resources.GetString("labelFolderHierarchyDescription.Text");
			// 
			// checkBoxFolderHierarchy
			// 
			this.checkBoxFolderHierarchy.AutoSize = true;
			this.checkBoxFolderHierarchy.Location = new System.Drawing.Point(12, 19);
			this.checkBoxFolderHierarchy.Name = "checkBoxFolderHierarchy";
			this.checkBoxFolderHierarchy.Size = new System.Drawing.Size(132, 17);
			this.checkBoxFolderHierarchy.TabIndex = 4;
			this.checkBoxFolderHierarchy.Text = "Create folder hierarchy";
			this.checkBoxFolderHierarchy.UseVisualStyleBackColor = true;
			this.checkBoxFolderHierarchy.CheckedChanged += new System.EventHandler(this.checkBoxFolderHierarchy_CheckedChanged);
			// 
			// labelFolderHierarchy
			// 
			this.labelFolderHierarchy.AutoSize = true;
			this.labelFolderHierarchy.Location = new System.Drawing.Point(9, 94);
			this.labelFolderHierarchy.Name = "labelFolderHierarchy";
			this.labelFolderHierarchy.Size = new System.Drawing.Size(94, 13);
			this.labelFolderHierarchy.TabIndex = 3;
			this.labelFolderHierarchy.Text = "Selected Property:";
			// 
			// comboBoxProperties
			// 
			this.comboBoxProperties.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxProperties.FormattingEnabled = true;
			this.comboBoxProperties.Location = new System.Drawing.Point(109, 91);
			this.comboBoxProperties.Name = "comboBoxProperties";
			this.comboBoxProperties.Size = new System.Drawing.Size(170, 21);
			this.comboBoxProperties.TabIndex = 0;
			this.comboBoxProperties.SelectedIndexChanged += new System.EventHandler(this.comboBoxProperties_SelectedIndexChanged);
			// 
			// groupInfoPathFormTemplate
			// 
			this.groupInfoPathFormTemplate.Controls.Add(this.labelInfoPathFormTemplateDescription);
			this.groupInfoPathFormTemplate.Controls.Add(this.labelInfoPathFormTemplate);
			this.groupInfoPathFormTemplate.Controls.Add(this.comboBoxFormTemplateOptions);
			this.groupInfoPathFormTemplate.Location = new System.Drawing.Point(6, 135);
			this.groupInfoPathFormTemplate.Name = "groupInfoPathFormTemplate";
			this.groupInfoPathFormTemplate.Size = new System.Drawing.Size(574, 73);
			this.groupInfoPathFormTemplate.TabIndex = 5;
			this.groupInfoPathFormTemplate.TabStop = false;
			this.groupInfoPathFormTemplate.Text = "InfoPath Form Template";
			this.groupInfoPathFormTemplate.Visible = false;
			// 
			// labelInfoPathFormTemplateDescription
			// 
			this.labelInfoPathFormTemplateDescription.AutoSize = true;
			this.labelInfoPathFormTemplateDescription.Location = new System.Drawing.Point(9, 24);
			this.labelInfoPathFormTemplateDescription.Name = "labelInfoPathFormTemplateDescription";
			this.labelInfoPathFormTemplateDescription.Size = new System.Drawing.Size(427, 13);
			this.labelInfoPathFormTemplateDescription.TabIndex = 3;
			this.labelInfoPathFormTemplateDescription.Text = "Select the level at which Content Types will be created for each InfoPath Form Te" +
					"mplate:";
			// 
			// labelInfoPathFormTemplate
			// 
			this.labelInfoPathFormTemplate.AutoSize = true;
			this.labelInfoPathFormTemplate.Location = new System.Drawing.Point(9, 43);
			this.labelInfoPathFormTemplate.Name = "labelInfoPathFormTemplate";
			this.labelInfoPathFormTemplate.Size = new System.Drawing.Size(72, 13);
			this.labelInfoPathFormTemplate.TabIndex = 2;
			this.labelInfoPathFormTemplate.Text = "Deploy Level:";
			// 
			// comboBoxFormTemplateOptions
			// 
			this.comboBoxFormTemplateOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFormTemplateOptions.FormattingEnabled = true;
			this.comboBoxFormTemplateOptions.Location = new System.Drawing.Point(87, 40);
			this.comboBoxFormTemplateOptions.Name = "comboBoxFormTemplateOptions";
			this.comboBoxFormTemplateOptions.Size = new System.Drawing.Size(90, 21);
			this.comboBoxFormTemplateOptions.TabIndex = 1;
			this.comboBoxFormTemplateOptions.SelectedIndexChanged += new System.EventHandler(this.comboBoxFormTemplateOptions_SelectedIndexChanged);
			// 
			// labelInfoPathTemplateDeployLevel
			// 
			this.labelInfoPathTemplateDeployLevel.AutoSize = true;
			this.labelInfoPathTemplateDeployLevel.Location = new System.Drawing.Point(14, 20);
			this.labelInfoPathTemplateDeployLevel.Name = "labelInfoPathTemplateDeployLevel";
			this.labelInfoPathTemplateDeployLevel.Size = new System.Drawing.Size(72, 13);
			this.labelInfoPathTemplateDeployLevel.TabIndex = 2;
			this.labelInfoPathTemplateDeployLevel.Text = "Deploy Level:";
			// 
			// DeployWizardPanelItems
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(584, 334);
			this.Controls.Add(this.tabItemsHandling);
			this.Name = "DeployWizardPanelItems";
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBoxDuplicateFileNames.ResumeLayout(false);
			this.groupBoxDuplicateFileNames.PerformLayout();
			this.groupBoxIncrementalMigration.ResumeLayout(false);
			this.groupBoxIncrementalMigration.PerformLayout();
			this.groupBoxIncrementalOptions.ResumeLayout(false);
			this.groupBoxIncrementalOptions.PerformLayout();
			this.groupBoxSkipOption.ResumeLayout(false);
			this.groupBoxSkipOption.PerformLayout();
			this.groupBoxSecurityOption.ResumeLayout(false);
			this.groupBoxSecurityOption.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBoxModifiedDate.ResumeLayout(false);
			this.groupBoxModifiedDate.PerformLayout();
			this.groupBoxOnlyLastVersions.ResumeLayout(false);
			this.groupBoxOnlyLastVersions.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).EndInit();
			this.groupBoxMajorAndMinorVersion.ResumeLayout(false);
			this.groupBoxMajorAndMinorVersion.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMajorVerNum)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMinorVerNum)).EndInit();
			this.groupBox5.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupViews.ResumeLayout(false);
			this.groupViews.PerformLayout();
			this.tabItemsHandling.ResumeLayout(false);
			this.tabItems.ResumeLayout(false);
			this.tabLists.ResumeLayout(false);
			this.tabAdvanced.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBoxMigrationAPI.ResumeLayout(false);
			this.groupBoxMigrationAPI.PerformLayout();
			this.groupBoxFolderHierarchy.ResumeLayout(false);
			this.groupBoxFolderHierarchy.PerformLayout();
			this.groupInfoPathFormTemplate.ResumeLayout(false);
			this.groupInfoPathFormTemplate.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// This runs for both the radio being unchecked and the one being checked. In between, none
		/// is checked and Replace is stored for a moment, and the second call then stores the final
		/// choice.
		/// </summary>
		private void radioViews_CheckedChanged(object sender, EventArgs e) {
			Options.OptionHandleViews = radioDoNotMigrateViews.Checked ?
				HandleViews.DoNotMigrate : radioAddViews.Checked ?
				HandleViews.Add : HandleViews.Replace;
		}

		private void comboIncrementalModified_SelectedIndexChanged(object sender, EventArgs e) {
			// The operator combo is a drop-down list with items from the designer, so SelectedItem
			// is set whenever this runs after a selection. A null selection would throw here.
			this._options.IncrementalDeploymentCondition = DeploymentFilter.GetConditionMapping(comboIncrementalModified.SelectedItem.ToString());
			// The enum name is stored, which is the form the constructor and ShowHideVersion parse
			// back with Enum.Parse.
			Options.OptionDeployVersionModifiedCondition = this._options.IncrementalDeploymentCondition.ToString();
			if (DeploymentFilter.GetConditionMapping(comboIncrementalModified.SelectedItem.ToString())
				== DeploymentFilter.DeploymentFilterCondition.InBetween) {
				datetimeIncrementalModifiedDateTime2.Visible = true;
			} else {
				datetimeIncrementalModifiedDateTime2.Visible = false;
			}
		}
		/// <summary>
		/// Minor-version support depends on major-version support. Turning major off also clears
		/// minor.
		/// </summary>
		private void checkBoxChangeLists_CheckedChanged(object sender, System.EventArgs e) {
			_options.ChangeListsToSupportMajorVersions = checkBoxChangeListsToSupportMajorVersions.Checked;
			Options.OptionChangeListToSupportMajorVersions = checkBoxChangeListsToSupportMajorVersions.Checked;
			// The minor box is enabled only when the major box is both enabled and checked.
			if (checkBoxChangeListsToSupportMajorVersions.Enabled && checkBoxChangeListsToSupportMajorVersions.Checked) {
				checkBoxChangeListsToSupportMinorVersions.Enabled = true;
			} else {
				checkBoxChangeListsToSupportMinorVersions.Enabled = false;
				// Clearing minor raises its handler, which writes false to both stores.
				checkBoxChangeListsToSupportMinorVersions.Checked = false;
			}
		}

		private void checkBoxChangeListsToSupportMinorVersions_CheckedChanged(object sender, System.EventArgs e) {
			_options.ChangeListsToSupportMinorVersions = checkBoxChangeListsToSupportMinorVersions.Checked;
			Options.OptionChangeListToSupportMinorVersions = checkBoxChangeListsToSupportMinorVersions.Checked;
		}

		private void checkBoxSupportAttachments_CheckedChanged(object sender, System.EventArgs e) {
			_options.SupportAttachments = checkBoxSupportAttachments.Checked;
			Options.OptionChangeListToSupportAttachements = checkBoxSupportAttachments.Checked;
		}

		private void checkBoxRequireApproval_CheckedChanged(object sender, System.EventArgs e) {
			_options.RequireContentApproval = checkBoxRequireApproval.Checked;
			Options.OptionChangeListToRequireContentApproval = checkBoxRequireApproval.Checked;
		}

		private void checkBoxMultiResponse_CheckedChanged(object sender, System.EventArgs e) {
			_options.AllowMultiResponse = checkBoxMultiResponse.Checked;
			Options.OptionChangeListToAllowMultiResponse = checkBoxMultiResponse.Checked;
		}

		private void checkBoxApprovedOnly_CheckedChanged(object sender, EventArgs e) {
			Options.OptionDeployApprovedVersionsOnly = checkBoxApprovedOnly.Checked;
			_options.DeployOnlyApprovedVersions = checkBoxApprovedOnly.Checked;
		}

		private void checkBoxMinorAsMajor_CheckedChanged(object sender, EventArgs e) {
			// The two minor-as-major checkboxes are mutually exclusive. Clearing the other box
			// raises its handler, which writes the same four values again.
			if (checkBoxMinorAsMajor.Checked) cbDeployLastMinorAsMajor.Checked = false;
			Options.OptionDeployMinorAsMajorVersions = checkBoxMinorAsMajor.Checked;
			Options.OptionDeployLastMinorAsMajorVersions = cbDeployLastMinorAsMajor.Checked;
			this._options.DeployLastMinorAsMajorVersion = cbDeployLastMinorAsMajor.Checked;
			_options.DeployMinorAsMajorVersions = checkBoxMinorAsMajor.Checked;
		}

		private void CheckBoxLastMinorAsMajor_CheckedChanged(object sender, EventArgs e) {
			// This mirrors checkBoxMinorAsMajor_CheckedChanged with the two boxes swapped.
			if (cbDeployLastMinorAsMajor.Checked) checkBoxMinorAsMajor.Checked = false;
			Options.OptionDeployMinorAsMajorVersions = checkBoxMinorAsMajor.Checked;
			Options.OptionDeployLastMinorAsMajorVersions = cbDeployLastMinorAsMajor.Checked;
			this._options.DeployLastMinorAsMajorVersion = cbDeployLastMinorAsMajor.Checked;
			_options.DeployMinorAsMajorVersions = checkBoxMinorAsMajor.Checked;
		}

		private void numericUDVersions_ValueChanged(object sender, EventArgs e) {
			// The spinner shows no decimal places, so the int cast is exact.
			Talnelio.Common.Options.OptionDeployNumVersions = (int)numericUDVersions.Value;
			_options.NumVersionsToDeploy = (int)numericUDVersions.Value;
		}

		private void numericMinorVersionFilter_ValueChanged(object sender, EventArgs e) {
			// The minor value has no zero-skipping rule, so it is stored as it is.
			SetMajorMinorNumericValue();
		}

		private void numericMajorVersionFilter_ValueChanged(object sender, EventArgs e) {
			// Zero is skipped on the major spinner. Going up from -1 lands on 1, and going down
			// from 1 lands on -1. UpButtonPressed tells which way the user was moving. Because of
			// this, 0 never reaches the stored "major;#minor" string from the spinner.
			if (numericUDDeployMajorVerNum.Value == decimal.Zero && sender is MajorVersionNumericDropDown) {
				// Setting Value re-enters this handler with a nonzero value, and that call stores
				// the string. The outer call then stores the same string again. A 0 typed before
				// any button press becomes -1, since UpButtonPressed starts false.
				numericUDDeployMajorVerNum.Value = ((sender as MajorVersionNumericDropDown).UpButtonPressed ? 1 : -1);
			}
			SetMajorMinorNumericValue();
		}

		private void SetMajorMinorNumericValue() {
			// Stored as "major;#minor", for example "-1;#2". The constructor parses this form.
			string val = string.Format("{0};#{1}", numericUDDeployMajorVerNum.Value, numericUDDeployMinorVerNum.Value);
			Talnelio.Common.Options.OptionDeployNumMajorAndMinorVersions = val;
			_options.NumOfMajorMinorVersionToDeploy = val;
		}

		private void checkBoxUseExistingContainers_CheckedChanged(object sender, EventArgs e) {
			// Only the shared options are written. The constructor forces this false for targets
			// that are neither document libraries nor folders.
			Talnelio.Common.Options.OptionDeployUseExistingContainers = checkBoxUseExistingContainers.Checked;
		}

		/// <summary>
		/// Both dates are stored on every change, even the second date when it is hidden.
		/// </summary>
		private void datetimeIncrementalModifiedDateTime_ValueChanged(object sender, EventArgs e) {
			// The text is written with DateTime.ToString() in the current culture. The constructor
			// reads it back with DateTime.TryParse.
			Talnelio.Common.Options.OptionDeployVersionModifiedDateTime1 = datetimeIncrementalModifiedDateTime1.Value.ToString();
			Talnelio.Common.Options.OptionDeployVersionModifiedDateTime2 = datetimeIncrementalModifiedDateTime2.Value.ToString();
			this._options.IncrementalDeploymentDateTime1 = datetimeIncrementalModifiedDateTime1.Value.ToString();
			this._options.IncrementalDeploymentDateTime2 = datetimeIncrementalModifiedDateTime2.Value.ToString();
		}

		private void numericUDVersions_Validating(object sender, CancelEventArgs e) {
		}

		private void comboBoxFormTemplateOptions_SelectedIndexChanged(object sender, EventArgs e) {
			// The two enums are matched by numeric value, so InfoPathTemplateHandling and
			// HandleInfoPathTemplates must keep the same values for each level.
			Talnelio.Common.Options.OptionInfoPathTemplateDeployLevel =
				(HandleInfoPathTemplates)((InfoPathTemplateHandling)(comboBoxFormTemplateOptions.SelectedItem ?? comboBoxFormTemplateOptions.SelectedItem));
		}

		private void comboBoxProperties_SelectedIndexChanged(object sender, EventArgs e) {
			SetComboBoxSelectedProperty();
		}

		/// <summary>
		/// Requires a selected entry when the combo is enabled. The stored name is that of the
		/// first property in the entry's list.
		/// </summary>
		private void SetComboBoxSelectedProperty() {
			if (comboBoxProperties.Enabled) {
				// The selected text must be a key of _displayNameToProperty.
				// FillComboBoxProperties adds both from the same entries, so every combo item is a
				// key.
				List<InfoItemProperty> propList = _displayNameToProperty[comboBoxProperties.SelectedItem.ToString()];
				_options.FolderHierarchyProperty = propList;
				// On the next build, FillComboBoxProperties matches this name, without regard to
				// case, to reselect the entry.
				Talnelio.Common.Options.OptionFolderHierarchyPropertyName = propList[0].Name;
			}
		}

		/// <summary>
		/// Turning hierarchy creation off clears the chosen property in both stores.
		/// </summary>
		private void checkBoxFolderHierarchy_CheckedChanged(object sender, EventArgs e) {
			// The combo is enabled before SetComboBoxSelectedProperty runs, since that method
			// writes nothing while the combo is disabled.
			comboBoxProperties.Enabled = checkBoxFolderHierarchy.Checked;
			if (!comboBoxProperties.Enabled) {
				_options.FolderHierarchyProperty = null;
				Talnelio.Common.Options.OptionFolderHierarchyPropertyName = string.Empty;
			} else {
				SetComboBoxSelectedProperty();
			}
		}
		#endregion

		private void chkbxRetryPackageRetry_CheckedChanged(object sender, EventArgs e) {
			// The constructor clears this option and the box on every build, so a checked state
			// lasts only for the current wizard run.
			Talnelio.Common.Options.OptionPakageReMigration = chkbxRetryPackageRetry.Checked;
		}
		/// <summary>
		/// Remembers whether the last step was up or down, so the change handler can jump over zero
		/// in the same direction.
		/// </summary>
		private class MajorVersionNumericDropDown : NumericUpDown {
			/// <summary>
			/// Starts false, so until a button is pressed, zero is skipped downward.
			/// </summary>
			public bool UpButtonPressed = false;
			/// <summary>
			/// The flag is set before base.UpButton changes Value, so the ValueChanged handler
			/// raised inside that call already sees the direction.
			/// </summary>
			public override void UpButton() {
				this.UpButtonPressed = true;
				base.UpButton();
			}
			public override void DownButton() {
				this.UpButtonPressed = false;
				base.DownButton();
			}
		}

		/// <summary>
		/// Writes the WebParts choice to both the shared options and the panel's own options.
		/// </summary>
		private void checkBoxDeployWebParts_CheckedChanged(object sender, EventArgs e) {
			Talnelio.Common.Options.OptionDeployWebParts = checkBoxDeployWebParts.Checked;
			this._options.DeployWebParts = checkBoxDeployWebParts.Checked;
		}
	}

}
