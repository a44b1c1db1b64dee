using System;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Names, XPath expressions, CAML fragments, property-bag keys and log texts of the handler.
    /// The update XPaths match the ChangeLog/Field layout that AddListEntry reads.
    /// </summary>
    public static partial class Constants
    {
        public const string ADD_LIST_RSS_SETTINGS = "Add list rss settings {0}";
        public const string ADD_LIST_RSS_SETTINGS_COMPLETED = "Add list rss settings completed {0}";
        public const string ADD_LIST_RSS_SETTINGS_COMPLETED_FAIL = "Add list rss settings completed fail {0}";
        public const string ADD_RSS_SETTINGS_LIST = "Add rss settings list {0}";
        public const string CACHE_RSS_DESCRIPTION = "vti_rss_ChannelDescription";
        public const string CACHE_RSS_DISPLAY_IN_PAGE_LISTING = "vti_rss_DisplayOnQuicklaunch";
        public const string CACHE_RSS_DISPLAY_RSS_ICON = "vti_rss_DisplayRssIcon";
        public const string CACHE_RSS_DOCUMENT_ENCLOSURE_SETTINGS = "vti_rss_DocumentAsEnclosure";
        public const string CACHE_RSS_DOCUMENT_LINK_SETTINGS = "vti_rss_DocumentAsLink";
        public const string CACHE_RSS_IMAGE_URL = "vti_rss_ChannelImageUrl";
        public const string CACHE_RSS_LIMIT_DESCRIPTION = "vti_rss_LimitDescriptionLength";
        public const string CACHE_RSS_MAX_DAYS = "vti_rss_DayLimit";
        public const string CACHE_RSS_MAX_ITEM = "vti_rss_ItemLimit";
        public const string CACHE_RSS_TITLE = "vti_rss_ChannelTitle";
        public const string CAML_ITEM_GUID_QUERY_PATTERN = "UniqueId";
        public const string CAML_RECURSIVE_LIST_PATTERN = "Scope=\"RecursiveAll\"";
        public const string CAML_RECURSIVE_QUERY_PATTERN = "<Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where>";
        public const string CategoryBucketID = "CategoryBucketID";
        public const string CategoryIdPath = "CategoryIdPath";
        public const string CategoryName = "CategoryName";
        public const string ConstNoneIndexableWeb = "NoIndex";
        public const string DOCUMENT_X_RECORD_CONTENT_TYPE = "Document Set";
        public const string ERROR_FETCH_FOLDERS_TO_DEPLOY = "Error fetch folders to deploy {0}";
        public const string EXPARSED_FIELD = "MetaInfo";
        public const string FETCH_LIST_RSS_SETTINGS = "Fetch list rss settings {0}";
        public const string FETCH_LIST_RSS_SETTINGS_COMPLETED = "Fetch list rss settings completed {0}";
        public const string FETCH_RSS_FIELD_COLUMN = "Fetch rss field column {0}";
        public const string FETCH_RSS_SETTINGS_LIST = "Fetch rss settings list {0}";
        public const string FIELD_SEPARATOR = ",";
        public const string IsBucketWeb = "IsBucketWeb";
        public const string PROPERTIES_ATTRIBUTE_DESCRIPTION_NAME = "Description";
        public const string PROPERTIES_ATTRIBUTE_LANGUAGE_NAME = "Language";
        public const string PROPERTIES_ATTRIBUTE_SITEURL_NAME = "SiteUrl";
        public const string PROPERTIES_ATTRIBUTE_THEME_NAME = "Theme";
        public const string PROPERTIES_ATTRIBUTE_TITLE_NAME = "Title";
        public const string PROPERTIES_TAG = "Properties";
        public const string Properties = "Field";
        public const string RSS_FIELD_COLUMN_VIEW_NAME = "RssView";
        public const string SDC_LINK_INFO_TAG = "<SdcLinkInfo>";
        public const string SEPARATOR = "/";
        public const string SITE_CANNT_FOUND_IN_THIS_COLLECTION = "Site cannt found in this collection {0}";
        public const string SOURCE_URL_NODE_XPATH = "//SourceUrl";
        public const string SitePublishingTemplateId = "SitePublishingTemplateId";
        public const string TARGET_FEILD_PATH = "FileRef";
        public const string TargetSourceXmlGeneratorsHash = "{6C3F4A61-0F3B-4E43-9A2D-1B7E0C9A5D21}";
        public const string URL_PREFIX = "url=";
        public const string UsedInAutocat = "UsedInAutocat";
        public const string Value = "Field[@Name='FileSystemObjectType']";
        public const string Workflows = "Workflows";
        public const string backslash = "\\";
        public const string xQuery_ItemProperty_OID = "Field[@Name='ID']";

        public static class CS_XmlSchemaFields
        {
            public const string Email = "Email";
            public const string Id = "Id";
            public const string IsDomainGroup = "IsDomainGroup";
            public const string IsSiteAdmin = "IsSiteAdmin";
            public const string LoginName = "LoginName";
            public const string Name = "Name";
            public const string Notes = "Notes";
            public const string Sid = "Sid";
        }

        public static class CS_XmlSchemaTags
        {
            public const string CachedUsersTag = "CachedUsers";
            public const string RoleCollectionTag = "Roles";
            public const string RootTag = "Root";
            public const string UserCollectionTag = "Users";
            public const string UserTag = "User";
        }

        public static class LogCategories
        {
            public const string Migration = "Migration";
        }

        /// <summary>Log and fault texts of the users-and-groups calls.</summary>
        public static class Sps2
        {
            public const string CNT_ADDING_USERS_TO_GROUEP = "Adding users to grouep {0} {1}";
            public const string CNT_ADDING_USERS_TO_GROUEP_FAILED = "Adding users to grouep failed: {0}";
            public const string CNT_ADDING_USER_COLLECTION_TO_GROUP_FAILED = "Adding user collection to group failed: {0}";
            public const string CNT_ADDING_USER_TO_GROUPE = "Adding user to groupe {0} {1}";
            public const string CNT_FOUND_X_USERS_FROM_GROUEP = "Found x users from grouep {0} {1}";
            public const string CNT_GETTING_USERS_FROM_GROUEP = "Getting users from grouep {0} {1}";
            public const string CNT_GROUEP_X_HAS_Y_USERS = "Grouep x has y users {0} {1}";
            public const string CNT_GROUP_OBJECT_NOT_FOUND = "Group object not found: {0}";
            public const string CNT_GROUP_USERS_COUNT = "Group users count {0} {1}";
            public const string CNT_GROUP_X_HAS_Y_USERS = "Group x has y users {0} {1}";
            public const string CNT_REMOTE_ADDING_GROUP_TO_ROLE_FAILED = "Remote adding group to role failed: {0}";
            public const string CNT_REMOTE_ADDING_USER_COLLECTION_TO_ROLE_FAILED = "Remote adding user collection to role failed: {0}";
            public const string CNT_REMOTE_BREAKING_PERMISSIONS_INHERITANCE_FAILED = "Remote breaking permissions inheritance failed: {0}";
            public const string CNT_REMOTE_DEPLOYER_ERROR_MESSAGE = "Remote deployer error message: {0}";
            public const string CNT_REMOTE_REMOVING_GROUP_FROM_ROLE_FAILED = "Remote removing group from role failed: {0}";
            public const string CNT_REMOTE_REMOVING_USER_COLLECTION_FROM_ROLE_FAILED = "Remote removing user collection from role failed: {0}";
            public const string CNT_REMOVING_USERS_FROM_GROUEP_FAILED = "Removing users from grouep failed: {0}";
            public const string CNT_REMOVING_USER_COLLECTION_FROM_GROUP_FAILED = "Removing user collection from group failed: {0}";
        }
    }
}
