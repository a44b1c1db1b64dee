/*
 * Converts SharePoint SPField objects to and from SPFieldData contracts, and keeps a cache of
 * objects resolved from the IoC container. Both GetIOC overloads resolve through Container.Current
 * the first time a key is seen and return the stored instance after that.
 * CreateSPFieldDatasFromSPFields filters a field collection and hands each kept field to
 * CreateSPFieldDataFromSPField, which fills the contract and then calls Copy with direct false to
 * pull the SPPropertyAttribute-tagged values from the field. UpdateSPFieldFromSPFieldData writes
 * the other way and ends with Copy in direct mode. Failures on single fields or properties are
 * swallowed or logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using Talnelio.Common.IoC;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Handles all utils transformations for SPS2007 DataContracts(DC)
    /// </summary>
    public static class DataUtils
    {
        /// <summary>
        /// Gets the <typeparamref name="T"/>late bound instance from IoC
        /// </summary>
        /// <param name="name">Type name in IoC</param>
        /// <returns>the <typeparamref name="T"/> typed result</returns>
        public static T GetIOC<T>(string name)
        {
            // The cache key is the type's full name followed by the name, so resolving with T of
            // "A.IRepo" and name "x" stores the result under "A.IReposx".
            string id = (typeof(T) == null ? null : typeof(T).ToString()) + name;
            object o;
            // Resolve runs inside the lock, so two threads asking for the same key cannot both
            // resolve and add it; other callers wait until it finishes.
            lock (_ioc)
            {
                if (_ioc.TryGetValue(id, out o) == false)
                {
                    // The first resolved instance is kept for the life of the static cache, so
                    // every later call with this key gets that same object whatever lifetime the
                    // container would give it.
                    o = Container.Current.Resolve<T>(name);
                    _ioc.Add(id, o);
                }
            }
            return (T)o;
        }

        /// <summary>
        /// Gets the <typeparamref name="T"/>late bound instance from IoC
        /// </summary>
        /// <returns>the typed result</returns>
        public static T GetIOC<T>()
        {
            // Without a name the key is just the type's full name, and the parameterless Resolve
            // is used.
            string id = typeof(T).ToString();
            object o;
            lock (_ioc)
            {
                if (_ioc.TryGetValue(id, out o) == false)
                {
                    o = Container.Current.Resolve<T>();
                    _ioc.Add(id, o);
                }
            }
            return (T)o;
        }

        /// <summary>
        /// Shared by both GetIOC overloads and guarded by locking on itself; entries are only ever
        /// added, never removed.
        /// </summary>
        private static readonly Dictionary<string, object> _ioc = new Dictionary<string, object>();

        /// <summary>
        /// Updates the SPField from SPFieldData
        /// </summary>
        /// <param name="field">the SPField (pass by reference)</param>
        /// <param name="fieldData">the SPFieldData</param>
        public static void UpdateSPFieldFromSPFieldData(SPField field, SPFieldData fieldData)
        {
            // Only settable properties are written here; values such as Id, InternalName or Sealed
            // that are read from a field are not sent back.
            field.AggregationFunction = fieldData.AggregationFunction;
            field.AllowDeletion = fieldData.AllowDeletion;
            field.DefaultFormula = fieldData.DefaultFormula;
            field.DefaultValue = fieldData.DefaultValue;
            field.Description = fieldData.Description;
            field.Direction = fieldData.Direction;
            field.DisplaySize = fieldData.DisplaySize;
            field.Group = fieldData.Group;
            // The assignment is made only when the value actually differs and the field reports it
            // can be toggled, so an unchanged Hidden is never written.
            if (field.Hidden != fieldData.Hidden && field.CanToggleHidden) //fix readonly exception
                field.Hidden = fieldData.Hidden;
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
            // A null or empty StaticName leaves the field's current static name untouched.
            if (string.IsNullOrEmpty(fieldData.StaticName) == false) field.StaticName = fieldData.StaticName;
            field.Title = fieldData.Title;
            // SchemaXml and Type share one try, so if setting SchemaXml throws, Type is not set
            // either, and any failure here is ignored. Type must be an SPFieldType member name
            // such as "Text", matched case-sensitively by Enum.Parse.
            try
            {
                field.SchemaXml = fieldData.SchemaXml;
                field.Type = (SPFieldType)Enum.Parse(typeof(SPFieldType), fieldData.Type);
            }
            catch { }
            // XPath is written whether or not the try block above failed.
            field.XPath = fieldData.XPath;

            // In direct mode the tagged properties of fieldData are read and written onto
            // same-named (or attribute-named) properties of the field, including non-public ones.
            Copy(fieldData, field, true); //update fieldData values
        }

        /// <summary>
        /// Gets all fields from SPFieldCollection as a List of SPFieldData
        /// </summary>
        /// <param name="fields">the SPFieldCollection</param>
        /// <returns>List<SPFieldData></returns>
        public static List<SPFieldData> CreateSPFieldDatasFromSPFields(SPFieldCollection fields)
        {
            // Capacity is set to the collection size, but the result can be shorter because fields
            // are filtered out below.
            List<SPFieldData> res = new List<SPFieldData>(fields.Count);

            foreach (SPField f in fields)
            {
                try
                {
                    // A read-only field is skipped unless its TypeAsString equals
                    // AVAILABLE_LOOKUPS_FIELD_TYPESTRING.
                    if (string.Compare(f.TypeAsString, ConstValues.AVAILABLE_LOOKUPS_FIELD_TYPESTRING) != 0 && f.ReadOnlyField) continue;
                    // At this point a field is either writable or of the lookups type. A writable
                    // field always passes, and a read-only lookups field passes only if its group
                    // is not GN_SP_CONTENT_TYPE_GROUP.
                    if (string.Compare(f.Group, ConstValues.GN_SP_CONTENT_TYPE_GROUP) != 0 ||
                          !f.ReadOnlyField)
                    {
                        SPFieldData fieldData = CreateSPFieldDataFromSPField(f);
                        res.Add(fieldData);
                    }
                }
                catch (Exception ex)
                {
                    // Whatever the exception, the field is left out of the result; only fields
                    // with a non-empty InternalName are logged.
                    if (f != null)
                    {
                        if (string.IsNullOrEmpty(f.InternalName)) continue;
                        LogHelper.LogInfo("There is a mistake with the {0} field.exception: {1}", f.InternalName, ex);

                    }
                    continue;
                }
            }
            return res;
        }

        /// <summary>
        /// Gets the SPField prop values as SPFieldData
        /// </summary>
        /// <param name="field">the SPField</param>
        /// <returns>the SPFieldData</returns>
        public static SPFieldData CreateSPFieldDataFromSPField(SPField field)
        {
            // Any getter that throws here propagates to the caller. FieldValueType and
            // PreviewValueTyped become strings (empty when null), and Type is stored as the enum
            // member's name.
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
                    FieldValueType = field.FieldValueType != null ? field.FieldValueType.ToString() : string.Empty,
                    Filterable = field.Filterable,
                    FilterableNoRecurrence = field.FilterableNoRecurrence,
                    FromBaseType = field.FromBaseType,
                    Group = field.Group,
                    Hidden = field.Hidden,
                    Id = field.Id,
                    IMEMode = field.IMEMode,
                    Indexed = field.Indexed,
                    InternalName = field.InternalName,
                    JumpToField = field.JumpToField,
                    NoCrawl = field.NoCrawl,
                    PIAttribute = field.PIAttribute,
                    PITarget = field.PITarget,
                    PreviewValueTyped = field.PreviewValueTyped != null ? field.PreviewValueTyped.ToString() : string.Empty,
                    PrimaryPIAttribute = field.PrimaryPIAttribute,
                    PrimaryPITarget = field.PrimaryPITarget,
                    PushChangesToLists = field.PushChangesToLists,
                    ReadOnlyField = field.ReadOnlyField,
                    RelatedField = field.RelatedField,
                    Reorderable = field.Reorderable,
                    Required = field.Required,
                    SchemaXml = field.SchemaXml,
                    Scope = field.Scope,
                    Sealed = field.Sealed,
                    ShowInVersionHistory = field.ShowInVersionHistory,
                    Sortable = field.Sortable,
                    SourceId = field.SourceId,
                    StaticName = field.StaticName,
                    Title = field.Title,
                    TranslationXml = field.TranslationXml,
                    Type = field.Type.ToString(),
                    TypeAsString = field.TypeAsString,
                    TypeDisplayName = field.TypeDisplayName,
                    TypeShortDescription = field.TypeShortDescription,
                    UsedInWebContentTypes = field.UsedInWebContentTypes,
                    Version = field.Version,
                    XPath = field.XPath,
                };
            // Copy writes through the object reference held in temp and the result is read back
            // from temp, so the values Copy sets are the ones returned.
            object temp = fieldData;
            // With direct false, descriptors come from fieldData and values are read from the
            // SPField by reflection.
            Copy(field, temp, false);
            //update fieldData values
            fieldData = (SPFieldData)temp;
            return fieldData;
        }


        /// <summary>
        /// Copies properties tagged with SPPropertyAttribute by reflection. With direct true the
        /// tagged descriptors come from the source, and with false from the target; the named
        /// property is looked up on the other object's type, read from the source and written to
        /// the target.
        /// </summary>
        private static void Copy(object source, object target, bool direct)
        {
            // Descriptors are taken from whichever object carries the SPPropertyAttribute tags:
            // the source in direct mode, the target otherwise.
            PropertyDescriptorCollection sourceProps = TypeDescriptor.GetProperties(direct ? source : target);
            // The matching property is looked up on the type of the other object.
            Type sourceType = direct ? target.GetType() : source.GetType();
            foreach (PropertyDescriptor propertyDescriptor in sourceProps)
            {
                // An exception from any single property, for example a setter that throws, skips
                // only that property and the loop goes on.
                try
                {
                    var att = propertyDescriptor.Attributes[typeof(SPPropertyAttribute)] as SPPropertyAttribute;
                    if (att == null) continue;
                    string name = att.Name;
                    // The attribute's Name, when set, maps to a differently named property on the
                    // other type; otherwise both sides use the descriptor's name.
                    if (string.IsNullOrEmpty(name)) name = propertyDescriptor.Name;
                    var property = sourceType.GetProperty(name);
                    if (property == null)
                    {
                        // The fallback also finds non-public instance properties; if neither
                        // lookup succeeds, the property is skipped.
                        property = sourceType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty);
                        if (property == null) continue;
                    }
                    // The value is always read from the source, through the descriptor in direct
                    // mode or through the reflected property otherwise.
                    object value = direct ? propertyDescriptor.GetValue(source) : property.GetValue(source, null);
                    Debug.WriteLine(string.Format("===> ({0}) from: {1}; to: {2} ", propertyDescriptor.Name, source.GetType(),
                        target.GetType()));
                    // A null value never overwrites the target, which keeps its existing value.
                    if (value == null) continue;
                    // toType is the type of the property that will be written.
                    Type toType = direct ? property.PropertyType : propertyDescriptor.PropertyType;
                    // Matching types are assigned as they are, for example bool to bool.
                    if (propertyDescriptor.PropertyType == property.PropertyType)
                    {
                        if (direct) property.SetValue(target, value, null);
                        else propertyDescriptor.SetValue(target, value);
                        Debug.WriteLine(string.Format("<=== ({0})", value));
                    }
                    else if (toType == typeof(string))
                    {
                        // When types differ and the target is a string, the value's ToString is
                        // stored, such as a Guid in its text form; any other type mismatch is
                        // skipped.
                        if (direct) property.SetValue(target, value.ToString(), null);
                        else propertyDescriptor.SetValue(target, value.ToString());
                        Debug.WriteLine(string.Format("<=== ({0})", value.ToString()));
                    }
                }
                catch
                {
                }
            }
        }
    }
}
