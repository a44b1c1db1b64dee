using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Dialog that picks one value of an enum, shown by its display name. The single-choice form of
    /// <see cref="EnumMultiSelector"/>: the values are filtered by their UsableLocation attributes
    /// the same way, and OK stays disabled until a value is chosen.
    /// </summary>
    public class EnumSelector : Form
    {
        public EnumSelector(Type enumType, string enumTitle, object selectedValue)
            : this(enumType, enumTitle, selectedValue, InfoStoreLocation.Both)
        {
        }

        public EnumSelector(Type enumType, string enumTitle, object selectedValue, InfoStoreLocation infoStoreLocation)
            : this(enumType, enumTitle, selectedValue, infoStoreLocation, InfoStoreType.SharePoint)
        {
        }

        /// <summary>
        /// The selected value may be given as the enum value or as its name.
        /// </summary>
        public EnumSelector(Type enumType, string enumTitle, object selectedValue, InfoStoreLocation infoStoreLocation, InfoStoreType infoStoreType)
        {
            InitializeComponent();
            Text = enumTitle + " Selector";
            labelTitle.Text = enumTitle + ":";
            string selectedName = selectedValue == null ? string.Empty : selectedValue.ToString();
            foreach (KeyValuePair<object, string> pair in EnumDisplayNameAttribute.GetDisplayNames(enumType))
            {
                if (!IsUsable(pair.Key, infoStoreLocation, infoStoreType))
                    continue;
                int index = comboBoxValues.Items.Add(new Choice(pair.Key, pair.Value));
                if (pair.Key.ToString() == selectedName)
                    comboBoxValues.SelectedIndex = index;
            }
            buttonOK.Enabled = comboBoxValues.SelectedIndex >= 0;
        }

        /// <summary>
        /// A value without UsableLocation attributes is always shown; Both for location and
        /// SharePoint for type act as wildcards on either side.
        /// </summary>
        private static bool IsUsable(object value, InfoStoreLocation infoStoreLocation, InfoStoreType infoStoreType)
        {
            FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
            if (fieldInfo == null)
                return true;
            foreach (UsableLocationAttribute attribute in fieldInfo.GetCustomAttributes(typeof(UsableLocationAttribute), true))
            {
                if (infoStoreLocation != InfoStoreLocation.Both && attribute.InfoStoreLocation != InfoStoreLocation.Both && attribute.InfoStoreLocation != infoStoreLocation)
                    return false;
                if (infoStoreType != InfoStoreType.SharePoint && attribute.InfoStoreType != InfoStoreType.SharePoint && attribute.InfoStoreType != infoStoreType)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The chosen enum value, or null while none is chosen.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                Choice choice = comboBoxValues.SelectedItem as Choice;
                return choice == null ? null : choice.Value;
            }
        }

        private void comboBoxValues_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = comboBoxValues.SelectedIndex >= 0;
        }

        private sealed class Choice
        {
            internal Choice(object value, string displayName)
            {
                Value = value;
                DisplayName = displayName;
            }

            internal object Value { get; private set; }
            private string DisplayName { get; set; }

            public override string ToString()
            {
                return DisplayName;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.comboBoxValues = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(197, 46);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(116, 46);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(12, 15);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(34, 13);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Type:";
            // 
            // comboBoxValues
            // 
            this.comboBoxValues.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxValues.Location = new System.Drawing.Point(95, 12);
            this.comboBoxValues.Name = "comboBoxValues";
            this.comboBoxValues.Size = new System.Drawing.Size(177, 21);
            this.comboBoxValues.TabIndex = 1;
            this.comboBoxValues.SelectedIndexChanged += new System.EventHandler(this.comboBoxValues_SelectedIndexChanged);
            // 
            // EnumSelector
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(284, 81);
            this.Controls.Add(this.comboBoxValues);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnumSelector";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Type Selector";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button buttonCancel;
        private Button buttonOK;
        private Label labelTitle;
        private ComboBox comboBoxValues;
    }
}
