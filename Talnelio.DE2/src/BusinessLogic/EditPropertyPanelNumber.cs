/*
 * Edits the numeric settings of a property: minimum, maximum, show-as-percentage and decimal
 * places, all kept as extra data on the property. UpdateDisplay copies the extra data into the
 * controls, and UpdateProperty writes the controls back to a property. Percentages are stored as
 * fractions but shown multiplied by 100, so 0.25 is stored and 25 is displayed. IsValid and
 * DefaultValueIsValid check the typed bounds and a default value against them. Typing in either
 * bound box raises the panel-changed notification.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Panel for numeric properties
    /// </summary>
    public class EditPropertyPanelNumber : EditPropertyPanel
    {
        /// <summary>
        /// Log name that UpdateProperty writes to when storing the min or max extra data throws.
        /// </summary>
        protected const string ConversionErrorLogName = "ConversionErrors";

        #region Constructor
        /// <summary>
        /// Default ctor
        /// </summary>
        public EditPropertyPanelNumber(InfoStore infoStore, PropertyType propertyType, InfoItemProperty property)
			: base(infoStore, propertyType, property)
        {
            _property = property;
            _infoStore = infoStore;

            // Creates the controls, so it must run before UpdateDisplay, which reads and sets
            // them.
            InitializeComponent();

            UpdateDisplay();
        }
        #endregion Constructor


        #region Public methods


        /// <summary>
        /// An empty box means no bound, but non-empty text must parse as a double. When both bounds
        /// parse, max must not be below min: min "10" with max "5" fails, and min "" with max "abc"
        /// fails too.
        /// </summary>
        public override bool IsValid()
        {
            double minValue, maxValue;

            if (!string.IsNullOrEmpty(textBoxMaxValue.Text))
            {
                if (!double.TryParse(textBoxMaxValue.Text, out maxValue))
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(textBoxMinValue.Text))
            {
                if (!double.TryParse(textBoxMinValue.Text, out minValue))
                {
                    return false;
                }
            }

            // If both are parsable, then the maximum should be greater than or equal to the minimum
            if (double.TryParse(textBoxMinValue.Text, out minValue) &&
                double.TryParse(textBoxMaxValue.Text, out maxValue) &&
                maxValue < minValue)
            {
                return false;
            }

            return true;
        }


		/// <summary>
		/// Checks a default value against the bounds as typed in the boxes; a bound box that does
		/// not parse is ignored. With min "0" and max "100", "150" gives false with an empty fixed
		/// value, and "50" gives true unchanged. Empty input gives true, while unparsable text
		/// gives false; both set the fixed value to empty.
		/// </summary>
		public override bool DefaultValueIsValid(string currentDefaultValue, out string fixedDefaultValue)
        {
			double value;
			if (double.TryParse(currentDefaultValue, out value))
			{
				double minValue;
				if (double.TryParse(textBoxMinValue.Text, out minValue))
				{
					if (value < minValue)
					{
						fixedDefaultValue = string.Empty;
						return false;
					}
				}

				double maxValue;
				if (double.TryParse(textBoxMaxValue.Text, out maxValue))
				{
					if (value > maxValue)
					{
						fixedDefaultValue = string.Empty;
						return false;
					}
				}

				fixedDefaultValue = currentDefaultValue;
				return true;
			}

			// Nothing or random data
			fixedDefaultValue = string.Empty;
			if (string.IsNullOrEmpty(currentDefaultValue))
			{
				return true;
			}
			return false;
        }


        /// <summary>
        /// Each extra-data key is read in its own try block, so a bad value leaves that control as
        /// it was and the other keys are still shown.
        /// </summary>
        public override void UpdateDisplay()
        {
            // Reset values in the textboxes in case the _property is empty
            if (_property == null)
            {
                if (!checkBoxIsPercentage.Checked)
                    checkBoxIsPercentage.Checked = false;

                // We'll reset this one in case the _property is empty.
                this.comboBoxDecimalPlaces.SelectedItem = this.comboBoxDecimalPlaces.Items[0];

                return;
            }

            bool isPercentage = false;

            //This property is set if the user ticks the checkbox for displaying the value as a percentage.
            #region Show as percentage: checkbox
            try
            {
                string percentageString = _property.GetExtraData("Percentage");
                if (!String.IsNullOrEmpty(percentageString))
                {
                    // bool.Parse ignores case, so it reads back the "TRUE"/"FALSE" strings that
                    // UpdateProperty writes.
                    isPercentage = bool.Parse(percentageString);

                    checkBoxIsPercentage.Checked = isPercentage;
                }
            }
            catch (Exception) { }
            #endregion

            #region Maximum value
            try
            {
                string maxValueString = _property.GetExtraData("PropertyMaxIntegerEntry");
                if (!String.IsNullOrEmpty(maxValueString))
                {
                    // The percentage flag was read above, so a stored 0.25 is shown here as 25.
                    Double maxValueDouble = Double.Parse(maxValueString);

                    // if it's set to display percentages, we need to display the numeral version of the percentages
                    if (isPercentage)
                        maxValueDouble *= 100;

                    textBoxMaxValue.Text = maxValueDouble.ToString();
                }
            }
            catch (Exception) { }
            #endregion

            #region Minimum value
            try
            {
                string minValueString = _property.GetExtraData("PropertyMinIntegerEntry");
                if (!String.IsNullOrEmpty(minValueString))
                {
                    Double minValueDouble = Double.Parse(minValueString);

                    // if it's set to display percentages, we need to display the numeral version of the percentages
                    if (isPercentage)
                        minValueDouble *= 100;

                    textBoxMinValue.Text = minValueDouble.ToString();
                }
            }
            catch (Exception) { }
            #endregion

            #region Decimal places
            try
            {
                string decimalPlacesString = _property.GetExtraData("Decimals");
                if (!String.IsNullOrEmpty(decimalPlacesString))
                {
                    // A stored "2" selects Items[3], which is the item "2". A value above 5
                    // indexes past the list and throws, and that error is swallowed here.
                    int decimalPlaces = Int32.Parse(decimalPlacesString);

                    // the actual items in the combo box are "automatic", 0, 1, 2, etc., so we need to increment in order to get the actual item
                    this.comboBoxDecimalPlaces.SelectedItem = this.comboBoxDecimalPlaces.Items[decimalPlaces + 1];
                }
                else
                    this.comboBoxDecimalPlaces.SelectedItem = this.comboBoxDecimalPlaces.Items[0];
            }
            catch (Exception) { }
            #endregion
        }


        /// <summary>
        /// Reverses UpdateDisplay: an empty bound box removes its key, and a percentage bound is
        /// divided by 100 before storing, so 25 becomes "0.25".
        /// </summary>
        public override void UpdateProperty(InfoItemProperty property)
        {
            try
            {
                if (!String.IsNullOrEmpty(textBoxMaxValue.Text))
                {
                    Double maxValue;
                    Double.TryParse(textBoxMaxValue.Text, out maxValue);

                    // if it's set to display percentages, we need to adjust to the percentage scale
                    if (checkBoxIsPercentage.Checked)
                        maxValue /= 100;

		            property.SetExtraData("PropertyMaxIntegerEntry", maxValue.ToString());
                }
                else
                {
                    property.RemoveExtraData("PropertyMaxIntegerEntry");
                }
                
            }
            catch (Exception ex)
            {
                // The error is logged with the property name, and the minimum is still processed
                // afterwards.
                Log.WriteLine(ConversionErrorLogName, "Could not convert MaxValue extra data of property {0}", property.Name, ex );
            }

            try
            {
                if (!String.IsNullOrEmpty(textBoxMinValue.Text))
                {
                    Double minValue;
                    Double.TryParse(textBoxMinValue.Text, out minValue);

                    // if it's set to display percentages, we need to adjust to the percentage scale
                    if (checkBoxIsPercentage.Checked)
                        minValue /= 100;

		            property.SetExtraData("PropertyMinIntegerEntry", minValue.ToString());
                }
                else
                {
                    property.RemoveExtraData("PropertyMinIntegerEntry");
                }
                
            }
            catch (Exception ex)
            {
                Log.WriteLine(ConversionErrorLogName, "Could not convert MinValue extra data of property {0}", property.Name, ex);
            }

            // the items on the list are 'automatic', '0', '1', '2' etc., so we'll set the value to be 1 less than the actual item
            // if the user chooses 'automatic' (which is indexed 0), the extra data will be removed completely

            if (checkBoxIsPercentage.Checked)
                property.SetExtraData("Percentage", "TRUE");
                else
                    property.SetExtraData("Percentage", "FALSE");

            // Index 3 stores "2". When "Automatic" is selected, the key is removed unless the
            // value is a percentage, in which case "2" is stored.
            if (comboBoxDecimalPlaces.SelectedIndex >= 1)
                property.SetExtraData("Decimals", comboBoxDecimalPlaces.SelectedItem.ToString());
                else if (checkBoxIsPercentage.Checked)
                    property.SetExtraData("Decimals", "2");
                else
                    property.RemoveExtraData("Decimals");
        }
        #endregion Public methods

        #region Private methods
        #region Form controls
        private void InitializeComponent()
        {
            this.checkBoxIsPercentage = new System.Windows.Forms.CheckBox();
            this.textBoxMinValue = new System.Windows.Forms.TextBox();
            this.textBoxMaxValue = new System.Windows.Forms.TextBox();
            this.labelMinValue = new System.Windows.Forms.Label();
            this.labelMaxValue = new System.Windows.Forms.Label();
            this.comboBoxDecimalPlaces = new System.Windows.Forms.ComboBox();
            this.labelNumOfDecimal = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.labelNumOfDecimalPlaces = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxIsPercentage
            // 
            this.checkBoxIsPercentage.AutoSize = true;
            this.checkBoxIsPercentage.Location = new System.Drawing.Point(11, 152);
            this.checkBoxIsPercentage.Name = "checkBoxIsPercentage";
            this.checkBoxIsPercentage.Size = new System.Drawing.Size(207, 17);
            this.checkBoxIsPercentage.TabIndex = 0;
            this.checkBoxIsPercentage.Text = "Show as percentage (for example, 5%)";
            this.checkBoxIsPercentage.UseVisualStyleBackColor = true;
            // 
            // textBoxMinValue
            // 
            this.textBoxMinValue.Location = new System.Drawing.Point(44, 48);
            this.textBoxMinValue.Name = "textBoxMinValue";
            this.textBoxMinValue.Size = new System.Drawing.Size(85, 20);
            this.textBoxMinValue.TabIndex = 0;
            this.textBoxMinValue.TextChanged += new System.EventHandler(this.textBoxMinValue_TextChanged);
            // 
            // textBoxMaxValue
            // 
            this.textBoxMaxValue.Location = new System.Drawing.Point(44, 74);
            this.textBoxMaxValue.Name = "textBoxMaxValue";
            this.textBoxMaxValue.Size = new System.Drawing.Size(85, 20);
            this.textBoxMaxValue.TabIndex = 0;
            this.textBoxMaxValue.TextChanged += new System.EventHandler(this.textBoxMaxValue_TextChanged);
            // 
            // labelMinValue
            // 
            this.labelMinValue.AutoSize = true;
            this.labelMinValue.Location = new System.Drawing.Point(8, 51);
            this.labelMinValue.Name = "labelMinValue";
            this.labelMinValue.Size = new System.Drawing.Size(27, 13);
            this.labelMinValue.TabIndex = 1;
            this.labelMinValue.Text = "Min:";
            // 
            // labelMaxValue
            // 
            this.labelMaxValue.AutoSize = true;
            this.labelMaxValue.Location = new System.Drawing.Point(8, 77);
            this.labelMaxValue.Name = "labelMaxValue";
            this.labelMaxValue.Size = new System.Drawing.Size(30, 13);
            this.labelMaxValue.TabIndex = 2;
            this.labelMaxValue.Text = "Max:";
            // 
            // comboBoxDecimalPlaces
            // 
            this.comboBoxDecimalPlaces.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDecimalPlaces.FormattingEnabled = true;
            this.comboBoxDecimalPlaces.Items.AddRange(new object[] {
            "Automatic",
            "0",
            "1",
            "2",
            "3",
            "4",
            "5"});
            this.comboBoxDecimalPlaces.Location = new System.Drawing.Point(11, 125);
            this.comboBoxDecimalPlaces.Name = "comboBoxDecimalPlaces";
            this.comboBoxDecimalPlaces.Size = new System.Drawing.Size(90, 21);
            this.comboBoxDecimalPlaces.TabIndex = 3;
            // 
            // labelNumOfDecimal
            // 
            this.labelNumOfDecimal.Location = new System.Drawing.Point(8, 16);
            this.labelNumOfDecimal.Name = "labelNumOfDecimal";
            this.labelNumOfDecimal.Size = new System.Drawing.Size(219, 29);
            this.labelNumOfDecimal.TabIndex = 4;
            this.labelNumOfDecimal.Text = "You can specify a minimum and maximum allowed value: ";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.labelNumOfDecimalPlaces);
            this.groupBox2.Controls.Add(this.textBoxMinValue);
            this.groupBox2.Controls.Add(this.labelMinValue);
            this.groupBox2.Controls.Add(this.labelMaxValue);
            this.groupBox2.Controls.Add(this.labelNumOfDecimal);
            this.groupBox2.Controls.Add(this.textBoxMaxValue);
            this.groupBox2.Controls.Add(this.comboBoxDecimalPlaces);
            this.groupBox2.Controls.Add(this.checkBoxIsPercentage);
            this.groupBox2.Location = new System.Drawing.Point(3, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(233, 185);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Details:";
            // 
            // labelNumOfDecimalPlaces
            // 
            this.labelNumOfDecimalPlaces.AutoSize = true;
            this.labelNumOfDecimalPlaces.Location = new System.Drawing.Point(8, 105);
            this.labelNumOfDecimalPlaces.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.labelNumOfDecimalPlaces.Name = "labelNumOfDecimalPlaces";
            this.labelNumOfDecimalPlaces.Size = new System.Drawing.Size(135, 13);
            this.labelNumOfDecimalPlaces.TabIndex = 5;
            this.labelNumOfDecimalPlaces.Text = "Number of decimal places: ";
            // 
            // EditPropertyPanelNumber
            // 
            this.Controls.Add(this.groupBox2);
            this.Name = "EditPropertyPanelNumber";
            this.Size = new System.Drawing.Size(239, 191);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion Form controls

        #region Event handlers
        /// <summary>
        /// Only the two bound boxes are wired to RaisePanelChanged; the checkbox and the combo box
        /// raise nothing from this panel.
        /// </summary>
        private void textBoxMinValue_TextChanged(object sender, EventArgs e)
        {
            RaisePanelChanged();
        }

        private void textBoxMaxValue_TextChanged(object sender, EventArgs e)
        {
            RaisePanelChanged();
        }
        #endregion Event handlers

        #endregion Private methods


        #region Private member variables
		private CheckBox checkBoxIsPercentage;
		private TextBox textBoxMinValue;
		private TextBox textBoxMaxValue;
        private Label labelMinValue;
		private Label labelMaxValue;
        /// <summary>
        /// The items are "Automatic" followed by "0" to "5", so each item's index is its number of
        /// decimal places plus one.
        /// </summary>
        private ComboBox comboBoxDecimalPlaces;
        private Label labelNumOfDecimal;
        private GroupBox groupBox2;
        private Label labelNumOfDecimalPlaces;
        #endregion Private member variables
    }
}
