using System;
using Talnelio.Common;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Talnelio.DE2.Common;
using Talnelio.Common.Collection;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The <c>InfoItemPropertySet</c> is a collection of <c>InfoItemProperty</c> objects.
    /// </summary>
    [DebuggerDisplay("{Name}: {Count} properties")]
    public class InfoItemPropertySet : Dictionary<string, InfoItemProperty>, IEnumerable<InfoItemProperty>, IDisposable
    {
        #region Private members
        private int _propertyCount;
        private string _name;
        private InfoStore _infoStore;
        private readonly bool _readOnly;
        private readonly bool _compositeItemsPropertySet;
        private bool _default;
        private bool _isHidden;
        private int _compositeType;
        private InfoItemProperty _displayNameProperty;
        private bool _isTemplate;


        #endregion

        #region Constructors
        #region public InfoItemPropertySet(string name, Type itemType, string description) 
        /// <summary>
        /// Creates a new <c>InfoItemPropertySet</c>,
        /// </summary>
        /// <param name="name">The name of the set type</param>
        /// <param name="description">A description (for future use)</param>
        public InfoItemPropertySet(string name, string description, InfoStore infoStore)
            : this(name, description, infoStore, false)
        {
        }
        public InfoItemPropertySet(string name, string description, InfoStore infoStore, bool isHidden)
            : this(name, description, infoStore, false, false, isHidden, PropertySetCompositeType.Default)
        {
        }
        public InfoItemPropertySet(string name, string description, InfoStore infoStore, bool readOnly, bool compositeItemsPropertySet)
            :
            this(name, description, infoStore, readOnly, compositeItemsPropertySet, false, PropertySetCompositeType.Default)
        {
        }
        public InfoItemPropertySet(string name, string description, InfoStore infoStore, bool readOnly, bool compositeItemsPropertySet, int compositeType)
            :
            this(name, description, infoStore, readOnly, compositeItemsPropertySet, false, compositeType)
        {
        }
        public InfoItemPropertySet(string name, string description, InfoStore infoStore, bool readOnly, bool compositeItemsPropertySet,
            bool isHidden)
            : this(name, description, infoStore, readOnly, compositeItemsPropertySet, isHidden, PropertySetCompositeType.Default)
        {

        }

        public InfoItemPropertySet(string name, string description, InfoStore infoStore, bool readOnly, bool compositeItemsPropertySet,
            bool isHidden, int compositeType)
            : this(name, description, infoStore, readOnly, compositeItemsPropertySet, isHidden,
                   false, compositeType)
        {
        }

        public readonly Dictionary<string, string> RenamedColumnsCollection = new Dictionary<string, string>();
        public readonly Dictionary<string, PropertyType> RenamedColInfo = new Dictionary<string, PropertyType>();
        /// <summary>
        /// Creates a new <c>InfoItemPropertySet</c>,
        /// </summary>
        /// <param name="name">The name of the set type</param>
        /// <param name="description">A description (for future use)</param>
        public InfoItemPropertySet(string name, string description, InfoStore infoStore,
            bool readOnly, bool compositeItemsPropertySet,
            bool isHidden, bool isTemplate, int compositeType)
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
            // Leading spaces are rejected, while trailing spaces are trimmed silently.
            if (name != name.TrimStart())
                throw new ArgumentException("Name cannot start with spaces", "name");
            if (name.Trim().Length == 0)
                throw new ArgumentException("Name cannot be an empty string", "name");
            _name = name.Trim();

            this.Description = description;
            _compositeItemsPropertySet = compositeItemsPropertySet;
            _isHidden = isHidden;
            _isTemplate = isTemplate;
            _compositeType = compositeType;

            if (infoStore != null)
            {
                this.InfoStore = infoStore;
            }

            // Every set starts with the four built-in columns (Name, Url, Version,
            // UrlForOpenCommand). Other members skip these four by name when they copy a set.
            Add(new InfoItemProperty(
               InfoItemProperty.NamePropertyName,
               InfoItemProperty.NamePropertyDisplayName,
               "The name of the item.",
               PropertyType.Text, false,false, true, true));
            Add(new InfoItemProperty(
                InfoItemProperty.UrlPropertyName,
                InfoItemProperty.UrlPropertyDisplayName,
                "The URL of the item",
                PropertyType.Text, false,false, false, true, true));

            Add(new InfoItemProperty(
                InfoItemProperty.VersionPropertyName,
                InfoItemProperty.VersionPropertyDisplayName,
                "The version of the item",
                PropertyType.Number, false,false, false, true, true));

            Add(new InfoItemProperty(
               InfoItemProperty.UrlForOpenCommandPropertyName,
               InfoItemProperty.UrlForOpenCommandPropertyDisplayName,
               "The URL for open command of the item",
               PropertyType.Text, false,false, false, true, true));

            // This is assigned last. While the built-in columns are added, _readOnly still holds
            // false.
            _readOnly = readOnly;
        }

        #endregion
        #endregion

        #region Private/protected/internal methods

        /// <summary>
        /// Adds a new property to the property set.
        /// </summary>
        /// <param name="property">The property to add</param>
        public void Add(InfoItemProperty property)
        {
            Add(property, true);
        }
        public void AddRange(IEnumerable<InfoItemProperty> properties)
        {
            // Returns before Modified is raised when there is nothing to add.
            if (!properties.Any()) return;
            foreach (
                InfoItemProperty prop in properties)
            {
                bool isRenameConfirmed = false;
                string aux = String.Empty;
                string oldName = prop.DisplayName;
                // An existing column is matched first by Name and then by the "Name" entry in its
                // extra data. If neither matches and the incoming column carries attribute extra
                // data, the match is retried using its own "Name" extra data.
                InfoItemProperty oldProp = GetPropertyUsingExtraData(prop.Name);
                if (oldProp == null && prop.ExtraDataCloned.ContainsKey("PropertyExtraAttributesEntry"))
                {
                    aux = prop.GetExtraData("Name");
                    oldProp = GetPropertyByName(aux);
                }
                if (!RenamedColumnsCollection.ContainsKey(oldName) && oldProp != null)
                {
                    // When a non-built-in column's type differs from the existing column's type,
                    // the incoming column is renamed to DisplayName plus the first counter not
                    // taken by a column of a different system type. For example, "Size" becomes
                    // "Size1", or "Size2" if "Size1" is taken by a column of another type. The
                    // rename is recorded once per old display name.
                    if (!oldProp.Type.Equals(prop.Type) && !prop.BuiltInProperty)
                    {
                        int i = 1;
                        while (!isRenameConfirmed)
                        {
                            string newName = prop.DisplayName + i.ToString();
                            // The ContainsKey check is against the dictionary keys, which are
                            // column names, while the conflict check uses display names. A
                            // candidate free by name is accepted even if a display name clash
                            // exists.
                            if (ContainsKey(newName))
                            {
                                InfoItemProperty pr = GetPropertyByDisplayName(newName);
                                if (pr != null)
                                {
                                    if (!pr.SystemType.Equals(prop.SystemType))
                                    {
                                        i++;
                                        continue;//check the rest of them
                                    }
                                }
                            }
                            prop.DisplayName = newName;
                            RenamedColumnsCollection.Add(oldName, newName);
                            RenamedColInfo.Add(oldName, prop.Type);
                            isRenameConfirmed = true;
                        }
                    }
                }
                // Modified is suppressed for each column and raised once after the whole range is
                // added.
                Add(prop, false);
            
            }
            if (Modified !=null)
            {
                    Modified.Invoke(this, new InfoItemPropertySetEventArgs(this));
            }
        }
        private void Add(InfoItemProperty property, bool raiseModified)
        {
            // A duplicate name (compared ignoring case) is not added, but the column is still
            // attached to this set if it had none.
            if (ContainsKey(property.Name))
            {
                if (property.InfoItemPropertySet == null)
                {
                    property.SetPropertySet(this);
                }
                return;
            }
            
            base.Add(property.Name, property);

            // Order -1 means unassigned: such a column gets the running count, e.g. a fourth
            // column added gets 3. The counter grows for every added column, including ones that
            // already have an order.
            if (property.Order == -1)
            {
                property.Order = _propertyCount;
            }
            _propertyCount++;

            property.SetPropertySet(this);
            property.Modified += OnPropertyModified;

            if (PropertyAdded != null)
                PropertyAdded(this, new InfoItemPropertyEventArgs(property, InfoItemPropertyModificationType.Added));

            if (raiseModified && Modified != null)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }
        }

        internal void RemoveAllProperties()
        {
            // Modified is raised only if the set had columns. The count is taken before the loop
            // empties it.
            bool allIsLazyInitialisation = this.Count > 0;
            // This iterates over the Properties array snapshot, so removing entries from the
            // dictionary inside the loop is allowed.
            foreach (InfoItemProperty property in Properties)
            {
                base.Remove(property.Name);
                if (property == DisplayNameProperty)
                {
                    DisplayNameProperty = null;
                }
                property.Modified -= OnPropertyModified;

                if (PropertyRemoved != null)
                    PropertyRemoved(this, new InfoItemPropertyEventArgs(property));
            }

            // The non-short-circuit & evaluates both sides, and the result equals && here because
            // both operands are bool.
            if ((Modified != null) & allIsLazyInitialisation)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }
        }

        /// <summary>
        /// Removes an existing property from the property set.
        /// </summary>
        /// <param name="property">
        /// The property to remove from the property set
        /// </param>
        public void Remove(InfoItemProperty property)
        {

            // No Contains check is done first. Events fire even if the column was not in the set.
            base.Remove(property.Name);

            if (property == DisplayNameProperty)
            {
                DisplayNameProperty = null;
            }

            property.Modified -= OnPropertyModified;

            if (PropertyRemoved != null)
                PropertyRemoved(this, new InfoItemPropertyEventArgs(property));

            if (Modified != null)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }
        }

        /// <summary>
        /// Checks whether a given property exists in the property set.
        /// </summary>
        /// <param name="property">The property to look for.</param>
        /// <returns>
        /// True if the property is found, otherwise false.
        /// </returns>
        public bool Contains(InfoItemProperty property)
        {
            if (ContainsValue(property))
            {
                return true;
            }
            return false;
        }
        // Common code to handle property modified notifications
        private void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
        {
            InfoItemProperty property = e.Property;

            // loop through the propertySetBaseType to find this property index, since the
            // dictionary index was determined by the propoperty name which, may have been modified.

            foreach (string propertyName in this.Keys)
            {
                // Dictionary keys are column names, so a renamed column is still filed under its
                // old key. This finds it by reference and re-keys it under the new name. The loop
                // breaks right after changing the dictionary so enumeration does not continue on a
                // modified collection.
                if (this[propertyName] == sender)
                {
                    if (propertyName != property.Name)
                    {
                        this.Remove(propertyName);

                        // If the new name already exists (ignoring case), the renamed column is
                        // dropped from the set rather than replacing the other column.
                        if (ContainsKey(property.Name))
                        {
                            break;
                        }
                        base.Add(property.Name, property);
                        break;
                    }
                }
            }

            if (PropertyModified != null)
                PropertyModified(sender, e);
        }
        public bool Equals(InfoItemPropertySet propertySet)
        {
            if (propertySet == null)
                return false;
            if (CompositeType != propertySet.CompositeType)
            {
                return false;
            }
            if (propertySet.Count != Count)
            {
                return false;
            }
            // Columns of both sets are grouped by PropertyType so that only columns of the same
            // type are compared for similarity.
            OneToListMap<PropertyType, InfoItemProperty> myMapOfProperties = new OneToListMap<PropertyType, InfoItemProperty>(24);
            foreach (InfoItemProperty property in this.Values)
            {
                PropertyType propertyType = property.PropertyType;
                myMapOfProperties.AddValue(propertyType, property);
            }


            OneToListMap<PropertyType, InfoItemProperty> propertySetMap = new OneToListMap<PropertyType, InfoItemProperty>(24);
            foreach (InfoItemProperty property in propertySet.Values)
            {
                PropertyType propertyType = property.PropertyType;
                propertySetMap.AddValue(propertyType, property);
            }


            // Each type group of this set must have the same size in the other set. Because the
            // total counts match, no type group can exist only in the other set.
            foreach (KeyValuePair<PropertyType, IList<InfoItemProperty>> myMapOfPropertiesKeyValuePair in myMapOfProperties)
            {
                IList<InfoItemProperty> myPropertyList = myMapOfPropertiesKeyValuePair.Value;
                IList<InfoItemProperty> propertyList = propertySetMap[myMapOfPropertiesKeyValuePair.Key];
                if (myPropertyList.Count != propertyList.Count)
                {
                    return false;
                }

            }
            foreach (KeyValuePair<PropertyType, IList<InfoItemProperty>> myMapOfPropertiesKeyValuePair in myMapOfProperties)
            {
                IList<InfoItemProperty> myPropertyList = myMapOfPropertiesKeyValuePair.Value;
                IList<InfoItemProperty> propertyList = propertySetMap[myMapOfPropertiesKeyValuePair.Key];
                if (myPropertyList.Count != propertyList.Count)
                {
                    return false;
                }
                if (!ContainSimilarProperties(myPropertyList, propertyList))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ContainSimilarProperties(IEnumerable<InfoItemProperty> properties1, IEnumerable<InfoItemProperty> properties2)
        {
            // Each column of the first list claims the first unclaimed similar column of the
            // second. The result is true only when the number claimed equals the second list's
            // size.
            int no = 0;
            HashSet<InfoItemProperty> propertiesFound = new HashSet<InfoItemProperty>();
            foreach (InfoItemProperty property1 in properties1)
            {
                no = 0;
                foreach (InfoItemProperty property2 in properties2)
                {
                    no++;
                    if (propertiesFound.Contains(property2))
                    {
                        continue;
                    }
                    if (property1.IsSimilar(property2))
                    {
                        propertiesFound.Add(property2);
                        break;
                    }
                }
            }
            return propertiesFound.Count == properties2.Count();
        }

        /// <summary>
        /// Tests whether a property or a property type with the same name and type as the given property
        /// exists in the on in the property set.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public bool ContainSimilar(InfoItemProperty property)
        {
            // A name missing from the set gives null and the result is false.
            InfoItemProperty existing = this[property.Name];
            return existing != null && property.IsSimilar(existing);
        }

        #endregion

        #region Misc. public methods

        public void SetName(string newName)
        {
            if (newName == null) throw new ArgumentNullException("newName");
            newName = newName.Trim();
            if (newName.Length == 0)
                throw new ArgumentException("Property set name cannot be an empty string.", "newName");

            _name = newName;
            if (Modified != null)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }
        }

        internal void SetDefault(bool isDefault)
        {
            // Because Default always returns false, this returns early only for false. A true call
            // raises Modified without storing the flag.
            if (this.Default == isDefault)
            {
                return;
            }

            if (Modified != null)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }

        }

        /// <summary>
        /// Lookup is by Name ignoring case first, then by an exact match on the "Name" extra data
        /// entry. Any failure is wrapped so the caller sees the lookup context.
        /// </summary>
        private InfoItemProperty GetPropertyUsingExtraData(string propertyName)
        {
            try
            {
                InfoItemProperty prop = GetPropertyByName(propertyName);
                if (prop != null)
                    return prop;

                foreach (InfoItemProperty propFromExtraData in Values)
                {
                    if (propFromExtraData.ExtraDataCloned.ContainsKey("Name") && propFromExtraData.GetExtraData("Name").Equals(propertyName))
                    {
                        return propFromExtraData;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed obtaining property using ExtraData", ex);
            }
        }

        public InfoItemProperty GetPropertyByDisplayName(string displayName)
        {
            // A parallel query with FirstOrDefault returns the first match in source order, so if
            // several columns share a display name the result is still deterministic.
            return Values.AsParallel().FirstOrDefault(property => string.Compare(property.DisplayName, displayName, true) == 0);
        }
        public InfoItemProperty GetPropertyByName(string propName)
        {
            return Values.AsParallel().FirstOrDefault(property => string.Compare(property.Name, propName, true) == 0);
        }
        /// <summary>
        /// This method duplicates a property set,
        /// by duplicating all properties of this propertyset.
        /// it will retain the Composite type, with new Id, and new name.
        /// with the same properties. If a property has mapping extra data
        /// it will be retained.
        /// THE PROPERTY SET WILL NOT BE SAVED to the infostore, this is the user responsibility...
        /// </summary>
        /// <returns></returns>
        public InfoItemPropertySet DuplicatePropertySet()
        {
            // The copy has no InfoStore, so it is not registered anywhere. Its own constructor
            // supplies the four built-in columns, which is why the loop skips them.
            InfoItemPropertySet newPropertySe = new InfoItemPropertySet("duplicate",
                "duplicate", null) { _compositeType = _compositeType };

            foreach (InfoItemProperty prop in Values)
            {
                if (prop.Name == InfoItemProperty.NamePropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }
                if (prop.Name == InfoItemProperty.UrlPropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }
                if (prop.Name == InfoItemProperty.VersionPropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }
                if (prop.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }

                // we break property ref since we are injecting a new property.

                // break prop ref to old item property, since we are not guaranteiing that
                // the from/meta properties will stay in sync!!!!! 
                InfoItemProperty newProp = prop.Clone();

                // For composite type 103 a hidden "Title" column is made visible in the copy.
                if (_compositeType == 103 && newProp.Name == "Title"
                    && newProp.IsHidden)
                {
                    newProp.IsHidden = false;
                }


                newPropertySe.Add(
                    newProp);
            }
            return newPropertySe;
        }

        public InfoItemPropertySet CreateExtendedPropertySet(IEnumerable<InfoItemProperty> additionalProperties)
        {
            // The new set registers itself in the store in its constructor. That is why a
            // duplicate is later removed from the store again instead of simply dropped.
            InfoItemPropertySet newPropertySet = new InfoItemPropertySet("New ColumnSet " + this._infoStore.PropertySets.Count,
                string.Empty, _infoStore) { _compositeType = _compositeType };

            foreach (InfoItemProperty prop in this)
            {
                if (prop.Name == InfoItemProperty.NamePropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }
                if (prop.Name == InfoItemProperty.UrlPropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }
                if (prop.Name == InfoItemProperty.VersionPropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }

                if (prop.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                {
                    continue; // proceed since we don't want the name, url, or version.
                }

                // we break property ref since we are injecting a new property.

                // break prop ref to old item property, since we are not guaranteiing that
                // the from/meta properties will stay in sync!!!!! 
                InfoItemProperty propClone = prop.Clone();
                // Copied columns can always be deleted in the extended set, even if the source
                // forbids it.
                if (!propClone.CanBeDeleted)
                    propClone.CanBeDeleted = true;
                newPropertySet.Add(propClone);
            }
            foreach (InfoItemProperty prop in additionalProperties)
            {
                // Additional columns are added uncloned, so they become attached to the new set. A
                // name already present is skipped.
                newPropertySet.Add(prop);
            }
            // see if we are trying to create an existing propertySet
            InfoItemPropertySet existingPS =
                _infoStore.PropertySets.FirstOrDefault(ps => newPropertySet.Equals(ps) && !ReferenceEquals(newPropertySet, ps));

            if (existingPS == null)
            {
                // if we created a new propertySet, mapping needs to be defined
                foreach (PropertyMapping propMapping in _infoStore.GetPropertySetMappers(this))
                {
                    // The source set's mappings are cloned onto the new set only when it is kept.
                    _infoStore.AddPropertiesMapper(propMapping.CloneToNewTargetSet(newPropertySet));
                }
                return newPropertySet;
            }
            _infoStore.RemovePropertySet(newPropertySet);
            return existingPS;
        }
        /// <summary>
        /// The name of the propertyset - The name is case sensitive.
        /// If an attempt to assign name to ab empty string an exception is thrown.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetName(value);
            }
        }
        /// <summary>
        /// Holds the dbId for the propertyset
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// An optional description that may be supplied with the property set
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Allows verify by propertyset witin a propertyset...
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public InfoItemProperty this[string propertyName]
        {
            get
            {
                InfoItemProperty retVal;
                if (TryGetValue(propertyName, out retVal))
                {
                    return retVal;
                }
                return null;
            }
        }

        internal InfoItemProperty this[int dbId]
        {
            get
            {
                // This is a linear scan by database Id, returning the first match in source order
                // or null.
                return this.AsParallel<InfoItemProperty>().OfType<InfoItemProperty>().FirstOrDefault(p => p.Id == dbId);
            }
        }

        /// <summary>
        /// Gets the <c>InfoStore</c> with which this set is associated, if any.
        /// </summary>
        public InfoStore InfoStore
        {
            get
            {
                return _infoStore;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (_infoStore != null)
                {
                    // A set can be attached to a store only once. Attaching also registers it in
                    // that store.
                    throw new InvalidOperationException("Property set already assigned to an InfoStore");
                }

                _infoStore = value;
                _infoStore.AddPropertySet(this);
            }
        }

        /// <summary>
        /// Tests whether this property set is a read only property set.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // A set counts as read-only unless its store is a Target store. This throws if no
                // store is attached.
                return _readOnly || !(_infoStore.Location == InfoStoreLocation.Target);
            }
        }

        public bool Default
        {
            get
            {
                // The getter always returns false whatever was assigned. Only the setter's side
                // effect of registering the store's default set for this CompositeType persists.
                return false;
            }
            set
            {
                _default = value;
                if (value)
                {
                    if (this.InfoStore != null)
                    {
                        this.InfoStore.PropertySetTypeToDefaultPropertySet[this.CompositeType] = this;
                    }
                }
            }
        }

        public bool CompositeItemsPropertySet
        {
            get
            {
                return _compositeItemsPropertySet;
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set { this.SetIsHidden(value); }
        }

        public InfoItemProperty DisplayNameProperty
        {
            get
            {
                return _displayNameProperty;
            }
            set
            {
                this.SetDisplayNameProperty(value);
            }
        }

        protected void SetDisplayNameProperty(InfoItemProperty property)
        {
            if (property == this._displayNameProperty)
            {
                return;
            }
            // Only a column of this set or null is accepted. Null clears the display name column.
            if (property != null && !this.Contains(property))
            {
                throw new DEUnexpectedException("Cannot set a property that is not part of the property set as DisplayName property.");
            }

            this._displayNameProperty = property;
            if (Modified != null)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }
        }

        public int CompositeType
        {
            get
            {
                return _compositeType;
            }
        }

        protected void SetIsHidden(bool isHidden)
        {
            if (isHidden == this._isHidden)
            {
                return;
            }
            this._isHidden = isHidden;
            if (Modified != null)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }
        }

        /// <summary>
        /// Gets the properties of the property set.
        /// Note: This operation is linear in time, so make sure you don't call this
        /// in a tight loop, or there will be a serious performance degradation.
        /// </summary>
        public InfoItemProperty[] Properties
        {
            get
            {
                return Values.ToArray();
            }
        }

        public bool IsTemplate
        {
            get { return _isTemplate; }
            set { this.SetIsTemplate(value); }
        }

        protected void SetIsTemplate(bool isTemplate)
        {
            if (isTemplate == this._isTemplate)
            {
                return;
            }
            this._isTemplate = isTemplate;
            if (Modified != null)
            {
                Modified(this, new InfoItemPropertySetEventArgs(this));
            }
        }

        #endregion

        #region Events

        public event EventHandler<InfoItemPropertySetEventArgs> Modified;

        public event EventHandler<InfoItemPropertyEventArgs> PropertyAdded;

        public event EventHandler<InfoItemPropertyEventArgs> PropertyModified;

        public event EventHandler<InfoItemPropertyEventArgs> PropertyRemoved;

        public bool IsCTAddedDuringPropertyMapping { get; set; }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Detaches this set's handlers from every column so the columns no longer raise events
            // into the set.
            foreach (InfoItemProperty property in Values)
            {
                property.Modified -= OnPropertyModified;
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Enumerates the properties of the property set.
        /// </summary>
        public new IEnumerator<InfoItemProperty> GetEnumerator()
        {
            // Hides Dictionary's enumerator so that foreach over the set yields columns, not
            // name/column pairs.
            return Values.GetEnumerator();
        }
    }
}
