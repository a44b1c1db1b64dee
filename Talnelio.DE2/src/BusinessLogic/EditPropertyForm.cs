/*
 * Dialog for adding, editing or viewing one property of a property set. The constructors fill the
 * type combo from the display names of PropertyType and select a type; that selection runs
 * comboBoxType_SelectedIndexChanged, which asks the visual manager for a type-specific
 * EditPropertyPanel, swaps it into the form and seeds the default value text. Text edits and panel
 * changes lead to IsValid, which enables OK, and UpdateDisplay adjusts labels and read-only
 * states. Clicking OK sets _commit, so the Closing handler validates again and either cancels the
 * close with a message or writes the fields back through UpdatePropertyFromForm; callers then read
 * the result from Property.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic.MessageBoxes;

namespace Talnelio.DE2.BusinessLogic
{
	public class EditPropertyForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.TextBox textBoxDisplayName;
		private System.Windows.Forms.TextBox textBoxDescription;
		private System.Windows.Forms.ComboBox comboBoxType;
		private System.Windows.Forms.TextBox textBoxDefaultValue;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox checkBoxRequired;
		private System.Windows.Forms.Label labelFormat;
		private System.Windows.Forms.CheckBox checkBoxDefaultView;
		/// <summary>
		/// Set in UpdateFormFromProperty so the full name of an existing property can be read even
		/// though the name box is narrow.
		/// </summary>
		private System.Windows.Forms.ToolTip toolTipName;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Set only by the OK button and cleared at the start of the Closing handler's checks, so
		/// closing by Cancel or by the window frame skips validation and leaves the property
		/// untouched.
		/// </summary>
		private bool _commit;
		private readonly InfoItemPropertySet _propertySet;
		/// <summary>
		/// Null while adding; UpdatePropertyFromForm assigns the newly created property, which
		/// Property then returns.
		/// </summary>
		private InfoItemProperty _property;
		private readonly InfoStore _infoStore;
		/// <summary>
		/// Created per dialog from the store and disposed in Dispose; it supplies the type-specific
		/// edit panel each time the type changes.
		/// </summary>
		private InfoStoreVisualManager _manager;
		private EditPropertyPanel _editPanel;
		/// <summary>
		/// Maps each PropertyType value to the text shown in the combo; GetSelectedPropertyType and
		/// the Is...Property getters search it in reverse from the selected text.
		/// </summary>
		private readonly Dictionary<object, string> _propertyTypeDisplayNames;

		/// <summary>
		/// Stays true for the add constructor; only the existing-property constructor can turn the
		/// dialog into a view-only one.
		/// </summary>
		private readonly bool _canEdit = true;

		/// <summary>
		/// The "today" value of the DateTime property
		/// </summary>
		private const string DateTimeDefaultValueTodayIndication = "Today";

		/// <summary>
		/// Constructor for a new property
		/// </summary>
		public EditPropertyForm(string newPropertyName, string newPropertyDisplayName, InfoStore infoStore, InfoItemPropertySet propertySet):                                                                                            
		base()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Icon = Branding.WindowsIcon;

			_propertyTypeDisplayNames = EnumDisplayNameAttribute.GetDisplayNames(typeof(PropertyType));

			Text = "Add Property";

			Icon = Branding.WindowsIcon;

			_propertySet = propertySet;
			_property = null;
			_infoStore = infoStore;

			_manager = _infoStore.CreateVisualManager();

			textBoxName.Text = newPropertyName;
			// Assigning the display name fires textBox_TextChanged while _property is still null,
			// so the name box is regenerated from the display name at this point.
			textBoxDisplayName.Text = newPropertyDisplayName;

			InitializeForm();

			// The type selection made inside InitializeForm normally builds the panel already;
			// this covers the case where it did not.
			if (_editPanel == null)
			{
				_editPanel = _manager.GetEditPropertyPanel(_infoStore, GetSelectedPropertyType(), _property, _propertySet);
				if (_editPanel != null) // will be null for Data Connection types
				{
					SetEditPropertyPanel(_editPanel);
				}
			}
		}

		/// <summary>
		/// Constructor for existing property
		/// </summary>
		public EditPropertyForm(InfoItemProperty property, InfoStore infoStore, InfoItemPropertySet propertySet, bool canEdit):                                                                               
		base()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_propertyTypeDisplayNames = EnumDisplayNameAttribute.GetDisplayNames(typeof(PropertyType));

			Text = "Edit Property";

			Icon = Branding.WindowsIcon;

			_propertySet = propertySet;
			_property = property;
			_infoStore = infoStore;
			_canEdit = canEdit;

			_manager = _infoStore.CreateVisualManager();

			InitializeForm();

			if (_editPanel == null)
			{
				_editPanel = _manager.GetEditPropertyPanel(_infoStore, GetSelectedPropertyType(), _property, _propertySet);
				if (_editPanel != null) // will be null for Data Connection types
				{
					SetEditPropertyPanel(_editPanel);
				}
			}

			// Runs after the panel is in place so that these reference-like types end with the
			// default value box disabled and empty.
			if (property != null)
			{
				if (property.PropertyType == PropertyType.User || property.PropertyType == PropertyType.UserMulti
				    || property.PropertyType == PropertyType.HyperLink || property.PropertyType == PropertyType.Lookup
				    || property.PropertyType == PropertyType.LookUpMulti)
				{
					textBoxDefaultValue.Enabled = false;
					textBoxDefaultValue.Text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Initializes the form controls for the form
		/// </summary>
		private void InitializeForm()
		{
			List<PropertyType> supportedTypes;
			if (_canEdit)
			{
				// Editable dialogs offer only the types the store can update; a view-only dialog
				// lists every enum value so any stored type can be shown.
				supportedTypes = new List<PropertyType>(_infoStore.SupportedTypesForUpdate);
			}
			else
			{
				supportedTypes = new List<PropertyType>((PropertyType[])Enum.GetValues(typeof(PropertyType)));
			}

			// Iterating the enum rather than supportedTypes keeps the combo in enum order whatever
			// order the store returns.
			foreach (PropertyType type in Enum.GetValues(typeof(PropertyType)))
			{
				if (supportedTypes.Contains(type))
				{
					comboBoxType.Items.Add(_propertyTypeDisplayNames[type]);
				}
			}

			// Changing the selection raises SelectedIndexChanged, which runs
			// comboBoxType_SelectedIndexChanged and creates the edit panel. For a new property
			// Items[0] is read, so at least one supported type must exist.
			comboBoxType.SelectedItem = (_property == null) ? comboBoxType.Items[0] : _propertyTypeDisplayNames[_property.PropertyType];

			if (_property != null)
			{
				UpdateFormFromProperty();
				// The type of an existing property is fixed, and the default-view option only
				// applies when adding.
				comboBoxType.Enabled = false;
				checkBoxDefaultView.Hide();
			}

			buttonOK.Enabled = IsValid();

			if (!_canEdit)
			{
				Text = "View Property";
				buttonCancel.Text = "Close";

				// Text boxes become read-only rather than disabled so their contents stay
				// selectable; every other control except the relabelled Close button is disabled.
				foreach (Control control in Controls)
				{
					if (control is TextBox)
					{
						((TextBox)control).ReadOnly = true;
					}
					else
					{
						if (control != buttonCancel)
							control.Enabled = false;
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The manager is owned by this form, so it is released here and nulled to avoid a
				// second dispose.
				if (_manager != null)
				{
					_manager.Dispose();
					_manager = null;
				}

				if (components != null)
				{
					components.Dispose();
				}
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
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditPropertyForm));
			buttonOK = new System.Windows.Forms.Button();
			buttonCancel = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			textBoxName = new System.Windows.Forms.TextBox();
			textBoxDisplayName = new System.Windows.Forms.TextBox();
			textBoxDescription = new System.Windows.Forms.TextBox();
			comboBoxType = new System.Windows.Forms.ComboBox();
			textBoxDefaultValue = new System.Windows.Forms.TextBox();
			label5 = new System.Windows.Forms.Label();
			checkBoxRequired = new System.Windows.Forms.CheckBox();
			labelFormat = new System.Windows.Forms.Label();
			checkBoxDefaultView = new System.Windows.Forms.CheckBox();
			toolTipName = new System.Windows.Forms.ToolTip(components);

			SuspendLayout();

			buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			buttonOK.Location = new System.Drawing.Point(152, 208);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new System.Drawing.Size(75, 23);
			buttonOK.TabIndex = 121;
			buttonOK.Text = "OK";
			buttonOK.Click += new System.EventHandler(buttonOK_Click);
			
			buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			buttonCancel.Location = new System.Drawing.Point(272, 208);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size(75, 23);
			buttonCancel.TabIndex = 122;
			buttonCancel.Text = "Cancel";
			
			label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label1.Location = new System.Drawing.Point(8, 19);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(80, 15);
			label1.TabIndex = 0;
			label1.Text = "&Name:";
			label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label2.Location = new System.Drawing.Point(8, 48);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(80, 15);
			label2.TabIndex = 2;
			label2.Text = "&Display Name:";
			label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label3.Location = new System.Drawing.Point(8, 77);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(80, 15);
			label3.TabIndex = 4;
			label3.Text = "Des&cription:";
			label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label4.Location = new System.Drawing.Point(8, 106);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(80, 15);
			label4.TabIndex = 6;
			label4.Text = "&Type:";
			label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			textBoxName.Location = new System.Drawing.Point(96, 16);
			textBoxName.MaxLength = 255;
			textBoxName.Name = "textBoxName";
			textBoxName.ReadOnly = true;
			textBoxName.Size = new System.Drawing.Size(136, 20);
			textBoxName.TabIndex = 1;
			textBoxName.TextChanged += new System.EventHandler(textBox_TextChanged);
			
			textBoxDisplayName.Location = new System.Drawing.Point(96, 45);
			textBoxDisplayName.MaxLength = 255;
			textBoxDisplayName.Name = "textBoxDisplayName";
			textBoxDisplayName.Size = new System.Drawing.Size(136, 20);
			textBoxDisplayName.TabIndex = 3;
			textBoxDisplayName.TextChanged += new System.EventHandler(textBox_TextChanged);
			
			textBoxDescription.Location = new System.Drawing.Point(96, 74);
			textBoxDescription.Name = "textBoxDescription";
			textBoxDescription.Size = new System.Drawing.Size(136, 20);
			textBoxDescription.TabIndex = 5;
			textBoxDescription.TextChanged += new System.EventHandler(textBox_TextChanged);
			
			comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxType.Location = new System.Drawing.Point(96, 103);
			comboBoxType.Name = "comboBoxType";
			comboBoxType.Size = new System.Drawing.Size(136, 21);
			comboBoxType.TabIndex = 7;
			comboBoxType.SelectedIndexChanged += new System.EventHandler(comboBoxType_SelectedIndexChanged);
			
			textBoxDefaultValue.Location = new System.Drawing.Point(96, 133);
			textBoxDefaultValue.Name = "textBoxDefaultValue";
			textBoxDefaultValue.Size = new System.Drawing.Size(136, 20);
			textBoxDefaultValue.TabIndex = 9;
			textBoxDefaultValue.TextChanged += new System.EventHandler(textBoxDefaultValue_TextChanged);
			
			label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label5.Location = new System.Drawing.Point(8, 136);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(80, 15);
			label5.TabIndex = 8;
			label5.Text = "De&fault Value:";
			label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			
			checkBoxRequired.FlatStyle = System.Windows.Forms.FlatStyle.System;
			checkBoxRequired.Location = new System.Drawing.Point(8, 179);
			checkBoxRequired.Name = "checkBoxRequired";
			checkBoxRequired.Size = new System.Drawing.Size(104, 24);
			checkBoxRequired.TabIndex = 11;
			checkBoxRequired.Text = "R&equired";
			
			labelFormat.Location = new System.Drawing.Point(96, 160);
			labelFormat.Name = "labelFormat";
			labelFormat.Size = new System.Drawing.Size(136, 16);
			labelFormat.TabIndex = 10;
			labelFormat.Text = "Format: ";
			labelFormat.Visible = false;

			checkBoxDefaultView.Checked = true;
			checkBoxDefaultView.FlatStyle = System.Windows.Forms.FlatStyle.System;
			checkBoxDefaultView.Location = new System.Drawing.Point(96, 179);
			checkBoxDefaultView.Name = "checkBoxDefaultView";
			checkBoxDefaultView.Size = new System.Drawing.Size(104, 24);
			checkBoxDefaultView.TabIndex = 12;
			checkBoxDefaultView.Text = "Default &View";
			
			AcceptButton = buttonOK;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(506, 240);
			Controls.Add(checkBoxDefaultView);
			Controls.Add(labelFormat);
			Controls.Add(checkBoxRequired);
			Controls.Add(textBoxDefaultValue);
			Controls.Add(textBoxDescription);
			Controls.Add(textBoxDisplayName);
			Controls.Add(textBoxName);
			Controls.Add(label5);
			Controls.Add(comboBoxType);
			Controls.Add(label1);
			Controls.Add(buttonCancel);
			Controls.Add(buttonOK);
			Controls.Add(label2);
			Controls.Add(label3);
			Controls.Add(label4);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "EditPropertyForm";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Load += new System.EventHandler(EditPropertyForm_Load);
			Closing += new System.ComponentModel.CancelEventHandler(EditPropertyForm_Closing);
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// The name box is read-only and generated, so focus starts on the display name the user
		/// types.
		/// </summary>
		private void EditPropertyForm_Load(object sender, EventArgs e)
		{
			textBoxDisplayName.Select();
		}

		#endregion

		/// <summary>
		/// Updates the controls on the dialog based on the property
		/// </summary>
		private void UpdateFormFromProperty()
		{
			textBoxName.Text = _property.Name;
			toolTipName.SetToolTip(textBoxName, textBoxName.Text);
			textBoxDisplayName.Text = _property.DisplayName;
			textBoxDescription.Text = _property.Description;
			comboBoxType.SelectedItem = _property.PropertyType.ToString();
			// The checkbox shows the inverse of CanBeEmpty; UpdatePropertyFromForm writes it back
			// inverted the same way.
			checkBoxRequired.Checked = !_property.CanBeEmpty;

			// Any non-empty entry counts as on; the checkbox stays at its designer default of
			// checked otherwise.
			if (String.IsNullOrEmpty(_property.GetExtraData("PropertyDefaultViewEntry")))
			{
				checkBoxDefaultView.Checked = false;
			}
			if (_property.DefaultValue != null)
			{
				// Array defaults show only their first element, and an empty array leaves the box
				// as it was.
				if (_property.DefaultValue.GetType().IsArray)
				{
					if (((Array)_property.DefaultValue).Length > 0)
					{
						textBoxDefaultValue.Text = ((Array)_property.DefaultValue).GetValue(0).ToString();
					}
				}
				else
				{
					// The stored marker date is shown as the word Today, which
					// UpdatePropertyFromForm turns back into the marker.
					if (_property.DefaultValue is DateTime && ((DateTime)_property.DefaultValue == Utils.DateTimeTodayValueIndication))
					{
						textBoxDefaultValue.Text = DateTimeDefaultValueTodayIndication;
					}
					else
					{
						textBoxDefaultValue.Text = _property.DefaultValue.ToString();
					}
				}
			}
			else
				textBoxDefaultValue.Text = string.Empty;

			UpdateDisplay();
		}

		/// <summary>
		/// Updates UI appropriate to the selected property type
		/// </summary>
		private void UpdateDisplay()
		{
			try
			{
				// The format hint is shown for an existing date property or whenever the combo
				// shows Date Time; the culture's short date pattern, for example M/d/yyyy, is what
				// is displayed.
				if (_property != null && (_property.PropertyType == PropertyType.DateOnly || _property.PropertyType == PropertyType.DateTime) || IsDateTimeProperty)
				{
					labelFormat.Visible = true;
					labelFormat.Text = string.Format("Format: {0}", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
				}
				else
				{
					labelFormat.Visible = false;
				}
			}
			catch
			{
				labelFormat.Visible = false;
			}

			// Number panels are not asked to refresh here.
			if (_editPanel != null && !IsNumberProperty)
			{
				_editPanel.UpdateDisplay();
			}

			textBoxDisplayName.ReadOnly = IsReadOnly;
			textBoxDescription.ReadOnly = IsReadOnly;

			if (_property != null)
			{
				// Sealed properties keep their required flag and default value, though the Boolean
				// branch below may re-enable the required box.
				checkBoxRequired.Enabled = !_property.IsSealed;
				textBoxDefaultValue.Enabled = !_property.IsSealed;
			}

			if (GetSelectedPropertyType() == PropertyType.Boolean)
			{
				// Boolean properties are always required and the user cannot change that.
				checkBoxRequired.Checked = true;
				checkBoxRequired.Enabled = false;
			}
			else
			{
				checkBoxRequired.Enabled = !IsReadOnly && _canEdit;
			}


			// Also keeps OK disabled in a view-only dialog, where validity does not matter.
			buttonOK.Enabled = _canEdit && IsValid();
		}

		private bool IsReadOnly
		{
			get
			{
				// A new property is never read-only; an existing one is when it cannot be modified
				// or its own set is read-only.
				return _property != null && (!_property.CanBeModified || _property.InfoItemPropertySet.ReadOnly);
			}
		}

		private void SetEditPropertyPanel(EditPropertyPanel panel)
		{
			// Places the panel to the right of the fixed fields, inside the 506-pixel-wide client
			// area.
			panel.Location = new System.Drawing.Point(256, 8);
			panel.Name = "editPropertyPanelChoices";
			panel.Size = new System.Drawing.Size(240, 192);

			// An empty panel is left out of the tab order; otherwise it sits just before OK (121)
			// and Cancel (122).
			if (!panel.Controls.Count.Equals(0))
			{
				panel.TabIndex = 120;
				panel.TabStop = true;
			}

			// Every attached panel is subscribed; the type-change handler unsubscribes before
			// disposing one.
			panel.PanelChanged += _editPanel_PanelChanged;

			panel.Enabled = _canEdit;

			Controls.Add(panel);
			panel.IsChoiceProperty = IsChoiceProperty;
			panel.IsOutcomeChoiceProperty = IsOutcomeChoiceProperty;
			// The choice types rely on the manager returning an EditPropertyPanelChoices, which
			// gets the form and OK button so it can drive OK itself.
			if (IsChoiceProperty)
			{
				// ReSharper disable once PossibleNullReferenceException
				((EditPropertyPanelChoices) panel).EditPropForm = this;
				((EditPropertyPanelChoices) panel).CmdOk = buttonOK;
			}

			// Both call sites assign _editPanel before calling this method, so it refers to the
			// same panel as the argument.
			if(IsLookupProperty)
			{
				buttonOK.Enabled = _editPanel.IsValid();
			}
		}

		private void comboBoxType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			textBoxDefaultValue.Enabled = true;
			textBoxDefaultValue.Text = string.Empty;

			// Select type
			PropertyType targetPropertyType = GetSelectedPropertyType();
			EditPropertyPanel editPanel = _manager.GetEditPropertyPanel(_infoStore, targetPropertyType, _property, _propertySet);

			// A new panel replaces the old one when only one of them is null or their classes
			// differ; when both are the same class the existing panel is kept and the fresh one is
			// not added.
			if (editPanel == null ? _editPanel != null : (_editPanel == null || editPanel.GetType() != _editPanel.GetType()))
			{
				if (_editPanel != null)
				{
					// The old panel is removed and unsubscribed before disposal so it can no
					// longer raise PanelChanged into this form.
					Controls.Remove(_editPanel);
					_editPanel.PanelChanged -= _editPanel_PanelChanged;
					_editPanel.Dispose();
				}

				_editPanel = editPanel;

				if (_editPanel != null)
				{
					SetEditPropertyPanel(_editPanel);
				}
			}
			else if (_editPanel != null)
			{
				// For these types the same panel class is reused, so it is told to switch type in
				// place instead.
				if (targetPropertyType == PropertyType.User || targetPropertyType == PropertyType.UserMulti
				    || targetPropertyType == PropertyType.Lookup || targetPropertyType == PropertyType.LookUpMulti)
				{
					ReplacePropertyType();
				}
			}

			// The flags are refreshed on every type change because a kept panel still holds the
			// values of the previous type.
			if (_editPanel != null)
			{
				_editPanel.IsChoiceProperty = IsChoiceProperty;
				_editPanel.IsOutcomeChoiceProperty = IsOutcomeChoiceProperty;
				if (IsChoiceProperty)
				{
					((EditPropertyPanelChoices) _editPanel).EditPropForm = this;
					((EditPropertyPanelChoices) _editPanel).CmdOk = buttonOK;
				}
			}

			if (_property == null && GetSelectedPropertyType() == PropertyType.DateTime || GetSelectedPropertyType() == PropertyType.DateOnly)
			{
				textBoxDefaultValue.Text = DateTimeDefaultValueTodayIndication;
			}
			else if (_property == null && targetPropertyType == PropertyType.Choice
			         || targetPropertyType == PropertyType.MultipleChoice
			         || targetPropertyType == PropertyType.OutcomeChoice)
			{
				// Seeds a placeholder first choice.
				textBoxDefaultValue.Text = "Enter Choice #1";
			}
			else if (_property == null && targetPropertyType == PropertyType.Boolean)
			{
				textBoxDefaultValue.Text = "True";
			}
			else if (targetPropertyType == PropertyType.User || targetPropertyType == PropertyType.UserMulti
				    || targetPropertyType == PropertyType.HyperLink || targetPropertyType == PropertyType.Lookup
				    || targetPropertyType == PropertyType.LookUpMulti)
			{
				// These types take no typed default value, so the box is cleared and locked.
				textBoxDefaultValue.Enabled = false;
				textBoxDefaultValue.Text = string.Empty;
			}
			else if (_property == null)
			{
				textBoxDefaultValue.Enabled = true;
				textBoxDefaultValue.Clear();
			}

			// Runs after the default text is set, since UpdateDisplay also re-evaluates validity.
			UpdateDisplay();

			buttonOK.Enabled = IsValid();
		}

		private void ReplacePropertyType()
		{
			if (_editPanel != null)
			{
				_editPanel.ReplacePropertyType();
			}
		}

		/// <summary>
		/// Routes through UpdateDisplay so the OK button reflects the new default value.
		/// </summary>
		private void textBoxDefaultValue_TextChanged(object sender, EventArgs e)
		{
			UpdateDisplay();
		}


		private bool DefaultValueIsValid()
		{
            // Check default values
            string defaultValue = textBoxDefaultValue.Text;

			// Besides validating, this disables the default value box for a property named
			// RelatedItems each time validity is checked.
			if (_property != null && String.CompareOrdinal(_property.Name, "RelatedItems") == 0)
			{
				textBoxDefaultValue.Enabled = false;
			}

			bool result = true;
			string fixedDefaultValue;

			// Without a panel any default text is accepted; the corrected value from the panel is
			// ignored here and only used by _editPanel_PanelChanged.
			if (_editPanel != null)
			{
				if (!_editPanel.DefaultValueIsValid(defaultValue, out fixedDefaultValue))
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Checks run cheapest first: blank name or display name (spaces only count as blank), then
		/// the panel's own validation, then the default value.
		/// </summary>
		private bool IsValid()
		{
			// Ensure the name is not empty, and there are no property panel validation issues
			if (textBoxName.Text.Trim().Length == 0 || textBoxDisplayName.Text.Trim().Length == 0)
			{
				return false;
			}

			if (_editPanel != null && !_editPanel.IsValid())
			{
				return false;
			}

			if (!DefaultValueIsValid())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Public so a choice panel holding a reference to this form can refresh the OK button.
		/// </summary>
		public void EnableOkButton()
		{
			buttonOK.Enabled = IsValid();
		}
		#region Event handlers

		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			// Only when adding is the internal name derived from the display name; existing
			// properties keep their name.
			if (sender == textBoxDisplayName && _property == null)
			{
				//	show the generate property name automatically
				string newPropertyName = PropertiesInfoStore.GenerateNewPropertyName(textBoxDisplayName.Text, _infoStore.InfoStoreType).Trim();
				if (_propertySet[newPropertyName] != null)
				{
					// Tries Name_1, Name_2 and so on until unused. Example: a 253-character base
					// with suffix 1 stays at 253 characters and gives 253 + 1 + 1 = 255, the name
					// box's MaxLength.
					int suffix = 1;

					//	make sure the name doesn't exceed 254
					string shortString = newPropertyName.Substring(0, Math.Min(newPropertyName.Length, 253));
					//	the name is in use, so we have to add a suffix
					while (_propertySet[newPropertyName] != null)
					{
						//	make sure we limit the length to allow for the suffix (254).
						shortString = shortString.Substring(0, Math.Min(shortString.Length, 254 - suffix.ToString().Length));
						//	update the name with extension.
						newPropertyName = string.Format("{0}_{1}", shortString, suffix++);
					}
				}

				textBoxName.Text = newPropertyName;
			}

			buttonOK.Enabled = IsValid();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			_commit = true;
		}

		/// <summary>
		/// Each failed check sets e.Cancel so the dialog stays open for correction; the user must
		/// press OK again to retry.
		/// </summary>
		private void EditPropertyForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!_commit)
			{
				return;
			}
			_commit = false; // if we need more messages, we won't it to be true every time

			// Default values longer than 255 characters are rejected before any other check.
			if (textBoxDefaultValue.Text.Length > 255)
			{
				MessageBoxManager.Instance.Show(this, "Property.InvalidDefaultValue");
				e.Cancel = true;
				return;
			}

			//	validate the property name again
			if (IsPropertyNameValid())
			{
				MessageBoxManager.Instance.Show(this, "Property.InvalidPropertyCharacters");
				e.Cancel = true;
				return;
			}

			//	check if the display name is exists
			if (IsPropertyDisplayNameExists())
			{
				MessageBoxManager.Instance.Show(this, "Property.NameInUse");
				e.Cancel = true;
				return;
			}

			// The message is only shown when the default value is the failing part; a blank name
			// or invalid panel cancels silently.
			if (!IsValid())
			{
				e.Cancel = true;

				if (!DefaultValueIsValid())
				{
					MessageBoxManager.Instance.Show(this, "Property.DefaultValueTypeError");
					e.Cancel = true;
					return;
				}
				return;
			}

			// Reached only when all checks pass, so the property is created or updated just before
			// the dialog closes with OK.
			UpdatePropertyFromForm();
		}

		private bool IsPropertyNameValid()
		{
			List<string> nonValidPropertyName = new List<string>(){"[", "]"};
			// Tests the display name, not the internal name, for either bracket character.
			return nonValidPropertyName.Any(textBoxDisplayName.Text.Contains);

		}

		private bool IsPropertyDisplayNameExists()
		{
			//	Ignore if we editing an existed property and the name not changed
			if (_property != null && _property.DisplayName == textBoxDisplayName.Text)
			{
				return false;
			}

			//	check every property
			foreach (InfoItemProperty infoItemProperty in _propertySet)
			{
				//	ignore the current property that we are editing
				if (infoItemProperty == _property)
				{
					continue;
				}

				//	check if the names are identical, trim spaces before comparison
				if (String.Compare(textBoxDisplayName.Text.Trim(), infoItemProperty.DisplayName.Trim(), true) == 0)
				{
					return true;
				}
			}

			//	the name is valid, return false
			return false;
		}

		private bool IsChoiceProperty
		{
			get
			{
				if (comboBoxType.SelectedItem == null)
				{
					return false;
				}
				string typeText = comboBoxType.SelectedItem.ToString();
				// Includes ModStat along with the three choice types; all comparisons ignore case.
				return (
					String.Compare(typeText, _propertyTypeDisplayNames[PropertyType.Choice], true) == 0
					|| String.Compare(typeText, _propertyTypeDisplayNames[PropertyType.MultipleChoice], true) == 0
					|| String.Compare(typeText, _propertyTypeDisplayNames[PropertyType.ModStat], true) == 0
					|| String.Compare(typeText, _propertyTypeDisplayNames[PropertyType.OutcomeChoice], true) == 0
					);

			}
		}


		private bool IsOutcomeChoiceProperty
		{
			get
			{
				if (comboBoxType.SelectedItem == null)
				{
					return false;
				}
				return
					(
						String.Compare(comboBoxType.SelectedItem.ToString(), _propertyTypeDisplayNames[PropertyType.OutcomeChoice], true) == 0
					);
			}
		}

		private bool IsDateTimeProperty
		{
			get
			{
				return (comboBoxType.SelectedItem != null)
					   && (String.Compare(comboBoxType.SelectedItem.ToString(), _propertyTypeDisplayNames[PropertyType.DateTime], true) == 0);
			}
		}

		private bool IsNumberProperty
		{
			get
			{
				return (comboBoxType.SelectedItem != null) && (String.Compare(comboBoxType.SelectedItem.ToString(), _propertyTypeDisplayNames[PropertyType.Number], true) == 0);
			}

		}

		private bool IsLookupProperty
		{
			get
			{
				return comboBoxType.SelectedItem != null &&
				    (String.Compare(comboBoxType.SelectedItem.ToString(), 
						_propertyTypeDisplayNames[PropertyType.Lookup],true) == 0 || 
						String.Compare(comboBoxType.SelectedItem.ToString(),_propertyTypeDisplayNames[PropertyType.LookUpMulti],true) == 0);
			}
		}
		
		
		#endregion

		#region Data methods

		private void UpdatePropertyFromForm()
		{
			object defaultValue;

			PropertyType selectedPropertyType = GetSelectedPropertyType();
			// Only Date Time and Date Only map the Today keyword to the marker value; any other
			// text is kept as a string.
			if ((selectedPropertyType == PropertyType.DateTime || selectedPropertyType == PropertyType.DateOnly) && string.Compare(textBoxDefaultValue.Text.Trim(), DateTimeDefaultValueTodayIndication, true) == 0)
			{
				defaultValue = Utils.DateTimeTodayValueIndication; // indicate "today"
			}
			else
			{
				defaultValue = textBoxDefaultValue.Text;
			}

			if (_property != null)
			{
				_property.DisplayName = textBoxDisplayName.Text.Trim();
				_property.Description = textBoxDescription.Text.Trim();
				_property.DefaultValue = defaultValue;
				_property.CanBeEmpty = !checkBoxRequired.Checked;

				// The default-view entry is only written when the box is checked; unchecking does
				// not write anything.
				if (checkBoxDefaultView.Checked)
				{
					_property.SetExtraData("PropertyDefaultViewEntry", checkBoxDefaultView.Checked.ToString());
				}

				if (_editPanel != null)
				{
					_editPanel.UpdateProperty(_property);
				}
			}
			else
			{
				// An empty default value is passed as null; the panel then adds its type-specific
				// settings to the new property.
				_property = 
					_infoStore.CreateProperty(textBoxName.Text.Trim(), textBoxDisplayName.Text.Trim(), textBoxDescription.Text.Trim(), selectedPropertyType, true, true, true, IsChoiceProperty, null, false, !checkBoxRequired.Checked, false, false, defaultValue.ToString().Length == 0 ? null : defaultValue);


				if (checkBoxDefaultView.Checked)
				{
					_property.SetExtraData("PropertyDefaultViewEntry", checkBoxDefaultView.Checked.ToString());
				}

				if (_editPanel != null)
				{
					_editPanel.UpdateProperty(_property);
				}


			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the currently property type as a PropertyType, based upon what's in the combo.
		/// </summary>
		private PropertyType GetSelectedPropertyType()
		{
			// Compares display names case-sensitively and converts the matched key back through
			// its enum name; reads SelectedItem without a null check, and returns Undefined if no
			// name matches.
			foreach (KeyValuePair<object, string> kvp in _propertyTypeDisplayNames)
			{
				if (String.Compare(kvp.Value, comboBoxType.SelectedItem.ToString()) == 0)
				{
					return (PropertyType)Enum.Parse(typeof(PropertyType), kvp.Key.ToString());
				}
			}
			return PropertyType.Undefined;
		}

		public InfoItemProperty Property
		{
			get
			{
				return _property;
			}
		}

		#endregion

		/// <summary>
		/// When the panel's change makes the default invalid, the panel's corrected value replaces
		/// the text (except for Number), which in turn fires the default value's TextChanged and
		/// UpdateDisplay.
		/// </summary>
		private void _editPanel_PanelChanged(object sender, EventArgs e)
		{
			string fixedDefaultValue;

			if (!DefaultValueIsValid())
			{
				if (GetSelectedPropertyType() != PropertyType.Number)
				{
					if (!_editPanel.DefaultValueIsValid(textBoxDefaultValue.Text, out fixedDefaultValue))
					{
						textBoxDefaultValue.Text = fixedDefaultValue;
					}
				}
			}

			buttonOK.Enabled = IsValid();
		}

	}
}
