/*
 * Copies SharePoint field settings between live SPField objects and SPFieldData records, and
 * caches objects resolved from the IoC container. Both GetIOC overloads share one static
 * dictionary, so the first object resolved for a key is returned on every later call.
 * CreateSPFieldDatasFromSPFields filters a field collection and builds one record per kept field
 * through CreateSPFieldDataFromSPField, while UpdateSPFieldFromSPFieldData writes a record back
 * onto a field. Both directions finish in SetUnknowPropertyValues, which uses reflection to copy
 * the extra properties marked with SPPropertyAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.ComponentModel;

using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.Interop.WinApi;
using System.Reflection;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2007Handler
{
    public static class DataUtils
    {

        /// <summary>
        /// Keyed by the type's full name, or by that name followed by the resolve name; entries are
        /// never removed here, so each resolved object is reused for as long as the class stays
        /// loaded.
        /// </summary>
        private static readonly Dictionary<string, object> objStorage = new Dictionary<string, object>();

        /// <summary>
        /// Returns the cached object for T and name, resolving and storing it only on the first
        /// request for that key.
        /// </summary>
        public static T GetIOC<T>(string name)
        {
            Type type = typeof(T);
            string key = (type == null) ? null : type.ToString();
            // The name is appended with no separator, e.g. type "A.B" with name "C" gives "A.BC";
            // a null name gives just "A.B", the same key the unnamed overload uses, so both calls
            // share one entry.
            key = key + name;

            object res;
            // The cache is locked, so two threads missing on the same key resolve it once.
            lock (objStorage)
            {
                if (!objStorage.TryGetValue(key, out res))
                {
                    res = IoC.Container.Current.Resolve<T>(name);
                    objStorage.Add(key, res);
                }
            }
            return (T)res;
        }
        /// <summary>
        /// Same caching as the named overload, keyed by the type name alone.
        /// </summary>
        public static T GetIOC<T>()
        {
            var key = typeof(T).ToString();
            object res;
            lock (objStorage)
            {
                if (!objStorage.TryGetValue(key, out res))
                {
                    // If Resolve throws, Add is never reached, so nothing is cached and the next
                    // call tries again.
                    res = IoC.Container.Current.Resolve<T>();
                    objStorage.Add(key, res);
                }
            }
            return (T)res;
        }
        /// <summary>
        /// Writes the record's values onto a live field; nothing here calls Update on the field, so
        /// saving the change is left to the caller.
        /// </summary>
        public static void UpdateSPFieldFromSPFieldData(Microsoft.SharePoint.SPField field, SPFieldData fieldData)
        {
            field.AggregationFunction = fieldData.AggregationFunction;
            field.AllowDeletion = fieldData.AllowDeletion;
            field.DefaultFormula = fieldData.DefaultFormula;
            field.DefaultValue = fieldData.DefaultValue;
            field.Description = fieldData.Description;
            field.Direction = fieldData.Direction;
            field.DisplaySize = fieldData.DisplaySize;
            field.Group = fieldData.Group;
            // Hidden changes only when it differs and the field allows toggling; otherwise the
            // record's value is ignored without error.
            if (field.Hidden != fieldData.Hidden)
            {
                if (field.CanToggleHidden)
                    field.Hidden = fieldData.Hidden;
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
            // A null or empty StaticName in the record keeps the field's current one.
            if (!string.IsNullOrEmpty(fieldData.StaticName))
                field.StaticName = fieldData.StaticName;
            field.Title = fieldData.Title;
            // SchemaXml and Type share one try, so a failing schema assignment also skips the Type
            // change, and any error is discarded. Type is parsed from the enum member name, e.g.
            // "Text" becomes SPFieldType.Text.
            try
            {
                field.SchemaXml = fieldData.SchemaXml;
                field.Type = (Microsoft.SharePoint.SPFieldType)Enum.Parse(typeof(Microsoft.SharePoint.SPFieldType), fieldData.Type);
            }
            catch { }
            field.XPath = fieldData.XPath;
            // The default mode lists marked properties on the record and writes their values to
            // same-named properties on the field.
            SetUnknowPropertyValues(fieldData, field);
        }
        public static List<SPFieldData> CreateSPFieldDatasFromSPFields(Microsoft.SharePoint.SPFieldCollection fields)
        {
            // Count is only the starting capacity; skipped or failing fields make the result
            // shorter.
            var res = new List<SPFieldData>(fields.Count);
            foreach (Microsoft.SharePoint.SPField f in fields)
                try
                {
                    // A read-only field is kept only when its TypeAsString is "Invalid" and its
                    // group is not the built-in hidden group; writable fields are always
                    // attempted.
                    if (f.ReadOnlyField)
                    {
                        if (string.Compare(f.TypeAsString, Microsoft.SharePoint.SPFieldType.Invalid.ToString()) != 0)
                            continue;
                        if (string.Compare(f.Group, SPBuiltInFieldGroup.Hidden) == 0)
                            continue;
                    }
                    res.Add(CreateSPFieldDataFromSPField(f));
                }
                catch (Exception ex)
                {
                    // A field that throws is logged by internal name and left out, and the loop
                    // goes on with the next field.
                    if (f != null && !string.IsNullOrEmpty(f.InternalName))
                        LogHelper.LogInfo("Failed field: {0}\r\n{1}", new object[] { f.InternalName, ex });
                }
            return res;
        }
        /// <summary>
        /// Builds a snapshot record of the field; FieldValueType and PreviewValueTyped are stored
        /// as strings, empty when null.
        /// </summary>
        public static SPFieldData CreateSPFieldDataFromSPField(Microsoft.SharePoint.SPField field)
        {
            SPFieldData res = new SPFieldData
            {
                AggregationFunction = field.AggregationFunction
                ,
                AllowDeletion = field.AllowDeletion
                ,
                AuthoringInfo = field.AuthoringInfo
                ,
                CanToggleHidden = field.CanToggleHidden
                ,
                DefaultFormula = field.DefaultFormula
                ,
                DefaultValue = field.DefaultValue
                ,
                Description = field.Description
                ,
                Direction = field.Direction
                ,
                DisplaySize = field.DisplaySize
                ,
                FieldValueType = field.FieldValueType != null ? field.FieldValueType.ToString() : string.Empty
                ,
                Filterable = field.Filterable
                ,
                FilterableNoRecurrence = field.FilterableNoRecurrence
                ,
                FromBaseType = field.FromBaseType
                ,
                Group = field.Group
                ,
                Hidden = field.Hidden
                ,
                Id = field.Id
                ,
                IMEMode = field.IMEMode
                ,
                Indexed = field.Indexed
                ,
                InternalName = field.InternalName
                ,
                JumpToField = field.JumpToField
                ,
                NoCrawl = field.NoCrawl
                ,
                PIAttribute = field.PIAttribute
                ,
                PITarget = field.PITarget
                ,
                PreviewValueTyped = field.PreviewValueTyped != null ? field.PreviewValueTyped.ToString() : string.Empty
                ,
                PrimaryPIAttribute = field.PrimaryPIAttribute
                ,
                PrimaryPITarget = field.PrimaryPITarget
                ,
                PushChangesToLists = field.PushChangesToLists
                ,
                ReadOnlyField = field.ReadOnlyField
                ,
                RelatedField = field.RelatedField
                ,
                Reorderable = field.Reorderable
                ,
                Required = field.Required
                ,
                SchemaXml = field.SchemaXml
                ,
                Scope = field.Scope
                ,
                Sealed = field.Sealed
                ,
                ShowInVersionHistory = field.ShowInVersionHistory
                ,
                Sortable = field.Sortable
                ,
                SourceId = field.SourceId
                ,
                StaticName = field.StaticName
                ,
                Title = field.Title
                ,
                TranslationXml = field.TranslationXml
                ,
                Type = field.Type.ToString()
                ,
                TypeAsString = field.TypeAsString
                ,
                TypeDisplayName = field.TypeDisplayName
                ,
                TypeShortDescription = field.TypeShortDescription
                ,
                UsedInWebContentTypes = field.UsedInWebContentTypes
                ,
                Version = field.Version
                ,
                XPath = field.XPath
            };
            // Passing false takes the marked properties from the record's own type and reads their
            // values from the field by name.
            SetUnknowPropertyValues(field, res, false);
            return res;
        }
        private static void SetUnknowPropertyValues(object src, object dst, bool byTypeOrName = true)
        {
            // Properties are listed from src when byTypeOrName is true and from dst when it is
            // false; the matching member on the other object is found by name, and values are
            // always read from src and written to dst. The field-to-record copy passes false so
            // the SPPropertyAttribute marks on the record's properties choose what is read from
            // the server field.
            var srcProps = TypeDescriptor.GetProperties(byTypeOrName ? src : dst);

            var destType = byTypeOrName ? dst.GetType() : src.GetType();
            // Each property has its own try, so one failing property does not stop the rest from
            // being copied.
            foreach (PropertyDescriptor srcProp in srcProps)
                try
                {
                    // Properties without SPPropertyAttribute take no part in the copy.
                    SPPropertyAttribute attr = srcProp.Attributes[typeof(SPPropertyAttribute)] as SPPropertyAttribute;
                    if (attr == null)
                        continue;

                    var name = attr.Name;
                    if (string.IsNullOrEmpty(name))
                        name = srcProp.Name;

                    // Lookup is by the attribute's Name, falling back to the descriptor's own
                    // name, so a marked property can map to a differently named member on the
                    // other object.
                    PropertyInfo destProperty = destType.GetProperty(name);
                    if (destProperty == null)
                    {
                        // The second lookup also accepts non-public instance properties; if
                        // neither lookup finds one, the property is skipped.
                        destProperty = destType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public
                            | BindingFlags.NonPublic | BindingFlags.GetProperty);
                        if (destProperty == null)
                        {
                            continue;
                        }
                    }
                    // In the false mode srcProp belongs to the destination's type, so the value
                    // has to be read through destProperty, which was looked up on src's type.
                    object destValue = byTypeOrName ? srcProp.GetValue(src) : destProperty.GetValue(src, null);
                    // Null values are skipped, so a null never overwrites what the destination
                    // already holds.
                    if (destValue != null)
                    {
                        // Equal types are copied as they are; otherwise the value is copied only
                        // when the receiving side is a string, using ToString, e.g. a Guid becomes
                        // its text form. Any other type mismatch is dropped.
                        if (srcProp.PropertyType == destProperty.PropertyType)
                        {
                            if (byTypeOrName)
                                destProperty.SetValue(dst, destValue, null);
                            else
                                srcProp.SetValue(dst, destValue);
                        }
                        else if ((byTypeOrName ? destProperty.PropertyType : srcProp.PropertyType) == typeof(string))
                        {
                            if (byTypeOrName)
                                destProperty.SetValue(dst, destValue.ToString(), null);
                            else
                                srcProp.SetValue(dst, destValue.ToString());
                        }
                    }
                }
                catch { }
        }
    }
}
