/*
 * Shows the security options of Talnelio.Common.Options as check boxes, a radio group and a combo
 * box, and copies values between them and the options. The constructor builds the controls and
 * then loads them through ReadSettings. SaveSettings writes every control back to the static
 * options. ResetSettings puts the controls at built-in defaults without touching the options. The
 * only shared state is those static option properties, so a value changed elsewhere shows here
 * only on the next ReadSettings, and an edit here reaches the options only after SaveSettings.
 */
namespace Talnelio.DE2.OptionPanels
{
	/// <summary>
	/// Options page for security mapping and permission settings. Each control maps one-to-one to
	/// an Talnelio.Common.Options value; ReadSettings, SaveSettings and ResetSettings must list the
	/// same set, so add any new option to all three.
	/// </summary>
	public class SecurityPanel : System.Windows.Forms.UserControl, IOptionPanel
	{
		/// <summary>
		/// Created at the start of InitializeComponent and null before it. toolTip1 is registered
		/// with it, and Dispose releases it only when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox checkBoxShowWarningUnmappedRoles;
		private System.Windows.Forms.CheckBox checkBoxAutoMapUnmappedGroups;
		private System.Windows.Forms.CheckBox checkBoxAddSiteNameToGroups;
		private System.Windows.Forms.CheckBox checkBoxBreakSecurityInheritanceForEmptyACLS;
		private System.Windows.Forms.CheckBox checkBoxFixInvalidACLEntries;
		private System.Windows.Forms.CheckBox checkBoxIgnoreInvalidUserTypeValues;
		private System.Windows.Forms.CheckBox checkBoxPrioritizeGroups;
		private System.Windows.Forms.CheckBox checkBoxOptimizeSecurity;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// Set to DropDownList, so the user can pick only one of the two designer items and cannot
		/// type text. The text of the chosen item is the stored option string.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxSecurityDeploymentLogic;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox checkBoxFlatGroupMembers;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Together with the next two radios this sits in groupBox1. Each radio maps to one
		/// ShowMappingDialogs value, and this one also catches any stored value that the other two
		/// do not match.
		/// </summary>
		private System.Windows.Forms.RadioButton radioButtonSecurityShowDialogDefaultUnmapped;
		private System.Windows.Forms.RadioButton radioButtonSecurityShowDialogAnyUnmapped;
		private System.Windows.Forms.RadioButton radioButtonSecurityShowDialogAlways;
		private System.Windows.Forms.CheckBox checkBoxBreakInheritanceforRootDeployment;
		private System.Windows.Forms.CheckBox checkBoxSecurityAutoMapping;

		public SecurityPanel()
		{
			InitializeComponent();

			// Must run after InitializeComponent, because the controls it fills do not exist
			// before that call.
			ReadSettings();
		}

