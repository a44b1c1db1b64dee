/*
 * Drives a modal dialog that edits a private copy of an InfoStoreFilter. It shows a sorted
 * property list, a condition editor with an operator and up to five value slots, and a read-only
 * text view of the whole filter. Selecting a property loads its stored condition into
 * _currCondition and the value controls. Add Condition reads the controls back, validates them,
 * and replaces that property's conditions in the copy. Operator titles map both ways through
 * _operators, so the titles shown in the combo must match the registered ones. Conditions can be
 * exported to and imported from XML checked against a schema file beside the executable, and the
 * caller reads the edited copy through Filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.CSV;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.LinkResolver.Common;
using ListBox=System.Windows.Forms.ListBox;

namespace Talnelio.DE2.BusinessLogic
{
    public partial class InfoStoreFilterForm : Form
    {
        /// <summary>
        /// Lets UpdateCurrConditionFromForm re-run itself on the UI thread through Invoke and hand
        /// back its bool result.
        /// </summary>
        private delegate bool UpdateCurrConditionFromFormDelegate();
        /// <summary>
        /// Working copy cloned in the constructor; every edit, clear and import changes this copy,
        /// which the Filter property exposes.
        /// </summary>
        private readonly InfoStoreFilter _filter;
        /// <summary>
        /// The three value-control lists are aligned by slot: index i of each list refers to
        /// controls placed at the same spot on screen, and OnOperatorChanged shows at most one kind
        /// per slot depending on the property type.
        /// </summary>
        private readonly List<ComboBox> _comboBoxValues = new List<ComboBox>();
        private readonly List<DateTimePicker> _dateTimeValues = new List<DateTimePicker>();
        /// <summary>
        /// Maps each list box entry text to all properties grouped under it; filled once by
        /// InsertPropertiesIntoListBox and used by selection and by import lookups.
        /// </summary>
        private readonly Dictionary<string, List<InfoItemProperty>> _listItemToProperties = new Dictionary<string, List<InfoItemProperty>>();
        /// <summary>
        /// Holds both directions in one table: operator title to enum value, and enum value to
        /// title. For example, "Between" maps to ConditionOperator.Between and back. Keys of
        /// different types never collide.
        /// </summary>
        private readonly ListDictionary _operators = new ListDictionary();
        /// <summary>
        /// Reverse of _listItemToProperties; used to select the list entry that belongs to a stored
        /// condition's property.
        /// </summary>
        private readonly Dictionary<InfoItemProperty, string> _propertyToListItem = new Dictionary<InfoItemProperty, string>();

        /// <summary>
        /// Six text boxes: slots 0 to 4 hold single values, and slot 5 is the multiline box used
        /// only by the comma-separated operators.
        /// </summary>
        private readonly List<TextBox> _textBoxValues = new List<TextBox>();
        /// <summary>
        /// Condition shown in the editor for the selected property. It is replaced rather than
        /// changed when stored, except that OnOperatorChanged sets its Operator.
        /// </summary>
        private InfoStoreFilterCondition _currCondition;
        /// <summary>
        /// Properties of the selected list entry; the first one decides the operator list and the
        /// kind of value control.
        /// </summary>
        private List<InfoItemProperty> _currProperties;

        /// <summary>
        /// Order matters here. Controls must exist before the checkbox, the operator table and the
        /// slot lists are set up. The slot lists must be filled before any selection, because
        /// selecting a property runs OnChangeProperty, which reads them.
        /// </summary>
        public InfoStoreFilterForm(InfoStoreFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Cloning keeps the dialog's changes off the caller's filter object; the caller gets
            // them through Filter.
            _filter = (InfoStoreFilter)filter.Clone();

            InitializeComponent();
            // Setting Checked raises CheckedChanged, whose handler writes the same value back into
            // _filter.
            checkBoxFilterItemsWithoutFilteredProp.Checked = _filter.FilterItemsWithoutFilteredProp;

            Icon = Branding.WindowsIcon;

            // Each title registered here is the text that ListValidOperatorsForProperty offers and
            // SelectOperatorInOperatorsCombo searches for. A title offered without being
            // registered would make the lookup in UpdateCurrConditionFromForm return null and the
            // enum cast fail.
            AddConditionOperator("Equals to", InfoStoreFilterCondition.ConditionOperator.EQ);
            AddConditionOperator("Different than", InfoStoreFilterCondition.ConditionOperator.NEQ);
            AddConditionOperator("Greater than", InfoStoreFilterCondition.ConditionOperator.GT);
            AddConditionOperator("Smaller than", InfoStoreFilterCondition.ConditionOperator.LT);
            AddConditionOperator("Between", InfoStoreFilterCondition.ConditionOperator.Between);
            AddConditionOperator("Matches", InfoStoreFilterCondition.ConditionOperator.Like);
            AddConditionOperator("Doesn't match", InfoStoreFilterCondition.ConditionOperator.UnLike);
            AddConditionOperator("Appears in", InfoStoreFilterCondition.ConditionOperator.CSVInclusion);
            AddConditionOperator("Doesn't appears in", InfoStoreFilterCondition.ConditionOperator.CSVExclusion);
            AddConditionOperator("Empty Value", InfoStoreFilterCondition.ConditionOperator.EmptyValue);
            AddConditionOperator("Non Empty Value", InfoStoreFilterCondition.ConditionOperator.NonEmptyValue);

            _textBoxValues.AddRange(new[] {textBoxValue1, textBoxValue2, textBoxValue3, textBoxValue4, textBoxValue5, textBoxValue6});
            _dateTimeValues.AddRange(new[] {dateTimePicker1, dateTimePicker2, dateTimePicker3, dateTimePicker4, dateTimePicker5});
            _comboBoxValues.AddRange(new[] {comboBox1, comboBox2, comboBox3, comboBox4, comboBox5});


            // The list box is Sorted, so entries appear alphabetically regardless of insertion
            // order.
            InsertPropertiesIntoListBox();
            // With no conditions, the first entry is selected. That index change raises
            // SelectedIndexChanged, which fills the operator combo before index 0 ("Equals to") is
            // chosen. Otherwise the entry of the first stored condition's first property is
            // selected.
            if (_filter.NumConditions == 0)
            {
                listBoxProperties.SelectedIndex = 0;
                comboBoxOperator.SelectedIndex = 0;
            }
            else
            {
                SelectPropertyInPropertiesList(_filter[0].FirstProperty);
            }
            // Called explicitly so the editor is loaded even if the selection setters above raised
            // no change event.
            OnChangeProperty();
        }

        public InfoStoreFilter Filter
        {
            get { return _filter; }
        }

        /// <summary>
        /// Registers the pair in both directions so the same table serves title-to-enum and
        /// enum-to-title lookups.
        /// </summary>
        private void AddConditionOperator(string title, InfoStoreFilterCondition.ConditionOperator op)
        {
            _operators.Add(title, op);
            _operators.Add(op, title);
        }

        /// <summary>
        /// Groups properties from every property set into list entries keyed by display name and
        /// type. A display name used by one type keeps its plain text. Once a second type shares
        /// it, the first entry is renamed to "Name (Type)" and the new one gets the same form.
        /// Example: "Size" of type DateTime gives the entry "Size". A later "Size" of type Choice
        /// renames it to "Size (DateTime)" and adds "Size (Choice)". A third type adds its own
        /// suffixed entry without renaming, since the count is then 2.
        /// </summary>
        private void InsertPropertiesIntoListBox()
        {
            // Work is done in temporary maps because entries can still be renamed; the form-level
            // maps are filled only after the loop.
            var listItemToProperties = new Dictionary<string, List<InfoItemProperty>>();
            // Maps the hash string to the current entry text. It is updated on rename, so later
            // properties of the same name and type join the renamed entry.
            var hashToListItem = new Dictionary<string, string>();
            // Counts how many distinct types have used each display name so far.
            var numOfPropertiesWithDisplayName = new Dictionary<string, int>();

            foreach (var propSet in _filter.PropertySets)
            {
                foreach (var prop in propSet)
                {
                    if (!_propertyToListItem.ContainsKey(prop))
                    {
                        string hashString = GetPropertyHashString(prop);
                        string listItem;
                        if (!hashToListItem.TryGetValue(hashString, out listItem))
                        {
                            listItem = prop.DisplayName;
                            if (!numOfPropertiesWithDisplayName.ContainsKey(prop.DisplayName))
                            {
                                numOfPropertiesWithDisplayName[prop.DisplayName] = 1;
                            }
                            else
                            {
                                // Only the first collision renames the existing entry; from the
                                // third type on, the older entries already carry their type
                                // suffix.
                                if (numOfPropertiesWithDisplayName[prop.DisplayName] == 1)
                                {
                                    // The renamed entry keeps its property list, and its hash must
                                    // point to the new text as well.
                                    List<InfoItemProperty> oldProps = listItemToProperties[prop.DisplayName];
                                    listItemToProperties.Remove(prop.DisplayName);
                                    string oldPropHash = GetPropertyHashString(oldProps[0]);
                                    string oldPropDisplay = GetPropertyDisplayString(oldProps[0]);
                                    listItemToProperties.Add(oldPropDisplay, oldProps);
                                    hashToListItem[oldPropHash] = oldPropDisplay;
                                }
                                listItem = GetPropertyDisplayString(prop);
                                numOfPropertiesWithDisplayName[prop.DisplayName]++;
                            }
                            listItemToProperties.Add(listItem, new List<InfoItemProperty>(1));
                            hashToListItem[hashString] = listItem;
                        }

                        // Whether the hash was found or a new entry was just made, the property is
                        // appended to that entry's list, so properties with equal name and type
                        // share one entry.
                        listItemToProperties[listItem].Add(prop);
                    }
                }
            }

            // Copies the result into the form maps, so each property maps back to exactly one
            // entry text.
            foreach (var item in listItemToProperties)
            {
                var propertyDisplay = item.Key;
                var infoItemPropertys = item.Value;
                listBoxProperties.Items.Add(propertyDisplay);
                _listItemToProperties.Add(propertyDisplay, infoItemPropertys);
                foreach (var itemInfoItemProperty in infoItemPropertys)
                {
                    _propertyToListItem.Add(itemInfoItemProperty, propertyDisplay);
                }
            }
        }

        /// <summary>
        /// The tab separator keeps name and type apart in a key that is never shown to the user.
        /// </summary>
        private static string GetPropertyHashString(InfoItemProperty prop)
        {
            return prop.DisplayName + "\t" + prop.PropertyType.ToString();
        }

        /// <summary>
        /// buttonImport_Click rebuilds this same "Name (Type)" form to find entries.
        /// </summary>
        private static string GetPropertyDisplayString(InfoItemProperty prop)
        {
            return prop.DisplayName + " (" + prop.PropertyType.ToString() + ")";
        }

        private void listBoxProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnChangeProperty();
        }

        /// <summary>
        /// Stores the edited condition through UpdateCurrConditionFromForm. That call has already
        /// replaced the property's condition in _filter when there were parameters or a
        /// parameterless operator. This method returns early when that step reported an invalid
        /// value.
        /// </summary>
        private void AddCurrCondition()
        {
            if (!UpdateCurrConditionFromForm())
            {
                return;
            }
            // Rebuilds the current condition so it carries the date-only state of the radio
            // button.
            _currCondition = new InfoStoreFilterCondition(
                _currCondition.InfoItemProperties,
                _currCondition.Operator,
                radioDateOnly.Checked,
                _currCondition.Parameters);
            // Example: "Equals to" with every box blank yields no parameters, so nothing was
            // stored and the "EmptyFilter" message is shown. Empty Value and Non Empty Value pass,
            // because they take no parameter.
            if (_currCondition.IsEmpty && !_currCondition.IsParameterLessValue)
            {
                MessageBoxManager.Instance.Show(this, "EmptyFilter");
                return;
            }
        }

        /// <summary>
        /// Loads the editor for the selected list entry. Values typed for the previous entry but
        /// not stored are dropped, because the current condition is rebuilt from _filter. Returns
        /// true on every path; InfoStoreFilterForm_Closing tests the result.
        /// </summary>
        private bool OnChangeProperty()
        {
            // The first property of the entry stands for all of them, since grouped properties
            // share name and type.
            _currProperties = _listItemToProperties[listBoxProperties.SelectedItem as string];
            InfoItemProperty prop = _currProperties[0];
            ListValidOperatorsForProperty(prop);
            // The date-only and date-and-time radios are shown only for date-typed properties.
            radioDateOnly.Visible = radioDateAndTime.Visible = prop.PropertyType == PropertyType.DateOnly || prop.PropertyType == PropertyType.DateTime;

            _currCondition = null;
            // If the filter holds several conditions for the property, the last one enumerated
            // wins. The rebuilt copy takes the current date-only radio state.
            foreach (var filterCondition in _filter[_currProperties[0]])
            {
                _currCondition = new InfoStoreFilterCondition(
                    filterCondition.InfoItemProperties, 
                    filterCondition.Operator,
                    radioDateOnly.Checked,
                    filterCondition.Parameters);
            }
            // With no stored condition, the editor starts from "Equals to" with no parameters.
            if (_currCondition == null)
            {
                _currCondition = new InfoStoreFilterCondition(
                    _currProperties.ToArray(),
                    InfoStoreFilterCondition.ConditionOperator.EQ,
                    radioDateOnly.Checked);
            }

            // Descriptions are compared in lower case, so "File size" and "FILE SIZE" produce one
            // line. Each distinct description goes on its own line.
            bool dateTime = false;
            var descriptions = new List<string>();

            StringBuilder desc = new StringBuilder();
            foreach (InfoItemProperty cProp in _currProperties)
            {
                if (cProp.SystemType == typeof(DateTime))
                {
                    dateTime = true;
                }
                if (!string.IsNullOrEmpty(cProp.Description) && !descriptions.Contains(cProp.Description.ToLower()))
                {
                    descriptions.Add(cProp.Description.ToLower());
                    desc.AppendLine(cProp.Description);
                }
            }
            labelPropertyDesc.Text = desc.ToString();
            // The label is one line high with an ellipsis, so the tooltip carries the full text.
            toolTip.SetToolTip(labelPropertyDesc, desc.ToString());

            // Shows the current culture's short date pattern when any grouped property is a
            // DateTime.
            if (dateTime)
            {
                labelDateTimeFormat.Visible = true;
                labelDateTimeFormat.Text = string.Format("Format: {0}", CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }
            else
            {
                labelDateTimeFormat.Visible = false;
            }

            // For a choice-typed property, each of the five combos gets a blank first item
            // followed by the first property's list values. ClearCurrentCondition selects that
            // blank at index 0. The loop stops at the first choice property.
            foreach (var prop1 in _currProperties)
            {
                if (prop1.PropertyType == PropertyType.Choice)
                {
                    for (int i = 0; i < _comboBoxValues.Count; i++)
                    {
                        _comboBoxValues[i].Items.Clear();
                        _comboBoxValues[i].Items.Add("");
                        if (_currCondition.FirstProperty.ListValues != null)
                        {
                            _comboBoxValues[i].Items.AddRange(_currCondition.FirstProperty.ListValues.ToArray());
                        }
                    }
                    break;
                }
            }
            // Pushes the condition into the controls; this also sets slot visibility through
            // OnOperatorChanged.
            UpdateFormFromCurrCondition();
            return true;
        }

        /// <summary>
        /// Fills the operator combo with the titles valid for the property's system type. Every
        /// type gets equality, inequality and the two emptiness tests. Strings and string arrays
        /// add the match and comma-list operators (8 in all). Long and double add the two
        /// comparisons (6). DateTime adds the comparisons and Between (7). Other types get 4.
        /// </summary>
        private void ListValidOperatorsForProperty(InfoItemProperty prop)
        {
            comboBoxOperator.Items.Clear();
            var operators = new List<string>(9);
            operators.Add("Equals to");
            operators.Add("Different than");
            if (prop.SystemType == typeof(string) || prop.SystemType == typeof(string[]))
            {
                operators.Add("Matches");
                operators.Add("Doesn't match");
                operators.Add("Appears in");
                operators.Add("Doesn't appears in");
            }
            else if (prop.SystemType == typeof(long) || prop.SystemType == typeof(double))
            {
                operators.Add("Greater than");
                operators.Add("Smaller than");
            }
            else if (prop.SystemType == typeof(DateTime))
            {
                operators.Add("Greater than");
                operators.Add("Smaller than");
                operators.Add("Between");
            }
            operators.Add("Empty Value");
            operators.Add("Non Empty Value");
            comboBoxOperator.Items.AddRange(operators.ToArray());
        }

        /// <summary>
        /// Selects the item whose text equals the title. If the title isn't offered for this
        /// property type, the combo keeps its previous selection, which after
        /// ListValidOperatorsForProperty is none, and OnOperatorChanged then returns early.
        /// </summary>
        private void SelectOperatorInOperatorsCombo(string operatrorName)
        {
            for (int i = 0; i < comboBoxOperator.Items.Count; i++)
            {
                if (comboBoxOperator.Items[i].Equals(operatrorName))
                {
                    comboBoxOperator.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// The property must have been inserted by InsertPropertiesIntoListBox, or the dictionary
        /// indexer throws KeyNotFoundException. Changing the selected entry raises
        /// SelectedIndexChanged.
        /// </summary>
        private void SelectPropertyInPropertiesList(InfoItemProperty property)
        {
            listBoxProperties.SelectedItem = _propertyToListItem[property];
        }

        /// <summary>
        /// Copies _currCondition into the controls. It selects the operator title, fills slots 0 to
        /// 4 from Parameters, and ends with OnOperatorChanged to set visibility and refresh the
        /// filter text. Slot 5, the comma-list box, is not touched here.
        /// </summary>
        private void UpdateFormFromCurrCondition()
        {
            // Uses the enum-to-title direction of the operator table.
            string title = (string)_operators[_currCondition.Operator];
            SelectOperatorInOperatorsCombo(title);
            for (int i = 0; i < 5; i++)
            {
                if (i < _currCondition.Parameters.Length)
                {
                    if (_currCondition.Parameters[i] is DateTime)
                    {
                        // A date goes into its picker only when its time of day is midnight, that
                        // is, when it equals its own Date. A value with a time part falls through
                        // to the checks below.
                        if (_currCondition.Parameters[i].Equals(((DateTime)_currCondition.Parameters[i]).Date))
                        {
                            _dateTimeValues[i].Value = ((DateTime) _currCondition.Parameters[i]).Date;
                            continue;
                        }
                    }
                    // Choice values select the combo item whose text matches under a
                    // case-sensitive culture comparison. An empty text or no match leaves the
                    // selection as it was.
                    if (_currCondition.FirstProperty.PropertyType == PropertyType.Choice)
                    {
                        string text = _currCondition.Parameters[i].ToString();
                        if (!string.IsNullOrEmpty(text))
                        {
                            foreach (object item in _comboBoxValues[i].Items)
                            {
                                if (string.Compare(item.ToString(), text) == 0)
                                {
                                    _comboBoxValues[i].SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For types other than choice, the slot's text box is emptied.
                        _textBoxValues[i].Text = string.Empty;
                    }
                }
                else
                {
                    // Slots past the parameter count are blanked in both the text box and the
                    // combo.
                    _textBoxValues[i].Text = string.Empty;
                    _comboBoxValues[i].SelectedItem = null;
                }
            }
            OnOperatorChanged();
        }

        /// <summary>
        /// Reads the visible controls into a new condition. When it has parameters or a
        /// parameterless operator and passes CheckValidity, it replaces the property's conditions
        /// in _filter. Returns false only after showing an error for a bad value or a validity
        /// message. Also returns true when nothing was stored.
        /// </summary>
        private bool UpdateCurrConditionFromForm()
        {
            if (InvokeRequired)
            {
                // Off the UI thread, the call is marshalled with Invoke and its boxed result is
                // unboxed.
                return (bool) Invoke(new UpdateCurrConditionFromFormDelegate(UpdateCurrConditionFromForm));
            }
            InfoItemProperty prop = _currCondition.FirstProperty;
            // Uses the title-to-enum direction, so an operator title must be selected.
            InfoStoreFilterCondition.ConditionOperator op =
                (InfoStoreFilterCondition.ConditionOperator) _operators[comboBoxOperator.SelectedItem];
            var parameters = new List<object>();
            // Comma-list operators take their values only from the sixth box. The trimmed text is
            // parsed as CSV, and the first row's cells become the parameters; for example, "5,6,7"
            // gives three. The five slots are ignored.
            if (
                op ==
                InfoStoreFilterCondition.ConditionOperator.CSVExclusion ||
                op ==
                InfoStoreFilterCondition.ConditionOperator.CSVInclusion)
            {
                parameters = new List<object>(CsvParser.Parse(_textBoxValues[5].Text.Trim()).Rows[0].ItemArray);
            }
            else
            {
                // Only visible slots count, so the number read follows MaxParams as set by
                // OnOperatorChanged. An equal value is added only once.
                for (int i = 0; i < 5; i++)
                {
                    TextBox textBox = _textBoxValues[i];
                    DateTimePicker dateTimePicker = _dateTimeValues[i];
                    ComboBox comboBox = _comboBoxValues[i];
                    if (textBox.Visible || dateTimePicker.Visible || comboBox.Visible)
                    {
                        if (_currCondition.FirstProperty.SystemType == typeof (DateTime))
                        {
                            // A picker contributes only while its checkbox is ticked. With Date
                            // only selected, the time part is dropped.
                            if (dateTimePicker.Checked && !parameters.Contains(dateTimePicker.Value))
                            {
                                if (radioDateOnly.Checked)
                                {
                                    parameters.Add(dateTimePicker.Value.Date);
                                }
                                else
                                {
                                    parameters.Add(dateTimePicker.Value);
                                }
                            }
                        }
                        else if (_currCondition.FirstProperty.PropertyType == PropertyType.Choice)
                        {
                            string text = comboBox.Text.Trim();
                            if (text.Length > 0)
                            {
                                // Combo text is converted to the element type of the property's
                                // system type, as is done for text boxes.
                                Type elementType = Utils.GetElementType(_currCondition.FirstProperty.SystemType);
                                object parameter = Utils.Convert(text, elementType);
                                if (!parameters.Contains(parameter))
                                {
                                    parameters.Add(parameter);
                                }
                            }
                        }
                        else
                        {
                            string text = textBox.Text.Trim();
                            if (text.Length > 0)
                            {
                                try
                                {
                                    Type elementType = Utils.GetElementType(_currCondition.FirstProperty.SystemType);
                                    object parameter = Utils.Convert(text, elementType);
                                    // A null conversion result is treated as invalid input. For
                                    // date element types, the message adds the current culture's
                                    // short date pattern.
                                    if (parameter == null)
                                    {
                                        string message = string.Format("'{0}' is not a valid value.", text);
                                        if (elementType == typeof (DateTime))
                                        {
                                            message +=
                                                "\r\nPlease make sure you used the correct date format: " +
                                                CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                        }
                                        throw new FormatException(message);
                                    }
                                    if (!parameters.Contains(parameter))
                                    {
                                        parameters.Add(parameter);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any conversion failure, including the FormatException above,
                                    // is shown to the user, focus moves to the offending box, and
                                    // nothing is stored.
                                    MessageBoxManager.Instance.Show(this, e.Message, Branding.ProductName,
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    textBox.Focus();
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            // && binds tighter than ||, so this reads: some parameters, or none with an emptiness
            // operator. Example: Greater than with all boxes blank stores nothing yet still
            // returns true.
            if (parameters.Count > 0 ||
                parameters.Count == 0 &&
                (op == InfoStoreFilterCondition.ConditionOperator.EmptyValue ||
                 op == InfoStoreFilterCondition.ConditionOperator.NonEmptyValue))
            {
                var currCondition = new InfoStoreFilterCondition(
                    _currCondition.InfoItemProperties,
                    op,
                    radioDateOnly.Checked,
                    parameters.ToArray());

                // Validity is checked only for non-empty conditions; a returned message blocks
                // storing.
                if (!currCondition.IsEmpty)
                {
                    string checkValidity = currCondition.CheckValidity();
                    if (!string.IsNullOrEmpty(checkValidity))
                    {
                        MessageBoxManager.Instance.Show(this, checkValidity, Branding.ProductName, MessageBoxButtons.OK,
                            MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }
                // Removing then adding, keyed by the first property, keeps one condition per
                // property on this path.
                _filter.RemoveConditionsOfProperty(prop);
                _filter.AddCondition(currCondition);
                _currCondition = currCondition;
            }
            return true;
        }

        private void comboBoxOperator_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnOperatorChanged();
        }

        /// <summary>
        /// Applies the selected operator. It stores the operator on _currCondition so that
        /// MaxParams reflects it, shows the matching input kind for the first MaxParams slots, and
        /// switches to the comma-list box for the CSV operators. Example: with a MaxParams of 2 on
        /// a DateTime property, pickers 0 and 1 show and slots 2 to 4 are hidden.
        /// </summary>
        private void OnOperatorChanged()
        {
            // There is no selection after the operator items are cleared, or when a stored
            // operator isn't offered for the property type.
            if (comboBoxOperator.SelectedItem == null)
            {
                return;
            }
            var op =
                (InfoStoreFilterCondition.ConditionOperator) _operators[comboBoxOperator.SelectedItem];
            _currCondition.Operator = op;

            var dateTime = _currCondition.FirstProperty.SystemType == typeof (DateTime);
            var choice = _currCondition.FirstProperty.PropertyType == PropertyType.Choice;
            // Only one control kind is visible per slot, because the three kinds overlap on
            // screen.
            for (int i = 0; i < 5; i++)
            {
                if (dateTime)
                {
                    _textBoxValues[i].Visible = false;
                    _dateTimeValues[i].Visible = i < _currCondition.MaxParams;
                    _comboBoxValues[i].Visible = false;
                }
                else if (choice)
                {
                    _textBoxValues[i].Visible = false;
                    _dateTimeValues[i].Visible = false;
                    _comboBoxValues[i].Visible = i < _currCondition.MaxParams;
                }
                else
                {
                    _textBoxValues[i].Visible = i < _currCondition.MaxParams;
                    _dateTimeValues[i].Visible = false;
                    _comboBoxValues[i].Visible = false;
                }
            }
            // The comma-list operators hide all five slots, show the multiline box, and reuse the
            // format label for input instructions.
            if (op == InfoStoreFilterCondition.ConditionOperator.CSVExclusion ||
                op == InfoStoreFilterCondition.ConditionOperator.CSVInclusion)
            {
                _textBoxValues[5].Visible = true;
                for (int i = 0; i < 5; i++)
                {
                    _textBoxValues[i].Visible = false;
                    _dateTimeValues[i].Visible = false;
                    _comboBoxValues[i].Visible = false;
                }
                labelDateTimeFormat.Visible = true;
                labelDateTimeFormat.Text = string.Format("Format: {0}",
                    "Enter desired values for the selected property separated by commas like 5,6,7,...");
            }
            else
            {
                // Other operators hide the multiline box and the format label.
                _textBoxValues[5].Visible = false;
                labelDateTimeFormat.Visible = false;
            }
            UpdateFilterText();
        }

        /// <summary>
        /// Shows the filter's own text form; it is refreshed after each edit, clear and import.
        /// </summary>
        private void UpdateFilterText()
        {
            if (_filter != null)
            {
                textBoxFilter.Text = _filter.ToString();
            }
            else
            {
                textBoxFilter.Text = string.Empty;
            }
        }

        /// <summary>
        /// Clears every condition and the flag, then resets the editor. ClearCurrentCondition
        /// resynchronises the checkbox from the flag.
        /// </summary>
        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            _filter.Clear();
            _filter.FilterItemsWithoutFilteredProp = false;
            ClearCurrentCondition();
        }

        /// <summary>
        /// Removes conditions keyed by the current condition's first property, so the property must
        /// be chosen in the list first, as the button's tooltip says.
        /// </summary>
        private void buttonClearCondition_Click(object sender, EventArgs e)
        {
            _filter.RemoveConditionsOfProperty(_currCondition.FirstProperty);
            ClearCurrentCondition();
        }

        /// <summary>
        /// The filter text is refreshed even when AddCurrCondition stored nothing.
        /// </summary>
        private void buttonAddCondition_Click(object sender, EventArgs e)
        {
            AddCurrCondition();
            UpdateFilterText();
        }

        /// <summary>
        /// Replaces the current condition with one that has the same properties and operator but no
        /// parameters, then blanks every input. Pickers are set to today's date.
        /// </summary>
        private void ClearCurrentCondition()
        {
            _currCondition = new InfoStoreFilterCondition(
                _currCondition.InfoItemProperties, 
                _currCondition.Operator,
                radioDateOnly.Checked);
            foreach (var textBox in _textBoxValues)
            {
                textBox.Text = "";
            }
            foreach (var textBox in _dateTimeValues)
            {
                textBox.Value = DateTime.Today;
            }
            foreach (var comboBox in _comboBoxValues)
            {
                // Only combos past the blank item are reset. This skips combos with no selection
                // or no items, where index 0 may not exist.
                if (comboBox.SelectedIndex > 0)
                {
                    comboBox.SelectedIndex = 0;
                }
            }
            // Setting Checked raises CheckedChanged, which writes the flag back into _filter.
            checkBoxFilterItemsWithoutFilteredProp.Checked = _filter.FilterItemsWithoutFilteredProp;
            UpdateFilterText();
        }

        /// <summary>
        /// A Cancel result closes without checks. Otherwise OnChangeProperty reloads the selected
        /// property's stored condition. If that condition is non-empty and CheckValidity returns a
        /// message, the close is cancelled and the dialog stays open.
        /// </summary>
        private void InfoStoreFilterForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == DialogResult.Cancel)
            {
                return;
            }
            if (!OnChangeProperty() || (!_currCondition.IsEmpty && _currCondition.CheckValidity() != null))
            {
                e.Cancel = true;
            }
        }

        private void buttonExport_Click(object sender, EventArgs e)
        {
            using (var save = new SaveFileDialog())
            {
                try
                {
                    save.Filter = "XML files (*.xml)|*.xml";
                    // The last folder is remembered under the form's Name, and import uses the
                    // same key, so both share one location.
                    save.InitialDirectory = Options.GetLastFileLocation(Name);
                    if (save.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    Options.SetLastFileLocation(Name, save.FileName);
                    // Builds a FilterConditions root with one child per condition, then a
                    // WithoutFilteredProperty element holding the flag as True or False.
                    var xmlDoc = new XmlDocument();
                    var conditionsElement = xmlDoc.CreateElement("FilterConditions");
                    xmlDoc.AppendChild(conditionsElement);
                    for (int i = 0; i < Filter.NumConditions; i++)
                    {
                        var conditionElement = Filter[i].GetXml();
                        // ImportNode with a deep copy lets the element returned by GetXml be
                        // appended to this document.
                        conditionsElement.AppendChild(xmlDoc.ImportNode(conditionElement, true));
                    }
                    // An empty filter only shows a message and writes no file; the check comes
                    // after the loop, which does nothing in that case.
                    if (Filter.NumConditions == 0)
                    {
                        MessageBoxManager.Instance.Show(this,
                                                        "Please add conditions for export.",
                                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    
                    XmlElement filteredPropElement = xmlDoc.CreateElement("WithoutFilteredProperty");
                    filteredPropElement.InnerText = _filter.FilterItemsWithoutFilteredProp.ToString();
                    conditionsElement.AppendChild(filteredPropElement);

                    // The document is validated against FilterConditions.xsd in the executable's
                    // folder before saving. A failure is logged and no file is written.
                    using (var xmlSchemaStream = File.OpenRead(Utils.GetExeFilePath() + "\\XML Schema\\FilterConditions.xsd"))
                    {
                        var xmlValidator = new XmlValidator(xmlSchemaStream);
                        using (var xmlReader = new XmlNodeReader(xmlDoc.DocumentElement))
                        {
                            if (!xmlValidator.ValidateXml(xmlReader))
                            {
                                Log.WriteLine(LogLevel.Error, this, "Export filter condition failed during validation of filter XML file.");
                                MessageBoxManager.Instance.Show(this,
                                                                "Export filter condition failed during validation of filter XML file.",
                                                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                        }
                    }

                    // The file is saved only after validation succeeds.
                    xmlDoc.Save(save.FileName);
                    MessageBoxManager.Instance.Show(this, "All Conditions were exported successfully.",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                catch (Exception ex)
                {
                    // Errors from the dialog, the schema file, validation or saving land here, and
                    // their message is logged.
                    MessageBoxManager.Instance.Show(this, "Failed exporting conditions to file. See log file.",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Log.WriteLine(this, ex.Message);
                }
            }
        }

        /// <summary>
        /// Validates the chosen file against the same schema, then reads each Condition element
        /// into a condition for a known list entry, replacing that property's stored conditions.
        /// Failures are counted per condition and summarised at the end.
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            using (var load = new OpenFileDialog())
            {
                try
                {
                    load.Filter = "XML files (*.xml)|*.xml";
                    load.InitialDirectory = Options.GetLastFileLocation(Name);
                    if (load.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    Options.SetLastFileLocation(Name, load.FileName);
                    int failed = 0;
                    // Validation uses its own reader, which is closed before the document is
                    // loaded.
                    using (var xmlSchemaStream = File.OpenRead(Utils.GetExeFilePath() + "\\XML Schema\\FilterConditions.xsd"))
                    {
                        using (var xmlReader = XmlReader.Create(load.FileName))
                        {
                            var xmlValidator = new XmlValidator(xmlSchemaStream);
                            if (!xmlValidator.ValidateXml(xmlReader))
                            {
                                Log.WriteLine(LogLevel.Error, this, "Failed during validation of filter XML file: {0}.", load.FileName);
                                MessageBoxManager.Instance.Show(this,
                                                                "This file is not a valid filter XML file.",
                                                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                        }
                    }
                    var xmlDoc = new XmlDocument();
                    // With XmlResolver null, XmlDocument does not resolve external resources such
                    // as DTDs or external entities while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(load.FileName);
                    // Condition elements are found at any depth, while the flag is read by path
                    // from the root.
                    var conditionElements = xmlDoc.GetElementsByTagName("Condition");
                    var withoutFilteredPropParameters = xmlDoc.SelectSingleNode("FilterConditions/WithoutFilteredProperty");

                    // A file without any Condition element is reported as invalid and the filter
                    // is left unchanged.
                    if (conditionElements.Count == 0)
                    {
                        MessageBoxManager.Instance.Show(this,
                                                        "This file is not a valid filter XML file.",
                                                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    foreach (XmlElement conditionElement in conditionElements)
                    {
                        try
                        {
                            // Expects the first child of each Condition to be an element whose
                            // children are the parameters, each holding its value as its first
                            // child text.
                            var parametersElement =
                                conditionElement.FirstChild as XmlElement;
                            var parameterElements =
                                parametersElement.ChildNodes;
                            var propertyName = conditionElement.GetAttributeNode("Property").Value;
                            var propertyTypeName = conditionElement.GetAttributeNode("Type").Value;
                            // Rebuilds the "Name (Type)" entry text; for example, Property "Size"
                            // with Type "Choice" gives "Size (Choice)". If that entry is absent,
                            // the plain name is tried, which matches entries
                            // InsertPropertiesIntoListBox left without a suffix. An unknown
                            // property counts as a failure.
                            var propertyDisplay = propertyName + " (" + propertyTypeName + ")";

                            List<InfoItemProperty> prop;
                            if (!_listItemToProperties.TryGetValue(propertyDisplay, out prop))
                            {
                                _listItemToProperties.TryGetValue(propertyName, out prop);
                            }
                            if (prop == null)
                            {
                                failed++;
                                continue;
                            }
                            var parameters = new object[parameterElements.Count];
                            for (int i = 0; i < parameterElements.Count; i++)
                            {
                                // Only a Type attribute equal to "DateTime" or "DateOnly" is parsed as
                                // a date, using the fixed day-month-year pattern with a
                                // culture-default provider. For example, "05-03-2024 10:30:7" parses. Any other
                                // type keeps the text value as is.
                                if (propertyTypeName == typeof(DateTime).Name || propertyTypeName == PropertyType.DateOnly.ToString())
                                {
                                    DateTime date;
                                    // A single unparseable date rejects the whole condition.
                                    if (DateTime.TryParseExact(parameterElements[i].FirstChild.Value, "dd-MM-yyyy HH\\:mm\\:s", null, DateTimeStyles.AllowWhiteSpaces, out date))
                                    {
                                        parameters[i] = date;
                                    }
                                    else
                                    {
                                        parameters = null;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Values of types other than dates are kept as strings.
                                    parameters[i] = parameterElements[i].FirstChild.Value;
                                }
                            }
                            if (parameters == null)
                            {
                                failed++;
                                continue;
                            }
                            // The Operator attribute must be an enum member name; otherwise
                            // Enum.Parse throws, and the per-condition catch handles it.
                            var ope = (InfoStoreFilterCondition.ConditionOperator)
                                Enum.Parse(typeof(InfoStoreFilterCondition.ConditionOperator),
                                conditionElement.GetAttributeNode("Operator").Value);
                            // Copies the entry's properties into the array the condition
                            // constructor takes.
                            var infoItemPropertys = new InfoItemProperty[prop.Count];
                            for (int i = 0; i < prop.Count; i++)
                            {
                                infoItemPropertys[i] = prop[i];
                            }
                            var currCondition = new InfoStoreFilterCondition(
                                infoItemPropertys,
                                ope,
                                radioDateOnly.Checked,
                                parameters);

                            // Parameterless operators skip the validity check. A validity message
                            // is shown and counts as a failure.
                            if (!currCondition.IsParameterLessValue)
                            {
                                string checkValidity = currCondition.CheckValidity();
                                if (!string.IsNullOrEmpty(checkValidity))
                                {
                                    MessageBoxManager.Instance.Show(this, checkValidity, Branding.ProductName,
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    failed++;
                                    continue;
                                }
                            }
                            // Uses the same remove-then-add step as UpdateCurrConditionFromForm,
                            // so the imported condition replaces any stored one for that property.
                            _filter.RemoveConditionsOfProperty(currCondition.FirstProperty);
                            _filter.AddCondition(currCondition);
                            _currCondition = currCondition;
                        }
                        catch (Exception ex)
                        {
                            // Shows a message and logs the error; the loop continues with the next
                            // condition.
                            MessageBoxManager.Instance.Show(this, "failed loading condition.",
                                                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            Log.WriteLine(this, ex.Message);
                        }
                    }
                    // Reloads the editor for the selected list entry from the updated filter.
                    // Setting the checkbox then also updates the flag in _filter through
                    // CheckedChanged. Convert.ToBoolean accepts True or False in any letter case.
                    OnChangeProperty();
                    checkBoxFilterItemsWithoutFilteredProp.Checked = Convert.ToBoolean(withoutFilteredPropParameters.InnerText);
                    UpdateFilterText();
                    string message;
                    // Example: 2 failures out of 5 give "2 of 5 conditions could not be loaded.",
                    // and 5 of 5 gives the none message.
                    if (failed == 0)
                    {
                        message = "All conditions were loaded successfully.";
                    }
                    else if (failed == conditionElements.Count)
                    {
                        message = "None of the conditions could be loaded.";
                    }
                    else
                    {
                        message = string.Format("{0} of {1} conditions could not be loaded.", failed,
                                                conditionElements.Count);
                    }
                    MessageBoxManager.Instance.Show(this, message, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                catch (Exception ex)
                {
                    // Catches errors outside the per-condition handler, such as from the dialog,
                    // the schema, loading, or reading the flag.
                    MessageBoxManager.Instance.Show(this, "Failed loading conditions from file. See log.",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Log.WriteLine(this, ex.Message);
                }
            }
        }

        /// <summary>
        /// Keeps the flag in _filter in step with the checkbox, including when code sets Checked.
        /// </summary>
        private void checkBoxFilterItemsWithoutFilteredProp_CheckedChanged(object sender, EventArgs e)
        {
            _filter.FilterItemsWithoutFilteredProp = checkBoxFilterItemsWithoutFilteredProp.Checked;          
        }

        /// <summary>
        /// Both radios share this handler, so one switch raises it twice, and each run applies the
        /// same format to all five pickers. The date-only format has no hour, minute or second
        /// fields, so the time can't be edited there.
        /// </summary>
        private void radioDateTime_CheckedChanged(object sender, EventArgs e)
        {
            var dateTimePickers = new[] {dateTimePicker1, dateTimePicker2, dateTimePicker3, dateTimePicker4, dateTimePicker5};
            for (int i = 0; i < 5; i++)
            {
                dateTimePickers[i].CustomFormat = radioDateAndTime.Checked ? "d/MMM/yyyy h:mm:ss tt" : "d/MMM/yyyy 0:00:00";
            }
        }
    }
}
