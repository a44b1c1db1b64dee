/*
 * Shows one or more selected info items in a WinForms PropertyGrid through a dynamic PropertyBag,
 * and writes edits made in the grid back to the items' source items. ShowItems changes the
 * selection. It maps the incoming items to their SourceItem, moves the InfoItemModified,
 * InfoItemRemoved and InfoStoreRemoved subscriptions from the old selection to the new one, and
 * then calls SetPropertySet. SetPropertySet builds one PropertySpec for each visible property that
 * all selected property sets share, records the InfoItemProperty behind each spec in
 * _bagPropertyToProperty, and subscribes to those sets so that any change to them rebuilds the
 * grid. The bag's GetValue and SetValue events look up that dictionary in OnPropertyGetValue and
 * OnPropertySetValue, which read a value (blank when the selected items disagree) or validate a
 * value and write it to every modifiable item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.Windows.PropertyGrid;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{

    /// <summary>
    /// Owns its PropertyGrid and several event subscriptions, so Dispose must be called to detach
    /// the handlers from items, stores, the project and property sets.
    /// </summary>
    public class InfoItemPropertyGrid : IDisposable
    {
        /// <summary>
        /// Lets SetPropertySet call itself again on the grid's UI thread through Control.Invoke
        /// when an event fires on another thread.
        /// </summary>
        private delegate void SetPropertySetdelegate(InfoItemCollection items);

        /// <summary>
        /// Row name for the single-item, read-only children property set entry. That spec maps to
        /// no InfoItemProperty, so OnPropertyGetValue recognises it only by this name.
        /// </summary>
        private const string ChildrenPropertySetProperty = "Children Property Set";
        /// <summary>
        /// Category given by AddBagProperty to any spec whose category is null; OnPropertyGetValue
        /// uses this exact string to serve the fixed single-item rows from the item's own fields
        /// instead of its property values.
        /// </summary>
        private const string MiscellaneousCategoryName = " Misc";

        /// <summary>
        /// Current selection, held as source items (see ShowItems), or null when nothing is shown;
        /// all value reads and writes go through this collection.
        /// </summary>
        private InfoItemCollection _infoItems;
        /// <summary>
        /// Project of the first selected store; its InfoStoreRemoved event is hooked while a
        /// selection is shown.
        /// </summary>
        private InfoProject _infoProject;

        /// <summary>
        /// Distinct stores of the current selection, each subscribed for InfoItemRemoved; ShowItems
        /// sets this to null when the selection is cleared.
        /// </summary>
        private List<InfoStore> _infoStores = new List<InfoStore>(0);

        private readonly PropertyGrid _propertyGrid;
        private PropertyBag _propertyBag;

        /// <summary>
        /// Maps each spec in the bag to the property it edits; the children property set row maps
        /// to null, and both collections are filled together by AddBagProperty.
        /// </summary>
        private readonly Dictionary<PropertySpec, InfoItemProperty> _bagPropertyToProperty = new Dictionary<PropertySpec, InfoItemProperty>();

        /// <summary>
        /// The one property set shared by the whole selection, or null when the selection spans
        /// several sets.
        /// </summary>
        private InfoItemPropertySet _propertySet;
        /// <summary>
        /// Property sets whose change events are hooked; SetPropertySet also compares against this
        /// to decide whether it can skip a rebuild.
        /// </summary>
        private InfoItemPropertySetCollection _allPropertySets;

        /// <summary>
        /// Last seen IsReady of the first selected item's store; a change in it triggers a rebuild
        /// in both SetPropertySet and ItemMustBeRefreshed.
        /// </summary>
        private bool _infoStoreIsReady;
        /// <summary>
        /// Once set, this blocks the skip in SetPropertySet; only OnInfoItemModified lowers it, and
        /// only for the length of its own rebuild.
        /// </summary>
        private bool _infoStoreChangedState;
        /// <summary>
        /// One-shot request consumed by ItemMustBeRefreshed, which clears it when it forces a
        /// refresh.
        /// </summary>
        private bool _refreshFlag;
        bool _disposed = false;

        /// <summary>
        /// Creates and styles the grid; the host places it through the PropertyGrid property, and
        /// Dispose disposes it.
        /// </summary>
        public InfoItemPropertyGrid()
        {
            _propertyGrid = new PropertyGrid();
            _propertyGrid.CommandsVisibleIfAvailable = true;
            _propertyGrid.LargeButtons = false;
            _propertyGrid.LineColor = SystemColors.ScrollBar;
            _propertyGrid.Name = "propertyGrid";
            _propertyGrid.Size = new Size(272, 264);
            _propertyGrid.Text = "propertyGrid";
            _propertyGrid.ViewBackColor = SystemColors.Window;
            _propertyGrid.ViewForeColor = SystemColors.WindowText;
        }

        /// <summary>
        /// Gives the host the grid control to place on a form; SetPropertySet uses this control's
        /// InvokeRequired and Invoke to reach the UI thread.
        /// </summary>
        public System.Windows.Forms.PropertyGrid PropertyGrid
        {
            get { return _propertyGrid; }
        }

        /// <summary>
        /// Returns the source items stored by ShowItems, not the collection that was passed in;
        /// OnPropertySetValue reads its first entry.
        /// </summary>
        public InfoItemCollection SelectedItems
        {
            get { return _infoItems; }
        }

        /// <summary>
        /// Rebuilds the bag from the given items. It collects their distinct property sets, keeps
        /// only the visible properties that every set shares, turns each one into a PropertySpec
        /// with editors, converters and a read-only state, and then shows the bag and hooks the
        /// sets' change events.
        /// </summary>
        protected void SetPropertySet(InfoItemCollection items)
        {
            // Event handlers can reach this method from other threads, so the call is re-posted to
            // the grid's thread and the current call returns.
            if(_propertyGrid.InvokeRequired)
            {
                this._propertyGrid.Invoke(new SetPropertySetdelegate(SetPropertySet), new object[]{items});
                return;
            }
            // An empty or null selection blanks the grid and unhooks every property set, while the
            // bag and _infoItems are left as they are.
            if (items == null || items.Count == 0)
            {
                _propertyGrid.SelectedObject = null;
                _propertySet = null;
                RegisterOnPropertySets(null);
                return;
            }

            // Readiness is tracked only for the first item's store; a flip marks the state as
            // changed so the skip check below cannot apply.
            if (_infoStoreIsReady != items[0].InfoStore.IsReady)
            {
                _infoStoreChangedState = true;
                _infoStoreIsReady = items[0].InfoStore.IsReady;
            }

            InfoItemPropertySet propertySet = null;
            // Used as a set of distinct property sets. propertySet ends as the last set seen for
            // the first time; for example, items on sets A, B, A leave it at B, and its properties
            // become the candidates.
            Dictionary<InfoItemPropertySet, object> propertySets = new Dictionary<InfoItemPropertySet, object>();
            bool isTarget = false;
            foreach (InfoItem item in items)
            {
                InfoItemPropertySet ps = item.SourceItem.PropertySet;
                if (!propertySets.ContainsKey(ps))
                {
                    propertySets.Add(ps, null);
                    propertySet = ps;
                }
                // A single item in a target store is enough to turn on the user-picker editor for
                // editable user fields.
                if (item.InfoStore.Location == InfoStoreLocation.Target)
                {
                    isTarget = true;
                }
            }

            // When the items and the set of property sets are unchanged and no state change is
            // pending, the specs are kept and the bag is only reassigned to the grid.
            if (!_infoStoreChangedState && _infoItems.Equals(items) &&
                _allPropertySets != null && _allPropertySets.EqualsPropertySetCollection(new InfoItemPropertySetCollection(propertySets.Keys)))
            {
                _propertyGrid.SelectedObject = _propertyGrid.SelectedObject;
                return;
            }

            // Candidates are keyed by display name. When a name repeats, both entries get a type
            // suffix, e.g. two "Status" properties of types Choice and Text become "Status
            // (Choice)" and "Status (Text)".
            Dictionary<string, InfoItemProperty> properties = new Dictionary<string, InfoItemProperty>();
            HashSet<string> names = new HashSet<string>();
            if (propertySet != null)
            {
                foreach (InfoItemProperty property in propertySet)
                {
                    // Name, URL and version are left out here because single-item selections get
                    // them as fixed rows below, and hidden properties are never listed.
                    if (property.Name != InfoItemProperty.NamePropertyName &&
                        property.Name != InfoItemProperty.UrlPropertyName &&
                        property.Name != InfoItemProperty.VersionPropertyName &&
                        !property.IsHidden)
                    {
                        string key = property.DisplayName;

                        if (names.Contains(key))
                        {
                            InfoItemProperty otherProperty;
                            if (properties.TryGetValue(key, out otherProperty))
                            {
                                // Moves the earlier entry to its suffixed key so that neither
                                // duplicate keeps the bare display name.
                                string newKey = otherProperty.DisplayName + " (" + otherProperty.PropertyType.ToString() + ")";
                                properties[newKey] = otherProperty;
                                properties.Remove(key);
                            }
                            key = property.DisplayName + " (" + property.PropertyType.ToString() + ")";
                            int i = 1;
                            while (properties.ContainsKey(key))
                            {
                                key = key + i.ToString();
                            }

                            if (properties.ContainsKey(key))
                            {
                                continue;
                            }
                        }
                        names.Add(property.DisplayName);

                        // A candidate is kept only if every other selected set has a visible
                        // property with the same display name and SystemType, so a multi-selection
                        // shows only the fields they all share.
                        InfoItemProperty bestProperty = property;
                        bool insert = true;
                        foreach (InfoItemPropertySet ps in propertySets.Keys)
                        {
                            if (ps != propertySet)
                            {
                                InfoItemProperty otherProperty = ps.GetPropertyByDisplayName(property.DisplayName);
                                if (otherProperty != null && otherProperty.SystemType == property.SystemType && !otherProperty.IsHidden)
                                {
                                    // Among the matches, the one least able to change wins: a
                                    // property that can't change, or one whose store forbids
                                    // changes or isn't ready, replaces an editable one, so the row
                                    // is never more editable than its weakest item.
                                    if (bestProperty.CanChangeValue && (!otherProperty.CanChangeValue || !ps.InfoStore.AllowsModifications || !ps.InfoStore.IsReady))
                                    {
                                        bestProperty = otherProperty;
                                    }
                                }
                                else
                                {
                                    insert = false;
                                    break;
                                }
                            }
                        }

                        if (insert)
                        {
                            properties.Add(key, bestProperty);
                        }
                    }
                }
            }

            // A single distinct set is remembered; with several sets it is cleared.
            if (propertySets.Count == 1)
            {
                _propertySet = items[0].PropertySet;
            }
            else
            {
                _propertySet = null;
            }

            if (propertySets.Count == 1 && items[0].PropertySet != _propertySet && _propertyBag != null)
            {
                _propertyBag.GetValue -= OnPropertyGetValue;
                _propertyBag.SetValue -= OnPropertySetValue;
                _propertyBag = null;
            }

            // The bag is created on first use and then reused; its value handlers are attached
            // only when it is created, so they are never attached twice.
            if (_propertyBag == null)
            {
                _propertyBag = new PropertyBag();
                _propertyBag.GetValue += OnPropertyGetValue;
                _propertyBag.SetValue += OnPropertySetValue;
            }

            // Clearing both together keeps the dictionary in step with the bag's specs before they
            // are rebuilt.
            _propertyBag.Clear();
            _bagPropertyToProperty.Clear();
            // Fixed rows for a lone item. Their specs have no category, so AddBagProperty puts
            // them under the Misc category, where OnPropertyGetValue reads them from the item's
            // own fields.
            if(items.Count == 1)
            {
                InfoItem item = items[0]; 
                PropertySpec spec;

                spec = new PropertySpec(InfoItemProperty.NamePropertyDisplayName, typeof(string), null, "The name of the item.");
                spec.ReadOnly = true;
                AddBagProperty(spec, item.PropertySet[InfoItemProperty.NamePropertyName]);

                spec = new PropertySpec(InfoItemProperty.UrlPropertyDisplayName, typeof(string), null, "The Uniform Resource Locator of the item.");
                spec.ReadOnly = true;
                AddBagProperty(spec, item.PropertySet[InfoItemProperty.UrlPropertyName]);

                spec = new PropertySpec(InfoItemProperty.UrlForOpenCommandPropertyDisplayName, typeof(string), null, "The URL for open command of the item.");
                spec.ReadOnly = true;
                AddBagProperty(spec, item.PropertySet[InfoItemProperty.UrlForOpenCommandPropertyName]);
               
                // Composite items get no version row.
                if (!(item is CompositeInfoItem))
                {
                    spec = new PropertySpec(InfoItemProperty.VersionPropertyDisplayName, typeof(string), null, "The version of the item");
                    spec.ReadOnly = true;
                    AddBagProperty(spec, item.PropertySet[InfoItemProperty.VersionPropertyName]);
                }

                // Composite items other than PropertySetItem get a row listing their children's
                // property sets; it is mapped to null and recognised by name when its value is
                // read.
                if (item is CompositeInfoItem && (!(item is PropertySetItem)))
                {
                    spec = new PropertySpec(ChildrenPropertySetProperty, typeof(string), null, "The set of properties used for children of the item.");
                    spec.ReadOnly = true;
                    AddBagProperty(spec, null);
                }
            }

            // Turns each surviving candidate into a spec; the same name and hidden filter is
            // repeated here.
            foreach (InfoItemProperty property in properties.Values)
            {
                if (property.Name != InfoItemProperty.NamePropertyName &&
                    property.Name != InfoItemProperty.UrlPropertyName &&
                    property.Name != InfoItemProperty.VersionPropertyName &&
                    !property.IsHidden)
                {
                    string category;

                    // With several sets the category is an empty string, not null, so these rows
                    // don't fall into the Misc category that marks the fixed single-item rows.
                    if (propertySets.Count > 1)
                    {
                        category = "";
                    }
                    else
                    {
                        // Sets named by a GUID are shown under their description instead.
                        category = Utils.IsGuid(property.InfoItemPropertySet.Name) ?
                            property.InfoItemPropertySet.Description : property.InfoItemPropertySet.Name;
                    }

                    // Builds the help text shown for the row: name, display name, type, whether a
                    // value is required (the inverse of CanBeEmpty), description, then any
                    // restrictions.
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(property.Name))
                    {
                        sb.Append(String.Format("Property Name: {0}\r\n", property.Name));
                    }
                    if (!string.IsNullOrEmpty(property.DisplayName))
                    {
                        sb.Append(String.Format("DisplayName: {0}\r\n", property.DisplayName));
                    }
                    sb.Append(String.Format("Type: {0}\r\nRequired: {1}\r\n",
                        property.PropertyType, !property.CanBeEmpty));

                    if (!string.IsNullOrEmpty(property.Description))
                    {
                        sb.Append(String.Format("Description: {0}\r\n",
                        property.Description));
                    }

                    // Restrictions come from the property's extra data: a length limit for text
                    // types, and limits and the percentage flag for numeric types.
                    StringBuilder restrictionsSb = new StringBuilder();

                    if (property.PropertyType == PropertyType.Text ||
                        property.PropertyType == PropertyType.LongText ||
                        property.PropertyType == PropertyType.ShortText ||
                        property.PropertyType == PropertyType.Note)
                    {
                        string entry = property.GetExtraData("PropertyMaxTextLengthEntry");
                        if (!string.IsNullOrEmpty(entry))
                        {
                            restrictionsSb.Append("- Maximum number of characters: " + entry + "\r\n");
                        }
                    }
                    else if (property.PropertyType == PropertyType.Integer ||
                        property.PropertyType == PropertyType.Number ||
                        property.PropertyType == PropertyType.FloatingPoint)
                    {
                        string entry = property.GetExtraData("PropertyMaxIntegerEntry");
                        if (!string.IsNullOrEmpty(entry))
                        {
                            restrictionsSb.Append("- Maximum allowed value: " + entry + "\r\n");
                        }

                        entry = property.GetExtraData("PropertyMinIntegerEntry");
                        if (!string.IsNullOrEmpty(entry))
                        {
                            restrictionsSb.Append("- Minimum allowed value: " + entry + "\r\n");
                        }

                        if (property.PropertyType == PropertyType.Number && property.IsPercentage)
                        {
                            restrictionsSb.Append("- Display as percentage\r\n");
                        }
                    }

                    // The final line break is trimmed so the help text doesn't end with an empty
                    // line.
                    string restrictions = restrictionsSb.ToString();
                    if (!string.IsNullOrEmpty(restrictions))
                    {
                        sb.Append("\r\nRestrictions:\r\n" + restrictions.TrimEnd());
                    }

                    // This sets CanChangeValue on the shared InfoItemProperty itself, not only on
                    // the spec, so these two fields also stay read-only everywhere else the
                    // property is used.
                    if(property.Name == "CheckoutUser" || property.Name == "IsCheckedoutToLocal")
                        property.CanChangeValue = false;


                    PropertySpec spec;

                    // Editable user fields in a target store are typed as UserNameProperty; every
                    // other field uses the property's own SystemType.
                    if(isTarget && property.CanChangeValue && (property.PropertyType == PropertyType.User || property.PropertyType == PropertyType.UserMulti))
                    {
                        spec = new PropertySpec(property.DisplayName, typeof(UserNameProperty), category, sb.ToString());
                    }
                    else
                    {
                        spec = new PropertySpec(property.DisplayName, property.SystemType, category, sb.ToString());
                    }

                    // Doubles get a converter that accepts null. The choice branches below assign
                    // a new Attributes array, which replaces this one.
                    if(property.SystemType == typeof(double))
                    {
                        TypeConverterAttribute converterAttribute= new TypeConverterAttribute(typeof(DoubleConverterWithNullSupport));
                        spec.Attributes = new Attribute[]{converterAttribute};
                    }
                    // Single-value pick lists: choice, lookup, outcome, moderation status, and
                    // user fields that don't allow several values.
                    if (property.PropertyType == PropertyType.Choice ||
                        property.PropertyType == PropertyType.Lookup ||
                        property.PropertyType == PropertyType.OutcomeChoice ||
                        ((property.PropertyType == PropertyType.User ||
                        property.PropertyType == PropertyType.UserMulti) && 
                            !property.AllowMultipleValues) ||
                        property.PropertyType == PropertyType.ModStat)
                    {
                        TypeConverterAttribute converterAttribute = new TypeConverterAttribute(typeof(ChoiceTypeConverter));
                        bool isUserProp = property.PropertyType == PropertyType.User ||
                            property.PropertyType == PropertyType.UserMulti;

                        IEnumerable<string> userNames = null;
                        // User lists come from the first item's store security: users only when
                        // IsUsersOnlyProperty is set, otherwise all entities.
                        if (isUserProp  )
                        {
                            if (property.IsUsersOnlyProperty)
                            {
                                userNames = property.InfoItemPropertySet.InfoStore.InfoStoreSecurity.GetUserNames(items[0]);
                            }
                            else
                            {
                                userNames = property.InfoItemPropertySet.InfoStore.InfoStoreSecurity.GetAllEntitiesNames(items[0]);
                            }
                        }

                        StandardValuesCollectionAttribute valuesAttribute =
                            isUserProp ? 
                            new StandardValuesCollectionAttribute(userNames) : 
                            new StandardValuesCollectionAttribute(property.ListValues);
                        
                        // The flag depends on CanAddValues and is always false for moderation
                        // status.
                        ExclusiveValuesAttribute exclusiveValuesAttribute = new ExclusiveValuesAttribute(property.CanAddValues &&
                            property.PropertyType != PropertyType.ModStat);


                        // Editable user fields in a target store get the user editor and a
                        // semicolon converter; the type names are also set on the spec.
                        if (isTarget && property.CanChangeValue && isUserProp)
                        {
                            EditorAttribute editor = new EditorAttribute(typeof(UserEditor), typeof(UITypeEditor));
                            
                            converterAttribute = new TypeConverterAttribute(typeof(SemiColonSeparatorConverter));

                            spec.EditorTypeName = typeof(UserEditor).ToString();
                            spec.ConverterTypeName = typeof(SemiColonSeparatorConverter).ToString();

                            PropertyTypeAttribute ptype = new PropertyTypeAttribute(PropertyTypeAttribute.PropertyType.UserOrMultiUser);
                            spec.Attributes = new Attribute[] { converterAttribute, valuesAttribute, exclusiveValuesAttribute, editor, ptype };

                        }
                        else
                        {
                            spec.Attributes = new Attribute[] { converterAttribute, valuesAttribute, exclusiveValuesAttribute };
                        }
                    }
                    else if (property.PropertyType == PropertyType.MultipleChoice ||
                        property.PropertyType == PropertyType.LookUpMulti ||
                        ((property.PropertyType == PropertyType.User ||
                        property.PropertyType == PropertyType.UserMulti) && 
                            property.AllowMultipleValues))
                    {
                        // Multi-value pick lists. Values come from the list or from store security
                        // as above, and the attributes also mark the field as MultipleChoice.
                        IEnumerable<string> userNames = null;
                        bool isUserProp = property.PropertyType == PropertyType.User ||
                            property.PropertyType == PropertyType.UserMulti;
                        if (isUserProp)
                        {
                            if (property.IsUsersOnlyProperty)
                            {
                                userNames = property.InfoItemPropertySet.InfoStore.InfoStoreSecurity.GetUserNames(items[0]);
                            }
                            else
                            {
                                userNames = property.InfoItemPropertySet.InfoStore.InfoStoreSecurity.GetAllEntitiesNames(items[0]);
                            }
                        }
                        StandardValuesCollectionAttribute valuesAttribute =
                            isUserProp ? 
                            new StandardValuesCollectionAttribute(userNames) : 
                            new StandardValuesCollectionAttribute(property.ListValues);

                        PropertyTypeAttribute propAttribute = new PropertyTypeAttribute(PropertyTypeAttribute.PropertyType.MultipleChoice);
                        ExclusiveValuesAttribute exclusiveValuesAttribute = new ExclusiveValuesAttribute(property.CanAddValues);
                        TypeConverterAttribute converterAttribute = new TypeConverterAttribute(typeof(ChoiceTypeConverter));

                        // As in the single-value branch, editable user fields in a target store
                        // get the user editor and the semicolon converter.
                        if (isTarget && property.CanChangeValue && isUserProp)
                        {
                            EditorAttribute editor = new EditorAttribute(typeof(UserEditor), typeof(UITypeEditor));

                            converterAttribute = new TypeConverterAttribute(typeof(SemiColonSeparatorConverter));

                            spec.EditorTypeName = typeof(UserEditor).ToString();
                            spec.ConverterTypeName = typeof(SemiColonSeparatorConverter).ToString();

                            spec.Attributes = new Attribute[]{converterAttribute, valuesAttribute, exclusiveValuesAttribute, editor, propAttribute};

                        }
                        else
                        {
                            spec.Attributes = new Attribute[] { converterAttribute, valuesAttribute, propAttribute, exclusiveValuesAttribute };
                        }
                    }

                    // The row is read-only when the first item's store forbids changes or isn't
                    // ready, when the property can't change, or for moderation comments.
                    if (!items[0].InfoStore.AllowsModifications || !items[0].InfoStore.IsReady ||
                        !property.CanChangeValue || property.Name == "_ModerationComments")
                    {
                        spec.ReadOnly = true;
                    }

                    if (property.IsHidden)
                    {
                        spec.ReadOnly = true;
                    }

                    // A single broken item shows all its fields read-only.
                    if (items.Count == 1 && items[0].IsBroken)
                    {
                        spec.ReadOnly = true;
                    }

                    if (property.Name == InfoItemProperty.NamePropertyName || 
                        property.Name == InfoItemProperty.UrlPropertyName ||
                        property.Name == InfoItemProperty.VersionPropertyName || 
                        property.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                    {
                        spec.ReadOnly = true;
                    }

                    // Only a row still editable after the checks above is passed to the store,
                    // which gets the last word with the whole selection.
                    if (!spec.ReadOnly)
                    {
                        spec.ReadOnly = items[0].InfoStore.PropertyIsReadOnly(items, property);
                    }

                    AddBagProperty(spec, property);
                }
            }

            // Assigning the bag makes the grid read each row through OnPropertyGetValue.
            _propertyGrid.SelectedObject = _propertyBag;

            // Hooks the sets' change events only after the bag is complete.
            RegisterOnPropertySets(new InfoItemPropertySetCollection(propertySets.Keys));
        }

        /// <summary>
        /// Keeps change handlers on exactly the given property sets. Passing null unhooks all of
        /// them. When the new sets have the same members as the hooked ones, in any order, nothing
        /// changes, so handlers aren't removed and added again on each refresh.
        /// </summary>
        private void RegisterOnPropertySets(InfoItemPropertySetCollection propertySets)
        {
            if (propertySets == null && _allPropertySets == null)
            {
                return;
            }
            // Same count and no new set missing from the old ones means the same membership, e.g.
            // {A,B} against {B,A}.
            if (propertySets != null && _allPropertySets != null &&
                propertySets.Count == _allPropertySets.Count &&
                !propertySets.Any(ps => !_allPropertySets.Contains(ps)))
            {
                return;
            }

            if (_allPropertySets != null)
            {
                foreach (InfoItemPropertySet set in _allPropertySets)
                {
                    set.Modified -= OnPropertySetModified;
                    set.PropertyAdded -= OnPropertyModified;
                    set.PropertyModified -= OnPropertyModified;
                    set.PropertyRemoved -= OnPropertyModified;
                }
            }

            if (propertySets != null)
            {
                foreach (InfoItemPropertySet set in propertySets)
                {
                    set.Modified += OnPropertySetModified;
                    set.PropertyAdded += OnPropertyModified;
                    set.PropertyModified += OnPropertyModified;
                    set.PropertyRemoved += OnPropertyModified;
                }
            }
            // Stored so the next call can unhook these sets and SetPropertySet can compare against
            // them.
            _allPropertySets = propertySets;
        }

        /// <summary>
        /// Clearing first sets _allPropertySets to null, which defeats the skip check in
        /// SetPropertySet, so the second call always rebuilds the specs from the changed set.
        /// </summary>
        private void OnPropertySetModified(object sender, InfoItemPropertySetEventArgs e)
        {
            SetPropertySet(null);
            SetPropertySet(_infoItems);
        }

        /// <summary>
        /// Same two-step rebuild for adding, changing or removing a single property, so the new
        /// property layout shows up.
        /// </summary>
        private void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
        {
            SetPropertySet(null);
            SetPropertySet(_infoItems);
        }

        /// <summary>
        /// Adds a spec to the bag and its mapping in one step; a spec without a category goes under
        /// the Misc category.
        /// </summary>
        private void AddBagProperty(PropertySpec spec, InfoItemProperty property)
        {
            if (spec.Category == null)
            {
                spec.Category = MiscellaneousCategoryName;
            }

            _propertyBag.Properties.Add(spec);
            _bagPropertyToProperty.Add(spec, property);
        }

        /// <summary>
        /// Shows the given items, forcing a rebuild when ItemMustBeRefreshed finds a reason; empty
        /// input goes straight to clearing, because that check reads the first item.
        /// </summary>
        public void ShowItems(InfoStoreVisualManager visualManager, InfoItemCollection infoItems)
        {
            if (infoItems == null || infoItems.Count == 0)
            {
                ShowItems(visualManager, infoItems, false);
                return;
            }
            if (ItemMustBeRefreshed(infoItems))
            {
                ShowItems(visualManager, infoItems, true);
                return;
            }

            ShowItems(visualManager, infoItems, false);
        }

        /// <summary>
        /// Returns true when the first store's readiness differs from the last seen state, when the
        /// same ready selection has a changed commit state, or when RefreshFlag was set. The second
        /// and third cases also reset that state, so each one forces only one rebuild.
        /// </summary>
        private bool ItemMustBeRefreshed(InfoItemCollection infoItems)
        {
            if ((_infoStoreIsReady && !infoItems[0].InfoStore.IsReady) ||
                (!_infoStoreIsReady && infoItems[0].InfoStore.IsReady))
            {
                return true;
            }
            else if (_infoStoreIsReady && infoItems[0].InfoStore.IsReady &&
                _infoItems != null && _infoItems.Equals(infoItems) && infoItems[0].InfoStore.HasCommitStateChanged)
            {
                // Resets the store's commit state so the same change doesn't force another rebuild
                // on the next call.
                infoItems[0].InfoStore.ResetCommitState();
                return true;
            }
            else if (_refreshFlag)
            {
                _refreshFlag = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the shown selection. Items are stored as their SourceItem; handlers on items,
        /// stores and the project are moved to the new selection; the grid is then rebuilt. Without
        /// forceRefresh, an equal selection is left as it is.
        /// </summary>
        public void ShowItems(InfoStoreVisualManager visualManager, InfoItemCollection infoItems, bool forceRefresh)
        {
            // Clearing unhooks the item and store handlers and nulls both lists. The project
            // handler stays hooked until another selection is shown or Dispose runs.
            if (infoItems == null || infoItems.Count == 0)
            {
                if (_infoItems != null)
                {
                    foreach (InfoItem item in _infoItems)
                    {
                        item.InfoItemModified -= OnInfoItemModified;
                    }

                    foreach(InfoStore store in _infoStores)
                    {
                        store.InfoItemRemoved -= store_InfoItemRemoved;
                    }

                    SetPropertySet(null);
                    _infoItems = null;
                    _infoStores = null;
                }

                return;
            }

            // First compares against the items as given; the mapped source items are compared
            // again below.
            if (_infoItems != null && _infoItems.Equals(infoItems) && !forceRefresh)
            {
                return;
            }

            List<InfoStore> stores = new List<InfoStore>();
            InfoItemCollection newItems = new InfoItemCollection();
            foreach (InfoItem item in infoItems)
            {
                newItems.Add(item.SourceItem);
                // Each new source item is hooked here, before it is known whether the selection
                // really changed.
                item.SourceItem.InfoItemModified += OnInfoItemModified;
                if (!stores.Contains(item.SourceItem.InfoStore))
                {
                    stores.Add(item.SourceItem.InfoStore);
                }
                
            }

            // If the mapped items match the shown ones, the extra subscription from the loop above
            // is undone; these items were already hooked, so one subscription stays in place.
            if (_infoItems != null && _infoItems.Equals(newItems) && !forceRefresh)
            {
                foreach (InfoItem item in newItems)
                {
                    item.InfoItemModified -= OnInfoItemModified;
                }
                return;
            }

            // Unhooking the old items after hooking the new ones leaves an item that is in both
            // selections with exactly one subscription.
            if (_infoItems != null)
            {
                foreach (InfoItem item in _infoItems)
                {
                    item.InfoItemModified -= OnInfoItemModified;
                }
            }

            _infoItems = newItems;

            // Stores are swapped the same way, so removals are heard only from the stores of the
            // current selection.
            if (_infoStores != null)
            {
                foreach(InfoStore store in _infoStores)
                {
                    store.InfoItemRemoved -= store_InfoItemRemoved;
                }
            }

            _infoStores = stores;

            foreach (InfoStore store in _infoStores)
            {
                store.InfoItemRemoved += store_InfoItemRemoved;
            }

            // The project is taken from the first store only; a previous project's handler is
            // removed first.
            if (_infoProject != null)
            {
                _infoProject.InfoStoreRemoved -= _infoProject_InfoStoreRemoved;
                _infoProject = null;
            }
            if (_infoStores.Count > 0)
            {
                _infoProject = _infoStores[0].InfoProject;

                _infoProject.InfoStoreRemoved += _infoProject_InfoStoreRemoved;
            }

            // Builds the grid from the stored source items, not from the items passed in.
            SetPropertySet(_infoItems);
        }

        /// <summary>
        /// When a store of the selection leaves the project, its items are dropped from the
        /// selection; if none remain, ShowItems clears the grid and unhooks every handler.
        /// </summary>
        void _infoProject_InfoStoreRemoved(object sender, InfoStoreEventArgs e)
        {
            if (_infoStores != null && _infoStores.Contains(e.InfoStore))
            {
                if (_infoItems != null)
                {
                    _infoItems.RemoveAll(item => item.InfoStore == e.InfoStore);
                }
                ShowItems(null, _infoItems);
            }
        }

        /// <summary>
        /// Drops a removed item from the selection and rebuilds from the remaining items; an empty
        /// result blanks the grid.
        /// </summary>
        void store_InfoItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            if (_infoItems != null && _infoItems.Contains(e.Item))
            {
                _infoItems.Remove(e.Item);
                SetPropertySet(_infoItems);
            }
        }

        /// <summary>
        /// Lowers the changed-state flag so the rebuild can take the skip path when only values
        /// changed, then raises it again so later rebuilds are not skipped.
        /// </summary>
        private void OnInfoItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            _infoStoreChangedState = false;
            SetPropertySet(_infoItems);
            _infoStoreChangedState = true;
        }

        /// <summary>
        /// Supplies a row's value to the grid. It starts at null, so every early return leaves the
        /// row blank.
        /// </summary>
        private void OnPropertyGetValue(object sender, PropertySpecEventArgs e)
        {
            e.Value = null;
            if(_infoItems == null || _infoItems.Count == 0 || e.Property == null)
            {
                return;
            }

            InfoItemProperty property;
            bool isChildrenProperty = false;
            // A spec that isn't mapped, or is mapped to null, is served only if it is the children
            // property set row.
            if (!_bagPropertyToProperty.TryGetValue(e.Property, out property) || property == null)
            {
                if (e.Property.Name == ChildrenPropertySetProperty)
                {
                    isChildrenProperty = true;
                }
                else
                {
                    return;
                }                
            }

            // A lone item serves the Misc category rows from its own fields and every other row
            // from its property values.
            if(_infoItems.Count == 1)
            {
                if (e.Property.Category == MiscellaneousCategoryName)
                {
                    
                    if (!isChildrenProperty)
                    {
                        if (property.Name == InfoItemProperty.NamePropertyName)
                        {
                            e.Value = _infoItems[0].DisplayName;
                        }
                        else if (property.Name == InfoItemProperty.UrlPropertyName)
                        {
                            e.Value = _infoItems[0].Url;
                        }
                        else if (property.Name == InfoItemProperty.VersionPropertyName)
                        {
                            e.Value = _infoItems[0].Version;
                        }
                        else if (property.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                        {
                            e.Value = _infoItems[0].UrlForOpenCommand;
                        }
                    }
                    else
                    {
                        // A plain item shows its own set's name; a composite joins its children's
                        // set names with "; ", e.g. "Docs; Tasks; " becomes "Docs; Tasks" after
                        // the trim.
                        string propertySetNames = "";
                        if (!(_infoItems[0] is CompositeInfoItem))
                        {
                            propertySetNames = Utils.IsGuid(_infoItems[0].SourceItem.PropertySet.Name) ? _infoItems[0].SourceItem.PropertySet.Description : _infoItems[0].SourceItem.PropertySet.Name;
                        }
                        else
                        {
                            foreach (InfoItemPropertySet ps in ((CompositeInfoItem)_infoItems[0].SourceItem).ChildrenPropertySets)
                            {
                                propertySetNames += (Utils.IsGuid(ps.Name) ? ps.Description : ps.Name) + "; ";
                            }
                        }
                        e.Value = propertySetNames.TrimEnd(' ', ';');
                    }

                    
                }
                else
                {
                    object value;
                    // A date whose default and stored value are both the today marker is shown as
                    // the current UTC time instead of the marker.
                    if (property.DefaultValue is DateTime && (DateTime)property.DefaultValue == Utils.DateTimeTodayValueIndication && _infoItems[0].Properties.TryGetValue(property, out value) && (DateTime)value == Utils.DateTimeTodayValueIndication)
                    {
                        if ((DateTime)value == Utils.DateTimeTodayValueIndication)
                        {
                            e.Value = DateTime.UtcNow;
                        }
                        else
                        {
                            e.Value = _infoItems[0].Properties[property];
                        }
                    }
                    else
                    {
                        e.Value = _infoItems[0].Properties[property];
                    }
                   
                    decimal percentValue;
                    // Percentages are stored as fractions and shown multiplied by 100 with
                    // property.Decimal places, e.g. 0.25 with 2 decimals shows "25.00".
                    if (property.PropertyType == PropertyType.Number && property.IsPercentage && e.Value != null && decimal.TryParse(e.Value.ToString(), out percentValue))
                    {
                        e.Value = (percentValue*100).ToString("0." + new string('0', property.Decimal));
                    }
                }
                return;
            }

            // For several items, the children row, which maps to null, stays blank.
            if (property == null)
            {
                return;
            }

            // A value is shown only when every item holds an equal value or all hold null, e.g.
            // "Open", "Open", "Closed" leaves the row blank.
            bool isSame = true;
            object firstValue = _infoItems[0].Properties[property];
            foreach (InfoItem item in _infoItems)
            {
                object value = item.Properties[property];
                if (value != null || firstValue != null)
                {
                    if (firstValue == null || value == null || !value.Equals(firstValue))
                    {
                        isSame = false;
                        break;
                    }
                }
            }
            if (isSame)
            {
                e.Value = firstValue;
                return;
            }
        }

        /// <summary>
        /// Writes a value from the grid to every modifiable selected item. It rejects values that
        /// fail the checks, reshapes the value to suit its type, and writes it through
        /// SetPropertyValue or a rename command.
        /// </summary>
        private void OnPropertySetValue(object sender, PropertySpecEventArgs e)
        {
            InfoItemProperty property;
            if(!_bagPropertyToProperty.TryGetValue(e.Property, out property))
            {
                return;
            }
            IEnumerable<string> errors;
            object value = e.Value;

            decimal percentValue;
            // Divides a percentage back by 100 for validation only; e.Value keeps the typed number
            // and is divided per item in the number branch below.
            if (property.PropertyType == PropertyType.Number && property.IsPercentage && e.Value != null && decimal.TryParse(e.Value.ToString(), out percentValue))
            {
                value = percentValue / 100;
            }

            // Whatever property is edited, when the first item's store is on-premise-as-online and
            // its parent is a discussion board, a value matching a blocked extension read from
            // BlockedExtensions.xml is refused with a message.
            if(
                SelectedItems[0].InfoStore.IsOnPremiseAsOnline
                && SelectedItems[0].Parent.Properties["BaseType"] != null
                && SelectedItems[0].Parent.Properties["BaseType"].ToString() == "Discussion Board"
                && Utils.IsExtensionPresenceOnGivenBlockedExtensionsForGivenName(FileUtil.GetBlockedExtensionsFromFile("BlockedExtensions.xml").ToArray(), value.ToString())
                )
            {
                MessageBoxManager.Instance.Show(_infoProject.VisualContainer.CurrentForm, "Discussion Board List Item do not support \"Subject\" with blocked extension at the end.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Validation uses the converted value; all error texts are joined without separators
            // into one message, and nothing is written.
            if (!property.IsValidValue(value, out errors, true))
            {
                string msg = errors.Aggregate(string.Empty, (current, error) => current + error);
                MessageBoxManager.Instance.Show(_infoProject.VisualContainer.CurrentForm, msg, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Multiple-choice text from the grid is split on "; " into its values before it is
            // written.
            if (property.PropertyType == PropertyType.MultipleChoice && e.Value is string)
            {
                e.Value = Utils.Deserialize((string)e.Value, "; ");
            }

            // A lookup that can be empty treats the literal "0;#(None)" text, in any case, as no
            // value.
            if (property.PropertyType == PropertyType.Lookup && property.CanBeEmpty && e.Value != null && e.Value.ToString().Equals("0;#(None)", StringComparison.InvariantCultureIgnoreCase))
            {
                e.Value = null;
            }

            // Items whose store forbids changes or isn't ready are skipped without notice.
            foreach (InfoItem itemViewItem in _infoItems)
            {
                if (itemViewItem.InfoStore.AllowsModifications && itemViewItem.InfoStore.IsReady)
                {
                    // The name is changed through the store's rename command, not through a
                    // property write.
                    if (property.Name == InfoItemProperty.NamePropertyName)
                    {
                        itemViewItem.SourceItem.InfoStore.GetRenameItemCommand(itemViewItem.SourceItem, e.Value.ToString()).Execute();
                    }
                    else if (e.Value == null)
                    {
                        itemViewItem.SourceItem.SetPropertyValue(property, e.Value, true, false);
                    }
                    else
                    {
                        // The stored value's runtime type decides the branch; with nothing stored,
                        // the property's SystemType is used.
                        object storeValue = itemViewItem.SourceItem.Properties[property];
                        Type t = storeValue != null ? storeValue.GetType() : property.SystemType;
                        // Text is trimmed and written only when it differs; the comparison is
                        // case-sensitive, so "Open" replacing "open" is written.
                        if (e.Value is string && t == typeof(string))
                        {
                            e.Value = e.Value.ToString().Trim();
                            if (storeValue == null)
                            {
                                if (e.Value != null)
                                {
                                    itemViewItem.SourceItem.SetPropertyValue(property, e.Value, true, false);
                                }
                            }
                            else
                            {
                                if (String.Compare(e.Value.ToString(), storeValue.ToString(), false) != 0)
                                {
                                    itemViewItem.SourceItem.SetPropertyValue(property, e.Value, true, false);
                                }
                            }
                        }
                        else if (t == typeof(string[]) && e.Value.GetType() == typeof(string[]))
                        {
                            // The two lists are compared as sets plus count: old [a,b] to new
                            // [b,c] is a change with c added, while [a,b] to [b,a] is not a change
                            // and is not written. New entries are passed on so the store can add
                            // those users.
                            List<string> values = new List<string>((e.Value as string[]));

                            List<string> oldValues;
                            if (storeValue == null)
                            {
                                oldValues = new List<string>(0);
                            }
                            else
                            {
                                oldValues = new List<string>((storeValue as string[]));
                            }

                            List<string> addedUsers = new List<string>();
                            bool modified = false;
                            if (values.Count != oldValues.Count)
                            {
                                modified = true;
                            }
                            foreach (string val in values)
                            {
                                if (!oldValues.Contains(val))
                                {
                                    modified = true;
                                    if (!addedUsers.Contains(val))
                                    {
                                        addedUsers.Add(val);
                                    }
                                }
                            }
                            if (modified)
                            {
                                itemViewItem.SourceItem.SetPropertyValue(property, e.Value, true, false);
                                if (addedUsers.Count > 0)
                                {
                                    AddNeededUsers(itemViewItem, addedUsers);
                                }
                            }
                            else if (storeValue == null)
                            {
                                itemViewItem.SourceItem.SetPropertyValue(property, e.Value, true, false);
                                AddNeededUsers(itemViewItem, values);
                            }
                        }
                        else if (e.Value.GetType() == typeof(string[]) &&
                            t == typeof(string))
                        {
                            // A list given for a single-value field keeps only its first entry,
                            // which is trimmed and written to this item when it differs.
                            string id = (e.Value as string[])[0];
                            if (id != null)
                                id = id.Trim();
                            if (id == null || storeValue == null || String.Compare(id, storeValue.ToString(), false) != 0)
                                itemViewItem.SourceItem.SetPropertyValue(property, id, true, false);
                        }
                        else if (e.Value is string &&
                            t == typeof(string[]))
                        {
                            // A single string given for a list field is wrapped in a one-entry
                            // array and written to this item when it differs; a new entry is
                            // passed on so the store can add that user.
                            string[] values = new string[1];
                            values[0] = e.Value as string;
                            List<string> oldValues = storeValue == null ? new List<string>(0) : new List<string>(storeValue as string[]);
                            if (oldValues.Count != 1 || !oldValues.Contains(values[0]))
                            {
                                itemViewItem.SourceItem.SetPropertyValue(property, values, true, false);
                                if (!oldValues.Contains(values[0]))
                                    AddNeededUsers(itemViewItem, new List<string>(values));
                            }
                        }
                        else if (property.PropertyType == PropertyType.Number)
                        {
                            if (property.IsPercentage)
                            {
                                decimal newPercentValue;
                                object percentStoreValue = e.Value;
                                if (decimal.TryParse(e.Value.ToString(), out newPercentValue))
                                {
                                    // e.Value is shared, so the division is kept per item,
                                    // e.g. 50 becomes 0.5 for every selected item.
                                    percentStoreValue = newPercentValue / 100;
                                }
                                itemViewItem.SourceItem.SetPropertyValue(property, percentStoreValue, true, false);
                            }
                            else
                            {
                                itemViewItem.SourceItem.SetPropertyValue(property, e.Value, true, false);
                            }
                        }
                        else
                        {
                            itemViewItem.SourceItem.SetPropertyValue(property, e.Value, true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the item's store security to add users that were new in a written list; an empty
        /// list does nothing.
        /// </summary>
        private static void AddNeededUsers(InfoItem item, List<string> addedUsers)
        {
            InfoStore store = item.InfoStore;
            if (addedUsers.Count > 0)
            {
                store.InfoStoreSecurity.AddNeededUsers(item, addedUsers);
            }
        }

        /// <summary>
        /// Setting this makes the next two-argument ShowItems force one rebuild, if the readiness
        /// and commit-state checks don't force one first.
        /// </summary>
        public bool RefreshFlag
        {
            get
            {
                return _refreshFlag;
            }
            set
            {
                _refreshFlag = value;
            }
        }

        /// <summary>
        /// Runs once, guarded by _disposed. With disposing set, it clears the selection, which
        /// unhooks item, store and property set handlers, then unhooks the project, clears the
        /// lists and bag, and disposes the grid.
        /// </summary>
        public void Dispose(bool disposing)
        {
          if(!_disposed)
          {
              if(disposing)
              {
                  ShowItems(null, null);
                  if (_infoProject != null)
                  {
                      _infoProject.InfoStoreRemoved -= _infoProject_InfoStoreRemoved;
                      _infoProject = null;
                  }
                  _bagPropertyToProperty.Clear();
                  if (_infoStores != null)
                  {
                      _infoStores.Clear();
                  }
                  if (_propertyBag != null)
                  {
                      _propertyBag.Clear();
                  }
                  _propertyGrid.Dispose();
              }
              _disposed = true;
          }
        }

        /// <summary>
        /// Disposes managed resources and tells the runtime that no finalizer call is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
