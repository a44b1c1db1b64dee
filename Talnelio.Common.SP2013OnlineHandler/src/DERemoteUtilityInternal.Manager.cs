using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Talnelio.Common.MSOHandler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.O365.SandboxedContracts;
using Talnelio.SP2013Online.Utils;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// The contents manager's reads and writes on the target site beside the client object model
    /// calls it makes itself: web property bag entries, permission masks, lookup values.
    /// </summary>
    internal static partial class DERemoteUtilityInternal
    {
        /// <summary>
        /// The permissions set in a SharePoint permission mask (bit n is PermissionKind n + 1).
        /// </summary>
        internal static List<PermissionKind> GetPermissionsFromMask(ulong mask)
        {
            return Enum.GetValues(typeof(PermissionKind)).Cast<PermissionKind>()
                .Where(kind => kind != PermissionKind.EmptyMask && kind != PermissionKind.FullMask && (mask & (1UL << ((int)kind - 1))) != 0)
                .ToList();
        }

        /// <summary>
        /// A permission mask written as a number turned into the client object model's permissions;
        /// a value that is no number gives no permissions.
        /// </summary>
        internal static BasePermissions ConvertPermissionMaskToBasePermissions(string mask)
        {
            var permissions = new BasePermissions();
            ulong value;
            if (ulong.TryParse(mask, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                GetPermissionsFromMask(value).ForEach(permissions.Set);
            return permissions;
        }

        /// <summary>
        /// The web property bag entry under the key, read back from its data-contract XML; the
        /// type's default when the web has no such entry.
        /// </summary>
        internal static T GetWebPropertyBagInfo<T>(string webUrl, string key)
        {
            using (ClientContext clientContext = Admin.GetAuthenticatedClientContext(webUrl))
            {
                var properties = clientContext.Web.AllProperties;
                clientContext.Load(properties);
                clientContext.ExecuteQueryWithIncrementalRetry();
                object value;
                return properties.FieldValues.TryGetValue(key, out value) && value != null
                    ? WCFUtils.Deserialize<T>(value.ToString())
                    : default(T);
            }
        }

        internal static void SetWebPropertyBagInfo(string webUrl, string key, string value)
        {
            using (ClientContext clientContext = Admin.GetAuthenticatedClientContext(webUrl))
            {
                var web = clientContext.Web;
                web.AllProperties[key] = value;
                web.Update();
                clientContext.ExecuteQueryWithIncrementalRetry();
            }
            ClearSitePropertyBagCache(webUrl);
        }

        /// <summary>
        /// Removes the entry: the client object model removes a property bag entry set to null.
        /// </summary>
        internal static void RemoveWebPropertyBagInfo(string webUrl, string key)
        {
            SetWebPropertyBagInfo(webUrl, key, null);
        }

        /// <summary>
        /// Drops the web's metadata (property bag included) that GetWebMetadata keeps in the cache.
        /// </summary>
        internal static void ClearSitePropertyBagCache(string webUrl)
        {
            var cacheManager = CacheFactory.GetCacheManager();
            string cacheKey = string.Format("{0}_{1}", webUrl, "MetaData");
            if (cacheManager.Contains(cacheKey))
                cacheManager.Remove(cacheKey);
        }

        internal static SBGetWebMetadaResponse GetWebMetadata(string webUrl)
        {
            return SP2013RemoteContentsManager.GetWebMetadata(webUrl);
        }

        internal static SBBreakInheritanceResponse BreakSiteInheritance(string webUrl, bool copyRoleDefinitions, bool keepRoleAssignments)
        {
            return O365WebUtils.BreakSiteInheritance(webUrl, copyRoleDefinitions, keepRoleAssignments);
        }

        /// <summary>
        /// Deletes the web after its sub-webs, deepest first, as SharePoint refuses to delete a web
        /// that still has sub-webs.
        /// </summary>
        internal static void DeleteSiteWithSubSites(ClientContext ctx, Web web)
        {
            ctx.Load(web.Webs);
            ctx.ExecuteQueryWithIncrementalRetry();
            foreach (var subWeb in web.Webs.ToList())
                DeleteSiteWithSubSites(ctx, subWeb);
            web.DeleteObject();
            ctx.ExecuteQueryWithIncrementalRetry();
        }

        internal static bool IsDiscussionBoardList(MSOList spList)
        {
            return spList.ServerTemplate == SPListTemplateType.DiscussionBoard;
        }

        /// <summary>
        /// Names of the list's fields that hold several users or several lookup values.
        /// </summary>
        internal static List<string> GetListofMultiUserAndMultiLookupFields(MSOList spList)
        {
            return spList.Properties == null
                ? new List<string>()
                : spList.Properties.Where(p => p.Type == PropertyType.UserMulti || p.Type == PropertyType.LookupMulti).Select(p => p.OrigName).ToList();
        }

        internal static string ResolvePublishingPageUrlContent(string pageContents, string sourceEcmType)
        {
            return Talnelio.Common.PnPCoreHandler.PnPCoreCommonUtils.ResolvePublishingPageUrlContent(pageContents, sourceEcmType);
        }

        internal static bool TryFixHtml(string html, string sourceEcmType, string sourceItemUrl, string itemParentUrl, out string resolvedHtml)
        {
            return HtmlFixer.TryFixHtml(html, sourceEcmType, sourceItemUrl, itemParentUrl, out resolvedHtml);
        }

        /// <summary>
        /// A lookup value written by the Deployer as "source id" + separator + title, turned into the
        /// target's "id;#title": the target item is the one whose MetaInfo property bag holds the
        /// source id. A value already in "id;#title" form, or of another shape, is kept; a source id
        /// no target item holds gives an empty string.
        /// </summary>
        internal static string GetResolvedLookupValue(ClientContext clientContext, string targetListId, string lookupValue)
        {
            if (lookupValue.Contains(";#"))
                return lookupValue;
            string[] parts = lookupValue.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                return lookupValue;

            var items = clientContext.Web.Lists.GetById(new Guid(targetListId)).GetItems(CamlQuery.CreateAllItemsQuery());
            clientContext.Load(items);
            clientContext.ExecuteQueryWithIncrementalRetry();
            foreach (ListItem item in items)
            {
                string propertyBag = SP2013RemoteContentsManager.GetPropertyBagxml(item);
                if (string.IsNullOrEmpty(propertyBag))
                    continue;
                var doc = new XmlDocument();
                doc.LoadXml(propertyBag);
                var spsId = doc.DocumentElement.SelectSingleNode("SpsId");
                if (spsId != null && string.Equals(spsId.InnerText, parts[0], StringComparison.OrdinalIgnoreCase))
                    return item["ID"] + ";#" + parts[1];
            }
            return string.Empty;
        }

        /// <summary>
        /// The item's field values as the Deployer stores them (read through a context of the list's site): a user by its
        /// login name (below), lookups as "id;#value" (several joined with ";#"), links as "url, description", managed
        /// metadata terms as "label|term id" (several joined with ";"), other values unchanged.
        /// </summary>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(ListItem item, MSOList spList, Talnelio.Common.SPS2003Handler.SharePointType spType)
        {
            return ConvertSPFieldValuesForDeployer(Admin.GetAuthenticatedClientContext(spList.ParentSiteUrl), item.FieldValues);
        }

        internal static object ConvertSPFieldValueForDeployer(object value)
        {
            var user = value as FieldUserValue;
            if (user != null)
                return user.LookupValue;
            var lookup = value as FieldLookupValue;
            if (lookup != null)
                return lookup.ToString2();
            var url = value as FieldUrlValue;
            if (url != null)
                return url.ToString2();
            var term = value as TaxonomyFieldValue;
            if (term != null)
                return term.ToString();
            var terms = value as TaxonomyFieldValueCollection;
            if (terms != null)
                return string.Join(";", terms.Select(t => t.ToString()));
            var lookups = value as FieldLookupValue[];
            if (lookups != null)
                return string.Join(";#", lookups.Select(l => l.ToString2()).Where(v => v != null));
            return value;
        }
    
        /// <summary>The same conversion for an item read through a context of the site.</summary>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(ClientRuntimeContext context, string siteUrl, ListItem item, bool includeHidden, Talnelio.Common.SPS2003Handler.SharePointType spType)
        {
            return ConvertSPFieldValuesForDeployer(context, item.FieldValues);
        }

        /// <summary>
        /// The values converted as above, a user by its login name as 016 gives it: the site user's, read through the context,
        /// and the lookup value only for a user the site doesn't resolve; several users as an array of them.
        /// </summary>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(ClientRuntimeContext context, IDictionary<string, object> values)
        {
            var result = new Dictionary<string, object>();
            foreach (var pair in values)
            {
                var users = pair.Value as FieldUserValue[];
                result[pair.Key] = pair.Value is FieldUserValue ? GetLoginName(context, (FieldUserValue)pair.Value)
                    : users != null ? users.Select(user => GetLoginName(context, user)).Where(login => !string.IsNullOrEmpty(login)).ToArray()
                    : ConvertSPFieldValueForDeployer(pair.Value);
            }
            return result;
        }

        private static string GetLoginName(ClientRuntimeContext context, FieldUserValue value)
        {
            try
            {
                var user = ((ClientContext)context).Web.SiteUsers.GetById(value.LookupId);
                context.Load(user, u => u.LoginName);
                context.ExecuteQuery();
                return user.LoginName;
            }
            catch (Exception)
            {
                return value.LookupValue;
            }
        }

        /// <summary>
        /// The source information store type an item's Deployer property bag entry (its source XML)
        /// names; empty when the entry names none.
        /// </summary>
        internal static string GetSourceEcmType(string propertyBagValue)
        {
            return GetSourceXmlValue(propertyBagValue, "SourceInfoStoreType");
        }

        /// <summary>The source item's unique id in the same entry.</summary>
        internal static string GetUID(string propertyBagValue)
        {
            return GetSourceXmlValue(propertyBagValue, "SourceUid");
        }

        private static string GetSourceXmlValue(string propertyBagValue, string elementName)
        {
            if (string.IsNullOrEmpty(propertyBagValue))
                return string.Empty;
            int start = propertyBagValue.IndexOf('<');
            if (start < 0)
                return string.Empty;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(propertyBagValue.Substring(start).Trim());
                XmlNode node = doc.DocumentElement == null ? null : doc.DocumentElement.SelectSingleNode(elementName);
                return node == null ? string.Empty : node.InnerText;
            }
            catch (XmlException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The values to write on the item: the list's fields among the properties, under the
        /// fields' internal names, less those nobody writes (computed, calculated, counters,
        /// attachments, user fields: PrepareOMItemUpdatePropDictForUserProperty takes those); date
        /// values as DateTime (null when empty or not a date).
        /// </summary>
        internal static Dictionary<string, object> PrepareOMItemUpdatePropDict(MSOList spList, string propertyBagMetaInfo, ListItem spItem,
            FileSystemObjectType itemType, Dictionary<string, object> properties, bool allDayEvent, bool isDiscussionItem,
            Talnelio.Common.SPS2003Handler.SharePointType spType, string sourceEcmType, bool useLinkResolverService,
            out bool reCommitProperties, bool skipReadOnly)
        {
            reCommitProperties = false;
            var result = new Dictionary<string, object>();
            if (spList.Properties == null || properties == null)
                return result;
            foreach (KeyValuePair<string, object> pair in properties)
            {
                var property = spList.Properties.FirstOrDefault(p => p.OrigName == pair.Key) ?? spList.Properties.GetPropertyByName(pair.Key);
                if (property == null)
                    continue;
                switch (property.Type)
                {
                    case PropertyType.Computed:
                    case PropertyType.Calculated:
                    case PropertyType.Counter:
                    case PropertyType.Attachments:
                    case PropertyType.User:
                    case PropertyType.UserMulti:
                        continue;
                }
                if (skipReadOnly && property.ReadOnly && property.Type != PropertyType.DateTime)
                    continue;
                object value = pair.Value;
                if (property.Type == PropertyType.DateTime && !(value is DateTime))
                {
                    DateTime date;
                    value = value != null && DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date)
                        ? (object)date : null;
                }
                result[property.OrigName] = value;
            }
            return result;
        }

        /// <summary>
        /// The user fields among the properties, under their internal names; a login is given as the
        /// id of the site's user (UpdateProps writes user fields from ids), other values unchanged.
        /// </summary>
        internal static Dictionary<string, object> PrepareOMItemUpdatePropDictForUserProperty(MSOList spList, Dictionary<string, object> properties, ClientContext clientContext)
        {
            var result = new Dictionary<string, object>();
            if (spList.Properties == null || properties == null)
                return result;
            foreach (KeyValuePair<string, object> pair in properties)
            {
                var property = spList.Properties.FirstOrDefault(p => p.OrigName == pair.Key) ?? spList.Properties.GetPropertyByName(pair.Key);
                if (property != null && (property.Type == PropertyType.User || property.Type == PropertyType.UserMulti))
                    result[property.OrigName] = pair.Value is string && (string)pair.Value != "" ? new[] { EnsureUserId(clientContext, (string)pair.Value) } : pair.Value;
            }
            return result;
        }

        private static int EnsureUserId(ClientContext clientContext, string login)
        {
            var user = clientContext.Web.EnsureUser(login);
            clientContext.Load(user);
            clientContext.ExecuteQueryWithIncrementalRetry();
            return user.Id;
        }

        /// <summary>
        /// The system fields among an item's properties: moderation status, content type name,
        /// created/modified dates, author and editor (from "id;#login" values; the login stands for
        /// the SID too), and the raw value of each user field.
        /// </summary>
        internal static void SearchSystemFields(MSOList spList, Dictionary<string, object> properties, ref ContentType contentType,
            ref int moderationStatus, ref string defaultContentType, ref MSOSPUser authorUser, ref MSOSPUser editorUser,
            ref DateTime? timeLastModified, ref DateTime? timeCreated, ref Dictionary<string, string> userFieldValues)
        {
            if (properties == null)
                return;
            foreach (KeyValuePair<string, object> pair in properties)
            {
                string fieldValue = pair.Value == null ? null : pair.Value.ToString();
                if (string.IsNullOrEmpty(fieldValue))
                    continue;
                DateTime date;
                switch (pair.Key)
                {
                    case "_ModerationStatus":
                        int status;
                        TSPModerationStatusType named;
                        if (int.TryParse(fieldValue, out status))
                            moderationStatus = status;
                        else if (Enum.TryParse(fieldValue, true, out named))
                            moderationStatus = (int)named;
                        break;
                    case "ContentType":
                        defaultContentType = fieldValue;
                        break;
                    case "Created":
                        if (DateTime.TryParse(fieldValue, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
                            timeCreated = date;
                        break;
                    case "Modified":
                        if (DateTime.TryParse(fieldValue, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
                            timeLastModified = date;
                        break;
                    case "Author":
                        authorUser = UserFromFieldValue(fieldValue);
                        break;
                    case "Editor":
                        editorUser = UserFromFieldValue(fieldValue);
                        break;
                }
                var property = spList == null || spList.Properties == null ? null : spList.Properties.FirstOrDefault(p => p.OrigName == pair.Key);
                if (property != null && (property.Type == PropertyType.User || property.Type == PropertyType.UserMulti))
                    userFieldValues[pair.Key] = fieldValue;
            }
        }

        private static MSOSPUser UserFromFieldValue(string value)
        {
            string id = string.Empty;
            string login = value;
            int separator = value.IndexOf(";#", StringComparison.Ordinal);
            if (separator >= 0)
            {
                id = value.Substring(0, separator);
                login = value.Substring(separator + 2);
            }
            return new MSOSPUser(id, login, login, login, null, null, false, false);
        }
}
}