		/// <summary>
		/// Overwrites every control from the current option values, so calling it again discards
		/// any edits that were not saved.
		/// </summary>
		public void ReadSettings()
		{
			// Setting a radio's Checked to true clears its siblings in groupBox1, so only the
			// radio matching this value stays checked.
			var showMappingDialogs = Talnelio.Common.Options.OptionSecurityShowMappingDialogs;
			// Any value other than Always or ShowWhenAnyNotMapped, including new enum members,
			// falls through to the default-unmapped radio.
			if (showMappingDialogs == Talnelio.Common.ShowMappingDialogs.Always)
                radioButtonSecurityShowDialogAlways.Checked = true;
            else if (showMappingDialogs == Talnelio.Common.ShowMappingDialogs.AnyUnmapped)
                radioButtonSecurityShowDialogAnyUnmapped.Checked = true;
            else
                radioButtonSecurityShowDialogDefaultUnmapped.Checked = true;

			

			checkBoxAddSiteNameToGroups.Checked = Talnelio.Common.Options.OptionAddSiteNameToGroups;
			checkBoxAutoMapUnmappedGroups.Checked = Talnelio.Common.Options.OptionAutoMapUnmappedGroups;
			checkBoxShowWarningUnmappedRoles.Checked = Talnelio.Common.Options.OptionShowWarningUnmappedRoles;
			checkBoxBreakSecurityInheritanceForEmptyACLS.Checked = Talnelio.Common.Options.OptionBreakSecurityInheritanceForEmptyACLS;
			// The control is named for breaking inheritance, but it holds
			// OptionUseUniquePermissionForRootItem. Keep this pairing in step with line 75.
			checkBoxBreakInheritanceforRootDeployment.Checked = Talnelio.Common.Options.OptionUseUniquePermissionForRootItem;
			checkBoxFixInvalidACLEntries.Checked = Talnelio.Common.Options.OptionFixInvalidACLEntries;
			checkBoxIgnoreInvalidUserTypeValues.Checked = Talnelio.Common.Options.OptionIgnoreInvalidUserTypeValues;
			checkBoxPrioritizeGroups.Checked = Talnelio.Common.Options.OptionPrioritizeGroups;
			checkBoxOptimizeSecurity.Checked = Talnelio.Common.Options.OptionOptimizeSecurity;
			// The stored string must match an item's text exactly. If it matches neither item,
			// IndexOf returns -1, the combo shows no selection, and a later SaveSettings writes
			// null back.
			comboBoxSecurityDeploymentLogic.SelectedIndex = comboBoxSecurityDeploymentLogic.Items.IndexOf(Talnelio.Common.Options.OptionSecurityDeploymentLogic);
			checkBoxFlatGroupMembers.Checked = Talnelio.Common.Options.OptionFlatGroupMembers;
			checkBoxSecurityAutoMapping.Checked = Talnelio.Common.Options.OptionSecurityAutoMapping;

		}

		/// <summary>
		/// Writes each control back to its option, one assignment per control, in the same order
		/// that ReadSettings and ResetSettings use.
		/// </summary>
		public bool SaveSettings()
		{
			// The three radios share groupBox1, so at most one is checked. Always wins over
			// AnyUnmapped, and when neither is checked the result is ShowWhenDefaultNotMapped.
			var showMappingDialogs = radioButtonSecurityShowDialogAlways.Checked ? Talnelio.Common.ShowMappingDialogs.Always : radioButtonSecurityShowDialogAnyUnmapped.Checked ? Talnelio.Common.ShowMappingDialogs.AnyUnmapped : Talnelio.Common.ShowMappingDialogs.DefaultUnmapped;
			// For example, with Always unchecked and the middle radio checked, showMappingDialogs
			// is AnyUnmapped, and that is the value stored.
			Talnelio.Common.Options.OptionSecurityShowMappingDialogs = showMappingDialogs;
			Talnelio.Common.Options.OptionAddSiteNameToGroups = checkBoxAddSiteNameToGroups.Checked;
			Talnelio.Common.Options.OptionAutoMapUnmappedGroups = checkBoxAutoMapUnmappedGroups.Checked;
			Talnelio.Common.Options.OptionShowWarningUnmappedRoles = checkBoxShowWarningUnmappedRoles.Checked;
			Talnelio.Common.Options.OptionBreakSecurityInheritanceForEmptyACLS = checkBoxBreakSecurityInheritanceForEmptyACLS.Checked;
			Talnelio.Common.Options.OptionUseUniquePermissionForRootItem = checkBoxBreakInheritanceforRootDeployment.Checked;
			Talnelio.Common.Options.OptionFixInvalidACLEntries = checkBoxFixInvalidACLEntries.Checked;
			Talnelio.Common.Options.OptionIgnoreInvalidUserTypeValues = checkBoxIgnoreInvalidUserTypeValues.Checked;
			Talnelio.Common.Options.OptionPrioritizeGroups = checkBoxPrioritizeGroups.Checked;
			Talnelio.Common.Options.OptionOptimizeSecurity = checkBoxOptimizeSecurity.Checked;
			// SelectedItem is null when nothing is selected, so a stored value the combo could not
			// match is saved as null rather than kept.
			Talnelio.Common.Options.OptionSecurityDeploymentLogic = (string)comboBoxSecurityDeploymentLogic.SelectedItem;
			Talnelio.Common.Options.OptionFlatGroupMembers = checkBoxFlatGroupMembers.Checked;
			// This is the last of the writes, so all thirteen options are assigned before the
			// method returns.
			Talnelio.Common.Options.OptionSecurityAutoMapping = checkBoxSecurityAutoMapping.Checked;


			// No validation is done, so saving never fails.
			return true;
		}

