/*
 * Loads the web part mapping XML named in the settings and turns each Mapping element into a
 * WebPartMappingEntry held by a new XmlPropertyMapper. For every Mapping, type and assembly names
 * come from the Source and Target children of Types. The Fixer, System and DefaultAutoPopulate
 * settings come from attributes of Properties, and one PropertyEntry comes from each element
 * inside Properties. Each call to Read reloads the file. The mapper's lookup order follows the
 * order of Mapping elements in the file.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml;
    using Talnelio.Common.SPS2003Handler;
    using WebPartMappingEntry = Talnelio.Common.SPS2007Handler.WebPartMappingEntry;
    using PropertyEntry = Talnelio.Common.SPS2007Handler.PropertyEntry;

    internal class XmlWebPartMapperReader : IWebPartMapperReader {
        private readonly XmlWebPartMapperReaderSettings _settings;

        /// <summary>
        /// Settings are only stored here; FileName is read when Read runs.
        /// </summary>
        public XmlWebPartMapperReader(XmlWebPartMapperReaderSettings settings) {
            this._settings = settings;
        }

        #region IWebPartMapperReader Members

        public IWebPartMapper Read() {
            var mapper = new XmlPropertyMapper();
            var doc = new XmlDocument();
            doc.Load(this._settings.FileName);

            // The document element must be Mapper. The // step finds Mapping elements at any depth
            // below it.
            var mappings = doc.SelectNodes("Mapper//Mapping");
            if (mappings != null) {
                foreach (XmlNode mapping in mappings) {
                    string sourceType = "";
                    string sourceAssembly = "";
                    string targetType = "";
                    string targetAssembly = "";

                    // Types and Properties must both exist, because their results are used without
                    // null checks. A Source or Target child missing from Types leaves that type
                    // and assembly empty, and a repeated one overwrites the earlier one.
                    var types = mapping.SelectSingleNode("Types");
                    foreach (XmlNode type in types.ChildNodes) {
                        if (type.Name == "Source") {
                            // Type and Assembly are required on Source and Target; a missing
                            // attribute throws NullReferenceException.
                            sourceType = type.Attributes["Type"].Value;
                            sourceAssembly = type.Attributes["Assembly"].Value;

                        } else if (type.Name == "Target") {
                            targetType = type.Attributes["Type"].Value;
                            targetAssembly = type.Attributes["Assembly"].Value;
                        }
                    }
                    var properties = mapping.SelectSingleNode("Properties");

                    var fixerAttribute = properties.Attributes["Fixer"];
                    var propertyFixer = string.Empty;
                    if (fixerAttribute != null) {
                        propertyFixer = fixerAttribute.Value;
                    }
                    var systemAttribute = properties.Attributes["System"];
                    var propertySystem = string.Empty;
                    if (systemAttribute != null) {
                        propertySystem = systemAttribute.Value;
                    }

                    var defaultAsp = properties.Attributes["DefaultAutoPopulate"];
                    var defaultAutoPopulate = true;
                    if (defaultAsp != null) {
                        // Only "true" in any casing enables auto-populate, so "yes" or "1" give
                        // false. Without the attribute the default is true.
                        defaultAutoPopulate = string.Compare(properties.Attributes["DefaultAutoPopulate"].Value,
                                                             "true",
                                                             StringComparison.OrdinalIgnoreCase) == 0;
                    }

                    var props = new List<PropertyEntry>();
                    // Every child element is read as a property; comments inside Properties are
                    // skipped.
                    foreach (XmlNode prop in properties.ChildNodes) {
                        if (prop.NodeType != XmlNodeType.Element) continue;
                        var pe = new PropertyEntry();
                        // Source and Target are required on each property element. Handling and
                        // ValueMappingFile become empty strings when absent.
                        pe.SourceProperty = prop.Attributes["Source"].Value;
                        pe.TargetProperty = prop.Attributes["Target"].Value;
                        var pehandling = prop.Attributes["Handling"];
                        if (pehandling != null) {
                            pe.Handling = pehandling.Value;
                        }
                        else {
                            pe.Handling = "";
                        }
                        var pevalueMappingFile = prop.Attributes["ValueMappingFile"];
                        if (pevalueMappingFile != null) {
                            pe.ValueMappingFile = pevalueMappingFile.Value;
                        }
                        else {
                            pe.ValueMappingFile = "";
                        }
                        props.Add(pe);
                    }


                    var entry = new WebPartMappingEntry(defaultAutoPopulate,
                                                        sourceType,
                                                        targetType,
                                                        sourceAssembly,
                                                        targetAssembly,
                                                        props.ToArray());
                    // Fixer and System stay empty when their attributes are absent. An empty
                    // System makes the entry one of the default-system candidates in
                    // XmlPropertyMapper's lookup.
                    entry.Fixer = propertyFixer;
                    entry.System = propertySystem;

                    mapper.AddEntry(entry);
                }
            }

            return mapper;
        }

        #endregion
    }
}
