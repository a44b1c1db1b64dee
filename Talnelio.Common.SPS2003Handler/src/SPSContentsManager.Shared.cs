using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler {
    /// <summary>
    /// Members of SPSContentsManager the SharePoint 2013 remote contents manager (043) calls on its base.
    /// </summary>
    public abstract partial class SPSContentsManager {
        /// <summary>
        /// Copies the attributes of a list's schema (the List element the Lists service and the client
        /// object model give) onto the list's properties that name them (RemoteListPropertyAttribute).
        /// </summary>
        public static void ExtractSPListPropertiesFromXml(SPList list, XmlNode listXml) {
            if (list == null || listXml == null || listXml.Attributes == null)
                return;
            foreach (PropertyInfo info in list.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                var attribute = (RemoteListPropertyAttribute)Attribute.GetCustomAttribute(info, typeof(RemoteListPropertyAttribute));
                if (attribute == null || !info.CanWrite)
                    continue;
                XmlAttribute xmlAttribute = listXml.Attributes[attribute.Name];
                if (xmlAttribute == null)
                    continue;
                string text = xmlAttribute.Value;
                Type type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
                if (type == typeof(string))
                    info.SetValue(list, text, null);
                else if (type == typeof(bool))
                    info.SetValue(list, string.Equals(text, "True", StringComparison.OrdinalIgnoreCase) || text == "1", null);
                else if (type == typeof(int) && int.TryParse(text, out int number))
                    info.SetValue(list, number, null);
            }
        }

        /// <summary>
        /// The names of the properties a list query asks for as view fields: the given properties (the
        /// list's when none are given), without computed columns unless includeComputed, and without
        /// lookup columns when skipLookups (a query may hold only so many lookups).
        /// </summary>
        public static List<string> PropertiesToPassOnQueryViewFields(SPList list, PropertyCollection props, bool includeComputed, bool skipLookups) {
            var result = new List<string>();
            PropertyCollection properties = props ?? list.Properties;
            if (properties == null)
                return result;
            foreach (Property property in properties) {
                if (!includeComputed && property.Type == PropertyType.Computed)
                    continue;
                if (skipLookups && (property.Type == PropertyType.Lookup || property.Type == PropertyType.LookupMulti))
                    continue;
                if (!result.Contains(property.Name))
                    result.Add(property.Name);
            }
            return result;
        }

        /// <summary>
        /// The properties, keyed by the names they had before the property set was written, may
        /// have been renamed on the target; the list's views then name them by their new names (the
        /// Deployer's committer and the SharePoint 2013 manager call it).
        /// </summary>
        public static void UpdateListViewsWithNewPropertyNames(SPList list, Dictionary<string, Property> propertiesByFormerName)
        {
            if (list.Views == null)
                return;
            foreach (var view in list.Views)
            {
                foreach (var pair in propertiesByFormerName)
                {
                    if (!string.Equals(pair.Key, pair.Value.Name, StringComparison.Ordinal))
                        view.ReplaceField(pair.Key, pair.Value.Name);
                }
            }
        }

        /// <summary>
        /// What a member that is in no file of the first commit throws: "&lt;Class&gt;.&lt;Member&gt;: not in the first commit",
        /// the class being the manager's own.
        /// </summary>
        protected NotSupportedException NotInFirstCommit([CallerMemberName] string member = null) {
            return new NotSupportedException(GetType().Name + "." + member + ": not in the first commit");
        }

        /// <summary>
        /// A list operation needs the list's id; a list without one is refused.
        /// </summary>
        public static void CheckForBadItemId(SPList list) {
            if (list == null || list.Guid == Guid.Empty)
                throw new SPS2003HandlerException("The list '{0}' has no id.", list == null ? "(null)" : list.Url);
        }

        /// <summary>
        /// The on-premises read of a folder's items through the Lists web service.
        /// </summary>
        protected Dictionary<string, Item> GetItemsAndPropertiesCore(SPList list, Folder folder,
            PropertyCollection props, bool readVersions, bool readOnlyFolders, bool readSecurity,
            string folderUrl, string folderServerRelativeUrl, bool tempReadOnlyFolders, bool readDiscussionItems) {
            throw new NotSupportedException("SPSContentsManager.GetItemsAndPropertiesCore: not in the first commit");
        }

        /// <summary>
        /// The on-premises read of a site's lists (names and ids only) through the Lists web service.
        /// </summary>
        protected SPListCollection GetListsLite(Site site, bool showHiddenLists, string itemSpecificUrl) {
            throw new NotSupportedException("SPSContentsManager.GetListsLite: not in the first commit");
        }

        /// <summary>
        /// The on-premises read of a site's list templates through the Webs web service.
        /// </summary>
        protected ListTemplateCollection GetSiteListTemplates(Site site) {
            throw new NotSupportedException("SPSContentsManager.GetSiteListTemplates: not in the first commit");
        }
    }
}
