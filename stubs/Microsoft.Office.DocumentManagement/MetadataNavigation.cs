// Stand-in for SharePoint Server's metadata navigation (Microsoft.Office.DocumentManagement.MetadataNavigation):
// the navigation hierarchies (folders or a column) and key filters of a library, stored as XML in
// the library's root folder properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Microsoft.Office.DocumentManagement.MetadataNavigation
{
    /// <summary>One navigation tree: the folder tree, or the values of one column.</summary>
    public class MetadataNavigationHierarchy
    {
        private const string FolderHierarchyName = "Folders";

        public MetadataNavigationHierarchy(SPField field)
        {
            FieldId = field.Id;
            DisplayName = field.Title;
        }

        private MetadataNavigationHierarchy(Guid fieldId, string displayName)
        {
            FieldId = fieldId;
            DisplayName = displayName;
        }

        public Guid FieldId { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsFolderHierarchy { get { return FieldId == Guid.Empty; } }

        public static MetadataNavigationHierarchy CreateFolderHierarchy()
        {
            return new MetadataNavigationHierarchy(Guid.Empty, FolderHierarchyName);
        }

        internal XElement ToXml() { return new XElement("NavigationHierarchy", new XAttribute("FieldID", FieldId), new XAttribute("DisplayName", DisplayName)); }

        internal static MetadataNavigationHierarchy FromXml(XElement e)
        {
            return new MetadataNavigationHierarchy(new Guid((string)e.Attribute("FieldID")), (string)e.Attribute("DisplayName"));
        }
    }

    /// <summary>The metadata navigation of one library.</summary>
    public class MetadataNavigationSettings
    {
        private const string PropertyName = "client_MOSS_MetadataNavigationSettings";
        private readonly List<MetadataNavigationHierarchy> _hierarchies = new List<MetadataNavigationHierarchy>();
        private readonly List<Guid> _keyFilters = new List<Guid>();

        public IList<MetadataNavigationHierarchy> ConfiguredHierarchies { get { return _hierarchies.AsReadOnly(); } }
        public IList<Guid> ConfiguredKeyFilterFieldIds { get { return _keyFilters.AsReadOnly(); } }

        public void AddConfiguredHierarchy(MetadataNavigationHierarchy hierarchy)
        {
            if (!_hierarchies.Any(h => h.FieldId == hierarchy.FieldId))
                _hierarchies.Add(hierarchy);
        }

        public void ClearConfiguredHierarchies() { _hierarchies.Clear(); }
        public void ClearConfiguredKeyFilters() { _keyFilters.Clear(); }

        /// <summary>The library's settings; a library never configured has none.</summary>
        public static MetadataNavigationSettings GetMetadataNavigationSettings(SPList list)
        {
            var settings = new MetadataNavigationSettings();
            string xml = list.RootFolder.Properties[PropertyName] as string;
            if (!string.IsNullOrEmpty(xml))
            {
                XElement root = XElement.Parse(xml);
                settings._hierarchies.AddRange(root.Elements("NavigationHierarchy").Select(MetadataNavigationHierarchy.FromXml));
                settings._keyFilters.AddRange(root.Elements("KeyFilter").Select(e => new Guid((string)e.Attribute("FieldID"))));
            }
            return settings;
        }

        public static void SetMetadataNavigationSettings(SPList list, MetadataNavigationSettings settings)
        {
            var root = new XElement("MetadataNavigationSettings",
                settings._hierarchies.Select(h => h.ToXml()),
                settings._keyFilters.Select(id => new XElement("KeyFilter", new XAttribute("FieldID", id))));
            list.RootFolder.Properties[PropertyName] = root.ToString(SaveOptions.DisableFormatting);
        }
    }
}
