using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.ComponentModel;
using Microsoft.SharePoint.Publishing;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Contains utility methods that are commonly used by handler.
    /// </summary>
    public static class DataUtils
    {
        #region Get IOC

        /// <summary>
        /// A dictionary holding references to already allocated IOC objects (so we won't get IOC every time). 
        /// </summary>
        private static readonly Dictionary<string, object> iocDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Resolves a named object of the given type from the IOC container, caching it for later calls.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <param name="name">The object's name</param>
        /// <returns></returns>
        public static T GetIOC<T>(string name)
        {
            // The key is the type name + given key name
            string typeFullNameKey = typeof(T) != null ? typeof(T).ToString() : string.Empty;
            // The type name and the given name are joined without a separator, so distinct pairs
            // that concatenate to the same text share one cache entry.
            string dictionaryKey = typeFullNameKey + name;
            object instance = null;
            // The dictionary is locked, so concurrent first calls for the same key resolve once.
            lock (iocDictionary)
            {
                if (iocDictionary.TryGetValue(dictionaryKey, out instance) == false)
                {
                    // Get object from IOC
                    instance = IoC.Container.Current.Resolve<T>(name);

                    // Add the object to the dictionary
                    iocDictionary.Add(dictionaryKey, instance);
                }
            }

            // The cached object is handed back on every later call, so each key resolves to a
            // single shared instance.
            return (T)instance;
        }

        /// <summary>
        /// Resolves an object of the given type from the IOC container, caching it for later calls.
        /// </summary>
        /// <typeparam name="T">The object type</typeparam>
        /// <returns></returns>
        public static T GetIOC<T>()
        {
            // The key is the type name
            string dictionaryKey = typeof(T).ToString();
            object instance = null;
            // This key is the type name alone, so an unnamed resolution shares a cache slot with a
            // named one whose name is empty.
            lock (iocDictionary)
            {
                if (iocDictionary.TryGetValue(dictionaryKey, out instance) == false)
                {
                    // Get object from IOC
                    instance = IoC.Container.Current.Resolve<T>();

                    // Add the object to the dictionary
                    iocDictionary.Add(dictionaryKey, instance);
                }
            }

            // A cast failure here means the cached entry was stored under this key for a different
            // type.
            return (T)instance;
        }
        #endregion


        #region SPField
        #region SPFieldData
        /// <summary>
        /// Creates {@link SPField} from {@link SPFieldData}.
        /// </summary>
        /// <param name="field">SPField.</param>
        /// <param name="fieldData">SPFieldData.</param>
        /// <remarks>The recipient {@link SPField} will probably be altered.</remarks>
        public static void UpdateSPFieldFromSPFieldData(SPField field, SPFieldData fieldData)
        {
            field.AggregationFunction = fieldData.AggregationFunction;
            field.AllowDeletion = fieldData.AllowDeletion;
            field.DefaultFormula = fieldData.DefaultFormula;
            field.DefaultValue = fieldData.DefaultValue;
            field.Description = fieldData.Description;
            field.Direction = fieldData.Direction;
            field.DisplaySize = fieldData.DisplaySize;
            field.Group = fieldData.Group;
            // Hidden is touched only when it differs, and then only if the field allows toggling
            // it; otherwise the current value stays.
            if (field.Hidden != fieldData.Hidden)
            {
                // Hidden can only be changed on fields that allow toggling it
                if (field.CanToggleHidden)
                {
                    field.Hidden = fieldData.Hidden;
                }
            }

            field.IMEMode = fieldData.IMEMode;
            field.Indexed = fieldData.Indexed;
            field.JumpToField = fieldData.JumpToField;
            field.NoCrawl = fieldData.NoCrawl;
            field.PIAttribute = fieldData.PIAttribute;
            field.PITarget = fieldData.PITarget;
            field.PrimaryPIAttribute = fieldData.PrimaryPIAttribute;
            field.PrimaryPITarget = fieldData.PrimaryPITarget;
            field.PushChangesToLists = fieldData.PushChangesToLists;
            field.ReadOnlyField = fieldData.ReadOnlyField;
            field.RelatedField = fieldData.RelatedField;
            field.Required = fieldData.Required;
            field.ShowInVersionHistory = fieldData.ShowInVersionHistory;
            // An empty StaticName in the record keeps the field's current static name instead of
            // clearing it.
            if (string.IsNullOrEmpty(fieldData.StaticName) == false)
            {
                field.StaticName = fieldData.StaticName;
            }
            field.Title = fieldData.Title;
            try
            {
                // SchemaXml is assigned before Type; if the schema is rejected the Type assignment
                // is skipped as well, and the remaining properties are still applied.
                field.SchemaXml = fieldData.SchemaXml;
                // Type is stored in the record as the enum name, so it is parsed back by name
                // here; an unknown name throws and is swallowed by the catch below.
                field.Type = (SPFieldType)Enum.Parse(typeof(SPFieldType), fieldData.Type);
            }
            catch { } // Typically "Failed to create field from schema. The field schema is inconsistent with the existing field."
            field.XPath = fieldData.XPath;

            // Set all remaining properties
            SetProperties(fieldData, field, true);
        }

        /// <summary>
        /// Creates a list of {@link SPFieldData} from a list of {@link SPField}s.
        /// </summary>
        /// <param name="fields">Fields (site columns).</param>
        /// <returns></returns>
        public static List<SPFieldData> CreateSPFieldDatasFromSPFields(SPFieldCollection fields)
        {
            // The capacity is only a sizing hint; skipped fields leave it partly unused.
            List<SPFieldData> fieldDatas = new List<SPFieldData>(fields.Count);
            foreach (SPField field in fields)
            {
                // A field that cannot be read is logged and skipped, so the returned list may have
                // fewer entries than the collection.
                try
                {
                    // Read-only fields are skipped unless they are lookups whose group is not
                    // "_Hidden"; both comparisons are case-sensitive.
                    if (field.ReadOnlyField)
                    {
                        // Read-only fields are taken only when they are lookups outside the hidden group
                        if (String.Compare(field.TypeAsString, "Lookup") != 0
                            || String.Compare(field.Group, "_Hidden") == 0)
                        {
                            continue;
                        }
                    }

                    SPFieldData fieldData = CreateSPFieldDataFromSPField(field);
                    fieldDatas.Add(fieldData);
                }
                catch (Exception ex)
                {
                    if (field != null)
                    {
                        // Nothing is logged for a field without an internal name; it is dropped
                        // silently.
                        if (string.IsNullOrEmpty(field.InternalName) == false)
                        {
                            LogHelper.LogMessage("Can't get values of field {0} Check user permissions. Exception message {1}", new object[] { field.InternalName, ex });
                        }
                    }
                }
            }

            return fieldDatas;
        }

        /// <summary>
        /// Creates {@link SPFieldData} from {@link SPField}.
        /// </summary>
        /// <param name="field">SPField.</param>
        /// <returns></returns>
        public static SPFieldData CreateSPFieldDataFromSPField(SPField field)
        {
            SPFieldData fieldData = new SPFieldData
            {
                AggregationFunction = field.AggregationFunction,
                AllowDeletion = field.AllowDeletion,
                AuthoringInfo = field.AuthoringInfo,
                CanToggleHidden = field.CanToggleHidden,
                DefaultFormula = field.DefaultFormula,
                DefaultValue = field.DefaultValue,
                Description = field.Description,
                Direction = field.Direction,
                DisplaySize = field.DisplaySize,
            };
                        
            // FieldValueType and PreviewValueTyped may be null, so they are stored as their
            // ToString text or an empty string.
            fieldData.FieldValueType = field.FieldValueType != null ? field.FieldValueType.ToString() : string.Empty;
            fieldData.Filterable = field.Filterable;
            fieldData.FilterableNoRecurrence = field.FilterableNoRecurrence;
            fieldData.FromBaseType = field.FromBaseType;
            fieldData.Group = field.Group;
            fieldData.Hidden = field.Hidden;
            fieldData.Id = field.Id;
            fieldData.IMEMode = field.IMEMode;
            fieldData.Indexed = field.Indexed;
            fieldData.InternalName = field.InternalName;
            fieldData.JumpToField = field.JumpToField;
            fieldData.NoCrawl = field.NoCrawl;
            fieldData.PIAttribute = field.PIAttribute;
            fieldData.PITarget = field.PITarget;
            fieldData.PreviewValueTyped = field.PreviewValueTyped != null ? field.PreviewValueTyped.ToString() : string.Empty;
            fieldData.PrimaryPIAttribute = field.PrimaryPIAttribute;
            fieldData.PrimaryPITarget = field.PrimaryPITarget;
            fieldData.PushChangesToLists = field.PushChangesToLists;
            fieldData.ReadOnlyField = field.ReadOnlyField;
            fieldData.RelatedField = field.RelatedField;
            fieldData.Reorderable = field.Reorderable;
            fieldData.Required = field.Required;
            fieldData.SchemaXml = field.SchemaXml;
            fieldData.Scope = field.Scope;
            fieldData.Sealed = field.Sealed;
            fieldData.ShowInVersionHistory = field.ShowInVersionHistory;
            fieldData.Sortable = field.Sortable;
            fieldData.SourceId = field.SourceId;
            fieldData.StaticName = field.StaticName;
            fieldData.Title = field.Title;
            fieldData.TranslationXml = field.TranslationXml;
            // Type is stored as its enum name so that it can be parsed back when the field is
            // updated from this record.
            fieldData.Type = field.Type.ToString();
            fieldData.TypeAsString = field.TypeAsString;
            fieldData.TypeDisplayName = field.TypeDisplayName;
            fieldData.TypeShortDescription = field.TypeShortDescription;
            fieldData.UsedInWebContentTypes = field.UsedInWebContentTypes;
            fieldData.Version = field.Version;
            fieldData.XPath = field.XPath;

            // Set all remaining properties
            SetProperties(field, fieldData, false);

            // All set
            return fieldData;
        }

        /// <summary>
        /// Copies all properties marked with {@link SPPropertyAttribute} from one object to another.
        /// </summary>
        /// <param name="source">The source object, from which the copy should take place.</param>
        /// <param name="destination">The destination object, to whom the copy will be applied.</param>
        /// <param name="isSettingDestination">Whether the marked properties are read from the source (true) or from the destination (false).</param>
        private static void SetProperties(object source, object destination, bool isSettingDestination)
        {
            // With isSettingDestination true the marked properties are read from the source record
            // (field data into the field); with false they are read from the destination record
            // (field into field data). Either way the value is read from source.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(isSettingDestination ? source : destination);
            Type type = (isSettingDestination ? destination : source).GetType();

            foreach (PropertyDescriptor propertyDescriptor in properties)
            {
                // A failure on one property is ignored so that the remaining properties are still
                // copied.
                try
                {
                    // Make sure we can set this property using the Acceptable Property Attribute
                    SPPropertyAttribute spPropertyAttribute = propertyDescriptor.Attributes[typeof(SPPropertyAttribute)] as SPPropertyAttribute;
                    // Only properties carrying SPPropertyAttribute take part; all others are left
                    // untouched.
                    if (spPropertyAttribute == null)
                    {
                        continue;
                    }

                    // Look for the name
                    string name = spPropertyAttribute.Name;
                    // An attribute with no name maps to the property of the same name on the other
                    // object.
                    if (string.IsNullOrEmpty(name))
                    {
                        name = propertyDescriptor.Name;
                    }

                    // Find the property
                    PropertyInfo info = type.GetProperty(name);
                    if (info == null)
                    {
                        // The public-only lookup failed, so the search is widened to non-public
                        // instance properties of the SharePoint object's type.
                        info = type.GetProperty(name,
                            BindingFlags.Public // Allow sourcing public properties
                            | BindingFlags.NonPublic // Allow sourcing non public properties (such as HomePageUrl)
                            | BindingFlags.Instance
                            | BindingFlags.GetProperty);

                        // Check again if the property is still not available
                        if (info == null)
                        {
                            continue;
                        }
                    }

                    // Get the value of the property
                    object value = isSettingDestination ? propertyDescriptor.GetValue(source) : info.GetValue(source, null);

                    // Set the value
                    if (value != null)
                    {
                        // When the record property and the live property differ in type, the value
                        // is copied only if the destination side is a string, using ToString; any
                        // other mismatch is skipped.
                        if (propertyDescriptor.PropertyType != info.PropertyType)
                        {
                            // The .NET framework doesn't allow converting a ValueType to string automatically.
                            // Such types must be manually converted (like the URL types, like SPDraftVersionVisibility, etc.)
                            if (isSettingDestination && info.PropertyType == typeof(string))
                            {
                                info.SetValue(destination, value.ToString(), null);
                            }
                            else if (!isSettingDestination && propertyDescriptor.PropertyType == typeof(string))
                            {
                                propertyDescriptor.SetValue(destination, value.ToString());
                            }
                        }
                        else if (isSettingDestination)
                        {
                            info.SetValue(destination, value, null);
                        }
                        else
                        {
                            propertyDescriptor.SetValue(destination, value);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }
        #endregion
        #endregion
    }
}