		/// <summary>
		/// Restores these defaults: mapping dialogs when any value is unmapped, site name added to
		/// groups, inheritance broken for empty ACLs, prioritized groups, optimized security and
		/// auto mapping all on, with every other check box off. The defaults are fixed here and are
		/// not read from Options.
		/// </summary>
		public void ResetSettings()
		{
			// Reset changes only the controls. Options stay unchanged until SaveSettings runs.
			radioButtonSecurityShowDialogAnyUnmapped.Checked = true;
			checkBoxAddSiteNameToGroups.Checked = true;
			checkBoxAutoMapUnmappedGroups.Checked = false;
			checkBoxShowWarningUnmappedRoles.Checked = false;
			checkBoxBreakSecurityInheritanceForEmptyACLS.Checked = true;
			// This box holds OptionUseUniquePermissionForRootItem, so after a save this default
			// leaves that option false.
			checkBoxBreakInheritanceforRootDeployment.Checked = false;
			checkBoxFixInvalidACLEntries.Checked = false;
			checkBoxIgnoreInvalidUserTypeValues.Checked = false;
			checkBoxPrioritizeGroups.Checked = true;
			checkBoxOptimizeSecurity.Checked = true;
			// Index 0 is "Empty ACL for broken inheritance". Reordering the designer items changes
			// this default.
			comboBoxSecurityDeploymentLogic.SelectedIndex = 0;
			checkBoxFlatGroupMembers.Checked = false;
			checkBoxSecurityAutoMapping.Checked = true;
		}

