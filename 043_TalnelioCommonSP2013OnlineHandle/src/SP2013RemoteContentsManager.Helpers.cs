using System;
using System.Collections.Generic;
using System.Xml;
using CalneNia;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Steps of the contents manager's list work that its other files call and no file holds.
    /// </summary>
    public partial class SP2013RemoteContentsManager
    {
        /// <summary>
        /// Reads the list's views from the target into the list.
        /// </summary>
        private void GetListViews(SPList list)
        {
            list.Views = SharePointApiHandler.GetListViews(list);
        }

        /// <summary>
        /// The properties, keyed by the names they had before the property set was written, may
        /// have been renamed on the target; the list's views then name them by their new names.
        /// </summary>
        private static void UpdateListViewsWithNewPropertyNames(SPList list, Dictionary<string, Property> propertiesByFormerName)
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
        /// The content types of the site and of its parents.
        /// </summary>
        private GetContentTypesResponse GetSiteContentTypes(GetSiteContentTypesRequest request)
        {
            return GetAllSiteContentTypes(request);
        }

        /// <summary>
        /// Adds or replaces the list's entry in the serialized collection the web's property bag
        /// keeps under the key (RemoveValueFromWebListsPropertyBag removes it).
        /// </summary>
        private static void AddValueToWebPropertyBag(string webUrl, string key, Guid listId, SourceXmlGenerator value)
        {
            var collection = DERemoteUtilityInternal.GetWebPropertyBagInfo<SourceXmlGeneratorCollection>(webUrl, key)
                             ?? new SourceXmlGeneratorCollection();
            collection[listId] = value;
            DERemoteUtilityInternal.SetWebPropertyBagInfo(webUrl, key, WCFUtils.Serialize(collection));
        }

        private static bool IsIssueList(SPList list)
        {
            return list.ServerTemplate == (int)SPListTemplateType.IssueTracking;
        }

        private static string GetListAttributeValue(XmlNode ndList, string attributeName)
        {
            var attribute = ndList == null || ndList.Attributes == null ? null : ndList.Attributes[attributeName];
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// Columns the Deployer itself created on the target are kept in its own column group.
        /// </summary>
        private static bool IsDeployerCreatedProperty(Property property)
        {
            return string.Equals(property.Group, SP2013Constants.DeployerCreatedCTFieldGroup, StringComparison.OrdinalIgnoreCase);
        }
    }
}
