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
    public class EnumSelector : SelectorDialog
    {
        /// <summary>
        /// The selected value may be given as the enum value or as its name.
        /// </summary>
        public EnumSelector(Type enumType, string enumTitle, object selectedValue, InfoStoreLocation infoStoreLocation = InfoStoreLocation.Both, InfoStoreType infoStoreType = InfoStoreType.SharePoint)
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
            this.labelTitle = CreateLabel("labelTitle", "Type:", 12, 15, 0);
            this.comboBoxValues = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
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
            this.Controls.Add(this.comboBoxValues);
            this.Controls.Add(this.labelTitle);
            this.InitializeDialog("EnumSelector", "Type Selector", 284, 81, 2, true);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label labelTitle;
        private ComboBox comboBoxValues;
    }
}
