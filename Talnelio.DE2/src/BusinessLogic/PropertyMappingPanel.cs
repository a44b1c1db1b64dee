/*
 * Shows a property mapping as two list boxes of unpaired source and target properties, plus a list
 * view of the existing pairs, and lets the user add, remove, import and export pairs.
 * RefreshMapping is the central step. It rebuilds both list boxes, the text-to-property
 * dictionaries and the pair rows from the current PropertyMapping, and several handlers call it
 * after they change the mapping or raise an event for subscribers. A selection is turned back into
 * a property through those dictionaries, so they must always be rebuilt together with the list
 * boxes. Empty-property filtering and the missing-properties banner both depend on the source
 * items passed to SetData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using Talnelio.Common;
using Talnelio.DE2.GUI;
using SortOrder = Talnelio.DE2.GUI.SortOrder;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Lets the user pair source properties with target properties. Both list boxes key their
	/// entries by the text "DisplayName (Name)", so that text has to stay unique within each list
	/// and must be built the same way everywhere it is looked up.
	/// </summary>
	public class PropertyMappingPanel : UserControl
	{
        private System.Windows.Forms.Button buttonValueMapping;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ListView listViewMapping;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonMap;
        private System.Windows.Forms.ListBox listBoxPropertiesB;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox listBoxPropertiesA;
        /// <summary>
        /// Acts as a clickable banner: UpdateMissingProps shows or hides it by height, and a click
        /// on it raises AddMissingClicked.
        /// </summary>
        private System.Windows.Forms.Label labelMissingProps;
        private System.Windows.Forms.Panel panelPropertyMapping;
        private System.Windows.Forms.Label textBoxTarget;
        private System.Windows.Forms.Label textBoxSource;
        /// <summary>
        /// Its Checked state decides whether empty source properties are hidden and whether source
        /// items reach the missing-property check. SetData shows it only when source items are
        /// given.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxHideEmptyProps;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Button buttonAddCT;
        /// <summary>
        /// Public like buttonAddCT. Its click raises PropertysetToCTClicked and then rebuilds the
        /// lists.
        /// </summary>
        public System.Windows.Forms.Button PropertysetToCT;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;

        /// <summary>
        /// _mapping stays null until SetData or the Mapping setter supplies one, and RefreshMapping
        /// reads it without a null check.
        /// </summary>
        public PropertyMappingPanel()
        {
            this.InitializeComponent();
            // On these target store types the PropertySet-as-content-type button starts disabled.
            if (Options.TargetInfostore.Equals(InfoStoreType.SPS2019.ToString()) || Options.TargetInfostore.Equals(InfoStoreType.SPS2016.ToString()))
            {
                this.PropertysetToCT.Enabled = false;
            }

        }

        /// <summary>
        /// Chains to the two-argument overload with the missing-properties banner enabled.
        /// </summary>
        public PropertyMappingPanel(PropertyMapping mapper)
            : this(mapper, true)
        {
        }

        /// <summary>
        /// Passes null item collections, which hides the checkbox and skips the target ContentType
        /// scope lookup in RefreshMapping.
        /// </summary>
        public PropertyMappingPanel(PropertyMapping mapper, bool showMissingProperties)
            : this(mapper, showMissingProperties, null, null)
        {
        }

        /// <summary>
        /// The parameterless constructor runs first, so the controls exist before SetData fills
        /// them. The flag is stored before SetData because SetData ends in RefreshMapping, which
        /// calls UpdateMissingProps, and that method reads the flag.
        /// </summary>
        public PropertyMappingPanel(PropertyMapping mapper, bool showMissingProperties, InfoItemCollection sourceItems, InfoItemCollection targetItems)
            : this()
        {
            // A null mapper is rejected here, before any field is set.
            if (mapper == null)
                throw new NullReferenceException("mapper");

            _showMissingProperties = showMissingProperties;
            SetData(mapper, sourceItems, targetItems);
        }

        /// <summary>
        /// Can be called again to switch to another mapping. It replaces the stored item
        /// collections and rebuilds the lists. The checkbox is visible only with source items,
        /// since finding empty properties needs them.
        /// </summary>
        public void SetData(PropertyMapping mapper, InfoItemCollection sourceItems, InfoItemCollection targetItems)
        {
            this._sourceItems = sourceItems;
            this._targetItems = targetItems;
            this.checkBoxHideEmptyProps.Visible = this._sourceItems != null;
         
            // This code only ever disables the button. Nothing shown here turns it back on.
            if (mapper.TargetSet.InfoStore.InfoStoreType == InfoStoreType.SPRemote)
            {
                this.buttonAddCT.Enabled = false;
            }

            // mapper must not be null here, because its TargetSet is read above before
            // RefreshMapping stores it.
            RefreshMapping(mapper);
        }

        public void UpdateMissingProps()
        {
            // Checks the mapping with no source items.
            UpdateMissingProps(null);
        }

        /// <summary>
        /// _mapping must be set whenever the banner is enabled, since HasMissingProperties is
        /// called on it then. When the banner is disabled, the &amp;&amp; stops before that call.
        /// </summary>
        public void UpdateMissingProps(InfoItemCollection sourceItems)
        {
            // The label is collapsed by giving it zero height. Setting the height to 24 shows it
            // again, docked above the panel.
            if (_showMissingProperties && _mapping.HasMissingProperties(sourceItems))
            {
                this.labelMissingProps.Height = 24;
            }
            else
            {
                this.labelMissingProps.Height = 0;
            }
        }

        /// <summary>
        /// The lists are emptied before the components are disposed. The image list is set to null
        /// so it cannot be disposed a second time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Controls are touched only on the disposing path. On the finalizer path only the base
            // class runs.
            if (disposing)
            {
                this.listViewMapping.Clear();
                this.listBoxPropertiesA.Items.Clear();
                this.listBoxPropertiesB.Items.Clear();

                if (imageList1 != null)
                {
                    imageList1.Dispose();
                    imageList1 = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Sorting list view

        /// <summary>
        /// Entries are added on demand by listViewMapping_ColumnClick and never removed.
        /// </summary>
        readonly Dictionary<int, SortOrder> _columnNumberToSortOrder = new Dictionary<int, SortOrder>();
        /// <summary>
        /// -1 means no column has been clicked yet, so a first click never counts as a repeat and
        /// never toggles the order.
        /// </summary>
        int _lastOrderedColumn = -1;

        #endregion

        /// <summary>
        /// Being a set, it keeps one entry per mapper however many pairs are added or removed.
        /// </summary>
        readonly HashSet<PropertyMapping> _modifiedMappers = new HashSet<PropertyMapping>();
        /// <summary>
        /// Links each row of the pair list to its PropertyPair so RemoveMappingPair can find the
        /// pair behind a selected row. Rows are added only through AddMappingPropertyPair.
        /// </summary>
        readonly Dictionary<ListViewItem, PropertyPair> _listItemToPair = new Dictionary<ListViewItem, PropertyPair>(0);
        /// <summary>
        /// Maps the exact text of each left-hand entry to its source property. It must hold one key
        /// for each entry currently in listBoxPropertiesA.
        /// </summary>
        readonly Dictionary<string, InfoItemProperty> _lviAToProperty = new Dictionary<string, InfoItemProperty>(0);
        /// <summary>
        /// The same for right-hand entries. AddMappingPair removes a key when its target is paired,
        /// which keeps this dictionary in step with the list.
        /// </summary>
        readonly Dictionary<string, InfoItemProperty> _lviBToProperty = new Dictionary<string, InfoItemProperty>(0);
        /// <summary>
        /// Display names shared by two or more visible source properties. It is rebuilt by
        /// SetSourceDuplicates at the start of each RefreshMapping.
        /// </summary>
        readonly HashSet<string> _sourceDuplicateDisplayNames = new HashSet<string>();

        /// <summary>
        /// With no argument the current mapping is reused, which is how the handlers rebuild the
        /// view after a change. Clearing the lists also clears their selections, so RefreshButtons
        /// near the end finds nothing selected and disables Map.
        /// </summary>
        public void RefreshMapping(PropertyMapping mapper = null)
        {
            if (mapper != null)
            {
                this._mapping = mapper;
            }

            // Recomputed first so the set matches the source set that is about to be listed.
            SetSourceDuplicates();

            // Items and their lookup dictionaries are cleared together, because a leftover key
            // would make the Add calls below throw.
            this.listBoxPropertiesA.Items.Clear();
            this.listBoxPropertiesB.Items.Clear();
            this.listViewMapping.Items.Clear();
            this._lviAToProperty.Clear();
            this._lviBToProperty.Clear();

            // A property that fails CanMapFrom is never listed on the left.
            foreach (InfoItemProperty property in this._mapping.SourceSet)
            {
                if (PropertyMapping.CanMapFrom(property))
                {
                    // Hiding empty properties removes them from the source list only. Pairs that
                    // already use them still appear below.
                    if (!this.checkBoxHideEmptyProps.Checked || !this.EmptyProperties.Contains(property))
                    {
                        // A source ContentType becomes changeable only when the target set also
                        // has a ContentType property.
                        if (property.Name == "ContentType")
                        {
                            // CanChangeValue is only set to true here, never back to false, so
                            // once enabled it stays enabled across refreshes.
                            if (_mapping.TargetSet.Properties.FirstOrDefault(x => x.Name == "ContentType") != null)
                            {
                                property.CanChangeValue = true;
                            }
                        }
                       
                        // Because the list box is sorted, Add returns the position where the entry
                        // landed. The text is read back at that index to form the key.
                        int i = listBoxPropertiesA.Items.Add(GetSourceDisplayName(property));

                        // The dictionary key is the list entry's own text, so two properties that
                        // render to the same "DisplayName (Name)" would make Add throw.
                        _lviAToProperty.Add(listBoxPropertiesA.Items[i].ToString(), property);
                    }
                }
            }

            // The Title property is left out of the target list only for composite types that
            // IsHideTitlePropertyForMapping selects.
            var hideTitleProperty = IsHideTitlePropertyForMapping(_mapping.TargetSet.CompositeType);
            foreach (InfoItemProperty property in _mapping.TargetSet)
            {
                if (hideTitleProperty && property.Name == "Title")
                {
                    continue;
                }
                // The first target item is read here, so _targetItems must hold at least one item
                // whenever it is not null.
                if (property.Name == "ContentType" && !property.CanChangeValue && _targetItems != null)
                {
                    //If the target ContentType support scope, then we should take the "Support Content Type" field as its value flag
                   var scope= _targetItems[0].Properties.FirstOrDefault(x => x.Key.Name == "Support Content Type");                   
                   // scope is a default KeyValuePair when no key matches, so a null Key means the
                   // item has no such property and CanChangeValue keeps its value.
                   if (scope.Key != null)
                   {
                       // Only the first target item's value is consulted, even when _targetItems
                       // holds several.
                       property.CanChangeValue = (bool) scope.Value;
                   }
                }
                // A target may back only one pair, matched by Name. Targets already used by any
                // pair are left out of the right-hand list.
                if (!IsMappedAsTarget(property) && PropertyMapping.CanMapTo(property))
                {
                    // As with the source list, the key is the text read back from the sorted list
                    // box at the returned index.
                    int i = listBoxPropertiesB.Items.Add(GetTargetDisplayName(property));
                    _lviBToProperty.Add(listBoxPropertiesB.Items[i].ToString(), property);
                }
            }

            // This dictionary is cleared before the pairs are re-added because
            // AddMappingPropertyPair uses Add, which throws on a key that is already present.
            this._listItemToPair.Clear();

            // Only pairs whose two sides pass the same filters as the lists are shown. The rest
            // stay in the mapping and are still exported, which buttonExport_Click counts as
            // additional.
            foreach (PropertyPair pair in this._mapping)
            {
                if (PropertyMapping.CanMapFrom(pair.Source) &&
                    PropertyMapping.CanMapTo(pair.Target))
                {
                    AddMappingPropertyPair(pair);
                }
            }

            RefreshButtons();

            // This passes the source items only when empty properties are hidden. Otherwise null
            // is passed, so the missing-property check ignores item contents.
            this.UpdateMissingProps(this.checkBoxHideEmptyProps.Checked ? this._sourceItems : null);
            // Sort uses the comparer installed by the last column click, or the ascending Sorting
            // set in InitializeComponent if no column has been clicked.
            this.listViewMapping.Sort();
        }

        /// <summary>
        /// Any composite type from 0 to 99999999, or from 300000000 to 399999999, hides Title.
        /// Negative values above -100000000 also divide to 0 and hide it.
        /// </summary>
        public bool IsHideTitlePropertyForMapping(int compositeType)
        {
            // Integer division keeps the leading part of the value. For example, 312345678 /
            // 100000000 = 3, which hides Title, while 112345678 gives 1, which does not.
            var mainObjectType = compositeType / 100000000;
            if ((mainObjectType == 0) || (mainObjectType == 3))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pairs a source and a target given by name, and does nothing when either name is missing
        /// from its set.
        /// </summary>
        void AddSystemPropertyMapping(string source, string target)
        {
            // A target that already appears in a pair is skipped, so an automatic pairing never
            // duplicates a target.
            if (_mapping.Pairs.Any(x=>x.Target.Name.Equals(target)))
            {
              return;
            }

            InfoItemProperty targetp, sourcep;
            // Both lookups must succeed. The && skips the source lookup when the target is
            // missing.
            if (_mapping.TargetSet.TryGetValue(target, out targetp) &&
                _mapping.SourceSet.TryGetValue(source, out sourcep))
            {
                // This goes through the confirming overload, so a type mismatch can still show a
                // message, and the pair is not added if the user declines.
                this.AddMappingPair(sourcep, targetp);
            }
        }

        /// <summary>
        /// Compares by Name rather than by reference, so a different target object with the same
        /// name still counts as mapped. RefreshMapping runs this scan over all pairs once for each
        /// target property.
        /// </summary>
        bool IsMappedAsTarget(InfoItemProperty property)
        {
            foreach (PropertyPair pair in this._mapping)
            {
                if (pair.Target.Name == property.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A display name counts as duplicated when two or more non-hidden source properties share
        /// it. Hidden properties are never counted.
        /// </summary>
        void SetSourceDuplicates()
        {
            // found holds names seen at least once. A name seen a third time is added to the
            // result set again, which has no effect.
            this._sourceDuplicateDisplayNames.Clear();
            HashSet<string> found = new HashSet<string>();

            foreach (InfoItemProperty property in this._mapping.SourceSet)
            {
                string displayName = property.DisplayName;
                if (!property.IsHidden)
                {
                    if (found.Contains(displayName))
                    {
                        this._sourceDuplicateDisplayNames.Add(displayName);
                    }
                    else
                    {
                        found.Add(displayName);
                    }
                }
            }
        }

        /// <summary>
        /// Builds both the list text and the dictionary key. For example, DisplayName "Created By"
        /// and Name "Author" give "Created By (Author)".
        /// </summary>
        static string GetSourceDisplayName(InfoItemProperty property)
        {
            return property.DisplayName + " (" + property.Name + ")";
        }

        /// <summary>
        /// Must keep exactly the same format that was used when the entry was added, because
        /// AddMappingPair removes entries by rebuilding this text.
        /// </summary>
        static string GetTargetDisplayName(InfoItemProperty property)
        {
            return property.DisplayName + " (" + property.Name + ")";
        }

        /// <summary>
        /// Adds one row with the source text in the first column and the target text in the second.
        /// Each ListViewItem is new, so the dictionary key cannot repeat.
        /// </summary>
        void AddMappingPropertyPair(PropertyPair pair)
        {
            ListViewItem item = new ListViewItem(new[] {GetSourceDisplayName(pair.Source), GetTargetDisplayName(pair.Target)});
            this.listViewMapping.Items.Add(item);
            this._listItemToPair.Add(item, pair);
        }

        /// <summary>
        /// With several targets selected, SelectedItem is the first of them, so Map is enabled as
        /// long as one source and at least one target are chosen. A selected text missing from its
        /// dictionary makes the indexer throw KeyNotFoundException.
        /// </summary>
        void RefreshButtons()
        {
            // The selected text is turned back into a property in two steps: the display text maps
            // to a property, and its Name is then looked up in the set. This only works while both
            // dictionaries match what the list boxes currently show.
            InfoItemProperty source = (this.listBoxPropertiesA.SelectedIndex == -1 ? null : this._mapping.SourceSet[this._lviAToProperty[this.listBoxPropertiesA.SelectedItem.ToString()].Name]);
            InfoItemProperty target = (this.listBoxPropertiesB.SelectedIndex == -1 ? null : this._mapping.TargetSet[this._lviBToProperty[this.listBoxPropertiesB.SelectedItem.ToString()].Name]);
            if ((source == null) || (target == null))
            {
                this.buttonMap.Enabled = false;

            }
            else
            {

                this.buttonMap.Enabled = true;

            }
            // Remove depends on the pair-list selection alone.
            this.buttonRemove.Enabled = (this.listViewMapping.SelectedItems.Count > 0);
            if (this._mapping != null)
            {
                // Add Content Type stays disabled when either side is SPRemote, or for this one
                // target composite type.
                if (this._mapping.TargetSet.InfoStore.InfoStoreType == InfoStoreType.SPRemote || (this._mapping.TargetSet.CompositeType == 400000102))
                {
                    this.buttonAddCT.Enabled = false;
                }
            }
            if (this._mapping != null)
            {
                if (this._mapping.SourceSet.InfoStore.InfoStoreType == InfoStoreType.SPRemote)
                {
                    this.buttonAddCT.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Shared by both list boxes and the pair list, so any selection change re-evaluates Map,
        /// Remove and Add Content Type.
        /// </summary>
        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshButtons();

        }

        #region Source properties handling

        /// <summary>
        /// Computed on the first read and then kept. With no source items, nothing counts as empty.
        /// </summary>
        IEnumerable<InfoItemProperty> EmptyProperties
        {
            // The cache is not cleared by SetData or RefreshMapping, so it reflects the source
            // items present at the first read.
            get
            {
                if (_emptyProperties == null)
                {
                    if (this._sourceItems != null)
                    {
                        _emptyProperties = _mapping.GetEmptyProperties(this._sourceItems);
                    }
                    else
                    {
                        // An empty array rather than null, so the Contains check in RefreshMapping
                        // still works and the cache counts as filled.
                        _emptyProperties = Talnelio.Common.Collection.EmptyArray<InfoItemProperty>.Instance;
                    }
                }

                return _emptyProperties;
            }
        }

        IEnumerable<InfoItemProperty> _emptyProperties;

        #endregion

        #region Events handler

        /// <summary>
        /// Pairs the selected source with the selected targets, then clears the source selection
        /// and updates the banner.
        /// </summary>
        void buttonMap_Click(object sender, EventArgs e)
        {
            // The loop stops after one pass in practice, because AddMappingPair clears the target
            // selection when it finishes.
            while (this.listBoxPropertiesB.SelectedItems.Count > 0)
            {
                AddMappingPair();
            }

            this.listBoxPropertiesA.SelectedItems.Clear();
            this.UpdateMissingProps(this.checkBoxHideEmptyProps.Checked ? this._sourceItems : null);
        }

        void buttonRemove_Click(object sender, EventArgs e)
        {
            // Pairs are removed from the mapping first, so the banner check and the rebuild both
            // see the new state.
            RemoveMappingPair();
            this.UpdateMissingProps(this.checkBoxHideEmptyProps.Checked ? this._sourceItems : null);
            // Rebuilding the lists puts the freed targets back into the right-hand list.
            this.RefreshMapping();
        }

        #endregion

        /// <summary>
        /// Returns false when the user declines the confirmation. The caller then keeps the target
        /// in the list. The multi-choice-to-choice case is tested before the general
        /// multi-to-single case so that its more specific message is the one shown.
        /// </summary>
        bool AddMappingPair(InfoItemProperty source, InfoItemProperty target)
        {
            if (source.PropertyType == PropertyType.MultipleChoice && target.PropertyType == PropertyType.Choice)
            {
                // Only an explicit No cancels. Any other result lets the pair be added.
                if (MessageBoxes.MessageBoxManager.Instance.Show(this, "MultiPropToChoiceProp") == DialogResult.No)
                {
                    return false;
                }
            }
            else if (source.PropertyType == PropertyType.LookUpMulti && target.PropertyType == PropertyType.Lookup)
            {
                if (MessageBoxes.MessageBoxManager.Instance.Show(this, "MultiLookupToSingleLookup") == DialogResult.No)
                {
                    return false;
                }
            }
            else if (source.PropertyType == PropertyType.MultipleChoice && target.PropertyType != PropertyType.MultipleChoice && target.PropertyType != PropertyType.LookUpMulti && target.PropertyType != PropertyType.UserMulti && target.SystemType != typeof(string))
            {
                // Reached for a MultipleChoice source when the target is not Choice,
                // MultipleChoice, LookUpMulti or UserMulti and is not typed as string. A Choice
                // target never gets here, because the first branch already caught it.
                if (MessageBoxes.MessageBoxManager.Instance.Show(this, "MultiPropToSingleProp") == DialogResult.No)
                {
                    return false;
                }
            }

            // Records the mapper as changed whenever a pair is added or removed.
            var pair = _mapping.Add(source, target);
            _modifiedMappers.Add(_mapping);

            // The new row goes straight into the list view. The caller takes the target out of the
            // right-hand list.
            this.AddMappingPropertyPair(pair);
            return true;
        }

        #region Event handlers

        /// <summary>
        /// Pairs the one selected source with each selected target. A declined prompt leaves that
        /// target in the list and writes an error to the log.
        /// </summary>
        void AddMappingPair()
        {
            // A source entry must be selected. RefreshButtons enables Map only when both sides
            // have a selection.
            InfoItemProperty source = this._mapping.SourceSet[this._lviAToProperty[this.listBoxPropertiesA.SelectedItem.ToString()].Name];
            List<InfoItemProperty> removedItems = new List<InfoItemProperty>(0);

            foreach (string selected in this.listBoxPropertiesB.SelectedItems)
            {
                // The keys come from the selected entries' text, which equals the keys added in
                // RefreshMapping.
                InfoItemProperty target = this._mapping.TargetSet[this._lviBToProperty[selected].Name];
                if (AddMappingPair(source, target))
                {
                    removedItems.Add(target);
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, "Failed to mapped '{0}' with '{1}'", source.Name, target.Name);
                }
            }

            // Accepted targets are removed only after the loop. Removing list items while
            // enumerating SelectedItems would change the collection being iterated.
            foreach (InfoItemProperty item in removedItems)
            {
                this.listBoxPropertiesB.Items.Remove(GetTargetDisplayName(item));
                _lviBToProperty.Remove(GetTargetDisplayName(item));
            }

            this.listBoxPropertiesB.SelectedItems.Clear();
        }

        /// <summary>
        /// Each selected row's pair is removed from the mapping. The right-hand list is not touched
        /// here, so a caller that wants freed targets listed again must call RefreshMapping.
        /// </summary>
        void RemoveMappingPair()
        {
            foreach (ListViewItem item in this.listViewMapping.SelectedItems)
            {
                // The row must have been added by AddMappingPropertyPair, or the indexer throws.
                var pair = this._listItemToPair[item];
                _mapping.Remove(pair);
                _modifiedMappers.Add(_mapping);

                // A target that was added only to fill a missing property is dropped from the
                // target set when its pair goes, so it does not stay behind unpaired.
                var target = this.Mapping.TargetSet[pair.Target.Name];
                if (target == null)
                {
                    this.listViewMapping.Items.Remove(item);
                }
                else if (target.IsNewlyAddedMissingProperty)
                {
                    this.Mapping.TargetSet.Remove(target);
                }
                
                this.listViewMapping.Items.Remove(item);
            }
        }

        #endregion

        void PropertiesMappingForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // The Delete key removes pairs but does not rebuild the lists the way the Remove
                // button does.
                this.RemoveMappingPair();
                this.UpdateMissingProps(this.checkBoxHideEmptyProps.Checked ? this._sourceItems : null);
            }
        }

        void buttonValueMapping_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Like TargetSet below, this requires _mapping to be set.
        /// </summary>
        public InfoItemPropertySet SourceSet
        {
            get
            {
                return this._mapping.SourceSet;
            }
        }

        public InfoItemPropertySet TargetSet
        {
            get
            {
                return this._mapping.TargetSet;
            }
        }

        PropertyMapping _mapping;

        /// <summary>
        /// The setter only stores the mapping. Unlike SetData it rebuilds nothing, so
        /// RefreshMapping must follow to show it.
        /// </summary>
        public PropertyMapping Mapping
        {
            get { return _mapping; }
            set { _mapping = value; }
        }


        /// <summary>
        /// Gets or sets whether to show 'Missing Properties' message or not.
        /// </summary>
        public bool ShowMissingProperties
        {
            get
            {
                return _showMissingProperties;
            }
            set
            {
                // Returning early on an unchanged value skips a needless HasMissingProperties
                // check.
                if (_showMissingProperties == value)
                    return;

                _showMissingProperties = value;
                UpdateMissingProps(this.checkBoxHideEmptyProps.Checked ? this._sourceItems : null);
            }
        }

        /// <summary>
        /// Defaults to true. The constructor that takes a mapper overwrites it before SetData runs.
        /// </summary>
        bool _showMissingProperties = true;

        /// <summary>
        /// Null when the panel was built without items, which hides the checkbox and makes
        /// EmptyProperties empty.
        /// </summary>
        InfoItemCollection _sourceItems;
        /// <summary>
        /// Read only for the target ContentType scope check, where its first item is used.
        /// </summary>
        InfoItemCollection _targetItems;

        /// <summary>
        /// Raised by a click on the banner. The args carry whether empty properties are currently
        /// hidden.
        /// </summary>
        public event EventHandler<AddMissingClickedArgs> AddMissingClicked;

        /// <summary>
        /// Does nothing without subscribers, and the caller still rebuilds the lists afterwards.
        /// </summary>
        void RaiseAddMissingClicked()
        {
            if (AddMissingClicked != null)
            {
                AddMissingClicked(this, new AddMissingClickedArgs(checkBoxHideEmptyProps.Checked));
            }
        }

        public event EventHandler<AddContentTypeClickedArgs> AddContentTypeClicked;
       
        void RaiseAddContentTypeClicked()
        {
            if (AddContentTypeClicked != null)
            {
                AddContentTypeClicked(this, new AddContentTypeClickedArgs());
            }
        }
        /// <summary>
        /// Reuses the same argument type as AddContentTypeClicked.
        /// </summary>
        public event EventHandler<AddContentTypeClickedArgs> PropertysetToCTClicked;

        void RaisePropertysetToCTClicked()
        {
            if (PropertysetToCTClicked != null)
            {
                PropertysetToCTClicked(this, new AddContentTypeClickedArgs());
            }
        }
        /// <summary>
        /// Raised only after an import, carrying the value-mapping files the import collected for
        /// each pair.
        /// </summary>
        public event EventHandler<ValueMappingLoadedArgs> ValueMappingLoaded;

        /// <summary>
        /// Creates the controls, wires the event handlers and lays out the panel. The sorted list
        /// boxes set here are what the index readback in RefreshMapping relies on, and the
        /// MultiExtended target list is what lets buttonMap_Click pair several targets at once.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyMappingPanel));
            this.buttonValueMapping = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.listViewMapping = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonMap = new System.Windows.Forms.Button();
            this.listBoxPropertiesB = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listBoxPropertiesA = new System.Windows.Forms.ListBox();
            this.labelMissingProps = new System.Windows.Forms.Label();
            this.panelPropertyMapping = new System.Windows.Forms.Panel();
            this.PropertysetToCT = new System.Windows.Forms.Button();
            this.buttonAddCT = new System.Windows.Forms.Button();
            this.checkBoxHideEmptyProps = new System.Windows.Forms.CheckBox();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.textBoxSource = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.textBoxTarget = new System.Windows.Forms.Label();
            this.panelPropertyMapping.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonValueMapping
            // 
            this.buttonValueMapping.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonValueMapping.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonValueMapping.Location = new System.Drawing.Point(496, 240);
            this.buttonValueMapping.Name = "buttonValueMapping";
            this.buttonValueMapping.Size = new System.Drawing.Size(80, 23);
            this.buttonValueMapping.TabIndex = 9;
            this.buttonValueMapping.Text = "Map &Values...";
            this.buttonValueMapping.Visible = false;
            this.buttonValueMapping.Click += new System.EventHandler(this.buttonValueMapping_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            // 
            // listViewMapping
            // 
            this.listViewMapping.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewMapping.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewMapping.FullRowSelect = true;
            this.listViewMapping.HideSelection = false;
            this.listViewMapping.Location = new System.Drawing.Point(8, 167);
            this.listViewMapping.Name = "listViewMapping";
            this.listViewMapping.Size = new System.Drawing.Size(480, 105);
            this.listViewMapping.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewMapping.TabIndex = 7;
            this.listViewMapping.UseCompatibleStateImageBehavior = false;
            this.listViewMapping.View = System.Windows.Forms.View.Details;
            this.listViewMapping.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewMapping_ColumnClick);
            this.listViewMapping.SelectedIndexChanged += new System.EventHandler(this.OnListSelectedIndexChanged);
            this.listViewMapping.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PropertiesMappingForm_KeyDown);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Source";
            this.columnHeader1.Width = 248;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Target";
            this.columnHeader2.Width = 254;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemove.Location = new System.Drawing.Point(496, 167);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(80, 23);
            this.buttonRemove.TabIndex = 8;
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonMap
            // 
            this.buttonMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonMap.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonMap.Location = new System.Drawing.Point(496, 108);
            this.buttonMap.Name = "buttonMap";
            this.buttonMap.Size = new System.Drawing.Size(80, 23);
            this.buttonMap.TabIndex = 4;
            this.buttonMap.Text = "&Map";
            this.buttonMap.Click += new System.EventHandler(this.buttonMap_Click);
            // 
            // listBoxPropertiesB
            // 
            this.listBoxPropertiesB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxPropertiesB.HorizontalScrollbar = true;
            this.listBoxPropertiesB.Location = new System.Drawing.Point(0, 0);
            this.listBoxPropertiesB.Name = "listBoxPropertiesB";
            this.listBoxPropertiesB.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxPropertiesB.Size = new System.Drawing.Size(246, 132);
            this.listBoxPropertiesB.Sorted = true;
            this.listBoxPropertiesB.TabIndex = 3;
            this.listBoxPropertiesB.SelectedIndexChanged += new System.EventHandler(this.OnListSelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(8, 151);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 16);
            this.label1.TabIndex = 6;
            this.label1.Text = "Mapped Properties:";
            // 
            // listBoxPropertiesA
            // 
            this.listBoxPropertiesA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxPropertiesA.HorizontalScrollbar = true;
            this.listBoxPropertiesA.Location = new System.Drawing.Point(0, 0);
            this.listBoxPropertiesA.Name = "listBoxPropertiesA";
            this.listBoxPropertiesA.Size = new System.Drawing.Size(230, 132);
            this.listBoxPropertiesA.Sorted = true;
            this.listBoxPropertiesA.TabIndex = 1;
            this.listBoxPropertiesA.SelectedIndexChanged += new System.EventHandler(this.OnListSelectedIndexChanged);
            // 
            // labelMissingProps
            // 
            this.labelMissingProps.BackColor = System.Drawing.SystemColors.Info;
            this.labelMissingProps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelMissingProps.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelMissingProps.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelMissingProps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.labelMissingProps.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.labelMissingProps.Location = new System.Drawing.Point(0, 0);
            this.labelMissingProps.Name = "labelMissingProps";
            this.labelMissingProps.Size = new System.Drawing.Size(584, 21);
            this.labelMissingProps.TabIndex = 0;
            this.labelMissingProps.Text = "Target location has fewer properties than source, click here to add missing properties";
            this.labelMissingProps.Click += new System.EventHandler(this.labelMissingProps_Click);
            // 
            // panelPropertyMapping
            // 
            this.panelPropertyMapping.Controls.Add(this.PropertysetToCT);
            this.panelPropertyMapping.Controls.Add(this.buttonAddCT);
            this.panelPropertyMapping.Controls.Add(this.checkBoxHideEmptyProps);
            this.panelPropertyMapping.Controls.Add(this.buttonRemove);
            this.panelPropertyMapping.Controls.Add(this.buttonMap);
            this.panelPropertyMapping.Controls.Add(this.buttonExport);
            this.panelPropertyMapping.Controls.Add(this.buttonImport);
            this.panelPropertyMapping.Controls.Add(this.label1);
            this.panelPropertyMapping.Controls.Add(this.buttonValueMapping);
            this.panelPropertyMapping.Controls.Add(this.listViewMapping);
            this.panelPropertyMapping.Controls.Add(this.panel1);
            this.panelPropertyMapping.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPropertyMapping.Location = new System.Drawing.Point(0, 21);
            this.panelPropertyMapping.Name = "panelPropertyMapping";
            this.panelPropertyMapping.Size = new System.Drawing.Size(584, 275);
            this.panelPropertyMapping.TabIndex = 36;
            // 
            // PropertysetToCT
            // 
            this.PropertysetToCT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PropertysetToCT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PropertysetToCT.Location = new System.Drawing.Point(496, 61);
            this.PropertysetToCT.Name = "PropertysetToCT";
            this.PropertysetToCT.Size = new System.Drawing.Size(80, 47);
            this.PropertysetToCT.TabIndex = 14;
            this.PropertysetToCT.Text = "PropertySet as Content Type";
            this.PropertysetToCT.UseVisualStyleBackColor = true;
            this.PropertysetToCT.Click += new System.EventHandler(this.PropertysetToCT_Click);
            // 
            // buttonAddCT
            // 
            this.buttonAddCT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddCT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonAddCT.Location = new System.Drawing.Point(496, 15);
            this.buttonAddCT.Name = "buttonAddCT";
            this.buttonAddCT.Size = new System.Drawing.Size(80, 46);
            this.buttonAddCT.TabIndex = 12;
            this.buttonAddCT.Text = "Add Content Type";
            this.buttonAddCT.UseVisualStyleBackColor = true;
            this.buttonAddCT.Click += new System.EventHandler(this.buttonAddCT_Click);
            // 
            // checkBoxHideEmptyProps
            // 
            this.checkBoxHideEmptyProps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxHideEmptyProps.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxHideEmptyProps.Location = new System.Drawing.Point(496, 130);
            this.checkBoxHideEmptyProps.Name = "checkBoxHideEmptyProps";
            this.checkBoxHideEmptyProps.Size = new System.Drawing.Size(80, 32);
            this.checkBoxHideEmptyProps.TabIndex = 5;
            this.checkBoxHideEmptyProps.Text = "Hide empty properties";
            this.checkBoxHideEmptyProps.CheckedChanged += new System.EventHandler(this.checkBoxHideEmptyProps_CheckedChanged);
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonExport.Location = new System.Drawing.Point(496, 214);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(80, 23);
            this.buttonExport.TabIndex = 11;
            this.buttonExport.Text = "E&xport...";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonImport
            // 
            this.buttonImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonImport.Location = new System.Drawing.Point(496, 190);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(80, 23);
            this.buttonImport.TabIndex = 10;
            this.buttonImport.Text = "Im&port...";
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Location = new System.Drawing.Point(8, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(480, 146);
            this.panel1.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panel5);
            this.splitContainer1.Panel1.Controls.Add(this.panel4);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel3);
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Size = new System.Drawing.Size(480, 146);
            this.splitContainer1.SplitterDistance = 230;
            this.splitContainer1.TabIndex = 0;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.listBoxPropertiesA);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 14);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(230, 132);
            this.panel5.TabIndex = 3;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.textBoxSource);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(230, 14);
            this.panel4.TabIndex = 2;
            // 
            // textBoxSource
            // 
            this.textBoxSource.AutoEllipsis = true;
            this.textBoxSource.Location = new System.Drawing.Point(3, -1);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.Size = new System.Drawing.Size(201, 13);
            this.textBoxSource.TabIndex = 0;
            this.textBoxSource.Text = "&Source Properties: ";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.listBoxPropertiesB);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 14);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(246, 132);
            this.panel3.TabIndex = 5;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.textBoxTarget);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(246, 14);
            this.panel2.TabIndex = 4;
            // 
            // textBoxTarget
            // 
            this.textBoxTarget.AutoEllipsis = true;
            this.textBoxTarget.Location = new System.Drawing.Point(1, -1);
            this.textBoxTarget.Name = "textBoxTarget";
            this.textBoxTarget.Size = new System.Drawing.Size(240, 13);
            this.textBoxTarget.TabIndex = 2;
            this.textBoxTarget.Text = "&Target Properties: ";
            // 
            // PropertyMappingPanel
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panelPropertyMapping);
            this.Controls.Add(this.labelMissingProps);
            this.Name = "PropertyMappingPanel";
            this.Size = new System.Drawing.Size(584, 296);
            this.Load += new System.EventHandler(this.PropertyMappingPanel_Load);
            this.panelPropertyMapping.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Ctrl+A selects every entry in whichever of the three lists has focus. The key is
            // still handed to the base class afterwards.
            if (keyData == (Keys.Control | Keys.A))
            {
                if (this.listViewMapping.Focused)
                {
                    for (int i = 0; i < this.listViewMapping.Items.Count; i++)
                    {
                        this.listViewMapping.Items[i].Selected = true;
                    }
                }
                else if (this.listBoxPropertiesA.Focused)
                {
                    for (int i = 0; i < this.listBoxPropertiesA.Items.Count; i++)
                    {
                        this.listBoxPropertiesA.SelectedIndices.Add(i);
                    }
                }
                else if (this.listBoxPropertiesB.Focused)
                {
                    for (int i = 0; i < this.listBoxPropertiesB.Items.Count; i++)
                    {
                        this.listBoxPropertiesB.SelectedIndices.Add(i);
                    }
                }
                // Invalidate and Update force an immediate repaint so the new selection shows at
                // once.
                this.Invalidate();
                this.Update();
            }
            return base.ProcessDialogKey(keyData);
        }

        void labelMissingProps_Click(object sender, EventArgs e)
        {
            // The handler raises the event first, then rebuilds, so any properties the subscriber
            // added show up in the lists.
            RaiseAddMissingClicked();
            RefreshMapping();
        }

        void checkBoxHideEmptyProps_CheckedChanged(object sender, EventArgs e)
        {
            // Writes the choice back to Options so the next panel starts with the same setting.
            Options.OptionHideEmptyProperties = this.checkBoxHideEmptyProps.Checked;
            // Rebuilding applies the new filter. RefreshMapping also decides from the checkbox
            // whether source items go to the banner check.
            RefreshMapping();
        }

        #region Sorting list view

        /// <summary>
        /// Each column remembers its own order. The first click on a column gives descending order,
        /// a repeated click on the same column toggles it, and switching columns reuses that
        /// column's last order.
        /// </summary>
        void listViewMapping_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                // A new comparer is made for the clicked column on each click, and its order is
                // set below before Sort runs.
                listViewMapping.ListViewItemSorter = new MappedItemComparer(e.Column);

                // For example, a first click on column 1 finds no entry and gets Descending. A
                // second click on column 1 toggles it to Ascending, because column 1 was the last
                // sorted column. Clicking column 0 and then column 1 again leaves column 1 at
                // Ascending, since the last column was 0.
                if (!_columnNumberToSortOrder.ContainsKey(e.Column))
                {
                    _columnNumberToSortOrder[e.Column] = SortOrder.Descending;
                }
                if (_lastOrderedColumn == e.Column)
                {
                    if (_columnNumberToSortOrder[e.Column] == SortOrder.Ascending)
                    {
                        _columnNumberToSortOrder[e.Column] = SortOrder.Descending;
                    }
                    else
                    {
                        _columnNumberToSortOrder[e.Column] = SortOrder.Ascending;
                    }                   
                }
                ((MappedItemComparer)listViewMapping.ListViewItemSorter).SortOrder = _columnNumberToSortOrder[e.Column];
               
                _lastOrderedColumn = e.Column;
                listViewMapping.Sort();

            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Writes the whole mapping to the chosen XML file, then reports how many pairs were
        /// exported and how many of them the list hides.
        /// </summary>
        void buttonExport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfile = new SaveFileDialog())
            {
                sfile.Filter = "XML files (*.xml)|*.xml";
                // The last folder is stored under this control's Name, so panels with different
                // names remember separate locations.
                sfile.InitialDirectory = Options.GetLastFileLocation(Name);
                if (sfile.ShowDialog(this) != DialogResult.OK) return;

                Options.SetLastFileLocation(Name, sfile.FileName);

                _mapping.Export(sfile.FileName);

                // Counts pairs that are exported but filtered out of the list. For example, with
                // 10 pairs of which 2 fail CanMapTo or CanMapFrom, the summary reads 10 exported,
                // 8 shown and 2 additional.
                int invisibleMappingItems = 0;
                string summary = string.Empty;

                foreach (PropertyPair pair in _mapping.Pairs)
                {
                    // A null target falls through to the CanMapFrom test, and a pair is counted at
                    // most once even when both sides fail.
                    if (pair.Target != null && !PropertyMapping.CanMapTo(pair.Target))
                    {
                        invisibleMappingItems++;
                    }
                    else if (!PropertyMapping.CanMapFrom(pair.Source))
                    {
                        invisibleMappingItems++;
                    }
                }

                summary += "Total property mapping exported: " + _mapping.Count;
                summary += "\r\nTotal property mapping shown: " + (_mapping.Count - invisibleMappingItems);
                summary += "\r\nAdditional property mapping exported: " + invisibleMappingItems;

                MessageBoxes.MessageBoxManager.Instance.Show(this, "PropertyMapping.ExportSummary", summary);
            }
        }

        /// <summary>
        /// On OK, imports using the dialog's choices for overwriting existing pairs and auto-adding
        /// missing properties, then reports the result as the dialog asks.
        /// </summary>
        public void buttonImport_Click(object sender, EventArgs e)
        {
            using (PropertyMappingImportForm imp = new PropertyMappingImportForm())
            {
                if (imp.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        string summary;
                        InfoItemProperty[] addedMissingProperties;
                        // Filled by Import with a value-mapping file per pair, then handed to
                        // ValueMappingLoaded subscribers.
                        var valueMappingFiles = new Dictionary<PropertyPair, string>();

                        // A false return means the import did not complete. The summary text is
                        // shown only when the dialog asked for a report.
                        if (!_mapping.Import(imp.FileName, imp.OverwriteExistingMappings, imp.AutoAddMissingProperties, valueMappingFiles, out summary, out addedMissingProperties))
                        {
                            if (imp.ShowImportReport)
                            {
                                MessageBoxes.MessageBoxManager.Instance.Show(this, "CantCompleteImportPropertyMappingWithSummary", summary);
                            }
                            else
                            {
                                MessageBoxes.MessageBoxManager.Instance.Show(this, "CantCompleteImportPropertyMapping");
                            }
                        }
                        else if (imp.ShowImportReport)
                        {
                            MessageBoxes.MessageBoxManager.Instance.Show(this, "PropertyMapping.ImportSummary", summary);
                        }
                        // Subscribers get the value-mapping files even when Import reports
                        // failure, as long as no exception was thrown.
                        if (ValueMappingLoaded != null)
                        {
                            ValueMappingLoaded(this, new ValueMappingLoadedArgs{ ValueMappingFiles = valueMappingFiles });
                        }
                    }
                    catch (Exception exc)
                    {
                        MessageBoxes.MessageBoxManager.Instance.Show(this, "CantImportPropertyMapping");
                        Log.WriteLine(LogLevel.Error, this, "Failed to importing entity mapping ", exc);
                    }
                }
            }

            // The lists are rebuilt even when the dialog is cancelled or the import failed.
            this.RefreshMapping();
        }

        private void PropertyMappingPanel_Load(object sender, EventArgs e)
        {
            // Setting Checked raises CheckedChanged only when the value actually changes, and that
            // handler rebuilds the lists.
            checkBoxHideEmptyProps.Checked = Options.OptionHideEmptyProperties;
        }

        private void buttonAddCT_Click(object sender, EventArgs e)
        {
            // The lists are rebuilt after subscribers run, so any content type they added is
            // picked up.
            this.RaiseAddContentTypeClicked();
            this.RefreshMapping();

        }
        /// <summary>
        /// Same order as buttonAddCT_Click: subscribers run first, then the lists are rebuilt.
        /// </summary>
        private void PropertysetToCT_Click(object sender, EventArgs e)
        {
            this.RaisePropertysetToCTClicked();
            this.RefreshMapping();

        }

    }
}
