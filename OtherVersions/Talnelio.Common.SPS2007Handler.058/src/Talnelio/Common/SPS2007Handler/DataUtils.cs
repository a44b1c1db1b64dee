/*
 * Moves SharePoint field settings both ways between live SPField objects and SPFieldData
 * snapshots, and caches objects resolved from the IoC container. CreateSPFieldDatasFromSPFields
 * filters a field collection and snapshots each field through CreateSPFieldDataFromSPField, while
 * UpdateSPFieldFromSPFieldData writes a snapshot back onto a field. Each direction first assigns a
 * fixed set of properties, then calls UpdatePropertiesFromObject, which copies the
 * SPPropertyAttribute-marked properties of SPFieldData to or from the field by reflection. The
 * only shared state is the static resolution cache, which both GetIOC overloads use under a lock.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using Microsoft.SharePoint;
    using Talnelio.Common.IoC;
    using Talnelio.Common.SPS2007Handler.ContentTypes;

    /// <summary>
    /// DataUtils is an internal class for managing manipulation in data.
    /// </summary>
    public static class DataUtils
    {
        #region Fields

        /// <summary>
        /// Holds one resolved instance per key; nothing removes entries, so every later call for a
        /// key returns the same object without asking the container again. All access goes through
        /// lock (cache), because Dictionary does not support concurrent writes.
        /// </summary>
        private static readonly Dictionary<string, object> cache = new Dictionary<string, object>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Resolves the named registration of T the first time a key is seen and returns the cached
        /// instance on every later call.
        /// </summary>
        public static T GetIOC<T>(string name)
        {
            // The cache key is the type name followed by the name, e.g. T = Talnelio.X and name "a"
            // give "Talnelio.Xa". A null or empty name gives the same key as the parameterless
            // overload, so both share one entry.
            string key = (typeof(T) == null ? null : typeof(T).ToString()) + name;
            object rs;

            lock (cache)
            {
                if (cache.TryGetValue(key, out rs) == false)
                {
                    // Resolution runs inside the lock, so threads that ask for a new key at the
                    // same time resolve it only once. If Resolve throws, nothing is added and the
                    // next call tries again.
                    rs = Container.Current.Resolve<T>(name);
                    cache.Add(key, rs);
                }
            }

            return (T)rs;
        }

        /// <summary>
        /// Resolves the default registration of T and caches it under the bare type name.
        /// </summary>
        public static T GetIOC<T>()
        {
            string key = typeof(T).ToString();
            object rs;

            lock (cache)
            {
                if (cache.TryGetValue(key, out rs) == false)
                {
                    rs = Container.Current.Resolve<T>();
                    cache.Add(key, rs);
                }
            }

            return (T)rs;
        }

        /// <summary>
        /// Updates a standard SharePoint field with data in SPFieldData object.
        /// </summary>
        /// <param name="field">SPField object of the field to be updated from the field data.</param>
        /// <param name="fieldData">SPFieldData object which holds more data to the SPField, which represents a single field in SharePoint.</param>
        public static void UpdateSPFieldFromSPFieldData(SPField field, SPFieldData fieldData)
        {
            // Copies the writable settings from the snapshot onto the live field. Nothing here
            // calls Update on the field, so the changes stay on the in-memory object until the
            // caller saves them.
            field.AggregationFunction = fieldData.AggregationFunction;
            field.AllowDeletion = fieldData.AllowDeletion;
            field.DefaultFormula = fieldData.DefaultFormula;
            field.DefaultValue = fieldData.DefaultValue;
            field.Description = fieldData.Description;
            field.Direction = fieldData.Direction;
            field.DisplaySize = fieldData.DisplaySize;
            field.Group = fieldData.Group;

            // Hidden is written only when the value differs and the field allows toggling, so a
            // field that forbids toggling keeps its current value.
            if (field.Hidden != fieldData.Hidden && field.CanToggleHidden)
            {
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

            // A null or empty StaticName in the snapshot leaves the field's existing static name
            // unchanged.
            if (string.IsNullOrEmpty(fieldData.StaticName) == false)
            {
                field.StaticName = fieldData.StaticName;
            }

            field.Title = fieldData.Title;

            // Failures here are swallowed. SchemaXml is assigned first, so an exception from it
            // also skips the Type assignment. Enum.Parse expects an SPFieldType name such as
            // "Text", which is the form CreateSPFieldDataFromSPField stores.
            try
            {
                field.SchemaXml = fieldData.SchemaXml;
                field.Type = (SPFieldType)Enum.Parse(typeof(SPFieldType), fieldData.Type);
            }
            catch
            { }

            field.XPath = fieldData.XPath;

            // The reflection pass then copies the snapshot's SPProperty-marked properties onto the
            // field.
            UpdatePropertiesFromObject(fieldData, field, true);
        }

        /// <summary>
        /// Builds a snapshot for each field that is carried over. The capacity fields.Count is only
        /// an upper bound, because some fields are skipped.
        /// </summary>
        public static List<SPFieldData> CreateSPFieldDatasFromSPFields(SPFieldCollection fields)
        {
            List<SPFieldData> spFieldDatas = new List<SPFieldData>(fields.Count);

            foreach (SPField f in fields)
            {
                try
                {
                    // Read-only fields are skipped unless their TypeAsString is exactly
                    // "Threading"; the comparison is case-sensitive.
                    if (f.ReadOnlyField && string.Compare(f.TypeAsString, "Threading") != 0)
                    {
                        continue;
                    }

                    // Only read-only Threading fields reach this check with ReadOnlyField true. A
                    // read-only Threading field in the "_Hidden" group is dropped, while one in
                    // any other group is kept.
                    if (f.ReadOnlyField && string.Compare(f.Group, "_Hidden") == 0)
                    {
                        continue;
                    }

                    SPFieldData data = CreateSPFieldDataFromSPField(f);
                    spFieldDatas.Add(data);
                }
                catch (Exception exp)
                {
                    // A field that fails to snapshot is left out of the list. It is logged only
                    // when it has an internal name; otherwise it is dropped silently.
                    if (f != null && string.IsNullOrEmpty(f.InternalName) == false)
                    {
                        LogHelper.LogInfo("Fail to created SPFiledData via object. field InternalName: {0}; exp: {1}.", new object[] { f.InternalName, exp });
                    }
                }
            }

            return spFieldDatas;
        }

        public static SPFieldData CreateSPFieldDataFromSPField(SPField field)
        {
            // FieldValueType and PreviewValueTyped are stored as text, or as empty strings when
            // null. Type is stored as its enum name so that UpdateSPFieldFromSPFieldData can parse
            // it back.
            SPFieldData fieldData = new SPFieldData()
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
                FieldValueType = ((field.FieldValueType != null) ? field.FieldValueType.ToString() : string.Empty),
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

                PreviewValueTyped = (field.PreviewValueTyped != null) ? field.PreviewValueTyped.ToString() : string.Empty,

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
                XPath = field.XPath
            };

            // Fills the snapshot's SPProperty-marked properties from the field. Here the
            // descriptors come from the snapshot, and values are read from the field through
            // PropertyInfo.
            UpdatePropertiesFromObject(field, fieldData, false);

            return fieldData;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Update all the properties of a dest class from a source class.
        /// </summary>
        /// <param name="source">The source class.</param>
        /// <param name="dest">The destination class we want to update.</param>
        /// <param name="onlyWithSetter">flag determines if we want to copy properties with setter or all properties.</param>
        private static void UpdatePropertiesFromObject(object source, object dest, bool onlyWithSetter)
        {
            // With onlyWithSetter true, the descriptors describe the source and fieldType is the
            // destination's type; with false, the roles swap. Given the two callers, SPFieldData
            // always supplies the descriptors and SPField is the reflected side.
            PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(onlyWithSetter ? source : dest);

            Type fieldType = onlyWithSetter ? dest.GetType() : source.GetType();

            foreach (PropertyDescriptor descriptor in descriptors)
            {
                // Each property is handled in its own try, so an exception from a lookup, getter
                // or setter skips only that property.
                try
                {
                    SPPropertyAttribute spPropAttribute = descriptor.Attributes[typeof(SPPropertyAttribute)] as SPPropertyAttribute;
                    if (spPropAttribute == null)
                    {
                        continue;
                    }

                    // The attribute's Name gives the property name on the reflected type. When it
                    // is empty, the descriptor's own name is used; for example, an unnamed
                    // attribute on Title maps to Title.
                    string propName = spPropAttribute.Name;

                    if (String.IsNullOrEmpty(propName))
                    {
                        propName = descriptor.Name;
                    }

                    // GetProperty throws when more than one property matches the name, and the
                    // catch below turns that into skipping this property.
                    PropertyInfo pi = fieldType.GetProperty(propName);
                    if (pi == null)
                    {
                        // The second lookup also finds non-public instance properties of the
                        // looked-up type.
                        pi = fieldType.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty);

                        if (pi == null)
                        {
                            // no such property to copy from
                            continue;
                        }
                    }

                    // In both modes the value is read from the source object, through whichever
                    // accessor belongs to it.
                    object value = onlyWithSetter ? descriptor.GetValue(source) : pi.GetValue(source, null);

                    // Null values are skipped, so they never clear a value already on the
                    // destination.
                    if (value == null)
                    {
                        continue;
                    }

                    // When the types differ, the value is copied only if the destination property
                    // is a string, using its ToString text; a Guid, for example, becomes its text
                    // form. Any other mismatch is skipped.
                    if (descriptor.PropertyType != pi.PropertyType)
                    {
                        if ((onlyWithSetter ? pi.PropertyType : descriptor.PropertyType) == typeof(String))
                        {
                            SetPropertyValue(descriptor, pi, dest, value.ToString(), onlyWithSetter);
                        }
                    }
                    else
                    {
                        SetPropertyValue(descriptor, pi, dest, value, onlyWithSetter);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes through the accessor that belongs to dest: the PropertyInfo when onlyWithSetter
        /// is true, because dest is then the reflected object, and the descriptor otherwise. An
        /// exception from either write goes to the caller's per-property catch.
        /// </summary>
        private static void SetPropertyValue(PropertyDescriptor descriptor, PropertyInfo pi, object dest, object value, bool onlyWithSetter)
        {
            if (onlyWithSetter)
            {
                pi.SetValue(dest, value, null);
            }
            else
            {
                descriptor.SetValue(dest, value);
            }
        }

        #endregion
    }
}
