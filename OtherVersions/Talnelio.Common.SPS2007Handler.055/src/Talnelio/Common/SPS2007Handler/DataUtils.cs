/*
 * Resolves objects from the IoC container through a process-wide cache, and copies SharePoint
 * field settings between a live SPField and the SPFieldData data object in both directions.
 * Reading goes through CreateSPFieldDatasFromSPFields, which filters the collection and converts
 * each field with CreateSPFieldDataFromSPField. Writing goes through UpdateSPFieldFromSPFieldData.
 * Both directions end with UpdateMembers, which copies further properties tagged with
 * SPPropertyAttribute by reflection and uses SetMappedValue to pick the side to write. Both GetIOC
 * overloads share one cache dictionary, locked on itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Microsoft.SharePoint.Administration;
using System.ComponentModel;
using System.Reflection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Talnelio.Common.IoC;
using SPItem = Microsoft.SharePoint.SPListItem;


namespace Talnelio.Common.SPS2007Handler
{
    public static class DataUtils
    {
        /// <summary>
        /// Keys are the type name, optionally followed by a name. Only GetIOC adds entries and
        /// nothing removes them, so each resolved object is reused for the rest of the process.
        /// </summary>
        private static readonly Dictionary<string, object> _objectCache = new Dictionary<string, object>();

        public static T GetIOC<T>(string name)
        {
            // typeof(T) is never null, so the key is always the type name followed directly by the
            // name, with no separator. A null or empty name therefore gives the same key as the
            // parameterless overload, and both share one cached instance.
            string key = typeof(T) != null ? typeof(T).ToString() + name : name;
            object o;
            // Resolving inside the lock means concurrent first calls resolve only once. Without
            // it, a second thread's Add would throw on the duplicate key.
            lock (_objectCache)
            {
                if (_objectCache.TryGetValue(key, out o))
                {
                    return (T)o;
                }
                // Whatever Resolve returns is cached, null included. If it throws, nothing is
                // cached and the exception leaves the lock.
                o = Container.Current.Resolve<T>(name);
                _objectCache.Add(key, o);
                return (T)o;
            }


        }

        public static T GetIOC<T>()
        {
            string key = typeof(T).ToString();
            object o;
            lock (_objectCache)
            {
                if (_objectCache.TryGetValue(key, out o))
                {
                    return (T)o;
                }
                // Cached under the bare type name, so a later GetIOC<T>("") returns this same
                // object.
                o = Container.Current.Resolve<T>();
                _objectCache.Add(key, o);
                return (T)o;
            }


        }
       
      
        /// <summary>
        /// Writes the data values onto the given field object. No Update() call is made here, so
        /// persisting the changes is left to the caller.
        /// </summary>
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
            // Hidden is assigned only when the field allows toggling and the value really changes.
            // Otherwise the field's current setting is kept.
            if (field.CanToggleHidden)
            {
                if (field.Hidden != fieldData.Hidden)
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
            // An empty or null StaticName in the data keeps the field's existing static name.
            if (!String.IsNullOrEmpty(fieldData.StaticName))
            {
                field.StaticName = fieldData.StaticName;

            }
            field.Title = fieldData.Title;
            // SchemaXml and Type share one try block. If the SchemaXml assignment throws, Type is
            // not set either. A Type string that Enum.Parse rejects is silently ignored, and the
            // assignments made before this block stay in place.
            try
            {
                field.SchemaXml = fieldData.SchemaXml;
                field.Type = (SPFieldType)Enum.Parse(typeof(SPFieldType), fieldData.Type);
            }
            catch { }
            field.XPath = fieldData.XPath;
            // true marks fieldData as the source, so attribute-tagged data properties are written
            // onto the SharePoint field.
            UpdateMembers(fieldData, field, true);


        }

      

        /// <summary>
        /// Returns one data object per field that passes the filter and converts without error.
        /// Failures are logged and skipped, so the list can be shorter than the collection.
        /// </summary>
        public static List<SPFieldData> CreateSPFieldDatasFromSPFields(SPFieldCollection fields)
        {
            List<SPFieldData> fieldDatas = new List<SPFieldData>(fields.Count);
            foreach (SPField field in fields)
            {

                try
                {
                    if (field.ReadOnlyField)
                    {
                        // A read-only field is skipped if its group equals resolved string 10340,
                        // or if its TypeAsString is anything other than "OutcomeChoice". So a
                        // read-only field survives only as an OutcomeChoice outside that group.
                        // The comparison is case-sensitive.
                        if (String.Compare(field.Group, StringResolver.GetString(10340)) == 0 || String.Compare(field.TypeAsString, "OutcomeChoice") != 0)
                            continue;
                    }

                    SPFieldData fieldData = CreateSPFieldDataFromSPField(field);
                    fieldDatas.Add(fieldData);
                }
                catch (Exception ex)
                {
                    // The failure is logged only when the field has an internal name. Otherwise it
                    // is dropped without a trace.
                    if (field != null)
                        if (!String.IsNullOrEmpty(field.InternalName))
                            LogHelper.WriteInfoLog("Could Not Create Field data for Field: {0} ({1})", new object[] { field.InternalName, ex });

                }
            }

            return fieldDatas;

        }
        
        /// <summary>
        /// Builds a detached snapshot of the field. FieldValueType and PreviewValueTyped are stored
        /// as strings, and as an empty string when null.
        /// </summary>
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
                DisplaySize = field.DisplaySize
            };

            if (field.FieldValueType != null)
                fieldData.FieldValueType = field.FieldValueType.ToString();
            else
                fieldData.FieldValueType = String.Empty;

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

            if (field.PreviewValueTyped != null)
                fieldData.PreviewValueTyped = field.PreviewValueTyped.ToString();
            else
                fieldData.PreviewValueTyped = String.Empty;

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
            // Stored as the enum name, for example "Text", which UpdateSPFieldFromSPFieldData
            // turns back into the enum with Enum.Parse.
            fieldData.Type = field.Type.ToString();
            fieldData.TypeAsString = field.TypeAsString;
            fieldData.TypeDisplayName = field.TypeDisplayName;
            fieldData.TypeShortDescription = field.TypeShortDescription;
            
            fieldData.UsedInWebContentTypes = field.UsedInWebContentTypes;
            fieldData.Version = field.Version;
            fieldData.XPath = field.XPath;
            // false marks the SharePoint field as the source, so fieldData receives the extra
            // tagged values.
            UpdateMembers(field, fieldData, false);
            return fieldData;

        }

        /// <summary>
        /// Copies every property marked with SPPropertyAttribute. Descriptors always come from the
        /// data-object side, and the attribute gives the matching property name looked up on the
        /// SharePoint object's type (the destination when sourceIsSPFieldData, else the source).
        /// </summary>
        private static void UpdateMembers(object source, object destination, bool sourceIsSPFieldData)
        {
            PropertyDescriptorCollection props;
            if (sourceIsSPFieldData)
                props = TypeDescriptor.GetProperties(source);
            else
                props = TypeDescriptor.GetProperties(destination);
            Type type = sourceIsSPFieldData ? destination.GetType() : source.GetType();
            foreach (PropertyDescriptor prop in props)
            {
                // Any exception for a single property, such as an ambiguous name or a property
                // without a setter, is swallowed and the loop moves on to the next descriptor.
                try
                {
                    SPPropertyAttribute spAttribute = prop.Attributes[typeof(SPPropertyAttribute)] as SPPropertyAttribute;
                    if (spAttribute == null)
                        continue;
                    
                    // When the attribute gives no name, the data property's own name is looked up
                    // on the SharePoint type.
                    string mappedPropertyName = spAttribute.Name;
                    if (String.IsNullOrEmpty(mappedPropertyName))
                    {
                        mappedPropertyName = prop.Name;

                    }
                    PropertyInfo propInfo = type.GetProperty(mappedPropertyName);

                    if (propInfo == null)
                    {
                        // The second lookup also admits non-public instance properties. If neither
                        // lookup finds a match, the descriptor is skipped.
                        propInfo = type.GetProperty(mappedPropertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                        if (propInfo == null)
                            continue;
                    }
                    // The value is read from whichever side is the source: through the descriptor
                    // when the data object is the source, through reflection otherwise.
                    object propValue = sourceIsSPFieldData ? prop.GetValue(source) : propInfo.GetValue(source, null);
                    Type destinationType = sourceIsSPFieldData ? propInfo.PropertyType : prop.PropertyType;
                    // Null values are never written, so a null source leaves the destination's
                    // current value unchanged.
                    if (propValue != null)
                    {
                        // Matching types are copied as they are. When the types differ, the value
                        // is copied only if the destination is a string, using ToString; for
                        // example an int 5 becomes "5". Every other mismatch is skipped, so a
                        // string on the data side never flows back into a non-string SharePoint
                        // property.
                        if (prop.PropertyType != propInfo.PropertyType)
                        {
                            if (destinationType == typeof(string))
                            {
                                SetMappedValue(prop, propInfo, destination, propValue.ToString(), sourceIsSPFieldData);
                            }


                        }
                        else
                        {
                            SetMappedValue(prop, propInfo, destination, propValue, sourceIsSPFieldData);
                        }
                    }

                }
                catch { }


            }



        }

        /// <summary>
        /// Writes through the reflected PropertyInfo when the SharePoint object is the destination,
        /// and through the descriptor when the data object is. Errors from either setter reach the
        /// catch in UpdateMembers.
        /// </summary>
        private static void SetMappedValue(PropertyDescriptor prop, PropertyInfo propInfo, object destination, object value, bool sourceIsSPFieldData)
        {
            if (sourceIsSPFieldData)
                propInfo.SetValue(destination, value, null);
            else
                prop.SetValue(destination, value);
        }

    }

   
}
