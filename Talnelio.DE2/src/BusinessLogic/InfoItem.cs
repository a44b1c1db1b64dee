using System.Collections;
using Talnelio.Common;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CalneNia;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.Interop;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary> Represents an object from one of the info stores.
    /// </summary>
    public abstract class InfoItem
    {
        /// <summary> The deploy source property name.
        /// </summary>
        public const string DeploySourceProperty = "DeploySource";

        /// <summary> The deploy targets property name.
        /// </summary>
        public const string DeployTargetsProperty = "DeployTargets";

        /// <summary>
        /// The Dummy Modified Property For GUI
        /// </summary>
        public const string DummyModifiedPropertyForGui = "DummyModifiedPropertyForGui";

        /// <summary> The parent property name.
        /// </summary>
        public const string ParentProperty = "Parent";

        /// <summary>
        /// A string indicating that a property was added to or removed from the info item.
        /// </summary>
        public const string PropertiesModifiedIndication = "properties";

        /// <summary>
        /// A string indicating that the item's property set was replaced.
        /// </summary>
        public const string PropertySetModifiedIndication = "propertySet";
        /// <summary>
        /// A string indicating the "SharePoint\System" account.
        /// </summary>
        private const string SystemAccount = @"SharePoint\System";

        /// <summary>
        /// The items "Author" property.
        /// </summary>
        private const string Author = "Author";

        /// <summary>
        /// The items "Editor" property.
        /// </summary>
        private const string Editor = "Editor";

        /// <summary>
        /// The items "Attachments" property.
        /// </summary>
        public const string Attachmentkey = "Attachments";

        /// <summary>
        /// The hidden property that keeps the source url of the item.
        /// </summary>
        public const string TalnelioSourceUrl = "_tzSourceUrl";

        /// <summary>
        /// A string to hold the info item unique Id.
        /// </summary>
        private string _infoitemUniqueId;

        /// Attached files.
        private FileDetailsCollection _attachments;

        /// <summary>
        /// Holds the database ident of the item
        /// </summary>
        private int _dbId;

        /// <summary> The item that this item is deployed from.
        /// </summary>
        private InfoItem _deploySource;

        /// <summary> The items that were deployed from this item
        /// </summary>
        private InfoItemCollection _deployTargets;

        /// <summary>
        /// The description of the item.
        /// </summary>
        protected string _description;

        /// <summary>
        /// The info store of the item.
        /// </summary>
        protected InfoStore _infoStore;

        /// <summary>
        /// False if item is currently shown, or True if it was supposed to be deleted.
        /// </summary>
        private bool _isDeleted;

        /// <summary>
        /// True indicates that this item is currently filtered.
        /// </summary>
        private bool _isFiltered;

        /// <summary>
        /// The name of the item.
        /// </summary>
        protected string _name;

        /// <summary>The next version of the item. </summary>
        private InfoItem _nextVersion;

        /// <summary> The previous version of this item.</summary>
        private InfoItem _prevVersion;

        /// <summary>
        /// The source XML generator that is responsible for creating the SourceXml of the item.
        /// </summary>
        private SourceXmlGenerator _sourceXmlGenerator;

        /// <summary>
        /// The URL of the item.
        /// </summary>
        protected string _url;

        /// <summary>
        /// Version of the item.
        /// </summary>
        private string _version;

        /// <summary>
        /// Version comments of the item.
        /// </summary>
        private string _versionComments;

        /// <summary>
        /// Gets or sets a value indicating whether the item should be updated with out any check.
        /// </summary>
        /// <value>
        ///   <c>true</c> if update over write item; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateOverWrite = false;
        private int _siteTimeZone = -1;

        public bool RaiseUrlModifyCommand = true;

        private readonly PropertyType[] PropertiesSupportinValueMapping = { PropertyType.Lookup, PropertyType.LookUpMulti, PropertyType.User, PropertyType.UserMulti, PropertyType.Choice, PropertyType.OutcomeChoice, PropertyType.MultipleChoice, PropertyType.ModStat };

        /// <summary> Originally used auto-created InfoStore.
        /// </summary>
        /// <param name="parent">The item's direct parent</param>
        /// <param name="url">The item's URL.</param>
        /// <param name="name">The item's name.</param>
        /// <param name="isTempFile"></param>
        protected InfoItem(CompositeInfoItem parent, string url, string name, bool isTempFile = false)
            : this(null, parent, url, name, null, null, isTempFile)
        {
        }

        /// <summary> </summary>
        /// <param name="parent">The item's direct parent.
        /// </param>
        /// <param name="propertySet">The item's property set.
        /// </param>
        /// <param name="url">The item's url.
        /// </param>
        /// <param name="isTempFile"></param>
        protected InfoItem(CompositeInfoItem parent, string url, InfoItemPropertySet propertySet, bool isTempFile)
            : this(null, parent, url, null, propertySet, isTempFile)
        {
        }

        /// <summary> To be used when info store is to be auto-created.
        /// </summary>
        /// <param name="infoStore">The info store.
        /// </param>
        /// <param name="parent"> The item's direct parent
        /// </param>
        /// <param name="url">The item's URL.
        /// </param>
        /// <param name="deploySource">The source InfoItem, if this is an item that was deployed.
        /// </param>
        /// <param name="propertySet">The item's property set.
        /// </param>
        /// <param name="isTempFile"></param>
        protected InfoItem(InfoStore infoStore, CompositeInfoItem parent, string url, InfoItem deploySource, InfoItemPropertySet propertySet, bool isTempFile)
            : this(infoStore, parent, url, null, deploySource, propertySet, isTempFile)
        {
        }
        protected InfoItem(InfoStore infoStore, CompositeInfoItem parent, string url, string name, InfoItem deploySource,
                           InfoItemPropertySet propertySet, bool isTempFile = false) :
                               this(infoStore, parent, url, name, deploySource, propertySet, null, string.Empty, false, isTempFile)
        {

        }
        ///<summary>
        /// Constructs a new InfoItem.
        ///</summary>
        ///<param name="infoStore">The info store in which the item is located. Can be null if parent is given and a temporary store will be created.</param>
        ///<param name="parent">Container of the item. Cannot be null if infoStore is null.</param>
        ///<param name="url">Url of the item.</param>
        /// <param name="name">The item's name.</param>
        ///<param name="deploySource">The source InfoItem, if this is an item that was deployed.</param>
        ///<param name="propertySet">The item's property set.</param>
        ///<param name="version">Version of the item.</param>
        ///<param name="versionComments">Version comment of the item.</param>
        ///<param name="isDeleted">True if the item was deleted.</param>
        /// <param name="isTemperoraryCreatedItem"></param>
        protected InfoItem(InfoStore infoStore, CompositeInfoItem parent, string url, string name, InfoItem deploySource,
                           InfoItemPropertySet propertySet, string version, string versionComments, bool isDeleted, bool isTemperoraryCreatedItem)
        {
            // At least one of the two is required, because the store is taken from the parent when
            // none is given.
            if (infoStore == null && parent == null)
            {
                throw new ArgumentNullException("infoStore");
            }
            if (infoStore == null)
            {
                infoStore = parent.InfoStore;
            }
            // When no property set is given, the store's default document property set is used.
            if (propertySet == null)
            {
                propertySet = infoStore.DefaultDocumentPropertySet;
            }
            // Initializing stays true until the item has been added to its parent and linked to
            // its deploy source, so handlers can tell construction apart from later edits.
            Initializing = true;
            _infoStore = infoStore;
            Parent = parent;
            PropertySet = propertySet;
            // The property collection is created before the name and URL are set, because SetName
            // writes the name into it.
            Properties = new InfoItemPropertyCollection(this);
            _version = version;
            _versionComments = versionComments;
            _isDeleted = isDeleted;
            // The name is set before the URL. SetUrl can then recompute the name from the URL when
            // the store auto-calculates names.
            if (!string.IsNullOrEmpty(name))
                SetName(name);
            if (url != null)
            {
                SetUrl(url);
            }

            // Temporary items are built against a parent but are never added to its children.
            if (Parent != null && !isTemperoraryCreatedItem)
            {
                Parent.Add(this);
            }
            if (deploySource != null)
            {
                DeploySource = deploySource;
            }
            Initializing = false;
        }

        /// <summary> Gets the display name of item.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // Without a display-name property, or when that property holds no value, the plain
                // name is used.
                if (PropertySet.DisplayNameProperty == null)
                {
                    return _name;
                }
                object dpName = Properties[PropertySet.DisplayNameProperty];
                if (dpName != null) return dpName.ToString();
                return _name;
            }
        }

        /// <summary>
        /// Sets a property to the value if that value is not null.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        protected void SetPropertyIfNotNull(InfoItemProperty property, object value)
        {
            if (value != null)
            {
                // Extreme values of the numeric types, and DateTime.MinValue, are treated as "no
                // value" and skipped, so only real values reach the property.
                if (value is DateTime && (DateTime)value == DateTime.MinValue) return;
                if (value is long && ((long)value == long.MinValue || (long)value == long.MaxValue)) return;
                if (value is ulong && ((ulong)value == ulong.MinValue || (ulong)value == ulong.MaxValue)) return;
                if (value is int && ((int)value == int.MinValue || (int)value == int.MaxValue)) return;
                if (value is uint && ((uint)value == uint.MinValue || (uint)value == uint.MaxValue)) return;
                SetPropertyValue(PropertySet[property.Name], value, true);
            }
        }

        /// <summary> Initializes the item's properties according to the property set.
        /// Must be invoked after all values are set.
        /// </summary>
        protected void InitializeDefaultValues()
        {
            InitializeDefaultValues(true);
        }

        /// <summary> Initializes the item's properties according to the property set.
        /// Must be invoked after all values are set.
        /// </summary>
        protected void InitializeDefaultValues(bool raiseModifiedEvent)
        {
            // Each property is handled on its own, so a failing default is logged and the rest are
            // still initialized.
            foreach (InfoItemProperty property in PropertySet)
            {
                try
                {
                    // ModStat properties never receive a default here.
                    if (property.PropertyType == PropertyType.ModStat) continue;
                    // check for metadata location
                    string strMetadataLocation = GetMetadataLocationDefaultValue(property);
                    // A metadata-location default wins over the property's own default. Either one
                    // is applied only when the property has no value yet.
                    if (Properties[property] == null && !string.IsNullOrEmpty(strMetadataLocation))
                    {
                        if (property.Type == PropertyType.MultipleChoice && property.IsManagedMetadataProperty)
                        {
                            // Managed-metadata multi-choice values arrive as one string joined by
                            // ";#", and are split into an array before they are set.
                            var valueContainingTaxonomyIdAsString = Regex.Split(strMetadataLocation, ";#");
                            SetPropertyValue(property, valueContainingTaxonomyIdAsString, raiseModifiedEvent);
                        }
                        else
                        {
                            SetPropertyValue(property, strMetadataLocation, raiseModifiedEvent);
                        }
                    }
                    else if (property.DefaultValue != null)
                    {
                        if (!string.IsNullOrEmpty(property.DefaultValue.ToString()))
                        {
                            if (Properties[property] == null)
                            {
                                SetPropertyValue(property, property.DefaultValue, raiseModifiedEvent);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed to initialize default value.\r\nItem: {0}\r\nProperty: {1}\r\nValue: {2}", this, property.Name, property.DefaultValue, ex);
                }
            }
        }

        /// <summary> Check if this item needs default value from the metadata location.
        /// </summary>
        protected virtual string GetMetadataLocationDefaultValue(InfoItemProperty property)
        {
            return string.Empty;
        }

        /// <summary> Adds the deployTarget to the list.
        /// </summary>
        /// <param name="deployTarget"></param>
        /// <exception cref="ArgumentNullException">If deployTargetName is null.</exception>
        private void AddDeployTarget(InfoItem deployTarget)
        {
            // The first target creates the collection.
            if (_deployTargets == null)
            {
                _deployTargets = new InfoItemCollection(deployTarget);
            }
            else
            {
                _deployTargets.Add(deployTarget);
            }
            // InfoItemDeployed fires only when the item changes between having no targets and
            // having some. InfoItemModified fires on every add.
            if (_deployTargets.Count == 1)
            {
                RaiseInfoItemDeployed();
            }
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DeployTargetsProperty));
        }


        /// <summary>
        /// Undeplys the target.
        /// </summary>
        /// <param name="deployTarget">The deploy target.</param>
        /// <exception cref="System.ArgumentException">Cannot undeploy from an unknown target.</exception>
        internal void UndeployTarget(InfoItem deployTarget)
        {
            // The target must already be registered, otherwise an exception is thrown.
            if (!_deployTargets.Contains(deployTarget))
            {
                throw new ArgumentException("Cannot undeploy from an unknown target.");
            }
            _deployTargets.Remove(deployTarget);
            // The deployed event fires again when the last target is removed.
            if (_deployTargets.Count == 0)
            {
                RaiseInfoItemDeployed();
            }
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DeployTargetsProperty));
        }

        /// <summary>
        /// This event is raised when the object is modified.
        /// </summary>
        public event EventHandler<InfoItemModifiedEventArgs> InfoItemModified;

        /// <summary>
        /// Raised when an item is deployed to or undeployed from this item.
        /// </summary>
        public event EventHandler<InfoItemModifiedEventArgs> InfoItemDeployed;

        /// <summary> This event is raised when the filtered status of an info item is changed.</summary>
        public event EventHandler<InfoItemFilteredStatusEventArgs> InfoItemFilterStatusChanged;

        /// <summary> Calculates a new name according to a new url.
        /// </summary>
        protected virtual void CalcNameByUrl()
        {
            // Does nothing unless the store auto-calculates names and URLs. The name becomes
            // everything after the last separator. With "/" as the separator, "/a/b/doc.txt" gives
            // the name "doc.txt". With no separator present, LastIndexOf returns -1 and the whole
            // URL becomes the name.
            if (!_infoStore.AutoCalcNameUrl)
            {
                return;
            }
            // default behaviour
            int sepPos = _url.LastIndexOf(_infoStore.UrlSeparator);
            SetName(_url.Substring(sepPos + 1));
        }
        /// <summary> Calculates a new url according to a new name.
        /// </summary>
        protected virtual void CalcUrlByName()
        {
            if (!_infoStore.AutoCalcNameUrl)
            {
                return;
            }

            // default behaviour
            if (this is IRootCompositeInfoItem)
            {
                _url = _name;
                return;
            }

            // The last segment is replaced with the name. With the name "new.txt", "/a/b/old.txt"
            // becomes "/a/b/new.txt".
            if (_url == null)
            {
                return;
            }
            int sepPos = _url.LastIndexOf(_infoStore.UrlSeparator);
            _url = _url.Substring(0, sepPos + 1) + _name;
        }

        /// <summary>
        /// Updates property names, formats and values by propertySet and property mapping for all versions of the item.
        /// </summary>
        /// <param name="newPropertySet">New PropertySet</param>
        /// <param name="mapper">PropertyMapping</param>
        /// <param name="retainValues">The retainvalues parameter forces the mapping attempt to map type to the target type without attemting to extract or convert values.</param>
        public void UpdatePropertiesAllVersions(InfoItemPropertySet newPropertySet, PropertyMapping mapper, bool retainValues)
        {
            // Walks from the oldest to the newest version. A failure on one version is logged and
            // the next version is still processed.
            InfoItem item = OldestVersion;
            while (item != null)
            {
                try
                {
                    item.UpdateProperties(newPropertySet, mapper, retainValues);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed to update item {0} properties: {1}", item, ex);
                }
                item = item.NextVersion;
            }
        }

        /// <summary>
        /// Update name, format and value properties for item using new PropertySet and PropertyMapper
        /// </summary>
        /// <param name="newPropertySet">new PropertySet</param>
        /// <param name="mapper">Property mapper to be used for values mapping</param>
        /// <param name="retainValues">The retainvalues parameter forces the mapping attempt to map type to the target type without attemting to extract or convert values.</param>
        public void UpdateProperties(InfoItemPropertySet newPropertySet, PropertyMapping mapper, bool retainValues)
        {
            // The old collection is kept because SetPropertySet replaces Properties. The mapping
            // then reads its source values from the old collection.
            InfoItemPropertyCollection oldProperties = Properties;

            SetPropertySet(newPropertySet);

            // new properties were not set
            // initialize default values
            InitializeDefaultValues(false);

            Dictionary<InfoItemProperty, string> problematicProperties;
            MapPropertyValues(mapper, oldProperties, retainValues, out problematicProperties, false);

            // A single "properties" event is raised, and only when a compared value actually
            // differs.
            if (CheckIfPropertiesModified(oldProperties, Properties))
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, PropertiesModifiedIndication));
        }

        /// <summary>
        /// Checks if any of the properties have changed their values.
        /// </summary>
        private static bool CheckIfPropertiesModified(InfoItemPropertyCollection originalProperties, InfoItemPropertyCollection newProperties)
        {
            var originalPropertiesHashPerName = new Dictionary<string, InfoItemProperty>();
            foreach (var prop in originalProperties.GetProperties())
            {
                originalPropertiesHashPerName[prop.Name] = prop;
            }

            var newPropertiesHashPerName = new Dictionary<string, InfoItemProperty>();
            foreach (var prop in newProperties.GetProperties())
            {
                newPropertiesHashPerName[prop.Name] = prop;
            }

            // Find the modified/missing properties in the new collection
            foreach (InfoItemProperty originalProperty in originalProperties.GetProperties())
            {
                // Name, Url, Version and UrlForOpenCommand are excluded from the comparison.
                if (originalProperty.Name == InfoItemProperty.NamePropertyName ||
                    originalProperty.Name == InfoItemProperty.UrlPropertyName ||
                    originalProperty.Name == InfoItemProperty.VersionPropertyName ||
                    originalProperty.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                    continue;
                var modified = true;

                InfoItemProperty newProperty;
                // A property that disappeared from the new set does not count as a change. When
                // the types differ, modified stays true and the property counts as changed.
                if (!newPropertiesHashPerName.TryGetValue(originalProperty.Name, out newProperty))
                {
                    modified = false;
                }
                else
                {
                    if (newProperty.PropertyType == originalProperty.PropertyType)
                    {
                        object originalValue = originalProperties[originalProperty];
                        object newValue = newProperties[newProperty];
                        modified = !Utils.IsValueEqual(originalValue, newValue);
                    }
                }
                if (modified)
                {
                    return true;
                }
            }

            // Find the modified/added properties in the old collection
            foreach (InfoItemProperty newProperty in newProperties.GetProperties())
            {
                if (newProperty.Name == InfoItemProperty.NamePropertyName ||
                    newProperty.Name == InfoItemProperty.UrlPropertyName ||
                    newProperty.Name == InfoItemProperty.VersionPropertyName ||
                    newProperty.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                    continue;
                var modified = true;

                InfoItemProperty originalProperty;
                // A newly added property counts as a change only when it has a non-null value.
                if (!originalPropertiesHashPerName.TryGetValue(newProperty.Name, out originalProperty) || originalProperty == null)
                {
                    if (newProperties[newProperty] == null)
                    {
                        modified = false;
                    }
                }
                else
                {
                    if (newProperty.PropertyType == originalProperty.PropertyType)
                    {
                        object originalValue = originalProperties[originalProperty];
                        object newValue = newProperties[newProperty];
                        modified = !Utils.IsValueEqual(originalValue, newValue);
                    }
                }
                if (modified)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the values of the properties in this item from the given PropertyCollection accordingly to GivenMapping.
        /// </summary>
        /// <param name="mapper">Property mapper to use to map values.</param>
        /// <param name="properties">The Properties collection with the original values that needs mapping.</param>
        /// <param name="retainValues">The retainvalues parameter forces the mapping attempt to map type to the target type without attemting to extract or convert values.</param>
        /// <param name="problematicProperties">A dictionary whos keys are properties that their values are problematic ( and thus were not set ) , and the values are reasons for that problem</param>
        protected void MapPropertyValues(IEnumerable<PropertyPair> mapper, InfoItemPropertyCollection properties, bool retainValues, out Dictionary<InfoItemProperty, string> problematicProperties)
        {
            MapPropertyValues(mapper, properties, retainValues, out problematicProperties, true);
        }

        /// <summary>
        /// Map value from property mapping
        /// </summary>
        /// <param name="mapper">Property mapping object contain list of source to target properties</param>
        /// <param name="properties">All Properties from source</param>
        /// <param name="retainValues">if it is true will not map value</param>
        /// <param name="problematicProperties">not mapped property</param>
        /// <param name="raiseModifiedEvent">raise property modified event</param>
        /// 
        private void MapPropertyValues(IEnumerable<PropertyPair> mapper, InfoItemPropertyCollection properties, bool retainValues,
                                       out Dictionary<InfoItemProperty, string> problematicProperties, bool raiseModifiedEvent)
        {
            // The dictionary collects, per target property, why its value was altered or dropped.
            // Each target can appear only once, since Dictionary.Add throws on a duplicate key.
            problematicProperties = new Dictionary<InfoItemProperty, string>();

            foreach (PropertyPair propertyPair in mapper)
            {
                InfoItemProperty targetp = propertyPair.Target;
                InfoItemProperty sourcep = propertyPair.Source;

                // get properties to change by mapping
                if (targetp == null ||
                    targetp.Name == InfoItemProperty.NamePropertyName ||
                    targetp.Name == InfoItemProperty.VersionPropertyName ||
                    targetp.Name == InfoItemProperty.UrlPropertyName ||
                    targetp.Name == InfoItemProperty.UrlForOpenCommandPropertyName ||
                    targetp.PropertyType == PropertyType.Counter)
                {
                    continue;
                }
                // When minor versions are deployed as major versions, the moderation status is
                // forced to an approved value whatever the source holds.
                if (targetp.Type == PropertyType.ModStat && Options.OptionDeployMinorAsMajorVersions) //set to approved by default
                {
                    SetPropertyValue(targetp, "0;#Approved", raiseModifiedEvent);
                    continue;
                }
                // map to value by propertyPair given
                object value = properties[propertyPair.Source.Name];
                // Note values are HTML-decoded unless the source store is Confluence.
                if (sourcep.PropertyType == PropertyType.Note && value != null)
                    if (!SourceXml.SourceInfoStoreType.Equals(InfoStoreType.Confluence.ToString()))
                        value = System.Net.WebUtility.HtmlDecode(value.ToString());

                if (!retainValues)
                {
                    // Value mapping runs only for lookup, user, choice and moderation-status
                    // targets. Boolean targets are included only when the bool-mapping dialog
                    // option is on and the property is editable and not built in.
                    bool booltoBoolMapDialogConfigured = (targetp.CanChangeValue && !targetp.BuiltInProperty && Options.OptionDeployShowBoolMappingDialog);
                    if (PropertiesSupportinValueMapping.Contains(targetp.PropertyType) ||
                        (targetp.PropertyType == PropertyType.Boolean && booltoBoolMapDialogConfigured))
                    {
                        PropertyValueMapping map = _infoStore.GetPropertyValueMapping(targetp);
                        if (map != null)
                        {
                            value = map.GetTargetValue(sourcep, value, targetp);
                            // Mapped multi-choice arrays are de-duplicated. This cast assumes the
                            // array is string[].
                            if (value != null && targetp.PropertyType == PropertyType.MultipleChoice
                                && value.GetType().IsArray)
                            {
                                value = (((string[])(value)).Distinct().ToArray());
                            }
                            // after map target value to source value,set the target default value acording to mapped value, to prevent error  e.
                            // while map attachment property will set default as false even if it had value as true.
                            if (map.DefaultValue != null && map.DefaultValue.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57A}"
                                && map.DefaultValue.ToString() != "{D3A98B62-323C-4130-AA18-2CA791C9E57B}"
                                && targetp.PropertyType != PropertyType.User && targetp.PropertyType != PropertyType.UserMulti
                                && targetp.PropertyType != PropertyType.Lookup && targetp.PropertyType != PropertyType.LookUpMulti)
                            {
                                targetp.SetDefaultValue(map.DefaultValue);
                            }
                        }
                    }
                }
                try
                {
                    {
                        object sValue;
                        // Unless values are retained, this marker value from a value map means
                        // "set to null".
                        if (value == null || (!retainValues && value.ToString() == "{D3A98B62-323C-4130-AA18-2CA791C9E57A}"))
                        {
                            sValue = null;
                        }
                        else
                        {
                            // Numbers are clamped to the property's limits, and each clamp is
                            // recorded. With a maximum of 100, a source value of 150 becomes 100.
                            // A value that does not parse as a double throws and is handled by the
                            // catch below.
                            if (Options.OptionAutoFixIntegerValues &&
                                (targetp.PropertyType == PropertyType.Integer || (targetp.PropertyType == PropertyType.Number && !targetp.IsPercentage)))
                            {
                                double targetDValue = double.Parse(value.ToString());
                                string strMaxInteger = targetp.GetExtraData("PropertyMaxIntegerEntry");
                                string strMinInteger = targetp.GetExtraData("PropertyMinIntegerEntry");
                                if (!string.IsNullOrEmpty(strMaxInteger))
                                {
                                    double maxValue = double.Parse(strMaxInteger);
                                    if (targetDValue > maxValue)
                                    {
                                        problematicProperties.Add(targetp, string.Format("The Original Value {2} of Property '{0}' is greater than maximum SharePoint allowed limit, was set to maximum value ({1})",
                                                                                         targetp, maxValue, targetDValue));
                                        targetDValue = maxValue;
                                    }
                                }
                                if (!string.IsNullOrEmpty(strMinInteger))
                                {
                                    double minValue = double.Parse(strMinInteger);
                                    if (targetDValue < minValue)
                                    {
                                        problematicProperties.Add(targetp, string.Format("The Original Value {2} of Property '{0}' is lesser than minimum SharePoint allowed limit, was set to minimum value ({1})",
                                                                                         targetp, minValue, targetDValue));
                                        targetDValue = minValue;
                                    }
                                }
                                sValue = targetDValue;
                            }
                            else if (Options.OptionAutoFixDateTimeValues && targetp.PropertyType == PropertyType.DateTime)
                            {
                                DateTime dtvalue;
                                if (value is string[])
                                {
                                    dtvalue = Convert.ToDateTime((value as string[])[0]);
                                    Log.WriteLine(LogLevel.Error, this, "Source Property '{0}' contains multiple values , only First value is assigned to target property '{1}'", sourcep.Name, targetp.Name);
                                }
                                else
                                {
                                    dtvalue = Convert.ToDateTime(value);
                                }
                                // Dates are clamped into the range 1/1/1900 to 12/31/8900. A year
                                // of 9000 becomes 12/31/8900, and 1800 becomes 1/1/1900. Only the
                                // first element of a string array is used.
                                if (dtvalue.Year > 8900)
                                {
                                    dtvalue = new DateTime(8900, 12, 31); // maximum date time for SPO (its between 1/1/1900 to 12/31/8900)                                    
                                }
                                else if (dtvalue.Year < 1900)
                                {
                                    dtvalue = new DateTime(1900, 1, 1);
                                }
                                sValue = dtvalue;
                            }
                            else if (value is Array && !targetp.SystemType.IsArray)
                            {
                                Array valueAsArray = (Array)value;
                                if (valueAsArray.Length == 0)
                                    sValue = null;
                                else if (valueAsArray.Length == 1)
                                    sValue = Utils.Convert(valueAsArray.GetValue(0), targetp.SystemType);
                                else if (targetp.SystemType == typeof(string))
                                {
                                    sValue = Utils.Convert(value, targetp.SystemType);
                                }
                                else
                                {
                                    problematicProperties.Add(targetp,
                                                              string.Format("Property {0} cannot contain multiple values. Only first value was migrated.",
                                                                            targetp.DisplayName));
                                    sValue = Utils.Convert(valueAsArray.GetValue(0), targetp.SystemType);
                                }
                            }
                            else if ((sourcep.PropertyType == PropertyType.DateOnly || sourcep.PropertyType == PropertyType.DateTime) &&
                                     (targetp.PropertyType == PropertyType.Text || targetp.PropertyType == PropertyType.ShortText || targetp.PropertyType == PropertyType.LongText))
                            {
                                int iTimewoneValue = GetSiteTimeZone();
                                if (value != null && value.GetType() == typeof(DateTime))
                                    sValue = TimeZoneHelper.ConvertToLocal((DateTime)value, (ushort)iTimewoneValue);
                                else
                                    sValue = string.Empty;
                            }
                            else
                            {
                                sValue = Utils.Convert(value, targetp.SystemType);
                            }
                        }
                        // Nothing is written when the value is already present. This compares
                        // references, because both sides are typed as object.
                        if (!Properties.Contains(targetp) || Properties[targetp] != sValue)
                        {
                            if (targetp.SystemType == typeof(string))
                            {
                                // An unparsable length limit is ignored, leaving no limit.
                                int maxTextLength = int.MaxValue;
                                try
                                {
                                    string strMaxPropertyTextLength = targetp.GetExtraData("PropertyMaxTextLengthEntry");
                                    if (!string.IsNullOrEmpty(strMaxPropertyTextLength))
                                    {
                                        maxTextLength = int.Parse(strMaxPropertyTextLength);
                                    }
                                }
                                catch { }
                                // Plain single-line text is capped at 255 characters unless it is
                                // a grid-choice, HTML, lookup or moderation-status property.
                                if (targetp.PropertyType == PropertyType.Text && !targetp.IsGridChoiceProperty &&
                                    !targetp.IsHTMLProperty && !targetp.IsLookupOrModStatProperty && maxTextLength > 255)
                                {
                                    maxTextLength = 255;
                                }
                                if (sValue != null && sValue.ToString().Length > maxTextLength)
                                {
                                    sValue = ((string)sValue).Substring(0, maxTextLength);
                                    problematicProperties.Add(targetp,
                                                              string.Format(
                                                                  "The length of {0} is limited to {1} characters. Value was truncated to fit the length limitation.",
                                                                  targetp.DisplayName, maxTextLength));
                                }
                            }

                            if (sValue is string && targetp.PropertyType == PropertyType.HyperLink)
                            {
                                if (Options.OptionAutoFixHyperLinkProtocol && !string.IsNullOrEmpty(Options.OptionAutoFixHyperLinkDefaultProtocol))
                                {
                                    IEnumerable<string> ValidHyperLinkProtocols = targetp.InfoItemPropertySet.InfoStore.ValidHyperLinkProtocols;
                                    if (ValidHyperLinkProtocols != null)
                                    {
                                        // Both the value and the allowed protocols are compared in
                                        // lower case.
                                        string lowerTargetValue = ((string)sValue).ToLower();
                                        Uri uriResult;
                                        bool isValid = false;
                                        Uri.TryCreate(lowerTargetValue, UriKind.RelativeOrAbsolute, out uriResult);
                                        if (uriResult != null)
                                        {
                                            if (uriResult.IsAbsoluteUri)
                                            {
                                                isValid = ValidHyperLinkProtocols.Any(validProtocol => lowerTargetValue.StartsWith(validProtocol));
                                            }
                                            else
                                            {
                                                // Relative path should not be checked and will be allowed.
                                                isValid = lowerTargetValue.StartsWith("/");
                                            }
                                        }
                                        else
                                        {
                                            isValid = ValidHyperLinkProtocols.Any(validProtocol => lowerTargetValue.StartsWith(validProtocol));
                                        }
                                        if (!isValid)
                                        {
                                            sValue = sValue.ToString().Remove(0, sValue.ToString().IndexOf(':') + 1);
                                            sValue = sValue.ToString().TrimStart(StringSplits.Slashes);
                                            sValue = Options.OptionAutoFixHyperLinkDefaultProtocol + sValue;
                                        }
                                    }
                                }

                                /***
                                 * hyperlink url description column, will accept text until 255 char length after which it will accept only url property
                                 * The following code checks if the url discription is exceeding the maximum length allowed, it trims the description to 255 char (max) and then creates the url ( skipping the url description)
                                 */
                                if (Options.OptionAutoFixHyperLinkURLs)
                                {
                                    // Hyperlink values have the form "url, description". When
                                    // there is no ", ", the whole value is treated as the URL.
                                    int urlIndex = sValue.ToString().IndexOf(", ");
                                    if (urlIndex == -1)
                                        urlIndex = sValue.ToString().Length;
                                    // Example: a 20-character URL followed by ", " and a
                                    // 300-character description gives 322 - 20 - 1 = 301, which is
                                    // over 255. The value is cut to 275 characters: the URL, ", "
                                    // and 253 description characters.
                                    if (sValue.ToString().Length - urlIndex - 1 > 255)
                                    {
                                        sValue = sValue.ToString().Remove(urlIndex + 255);
                                        problematicProperties.Add(targetp,
                                                                  string.Format(
                                                                      "The length of Url Description in '{0}' is limited to 255 characters. Value was truncated to fit the length limitation.",
                                                                      targetp.DisplayName));
                                    }
                                    string tmpsValue = sValue.ToString();
                                    string finalURL = tmpsValue.Substring(0, urlIndex);
                                    // Spaces in the URL are encoded and the URL is capped at 255
                                    // characters. The value is rebuilt only when a description is
                                    // present.
                                    finalURL = finalURL.Replace(" ", "%20");
                                    finalURL = finalURL.Length > 255 ? finalURL.Substring(0, 255) : finalURL;
                                    string text = (urlIndex + 2 > tmpsValue.Length) ? "" : tmpsValue.Substring(urlIndex + 2);
                                    if (!string.IsNullOrWhiteSpace(text))
                                        sValue = string.Format("{0}, {1}", finalURL, text);
                                }
                            }
                            if (sourcep.PropertyType == PropertyType.Note && sValue != null)
                            {
                                // Note values that look like links are URL-decoded.
                                if (sValue.ToString().StartsWith("http"))
                                    sValue = System.Net.WebUtility.UrlDecode(sValue.ToString());
                            }
                            SetPropertyValue(targetp, sValue, raiseModifiedEvent);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while converting a value stores null for that target and records
                    // the error message instead of aborting the mapping.
                    Properties.Add(targetp, null);
                    problematicProperties[targetp] = string.Format("The value of {0} was set to null due to the error: {1}", targetp.DisplayName, ex.Message);
                }
            }

            // After mapping, an Author or Editor that is absent from the collection is set to the
            // system account.
            bool authorSet = false;
            bool editorSet = false;
            foreach (var pair in Properties)
            {
                if (pair.Key.Name == Author)
                {
                    authorSet = true;
                }
                if (pair.Key.Name == Editor)
                {
                    editorSet = true;
                }
            }

            // set Author to "SHAREPOINT\System" when the user has been deleted in the Source
            if (!authorSet)
            {
                var author = PropertySet.Properties.FirstOrDefault(x => x.Name == Author);
                if (author != null) Properties.Add(author, SystemAccount);
            }

            // set Editor to "SHAREPOINT\System" when the user has been deleted in the Source
            if (!editorSet)
            {
                var editor = PropertySet.Properties.FirstOrDefault(x => x.Name == Editor);
                if (editor != null) Properties.Add(editor, SystemAccount);
            }

            // Data items always start with Attachments set to false. Attachments are added
            // separately.
            if (IsDataItem)
            {
                if (PropertySet[Attachmentkey] != null)
                    Properties.Add(PropertySet[Attachmentkey], false);
            }

            /* A hidden property used to keep a link to the source item. Old projects may not have this property, in such case it will be null*/
            if (PropertySet[TalnelioSourceUrl] != null)
            {
                // The source URL kept in the hidden property is URL-decoded only when it is longer
                // than 255 characters.
                if (properties["href"]?.ToString().Length > 255)
                    Properties.Add(PropertySet[TalnelioSourceUrl], System.Net.WebUtility.UrlDecode(properties["href"].ToString()));
                else
                    Properties.Add(PropertySet[TalnelioSourceUrl], properties["href"]);
            }
        }

        /// <summary>
        /// Sets a new property set and initializes properties and values.
        /// </summary>
        /// <param name="propertySet">The new PropertySet.</param>
        private void SetPropertySet(InfoItemPropertySet propertySet)
        {
            // Replacing the set discards all current values. Setting the same instance keeps the
            // values and raises no event.
            if (PropertySet == propertySet)
            {
                return;
            }
            PropertySet = propertySet;
            Properties = new InfoItemPropertyCollection(this);
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, PropertySetModifiedIndication));
        }

        /// <summary>
        /// Gets the property value if exist
        /// </summary>
        /// <param name="property">InfoItemProperty we are trying to get</param>
        /// <returns>If the property exist will return it as string, if not return null</returns>
        public virtual string GetPropertyString(InfoItemProperty property)
        {
            object value = Properties[property];

            if (value == null) return null;

            // Arrays are joined with "; ". The cast requires string elements.
            if (value.GetType().IsArray)
                return String.Join("; ", ((Array)value).Cast<string>());

            // DateTime.MinValue is reported as no value.
            if (value is DateTime && ((DateTime)value) == DateTime.MinValue)
                return null;

            return value.ToString();
        }
        /// <summary>
        /// Sets a new value for a given property.
        /// </summary>
        /// <param name="propertyName">Name of the property for which the value must be set.</param>
        /// <param name="value">The value to set.</param>
        /// <exception cref="ArgumentException">If the property with the given name does not exist.</exception>
        public void SetPropertyValue(string propertyName, object value)
        {
            InfoItemProperty property = PropertySet[propertyName];
            if (property == null)
                throw new ArgumentException("property");
            SetPropertyValue(property, value);
        }

        /// <summary> Sets a new value for a given property.
        /// </summary>
        /// <param name="property">The property for which the value must be set.</param>
        /// <param name="value">The value of the property.</param>
        /// <param name="raiseModifiedEvent">True if the Modified event should be raised.</param>
        /// <param name="isValueResolved">Defines if the Value (e.g. user, group) is already resolved to the target unique value (e.g. when reading items from a site).</param>
        /// <exception cref="ArgumentNullException">If the parameter is null.</exception>
        public virtual void SetPropertyValue(InfoItemProperty property, object value, bool raiseModifiedEvent = true, bool isValueResolved = false)
        {
            bool valueInvalid = false;
            string normalizedUserName = "";

            if (property == null)
                throw new ArgumentNullException("property");

            // If the property to set is 'Name'.
            if (property.Name == InfoItemProperty.NamePropertyName)
            {
                SetName((string)value);
                return;
            }

            // If the property to set is 'Url', 'Version' or 'UrlForOpenCommand'.
            if (property.Name == InfoItemProperty.UrlPropertyName ||
                property.Name == InfoItemProperty.VersionPropertyName ||
                property.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
            {
                string attributeName = "url";
                if (property.Name == InfoItemProperty.VersionPropertyName) attributeName = "version";
                else if (property.Name == InfoItemProperty.UrlForOpenCommandPropertyName) attributeName = "url for open command";

                throw new DEUnexpectedException("Attempt to assign value to '" + attributeName + "' property");
            }

            // If the property is a choice property, then check if the value is valid.
            if (property.PropertyType == PropertyType.Choice ||
                property.PropertyType == PropertyType.MultipleChoice ||
                property.PropertyType == PropertyType.OutcomeChoice ||
                property.PropertyType == PropertyType.Lookup ||
                property.PropertyType == PropertyType.LookUpMulti ||
                property.PropertyType == PropertyType.User ||
                property.PropertyType == PropertyType.UserMulti)
            {

                // For choice, lookup and user properties, an empty string or empty array counts as
                // null. A null Author or Editor becomes the system account.
                if (value == null || string.IsNullOrEmpty(value.ToString()) || (value is Array && ((Array)value).Length == 0))
                {
                    value = null;
                }

                if (value == null)
                {
                    if (property.Name == Author || property.Name == Editor)
                    {
                        value = @"SHAREPOINT\System";
                    }
                }

                if (value != null)
                {
                    if (property.PropertyType == PropertyType.User ||
                        property.PropertyType == PropertyType.UserMulti ||
                        property.ListValues != null && property.ListValues.Count > 0)
                    {
                        #region Construct _enumValues

                        Array valueArray;

                        if (value is string)
                        {
                            valueArray = new[] { value };
                        }
                        else if (property.PropertyType == PropertyType.MultipleChoice && value is Array)
                        {
                            valueArray = (Array)value;
                        }
                        else if (property.AllowMultipleValues && value is Array)
                        {
                            valueArray = (Array)value;
                        }
                        else
                        {
                            valueArray = new[] { value };
                        }

                        // Choice values are checked against a copy of the allowed list, so adding
                        // values here never changes the property's own list.
                        List<string> values = property.PropertyType != PropertyType.User &&
                                              property.PropertyType != PropertyType.UserMulti
                                                  ? new List<string>(property.ListValues)
                                                  //Clone EnumValues as we may be adding values to it if the user is active.
                                                  : new List<string>(0); //We may in some cases ignore value and not outright fail because of an invalid my user.

                        foreach (object item in valueArray)
                        {
                            // A value marked as already resolved is accepted without any lookup.
                            bool foundValid = isValueResolved;
                            normalizedUserName = item.ToString();

                            if (property.PropertyType == PropertyType.User || property.PropertyType == PropertyType.UserMulti)
                            {
                                if (foundValid || InfoStore.InfoStoreSecurity.HasUserName(normalizedUserName, this))
                                {
                                    foundValid = true;
                                }
                                else if (InfoStore.InfoStoreSecurity.HasGroupName(normalizedUserName, this) || InfoStore.InfoStoreSecurity.HasGroupInGroupMapping(normalizedUserName, this))
                                {
                                    // When a group is given, the property is switched to accept
                                    // groups. If it cannot be modified, an exception is thrown.
                                    if (property.CanBeModified)
                                    {
                                        foundValid = true;
                                        property.IsUsersOnlyProperty = false;
                                    }
                                    else
                                        throw new InvalidOperationException(
                                            "Property cannot be modified to support groups");
                                }
                                else
                                {
                                    // An unknown user is still accepted when the migration API is
                                    // in use, when the value has no ";#", or when a user can be
                                    // created for it.
                                    if (Options.OptionMigrationApi_IsUsing)
                                    { foundValid = true; }

                                    if (!normalizedUserName.Contains(";#"))
                                        foundValid = true;

                                    if (InfoStore.InfoStoreSecurity.CreateItemUser(this, normalizedUserName) != null)
                                    {
                                        foundValid = true;
                                    }
                                }
                            }
                            else if (property.IsLookupProperty)
                            {
                                // Lookup values are always accepted, and are added to the local
                                // list.
                                if (!values.Contains(item.ToString()))
                                {
                                    values.Add(item.ToString());
                                }
                                foundValid = true;
                            }
                            else
                            {
                                if (values.Contains(item.ToString()))
                                {
                                    foundValid = true;
                                }
                            }
                            if (!foundValid)
                            {
                                if (property.CanAddValues &&
                                    property.PropertyType != PropertyType.User &&
                                    property.PropertyType != PropertyType.UserMulti)
                                {
                                    values.Add(normalizedUserName);
                                }
                                else if (property.PropertyType == PropertyType.User ||
                                         property.PropertyType == PropertyType.UserMulti)
                                {
                                    // While reading, an unresolved user that still exists as an
                                    // entity is registered as a dummy user. For SharePoint Online
                                    // it is also recorded as deleted. Outside reading, the value
                                    // is stored first and the exception below is thrown
                                    // afterwards.
                                    if (this.InfoStore.IsReading)
                                    {
                                        if (InfoStore.InfoStoreSecurity.GetEntityByName(normalizedUserName) != null)
                                        {
                                            /* check if this is a SPS source site , if so add it to this.InfoStore.InfoStoreSecurity.DeletedUsers for later use*/
                                            if (this.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online &&
                                                !this.InfoStore.InfoStoreSecurity.DeletedUsers.Contains(normalizedUserName))
                                                this.InfoStore.InfoStoreSecurity.DeletedUsers.Add(normalizedUserName);
                                            this.InfoStore.InfoStoreSecurity.AddEntity(new ADUser(normalizedUserName,normalizedUserName,normalizedUserName) {IsDummyUser = true});
                                            if (!this.InfoStore.InfoStoreSecurity.DummyUsers.Contains(normalizedUserName))
                                                this.InfoStore.InfoStoreSecurity.DummyUsers.Add(normalizedUserName);
                                        }
                                    }
                                    else
                                    {
                                        valueInvalid = true;
                                    }
                                }
                                else if (!_infoStore.IsReading && !_infoStore.IsLoading)
                                {
                                    // Log a warning.
                                    StringBuilder sb = new StringBuilder();
                                    foreach (string option in values)
                                    {
                                        sb.Append(option);
                                        sb.Append("; ");
                                        // The warning text stops at roughly 300 characters, then
                                        // "..." is appended.
                                        if (sb.Length > 300)
                                        {
                                            sb.Append("...");
                                            break;
                                        }
                                    }
                                    Log.WriteLine(LogLevel.Warning, this,
                                                  "Value '{0}' being assigned to property '{1}' is not one of the following values: \r\n {2}",
                                                  normalizedUserName, property.DisplayName, sb);
                                }
                            }
                        }
                    }
                    #endregion // Construct _enumValues
                }
            }

            // The value is stored even when it is invalid. The filter is then re-evaluated,
            // because it may depend on this property.
            Properties.Set(property, value);

            //setting the filter
            var filter = _infoStore.GetFilter(Parent);
            SetFilter(filter);

            // Modified events are suppressed while the store is reading or loading.
            if (!_infoStore.IsReading && !_infoStore.IsLoading && raiseModifiedEvent)
            {
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, property.Name));
            }

            // Thrown last, so the value, the filter and the event are already applied.
            if (valueInvalid)
            {
                throw new ArgumentOutOfRangeException("value", "Value '" + normalizedUserName + "' is not a known user");
            }
        }

        /// <summary>
        /// Gets an xml source that represents the item.
        /// </summary>
        protected virtual SourceXmlGenerator GetSourceXml()
        {
            return null;
        }

        /// <summary>
        /// Gets the files attached to the item if there are any.
        /// When editing the item the latest Attachments we see are those that are inside the list and not the temp folder for each item.
        /// </summary>
        public FileDetails[] Attachments => _attachments == null
                    ? EmptyArray<FileDetails>.Instance
                    : _attachments.Files;

        /// <summary>
        /// Gets the source XML generator and lets you set it.
        /// </summary>
        public SourceXmlGenerator SourceXml
        {
            get
            {
                // Do not get new SourceXml for items in target infoStore. This is to avoid CAML queries/SOAP requests and faster.
                // The source is generated before the write.
                if (this.InfoStore.Location == InfoStoreLocation.Target)
                {
                    // Do nothing
                }
                else if (_sourceXmlGenerator == null)
                {
                    _sourceXmlGenerator = GetSourceXml();
                }
                if (_sourceXmlGenerator == null && _deploySource != null)
                {
                    _sourceXmlGenerator = _deploySource.SourceXml;
                }
                return _sourceXmlGenerator;
            }
            set
            {
                // Nobody but the migration model cares to do anything with the SourceXml in the target info store.
                // Warning: Do not use this setter for the source item without checking for memory issues.
                if (this.InfoStore.Location != InfoStoreLocation.Target) return;

                // Setting the source xml aggresively might overwrite some settings created at the source. (ex. "InfoPath WSS Enabled" managed property).
                if (_sourceXmlGenerator != null && _sourceXmlGenerator.IsSimilar(value)) return;


                _sourceXmlGenerator = value;
            }
        }

        /// <summary>
        /// Adds a file attached to the item.
        /// </summary>
        /// <param name="file">The FileDetails about the attachment file.</param>
        /// <exception cref="ArgumentNullException">If file is null.</exception>
        public void AddAttachment(FileDetails file)
        {
            if (_attachments == null) _attachments = new FileDetailsCollection();
            _attachments.Add(file);
            RaiseModified();
        }

        /// <summary>
        /// Adds files attached to the item.
        /// </summary>
        /// <param name="files">The FileDetails about the attachment files.</param>
        public void AddAttachments(IEnumerable<FileDetails> files)
        {
            if (_attachments == null) _attachments = new FileDetailsCollection();
            // The modified event is raised only when the count grew.
            int preAddCnt = _attachments.Count;
            _attachments.AddRange(files);
            int postAddCnt = _attachments.Count;
            if (preAddCnt < postAddCnt)
                RaiseModified();
        }

        /// <summary>
        /// Gets the item's parent item if any.
        /// </summary>
        public CompositeInfoItem Parent { get; set; }

        /// <summary>
        /// Gets or sets the item's description.
        /// </summary>
        public virtual string Description
        {
            get
            {
                // Falls back to the name when no description is set. A null value is rejected, and
                // stored values are trimmed.
                if (_description == null) return _name;
                return _description;
            }
            set
            {
                if (value == _description) return;
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _description = value.Trim();
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Description"));
            }
        }

        /// <summary>
        /// Gets the item's info store.
        /// </summary>
        public InfoStore InfoStore => _infoStore;

        /// <summary>
        /// Gets the item's properties.
        /// </summary>
        public InfoItemPropertyCollection Properties { get; private set; }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                SetUrl(value);
            }
        }

        /// <summary>
        /// Gets the URL that can be used to open the item.
        /// </summary>
        public virtual string UrlForOpenCommand => _url;

        /// <summary>
        /// Gets the URL that can be used to open the item from a report.
        /// </summary>
        public virtual string UrlForReports => UrlForOpenCommand;

        /// <summary>
        /// Gets the size in bytes of the item.
        /// </summary>
        public virtual double Size => 0;

        /// <summary>
        /// Gets the item's property set.
        /// </summary>
        public InfoItemPropertySet PropertySet { get; private set; }


        /// <summary>
        /// Gets the info item from which the deployment is done.
        /// </summary>
        public InfoItem SourceItem => this;


        /// <summary> Gets or sets the item's name.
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
        /// Returns the database ident of the item
        /// </summary>
        public int Id
        {
            get { return _dbId; }
            set { SetId(value); }
        }

        /// <summary>
        /// False if item is currently shown, or True if it was supposed to be deleted.
        /// </summary>
        public bool IsDeleted
        {
            get { return _isDeleted; }
            internal set
            {
                if (_isDeleted == value) return;
                _isDeleted = value;
                // The parent is told so it can update its view of deleted children.
                if (Parent != null)
                {
                    Parent.NotifyChildDeletedStateChanged(this);
                }
            }
        }

        /// <summary>
        /// True if the item can be renamed.
        /// </summary>
        public bool CanBeRenamed => _infoStore.CanRenameItem(this);

        /// <summary>
        /// True if the item can be deleted.
        /// </summary>
        public bool CanBeDeleted => _infoStore.CanRemoveItem(this);

        /// <summary> Gets the items which are ancestors of this item.
        /// </summary>
        public IEnumerable<InfoItem> Ancestors
        {
            get
            {
                CompositeInfoItem ancestor = Parent;
                while (ancestor != null)
                {
                    yield return ancestor;
                    ancestor = ancestor.Parent;
                }
            }
        }

        /// <summary>
        /// Gets the count of versions of the actual item.
        /// </summary>
        public int CountVersions => NumVersions;

        /// <summary>
        /// Gets the sites which this site was deployed from.
        /// </summary>
        public InfoItem DeploySource
        {
            get
            {
                return _deploySource;
            }
            set
            {
                // Changing the source unregisters this item from the old source before registering
                // it with the new one, so each source's target list stays consistent.
                if (_deploySource == value)
                {
                    return;
                }
                if (_deploySource != null)
                {
                    _deploySource.UndeployTarget(this);
                }
                _deploySource = value;
                if (_deploySource != null)
                {
                    _deploySource.AddDeployTarget(this);
                }
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DeployTargetsProperty));
            }
        }

        /// <summary> Gets the items which were deployed from this item.
        /// </summary>
        public InfoItemCollection DeployTargets => InfoItemCollection.ReadOnly(_deployTargets);

        /// <summary>
        /// True if any of the versions of the item have any deploy targets.
        /// </summary>
        public bool HasDeployTargetsForAnyVersion => Versions.Any(v => ((v.DeployTargets != null) && (v.DeployTargets.Count > 0)));

        /// <summary>
        /// True if the item is currently being initialized and pending an addition to the container.
        /// </summary>
        public bool Initializing { get; set; }

        /// <summary>
        /// Gets or sets the info item unique id.
        /// </summary>
        /// <value>
        /// The info item unique id.
        /// </value>
        public string InfoItemUniqueId
        {
            get
            {
                // The id is read from a "UniqueId" property on first access and cached. It stays
                // null when there is no such property.
                if (string.IsNullOrEmpty(_infoitemUniqueId))
                {
                    var val = this.Properties.Any(x => x.Key.Name == "UniqueId");
                    if (val)
                    {
                        _infoitemUniqueId = Properties["UniqueId"].ToString();
                    }
                }
                return _infoitemUniqueId;
            }
            set
            {
                _infoitemUniqueId = value;
            }
        }

        /// <summary> Gets or sets the version name.
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                if (value == null)
                    throw new DEUnexpectedException("version");
                if (value == _version)
                {
                    return;
                }
                _version = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Version"));
            }
        }

        /// <summary>
        /// Returns true if the given version is a major version (e.g. 2.0). False if it is a minor version (e.g. 2.1).
        /// </summary>
        public bool IsMajorVersion
        {
            get
            {
                float v = 0;
                // "2.0" gives true and "2.1" gives false. The version string is expected to
                // contain a dot.
                return (float.TryParse(Version.Split('.')[1], out v) && v == 0);
            }
        }

        public bool IsDummyFile { get; set; }

        /// <summary> All of the item's versions.
        /// </summary>
        public IEnumerable<InfoItem> Versions
        {
            get
            {
                InfoItem oldest = OldestVersion;
                while (oldest != null)
                {
                    yield return oldest;
                    oldest = oldest.NextVersion;
                }
            }
        }

        /// <summary> The previous version of this item.
        /// </summary>
        public InfoItem PrevVersion
        {
            get
            {
                return _prevVersion;
            }
            set
            {
                if (value is CompositeInfoItem)
                    throw new DEUnexpectedException("Cannot add a composite as a version of item");
                // Linking checks the version order against the neighbouring version: a previous
                // version must not be newer, and a next version must not be older. Composites can
                // never be versions.
                if (NextVersion != null && Util.CompareVersions(NextVersion.Version, Version) < 0)
                    throw new DEUnexpectedException("version");
                _prevVersion = value;
            }
        }
        /// <summary> The next version of the item.
        /// </summary>
        public InfoItem NextVersion
        {
            get
            {
                return _nextVersion;
            }
            set
            {
                if (value is CompositeInfoItem)
                    throw new DEUnexpectedException("Cannot add a composite as a version of item");
                if (PrevVersion != null && Util.CompareVersions(PrevVersion.Version, Version) > 0)
                    throw new DEUnexpectedException("version");

                _nextVersion = value;
            }
        }


        /// <summary> Gets the oldest version of the item.
        /// </summary>
        public InfoItem OldestVersion
        {
            get
            {
                InfoItem current = this;
                while (current.PrevVersion != null)
                {
                    current = current.PrevVersion;
                }
                return current;
            }
        }

        /// <summary> Gets the newest version of the item.
        /// </summary>
        public InfoItem LastVersion
        {
            get
            {
                InfoItem current = this;
                while (current.NextVersion != null)
                {
                    current = current.NextVersion;
                }
                return current;
            }
        }

        /// <summary> Gets the newest approved version of the item.
        /// </summary>
        public InfoItem LastApprovedVersion => Versions.LastOrDefault(v => v.InfoStore.IsApprovedVersion(v));

        /// <summary>
        /// True if there are no newer versions of the item.
        /// </summary>
        public bool IsLastVersion
        {
            get
            {
                return NextVersion == null;
            }
        }
        /// <summary>
        /// Number of versions which have deploy targets.
        /// </summary>
        public int NumVersionsDeployed => Versions.Count(v => ((v.DeployTargets != null) && (v.DeployTargets.Count > 0)));

        /// <summary> Number of versions the item has.
        /// </summary>
        public int NumVersions => Versions.Count();

        /// <summary> Number of versions which have been approved.
        /// </summary>
        public int NumApprovedVersions
        {
            get
            {
                return Versions.Count(v => _infoStore.IsApprovedVersion(v));
            }
        }

        /// <summary> The highest item in the containing store item's tree.
        /// that has this item's parent (directly or indirectly).
        /// </summary>
        public InfoItem RootItem
        {
            get
            {
                if (Parent == null) return this;
                // The topmost ancestor must be a root composite, otherwise an exception is thrown.
                InfoItem root = Ancestors.Last();
                if (!(root is IRootCompositeInfoItem))
                    throw new DEUnexpectedException("Root item is of an invalid type.");
                return root;
            }
        }

        /// <summary> Sets a filter that computes the IsFiltered property.
        /// </summary>
        public void SetFilter(InfoStoreFilter filter)
        {
            // A null filter means the item is not filtered. A non-empty filter is prepared before
            // the item is checked.
            if (filter == null)
            {
                IsFiltered = false;
                return;
            }
            if (!filter.IsEmpty)
            {
                filter = filter.PrepareFilter();
            }
            IsFiltered = !filter.CheckItem(this);
        }

        /// <summary> True if the item is currently filtered out.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                // Handle the case where the item's parent was removed
                if (Parent == null) return false;

                return _isFiltered;
            }
            private set
            {
                // Handle the case where the item's parent was removed
                if (Parent == null) return;

                if (value != _isFiltered)
                {
                    _isFiltered = value;
                    RaiseInfoItemFilteredStatusChanged(this, new InfoItemFilteredStatusEventArgs(this, value));
                }
            }
        }

        /// <summary>
        /// Changes the item's filtered property only if the item is a composite infoItem.
        /// this function is used to mark not filtered the composite items that are parent to data items that are not filtered
        /// </summary>
        /// <param name="value">The value to update the item with (True/False).</param>
        public void SetFilterForComposite(bool value)
        {
            if (this is CompositeInfoItem)
            {
                this.IsFiltered = value;
            }
        }

        /// <summary>
        /// True if the item is broken (i.e. could not be read properly and is shown for informational purpouses).
        /// </summary>
        public virtual bool IsBroken => false;

        /// <summary>
        /// True if the item is a data item - document, form or list item.
        /// </summary>
        public virtual bool IsDataItem => true;

        public string VersionComments
        {
            get { return _versionComments; }
            set
            {
                if (value == _versionComments)
                {
                    return;
                }
                _versionComments = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "versionComments"));
            }
        }

        /// <summary>
        /// True if the item is using inheritence of access controls.
        /// </summary>
        public bool InheritSecurity
        {
            get
            {
                // Without security information, the item is treated as inheriting and as having an
                // ACL.
                if (_infoStore == null || _infoStore.InfoStoreSecurity == null)
                    return true;

                AccessControlList acl = _infoStore.InfoStoreSecurity[this];
                return acl == null || acl.InheritFromParent;
            }
        }

        /// <summary>
        /// True if the item has an access control list.
        /// </summary>
        public bool HasACL
        {
            get
            {
                if (_infoStore == null || _infoStore.InfoStoreSecurity == null)
                    return true;

                return _infoStore.InfoStoreSecurity[this] != null;
            }
        }

        /// <summary> True if the item is an ancestor to a given item.
        /// </summary>
        public bool IsAncestorOf(InfoItem item)
        {
            return item.Ancestors.Contains(this);
        }
        /// <summary> True if the item is a descendant of a given item.
        /// </summary>
        public bool IsDescendantOf(InfoItem item)
        {
            return item.IsAncestorOf(this);
        }

        public override string ToString()
        {
            return GetType().Name + " " + _url;
        }

        #region IInfoItemMapper Members


        /// <summary> Returns true if the item is an acceptable target of the source item.
        /// </summary>
        public bool AcceptsCopyOfItem(InfoItem item)
        {
            // An item is not accepted into itself, into its descendants, or into its current
            // parent. Items already migrated by the API are never accepted again.
            if (item == this || item.IsAncestorOf(this)
                || this == item.Parent || this.IsMigrationAPIMigratedItem) // if the item is already migrated we should not try migrate it again by the API.
            {
                return false;
            }

            return _infoStore.CanCopyItemIntoItem(item, this);
        }
        #endregion

        #region Auxiliaries

        /// <summary>
        /// Sets a new name.
        /// </summary>
        /// <param name="name">The new name.</param>
        /// <exception cref="ArgumentNullException">If name is null.</exception>
        /// <exception cref="ArgumentException">If name is an empty string.</exception>
        protected virtual void SetName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // Names consisting only of whitespace are rejected. The parent is notified with the
            // old name so it can re-index the child.
            if (name.Trim().Length == 0)
            {
                throw new ArgumentException("Info item name cannot be an empty string.");
            }
            string oldName = _name;
            _name = name;
            Properties.Set(PropertySet[InfoItemProperty.NamePropertyName], _name);
            CalcUrlByName();
            if (Parent != null)
            {
                Parent.NotifyChildNameChanged(this, oldName);
            }
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, InfoItemProperty.NamePropertyName));
        }
        /// <summary>
        /// Updating item url
        /// </summary>
        public void UpdateItemUrl()
        {
            CalcUrlByName();
        }
        /// <summary>
        /// Updating item url and raising modified event
        /// </summary>
        public void UpdateUrlItem()
        {
            CalcUrlByName();
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "64452C44-8646-4241-9A30-50EDD23D0AD8"));//UniqueIdentifier For Url Property, used for url updates to raise modified event
        }
        /// <summary>
        /// Update url item without to raise modified event
        /// </summary>
        public void UpdateUrlWithoutModifyEvent()
        {
            // The flag is cleared only during the recalculation, so URL-modify handling is skipped
            // for this call.
            RaiseUrlModifyCommand = false;
            CalcUrlByName();
            RaiseUrlModifyCommand = true;
        }
        /// <summary>
        /// Sets a new url.
        /// </summary>
        /// <param name="url">The new url.</param>
        /// <exception cref="ArgumentNullException">If url is null.</exception>
        /// <exception cref="ArgumentException">If url is an empty string.</exception>
        protected virtual void SetUrl(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }
            if (url.Trim().Length == 0)
            {
                throw new ArgumentException("Info item url cannot be an empty string.");
            }
            // Trailing whitespace and one trailing separator are removed before the store
            // normalises the URL. The name is then derived from it.
            _url = url.TrimEnd();
            if (_url.EndsWith(this.InfoStore.UrlSeparator.ToString()))
            {
                _url = _url.Substring(0, _url.Length - 1);
            }
            _url = _infoStore.FixUrl(_url);
            CalcNameByUrl();
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Url"));
        }

        protected void SetId(int dbId)
        {
            _dbId = dbId;
        }

        #endregion Auxiliaries

        #region RaisingEvents

        /// <summary>
        /// Indicate that the item has been modified.
        /// </summary>
        public void RaiseModified()
        {
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, (IList<string>)null));
        }

        public void RaiseInfoItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            if (InfoItemModified != null)
            {
                InfoItemModified(sender, e);
            }
        }

        private void RaiseInfoItemFilteredStatusChanged(object sender, InfoItemFilteredStatusEventArgs e)
        {
            if (InfoItemFilterStatusChanged != null)
            {
                InfoItemFilterStatusChanged(sender, e);
            }
        }

        private void RaiseInfoItemDeployed()
        {
            if (InfoItemDeployed != null)
            {
                InfoItemDeployed(this, new InfoItemModifiedEventArgs(this, DeployTargetsProperty));
            }
        }
        #endregion
        /// <summary> Gets or sets a value indicating whether this instance's wheather or not it is a migration API migrated item.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is a migration API migrated item; otherwise, <c>false</c>
        /// </value>
        public bool IsMigrationAPIMigratedItem { get; set; }
        public bool ExecuteDeleteBeforeCommit { get; set; }
        public int ExistingItemID { get; set; }
        public string ParentListGUID { get; set; }
        public string ParentSiteUrl { get; set; }
        public bool IsExistingItem { get; set; }

       /// <summary>
        /// Holds current time zone value to use for DateTime fields only for SPO Intostore
        /// </summary>
        public int SiteTimeZone
        {
            get { return _siteTimeZone;}
           set { _siteTimeZone = value; }
        }

        /// <summary>
        /// Finds the time zone value for this infoitem by querying its ancestors to find a site it belongs to and return time zone value for that siteitem.
        /// </summary>
        /// <returns></returns>
        public int GetSiteTimeZone()
        {
            // Walks up from this item until an item with a non-negative time zone is found. When
            // no such item is found, 0 is returned.
            int iSiteTimeZone = SiteTimeZone;
            InfoItem currentCheckingItem = this;
            while (iSiteTimeZone < 0 && currentCheckingItem != null)
            {
                iSiteTimeZone = currentCheckingItem.SiteTimeZone;
                currentCheckingItem = currentCheckingItem.Parent;
            }
            return iSiteTimeZone < 0 ? 0 : iSiteTimeZone;
        }
    }
}
