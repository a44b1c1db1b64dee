/*
 * Lays out the editor panel for user-type properties: whether more than one user may be picked,
 * and whether only people or also groups may be picked. The constructor records the property type,
 * builds the controls, then sets the radio buttons from the existing property or, when there is
 * none, from the type. UpdateProperty copies the two radio choices back into a property. The
 * PropType setter and ReplacePropertyType keep the multiple-selection buttons in step with the
 * User / UserMulti type.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Summary description for EditPropertyPanelUsers.
	/// </summary>
	public class EditPropertyPanelUsers : EditPropertyPanel
	{
		private GroupBox groupBoxUsers;

		private GroupBox groupBoxSelectionMode;
		private RadioButton radioButtonPeopleAndGroups;
		private RadioButton radioButtonPeopleOnly;
		private GroupBox groupBoxChooseFrom;
		private ComboBox comboBox1;
		private RadioButton radioButtonSharePointGroup;
		private RadioButton radioButtonAllUsers;
		private GroupBox groupBoxAllowMultipleSelection;
		private RadioButton radioButtonNo;
		private RadioButton radioButtonYes;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Current type; changed only through PropType so the Yes/No buttons follow it.
		/// </summary>
		private PropertyType _propType;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="infoStore">The Info Store</param>
		/// <param name="propertyType">Property Type</param>
		/// <param name="property">Info Item Property</param>
		public EditPropertyPanelUsers(InfoStore infoStore, PropertyType propertyType, InfoItemProperty property)
			: 
			base(infoStore, propertyType, property)
		{
			// Stored before the controls exist because UpdateUsersDisplay reads it right after
			// InitializeComponent.
			_propType = propertyType;
			InitializeComponent();
			UpdateUsersDisplay();
		}

		/// <summary>
		/// Displays the user selection options and enables or disables the selection groups
		/// </summary>
		private void UpdateUsersDisplay()
		{

			// Yes/no multiple selection selection
			if (_property == null)
			{
				// With no property yet, the type decides: UserMulti checks Yes, any other type
				// checks No.
				if (_propType == PropertyType.UserMulti)
				{
					radioButtonYes.Checked = true;
				}
				else
				{
					radioButtonNo.Checked = true;
				}
			}
			else
			{
				if (_property.AllowMultipleValues)
				{
					radioButtonYes.Checked = true;
				}
				else
				{
					radioButtonNo.Checked = true;
				}
			}
			// Hide the choose-from options.
			groupBoxChooseFrom.Visible = false;

			// People only / People and groups Selection.
			if (_property != null)
			{
				// This reads the group's Enabled state from before this method sets it further
				// down, not the value computed here.
				if (groupBoxSelectionMode.Enabled)
				{
					if (_property.IsUsersOnlyProperty)
					{
						radioButtonPeopleOnly.Checked = true;
					}
					else
					{
						radioButtonPeopleAndGroups.Checked = true;
					}
				}
				else
				{
					radioButtonPeopleOnly.Checked = true;
				}

				if (groupBoxChooseFrom.Enabled)
				{
					radioButtonAllUsers.Checked = true;
				}
				else
				{
					radioButtonAllUsers.Checked = true;
				}
			}
			else
			{
				radioButtonPeopleOnly.Checked = true;
				radioButtonAllUsers.Checked = true;
			}

			// False when there is no property, so a new property is editable unless the store
			// disallows multi-user properties.
			bool readOnly = _property != null && _property.IsReadOnly;
			bool allowMultiUsers = _infoStore.AllowMultiUserProperties;

			// Example: store allows multi-user properties and the property is not read-only, so
			// both groups are enabled; if either condition fails, both are disabled.
			groupBoxSelectionMode.Enabled = allowMultiUsers && !readOnly;
			// Disable the selection parts.
			groupBoxChooseFrom.Enabled = false;
			groupBoxAllowMultipleSelection.Enabled = allowMultiUsers && !readOnly;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBoxUsers = new System.Windows.Forms.GroupBox();
			this.groupBoxChooseFrom = new System.Windows.Forms.GroupBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.radioButtonSharePointGroup = new System.Windows.Forms.RadioButton();
			this.radioButtonAllUsers = new System.Windows.Forms.RadioButton();
			this.groupBoxSelectionMode = new System.Windows.Forms.GroupBox();
			this.radioButtonPeopleAndGroups = new System.Windows.Forms.RadioButton();
			this.radioButtonPeopleOnly = new System.Windows.Forms.RadioButton();
			this.groupBoxAllowMultipleSelection = new System.Windows.Forms.GroupBox();
			this.radioButtonNo = new System.Windows.Forms.RadioButton();
			this.radioButtonYes = new System.Windows.Forms.RadioButton();
			this.groupBoxUsers.SuspendLayout();
			this.groupBoxChooseFrom.SuspendLayout();
			this.groupBoxSelectionMode.SuspendLayout();
			this.groupBoxAllowMultipleSelection.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxUsers
			// 
			this.groupBoxUsers.Controls.Add(this.groupBoxAllowMultipleSelection);
			this.groupBoxUsers.Controls.Add(this.groupBoxChooseFrom);
			this.groupBoxUsers.Controls.Add(this.groupBoxSelectionMode);
			this.groupBoxUsers.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxUsers.Location = new System.Drawing.Point(1, 0);
			this.groupBoxUsers.Name = "groupBoxUsers";
			this.groupBoxUsers.Size = new System.Drawing.Size(240, 192);
			this.groupBoxUsers.TabIndex = 121;
			this.groupBoxUsers.TabStop = false;
			this.groupBoxUsers.Text = "&Users:";
			// 
			// groupBoxChooseFrom
			// 
			this.groupBoxChooseFrom.Controls.Add(this.comboBox1);
			this.groupBoxChooseFrom.Controls.Add(this.radioButtonSharePointGroup);
			this.groupBoxChooseFrom.Controls.Add(this.radioButtonAllUsers);
			this.groupBoxChooseFrom.Location = new System.Drawing.Point(11, 117);
			this.groupBoxChooseFrom.Name = "groupBoxChooseFrom";
			this.groupBoxChooseFrom.Size = new System.Drawing.Size(216, 64);
			this.groupBoxChooseFrom.TabIndex = 172;
			this.groupBoxChooseFrom.TabStop = false;
			this.groupBoxChooseFrom.Text = "Choose from:";
			// 
			// comboBox1
			// 
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(122, 38);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(88, 21);
			this.comboBox1.TabIndex = 122;
			// 
			// radioButtonSharePointGroup
			// 
			this.radioButtonSharePointGroup.AutoSize = true;
			this.radioButtonSharePointGroup.Location = new System.Drawing.Point(6, 38);
			this.radioButtonSharePointGroup.Name = "radioButtonSharePointGroup";
			this.radioButtonSharePointGroup.Size = new System.Drawing.Size(110, 17);
			this.radioButtonSharePointGroup.TabIndex = 123;
			this.radioButtonSharePointGroup.TabStop = true;
			this.radioButtonSharePointGroup.Text = "SharePoint group:";
			this.radioButtonSharePointGroup.UseVisualStyleBackColor = true;
			// 
			// radioButtonAllUsers
			// 
			this.radioButtonAllUsers.AutoSize = true;
			this.radioButtonAllUsers.Location = new System.Drawing.Point(6, 15);
			this.radioButtonAllUsers.Name = "radioButtonAllUsers";
			this.radioButtonAllUsers.Size = new System.Drawing.Size(64, 17);
			this.radioButtonAllUsers.TabIndex = 122;
			this.radioButtonAllUsers.TabStop = true;
			this.radioButtonAllUsers.Text = "All users";
			this.radioButtonAllUsers.UseVisualStyleBackColor = true;
			// 
			// groupBoxSelectionMode
			// 
			this.groupBoxSelectionMode.Controls.Add(this.radioButtonPeopleAndGroups);
			this.groupBoxSelectionMode.Controls.Add(this.radioButtonPeopleOnly);
			this.groupBoxSelectionMode.Location = new System.Drawing.Point(11, 68);
			this.groupBoxSelectionMode.Name = "groupBoxSelectionMode";
			this.groupBoxSelectionMode.Size = new System.Drawing.Size(216, 43);
			this.groupBoxSelectionMode.TabIndex = 171;
			this.groupBoxSelectionMode.TabStop = false;
			this.groupBoxSelectionMode.Text = "Allow selection from:";
			// 
			// radioButtonPeopleAndGroups
			// 
			this.radioButtonPeopleAndGroups.AutoSize = true;
			this.radioButtonPeopleAndGroups.Location = new System.Drawing.Point(96, 15);
			this.radioButtonPeopleAndGroups.Name = "radioButtonPeopleAndGroups";
			this.radioButtonPeopleAndGroups.Size = new System.Drawing.Size(114, 17);
			this.radioButtonPeopleAndGroups.TabIndex = 1;
			this.radioButtonPeopleAndGroups.TabStop = true;
			this.radioButtonPeopleAndGroups.Text = "People and groups";
			this.radioButtonPeopleAndGroups.UseVisualStyleBackColor = true;
			// 
			// radioButtonPeopleOnly
			// 
			this.radioButtonPeopleOnly.AutoSize = true;
			this.radioButtonPeopleOnly.Location = new System.Drawing.Point(10, 15);
			this.radioButtonPeopleOnly.Name = "radioButtonPeopleOnly";
			this.radioButtonPeopleOnly.Size = new System.Drawing.Size(80, 17);
			this.radioButtonPeopleOnly.TabIndex = 0;
			this.radioButtonPeopleOnly.TabStop = true;
			this.radioButtonPeopleOnly.Text = "People only";
			this.radioButtonPeopleOnly.UseVisualStyleBackColor = true;
			// 
			// groupBoxAllowMultipleSelection
			// 
			this.groupBoxAllowMultipleSelection.Controls.Add(this.radioButtonNo);
			this.groupBoxAllowMultipleSelection.Controls.Add(this.radioButtonYes);
			this.groupBoxAllowMultipleSelection.Location = new System.Drawing.Point(11, 19);
			this.groupBoxAllowMultipleSelection.Name = "groupBoxAllowMultipleSelection";
			this.groupBoxAllowMultipleSelection.Size = new System.Drawing.Size(216, 43);
			this.groupBoxAllowMultipleSelection.TabIndex = 0;
			this.groupBoxAllowMultipleSelection.TabStop = false;
			this.groupBoxAllowMultipleSelection.Text = "Allow multiple selections:";
			// 
			// radioButtonNo
			// 
			this.radioButtonNo.AutoSize = true;
			this.radioButtonNo.Location = new System.Drawing.Point(96, 15);
			this.radioButtonNo.Name = "radioButtonNo";
			this.radioButtonNo.Size = new System.Drawing.Size(39, 17);
			this.radioButtonNo.TabIndex = 1;
			this.radioButtonNo.TabStop = true;
			this.radioButtonNo.Text = "No";
			this.radioButtonNo.UseVisualStyleBackColor = true;
			// 
			// radioButtonYes
			// 
			this.radioButtonYes.AutoSize = true;
			this.radioButtonYes.Location = new System.Drawing.Point(10, 15);
			this.radioButtonYes.Name = "radioButtonYes";
			this.radioButtonYes.Size = new System.Drawing.Size(43, 17);
			this.radioButtonYes.TabIndex = 0;
			this.radioButtonYes.TabStop = true;
			this.radioButtonYes.Text = "Yes";
			this.radioButtonYes.UseVisualStyleBackColor = true;
			// 
			// EditPropertyPanelUsers
			// 
			this.ClientSize = new System.Drawing.Size(240, 190);
			this.Controls.Add(this.groupBoxUsers);
			this.Name = "EditPropertyPanelUsers";
			this.Text = "Select Users";
			this.groupBoxUsers.ResumeLayout(false);
			this.groupBoxChooseFrom.ResumeLayout(false);
			this.groupBoxChooseFrom.PerformLayout();
			this.groupBoxSelectionMode.ResumeLayout(false);
			this.groupBoxSelectionMode.PerformLayout();
			this.groupBoxAllowMultipleSelection.ResumeLayout(false);
			this.groupBoxAllowMultipleSelection.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public override void UpdateDisplay()
		{
		}

		/// <summary>
		/// Replaces a property type with its multi value counterpart
		/// </summary>
		public override void ReplacePropertyType()
		{
			// Goes through the PropType setter, so the Yes/No buttons are reset; any type other
			// than User becomes User.
			if (PropType == PropertyType.User)
			{
				PropType = PropertyType.UserMulti;
			}
			else
			{
				PropType = PropertyType.User;
			}
		}

		/// <summary>
		/// Confirms the data entered is valid.
		/// </summary>
		/// <returns>true = data is valid</returns>
		public override bool IsValid()
		{
			// No user input here can be invalid.
			return true;
		}

		/// <summary>
		/// Verifies the default value
		/// </summary>
		/// <param name="currentDefaultValue"></param>
		/// <param name="fixedDefaultValue"></param>
		/// <returns></returns>
		public override bool DefaultValueIsValid(string currentDefaultValue, out string fixedDefaultValue)
		{
			// Any default value is accepted and no corrected value is offered.
			fixedDefaultValue = String.Empty;
			return true;
		}

		/// <summary>
		/// Only the selection mode and multiple-selection choice are written; the choose-from group
		/// is not read.
		/// </summary>
		public override void UpdateProperty(InfoItemProperty property)
		{
			property.IsUsersOnlyProperty = radioButtonPeopleOnly.Checked;
			property.AllowMultipleValues = radioButtonYes.Checked;
		}

		public PropertyType PropType
		{
			get { return _propType; }
			set
			{
				// Skips the reset when the type is unchanged, so a user's Yes/No choice is kept.
				if (PropType == value)
				{
					return;
				}
				_propType = value;
				// Force the selection on for user multi.
				if (_propType == PropertyType.UserMulti)
				{
					radioButtonYes.Checked = true;
				}
				else
				{
					radioButtonNo.Checked = true;
				}
			}
		}
	}
}