		/// <summary>
		/// Only a call with disposing true releases the component container. A call with false, as
		/// from finalization, skips it and goes straight to the base.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns toolTip1, so disposing it releases the tooltips.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// Runs in both cases so the base UserControl frees its own resources after the
			// components.
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Talnelio.DE2.OptionPanels.SecurityPanel));
			this.checkBoxShowWarningUnmappedRoles = new System.Windows.Forms.CheckBox();
			this.checkBoxAutoMapUnmappedGroups = new System.Windows.Forms.CheckBox();
			this.checkBoxAddSiteNameToGroups = new System.Windows.Forms.CheckBox();
			this.checkBoxBreakSecurityInheritanceForEmptyACLS = new System.Windows.Forms.CheckBox();
			this.checkBoxFixInvalidACLEntries = new System.Windows.Forms.CheckBox();
			this.checkBoxIgnoreInvalidUserTypeValues = new System.Windows.Forms.CheckBox();
			this.checkBoxPrioritizeGroups = new System.Windows.Forms.CheckBox();
			this.checkBoxOptimizeSecurity = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.comboBoxSecurityDeploymentLogic = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.checkBoxFlatGroupMembers = new System.Windows.Forms.CheckBox();
			this.radioButtonSecurityShowDialogDefaultUnmapped = new System.Windows.Forms.RadioButton();
			this.radioButtonSecurityShowDialogAnyUnmapped = new System.Windows.Forms.RadioButton();
			this.radioButtonSecurityShowDialogAlways = new System.Windows.Forms.RadioButton();
			this.label15 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBoxBreakInheritanceforRootDeployment = new System.Windows.Forms.CheckBox();
			this.checkBoxSecurityAutoMapping = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// checkBoxShowWarningUnmappedRoles
			// 
			this.checkBoxShowWarningUnmappedRoles.AutoSize = true;
			this.checkBoxShowWarningUnmappedRoles.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBoxShowWarningUnmappedRoles.Location = new System.Drawing.Point(19, 141);
			this.checkBoxShowWarningUnmappedRoles.Name = "checkBoxShowWarningUnmappedRoles";
			this.checkBoxShowWarningUnmappedRoles.Size = new System.Drawing.Size(244, 17);
			this.checkBoxShowWarningUnmappedRoles.TabIndex = 8;
			this.checkBoxShowWarningUnmappedRoles.Text = "Show warning if there are any unmapped roles";
			this.toolTip1.SetToolTip(this.checkBoxShowWarningUnmappedRoles, "Select this option to display warnings if there are any unmapped roles. ");
			this.checkBoxShowWarningUnmappedRoles.UseVisualStyleBackColor = true;
			// 
			// checkBoxAutoMapUnmappedGroups
			// 
			this.checkBoxAutoMapUnmappedGroups.AutoSize = true;
			this.checkBoxAutoMapUnmappedGroups.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBoxAutoMapUnmappedGroups.Location = new System.Drawing.Point(19, 120);
			this.checkBoxAutoMapUnmappedGroups.Name = "checkBoxAutoMapUnmappedGroups";
			this.checkBoxAutoMapUnmappedGroups.Size = new System.Drawing.Size(248, 17);
			this.checkBoxAutoMapUnmappedGroups.TabIndex = 7;
			this.checkBoxAutoMapUnmappedGroups.Text = "Map \"unmapped\" groups to create new groups";
			this.toolTip1.SetToolTip(this.checkBoxAutoMapUnmappedGroups, "Select this option to map “unmapped” group to create new group.");
			this.checkBoxAutoMapUnmappedGroups.UseVisualStyleBackColor = true;
			// 
			// checkBoxAddSiteNameToGroups
			// 
			this.checkBoxAddSiteNameToGroups.AutoSize = true;
			this.checkBoxAddSiteNameToGroups.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBoxAddSiteNameToGroups.Location = new System.Drawing.Point(19, 99);
			this.checkBoxAddSiteNameToGroups.Name = "checkBoxAddSiteNameToGroups";
			this.checkBoxAddSiteNameToGroups.Size = new System.Drawing.Size(342, 17);
			this.checkBoxAddSiteNameToGroups.TabIndex = 6;
			this.checkBoxAddSiteNameToGroups.Text = "Add site's name to groups created as part of a deployment process.";
			this.toolTip1.SetToolTip(this.checkBoxAddSiteNameToGroups, "Select this option to add site’s name to group as a part of a deployment process " +
        ".");
			this.checkBoxAddSiteNameToGroups.UseVisualStyleBackColor = true;
			// 
			// checkBoxBreakSecurityInheritanceForEmptyACLS
			// 
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.AutoSize = true;
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.Location = new System.Drawing.Point(19, 206);
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.Name = "checkBoxBreakSecurityInheritanceForEmptyACLS";
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.Size = new System.Drawing.Size(222, 17);
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.TabIndex = 11;
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.Text = "Break security inheritance for empty ACLs";
			this.toolTip1.SetToolTip(this.checkBoxBreakSecurityInheritanceForEmptyACLS, "Check this to break inheritance even when created ACL will be empty.");
			this.checkBoxBreakSecurityInheritanceForEmptyACLS.UseVisualStyleBackColor = true;
			// 
			// checkBoxBreakInheritanceforRootDeployment
			// 
			this.checkBoxBreakInheritanceforRootDeployment.Location = new System.Drawing.Point(19, 225);
			this.checkBoxBreakInheritanceforRootDeployment.Name = "checkBoxBreakInheritanceforRootDeployment";
			this.checkBoxBreakInheritanceforRootDeployment.Size = new System.Drawing.Size(342, 17);
			this.checkBoxBreakInheritanceforRootDeployment.TabIndex = 12;
			this.checkBoxBreakInheritanceforRootDeployment.Text = "Use unique permission for root level of each deployed hierarchy";
			this.toolTip1.SetToolTip(this.checkBoxBreakInheritanceforRootDeployment, "Check this to use unique permission for the root level of each deployed hierarchy" +
        " in case the root item has inherited permission. \r\nIf unchecked the root level i" +
        "n deployed hierarchy will inherit the permission of the container where it is de" +
        "ployed.");
			this.checkBoxBreakInheritanceforRootDeployment.UseVisualStyleBackColor = true;
			// 
			// checkBoxFixInvalidACLEntries
			// 
			this.checkBoxFixInvalidACLEntries.AutoSize = true;
			this.checkBoxFixInvalidACLEntries.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBoxFixInvalidACLEntries.Location = new System.Drawing.Point(19, 247);
			this.checkBoxFixInvalidACLEntries.Name = "checkBoxFixInvalidACLEntries";
			this.checkBoxFixInvalidACLEntries.Size = new System.Drawing.Size(129, 17);
			this.checkBoxFixInvalidACLEntries.TabIndex = 13;
			this.checkBoxFixInvalidACLEntries.Text = "Fix invalid ACL entries";
			this.toolTip1.SetToolTip(this.checkBoxFixInvalidACLEntries, "Check this to automatically fix ACLs by removing entries of invalid entities.");
			this.checkBoxFixInvalidACLEntries.UseVisualStyleBackColor = true;
			// 
			// checkBoxIgnoreInvalidUserTypeValues
			// 
			this.checkBoxIgnoreInvalidUserTypeValues.AutoSize = true;
			this.checkBoxIgnoreInvalidUserTypeValues.Location = new System.Drawing.Point(19, 269);
			this.checkBoxIgnoreInvalidUserTypeValues.Name = "checkBoxIgnoreInvalidUserTypeValues";
			this.checkBoxIgnoreInvalidUserTypeValues.Size = new System.Drawing.Size(169, 17);
			this.checkBoxIgnoreInvalidUserTypeValues.TabIndex = 14;
			this.checkBoxIgnoreInvalidUserTypeValues.Text = "Ignore invalid user type values";
			this.toolTip1.SetToolTip(this.checkBoxIgnoreInvalidUserTypeValues, resources.GetString("checkBoxIgnoreInvalidUserTypeValues.ToolTip"));
			this.checkBoxIgnoreInvalidUserTypeValues.UseVisualStyleBackColor = true;
			// 
			// checkBoxPrioritizeGroups
			// 
			this.checkBoxPrioritizeGroups.AutoSize = true;
			this.checkBoxPrioritizeGroups.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBoxPrioritizeGroups.Location = new System.Drawing.Point(19, 290);
			this.checkBoxPrioritizeGroups.Name = "checkBoxPrioritizeGroups";
			this.checkBoxPrioritizeGroups.Size = new System.Drawing.Size(100, 17);
			this.checkBoxPrioritizeGroups.TabIndex = 15;
			this.checkBoxPrioritizeGroups.Text = "Prioritize groups";
			this.toolTip1.SetToolTip(this.checkBoxPrioritizeGroups, "Check this to instruct Deployer not to assign permissions to an entity if it rece" +
        "ives similar permissions\r\n by being a member of a group that already has permis" +
        "sions on that item.\r\n");
			this.checkBoxPrioritizeGroups.UseVisualStyleBackColor = true;
			// 
			// checkBoxOptimizeSecurity
			// 
			this.checkBoxOptimizeSecurity.AutoSize = true;
			this.checkBoxOptimizeSecurity.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBoxOptimizeSecurity.Location = new System.Drawing.Point(19, 312);
			this.checkBoxOptimizeSecurity.Name = "checkBoxOptimizeSecurity";
			this.checkBoxOptimizeSecurity.Size = new System.Drawing.Size(105, 17);
			this.checkBoxOptimizeSecurity.TabIndex = 16;
			this.checkBoxOptimizeSecurity.Text = "Optimize security";
			this.toolTip1.SetToolTip(this.checkBoxOptimizeSecurity, "Check this to instruct Deployer that when loading a TDX, an item will inherit per" +
        "missions\r\n if it\'s ACL is same as it\'s parent\'s ACL.");
			this.checkBoxOptimizeSecurity.UseVisualStyleBackColor = true;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(7, 373);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(130, 13);
			this.label5.TabIndex = 18;
			this.label5.Text = "Security deployment logic:";
			this.toolTip1.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
			// 
			// comboBoxSecurityDeploymentLogic
			// 
			this.comboBoxSecurityDeploymentLogic.DisplayMember = "Empty ACL for broken inheritance";
			this.comboBoxSecurityDeploymentLogic.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSecurityDeploymentLogic.FormattingEnabled = true;
			this.comboBoxSecurityDeploymentLogic.Items.AddRange(new object[] {
            "Empty ACL for broken inheritance",
            "Copy of target parent ACL for broken inheritance"});
			this.comboBoxSecurityDeploymentLogic.Location = new System.Drawing.Point(147, 370);
			this.comboBoxSecurityDeploymentLogic.Name = "comboBoxSecurityDeploymentLogic";
			this.comboBoxSecurityDeploymentLogic.Size = new System.Drawing.Size(255, 21);
			this.comboBoxSecurityDeploymentLogic.TabIndex = 19;
			this.toolTip1.SetToolTip(this.comboBoxSecurityDeploymentLogic, "Set this value to Copy of Parent ACL for broken inheritance if break in security " +
        "inheritance should result in items to have a copy of parent ACL, otherwise, inhe" +
        "ritance break will result in blank ACL.");
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(4, 186);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(138, 13);
			this.label6.TabIndex = 9;
			this.label6.Text = "Advanced Security Settings";
			// 
			// label7
			// 
			this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label7.Location = new System.Drawing.Point(145, 193);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(264, 2);
			this.label7.TabIndex = 10;
			// 
			// checkBoxFlatGroupMembers
			// 
			this.checkBoxFlatGroupMembers.AutoSize = true;
			this.checkBoxFlatGroupMembers.Location = new System.Drawing.Point(19, 335);
			this.checkBoxFlatGroupMembers.Name = "checkBoxFlatGroupMembers";
			this.checkBoxFlatGroupMembers.Size = new System.Drawing.Size(118, 17);
			this.checkBoxFlatGroupMembers.TabIndex = 17;
			this.checkBoxFlatGroupMembers.Text = "Flat group members";
			this.toolTip1.SetToolTip(this.checkBoxFlatGroupMembers, "Set this flag to ‘True’ to specify members of subgroups (groups that are members o" +
        "f a group)\r\n should be moved \'up\' to the containing group.");
			this.checkBoxFlatGroupMembers.UseVisualStyleBackColor = true;
			// 
			// radioButtonSecurityShowDialogDefaultUnmapped
			// 
			this.radioButtonSecurityShowDialogDefaultUnmapped.AutoSize = true;
			this.radioButtonSecurityShowDialogDefaultUnmapped.Location = new System.Drawing.Point(16, 60);
			this.radioButtonSecurityShowDialogDefaultUnmapped.Name = "radioButtonSecurityShowDialogDefaultUnmapped";
			this.radioButtonSecurityShowDialogDefaultUnmapped.Size = new System.Drawing.Size(226, 17);
			this.radioButtonSecurityShowDialogDefaultUnmapped.TabIndex = 8;
			this.radioButtonSecurityShowDialogDefaultUnmapped.Text = "Only when the default value is not mapped";
			this.toolTip1.SetToolTip(this.radioButtonSecurityShowDialogDefaultUnmapped, "Display Value Mapping steps only if the default source value is not mapped ");
			// 
			// radioButtonSecurityShowDialogAnyUnmapped
			// 
			this.radioButtonSecurityShowDialogAnyUnmapped.AutoSize = true;
			this.radioButtonSecurityShowDialogAnyUnmapped.Location = new System.Drawing.Point(16, 38);
			this.radioButtonSecurityShowDialogAnyUnmapped.Name = "radioButtonSecurityShowDialogAnyUnmapped";
			this.radioButtonSecurityShowDialogAnyUnmapped.Size = new System.Drawing.Size(186, 17);
			this.radioButtonSecurityShowDialogAnyUnmapped.TabIndex = 7;
			this.radioButtonSecurityShowDialogAnyUnmapped.Text = "When there are unmapped values";
			this.toolTip1.SetToolTip(this.radioButtonSecurityShowDialogAnyUnmapped, "Display Value Mapping steps only if some of the source values are not mapped ");
			// 
			// radioButtonSecurityShowDialogAlways
			// 
			this.radioButtonSecurityShowDialogAlways.AutoSize = true;
			this.radioButtonSecurityShowDialogAlways.Location = new System.Drawing.Point(16, 17);
			this.radioButtonSecurityShowDialogAlways.Name = "radioButtonSecurityShowDialogAlways";
			this.radioButtonSecurityShowDialogAlways.Size = new System.Drawing.Size(58, 17);
			this.radioButtonSecurityShowDialogAlways.TabIndex = 6;
			this.radioButtonSecurityShowDialogAlways.Text = "Always";
			this.toolTip1.SetToolTip(this.radioButtonSecurityShowDialogAlways, "Always display Value Mapping steps. ");
			// 
			// label15
			// 
			this.label15.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label15.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label15.Location = new System.Drawing.Point(2, 362);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(405, 2);
			this.label15.TabIndex = 16;
			this.label15.Text = "Infopath Form Templates Deployment Level:";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label3.Location = new System.Drawing.Point(4, 90);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(408, 2);
			this.label3.TabIndex = 5;
			this.label3.Text = "Infopath Form Templates Deployment Level:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButtonSecurityShowDialogDefaultUnmapped);
			this.groupBox1.Controls.Add(this.radioButtonSecurityShowDialogAnyUnmapped);
			this.groupBox1.Controls.Add(this.radioButtonSecurityShowDialogAlways);
			this.groupBox1.Location = new System.Drawing.Point(3, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(452, 83);
			this.groupBox1.TabIndex = 22;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "S&how Security Mapping Dialogs";
			// 
			// checkBoxSecurityAutoMapping
			// 
			this.checkBoxSecurityAutoMapping.AutoSize = true;
			this.checkBoxSecurityAutoMapping.Location = new System.Drawing.Point(19, 162);
			this.checkBoxSecurityAutoMapping.Name = "checkBoxSecurityAutoMapping";
			this.checkBoxSecurityAutoMapping.Size = new System.Drawing.Size(113, 17);
			this.checkBoxSecurityAutoMapping.TabIndex = 23;
			this.checkBoxSecurityAutoMapping.Text = "Auto Map Security";
			this.checkBoxSecurityAutoMapping.UseVisualStyleBackColor = true;
			this.toolTip1.SetToolTip(this.checkBoxSecurityAutoMapping, "Unchecking this will disable automatic mapping of Users and Groups based on sugge" +
        "stors. \r\nHowever, the manual Suggest button is still available in the mapping p" +
        "anel. ");
			// 
			// SecurityPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBoxSecurityAutoMapping);
			this.Controls.Add(this.checkBoxBreakInheritanceforRootDeployment);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.checkBoxFlatGroupMembers);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label15);
			this.Controls.Add(this.comboBoxSecurityDeploymentLogic);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.checkBoxOptimizeSecurity);
			this.Controls.Add(this.checkBoxPrioritizeGroups);
			this.Controls.Add(this.checkBoxIgnoreInvalidUserTypeValues);
			this.Controls.Add(this.checkBoxFixInvalidACLEntries);
			this.Controls.Add(this.checkBoxBreakSecurityInheritanceForEmptyACLS);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.checkBoxShowWarningUnmappedRoles);
			this.Controls.Add(this.checkBoxAutoMapUnmappedGroups);
			this.Controls.Add(this.checkBoxAddSiteNameToGroups);
			this.Name = "SecurityPanel";
			this.Size = new System.Drawing.Size(409, 395);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
