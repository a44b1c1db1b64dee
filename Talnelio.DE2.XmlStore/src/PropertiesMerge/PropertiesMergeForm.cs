/*
 * Runs a dialog where the user builds merged properties: each one joins several source properties
 * under a new name with a chosen value separator. The constructor fills the source list from
 * LoadXmlFileForm.NameToPropertySet and loads earlier merges from the merged-properties XML file
 * into MergePropertiesList and the grid. The user creates or renames a name in the new-properties
 * list, selects source properties, and presses Merge; Save then moves that name from the list box
 * into MergePropertiesList and the grid. Remove moves a merge back into the list box and keeps it
 * in _tempMergePropertyList so its source selection can be restored later. OK writes
 * MergePropertiesList back to the XML file; Import replaces that file at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using System.Linq;

namespace Talnelio.DE2.XmlStore.PropertiesMerge
{
    public partial class PropertiesMergeForm : Form
    {
        /// <summary>
        /// Static, so every instance of the form shares the last path given to a constructor;
        /// Import overwrites this file and OK rewrites it.
        /// </summary>
        private static string _mergedPropertiesXmlPath;
        /// <summary>
        /// Prompt shown in the input box by both CreateNewMergeProperty and RenameMergeProperty.
        /// </summary>
        private const string PromptText = "New Property name";
        /// <summary>
        /// Set to true by RenameMergeProperty before it replaces the list box item, so the
        /// SelectedIndexChanged event raised by that replacement does not reload source selections;
        /// ButtonRename_Click resets it to false.
        /// </summary>
        private bool _isRenamedProperty;
        /// <summary>
        /// File name of the merged-properties path with "MergedProperties.xml" removed, e.g.
        /// "SalesMergedProperties.xml" gives "Sales"; passed to the XML export and to import
        /// validation.
        /// </summary>
        private readonly string _tdxInfoStoreNameWithoutSpaces;
        /// <summary>
        /// Static merges read from the XML file; the constructor and Import assign this same list
        /// instance to MergePropertiesList, so removals from one also change the other.
        /// </summary>
        private static List<PropertyMerge> _newColumnsListFromXml = new List<PropertyMerge>();

        /// <summary>
        /// Working set of merges shown in the grid and written to the XML file by OK and Export.
        /// </summary>
        public List<PropertyMerge> MergePropertiesList = new List<PropertyMerge>();
       
        /// <summary>
        /// List to store temporary data of  _newColumnsListFromXml and MergePropertiesList objects when deleting a new property
        /// </summary>
        private List<PropertyMerge> _tempMergePropertyList = new List<PropertyMerge>();
        
        /// <summary>
        /// Source name/property pairs; null when LoadXmlFileForm.NameToPropertySet is null.
        /// </summary>
        private List<KeyValuePair<string, InfoItemProperty>> SourceProperties { get; }

        /// <summary>
        /// Name of the new property selected when Rename or Delete was last pressed.
        /// </summary>
        private string _previousColumn = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mergedPropertiesXmlPath">MergedProperties xml path</param>
        public PropertiesMergeForm(string mergedPropertiesXmlPath)
        {
            InitializeComponent();
            // Overrides the designer's MultiSelect = false so several grid rows can be selected
            // and removed together.
            DataGridViewMergeProperties.MultiSelect = true;
            Icon = Branding.WindowsIcon;
            _mergedPropertiesXmlPath = mergedPropertiesXmlPath;
            var mergedPropertiesXmlFileName = Path.GetFileName(_mergedPropertiesXmlPath);
            // Works only on the file name, so the directory part of the path cannot affect the
            // store name.
            _tdxInfoStoreNameWithoutSpaces = mergedPropertiesXmlFileName.Replace("MergedProperties.xml", string.Empty);

            SourceProperties = LoadXmlFileForm.NameToPropertySet?.ToList();

            if (SourceProperties != null)
            {
                // Items are added as whole KeyValuePair objects; Save and
                // LoadPropertiesInListBoxSourceProperties cast them back to that type.
                foreach (var sourceProperty in SourceProperties)
                {
                    ListBoxSourceProperties.Items.Add(sourceProperty);
                }
            }
            // Save uses only the first character of the chosen entry as the separator, so the
            // leading character of each entry matters; the Space entry begins with a space.
            var separator = new object[] { "; (Semicolon)", "_ (Underscore)", "- (Hyphen)", "| (Pipe)", "  (Space)" };


            ListBoxSourceProperties.Sorted = true;
            // Shows the Value of each pair in the list while the item itself stays the whole pair.
            ListBoxSourceProperties.DisplayMember = "Value";
            // Lets the user pick several source properties with single clicks, as a merge needs
            // more than one source.
            ListBoxSourceProperties.SelectionMode = SelectionMode.MultiSimple;
            SeparatorComboBox.Items.AddRange(separator);
            SeparatorComboBox.SelectedIndex = 0;
            // DropDownList keeps the user from typing a separator that is not one of the entries
            // above.
            SeparatorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

            #region Binding Merged Properties to Grid view if already created

            _newColumnsListFromXml = PropertiesMergeUtils.ReadingXmlAndCreatingCustomProperties(_mergedPropertiesXmlPath);
            if (_newColumnsListFromXml != null && _newColumnsListFromXml.Count > 0)
            {
                MergePropertiesList = _newColumnsListFromXml;
                // Only a non-empty result replaces the working list; otherwise MergePropertiesList
                // stays empty.
                BindDataInGridView(MergePropertiesList);
            }
            #endregion

            // _tempMergePropertyList is still empty at construction, so this call changes no
            // selection here.
            LoadPropertiesInListBoxSourceProperties();

            // Nothing is selected in the new-properties list yet, so Delete, Rename and Merge
            // start disabled.
            ButtonDelete.Enabled = ListBoxNewProperties.SelectedIndex > -1;
            ButtonRename.Enabled = ListBoxNewProperties.SelectedIndex > -1;
            ButtonMerge.Enabled = ListBoxSourceProperties.SelectedItems.Count > 0 && ListBoxNewProperties.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Load properties in ListBoxSourceProperties:
        /// -- on page load
        /// -- after deleting a new property
        /// </summary>
        private void LoadPropertiesInListBoxSourceProperties()
        {
            // Walks the merges that Remove put back into the list box and restores the source
            // selection of the one whose name is selected; ListBoxNewProperties must have a
            // selected item whenever this list is non-empty.
            foreach (var mergeProperty in _tempMergePropertyList)
            {
                ListBoxSourceProperties.SelectedItems.Clear();
                // Restores the separator saved with the merge; this runs for every entry visited,
                // not only for the matching one.
                SeparatorComboBox.SelectedItem = mergeProperty.ValueSeparator;
                var newPropertyName = mergeProperty.NewPropertyName;
                var mergePropertySelectedColumns = mergeProperty.SourcePropertiesList;

                // A merge matches on its new property name compared with the text of the selected
                // list box item.
                if (newPropertyName == ListBoxNewProperties.SelectedItem.ToString())
                {
                    foreach (var mergePropertySelectedColumn in mergePropertySelectedColumns)
                    {
                        foreach (var item in ListBoxSourceProperties.Items)
                        {
                            // Source entries are matched by Key, not by the displayed Value, so a
                            // source is found again even if the sorted list has a different order.
                            if (((KeyValuePair<string, InfoItemProperty>)item).Key == mergePropertySelectedColumn.Key)
                            {
                                var index = ListBoxSourceProperties.Items.IndexOf(item);
                                ListBoxSourceProperties.SelectedIndex = index;
                                // Stops at the first list item with that key; the outer loop then
                                // moves on to the next source of the merge.
                                break;
                            }
                        }
                    }

                    // Only the first merge with the selected name is applied.
                    break;
                }
            }
        }

        /// <summary>
        /// Create new Merge property item in the ListBox
        /// </summary>
        /// <param name="previousColumnName">previous Selected column text in Listbox</param>
        /// <returns>true on success; false otherwise</returns>
        private bool CreateNewMergeProperty(string previousColumnName = null)
        {
            // value goes in as the current name and comes back through ref holding what the user
            // typed.
            var value = previousColumnName;
            var inputBoxResult = PropertiesMergeUtils.InputBox("New Property", PromptText, ref value);

            // An unchanged name is treated as no change, so for New (previousColumnName null) a
            // null result also returns false.
            if (previousColumnName == value)
            {
                return false;
            }

            if (inputBoxResult != DialogResult.OK)
            {
                return false;
            }

            //////Validation for empty
            if (string.IsNullOrEmpty(value))
            {
                MessageBoxManager.Instance.Show(this, "New Property name can't be empty or null. Please create new property.",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            IEnumerable<PropertyMerge> existingMergeProperties = null;
            IEnumerable<PropertyMerge> newMergeProperties = null;

            // A name is rejected if it is already used by a merge read from the XML file, by a
            // merge in the working list, or by a source property key.
            if (_newColumnsListFromXml != null && _newColumnsListFromXml.Count > 0)
            {
                existingMergeProperties = _newColumnsListFromXml.Where(i => i.NewPropertyName == value);
            }
            if (MergePropertiesList != null && MergePropertiesList.Count > 0)
            {
                newMergeProperties = MergePropertiesList.Where(i => i.NewPropertyName == value);
            }

            if (newMergeProperties != null && newMergeProperties.Any() || existingMergeProperties != null && existingMergeProperties.Any())
            {
                MessageBoxManager.Instance.Show(this, "New property name exists already. Please create new property.",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // Compares with source keys, not with the displayed values.
            if (SourceProperties.Any(keyValuePair => keyValuePair.Key == value))
            {
                MessageBoxManager.Instance.Show(this, "Property name exists already in source property. Please create new property.",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // Selecting the new item raises SelectedIndexChanged, which refreshes the button
            // states and may restore a saved source selection.
            ListBoxNewProperties.Items.Add(value);
            ListBoxNewProperties.SelectedItem = value;
            return true;
        }

        /// <summary>
        /// Rename merged property column from merged property List
        /// </summary>
        /// <param name="previousColumnName">previous Selected column text in Listbox</param>
        private bool RenameMergeProperty(string previousColumnName = null)
        {
            // Same input flow as CreateNewMergeProperty, but the selected list box entry is
            // replaced instead of a new one being added.
            var value = previousColumnName;
            var inputBoxResult = PropertiesMergeUtils.InputBox("Rename Property", PromptText, ref value);

            if (previousColumnName == value)
            {
                return false;
            }

            if (inputBoxResult != DialogResult.OK)
            {
                return false;
            }

            //Validation for empty
            if (string.IsNullOrEmpty(value))
            {
                MessageBoxManager.Instance.Show(this, "New Property name can't be empty or null. Please create new property.",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // Uniqueness here is checked only against names in the new-properties list box and the
            // source keys.
            if (!ListBoxNewProperties.Items.Contains(value))
            {
                if (SourceProperties.Any(keyValuePair => keyValuePair.Key == value))
                {
                    MessageBoxManager.Instance.Show(this, "Property name exits already in source property. Please create new property.",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                // Must be set before the list box item is replaced so the change event does not
                // reload source selections.
                _isRenamedProperty = true;
                // Replaces the text in place at the selected index, keeping the item's position.
                ListBoxNewProperties.Items[ListBoxNewProperties.SelectedIndex] = value;
                ListBoxNewProperties.SelectedItem = value;
                
                return _isRenamedProperty;
            }
            MessageBoxManager.Instance.Show(this, "Property name exits already. Please create new Property.",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }

        /// <summary>
        /// Save merge property
        /// </summary>
        /// <returns>true on success; false otherwise</returns>
        private bool Save()
        {
            // Builds a PropertyMerge from the selected sources, the selected new name and the
            // separator entry, then moves that name from the list box into MergePropertiesList and
            // the grid.
            var mergePropertySelectedColumns = new List<KeyValuePair<string, InfoItemProperty>>();

            // Selected item passed to merge processes
            if (ListBoxSourceProperties.SelectedItems.Count <= 0)
            {
                MessageBoxManager.Instance.Show(this, "Please select source property for new property.",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            if (ListBoxNewProperties.SelectedIndex < 0)
            {
                MessageBoxManager.Instance.Show(this, "Please select new property.",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            // The cast works because the constructor added whole KeyValuePair objects to the
            // source list.
            mergePropertySelectedColumns.AddRange(ListBoxSourceProperties.SelectedItems.Cast<KeyValuePair<string, InfoItemProperty>>());
             var mergeProperty = PropertyMerge.NewInstance(mergePropertySelectedColumns, ListBoxNewProperties.SelectedItem.ToString(),
                                                SeparatorComboBox.SelectedItem.ToString());

            // Re-merging a name replaces its earlier definition, so each name has at most one
            // entry in MergePropertiesList after this.
            var existingMergeProperty = MergePropertiesList.Find(i => i.NewPropertyName == ListBoxNewProperties.SelectedItem.ToString());
            if (existingMergeProperty != null)
            {
                MergePropertiesList.Remove(existingMergeProperty);
            }

            // A merged name leaves the list box; Remove in the grid is the way it comes back.
            ListBoxNewProperties.Items.Remove(ListBoxNewProperties.SelectedItem);

            MergePropertiesList.Add(mergeProperty);

            // Starts from null, which concatenation treats as empty, and appends "[" + value + "]"
            // + first separator character for each source; for sources A and B with ";
            // (Semicolon)" this gives "[A];[B];".
            var sourcePropertyNames = mergeProperty.SourcePropertiesList
                                                  .Aggregate<KeyValuePair<string, InfoItemProperty>, string>(null, (current,
                                                                                                      mergePropertySelectedColumn) =>
                                                                                          current + "[" +
                                                                                          mergePropertySelectedColumn.Value +
                                                                                          "]" +
                                                                                          mergeProperty.ValueSeparator.Substring(
                                                                                              0, 1));


            // Drops the trailing separator character, so "[A];[B];" is shown as "[A];[B]" in the
            // Source column, next to the new name in the Target column.
            var row = new object[] { sourcePropertyNames.Remove(sourcePropertyNames.Length - 1, 1), mergeProperty.NewPropertyName };

            DataGridViewMergeProperties.Rows.Add(row);

            // Clears the source selection so the next merge starts from nothing.
            ListBoxSourceProperties.SelectedItems.Clear();

            return true;
        }

        /// <summary>
        /// Bind Merge Properties with the DataGridView
        /// </summary>
        /// <param name="newColumnsList">List of property names to merge</param>
        private void BindDataInGridView(IEnumerable<PropertyMerge> newColumnsList)
        {
            // Clears any binding and existing rows so repeated calls, such as after Import, do not
            // add duplicate rows.
            DataGridViewMergeProperties.DataSource = null;
            DataGridViewMergeProperties.Rows.Clear();
            foreach (var mergeProperty in newColumnsList)
            {
                // Same text as in Save: each source in brackets joined by the first character of
                // the merge's separator.
                var sourcePropertyNames = mergeProperty.SourcePropertiesList
                                                  .Aggregate<KeyValuePair<string, InfoItemProperty>, string>(null, (current,
                                                              mergePropertySelectedColumn) => current + "[" +
                                                                                              mergePropertySelectedColumn.Value +
                                                                                              "]" +
                                                                                              mergeProperty.ValueSeparator.Substring(
                                                                                                  0, 1));

                var row = new object[] { sourcePropertyNames.Remove(sourcePropertyNames.Length - 1, 1), mergeProperty.NewPropertyName };

                DataGridViewMergeProperties.Rows.Add(row);
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ListBoxSourceProperties control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ListBoxSourceProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Merge needs at least one source and one new property selected.
            ButtonMerge.Enabled = ListBoxSourceProperties.SelectedItems.Count > 0 && ListBoxNewProperties.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ListBoxNewProperties control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ListBoxNewProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When the list box is empty, merges kept for restoring source selections are
            // forgotten.
            if (ListBoxNewProperties.Items.Count <= 0)
            {
                _tempMergePropertyList = new List<PropertyMerge>();
            }


            // Skipped while a rename replaces the item, so that replacement does not change the
            // source selection.
            if (!_isRenamedProperty && ListBoxNewProperties.SelectedIndex > -1)
            {
                LoadPropertiesInListBoxSourceProperties();
            }


            ButtonDelete.Enabled = ListBoxNewProperties.SelectedIndex > -1;
            ButtonRename.Enabled = ListBoxNewProperties.SelectedIndex > -1;
            ButtonMerge.Enabled = ListBoxSourceProperties.SelectedItems.Count > 0 && ListBoxNewProperties.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Handles the Click event of the ButtonNew control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonNew_Click(object sender, EventArgs e)
        {
            // The result is not checked; the Merge state is refreshed after the dialog either way.
            CreateNewMergeProperty();
            ButtonMerge.Enabled = ListBoxSourceProperties.SelectedItems.Count > 0 && ListBoxNewProperties.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Handles the Click event of the ButtonRename control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonRename_Click(object sender, EventArgs e)
        {
            if (ListBoxNewProperties.SelectedIndex < 0)
            {
                MessageBoxManager.Instance.Show(this, "No property selected to rename.",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Kept so the merge saved under the old name can be found after the list box item has
            // been renamed.
            _previousColumn = ListBoxNewProperties.SelectedItem.ToString();
            _isRenamedProperty = RenameMergeProperty(_previousColumn);

            if (!_isRenamedProperty)
            {
                return;
            }

            // A merge stored under the old name is dropped from the working list; the renamed
            // entry stays in the list box and must be merged again.
            var existingMergeProperty = MergePropertiesList.Find(i => i.NewPropertyName == _previousColumn);
            if (existingMergeProperty != null)
            {
                MergePropertiesList.Remove(existingMergeProperty);
            }

            // Reset here because RenameMergeProperty leaves the flag true after a successful
            // rename.
            _isRenamedProperty = false;
        }

        /// <summary>
        /// Handles the Click event of the ButtonDelete control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonDelete_Click(object sender, EventArgs e)
        {
            if (ListBoxNewProperties.SelectedIndex < 0)
            {
                MessageBoxManager.Instance.Show(this, "No property selected to delete.",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            try
            {
                _previousColumn = ListBoxNewProperties.SelectedItem.ToString();

                // Removes any merge saved under this name from the working list as well as the
                // list box entry.
                var existingMergeProperty = MergePropertiesList.Find(i => i.NewPropertyName == ListBoxNewProperties.SelectedItem.ToString());
                if (existingMergeProperty != null)
                {
                    MergePropertiesList.Remove(existingMergeProperty);
                }

                ListBoxNewProperties.Items.Remove(_previousColumn);

                if (ListBoxNewProperties.Items.Count > 0)
                {
                    // Selects the first remaining entry so Rename and Delete stay usable and its
                    // saved sources may be restored.
                    ListBoxNewProperties.SelectedItem = ListBoxNewProperties.Items[0];
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonMerge control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonMerge_Click(object sender, EventArgs e)
        {
            // Save shows its own message for a missing selection, so a failure shows two messages
            // in a row.
            if (!Save())
            {
                MessageBoxManager.Instance.Show(this, "Unable to merge properties.",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonExport control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonExport_Click(object sender, EventArgs e)
        {
            // An empty working list is not exported.
            if (MergePropertiesList.Count < 1)
            {
                MessageBoxManager.Instance.Show(this, "No any property to export.",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Starts in the folder that Options returns for this form's name.
            var saveFileDialog = new SaveFileDialog
            {
                RestoreDirectory = true,
                Filter = @"XML files (*.xml)|*.xml|All files (*.*)|*.*",
                InitialDirectory = Options.GetLastFileLocation(Name)
            };

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var exportXmlPath = saveFileDialog.FileName;
            // Writes the working list to the chosen path, tagged with the store name derived in
            // the constructor.
            PropertiesMergeUtils.CreateXmlFile(exportXmlPath, MergePropertiesList, _tdxInfoStoreNameWithoutSpaces);
        }

        /// <summary>
        /// Handles the Click event of the ButtonImport control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonImport_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                RestoreDirectory = true,
                Filter = @"XML files (*.xml)|*.xml|All files (*.*)|*.*",
                InitialDirectory = Options.GetLastFileLocation(Name)
            };
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var importXmlPath = openFileDialog.FileName;
            // Rejects a file that does not validate for this store name before the
            // merged-properties file is touched.
            if (!PropertiesMergeUtils.ValidateXml(importXmlPath, _tdxInfoStoreNameWithoutSpaces))
            {
                MessageBoxManager.Instance.Show(this, "Invalid xml to import.",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The merged-properties file is replaced right away, before OK or Cancel, so Cancel
            // does not undo an import.
            if (File.Exists(_mergedPropertiesXmlPath))
            {
                File.Delete(_mergedPropertiesXmlPath);
            }
            File.Copy(importXmlPath, _mergedPropertiesXmlPath);
            // Reads the copied file back; if it gives no merges, the grid and working list keep
            // their current contents.
            _newColumnsListFromXml = PropertiesMergeUtils.ReadingXmlAndCreatingCustomProperties(_mergedPropertiesXmlPath);
            if (_newColumnsListFromXml != null && _newColumnsListFromXml.Count > 0)
            {
                MergePropertiesList = _newColumnsListFromXml;
                BindDataInGridView(MergePropertiesList);
            }

        }

        /// <summary>
        /// Handles the Click event of the ButtonRemove control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonRemove_Click(object sender, EventArgs e)
        {
            // Asks for confirmation once for all selected rows.
            if (MessageBoxManager.Instance.Show(this, "Do you want to remove merged property?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            foreach (DataGridViewRow row in DataGridViewMergeProperties.SelectedRows)
            {

                // Merges are found by the new name in the Target column.
                var cellValue = Convert.ToString(row.Cells["Target"].Value);

                if (!string.IsNullOrEmpty(cellValue))
                {
                    var mergeProperty = MergePropertiesList.Find(ii => ii.NewPropertyName == cellValue);
                    if (mergeProperty != null)
                    {
                        MergePropertiesList.Remove(mergeProperty);
                        DataGridViewMergeProperties.Rows.Remove(row);
                        // The name goes back into the new-properties list so it can be merged
                        // again or deleted.
                        ListBoxNewProperties.Items.Add(mergeProperty.NewPropertyName);
                        // Kept so that selecting this name later restores its source properties in
                        // the source list.
                        _tempMergePropertyList.Add(mergeProperty);
                        if (ListBoxNewProperties.Items.Count > 0)
                        {
                            // Selecting the first item raises SelectedIndexChanged, which may
                            // restore that item's source selection.
                            ListBoxNewProperties.SelectedItem = ListBoxNewProperties.Items[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonOk_Click(object sender, EventArgs e)
        {
            // Writes the working list over the merged-properties file before closing with OK;
            // Cancel skips this write.
            PropertiesMergeUtils.CreateXmlFile(_mergedPropertiesXmlPath, MergePropertiesList, _tdxInfoStoreNameWithoutSpaces);
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Handles the Click event of the ButtonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // The designer sets this button's DialogResult to Cancel, which the caller sees when
            // the dialog closes.
            Close();
        }

        private void DataGridViewMergeProperties_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            // Counts only selected rows, so Remove is enabled just while at least one grid row is
            // selected.
            var rowsCount = DataGridViewMergeProperties.Rows.GetRowCount(DataGridViewElementStates.Selected);
            ButtonRemove.Enabled = rowsCount > 0;
        }
    }
}
#pragma warning restore 1591
