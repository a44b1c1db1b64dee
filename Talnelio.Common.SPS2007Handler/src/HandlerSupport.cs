using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;

/// <summary>
/// Scope in which an item update overwrites the current version instead of adding one; the
/// handler opens it around UpdateOverwriteVersion.
/// </summary>
internal sealed class OverwriteScope : IDisposable
{
    public void Dispose()
    {
    }
}

namespace Talnelio.Common
{
    /// <summary>
    /// Data-contract serialization of the values the handler keeps in property bags.
    /// </summary>
    public static class WCFUtils
    {
        public static string Serialize(object value)
        {
            if (value == null)
                return null;
            var serializer = new DataContractSerializer(value.GetType());
            var sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                serializer.WriteObject(writer, value);
            return sb.ToString();
        }

        public static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);
            var serializer = new DataContractSerializer(typeof(T));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                return (T)serializer.ReadObject(reader);
        }
    }
}

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Error the handler raises for a request it cannot carry out; the message is formatted with
    /// the given arguments.
    /// </summary>
    public class DeployerException : Exception
    {
        public DeployerException(string message) : base(message) { }
        public DeployerException(string message, params object[] args) : base(args == null || args.Length == 0 ? message : string.Format(message, args)) { }
        public DeployerException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Element names of the list commit result XML.</summary>
    internal static class CommitEntryXmlMembers
    {
        internal const string ELEM_COMMIT_LIST_TO_X_N_Y = "CommitList";
        internal const string ELEM_ADD_COLUMN_N_Y = "AddColumn";
        internal const string ELEM_UPDATE_COLUMN_N_Y = "UpdateColumn";
        internal const string ELEM_REMOVE_COLUMN_N_Y = "RemoveColumn";
        internal const string ELEM_COLUMN = "Column";
        internal const string ELEM_FIELD = "Field";
        internal const string OBJECT_ID = "ObjectID";
        internal const string TYPE_TITLE = "Title";
        internal const string TYPE_DESCRIPTION = "Description";
        internal const string TYPE_DIRECTION = "Direction";
        internal const string TYPE_HIDDEN = "Hidden";
        internal const string TYPE_ORDERED = "Ordered";
        internal const string TYPE_SHOW_USER = "ShowUser";
        internal const string TYPE_ATTACHMENTS = "EnableAttachments";
        internal const string TYPE_VERSIONING = "EnableVersioning";
        internal const string TYPE_ENABLE_MINOR_VERSIONS = "EnableMinorVersions";
        internal const string TYPE_MODERATION = "EnableModeration";
        internal const string TYPE_FORCE_CHECKOUT = "ForceCheckout";
        internal const string TYPE_ON_QUICK_LAUNCH = "OnQuickLaunch";
        internal const string TYPE_MULTIPLE_DATA_LIST = "MultipleDataList";
        internal const string TYPE_ALLOW_MULTI_RESPONSES = "AllowMultiResponses";
        internal const string TYPE_ENABLE_ASSIGNED_TO_EMAIL = "EnableAssignedToEmail";
        internal const string TYPE_DRAFT_VERSION_VISUBILITY = "DraftVersionVisibility";
    }

    /// <summary>Attribute names of the field XML read and written by CommitFieldChanges.</summary>
    internal static class XmlAttributeHelper
    {
        internal const string AttributeInternalName = "Name";
        internal const string AttributeObjectId = "ID";
    }

    /// <summary>Field, attribute and message names of the Lists-style XML.</summary>
    internal static class Consts
    {
        internal const string kConstExceptionFileIsNotFound = "The file {0} was not found.";
        internal const string kFieldType_Taxonomy = "TaxonomyFieldType";
        internal const string kFieldType_TaxonomyMulti = "TaxonomyFieldTypeMulti";
        internal const string kField_FieldInfo_Att = "Field";
        internal const string kField_SelectionGroup_Att = "UserSelectionScope";
        internal const string kField_SelectionMode_Att = "UserSelectionMode";
        internal const string kSPList_ListInfo_Att = "List";
        internal const string keyId = "ID";
        internal const string keyName = "Name";
    }

    /// <summary>Internal names of fields the moderation code sets.</summary>
    internal static class FieldNames
    {
        internal const string ContentType = "ContentType";
        internal const string ContentTypeId = "ContentTypeId";
        internal const string ModifiedBy = "Modified_x0020_By";
    }

    /// <summary>Web property-bag keys and XML names of the source XML generators kept per list.</summary>
    internal static class ConstValues
    {
        internal const string LISTS = "Talnelio_Lists";
        internal const string SOURCE_XML_GENERATOR = "_SourceXmlGenerator";
        internal const string MIGRATION_COLLECTION = "MigrationCollection";
        internal const string ID_ATTRIBUTE = "Uid";
        internal const string FILTER_NAME_KEY_SEPERATOR = "|";
    }

    /// <summary>Element and attribute names of the role assignment XML.</summary>
    internal static class AssignmentsXmlConst
    {
        internal const string RoleAssignmentsMarker = "RoleAssignments";
        internal const string RoleDefinitionBindingsMarker = "RoleAssignment";
        // The names ApplyRoleAssignmentsXml reads, so that written assignments can be applied again.
        internal const string MemberAtribute = "principalId";
        internal const string RoleDefinitionIdAtribute = "roleDefId";
    }

    /// <summary>Names the SharePoint 2007 utilities use to reach a feature's list schema.</summary>
    internal static class Strings
    {
        internal const string SchemaXmlFileName = "schema.xml";
        internal const string InternalAPIGetClassType = "Microsoft.SharePoint.SPUtility";
        internal const string InternalAPIGetAPIMethod = "GetListSchemaXml";
    }

    /// <summary>Keys of the navigation flags returned by GetNavigationFlags.</summary>
    internal static class TalnelioBranding
    {
        internal const string SubNavigation = "SubNavigation";
        internal const string CurrentNavigation = "CurrentNavigation";
    }

    /// <summary>Page file properties that carry web-part zone and master page information.</summary>
    internal static class TalnelioStrings
    {
        internal const string ItemZones = "vti_zones";
        internal const string MasterPageUrl = "vti_masterurl";
    }

    internal static class RemoteHelpers
    {
        internal const string UrlPathSeparatorString = "/";
    }

    internal static class NetworkConstants
    {
        /// <summary>Prefix of claims-encoded login names.</summary>
        internal const string SPImmutableIdPrefix = "i:0#.f|";
    }

    /// <summary>Copies users and webs into the data contract classes sent to the Deployer.</summary>
    internal static class UserHelper
    {
        internal static TSPUser GetUserInfo(SPUser user)
        {
            if (user == null)
                return null;
            return new TSPUser
            {
                Id = user.ID,
                LoginName = user.LoginName,
                Name = user.Name,
                Email = user.Email,
                IsSiteAdmin = user.IsSiteAdmin,
                IsDomainGroup = user.IsDomainGroup
            };
        }

        internal static TSPWeb Export(SPWeb web)
        {
            return new TSPWeb
            {
                Id = web.ID,
                Title = web.Title,
                Description = web.Description,
                Url = web.Url,
                Author = GetUserInfo(web.Author),
                Language = web.Language,
                HasUniqueRoleAssignments = web.HasUniqueRoleAssignments,
                HasUniqueRoleDefinitions = web.HasUniqueRoleDefinitions,
                AllowAnonymousAccess = web.AllowAnonymousAccess,
                WebTemplateId = web.WebTemplateId,
                WebTemplate = web.WebTemplate,
                Configuration = (short)web.Configuration,
                CurrentUser = GetUserInfo(web.CurrentUser)
            };
        }
    }

    /// <summary>
    /// Creates the list items of a meeting workspace from their source values.
    /// </summary>
    internal class RemoteDeployerStreaming
    {
        /// <summary>
        /// Adds an item of the named content type to the list (in the folder, when given) and
        /// sets the values of the properties whose names are fields of the list.
        /// </summary>
        internal SPListItem qb(SPList list, SPFolder folder, int itemId, string contentTypeName, SPFileSystemObjectType objectType,
            Dictionary<string, object> properties, object content, bool overwrite, string author, string editor, bool systemUpdate)
        {
            SPListItem item = folder == null ? list.Items.Add() : list.Items.Add(folder.ServerRelativeUrl, objectType, null);
            SPContentType contentType = string.IsNullOrEmpty(contentTypeName) ? null : list.ContentTypes[contentTypeName];
            if (contentType != null)
                item["ContentTypeId"] = contentType.Id;
            foreach (KeyValuePair<string, object> property in properties)
            {
                if (list.Fields.ContainsField(property.Key))
                {
                    SPField field = list.Fields.GetField(property.Key);
                    if (!field.ReadOnlyField)
                        item[field.InternalName] = property.Value;
                }
            }
            if (systemUpdate)
                item.SystemUpdate(false);
            else
                item.Update();
            return item;
        }
    }

    public partial class RemoteDeployerService
    {
        /// <summary>
        /// The internal name SharePoint gives a field whose title has characters that are not
        /// allowed in names: each such character becomes _xHHHH_.
        /// </summary>
        private static string modNameDiffFromTitle(string fieldName)
        {
            var sb = new StringBuilder();
            foreach (char c in fieldName)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                    sb.Append(c);
                else
                    sb.AppendFormat("_x{0:x4}_", (int)c);
            }
            return sb.ToString();
        }
    }
}

