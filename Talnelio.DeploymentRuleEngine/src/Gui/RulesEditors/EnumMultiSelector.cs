/*
 * A dialog that lists an enum's display names as check boxes and returns the checked ones combined
 * into one enum value. The constructor reads the display-name map and drops values whose
 * UsableLocationAttribute rules out the requested store location or store type. It binds the
 * remaining values as key/display pairs, pre-checks the keys contained in the initial value, and
 * resizes the list and the form to fit. SelectedValue reverses this by joining the checked key
 * names and parsing them back into the enum type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public partial class EnumMultiSelector : Form
    {
        private readonly Type _enumType;

        /// <summary>
        /// The shorter overloads chain down with defaults: initial value 0, location Both and store
        /// type SharePoint, which the filter below treats as no restriction.
        /// </summary>
        public EnumMultiSelector(Type enumType, string enumTitle)
			: this(enumType, enumTitle, 0)
        {
        }

        public EnumMultiSelector(Type enumType, string enumTitle, object selectedValue)
            : this(enumType, enumTitle, selectedValue,InfoStoreLocation.Both)
        {
        }

        public EnumMultiSelector(Type enumType, string enumTitle, object selectedValue, InfoStoreLocation infoStoreLocation)
            : this(enumType, enumTitle, selectedValue, infoStoreLocation, InfoStoreType.SharePoint)
        {
        }
        
        public EnumMultiSelector(Type enumType, string enumTitle, object selectedValue, InfoStoreLocation infoStoreLocation, InfoStoreType infoStoreType)
        {
            InitializeComponent();
            _enumType = enumType;
            Dictionary<object, string> values = EnumDisplayNameAttribute.GetDisplayNames(enumType);
            List<KeyValuePair<object, string>> pairs = new List<KeyValuePair<object, string>>(values.Count);
            foreach (KeyValuePair<object, string> pair in values)
            {
                FieldInfo fieldInfo = pair.Key.GetType().GetField(pair.Key.ToString());
                if (fieldInfo != null)
                {
                    // A value with no such attribute, or whose name matches no field, is kept
                    // without filtering.
                    object[] customAttributes = fieldInfo.GetCustomAttributes(typeof (UsableLocationAttribute), true);
                    bool valid = true;
                    if (customAttributes.Length > 0)
                    {
                        foreach (UsableLocationAttribute usableLocationAttribute in customAttributes)
                        {
                            // Both, on the request or on the attribute, matches any location, and
                            // SharePoint plays the same wildcard role for store type. A single
                            // mismatching attribute excludes the value.
                            if (infoStoreLocation != InfoStoreLocation.Both && usableLocationAttribute.InfoStoreLocation != InfoStoreLocation.Both && usableLocationAttribute.InfoStoreLocation != infoStoreLocation)
                            {
                                valid = false;
                                break;
                            }
                            if (infoStoreType != InfoStoreType.SharePoint && usableLocationAttribute.InfoStoreType != InfoStoreType.SharePoint && usableLocationAttribute.InfoStoreType != infoStoreType)
                            {
                                valid = false;
                                break;
                            }
                        }
                    }
                    if (!valid)
                        continue;
                }
                pairs.Add(pair);
            }
            Text = enumTitle + " Selector";
            label1.Text = enumTitle + ":";
            checkedListBox1.DataSource = pairs;
            checkedListBox1.DisplayMember = "Value";
            checkedListBox1.ValueMember = "Key";
            checkedListBox1.SuspendLayout();
            SelectItems(selectedValue);
            checkedListBox1.Left = label1.Left + label1.Width + 6;
            // With the designer's 34-pixel label at x 10, this gives Left 10 + 34 + 6 = 50 and
            // Width 221, matching the designed placement.
            checkedListBox1.Width = 255 - label1.Width;
            checkedListBox1.IntegralHeight = true;
            // The list box grows to its PreferredHeight plus 8 pixels and the form grows by the
            // same delta, which keeps room for the bottom-anchored buttons. For example, Height 19
            // and PreferredHeight 49 give size 38.
            int size = 8 + checkedListBox1.PreferredHeight - checkedListBox1.Height;
            checkedListBox1.Height += size;
            checkedListBox1.ResumeLayout();
            Height += size;
        }

        private void SelectItems(object selectedValue)
        {
            // Any failure, such as a selectedValue that Enum.ToObject cannot convert, is swallowed
            // and leaves every box unchecked.
            try
            {
                // For a flags value, ToString yields comma-separated names such as "A, B". Each
                // name is parsed back on its own so it can be matched against a bound key.
                string selectedNames = Enum.ToObject(_enumType, selectedValue).ToString();
                if (!string.IsNullOrEmpty(selectedNames))
                {
                    List<object> items = new List<object>();
                    foreach (string value in selectedNames.Split(StringSplits.Comma))
                    {
                        items.Add(Enum.Parse(_enumType, value.Trim()));
                    }
                    for (int i = 0; i < checkedListBox1.Items.Count; i++)
                    {
                        object key = ((KeyValuePair<object, string>)checkedListBox1.Items[i]).Key;
                        if (items.Contains(key))
                        {
                            checkedListBox1.SetItemChecked(i, true);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public object SelectedValue
        {
            get
            {
                List<string> items = new List<string>(checkedListBox1.CheckedItems.Count);
                foreach (object item in checkedListBox1.CheckedItems)
                {
                    items.Add(((KeyValuePair<object, string>) item).Key.ToString());
                }
                // With nothing checked the result is the enum's 0 value. Otherwise, checked A and
                // B produce "A, B", which parses to A | B.
                if(items.Count == 0)
                    return Enum.Parse(_enumType,"0");
                return Enum.Parse(_enumType, String.Join(", ", items.ToArray()));
            }
        }
    }
}
