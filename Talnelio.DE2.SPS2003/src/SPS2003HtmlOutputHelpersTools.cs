/*
 * Provides property-editor panels for currency, date/time and note properties, plus two commands
 * that connect to and deploy to an SPS store without a GUI. The panels load their settings from
 * the property's extra-data entries, either when they are built or when they are shown. They check
 * the user's input and then write the settings back through UpdateProperty, which the host calls
 * with the edited property. The currency panel keeps a map from the displayed region-and-currency
 * text to a culture, so the choice can be saved as an LCID. The commands take a configuration
 * object, prepare the info store and then run an inner connect or deploy command. They collect
 * progress in a Status report and turn any exception into a false result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPWebServicesHelper;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Summary description for EditPropertyPanelCurrency.
    /// </summary>
    public class EditPropertyPanelCurrency : EditPropertyPanel
    {
        #region data members
        /// <summary>
        /// Name of the log that UpdateProperty writes to when storing the minimum or maximum fails.
        /// </summary>
        protected const string ConversionErrorLogName = "ConversionErrors";

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelCurrencyFormat;
        private System.Windows.Forms.ComboBox comboBoxCultures;
        private System.Windows.Forms.Label labelNumOfDecimalPlaces;
        private System.Windows.Forms.TextBox textBoxMinValue;
        private System.Windows.Forms.Label labelMinValue;
        private System.Windows.Forms.Label labelMaxValue;
        private System.Windows.Forms.Label labelNumOfDecimal;
        private System.Windows.Forms.TextBox textBoxMaxValue;
        private System.Windows.Forms.ComboBox comboBoxDecimalPlaces;
   
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Maps each combo-box text of the form "RegionEnglishName(CurrencyEnglishName)" to the
        /// culture that produced it. The constructor fills it, and DefaultValueIsValid and
        /// UpdateProperty look up the selected text here, so every item in comboBoxCultures has a
        /// key.
        /// </summary>
        private readonly Dictionary<string, System.Globalization.CultureInfo> _currencyToCulture = new Dictionary<string, System.Globalization.CultureInfo>();
        #endregion

        #region constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="infoStore"></param>
        /// <param name="propertyType"></param>
        /// <param name="property"></param>
        public EditPropertyPanelCurrency(Talnelio.DE2.BusinessLogic.InfoStore infoStore, Talnelio.DE2.BusinessLogic.PropertyType propertyType, Talnelio.DE2.BusinessLogic.InfoItemProperty property)
            : base( infoStore, propertyType, property )
        {
            //
            // Required designer support.
            //
            InitializeComponent();

            this.comboBoxCultures.DisplayMember = "DisplayName";
            this.comboBoxCultures.ValueMember = "LCID";

            List<string> cultureDisplayNames = new List<string>();
            // Builds one entry per distinct region-and-currency pair. Several specific cultures
            // can share a region, and only the first one enumerated is kept, so that culture's
            // LCID is the one saved for the pair.
            foreach (System.Globalization.CultureInfo ci in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures))
            {
                System.Globalization.RegionInfo regionInfo = new System.Globalization.RegionInfo(ci.Name);
                // The Contains check also keeps the dictionary Add below from throwing on a
                // repeated key.
                if (!cultureDisplayNames.Contains(regionInfo.EnglishName + "(" + regionInfo.CurrencyEnglishName + ")"))
                {
                    cultureDisplayNames.Add(regionInfo.EnglishName + "(" + regionInfo.CurrencyEnglishName + ")");
                    _currencyToCulture.Add(regionInfo.EnglishName + "(" + regionInfo.CurrencyEnglishName + ")", ci);
                }
            }

            // Sorting only orders the display; lookups go through the dictionary by text, so item
            // positions need not match the enumeration order.
            cultureDisplayNames.Sort();

            this.comboBoxCultures.Items.AddRange(cultureDisplayNames.ToArray());

            // Starts from the thread's current culture, which is replaced by the stored LCID when
            // one is present and usable.
            System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;
            if (_property != null)
            {
                string lcidStr = _property.GetExtraData("PropertyLCIDEntry");

                if (!string.IsNullOrEmpty(lcidStr))
                {
                    // An LCID that fails to parse or names no known culture is ignored, and the
                    // current culture stays as the preselection.
                    try
                    {
                        currentCulture = new System.Globalization.CultureInfo(int.Parse(lcidStr));
                    }
                    catch { }
                }

                try
                {
                    string MaxValueStr = _property.GetExtraData("PropertyMaxIntegerEntry");

                    if (!string.IsNullOrEmpty(MaxValueStr))
                    {
                        // Parse and ToString both use the current culture, so the stored value is
                        // shown in the user's number format. A malformed value throws into the
                        // empty catch, and the box stays blank.
                        double maxValue = double.Parse(MaxValueStr);
                        this.textBoxMaxValue.Text = maxValue.ToString();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    string MinValueStr = _property.GetExtraData("PropertyMinIntegerEntry");

                    if (!string.IsNullOrEmpty(MinValueStr))
                    {
                        double minValue = double.Parse(MinValueStr);
                        this.textBoxMinValue.Text = minValue.ToString();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // The decimals combo holds "Automatic" at index 0, then "0" to "5", so n
                    // stored decimals sit at index n + 1; e.g. a stored "2" selects Items[3]. A
                    // missing entry selects "Automatic". An index outside the list throws into the
                    // catch and leaves the selection as it was.
                    string NumOfDecimalPlaces = _property.GetExtraData("Decimals");
                    if (!string.IsNullOrEmpty(NumOfDecimalPlaces))
                    {
                        int numOfDecimal = int.Parse(NumOfDecimalPlaces);
                        this.comboBoxDecimalPlaces.SelectedItem = comboBoxDecimalPlaces.Items[numOfDecimal + 1];
                    }
                    else
                    {
                        this.comboBoxDecimalPlaces.SelectedItem = comboBoxDecimalPlaces.Items[0];
                    }

                }
                catch (Exception)
                {
                }
            }

            // Rebuilds the same "Region(Currency)" text used for the items, so the preselected
            // culture can be found by exact string match.
            string currencyEnglishNameAndLCID = new System.Globalization.RegionInfo(currentCulture.Name).EnglishName + "(" + new System.Globalization.RegionInfo(currentCulture.Name).CurrencyEnglishName + ")";
                          
            // FindStringExact returns -1 when no item matches, which leaves nothing selected;
            // IsValid then returns false until the user picks a currency.
            this.comboBoxCultures.SelectedIndex = comboBoxCultures.FindStringExact(currencyEnglishNameAndLCID);      
        }

        #region disposables weapons
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBoxCultures = new System.Windows.Forms.ComboBox();
            this.labelCurrencyFormat = new System.Windows.Forms.Label();
            this.labelNumOfDecimalPlaces = new System.Windows.Forms.Label();
            this.textBoxMinValue = new System.Windows.Forms.TextBox();
            this.labelMinValue = new System.Windows.Forms.Label();
            this.labelMaxValue = new System.Windows.Forms.Label();
            this.labelNumOfDecimal = new System.Windows.Forms.Label();
            this.textBoxMaxValue = new System.Windows.Forms.TextBox();
            this.comboBoxDecimalPlaces = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelNumOfDecimalPlaces);
            this.groupBox1.Controls.Add(this.textBoxMinValue);
            this.groupBox1.Controls.Add(this.labelMinValue);
            this.groupBox1.Controls.Add(this.labelMaxValue);
            this.groupBox1.Controls.Add(this.labelNumOfDecimal);
            this.groupBox1.Controls.Add(this.textBoxMaxValue);
            this.groupBox1.Controls.Add(this.comboBoxDecimalPlaces);
            this.groupBox1.Controls.Add(this.comboBoxCultures);
            this.groupBox1.Controls.Add(this.labelCurrencyFormat);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(240, 192);
            this.groupBox1.TabIndex = 121;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Detail:";
            // 
            // comboBoxCultures
            // 
            this.comboBoxCultures.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxCultures.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCultures.Location = new System.Drawing.Point(6, 32);
            this.comboBoxCultures.Name = "comboBoxCultures";
            this.comboBoxCultures.Size = new System.Drawing.Size(228, 21);
            this.comboBoxCultures.TabIndex = 1;
            // 
            // labelCurrencyFormat
            // 
            this.labelCurrencyFormat.AutoSize = true;
            this.labelCurrencyFormat.Location = new System.Drawing.Point(6, 16);
            this.labelCurrencyFormat.Name = "labelCurrencyFormat";
            this.labelCurrencyFormat.Size = new System.Drawing.Size(84, 13);
            this.labelCurrencyFormat.TabIndex = 0;
            this.labelCurrencyFormat.Text = "Currency format:";
            // 
            // labelNumOfDecimalPlaces
            // 
            this.labelNumOfDecimalPlaces.AutoSize = true;
            this.labelNumOfDecimalPlaces.Location = new System.Drawing.Point(6, 145);
            this.labelNumOfDecimalPlaces.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.labelNumOfDecimalPlaces.Name = "labelNumOfDecimalPlaces";
            this.labelNumOfDecimalPlaces.Size = new System.Drawing.Size(135, 13);
            this.labelNumOfDecimalPlaces.TabIndex = 12;
            this.labelNumOfDecimalPlaces.Text = "Number of decimal places: ";
            // 
            // textBoxMinValue
            // 
            this.textBoxMinValue.Location = new System.Drawing.Point(42, 88);
            this.textBoxMinValue.Name = "textBoxMinValue";
            this.textBoxMinValue.Size = new System.Drawing.Size(85, 20);
            this.textBoxMinValue.TabIndex = 6;
            this.textBoxMinValue.TextChanged += new System.EventHandler(this.textBoxMinValue_TextChanged);
            // 
            // labelMinValue
            // 
            this.labelMinValue.AutoSize = true;
            this.labelMinValue.Location = new System.Drawing.Point(6, 91);
            this.labelMinValue.Name = "labelMinValue";
            this.labelMinValue.Size = new System.Drawing.Size(27, 13);
            this.labelMinValue.TabIndex = 8;
            this.labelMinValue.Text = "Min:";
            // 
            // labelMaxValue
            // 
            this.labelMaxValue.AutoSize = true;
            this.labelMaxValue.Location = new System.Drawing.Point(6, 117);
            this.labelMaxValue.Name = "labelMaxValue";
            this.labelMaxValue.Size = new System.Drawing.Size(30, 13);
            this.labelMaxValue.TabIndex = 9;
            this.labelMaxValue.Text = "Max:";
            // 
            // labelNumOfDecimal
            // 
            this.labelNumOfDecimal.Location = new System.Drawing.Point(6, 56);
            this.labelNumOfDecimal.Name = "labelNumOfDecimal";
            this.labelNumOfDecimal.Size = new System.Drawing.Size(219, 29);
            this.labelNumOfDecimal.TabIndex = 11;
            this.labelNumOfDecimal.Text = "You can specify a minimum and maximum allowed value: ";
            // 
            // textBoxMaxValue
            // 
            this.textBoxMaxValue.Location = new System.Drawing.Point(42, 114);
            this.textBoxMaxValue.Name = "textBoxMaxValue";
            this.textBoxMaxValue.Size = new System.Drawing.Size(85, 20);
            this.textBoxMaxValue.TabIndex = 7;
            this.textBoxMaxValue.TextChanged += new System.EventHandler(this.textBoxMaxValue_TextChanged);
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
            this.comboBoxDecimalPlaces.Location = new System.Drawing.Point(9, 165);
            this.comboBoxDecimalPlaces.Name = "comboBoxDecimalPlaces";
            this.comboBoxDecimalPlaces.Size = new System.Drawing.Size(90, 21);
            this.comboBoxDecimalPlaces.TabIndex = 10;
            // 
            // EditPropertyPanelCurrency
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "EditPropertyPanelCurrency";
            this.Size = new System.Drawing.Size(240, 190);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region implemented callbacks
        /// <summary>
        /// Implemented callback function :
        /// 
        /// Called when the panel is shown to the user 
        /// to let it update it's display to reflect current data
        /// </summary>
        public override void UpdateDisplay()
        {
        }

        /// <summary>
        /// Non implmented callback function :
        /// 
        /// Returns true if the item is current valid.
        /// Any false value will prevent any creation action
        /// 
        /// The function is by default defined to return true
        /// (this has been added to catch bugs resulting from 
        /// an empty behavior).
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            double MinValue, MaxValue;

            // A currency must be chosen, because UpdateProperty and DefaultValueIsValid look up
            // the selected text in _currencyToCulture.
            if (this.comboBoxCultures.SelectedItem == null)
                return false;

            // An empty min or max box means no limit; non-empty text must parse as a double in the
            // current culture.
            if (!string.IsNullOrEmpty(this.textBoxMaxValue.Text) && !double.TryParse(this.textBoxMaxValue.Text, out MaxValue))
                return false;

            if (!string.IsNullOrEmpty(this.textBoxMinValue.Text) && !double.TryParse(this.textBoxMinValue.Text, out MinValue))
                return false;

            // The range check applies only when both boxes parse. E.g. min "10" with max "5"
            // fails, while an empty min with max "5" passes, because parsing the empty text fails
            // and skips the comparison.
            if (double.TryParse(this.textBoxMinValue.Text, out MinValue) && double.TryParse(this.textBoxMaxValue.Text, out MaxValue) && MaxValue < MinValue)
                return false;

            return true;
        }

        /// <summary>
        /// implemented callback :
        /// 
        /// validates if the given default value is valid to the current property type.
        /// 
        /// If the given default value is not valid, returns a false value and the fixed default value 
        /// that should repalce the given value
        /// 
        /// </summary>
        public override bool DefaultValueIsValid(string currentDefaultValue, out string fixedDefaultValue)
        {
            double currencyValue;
            try
            {
                // Parses with NumberStyles.Any under the selected currency's culture, so currency
                // symbols, group separators and parentheses in that culture's format are accepted.
                // An empty default is accepted too. The dictionary lookup runs first, so with no
                // currency selected the null SelectedItem throws into the catch, and even an empty
                // default is rejected.
                if (double.TryParse(currentDefaultValue, System.Globalization.NumberStyles.Any, _currencyToCulture[comboBoxCultures.SelectedItem.ToString()], out currencyValue) ||
                    string.IsNullOrEmpty(currentDefaultValue))
                {
                    fixedDefaultValue = currentDefaultValue;
                    return true;
                }
            }
            catch
            { }
            // A rejected value is paired with an empty string as the fixed default.
            fixedDefaultValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Non Implmented callback function :
        /// 
        /// Allows the editor panel to update the currently edited property
        /// </summary>
        /// <param name="property"></param>
        public override void UpdateProperty(Talnelio.DE2.BusinessLogic.InfoItemProperty property)
        {
            // Callers should check IsValid first; an invalid panel throws here before any extra
            // data is changed.
            if( !this.IsValid() )
                throw new InvalidOperationException();
            
            try
            {
                // A non-empty max is stored as re-formatted by double.ToString in the current
                // culture; an empty box removes the stored entry.
                if (!string.IsNullOrEmpty(this.textBoxMaxValue.Text))
                {
                    double maxValue;
                    double.TryParse(this.textBoxMaxValue.Text, out maxValue);

                    property.SetExtraData("PropertyMaxIntegerEntry", maxValue.ToString());
                }
                else
                {
                    property.RemoveExtraData("PropertyMaxIntegerEntry");
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and does not stop the min, decimals and culture settings
                // below from being written.
                Log.WriteLine(ConversionErrorLogName, "Could not convert MaxValue extra data of property {0}", property.Name, ex);
            }

            try
            {
                if (!string.IsNullOrEmpty(this.textBoxMinValue.Text))
                {
                    double minValue;
                    double.TryParse(this.textBoxMinValue.Text, out minValue);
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
            // Index 0 ("Automatic") and no selection remove the entry; any other index stores the
            // item's own text, e.g. index 3 stores "2".
            if (comboBoxDecimalPlaces.SelectedIndex >= 1)
            {
                property.SetExtraData("Decimals", comboBoxDecimalPlaces.SelectedItem.ToString());
            }
            else
            {
                property.RemoveExtraData("Decimals");
            }

            // Saves the culture as its LCID number, the same form the constructor reads back with
            // int.Parse.
            property.SetExtraData("PropertyLCIDEntry",
                _currencyToCulture[this.comboBoxCultures.SelectedItem.ToString()].LCID.ToString());
            
        }
        #endregion

        #region Event Members

        /// <summary>
        /// Edits to min and max notify the base panel through RaisePanelChanged; the two combo
        /// boxes have no such handler here.
        /// </summary>
        private void textBoxMinValue_TextChanged(object sender, EventArgs e)
        {
            this.RaisePanelChanged();
        }

        private void textBoxMaxValue_TextChanged(object sender, EventArgs e)
        {
            this.RaisePanelChanged();
        }

        #endregion
    }

    /// <summary>
    /// Summary description for EditPropertyPanelDateTime.
    /// </summary>
    public class EditPropertyPanelDateTime : EditPropertyPanel
    {
        #region data members
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButtonDataOnly;
        private System.Windows.Forms.RadioButton radioButtonDateAndTime;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Keyword accepted as a default date in place of a literal date; DefaultValueIsValid
        /// compares it trimmed and case-insensitively.
        /// </summary>
        const string DateTimeDefaultValueTodayIndication = "Today";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        #endregion

        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="infoStore"></param>
        /// <param name="propertyType"></param>
        /// <param name="property"></param>
        public EditPropertyPanelDateTime(Talnelio.DE2.BusinessLogic.InfoStore infoStore, Talnelio.DE2.BusinessLogic.PropertyType propertyType, Talnelio.DE2.BusinessLogic.InfoItemProperty property)
            : base(infoStore, propertyType, property)
        {
            //
            // Required designer support.
            //
            InitializeComponent();
        }

        #region disposables weapons
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #endregion end of constructor

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonDateAndTime = new System.Windows.Forms.RadioButton();
            this.radioButtonDataOnly = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.radioButtonDateAndTime);
            this.groupBox1.Controls.Add(this.radioButtonDataOnly);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(234, 184);
            this.groupBox1.TabIndex = 121;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Date:";
            // 
            // radioButtonDateAndTime
            // 
            this.radioButtonDateAndTime.AutoSize = true;
            this.radioButtonDateAndTime.Location = new System.Drawing.Point(11, 55);
            this.radioButtonDateAndTime.Name = "radioButtonDateAndTime";
            this.radioButtonDateAndTime.Size = new System.Drawing.Size(83, 17);
            this.radioButtonDateAndTime.TabIndex = 1;
            this.radioButtonDateAndTime.TabStop = true;
            this.radioButtonDateAndTime.Text = "Date && &Time";
            this.radioButtonDateAndTime.UseVisualStyleBackColor = true;
            // 
            // radioButtonDataOnly
            // 
            this.radioButtonDataOnly.AutoSize = true;
            this.radioButtonDataOnly.Checked = true;
            this.radioButtonDataOnly.Location = new System.Drawing.Point(11, 32);
            this.radioButtonDataOnly.Name = "radioButtonDataOnly";
            this.radioButtonDataOnly.Size = new System.Drawing.Size(70, 17);
            this.radioButtonDataOnly.TabIndex = 0;
            this.radioButtonDataOnly.TabStop = true;
            this.radioButtonDataOnly.Text = "Date &only";
            this.radioButtonDataOnly.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(115, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Date and Time Format:";
            // 
            // EditPropertyPanelDateTime
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "EditPropertyPanelDateTime";
            this.Size = new System.Drawing.Size(240, 190);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion


        #region implemented callbacks

        /// <summary>
        /// Implemented callback function :
        /// 
        /// Called when the panel is shown to the user 
        /// to let it update it's display to reflect current data.
        /// 
        /// This method should read the data from 'property' and
        /// apply the appropriate radio button
        /// </summary>
        public override void UpdateDisplay()
        {
            // With no property nothing is loaded, and the designer default, date only, stays
            // checked.
            if(_property != null)
            {
                // The cast assumes the edited property is an SPS2003InfoItemProperty, whose
                // DateTimeFormat decides the button state.
                if (((MetaData.SPS2003InfoItemProperty)_property).DateTimeFormat == DateFormatEnum.DateTime)
                {
                    this.radioButtonDateAndTime.Checked = true;
                }
                else
                {
                    this.radioButtonDateAndTime.Checked = false;
                }
                // For a sealed property the whole group, both buttons included, is disabled, so
                // its format cannot be changed.
                if (_property.IsSealed)
                {
                    this.groupBox1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Non implmented callback function :
        /// 
        /// Returns true if the item is currently valid.
        /// Any false value will prevent any creation action
        /// 
        /// The function is by default defined to return true
        /// (this has been added to catch bugs resulting from 
        /// an empty behavior).
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// implemented callback :
        /// 
        /// validates if the given default value is valid to the current property type.
        /// 
        /// If the given default value is not valid, returns a false value and the fixed default value 
        /// that should repalce the given value
        /// 
        /// </summary>
        public override bool DefaultValueIsValid(string currentDefaultValue, out string fixedDefaultValue)
        {
            // An empty value or the keyword in any case with surrounding spaces, e.g. " today ",
            // is accepted and returned as given, untrimmed.
            if (string.IsNullOrEmpty(currentDefaultValue) || string.Equals(currentDefaultValue.Trim(), DateTimeDefaultValueTodayIndication, StringComparison.CurrentCultureIgnoreCase))
            {
                fixedDefaultValue = currentDefaultValue;
                return true;
            }

            try
            {
                System.DateTime dateTimeValue;
                // Any other text must parse as a date in the current culture.
                if (!System.DateTime.TryParse(currentDefaultValue, out dateTimeValue))
                {
                    fixedDefaultValue = string.Empty;
                    return false;
                }

                // the output xml doesn't comply with dates before 1900 and after 8900
                if (dateTimeValue.Year < 1900 || dateTimeValue.Year > 8900)
                {
                    // The bounds are inclusive: a date in 1899 or 8901 is rejected, while
                    // 1900-01-01 and 8900-12-31 pass.
                    fixedDefaultValue = string.Empty;
                    return false;
                }
            }
            catch
            {
                fixedDefaultValue = string.Empty;
                return false;

            }
            fixedDefaultValue = currentDefaultValue;
            return true;
        }

        /// <summary>
        /// Non Implmented callback function :
        /// 
        /// Allows the editor panel to update the currently edited property.
        /// Writes the DateTimeFormat into the infoItemProperty ExtraDataList column entry named 'PropertyDateAndTimeEntry'.
        /// 
        /// </summary>
        /// <param name="property"></param>
        public override void UpdateProperty(Talnelio.DE2.BusinessLogic.InfoItemProperty property)
        {
            // Stores the name of the enum member rather than its number.
            if (radioButtonDateAndTime.Checked)
            {
                property.SetExtraData("PropertyDateAndTimeEntry",
                    DateFormatEnum.DateTime.ToString());
            }
            else
            {
                property.SetExtraData("PropertyDateAndTimeEntry",
                   DateFormatEnum.DateOnly.ToString());
            }
        }
        #endregion
    }

    /// <summary>
    /// Summary description for EditPropertyPanelNote.
    /// </summary>
    public class EditPropertyPanelNote : EditPropertyPanel
    {
        #region data members

        private System.Windows.Forms.GroupBox groupBoxNote;
        private System.Windows.Forms.GroupBox groupBoxNoteTextType;
        private System.Windows.Forms.RadioButton radioButtonEnhancedRichText;
        private System.Windows.Forms.RadioButton radioButtonRichText;
        private System.Windows.Forms.RadioButton radioButtonPlainText;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private readonly System.ComponentModel.IContainer components;
        #endregion

        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="infoStore"></param>
        /// <param name="propertyType"></param>
        /// <param name="property"></param>
        public EditPropertyPanelNote(Talnelio.DE2.BusinessLogic.InfoStore infoStore, Talnelio.DE2.BusinessLogic.PropertyType propertyType, Talnelio.DE2.BusinessLogic.InfoItemProperty property)
            : base(infoStore, propertyType, property)
        {
            //
            // Required designer support.
            //
            InitializeComponent();
        }

        /// <summary>
        /// Shows or hides the whole note group, leaving the panel itself in place.
        /// </summary>
        public void SetEditPropertyPanelNoteVisible(bool visible)
        {
            this.groupBoxNote.Visible = visible;
        }

        /// <summary>
        /// Locks the text-type choice by disabling all three radio buttons; the checked button
        /// keeps its state and UpdateProperty still writes it.
        /// </summary>
        public void HandleRelatedItemProperty()
        {
            this.radioButtonEnhancedRichText.Enabled = false;
            this.radioButtonRichText.Enabled = false;
            this.radioButtonPlainText.Enabled = false;
        }
        #region disposables weapons
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxNote = new System.Windows.Forms.GroupBox();
            this.groupBoxNoteTextType = new System.Windows.Forms.GroupBox();
            this.radioButtonEnhancedRichText = new System.Windows.Forms.RadioButton();
            this.radioButtonRichText = new System.Windows.Forms.RadioButton();
            this.radioButtonPlainText = new System.Windows.Forms.RadioButton();
            this.groupBoxNote.SuspendLayout();
            this.groupBoxNoteTextType.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxNote
            // 
            this.groupBoxNote.Controls.Add(this.groupBoxNoteTextType);
            this.groupBoxNote.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxNote.Location = new System.Drawing.Point(0, -1);
            this.groupBoxNote.Name = "groupBoxNote";
            this.groupBoxNote.Size = new System.Drawing.Size(240, 192);
            this.groupBoxNote.TabIndex = 123;
            this.groupBoxNote.TabStop = false;
            this.groupBoxNote.Text = "&Note:";
            // 
            // groupBoxNoteTextType
            // 
            this.groupBoxNoteTextType.Controls.Add(this.radioButtonEnhancedRichText);
            this.groupBoxNoteTextType.Controls.Add(this.radioButtonRichText);
            this.groupBoxNoteTextType.Controls.Add(this.radioButtonPlainText);
            this.groupBoxNoteTextType.Location = new System.Drawing.Point(11, 19);
            this.groupBoxNoteTextType.Name = "groupBoxNoteTextType";
            this.groupBoxNoteTextType.Size = new System.Drawing.Size(216, 86);
            this.groupBoxNoteTextType.TabIndex = 172;
            this.groupBoxNoteTextType.TabStop = false;
            this.groupBoxNoteTextType.Text = "Choose text type";
            // 
            // radioButtonEnhancedRichText
            // 
            this.radioButtonEnhancedRichText.AutoSize = true;
            this.radioButtonEnhancedRichText.Location = new System.Drawing.Point(10, 61);
            this.radioButtonEnhancedRichText.Name = "radioButtonEnhancedRichText";
            this.radioButtonEnhancedRichText.Size = new System.Drawing.Size(114, 17);
            this.radioButtonEnhancedRichText.TabIndex = 2;
            this.radioButtonEnhancedRichText.TabStop = true;
            this.radioButtonEnhancedRichText.Text = "Enhanced rich text";
            this.radioButtonEnhancedRichText.UseVisualStyleBackColor = true;
            // 
            // radioButtonRichText
            // 
            this.radioButtonRichText.AutoSize = true;
            this.radioButtonRichText.Location = new System.Drawing.Point(10, 38);
            this.radioButtonRichText.Name = "radioButtonRichText";
            this.radioButtonRichText.Size = new System.Drawing.Size(67, 17);
            this.radioButtonRichText.TabIndex = 1;
            this.radioButtonRichText.TabStop = true;
            this.radioButtonRichText.Text = "Rich text";
            this.radioButtonRichText.UseVisualStyleBackColor = true;
            // 
            // radioButtonPlainText
            // 
            this.radioButtonPlainText.AutoSize = true;
            this.radioButtonPlainText.Location = new System.Drawing.Point(10, 15);
            this.radioButtonPlainText.Name = "radioButtonPlainText";
            this.radioButtonPlainText.Size = new System.Drawing.Size(68, 17);
            this.radioButtonPlainText.TabIndex = 0;
            this.radioButtonPlainText.TabStop = true;
            this.radioButtonPlainText.Text = "Plain text";
            this.radioButtonPlainText.UseVisualStyleBackColor = true;
            // 
            // EditPropertyPanelNote
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxNote);
            this.Name = "EditPropertyPanelNote";
            this.Size = new System.Drawing.Size(240, 190);
            this.groupBoxNote.ResumeLayout(false);
            this.groupBoxNoteTextType.ResumeLayout(false);
            this.groupBoxNoteTextType.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region implemented callbacks
        /// <summary>
        /// Implemented callback function :
        /// 
        /// Called when the panel is shown to the user 
        /// to let it update it's display to reflect current data.
        /// </summary>
        public override void UpdateDisplay()
        {
            if (_property != null)
            {
                NoteTextTypeEnum? noteType = null;

                try
                {
                    // Enum.Parse throws when the entry is missing, empty or not a member name, so
                    // in those cases noteType stays null.
                    noteType = (NoteTextTypeEnum)Enum.Parse(typeof(NoteTextTypeEnum), base._property.GetExtraData("PropertyNoteTextType"));
                }
                catch
                {
                }
                // Enhanced rich text and rich text each return after checking their button;
                // anything else, including a null noteType, falls through to plain text.
                if (noteType == NoteTextTypeEnum.EnhancedRichText)
                {
                    this.radioButtonEnhancedRichText.Checked = true;
                    return;
                }
                if (noteType == NoteTextTypeEnum.RichText)
                {
                    this.radioButtonRichText.Checked = true;
                    return;
                }

                this.radioButtonPlainText.Checked = true;
            }
            else
            {
                // Without a property, plain text is checked only if nothing is checked yet, so a
                // choice made before a later UpdateDisplay call is kept.
                if (!radioButtonEnhancedRichText.Checked && !radioButtonPlainText.Checked && !radioButtonRichText.Checked)
                {
                    this.radioButtonPlainText.Checked = true;
                }
            }
        }

        /// <summary>
        /// Non implmented callback function :
        /// 
        /// Returns true if the item is current valid.
        /// Any false value will prevent any creation action
        /// 
        /// The function is by default defined to return true
        /// (this has been added to catch bugs resulting from 
        /// an empty behavior).
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Non Implmented callback function :
        ///
        /// Allows the editor panel to update the currently edited property
        /// 
        /// Writes the Note TextType subtype into the infoItemProperty ExtraDataList column.
        /// 
        /// </summary>
        /// <param name="property"></param>
        public override void UpdateProperty(Talnelio.DE2.BusinessLogic.InfoItemProperty property)
        {
            // Radio buttons in one group are mutually exclusive, so at most one of these writes
            // happens; if none is checked, the stored text type is left as it was.
            if (radioButtonPlainText.Checked)
            {
                property.SetExtraData("PropertyNoteTextType", NoteTextTypeEnum.PlainText.ToString());
            }
            else if (radioButtonRichText.Checked)
            {
                property.SetExtraData("PropertyNoteTextType", NoteTextTypeEnum.RichText.ToString());
            }
            if (radioButtonEnhancedRichText.Checked)
            {
                property.SetExtraData("PropertyNoteTextType", NoteTextTypeEnum.EnhancedRichText.ToString());
            }
        }

        #endregion
    }

    public class NonGuiConnectToSPSCommand : Talnelio.Common.Commands.Command
    {
        /// <summary>
        /// Connection settings: store, machine name, credentials, an optional site URL filter and
        /// read options.
        /// </summary>
        private ConnectToSPSConfiguration _configuration;
        private SPS2003SourceHandler _sourceHandler;
        /// <summary>
        /// Collects this command's messages, plus the reader's execution report while it is
        /// registered; exposed through Status.
        /// </summary>
        readonly Talnelio.Common.ExecutionReport.IExecutionReport _status = new Talnelio.Common.ExecutionReport.ExecutionReport();

        #region contructors

        public NonGuiConnectToSPSCommand(ConnectToSPSConfiguration configuration)
        {
            // Only the info store is checked here; the other settings are read later in
            // ConcreteExecute.
            if (configuration.InfoStore == null)
            {
                throw new ArgumentNullException("configuration.InfoStore");
            }

            this._configuration = configuration;

        }
        #endregion

        // inherit methods
        #region override methods

        /// <summary></summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                return true;
            }
        }
        /// <summary></summary>
        public override bool CanExecuteAsync
        {
            // This command may run asynchronously; NonGuiDeployCommand may not.
            get { return true; }
        }
        #endregion

        // new methods
        #region private methods
        protected override bool ConcreteExecute()
        {
            try
            {
                // The store's reader is used as an SPS2003Reader and is disposed when the block
                // ends.
                using (SPS2003Reader reader = _configuration.InfoStore.CreateReader() as SPS2003Reader)
                {
                    // update the network configuration with current user information
                    this.UpdateNetworkConfiguration();
                    
                    // register the execution report to write to our own report
                    _status.RegisterToReport(reader.ExecutionReport);

                    // Credentials are checked before any sites are read; on failure the report is
                    // detached and the command returns false.
                    if (!reader.CheckPermissions(_configuration.MachineName, _configuration.UserName, _configuration.Password, null, null, null))
                    {
                        _status.UnregisterFromReport(reader.ExecutionReport);
                        return false;
                    }

                    SiteCollection sites = new SiteCollection();
                    // Virtual servers come from the store's network configuration, which
                    // UpdateNetworkConfiguration has just replaced, so that call has to stay ahead
                    // of this line.
                    reader.VirtualServers = _configuration.InfoStore.NetworkConfiguration.VirtualServers;

                    foreach (var vsrv in reader.VirtualServers)
                    {
                        foreach (var root in reader.GetRootSitesOfVirtualServer(vsrv))
                        {
                            // A null SitesUrls selects every root site; otherwise only roots whose
                            // Url exactly matches a listed URL are kept.
                            if (_configuration.SitesUrls == null || _configuration.SitesUrls.Contains(root.Url))
                            {
                                sites.Add(root);
                            }
                        }
                    } 

                    reader.RootSites = sites;

                    // These reader options are set before the inner command, which is given this
                    // reader, runs.
                    reader.ReadAllDocumentVersions = _configuration.ReadAllVersions;
                    reader.ListTemplateIds = _configuration.SupportedLists;
                    reader.ReadHierarchyOnly = _configuration.HierarchyOnly;

                    // The inner command's return value is not checked; reaching the next line
                    // counts as success.
                    new ConnectToSPSCommand(reader).Execute();

                    _status.UnregisterFromReport(reader.ExecutionReport);
                }
                return true;
            }
            catch
            {
                // Any exception from reading, checking permissions or the inner command turns into
                // a false result.
                return false;
            }
        }

        private void UpdateNetworkConfiguration()
        {
            // Without an existing network configuration nothing is replaced and the store keeps
            // its current settings.
            if (_configuration.InfoStore.NetworkConfiguration == null)
            {
                return;
            }

            // Builds a new configuration from this command's machine name and credentials.
            SPS2003NetworkConfigurationWrapper wrapper = _configuration.InfoStore.CreateNetworkConfiguration(
                _configuration.MachineName,
                _configuration.UserName,
                _configuration.Password);

            if(_configuration.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
            {
                // For SPS2003 stores the domain separator is "//" when ServerVersionNumber is 15,
                // and "@" for any other version.
                wrapper._sps2003NetworkConfiguration.DomainNameSeparator = ((_configuration.InfoStore.ServerVersionNumber == 15) ? "//" : "@");
            }

            _configuration.InfoStore.SetNetworkConfiguration(wrapper);
        }

        #endregion

        /// <summary>
        /// Report of this command's run; read it after execution to see the messages gathered from
        /// the reader.
        /// </summary>
        public Talnelio.Common.ExecutionReport.IExecutionReport Status
        {
            get { return _status; }
        }
    }

    public class NonGuiDeployCommand : Talnelio.Common.Commands.Command
    {
        /// <summary>
        /// Deployment settings; InfoStore and DeployOptions are required, and both mappings are
        /// optional.
        /// </summary>
        private DeployToSPSConfiguration _configuration;
        readonly Talnelio.Common.ExecutionReport.IExecutionReport _status = new Talnelio.Common.ExecutionReport.ExecutionReport();

        #region contructors

        public NonGuiDeployCommand(DeployToSPSConfiguration configuration)
        {
            if (configuration.InfoStore == null)
            {
                throw new ArgumentNullException("configuration.InfoStore");
            }

            if (configuration.DeployOptions == null)
            {
                throw new ArgumentNullException("configuration.DeployOptions");
            }

            this._configuration = configuration;

        }
        #endregion

        // inherit methods
        #region override methods

        /// <summary></summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                return true;
            }
        }
        /// <summary></summary>
        public override bool CanExecuteAsync
        {
            // Deployment is run synchronously only.
            get { return false; }
        }
        #endregion

        // new methods
        #region private methods
        protected override bool ConcreteExecute()
        {
            try
            {
                SPS2003InfoStore infoStore = _configuration.InfoStore;

                // The security mappings are updated before any item is deployed; a null mapping
                // skips its update.
                if (_configuration.EntitiesMapping != null)
                {
                    _status.AddEntry("Updating entity mapping...");
                    infoStore.InfoStoreSecurity.UpdateSecurityEntityMapping(_configuration.EntitiesMapping);
                }

                if (_configuration.PermissionMapping != null)
                {
                    _status.AddEntry("Updating permission mapping...");
                    infoStore.InfoStoreSecurity.UpdatePermissionMapping(_configuration.PermissionMapping);
                }

                _status.AddEntry("Deploying items...");

                // DeployToSPSCommand receives only the deploy options, and its return value is not
                // checked.
                new DeployToSPSCommand(this._configuration.DeployOptions).Execute();

                return true;
            }
            catch
            {
                // Any exception, including one from the mapping updates, makes the command return
                // false; entries already added to Status remain.
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Progress entries added during ConcreteExecute.
        /// </summary>
        public Talnelio.Common.ExecutionReport.IExecutionReport Status
        {
            get { return _status; }
        }
    }
}