internal partial class SharePointHelper
{
    /// <summary>
    /// The site collections of a web application as RootSite entries: ids, URL, root web title,
    /// content database and language.
    /// </summary>
    internal static IEnumerable<Talnelio.Common.SPS2007Handler.RootSite> WebApplicationAsRootSiteCollectionLiteGet(Microsoft.SharePoint.Administration.SPWebApplication webApp)
    {
        var rootSites = new List<Talnelio.Common.SPS2007Handler.RootSite>();
        foreach (SPSite site in webApp.Sites)
        {
            using (site)
            {
                rootSites.Add(new Talnelio.Common.SPS2007Handler.RootSite
                {
                    Id = site.ID,
                    RootSiteId = site.RootWeb.ID,
                    VirtualServerID = webApp.Id,
                    Url = site.Url,
                    Title = site.RootWeb.Title,
                    SiteDbName = site.ContentDatabase.Name,
                    LCID = (int)site.RootWeb.Language
                });
            }
        }
        return rootSites;
    }

    /// <summary>
    /// Writes the deployed property values into the item. Author, editor, dates, content type and
    /// approval values are handed back to the caller, which applies them after the values; the
    /// other entries go into the fields of the same name (lookups resolved to the target list),
    /// or, with accessPropertyBag, into the property bag when no such field exists.
    /// </summary>
    internal static void SetListItemProperties(SPListItem spItem, bool accessPropertyBag, Dictionary<string, object> properties,
        ref SPContentType type, ref SPModerationStatusType approvalStatus, ref string approvalComment,
        ref SPPrincipal authorGroup, ref SPPrincipal editorGroup, ref DateTime? lastModified, ref DateTime? createdDate,
        bool optionUseLinkResolverService)
    {
        if (properties == null)
            return;
        SPWeb web = spItem.Web;
        var values = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);

