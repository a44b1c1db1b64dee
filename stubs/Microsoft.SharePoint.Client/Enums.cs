// Stand-in for SharePoint Online's client object model: the enumerations and small value types the
// project's code uses.
using System;

namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
    public enum BaseType { None = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5 }
    public enum ListTemplateType
    {
        InvalidType = -1, NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103,
        Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109,
        XMLForm = 115, WebPageLibrary = 119, Posts = 301, Comments = 302, Categories = 303, IssueTracking = 1100,
        TasksWithTimelineAndHierarchy = 171
    }
    [Flags]
    public enum AddFieldOptions { DefaultValue = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4, AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16, AddFieldCheckDisplayName = 32 }
    public enum FieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8,
        Number = 9, Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14, MultiChoice = 15,
        GridChoice = 16, Calculated = 17, File = 18, Attachments = 19, User = 20, Recurrence = 21, CrossProjectLink = 22,
        ModStat = 23, Error = 24, ContentTypeId = 25, PageSeparator = 26, ThreadIndex = 27, WorkflowStatus = 28,
        AllDayEvent = 29, WorkflowEventType = 30, Geolocation = 31, OutcomeChoice = 32, MaxItems = 33
    }
    public enum RoleType { None = 0, Guest = 1, Reader = 2, Contributor = 3, WebDesigner = 4, Administrator = 5, Editor = 6 }
    public enum PermissionKind
    {
        EmptyMask = 0, ViewListItems = 1, AddListItems = 2, EditListItems = 3, DeleteListItems = 4, ApproveItems = 5,
        OpenItems = 6, ViewVersions = 7, DeleteVersions = 8, CancelCheckout = 9, ManagePersonalViews = 10,
        ManageLists = 12, ViewFormPages = 13, AnonymousSearchAccessList = 14, Open = 17, ViewPages = 18,
        AddAndCustomizePages = 19, ApplyThemeAndBorder = 20, ApplyStyleSheets = 21, ViewUsageData = 22,
        CreateSSCSite = 23, ManageSubwebs = 24, CreateGroups = 25, ManagePermissions = 26, BrowseDirectories = 27,
        BrowseUserInfo = 28, AddDelPrivateWebParts = 29, UpdatePersonalWebParts = 30, ManageWeb = 31,
        AnonymousSearchAccessWebLists = 32, UseClientIntegration = 37, UseRemoteAPIs = 38, ManageAlerts = 39,
        CreateAlerts = 40, EditMyUserInfo = 41, EnumeratePermissions = 63, FullMask = 65
    }
    public enum CheckOutType { Online = 0, Offline = 1, None = 2 }
    public enum CheckinType { MinorCheckIn = 0, MajorCheckIn = 1, OverwriteCheckIn = 2 }
    public enum ViewType { None = 0, Html = 1, Grid = 2048, Calendar = 524288, Recurrence = 8193, Chart = 131072, Gantt = 67108864 }
    public enum ViewScope { DefaultValue = 0, Recursive = 1, RecursiveAll = 2, FilesOnly = 3 }
    public enum TemplateFileType { StandardPage = 0, WikiPage = 1, FormPage = 2, ClientSidePage = 3 }
    [Flags]
    public enum MoveOperations { None = 0, Overwrite = 1, AllowBrokenThumbnails = 8, BypassApprovePermission = 64 }
    public enum DraftVisibilityType { Reader = 0, Author = 1, Approver = 2 }
    public enum FeatureDefinitionScope { None = 0, Farm = 1, Site = 2, Web = 3 }

    [Serializable]
    public struct ContentTypeIdValue { }

    [Serializable]
    public class ContentTypeId
    {
        public ContentTypeId(string id) { StringValue = id; }
        public string StringValue { get; private set; }
        public override string ToString() { return StringValue; }
    }

    public class ResourcePath
    {
        private ResourcePath(string decodedUrl) { DecodedUrl = decodedUrl; }
        public string DecodedUrl { get; private set; }
        public static ResourcePath FromDecodedUrl(string decodedUrl) { return new ResourcePath(decodedUrl); }
    }

    /// <summary>The permission bits of a role; each PermissionKind is one bit (PermissionKind - 1).</summary>
    [Serializable]
    public class BasePermissions
    {
        public uint High { get; set; }
        public uint Low { get; set; }

        public void Set(PermissionKind perm)
        {
            if (perm == PermissionKind.FullMask) { High = 0x7FFFFFFF; Low = 0xFFFFFFFF; return; }
            if (perm == PermissionKind.EmptyMask) { High = 0; Low = 0; return; }
            var bit = (int)perm - 1;
            if (bit < 32) Low |= 1u << bit; else High |= 1u << (bit - 32);
        }

        public bool Has(PermissionKind perm)
        {
            if (perm == PermissionKind.EmptyMask) return true;
            if (perm == PermissionKind.FullMask) return High == 0x7FFFFFFF && Low == 0xFFFFFFFF;
            var bit = (int)perm - 1;
            return bit < 32 ? (Low & (1u << bit)) != 0 : (High & (1u << (bit - 32))) != 0;
        }

        public void Clear(PermissionKind perm)
        {
            var bit = (int)perm - 1;
            if (bit < 32) Low &= ~(1u << bit); else High &= ~(1u << (bit - 32));
        }

        public void ClearAll() { High = 0; Low = 0; }
    }
}
