/*
 * Describes a value read from a database query, with its display name, query text, data type and
 * an equivalent exporter Property.
 */
using System;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public class PropertyToBeExtractedFromDB
    {
        public Type ItemType { get; set; }
        public PropertyType DataType { get; set; }

        public string Id
        {
            get
            {
                // The display name without spaces plus a suffix, e.g. "Created By" gives
                // "CreatedBy-DBProperty", while a null or empty name gives "-DBProperty".
                return (string.IsNullOrEmpty(DisplayName) ? "" : DisplayName.Replace(" ", string.Empty)) + "-DBProperty";
            }
        }

        public string DisplayName { get; set; }
        public string Query { get; set; }
        public bool AddOnFilter { get; set; }

        public Property EquivalentProperty { get; set; }
    }
}
