/*
 * Provides the property-editor panel where the user builds the list of allowed values for a
 * choice-type property, using a text box, Add and Remove buttons, a sorted list box and an "allow
 * other choices" check box. The constructor lays out the controls and then loads the property's
 * current values into the list. At the same time it keeps a snapshot of those values and the set
 * of values that items already store. Each edit raises the panel-changed notification, and IsValid
 * and DefaultValueIsValid check the list. UpdateProperty writes the list back only when its
 * contents differ from the snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic.MessageBoxes;

namespace Talnelio.DE2.BusinessLogic
{
    public class EditPropertyPanelChoices : EditPropertyPanel
    {
        private GroupBox groupBox1;
        private CheckBox checkBoxCanAddValues;
        private Button buttonRemoveChoice;
        private ListBox listBoxChoices;
        private Button buttonAddChoice;
        private TextBox textBoxAddChoice;
        private Container components;

        /// <summary>
        /// Values that existing items already store, filled once when the panel loads; removing one
        /// of these first asks the user to confirm.
        /// </summary>
        private readonly ArrayList _choicesInUse = new ArrayList();
        /// <summary>
        /// Snapshot of the property's values at load time, compared against the list in
        /// UpdateProperty to decide whether to write the choices back.
        /// </summary>
        private readonly List<string> _originalChoices = new List<string>();

        /// <summary>
        /// Set by the hosting form after construction; while it is null the focus handlers leave
        /// the accept button alone.
        /// </summary>
        public EditPropertyForm EditPropForm;
        public Button CmdOk;

        public EditPropertyPanelChoices(InfoStore infoStore, PropertyType propertyType, InfoItemProperty property)
            : base(infoStore, propertyType, property)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it fills and enables controls that only
            // exist after layout.
            UpdateChoicesDisplay();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxCanAddValues = new System.Windows.Forms.CheckBox();
            this.buttonRemoveChoice = new System.Windows.Forms.Button();
            this.listBoxChoices = new System.Windows.Forms.ListBox();
            this.buttonAddChoice = new System.Windows.Forms.Button();
            this.textBoxAddChoice = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxCanAddValues);
            this.groupBox1.Controls.Add(this.buttonRemoveChoice);
            this.groupBox1.Controls.Add(this.listBoxChoices);
            this.groupBox1.Controls.Add(this.buttonAddChoice);
            this.groupBox1.Controls.Add(this.textBoxAddChoice);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(240, 192);
            this.groupBox1.TabIndex = 121;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Choices:";
            // 
            // checkBoxCanAddValues
            // 
            this.checkBoxCanAddValues.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxCanAddValues.Location = new System.Drawing.Point(16, 160);
            this.checkBoxCanAddValues.Name = "checkBoxCanAddValues";
            this.checkBoxCanAddValues.Size = new System.Drawing.Size(136, 24);
            this.checkBoxCanAddValues.TabIndex = 170;
            this.checkBoxCanAddValues.Text = "Allo&w other choices";
            // 
            // buttonRemoveChoice
            // 
            this.buttonRemoveChoice.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemoveChoice.Location = new System.Drawing.Point(160, 64);
            this.buttonRemoveChoice.Name = "buttonRemoveChoice";
            this.buttonRemoveChoice.Size = new System.Drawing.Size(72, 23);
            this.buttonRemoveChoice.TabIndex = 160;
            this.buttonRemoveChoice.Text = "&Remove";
            this.buttonRemoveChoice.Click += new System.EventHandler(this.buttonRemoveChoice_Click);
            // 
            // listBoxChoices
            // 
            this.listBoxChoices.Location = new System.Drawing.Point(16, 56);
            this.listBoxChoices.Name = "listBoxChoices";
            this.listBoxChoices.Size = new System.Drawing.Size(136, 95);
            this.listBoxChoices.Sorted = true;
            this.listBoxChoices.TabIndex = 150;
            this.listBoxChoices.SelectedIndexChanged += new System.EventHandler(this.listBoxChoices_SelectedIndexChanged);
            // 
            // buttonAddChoice
            // 
            this.buttonAddChoice.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAddChoice.Location = new System.Drawing.Point(160, 24);
            this.buttonAddChoice.Name = "buttonAddChoice";
            this.buttonAddChoice.Size = new System.Drawing.Size(72, 23);
            this.buttonAddChoice.TabIndex = 140;
            this.buttonAddChoice.Text = "&Add";
            this.buttonAddChoice.Click += new System.EventHandler(this.buttonAddChoice_Click);
            // 
            // textBoxAddChoice
            // 
            this.textBoxAddChoice.Location = new System.Drawing.Point(16, 24);
            this.textBoxAddChoice.Name = "textBoxAddChoice";
            this.textBoxAddChoice.Size = new System.Drawing.Size(136, 20);
            this.textBoxAddChoice.TabIndex = 130;
            this.textBoxAddChoice.Text = "";
            this.textBoxAddChoice.TextChanged += new System.EventHandler(this.textBoxDefaultValue_TextChanged);
            this.textBoxAddChoice.GotFocus += new EventHandler(textBoxAddChoice_GotFocus);
            this.textBoxAddChoice.LostFocus += new EventHandler(textBoxAddChoice_LostFocus);
            // 
            // EditPropertyPanelChoices
            // 
            this.ClientSize = new System.Drawing.Size(240, 190);
            this.Controls.Add(this.groupBox1);
            this.Name = "EditPropertyPanelChoices";
            this.Text = "EditPropertyPanelChoices";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region EditPropertyForm

        public override void UpdateDisplay()
        {
            // && binds tighter than ||, so the box is enabled for an existing Choice-type
            // property, or for any choice property that is not an outcome choice.
            checkBoxCanAddValues.Enabled = _property != null && _property.PropertyType == PropertyType.Choice
                || IsChoiceProperty && !IsOutcomeChoiceProperty;

            bool readOnly = IsReadOnly;
            buttonAddChoice.Enabled = IsChoiceProperty && !readOnly;
            buttonRemoveChoice.Enabled = IsChoiceProperty && !readOnly;
            textBoxAddChoice.Enabled = IsChoiceProperty && !readOnly;
            listBoxChoices.Enabled = IsChoiceProperty && !IsReadOnly;

            // A new property gets prompt text in the add box instead of an empty field.
            if (_property == null && textBoxAddChoice.Enabled)
            {
                textBoxAddChoice.Text = "Enter Choice #1";
            }
            if (_property != null)
            {
                // A sealed property disables the whole group, whatever the per-control flags above
                // were set to.
                groupBox1.Enabled = !_property.IsSealed;
            }
        }

        /// <summary>
        /// With no property it only sets enabled states. Otherwise it clears the list and loads
        /// values only for the four list-based property types.
        /// </summary>
        private void UpdateChoicesDisplay()
        {
            if (_property == null)
            {
                UpdateDisplay();
                return;
            }

            listBoxChoices.Items.Clear();
            textBoxAddChoice.Text = "";

            // choices is only allowed on certain properties
            if (_property.PropertyType == PropertyType.Choice ||
                _property.PropertyType == PropertyType.MultipleChoice ||
                _property.PropertyType == PropertyType.ModStat ||
                _property.PropertyType == PropertyType.OutcomeChoice)
            {
                if (_property.ListValues != null)
                {
                    _originalChoices.AddRange(_property.ListValues);
                    listBoxChoices.Items.AddRange(_property.ListValues.ToArray());
                    // Asks the info store which of this property's values are in use by any item,
                    // so removing them can be confirmed.
                    StringCollection valuesInUse = _property.InfoItemPropertySet.InfoStore.GetChoicesUsedByAnyItem(_property);
                    _choicesInUse.AddRange(valuesInUse);

                }
                // Check-box state is loaded only for the list-based types; other types keep the
                // designer default.
                checkBoxCanAddValues.Checked = _property.CanAddValues;
            }
            UpdateDisplay();
        }

        /// <summary>
        /// True when the property exists but cannot be modified or its property set is read-only; a
        /// new property is never read-only.
        /// </summary>
        private bool IsReadOnly
        {
            get { return (_property != null && (!_property.CanBeModified || _property.InfoItemPropertySet.ReadOnly)); }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Trims the text first. Empty text, a value already in the list or text over 255
        /// characters each show a message and add nothing. For example, "  Red " becomes "Red", and
        /// if "Red" is already listed the ChoiceValueExist message appears.
        /// </summary>
        private void buttonAddChoice_Click(object sender, System.EventArgs e)
        {
            UpdateAddChoiceDisplay();

            String addedChoiceText = textBoxAddChoice.Text.Trim();

            if (!string.IsNullOrEmpty(addedChoiceText) && !listBoxChoices.Items.Contains(addedChoiceText))
            {
                if (addedChoiceText.Length > 255)
                {
                    MessageBoxManager.Instance.Show(this, "Property.InvalidChoiceValue");
                    return;
                }
                else
                {
                    // The list box is sorted, so the new value lands in alphabetical position, not
                    // at the end.
                    listBoxChoices.Items.Add(addedChoiceText);
                    textBoxAddChoice.Text = "";
                    textBoxAddChoice.Focus();
                    UpdateAddChoiceDisplay();
                    RaisePanelChanged();
                }
            }
            else if (addedChoiceText == string.Empty)
            {
                MessageBoxManager.Instance.Show(this, "Property.EmptyChoiceValue");
            }
            else
            {
                MessageBoxManager.Instance.Show(this, "Property.ChoiceValueExist");
            }
        }

        /// <summary>
        /// Handles TextChanged of the add-choice text box.
        /// </summary>
        private void textBoxDefaultValue_TextChanged(object sender, System.EventArgs e)
        {
            UpdateAddChoiceDisplay();
        }

        private void listBoxChoices_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateAddChoiceDisplay();
        }

        /// <summary>
        /// The removed value is copied into the add box, so it can be edited and added back.
        /// </summary>
        private void buttonRemoveChoice_Click(object sender, System.EventArgs e)
        {
            if (listBoxChoices.SelectedItem == null)
            {
                return;
            }

            bool ok = true;
            // so that we don't accidentally delete values people have stored
            if (_choicesInUse.Contains(listBoxChoices.SelectedItem))
            {
                if (MessageBoxManager.Instance.Show(this, "Property.ChoiceInUse") != DialogResult.Yes)
                {
                    ok = false;
                }
            }

            if (ok)
            {
                textBoxAddChoice.Text = listBoxChoices.SelectedItem.ToString();
                listBoxChoices.Items.Remove(listBoxChoices.SelectedItem);
                RaisePanelChanged();
                UpdateAddChoiceDisplay();
            }
        }

        #endregion

        /// <summary>
        /// A choice property with an empty list is invalid, so the form cannot save it.
        /// </summary>
        public override bool IsValid()
        {
            if (IsChoiceProperty && listBoxChoices.Items.Count == 0) // a choice prop must have a choice
                return false;
            return true;
        }

        /// <summary>
        /// Only the text before the first semicolon is compared, case-sensitively. With the list
        /// [Blue, Red], "Red;Blue" passes unchanged, while "Green" fails and is replaced with
        /// "Blue". An empty list replaces any non-empty default with an empty string.
        /// </summary>
        public override bool DefaultValueIsValid(string currentDefaultValue, out string fixedDefaultValue)
        {
            // only do for choice and multiple choice
            if (!IsChoiceProperty)
            {
                fixedDefaultValue = currentDefaultValue;
                return true;
            }

            // if an empty default value, it's fine
            if (string.IsNullOrEmpty(currentDefaultValue))
            {
                fixedDefaultValue = currentDefaultValue;
                return true;
            }

            // Get the default values (only the first one is used)
            foreach (string compareStr in listBoxChoices.Items)
            {
                if (string.Compare(currentDefaultValue.Split(StringSplits.SemiColon)[0], compareStr, false) == 0)
                {
                    fixedDefaultValue = currentDefaultValue;
                    return true;
                }
            }

            // not equals any, so return the first item
            if (listBoxChoices.Items.Count > 0)
            {
                // Because the list is sorted, the replacement is the alphabetically first choice.
                fixedDefaultValue = listBoxChoices.Items[0].ToString();
                return false;
            }

            // no items
            fixedDefaultValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Choices are rewritten only when the count changes or some value is missing from the
        /// snapshot, so order alone never triggers a write. For example, [A, B] to [B, A] writes
        /// nothing, while [A, B] to [A, C] writes. The list never holds duplicates, so this test is
        /// exact.
        /// </summary>
        public override void UpdateProperty(InfoItemProperty property)
        {
            // if its not a choices property, return
            if (!IsChoiceProperty)
            {
                return;
            }
            List<string> newChoices = new List<string>();
            if (IsChoiceProperty)    // if its a choices property
            {
                foreach (var value in listBoxChoices.Items)
                {
                    newChoices.Add(value.ToString());
                }
            }

            bool updateChoices = false;

            if (newChoices.Count != _originalChoices.Count)
            {
                updateChoices = true;
            }
            else
            {
                foreach (string choice in newChoices)
                {
                    if (!_originalChoices.Contains(choice))
                    {
                        updateChoices = true;
                        break;
                    }
                }
            }

            if (updateChoices)
            {
                property.SetListValues(newChoices);
            }

            // For choice properties the check-box value is written every time, even when the list
            // is unchanged.
            property.CanAddValues = checkBoxCanAddValues.Checked;
        }

        #region Private methods
        /// <summary>
        /// Enables the buttons only from the choice-property flag; the read-only check from
        /// UpdateDisplay is not repeated here.
        /// </summary>
        private void UpdateAddChoiceDisplay()
        {
            buttonAddChoice.Enabled = IsChoiceProperty;
            buttonRemoveChoice.Enabled = IsChoiceProperty;
        }

        #endregion

        /// <summary>
        /// While the add box has focus, pressing Enter triggers Add instead of the form's OK
        /// button.
        /// </summary>
        private void textBoxAddChoice_GotFocus(object sender, EventArgs e)
        {
            if (EditPropForm != null)
            {
                EditPropForm.AcceptButton = buttonAddChoice;
            }
        }

        /// <summary>
        /// Leaving the add box gives Enter back to the OK button the host supplied in CmdOk.
        /// </summary>
        private void textBoxAddChoice_LostFocus(object sender, EventArgs e)
        {
            if (EditPropForm != null)
            {
                EditPropForm.AcceptButton = CmdOk;
            }
        }


    }
}
