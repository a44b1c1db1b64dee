using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Sys;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Allows viewing the collection of properties of another InfoStore 
    /// </summary>
    public class PropertiesInfoStore : InfoStore
    {
        private readonly InfoStore _baseInfoStore;
        private object _itemBeingModified;

        private static readonly InfoItemProperty TypeProperty = new InfoItemProperty(
            TypePropertyName, "Type of property", PropertyType.Choice);

        /// <summary>
        /// Type of the property
        /// </summary>
        public const string TypePropertyName = "Type";

        /// <summary>
        /// Description of the property
        /// </summary>
        public const string DescriptionPropertyName = "Description";

        private static readonly InfoItemProperty DescriptionProperty = new InfoItemProperty(
            DescriptionPropertyName, "Description of property", PropertyType.ShortText);

        /// <summary>
        ///  Specifies if the property can be empty
        /// </summary>
        public const string CanBeEmptyPropertyName = "Allow Empty";

        private static readonly InfoItemProperty CanBeEmptyProperty = new InfoItemProperty(
            CanBeEmptyPropertyName, "Can Be Empty", PropertyType.Boolean);

        /// <summary>
        /// Value of the property to be used if none is specified to a property
        /// </summary>
        public const string DefaultValuePropertyName = "Default Value";

        /// <summary>
        /// Property holding the default value of a property
        /// </summary>
        public static readonly InfoItemProperty DefaultValueProperty = new InfoItemProperty(
            DefaultValuePropertyName, "Default value", PropertyType.ShortText);

        /// <summary>
        /// Possible values of the property in case of a multi-valued property
        /// </summary>
        public const string ChoicesPropertyName = "Choices";

        private static readonly InfoItemProperty ChoicesProperty = new InfoItemProperty(
            ChoicesPropertyName, "Values for choice properties", PropertyType.ShortText);

        /// <summary>
        /// Specifies if values can be added to the choices of the property
        /// </summary>
        public const string CanAddValuesPropertyName = "Allow Fill-in";

        private static readonly InfoItemProperty CanAddValuesProperty = new InfoItemProperty(
            CanAddValuesPropertyName, "Can Add Values", PropertyType.Boolean);

        /// <summary>
        /// Creates a new instance for the provided metadata store
        /// </summary>
        /// <param name="infoStore">The metadata store to model</param>
        /// <exception cref="ArgumentNullException"><paramref name="infoStore"/> is <b>null</b>.</exception>
        public PropertiesInfoStore(InfoStore infoStore)
            : base(infoStore.InfoStoreType)
        {
            // The base constructor reads infoStore.InfoStoreType before this check runs, so a null
            // argument fails there with a NullReferenceException rather than reaching this
            // ArgumentNullException.
            if (infoStore == null)
                throw new ArgumentNullException("infoStore");

            _autoCalcNameUrl = false;

            _baseInfoStore = infoStore;
            _infoProject = _baseInfoStore.InfoProject;

            // Only visible, non-template sets get an item; AddPropertySetItem repeats the same
            // filter, so sets added later through events follow the same rule.
            foreach (var set in _baseInfoStore.PropertySets)
                if (!set.IsTemplate && !set.IsHidden)
                    AddPropertySetItem(set);

            // Subscribing after the initial fill means the view starts from a snapshot and then
            // tracks changes; the handlers keep the base store holding a reference to this
            // instance.
            _baseInfoStore.PropertyAdded += OnBasePropertyItemAdded;
            _baseInfoStore.PropertyModified += OnBasePropertyItemModified;
            _baseInfoStore.PropertyRemoved += OnBasePropertyItemRemoved;

            _baseInfoStore.PropertySetAdded += OnBasePropertySetItemAdded;
            _baseInfoStore.PropertySetModified += OnBasePropertySetItemModified;
            _baseInfoStore.PropertySetRemoved += OnBasePropertySetItemRemoved;
        }

        protected override Talnelio.DE2.BusinessLogic.Security.InfoStoreSecurity CreateInfoStoreSecurity()
        {
            // Returning null gives this view no security object of its own; access follows the
            // base store's CanUpdateMetadata checks instead.
            return null;
        }

        /// <summary>
        /// Base on the provided item, returns the text represending its type as displayed to users
        /// </summary>
        /// <remarks>Currently supports the following items: PropertyItem, PropertySetItem</remarks>
        /// <returns></returns>
        public override string GetItemTypeText(InfoItem item)
        {
            if (item is PropertyItem)
                return "Property";

            if (item is PropertySetItem)
                return "Property Set";

            return "Item";
        }

        /// <summary>
        /// Adds a new PropertySetItem corresponding to the provided property set,
        /// together with a PropertyItem for each of its properties.
        /// Hidden and template property sets are skipped.
        /// </summary>
        private void AddPropertySetItem(InfoItemPropertySet propertySet)
        {
            if (propertySet == null)
                throw new ArgumentNullException("propertySet");

            if (propertySet.InfoStore != BaseInfoStore)
                throw new ArgumentException("Provided property set is not part of the InfoStore", "propertySet");

            if (propertySet.IsHidden || propertySet.IsTemplate)
                return;

            // The constructor is called for its side effect: the new item registers itself with
            // this store as a root, which GetPropertySetItem and the indexer later find through
            // _roots.
            var propertySetItem = new PropertySetItem(this, propertySet);

            foreach (InfoItemProperty property in propertySet)
                AddPropertyItem(property, propertySetItem);
        }

        /// <summary>
        /// Returns the corresponding <see cref="PropertySetItem"/> for a given <see cref="InfoItemPropertySet"/>
        /// </summary>
        /// <param name="propertySet">The property set to look up</param>
        /// <returns></returns>
        public PropertySetItem GetPropertySetItem(InfoItemPropertySet propertySet)
        {
            return _roots.OfType<PropertySetItem>().FirstOrDefault(propertySetItem => propertySetItem.BaseInfoItemPropertySet == propertySet);
        }

        /// <summary>
        /// Removes the <see cref="InfoItem"/> from the <see cref="InfoStore"/> without calling
        /// <see cref="InfoItem.PerformRemoval"/>
        /// </summary>
        protected override void ConcreteRemoveItem(InfoItem item)
        {
            ConcreteRemoveItem(item, null);
        }

        protected override void ConcreteRemoveItem(InfoItem item, List<InfoItem> handledItems)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.InfoStore != this)
            {
                throw new ArgumentException("Provided item is not part of the InfoStore", "item");
            }

            //this will call the onremoved evt which calls handle removals
            if (item is PropertyItem)
            {
                // Nothing is removed from _roots here; the base store raises PropertyRemoved, and
                // OnBasePropertyItemRemoved removes the view item, so the view changes only when
                // the store actually does.
                BaseInfoStore.RemoveProperty((PropertyItem)item);
                return;
            }

            if (item is PropertySetItem)
            {
                BaseInfoStore.RemovePropertySet(((PropertySetItem)item).BaseInfoItemPropertySet);
                return;
            }

            throw new DEUnexpectedException();
        }

        /// <summary>
        /// Method called when a property set is removed from the bound store.
        /// Responds by removing the PropertySetItem 
        /// </summary>
        /// <param name="propertySet">The InfoItemPropertySet that was removed </param>
        private void RemovePropertySetItem(InfoItemPropertySet propertySet)
        {
            if (propertySet == null)
                throw new ArgumentNullException("propertySet");

            if (propertySet.InfoStore != BaseInfoStore)
                throw new ArgumentException("Provided property set is not part of the InfoStore", "propertySet");

            // The loop breaks right after RemoveRoot, so _roots is never read again after it has
            // changed during enumeration.
            foreach (PropertySetItem propertySetItem in _roots.OfType<PropertySetItem>())
                if (propertySetItem.BaseInfoItemPropertySet == propertySet)
                {
                    base.RemoveRoot(propertySetItem);
                    break;
                }
        }

        /// <summary>
        /// Method called when a property is removed from the bound store.
        /// Responds by removing the corresponding PropertyItem 
        /// </summary>
        /// <param name="property">The InfoItemProperty that was removed </param>
        private void RemovePropertyItem(InfoItemProperty property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            if (property.InfoItemPropertySet.InfoStore != BaseInfoStore)
                throw new ArgumentException("Provided property is not part of the InfoStore", "property");

            bool removed = false;

            // The match is by set reference and then by property name, because the property object
            // held by the view item may not be the instance carried by the event.
            foreach (PropertySetItem propertySetItem in _roots.OfType<PropertySetItem>())
            {
                if (propertySetItem.BaseInfoItemPropertySet == property.InfoItemPropertySet)
                    foreach (PropertyItem item in propertySetItem)
                        if (item.InfoItemProperty.Name == property.Name)
                        {
                            propertySetItem.Remove(item);
                            removed = true;
                            // The inner break only leaves the property loop; the removed flag then
                            // ends the outer loop, so the collection being iterated is not touched
                            // after Remove.
                            break;
                        }
                if (removed)
                    break;
            }
        }

        /// <summary>
        /// Adds a new propertyitem corresponding to the provided property 
        /// </summary>
        private static void AddPropertyItem(InfoItemProperty property, PropertySetItem propertySetItem)
        {
            // PropertyItem attaches itself to propertySetItem in its constructor, so the new
            // instance does not need to be kept.
            new PropertyItem(property, propertySetItem);
        }

        /// <summary>
        /// Gets the short title used to designate the InfoStore in the UI
        /// </summary>
        public override string Title
        {
            get { return "Metadata"; }
        }

        /// <summary>
        /// Returns <b>true</b> if the InfoStore allows any modifications to be made 
        /// to it. If <b>false</b>, only browsing operations are allowed.
        /// </summary>
        public override bool AllowsModifications
        {
            get
            {
                return _baseInfoStore.CanUpdateMetadata;
            }
        }

        /// <summary>
        /// Checks if the underlying store is case sensitive
        /// </summary>
        public override bool DuplicateFileCheckIsCaseSensitive
        {
            get { return true; }
        }

        /// <summary>
        /// Protected method called by the base InfoStore constructor creating the default
        /// collection of property sets - classes and their mappings to properties.
        /// </summary>
        /// <remarks>This method should not be relied upon to create any specific collection of
        /// <see cref="InfoItemPropertySet"/> and <see cref="InfoItemProperty"/> items</remarks>
        protected internal override void CreatePropertySets()
        {
            // The check by name stops a second "properties" set from being created if this is
            // called again; the set is built from clones, so the static templates are never owned
            // by a set.
            if (PropertySets["properties"] == null)
            {
                InfoItemPropertySet propsPropertySet = new InfoItemPropertySet("properties",
                    "properties of a property", this, true, false);

                propsPropertySet.Add(TypeProperty.Clone());
                propsPropertySet.Add(DescriptionProperty.Clone());
                propsPropertySet.Add(CanBeEmptyProperty.Clone());
                propsPropertySet.Add(DefaultValueProperty.Clone());
                propsPropertySet.Add(ChoicesProperty.Clone());
                propsPropertySet.Add(CanAddValuesProperty.Clone());
            }
        }

        /// <summary>
        /// Returns <b>true</b> if the provided item can be copied through the UI copy command
        /// </summary>
        protected override bool CanCopyItem(InfoItem item)
        {
            // Computed properties are excluded from copying; every other property type can be
            // copied.
            if (item is PropertyItem)   //For now properties only can only be copied from one property set to another like in SPS
                return ((PropertyItem)item).InfoItemProperty.PropertyType != PropertyType.Computed;

            if (item is PropertySetItem)    //For now can only copy property sets that are Not in use like in SPS.
                return !PropertySetIsInUse(item as PropertySetItem);

            return false;
        }

        private static bool PropertySetIsInUse(PropertySetItem item)
        {
            if (item == null)
                throw new NullReferenceException("property set item");

            var propertySet = item.BaseInfoItemPropertySet;

            // A set counts as in use when any composite of its store uses it as a children set;
            // one hit is enough to block the copy.
            return propertySet.InfoStore.GetCompositesUsingChildrenPropertySet(propertySet).Any();
        }

        /// <summary>
        /// Returns the visual manager for this InfoStore type
        /// The default implementation returns an instance of <see cref="DE2Plugin.InfoStoreVisualManager"/>.
        /// Base classes should override this method when implementing their own visual manager that is
        /// linked to <see cref="DE2Plugin.InfoStoreVisualManager"/>.
        /// </summary>
        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new PropertiesInfoStoreVisualManager(this);
        }

        /// <summary>
        /// Gets the InfoStore instance that is modelled by this instance
        /// </summary>
        public InfoStore BaseInfoStore
        {
            get { return _baseInfoStore; }
        }

        /// <summary>
        /// Gets the location of the InfoStore object as configured in the InfoProject object.
        /// </summary>
        /// <remarks>See also <see cref="InfoProject.GetInfoStoreLocation"/></remarks>
        public override InfoStoreLocation Location
        {
            get
            {
                return BaseInfoStore.InfoProject.GetInfoStoreLocation(BaseInfoStore);
            }
        }

        public override Type StartDeleteItemCommandType
        {
            get { return typeof(StartRemovePropertiesCommand); }
        }

        public override Type StartRenameItemCommandType
        {
            get { return typeof(StartRenamePropertySetCommand); }
        }

        /// <summary>
        /// Checks if a specific item can be renamed through <see cref="RenameItem"/>
        /// </summary>
        /// <param name="item">The item that is being checked to rename</param>
        /// <param name="reason">A description of why the item cannot be renamed
        /// given the current InfoStore state. If item can be renamed this eparameter
        /// will be assigned a value of <b>null</b>.</param>
        /// <returns>True if <paramref>item</paramref> can be renamed, false otherwise</returns>
        protected override bool CanRenameItem(InfoItem item, out string reason)
        {
            // The base check runs first and may set reason; each later rejection overwrites it,
            // and reason is reset to null only when renaming is allowed.
            if (!base.CanRenameItem(item, out reason))
                return false;

            if (!_baseInfoStore.CanUpdateMetadata)
            {
                reason = "Cannot update metadata of this store"; return false;
            }

            if (item is PropertySetItem)
            {
                //Read only property sets are also built in
                if (((PropertySetItem)item).BaseInfoItemPropertySet.ReadOnly)
                {
                    reason = "Cannot rename a read-only property set";
                    return false;
                }
            }

            if (item is PropertyItem)
            {
                reason = "Cannot be rename properties";
                return false;
            }

            reason = null;

            return true;
        }

        /// <summary>
        /// Checks if a specific item can be renamed through <see cref="RenameItem"/>
        /// </summary>
        public override bool CanRenameItem(InfoItem item, string newName, out string reason)
        {
            // If either check fails, reason comes from the check that failed: the local one first,
            // then the base one.
            if (!CanRenameItem(item, out reason) || !base.CanRenameItem(item, newName, out reason))
                return false;

            if (item is PropertySetItem)
            {
                foreach (var propertySet in this.BaseInfoStore.PropertySets)
                    if (propertySet != ((PropertySetItem)item).BaseInfoItemPropertySet && string.Compare(propertySet.Name, newName, true) == 0)
                    {
                        reason = "Duplicate property set name";
                        return false;
                    }

                return true;
            }

            if (item is PropertyItem)
            {
                foreach (var prop in ((PropertyItem)item).InfoItemPropertySet)
                    if (prop != ((PropertyItem)item).InfoItemProperty && string.Compare(prop.Name, newName, true) == 0)
                    {
                        reason = "Duplicate property name";
                        return false;
                    }

                return true;
            }

            throw new ArgumentException("Provided item is not of a valid type", "item");
        }

        /// <summary>
        /// Renames the provided <see cref="InfoItem"/> changing its title to <paramref name="newName"/>. 
        /// </summary> 
        public override void RenameItem(InfoItem item, string newName)
        {
            base.RenameItem(item, newName);

            if (item is PropertySetItem)
            {
                _baseInfoStore.RenamePropertySet(((PropertySetItem)item).BaseInfoItemPropertySet, newName);
            }
            else if (item is PropertyItem)
            {
                // While the base store raises PropertyModified for this rename,
                // OnBasePropertyItemModified sees this marker and skips rebuilding the item being
                // renamed.
                _itemBeingModified = ((PropertyItem)item).InfoItemProperty;
                // If RenameProperty throws, the marker is not cleared, and later modify events for
                // this property keep being ignored.
                _baseInfoStore.RenameProperty(((PropertyItem)item).InfoItemProperty, newName);
                _itemBeingModified = null;
            }
            else
                throw new DEUnexpectedException();
        }

        /// <summary>
        /// Returns the collection of items that can be removed from the list of items provided
        /// </summary>
        public override InfoItemCollection RemovableItems(InfoItemCollection items)
        {
            InfoItemCollection removableItems = new InfoItemCollection();
            // When the store is read-only, the result is always empty, whatever was passed in.
            if (!this.AllowsModifications)
            {
                return removableItems;
            }
            foreach (InfoItem item in items)
            {
                if (item is PropertySetItem)
                {
                    InfoItemPropertySet propertySet = ((PropertySetItem)item).BaseInfoItemPropertySet;

                    // Sets that are read-only, in use by the base store or marked Default are
                    // silently left out instead of reported.
                    if (propertySet.ReadOnly || (this._baseInfoStore.PropertySetIsUsed(propertySet)) || propertySet.Default)
                        continue;
                }

                if (item is PropertyItem)
                {
                    InfoItemProperty property = ((PropertyItem)item).InfoItemProperty;

                    //cannot delete built in properties info store and item level properties cannot be deleted many of InfoStore properties belong to itemproperties
                    //this primarily affects System file as many of its properties belongs to the ItemProperties table.
                    if (!property.CanBeDeleted || property.BuiltInProperty || (property.InfoItemPropertySet != null && property.InfoItemPropertySet.ReadOnly))
                        continue;
                }

                removableItems.Add(item);
            }
            return removableItems;
        }

        /// <summary>
        /// Gets a value that indicates if the InfoStore is committing the inmemory
        /// data to the underlying storage.
        /// </summary>
        public override bool IsCommitting
        {
            get { return _baseInfoStore.IsCommitting; }
        }

        /// <summary>
        /// Gets a value that indicates if the InfoStore is currently deploying its data.
        /// </summary>
        public override bool IsDeploying
        {
            get { return _baseInfoStore.IsDeploying; }
        }

        /// <summary>
        /// Gets a value that indicates if the InfoStore is currently loading its data.
        /// </summary>
        public override bool IsLoading
        {
            get { return _baseInfoStore.IsLoading; }
        }

        /// <summary>
        /// Gets a value that indicates if the InfoStore is currently reading its data.
        /// </summary>
        public override bool IsReading
        {
            get { return _baseInfoStore.IsReading; }
        }

        /// <summary>
        /// Gets a value that indicates if the InfoStore is currently saving its data.
        /// </summary>
        public override bool IsSaving
        {
            get { return _baseInfoStore.IsSaving; }
        }

        /// <summary>
        /// Method called when a property is added to the InfoStore this object models.
        /// Responds by adding a corrresponding PropertyItem 
        /// </summary>
        private void OnBasePropertyItemAdded(object sender, InfoItemPropertyEventArgs e)
        {
            // A null result means the set is hidden, a template or from another store; such
            // properties get no view item.
            PropertySetItem propertySetItem = this[e.Property.InfoItemPropertySet];

            if (propertySetItem == null)
            {
                return;
            }

            AddPropertyItem(e.Property, propertySetItem);
        }

        /// <summary>
        /// Method called when a property is modified in the InfoStore this object models.
        /// Responds by removing and readding the corresponding PropertyItem cause name could have changed
        /// </summary>
        private void OnBasePropertyItemModified(object sender, InfoItemPropertyEventArgs e)
        {
            // Reference comparison against the property that RenameItem is changing right now.
            if (e.Property == _itemBeingModified)
            {
                //remodifications and adding of the same property throwns an exception
                return;
            }

            // Remove-then-add is used because the item is keyed by property name, which may have
            // changed; the set item itself is kept.
            PropertyItem propertyItem = this[e.Property];

            //nothing to update if a propertyitem does not exist
            if (propertyItem == null)
            {
                return;
            }

            //cause name could be changed change association to new property and old one
            PropertySetItem propertySetItem = propertyItem.PropertySetItem;

            //remove previous link
            propertySetItem.Remove(propertyItem);

            //add new link
            AddPropertyItem(e.Property, propertySetItem);
        }

        /// <summary>
        /// Method called when a property is removed from the InfoStore this object models.
        /// Responds by removing the corresponding PropertyItem 
        /// </summary>
        private void OnBasePropertyItemRemoved(object sender, InfoItemPropertyEventArgs e)
        {
            RemovePropertyItem(e.Property);
        }

        /// <summary>
        /// Method called when a property set is added to the InfoStore this object models.
        /// Responds by adding a corresponding PropertySetItem and adding its properties 
        /// </summary>
        private void OnBasePropertySetItemAdded(object sender, InfoItemPropertySetEventArgs e)
        {
            AddPropertySetItem(e.PropertySet);
        }

        /// <summary>
        /// Method called when a property set is modified in the InfoStore this object models.
        /// Responds by raising the item modified notification for the PropertySetItem 
        /// </summary>
        private void OnBasePropertySetItemModified(object sender, InfoItemPropertySetEventArgs e)
        {
            PropertySetItem item = this[e.PropertySet];

            if (item != null)
                OnItemModified(this, new InfoItemModifiedEventArgs(item, ""));
        }

        /// <summary>
        /// Method called when a property set is removed from the InfoStore this object moulds.
        /// Responds by removing the corresponding PropertySetItem 
        /// </summary>
        private void OnBasePropertySetItemRemoved(object sender, InfoItemPropertySetEventArgs e)
        {
            RemovePropertySetItem(e.PropertySet);
        }

        /// <summary>
        /// Returns the <see cref="PropertySetItem"/> for a given Property .
        /// </summary>
        /// <param name="propertySet">The property set to look up</param>
        public PropertySetItem this[InfoItemPropertySet propertySet]
        {
            get
            {
                // Sets from any other store map to null without a search; otherwise this is the
                // first root whose set is the same reference.
                return propertySet.InfoStore == BaseInfoStore ? _roots.OfType<PropertySetItem>().FirstOrDefault(propertySetItem => propertySetItem.BaseInfoItemPropertySet == propertySet) : null;
            }
        }

        /// <summary>
        /// Returns the <see cref="PropertyItem"/> for a given InfoItemProperty .
        /// </summary>
        private PropertyItem this[InfoItemProperty property]
        {
            get
            {
                PropertySetItem propertySetItem = this[property.InfoItemPropertySet];

                if (propertySetItem == null)
                    return null;

                return propertySetItem[property];
            }
        }

        /// <summary>
        /// Copies the provided source items into the target
        /// </summary>
        /// <remarks>
        /// Copy functionality is supported for copying properties to a different property set.
        /// </remarks>
        /// <param name="source">Collection of <see cref="PropertyItem"/>s or <see cref="PropertySetItem"/>s</param>    
        /// <param name="target"><see cref="PropertySetItem"/> into which the items are copied</param>    

        public override void ConcreteCopyItemsFromSource(InfoItemCollection source, InfoItem target)
        {
            if(!(target is PropertySetItem))
                throw new ArgumentException("Provided target is not a PropertySetItem", "target");

            if (!((PropertySetItem)target).BaseInfoItemPropertySet.InfoStore.CanUpdateMetadata)
                throw new ArgumentException("Selected target InfoStore does not allow updating metadata", "target");

            Type[] types = source.GetItemTypes();

            // An empty source gives zero types, and the following types[0] then throws
            // IndexOutOfRangeException.
            if (types.Length > 1)
                throw new ArgumentException("Provided source contains more than one type of items", "source");

            if (types[0] == typeof(PropertyItem))
            {
                CopyPropertyItems(source, (PropertySetItem)target);
            }
            else if (types[0] == typeof(PropertySetItem))
            {
                throw new NotSupportedException();
            }
            else
                throw new ArgumentException("Provided source is not of a valid type", "source");
        }

        /// <summary>
        /// Generates a new property name 
        /// </summary>
        /// <remarks>
        /// This methods avoids naming conflicts by appending the current time to the base name 
        /// where time is expressed in ticks since 1/1/2004
        /// </remarks>
        /// <param name="storeType">Type of the Source InfoStore which needs a new property name with the prefix also avoids any conflicts within the source object itself</param>
        public static string GenerateNewPropertyName(InfoStoreType storeType)
        {
            return GenerateNewPropertyName("NewProperty", storeType);
        }

        /// <summary>
        /// Generates a new property name given a base name
        /// </summary>
        /// <remarks>
        /// This methods avoids naming conflicts by appending the current time to <paramref name="baseName"/> 
        /// where time is expressed in ticks since 1/1/2004
        /// </remarks>
        public static string GenerateNewPropertyName(string baseName, InfoStoreType storeType)
        {
            if (baseName == null)
            {
                throw new ArgumentNullException("baseName");
            }
            string newName;

            if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(storeType))
            {
                // For these store types no suffix is added and the base name is only cut to 255
                // characters, so uniqueness is left to the caller's collision loop.
                newName = baseName.Substring(0, Math.Min(baseName.Length, 255));

            }
            else
            {
                // The suffix is the tick count since 2004-01-01, e.g. "_" plus an 18-digit number,
                // so length is about 236 and the full result never exceeds 255 characters.
                var ticksFrom2004 = HighResClock.CalcTimeSpan(new DateTime(2004, 1, 1), HighResClock.Now).Ticks;
                var extension = "_" + ticksFrom2004;
                var length = 255 - extension.Length;
                if (length <= 0)
                {
                    // When the suffix alone is 255 or more, one character of the base name is
                    // still kept, and the result can then exceed 255.
                    length = 1;
                }
                newName = baseName.Substring(0, Math.Min(baseName.Length, length)) + extension;
            }
            // Trimming can make the name shorter than 255 and can strip a trailing space left by
            // the cut.
            return newName.Trim();
        }

        /// <summary>
        /// Generates a new property display name
        /// </summary>
        /// <remarks>
        /// Construct a unique property display name by appending a counter to the default base name
        /// </remarks>
        /// <param name="propertySet">Target property set for which find out a unique new display name</param>
        public static string GenerateNewPropertyDisplayName(InfoItemPropertySet propertySet)
        {
            return GenerateNewPropertyDisplayName(propertySet, "New Property");
        }

        /// <summary>
        /// Generates a new property display name
        /// </summary>
        /// <remarks> 
        /// Construct a unique property display name by appending a suffix to the base name provided
        /// </remarks>
        /// <param name="propertySet">Target property set for which find out a unique new display name</param>
        /// <param name="baseName">Base name for a new display name</param>
        private static string GenerateNewPropertyDisplayName(InfoItemPropertySet propertySet, string baseName)
        {
            var displayName = baseName;
            // The first match moves to "Base 2", then "Base 3" and so on; matching is
            // case-sensitive and the bare base name is tried first.
            var counter = 2;
            bool found;

            do
            {
                found = false;

                foreach (InfoItemProperty property in propertySet)
                {
                    if (property.DisplayName == displayName)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    displayName = baseName + " " + (counter++);                    
                }
            } while (found);

            return displayName;
        }

        public override void ConcreteCopyItemsToTarget(InfoItemCollection items, InfoItem target)
        {
            this.ConcreteCopyItemsFromSource(items, target);
        }

        /// <summary>
        /// Copy a property from one property set to another property set or the place where the copy to has been used.
        /// The copy of a property must be of the same type as the source 
        /// </summary>
        private void CopyPropertyItems(IEnumerable<InfoItem> source, PropertySetItem propertySetItem)
        {
            foreach (var item in source.OfType<PropertyItem>())
            {
                // Sets are compared by name ignoring case, so copying into a set with the same
                // name as the source set is skipped rather than rejected.
                if (item.InfoItemPropertySet.Name.Equals(propertySetItem.Name, StringComparison.OrdinalIgnoreCase))
                    continue;//cannot copy an item to its source

                InfoItemProperty sourceProperty = item.InfoItemProperty;
                List<string> listValues = null;

                // The list values and the default value are copied so the new property does not
                // share mutable collections with the source.
                if (sourceProperty.ListValues != null)
                {
                    listValues = new List<string>(sourceProperty.ListValues);
                }

                object defaultValue;
                if (sourceProperty.DefaultValue == null)
                {
                    defaultValue = null;
                }
                else if (sourceProperty.DefaultValue is ICloneable)
                {
                    defaultValue = ((ICloneable)sourceProperty.DefaultValue).Clone();
                }
                else if (sourceProperty.DefaultValue is StringCollection)
                {
                    var strCol = new StringCollection();
                    foreach (string s in (StringCollection)sourceProperty.DefaultValue)
                    {
                        strCol.Add(s);
                    }
                    defaultValue = strCol;
                }
                else
                {
                    defaultValue = sourceProperty.DefaultValue;
                }

                int maxSize;

                // The target store chooses its closest supported type, so the copy can end up with
                // a different type from the source; maxSize is not used.
                var type = propertySetItem.BaseInfoStore.GetBestMatchPropertyType(new InfoItemCollection(),
                    sourceProperty, out maxSize);

                string uniqueName;

                if (sourceProperty.Name == "RelatedItems")
                {
                    uniqueName = GenerateNewPropertyName(sourceProperty.Name, _baseInfoStore.InfoStoreType);
                }
                else
                {
                    uniqueName = GenerateNewPropertyName(sourceProperty.DisplayName, _baseInfoStore.InfoStoreType);
                }

                if (propertySetItem.BaseInfoItemPropertySet[uniqueName] != null)
                {
                    if (sourceProperty.Name == "RelatedItems")
                    {
                        // A RelatedItems property that already exists in the target is skipped,
                        // and the remaining items in the source are still copied.
                        continue;
                    }

                    int count = 1;

                    // Starting from 253 characters leaves room for "_1"; each attempt cuts p again
                    // so that p, "_" and the counter stay within 255, e.g. count 10 keeps 252
                    // characters.
                    string p = uniqueName.Substring(0, Math.Min(uniqueName.Length, 253));

                    do
                    {
                        p = p.Substring(0, Math.Min(p.Length, 254 - count.ToString().Length));
                        uniqueName = string.Format("{0}_{1}", p, count++);
                    } while (propertySetItem.BaseInfoItemPropertySet[uniqueName] != null);
                }

                InfoItemProperty newProperty = BaseInfoStore.CreateProperty(uniqueName, GenerateNewPropertyDisplayName(
                    propertySetItem.BaseInfoItemPropertySet, sourceProperty.DisplayName),
                    sourceProperty.Description, type,
                    sourceProperty.CanBeDeleted, sourceProperty.CanBeModified, sourceProperty.CanChangeValue, sourceProperty.IsList, listValues, sourceProperty.CanAddValues,
                    sourceProperty.CanBeEmpty, false, false, defaultValue);

                foreach (var extraData in sourceProperty.ExtraDataCloned)
                {
                    var value = extraData.Value;

                    // Only values from target-location stores with this key are parsed; everything
                    // else is copied as is.
                    if (sourceProperty.InfoItemPropertySet.InfoStore.Location == InfoStoreLocation.Target &&
                                        string.Compare(extraData.Key, "PropertyExtraAttributesEntry", true) == 0
                                        && extraData.Value != null)
                    {
                        try
                        {
                            //Remove the attribute "ColName" from the copy to target has been used and source was coming from a table column
                            //If we copy the source to another table then the target data migration goes wrong. Default attribute colName="AssignedTo" is added for property item Assigned to in the data.xml inside ExtraAttributesEntry which explains DataMigration is querying for column "AssignedTo" and if it doesnt find the column then the whole table rows doesnt get deployed.
                            //We better remove it.
                            var tempXmlDoc = new System.Xml.XmlDocument();
                            tempXmlDoc.LoadXml(extraData.Value);
                            if (tempXmlDoc.DocumentElement != null)
                            {
                                //Remove the attribute
                                tempXmlDoc.DocumentElement.RemoveAttribute("ColName");

                                //Get the content after the atribute has been removed
                                value = tempXmlDoc.DocumentElement.OuterXml;
                            }
                        }
                        catch (Exception e)
                        {
                            // On parse failure the unmodified value is still stored by
                            // SetExtraData below, so the copy goes ahead.
                            Log.WriteLine(LogLevel.ERR, this, "Failed to remove ignored attributes 'ColName'form the PropertyExtraAttributesEntry while creating property: {0}using 'Copy To' option.", newProperty.Name, e);
                        }
                    }

                    newProperty.SetExtraData(extraData.Key, value);
                }



                // Creating through the command, and not by adding to the set directly, lets the
                // base store raise PropertyAdded so this view adds the new item.
                var newCreateCommand = new CreateNewPropertyCommand(propertySetItem.BaseInfoItemPropertySet, newProperty);

                newCreateCommand.Execute();
            }
        }
    }
}