        SPUser editor;
        DateTime? modified;
        ExtractAuthorAndDate(web, values, out editor, out modified);
        if (editor != null)
            editorGroup = editor;
        if (modified != null)
            lastModified = modified;
        ApplyAllDayEventTimeZone(values, web.RegionalSettings.TimeZone);
        FixDiscussionReplyParent(values, spItem.ParentList);

        foreach (KeyValuePair<string, object> pair in values)
        {
            string name = DecodeXmlEscapedName(pair.Key);
            object value = pair.Value;
            string stringValue = value as string;
            switch (name)
            {
                case "Author":
                    if (!string.IsNullOrEmpty(stringValue))
                        authorGroup = GetOrEnsureUser(web, stringValue);
                    continue;
                case "Editor":
                    if (!string.IsNullOrEmpty(stringValue))
                        editorGroup = GetOrEnsureUser(web, stringValue);
                    continue;
                case "Created":
                    if (value is DateTime)
                        createdDate = (DateTime)value;
                    else if (!string.IsNullOrEmpty(stringValue))
                        createdDate = DateTime.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
                    continue;
                case "Modified":
                    if (value is DateTime)
                        lastModified = (DateTime)value;
                    else if (!string.IsNullOrEmpty(stringValue))
                        lastModified = DateTime.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
                    continue;
                case "ContentType":
                    if (!string.IsNullOrEmpty(stringValue) && spItem.ParentList.ContentTypes[stringValue] != null)
                        type = spItem.ParentList.ContentTypes[stringValue];
                    continue;
                case "_ModerationStatus":
                    SPModerationStatusType status;
                    if (stringValue != null && Enum.TryParse(stringValue, true, out status))
                        approvalStatus = status;
                    continue;
                case "_ModerationComments":
                    approvalComment = stringValue;
                    continue;
            }

            if (!spItem.Fields.ContainsField(name))
            {
                if (accessPropertyBag)
                {
                    if (spItem.File != null)
                        spItem.File.Properties[name] = value;
                    else
                        spItem.Properties[name] = value;
                }
                continue;
            }

            SPField field = spItem.Fields.GetField(name);
            if (field.ReadOnlyField)
                continue;
            if (field.Type == SPFieldType.Lookup && stringValue != null)
                value = ResolveListLookupValue(web, spItem.ParentList, stringValue);
            spItem[field.InternalName] = value;
        }
    }

    /// <summary>
    /// Field values keyed by internal name. With valuesInUtc false, dates are turned to UTC, except
    /// the start and end dates of all-day events, which keep their calendar day.
    /// </summary>
    private static Dictionary<string, object> ConvertFieldValues(Dictionary<SPField, object> fieldValues, bool valuesInUtc, bool isAllDayEvent)
    {
        var result = new Dictionary<string, object>();
        foreach (KeyValuePair<SPField, object> pair in fieldValues)
        {
            object value = pair.Value;
            bool allDayDate = isAllDayEvent && (pair.Key.Id == SPBuiltInFieldId.StartDate || pair.Key.Id == SPBuiltInFieldId.EndDate);
            if (!valuesInUtc && !allDayDate && value is DateTime)
                value = ((DateTime)value).ToUniversalTime();
            result[pair.Key.InternalName] = value;
        }
        return result;
    }
}
