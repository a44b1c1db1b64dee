// Stand-in for SharePoint Server's object model (Microsoft.SharePoint): the settings and
// descriptive members of fields, content types, views, lists, files, webs, sites and the farm
// that the handler reads and copies, kept as plain in-memory values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPFileLevel
    {
        Published = 1,
        Draft = 2,
        Checkout = 255
    }

    public enum SPViewScope
    {
        Default,
        Recursive,
        RecursiveAll,
        FilesOnly
    }

    public enum DraftVisibilityType
    {
        Reader = 0,
        Author = 1,
        Approver = 2
    }

    public partial class SPField
    {
        public string AggregationFunction { get; set; }
        public bool? AllowDeletion { get; set; }
        public string AuthoringInfo { get; set; }
        public bool CanToggleHidden { get; set; } = true;
        public string DefaultFormula { get; set; }
        public string Direction { get; set; }
        public string DisplaySize { get; set; }
        public Type FieldValueType { get { return typeof(string); } }
        public bool Filterable { get; set; } = true;
        public bool FilterableNoRecurrence { get; set; } = true;
        public string IMEMode { get; set; }
        public bool Indexed { get; set; }
        public string JumpToField { get; set; }
        public bool NoCrawl { get; set; }
        public string PIAttribute { get; set; }
        public string PITarget { get; set; }
        public object PreviewValueTyped { get { return null; } }
        public string PrimaryPIAttribute { get; set; }
        public string PrimaryPITarget { get; set; }
        public bool PushChangesToLists { get; set; }
        public string RelatedField { get; set; }
        public bool Reorderable { get; set; } = true;
        public string Scope { get { return ParentList != null ? ParentList.RootFolder.ServerRelativeUrl : ParentFields != null && ParentFields.Web != null ? ParentFields.Web.ServerRelativeUrl : null; } }
        public bool ShowInListSettings { get; set; } = true;
        public bool ShowInVersionHistory { get; set; } = true;
        public bool Sortable { get; set; } = true;
        public string SourceId { get; set; }
        public string TranslationXml { get; set; }
        public string TypeDisplayName { get { return TypeAsString; } }
        public string TypeShortDescription { get { return TypeAsString; } }
        public bool UsedInWebContentTypes { get; set; }
        public int Version { get; set; } = 1;
        public string XPath { get; set; }
    }

    public partial class SPFieldLookup
    {
        public bool CountRelated { get; set; }
    }

    public class SPXmlDocumentCollection : List<string>
    {
        public void Delete(string namespaceUri) { RemoveAll(d => d.Contains("\"" + namespaceUri + "\"")); }
    }

    public partial class SPContentType
    {
        public string DisplayFormTemplateName { get; set; } = "ListForm";
        public string DisplayFormUrl { get; set; } = "";
        public string DocumentTemplate { get; set; } = "";
        public string DocumentTemplateUrl { get { return DocumentTemplate; } }
        public string EditFormTemplateName { get; set; } = "ListForm";
        public string EditFormUrl { get; set; } = "";
        public string NewDocumentControl { get; set; } = "";
        public string NewFormTemplateName { get; set; } = "ListForm";
        public string NewFormUrl { get; set; } = "";
        public bool RequireClientRenderingOnNew { get; set; }
        public string Scope { get { return ParentList != null ? ParentList.RootFolder.ServerRelativeUrl : "/"; } }
        public int Version { get; set; }
        public SPFieldLinkCollection FieldLinks { get; } = new SPFieldLinkCollection();
        public SPXmlDocumentCollection XmlDocuments { get; } = new SPXmlDocumentCollection();
        public SPContentType Parent { get; set; }

        public string SchemaXml
        {
            get
            {
                return "<ContentType ID=\"" + Id + "\" Name=\"" + SecurityElement.Escape(Name) + "\" Group=\"" + SecurityElement.Escape(Group ?? "") + "\"><FieldRefs>"
                    + string.Concat(FieldLinks.Select(l => "<FieldRef ID=\"{" + l.Id + "}\" Name=\"" + SecurityElement.Escape(l.Name) + "\" />")) + "</FieldRefs></ContentType>";
            }
        }
    }

    public partial class SPFeatureDefinition
    {
        public bool ActivateOnDefault { get; set; } = true;
        public List<SPFeatureDependency> ActivationDependencies { get; } = new List<SPFeatureDependency>();
        public bool AutoActivateInCentralAdmin { get; set; }
        public string ReceiverAssembly { get; set; }
        public string ReceiverClass { get; set; }
        public SPFeatureScope Scope { get; set; } = SPFeatureScope.Web;
        public Guid SolutionId { get; set; }
        public Version Version { get; set; } = new Version(1, 0, 0, 0);
        public string GetTitle(System.Globalization.CultureInfo culture) { return DisplayName; }
        public string GetDescription(System.Globalization.CultureInfo culture) { return DisplayName; }
        public SPElementDefinitionCollection GetElementDefinitions(System.Globalization.CultureInfo culture) { return new SPElementDefinitionCollection(); }
    }

    public enum SPFeatureScope
    {
        ScopeInvalid,
        Farm,
        WebApplication,
        Site,
        Web
    }

    public class SPFeatureDependency
    {
        public Guid FeatureId { get; set; }
    }

    public class SPElementDefinition
    {
        public string ElementType { get; set; }
        public XmlNode XmlDefinition { get; set; }
    }

    public class SPElementDefinitionCollection : List<SPElementDefinition>
    {
    }

    public class SPFeatureDefinitionCollection : List<SPFeatureDefinition>
    {
        public SPFeatureDefinition this[Guid featureId] { get { return this.FirstOrDefault(f => f.Id == featureId); } }
    }

    public partial class SPQuery
    {
        public bool DatesInUtc { get; set; }
        public bool ExpandUserField { get; set; }
        public bool IncludeAllUserPermissions { get; set; }
        public bool IncludeAttachmentUrls { get; set; }
        public bool IncludeAttachmentVersion { get; set; }
        public bool IncludePermissions { get; set; }
        public bool IndividualProperties { get; set; }
        public int MeetingInstanceId { get; set; }
        public bool RecurrenceOrderBy { get; set; }
    }

    public partial class SPView
    {
        public string Aggregations { get; set; }
        public string AggregationsStatus { get; set; }
        public string BaseViewID { get; set; } = "1";
        public SPContentTypeId ContentTypeId { get; set; }
        public bool DefaultViewForContentType { get; set; }
        public bool EditorModified { get; set; }
        public string Formats { get; set; }
        public bool IncludeRootFolder { get; set; }
        public SPFileLevel Level { get; set; } = SPFileLevel.Published;
        public bool MobileDefaultView { get; set; }
        public bool MobileView { get; set; }
        public string ModerationType { get; set; }
        public string OpenApplicationExtension { get; set; }
        public bool OrderedView { get; set; }
        public bool PersonalView { get; set; }
        public string PropertiesXml { get { return SchemaXml; } }
        public bool ReadOnlyView { get; set; }
        public bool RecurrenceRowset { get; set; }
        public bool RequiresClientIntegration { get; set; }
        public string RowLimitExceeded { get; set; }
        public SPViewScope Scope { get; set; }
        public string StyleID { get; set; }
        public bool Threaded { get; set; }
        public string ToolbarTemplateName { get; set; }
        public string ToolbarType { get; set; } = "Standard";
        public string Type { get; set; } = "HTML";
        public string ViewData { get; set; }
        public SPViewCollection Views { get { return ParentList.Views; } }
        public void ApplyStyle(SPViewStyle style) { StyleID = style.ID.ToString(); }

        public SPView Clone(string strNewViewName, uint iNewRowLimit, bool bNewPaged, bool bMakeNewViewDefault)
        {
            var names = new System.Collections.Specialized.StringCollection();
            names.AddRange(ViewFields.ToArray());
            return ParentList.Views.Add(strNewViewName, names, Query, iNewRowLimit, bNewPaged, bMakeNewViewDefault);
        }
    }

    public class SPViewStyle
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }

    public class SPViewStyleCollection : List<SPViewStyle>
    {
        public SPViewStyle StyleByID(int id) { return this.FirstOrDefault(s => s.ID == id); }
    }

    public partial class SPViewCollection
    {
        public enum SPViewType
        {
            None,
            Html,
            Grid,
            Calendar,
            Recurrence,
            Chart,
            Gantt
        }

        public SPList List { get { return _list; } }

        public static string SPViewTypeToString(SPViewType type)
        {
            return type.ToString().ToUpperInvariant();
        }
    }

    public partial class SPList
    {
        public bool AllowMultiResponses { get; set; }
        public SPBasePermissions AnonymousPermMask64 { get; set; }
        public SPUser Author { get { return ParentWeb.Site.Owner; } }
        public Guid DefaultContentApprovalWorkflowId { get; set; }
        public string Direction { get; set; } = "none";
        public DraftVisibilityType DraftVersionVisibility { get; set; }
        public bool EnableSyndication { get; set; } = true;
        public DateTime LastItemDeletedDate { get; set; } = DateTime.MinValue;
        public bool MultipleDataList { get; set; }
        public bool Ordered { get; set; }
        public string ParentWebUrl { get { return ParentWeb.ServerRelativeUrl; } }
        public SPPermissionCollection Permissions { get { return new SPPermissionCollection(this); } }
        public int ReadSecurity { get; set; } = 1;
        public bool ServerTemplateCanCreateFolders { get { return BaseType == SPBaseType.DocumentLibrary; } }
        public bool ShowUser { get; set; } = true;
        public long Version { get; private set; } = 1;
        public void EnsureRssSettings() { }
    }

    public partial class SPListCollection
    {
        public bool IncludeRootFolder { get; set; }

        public SPList GetList(Guid uniqueID, bool fetchMetadata, bool fetchSecurityData)
        {
            return this[uniqueID];
        }
    }

    public partial class SPListItem
    {
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask) { return true; }
        public SPFileLevel Level { get { return File != null ? File.Level : SPFileLevel.Published; } }
        public bool MissingRequiredFields { get { return Fields.Any(f => f.Required && this[f.InternalName] == null); } }
        public SPModerationInformation ModerationInformation { get; set; }
        public Microsoft.SharePoint.Workflow.SPWorkflowCollection Workflows { get; } = new Microsoft.SharePoint.Workflow.SPWorkflowCollection();

        /// <summary>The item as a z:row element of its field values.</summary>
        public string Xml
        {
            get
            {
                var sb = new StringBuilder("<z:row xmlns:z=\"#RowsetSchema\"");
                foreach (SPField f in Fields)
                {
                    object value = this[f.InternalName];
                    if (value != null)
                        sb.Append(" ows_").Append(f.InternalName).Append("=\"").Append(SecurityElement.Escape(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))).Append('"');
                }
                return sb.Append(" />").ToString();
            }
        }
    }

    public class SPModerationInformation
    {
        public string Comment { get; set; }
        public SPModerationStatusType Status { get; set; }
    }

    public partial class SPListItemCollection
    {
        public string Xml
        {
            get { return "<rs:data xmlns:rs=\"urn:schemas-microsoft-com:rowset\" ItemCount=\"" + Count + "\">" + string.Concat(_items.Select(i => i.Xml)) + "</rs:data>"; }
        }
    }

    public partial class SPListItemVersion
    {
        public SPFieldCollection Fields { get { return ListItem == null ? null : ListItem.Fields; } }
        public string Url { get { return ListItem == null ? null : ListItem.Url; } }
    }

    public partial class SPFile
    {
        public Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            return Web.GetLimitedWebPartManager(ServerRelativeUrl, scope);
        }

        public bool InDocumentLibrary { get { return Item != null && Item.ParentList.BaseType == SPBaseType.DocumentLibrary; } }
        public SPFileLevel Level { get; set; } = SPFileLevel.Published;
        public string ProgID { get; set; } = "";
        public string UIVersionLabel { get { return MajorVersion + "." + MinorVersion; } }
        public void TakeOffline() { }
    }

    public partial class SPFileVersion
    {
        public string CheckInComment { get; set; }
        public DateTime Created { get; set; }
        public SPUser CreatedBy { get; set; }
        public int Size { get; set; }
        public string Url { get; set; }
    }

    public partial class SPFolder
    {
        public Guid ContainingDocumentLibrary { get { return List != null && List.BaseType == SPBaseType.DocumentLibrary ? List.ID : Guid.Empty; } }
        public IList<SPContentType> ContentTypeOrder { get { return List == null ? new List<SPContentType>() : List.ContentTypes.ToList(); } }
        public IList<SPContentType> UniqueContentTypeOrder { get; set; } = new List<SPContentType>();
        public string SiteImageUrl { get; set; } = "";
        public void MoveTo(string strNewUrl) { }
    }

    public partial class SPGroup
    {
        public string Xml
        {
            get { return "<Group ID=\"" + ID + "\" Name=\"" + SecurityElement.Escape(Name) + "\" Description=\"" + SecurityElement.Escape(Description) + "\" />"; }
        }
    }

    public partial class SPGroupCollection
    {
        public bool Contains(SPGroup group) { return _groups.Contains(group); }

        public SPGroupCollection GetCollection(string[] names)
        {
            return new SPGroupCollection(_web, _groups.Where(g => names.Contains(g.Name, StringComparer.OrdinalIgnoreCase)));
        }

        public string Xml { get { return "<Groups>" + string.Concat(_groups.Select(g => g.Xml)) + "</Groups>"; } }
    }

    public partial class SPUserCollection
    {
        public string Xml
        {
            get
            {
                return "<Users>" + string.Concat(_users.Select(u => "<User ID=\"" + u.ID + "\" Name=\"" + SecurityElement.Escape(u.Name) + "\" LoginName=\"" + SecurityElement.Escape(u.LoginName) + "\" Email=\"" + SecurityElement.Escape(u.Email) + "\" />")) + "</Users>";
            }
        }
    }

    public partial class SPRoleAssignment
    {
        public void ImportRoleDefinitionBindings(SPRoleDefinitionBindingCollection roleDefinitionBindings)
        {
            foreach (SPRoleDefinition r in roleDefinitionBindings)
                RoleDefinitionBindings.Add(r);
        }
    }

    public partial class SPRoleAssignmentCollection
    {
        public SPSecurableObject Parent { get { return _owner; } }
    }

    public partial class SPRoleDefinitionCollection
    {
        public void DeleteById(int id) { _roles.RemoveAll(r => r.Id == id); }

        public string Xml
        {
            get { return "<RoleDefinitions>" + string.Concat(_roles.Select(r => "<RoleDefinition ID=\"" + r.Id + "\" Name=\"" + SecurityElement.Escape(r.Name) + "\" Description=\"" + SecurityElement.Escape(r.Description) + "\" BasePermissions=\"" + (ulong)r.BasePermissions + "\" />")) + "</RoleDefinitions>"; }
        }
    }

    public partial class SPRoleCollection
    {
        public SPRole this[string name] { get { return this.First(r => r.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
        public string Xml { get { return "<Roles>" + string.Concat(this.Select(r => r.Xml)) + "</Roles>"; } }
    }

    /// <summary>A permission level seen through the old (2003) role API.</summary>
    public class SPRole
    {
        internal SPRole(SPRoleDefinition definition) { Definition = definition; }
        internal SPRoleDefinition Definition { get; private set; }
        public int ID { get { return Definition.Id; } }
        public string Name { get { return Definition.Name; } }
        public string Description { get { return Definition.Description; } }
        public SPRights PermissionMask { get { return (SPRights)(ulong)Definition.BasePermissions; } }
        public SPWeb ParentWeb { get { return Definition.Web; } }

        /// <summary>Users holding this permission level on the web.</summary>
        public SPUserCollection Users
        {
            get { return new SPUserCollection(ParentWeb, ParentWeb.RoleAssignments.Where(a => a.RoleDefinitionBindings.Contains(Definition)).Select(a => a.Member).OfType<SPUser>()); }
        }

        /// <summary>Groups holding this permission level on the web.</summary>
        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(ParentWeb, ParentWeb.RoleAssignments.Where(a => a.RoleDefinitionBindings.Contains(Definition)).Select(a => a.Member).OfType<SPGroup>()); }
        }

        public void AddGroup(SPGroup group)
        {
            var assignment = new SPRoleAssignment(group);
            assignment.RoleDefinitionBindings.Add(Definition);
            ParentWeb.RoleAssignments.Add(assignment);
        }

        public void RemoveGroup(SPGroup group)
        {
            foreach (SPRoleAssignment a in ParentWeb.RoleAssignments.Where(x => x.Member == group))
                a.RoleDefinitionBindings.Remove(Definition);
        }

        public void Update() { }
        public string Xml { get { return "<Role ID=\"" + ID + "\" Name=\"" + SecurityElement.Escape(Name) + "\" Description=\"" + SecurityElement.Escape(Description) + "\" />"; } }
    }

    [Flags]
    public enum SPRights : ulong
    {
        EmptyMask = 0,
        FullMask = 9223372036854775807
    }

    /// <summary>Old-style (2003) permissions of a web or list, as XML.</summary>
    public class SPPermissionCollection
    {
        private readonly SPSecurableObject _owner;

        internal SPPermissionCollection(SPSecurableObject owner) { _owner = owner; }

        public string Xml
        {
            get
            {
                return "<Permissions>" + string.Concat(_owner.RoleAssignments.Select(a => "<Permission MemberID=\"" + a.Member.ID + "\" Mask=\""
                    + a.RoleDefinitionBindings.Aggregate(0UL, (m, r) => m | (ulong)r.BasePermissions) + "\" />")) + "</Permissions>";
            }
        }

        public string Xml2 { get { return Xml; } }
    }

    public partial class SPRegionalSettings
    {
        public short AdjustHijriDays { get; set; }
        public short AlternateCalendarType { get; set; }
        public short Collation { get; set; } = 25;
        public short FirstWeekOfYear { get; set; }
        public bool ShowWeeks { get; set; }
        public short WorkDays { get; set; } = 62;

        public static SPLanguageCollection GlobalInstalledLanguages
        {
            get { return new SPLanguageCollection { new SPLanguage { LCID = 1033, DisplayName = "English" } }; }
        }
    }

    public class SPLanguage
    {
        public int LCID { get; set; }
        public string DisplayName { get; set; }
    }

    public class SPLanguageCollection : List<SPLanguage>
    {
    }

    public partial class SPTimeZone
    {
        public SPTimeZoneInformation Information { get; } = new SPTimeZoneInformation();
    }

    public partial class SPWebTemplate
    {
        public int Configuration { get; set; }
        public string DisplayCategory { get; set; }
        public string FilterCategories { get; set; }
        public int Id { get { return ID; } }
        public string ImageUrl { get; set; }
        public bool IsRootWebOnly { get; set; }
        public bool IsSubWebOnly { get; set; }
        public string ProvisionClass { get; set; }
    }

    public partial class SPListTemplate
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public SPListTemplateType Type { get; set; }
        public Guid FeatureId { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public bool Hidden { get; set; }
        public SPBaseType BaseType { get; set; }
    }

    public class SPListTemplateCollection : List<SPListTemplate>
    {
        public SPListTemplate this[string name] { get { return this.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
    }

    public partial class SPSiteAdministration
    {
        public void Delete() { _site.Delete(); }
    }

    public partial class SPContentDatabase
    {
        public SPSiteCollection Sites { get { return SPFarm.Local.WebApplications.First().Sites; } }
    }

    public partial class SPWebCollection
    {
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            SPWeb parent = _webs.Count > 0 ? _webs[0] : null;
            if (parent == null)
                throw new InvalidOperationException("No web to add to.");
            string path = strWebUrl.StartsWith("/") ? strWebUrl : parent.Site.ServerRelativeUrl.TrimEnd('/') + "/" + strWebUrl;
            string parentPath = path.Substring(0, path.TrimEnd('/').LastIndexOf('/'));
            SPWeb actualParent = parent.Site.OpenWeb(parentPath.Length == 0 ? "/" : parentPath);
            SPWeb web = actualParent.AddWeb(path.Substring(path.TrimEnd('/').LastIndexOf('/') + 1), strTitle, strDescription, nLCID, strWebTemplate, useUniquePermissions, bConvertIfThere);
            _webs.Add(web);
            return web;
        }
    }

    public partial class SPSite
    {
        public static bool Exists(Uri uri)
        {
            SPWebApplication app = SPFarm.Local.FindWebApplication(uri.ToString());
            return app != null && app.Sites.Find(uri.ToString()) != null;
        }

        public static bool ValidateDomainCompatibility(string firstUrl, string secondUrl)
        {
            return new Uri(firstUrl).Host.Equals(new Uri(secondUrl, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(secondUrl).Host : new Uri(firstUrl).Host, StringComparison.OrdinalIgnoreCase);
        }

        public SPListTemplateCollection GetCustomListTemplates(SPWeb web) { return new SPListTemplateCollection(); }
        public DateTime LastContentModifiedDate { get { return RootWeb.LastItemModifiedDate; } }
        public string PortalName { get; set; }
        public string PortalUrl { get; set; }
    }

    public partial class SPWeb
    {
        public bool AllowAnonymousAccess { get; set; }
        public bool Exists { get { return true; } }
        public SPPermissionCollection Permissions { get { return new SPPermissionCollection(this); } }
        public SPRoleCollection Roles { get { var roles = new SPRoleCollection(); roles.AddRange(RoleDefinitions.Select(r => new SPRole(r))); return roles; } }
        public SPViewStyleCollection ViewStyles { get; } = new SPViewStyleCollection();

        /// <summary>The site's user information list, made on first use.</summary>
        public SPList SiteUserInfoList
        {
            get
            {
                SPWeb root = Site.RootWeb;
                SPList list = root.Lists.TryGetList("User Information List");
                if (list == null)
                    list = root.Lists[root.Lists.Add("User Information List", "", SPListTemplateType.GenericList)];
                return list;
            }
        }

        public void ApplyWebTemplate(string strWebTemplate) { WebTemplate = strWebTemplate; }

        /// <summary>The gallery list of the given type in the root web, made on first use.</summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            SPWeb root = Site.RootWeb;
            string title = typeCatalog.ToString();
            return root.Lists.TryGetList(title) ?? root.Lists[root.Lists.Add(title, "", SPListTemplateType.DocumentLibrary)];
        }
    }
}
