/*
 * Holds one merge rule: the source properties to combine, the name of the new property they form
 * and the separator placed between their values.
 */
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore.PropertiesMerge
{
    public class PropertyMerge
    {
        /// <summary>
        /// The reader keys each pair by property id; the writer uses only the values.
        /// </summary>
        public List<KeyValuePair<string,InfoItemProperty>> SourcePropertiesList { get; set; }

        public string NewPropertyName { get; set; }

        public string ValueSeparator { get; set; }

        private PropertyMerge(List<KeyValuePair<string, InfoItemProperty>> sourcePropertiesList, string newPropertyName, string valueSeparator)
        {
            SourcePropertiesList = sourcePropertiesList;
            NewPropertyName = newPropertyName;
            ValueSeparator = valueSeparator;
        }

        /// <summary>
        /// The private constructor makes this the only way to create an instance. The given list is
        /// stored as is, not copied.
        /// </summary>
        public static PropertyMerge NewInstance(List<KeyValuePair<string, InfoItemProperty>> sourcePropertiesList, string newPropertyName, string valueSeparator)
        {
            return new PropertyMerge(sourcePropertiesList, newPropertyName, valueSeparator);
        }
    }
}
