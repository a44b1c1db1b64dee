using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CalneNia;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.SP2013Online.Utils;
using SP = Microsoft.SharePoint.Client;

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

        private static void UpdateItemEnterpriseKeywordsField(SP.ClientContext clientContext, SP.List spList, string propName, string[] terms,
            SP.ListItem listItem, string editorId, string title, DateTime modifiedDate)
        {
            new TaxonomyHandler().UpdateItemEnterpriseKeywords(clientContext, spList, propName, terms, listItem, editorId, title, modifiedDate);
        }

        /// <summary>
        /// Puts the terms into the term set of the list's managed metadata field and returns the
        /// field's terms as they now stand.
        /// </summary>
        private List<string> UpdateTermStoreInfo(string listUrl, List<string> terms, string listName, string propName)
        {
            string webUrl = SharePointApiHandler.WebUrlFromPageUrl(listUrl);
            using (var clientContext = Admin.GetAuthenticatedClientContext(webUrl))
            {
                var spList = clientContext.Web.Lists.GetByTitle(listName);
                clientContext.Load(spList, l => l.Fields);
                clientContext.ExecuteQueryWithIncrementalRetry();
                return new TaxonomyHandler().GetLatestTermSet(clientContext, webUrl, spList, propName, terms.ToArray());
            }
        }

        /// <summary>
        /// Renames the item's file or folder in place (same folder, new name).
        /// </summary>
        private bool RenameFileOrFolder(TSPFileSystemObjectType type, Item item, string newName)
        {
            using (var clientContext = Admin.GetAuthenticatedClientContext(item.List.ParentSite.Url))
            {
                string serverRelativeUrl = new Uri(item.Url).AbsolutePath;
                string newUrl = serverRelativeUrl.Substring(0, serverRelativeUrl.LastIndexOf('/') + 1) + newName;
                if (type == TSPFileSystemObjectType.Folder)
                    clientContext.Web.GetFolderByServerRelativeUrl(serverRelativeUrl).MoveTo(newUrl);
                else
                    clientContext.Web.GetFileByServerRelativeUrl(serverRelativeUrl).MoveTo(newUrl, SP.MoveOperations.None);
                clientContext.ExecuteQueryWithIncrementalRetry();
                return true;
            }
        }

        /// <summary>The webs, lists and items whose inheritance this manager broke and whose ACL it has not yet updated ("site url|list id|item id").</summary>
        private readonly HashSet<string> _inheritanceBroken = new HashSet<string>();

        /// <summary>
        /// Gives the web, list or item the model's whole ACL: each member of the model (a site group
        /// or user, by id) gets its role definitions (by id); an assignment holding a role the model
        /// does not give its member (a member removed, a role taken away) is taken away first. An
        /// assignment of Limited Access alone, which SharePoint grants by itself, is kept for a member
        /// the model does not name (a break's copy of it gives way to the member's roles). An empty
        /// ACL right after this manager broke the object's inheritance (the break's own, "Empty ACL
        /// for broken inheritance") leaves it as the break left it, with a copy of its parent's.
        /// </summary>
        private static void UpdatePermissions(SP.ClientContext clientContext, SP.SecurableObject securableObject, PermissionsModel permissions, bool brokenHere)
        {
            var wanted = permissions.Permissions ?? new List<Permission>();
            if (wanted.Count == 0 && brokenHere)
                return;
            var web = clientContext.Web;
            clientContext.Load(web.SiteGroups);
            clientContext.Load(web.SiteUsers);
            clientContext.Load(web.RoleDefinitions);
            clientContext.Load(securableObject.RoleAssignments, assignments => SP.ClientObjectQueryableExtension.Include(assignments, a => a.PrincipalId, a => a.RoleDefinitionBindings));
            clientContext.ExecuteQueryWithIncrementalRetry();
            var planned = new HashSet<string>(wanted.Select(p => p.MemberId + "/" + p.RoleDefinitionId));
            var named = new HashSet<string>(wanted.Select(p => p.MemberId));
            foreach (var assignment in securableObject.RoleAssignments.ToList())
                if (assignment.RoleDefinitionBindings.Any(r => (r.RoleTypeKind != SP.RoleType.Guest || named.Contains(assignment.PrincipalId.ToString(System.Globalization.CultureInfo.InvariantCulture))) && !planned.Contains(assignment.PrincipalId + "/" + r.Id)))
                    assignment.DeleteObject();
            foreach (var permission in wanted)
            {
                int memberId = int.Parse(permission.MemberId, System.Globalization.CultureInfo.InvariantCulture);
                int roleDefinitionId = int.Parse(permission.RoleDefinitionId, System.Globalization.CultureInfo.InvariantCulture);
                SP.Principal principal = web.SiteGroups.FirstOrDefault(g => g.Id == memberId);
                if (principal == null)
                    principal = web.SiteUsers.FirstOrDefault(u => u.Id == memberId);
                var roleDefinition = web.RoleDefinitions.GetById(roleDefinitionId);
                if (principal == null || roleDefinition == null)
                {
                    LogWriteLine("Permission of member '{0}' with role '{1}' skipped: no such member or role on the target", permission.MemberId, permission.RoleDefinitionId);
                    continue;
                }
                var bindings = new SP.RoleDefinitionBindingCollection(clientContext) { roleDefinition };
                securableObject.RoleAssignments.Add(principal, bindings);
            }
            clientContext.ExecuteQueryWithIncrementalRetry();
        }
    }
}
