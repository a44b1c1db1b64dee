using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
  /// <summary>
  /// Contract for reading from and writing to one SharePoint server. The same interface serves
  /// either end of a move, and Location tells the two apart.
  /// </summary>
  public interface ISPSContentsManager : IDisposable
  {
    SPS2003NetworkConfiguration NetworkConfiguration
    {
      get;
      set;
    }

    SPSTemplateManager TemplateManager
    {
      get;
    }

    /// <summary>
    /// Both getter and setter are exposed, so callers can change how many times an operation is
    /// retried.
    /// </summary>
    int MaxRetries
    {
      get;
      set;
    }

    bool SupportUpdateOleDocumentMetadata
    {
      get;
    }

    int RegistrationTimeOut
    {
      get;
    }

    /// <summary>
    /// In order to add logging this property is set prior to any call to SharePoint service.
    /// Location indicates to the service if this service represents Source or Target service.
    /// </summary>
    Location Location
    {
      // The property is write-only, so an implementation cannot be asked which end it serves.
      set;
    }

    IExecutionReport ExecutionReport
    {
      get;
      set;
    }
    bool CheckPermissions(string sharepointBuildVersion, bool lite);
    void GetUsersOfDomainsAsync(ADSecurityEntityCollectionSync globalUsers);
    /// <summary>
    /// Method reads all source items and retrieves them (can set ad list processed to true only when finishes to readit from target server)
    /// </summary>
    bool RefreshUsersOfAD(ADSecurityEntityCollectionSync globalUsers);

    void ImportUsersFromXmlAsync(ADSecurityEntityCollectionSync globalUsers);
    void ImportUsersFromXml(string xmlpath, ADSecurityEntityCollectionSync globalUsers);

    void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers);

    List<MetaDataDefaults> GetMetaDataDefaults(SPList list, string folderName);
    bool RenameList(Site parentSite, SPList list, string newName);
    bool RenameFolder(Item item, string newName);
    bool RenameFile(ListItem item, string newName);

    /// <summary>
    /// Creates the source ct's at target
    /// </summary>
    /// <param name="addedProperty">addedProperty is used in case the target list existed before deployment</param>
    void CreateContentTypeInList(SPList list, bool isNewlyCreatedList,
        Dictionary<string, string> addedProperty);

    bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns);

    string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField);

    /// <summary>
    /// Updates/creates RSS settings in the list
    /// </summary>
    void CreateRssSettingsInList(SPList list);
    /// <summary>
    /// This overload controls with a flag whether an existing list is returned. The next overload
    /// takes the error from an earlier attempt instead.
    /// </summary>
    SPList CreateList(SPList listToCreate, bool retrieveExisting, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject);
    SPList CreateList(SPList listToCreate, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject);
    SPList CreateListFromListTemplate(Site parentSite, string title, string templateName);
    void AddViewsToList(SPList listToCreate);
    Folder CreateFolder(Folder folder);

    List<ListItemCollection> PutVersionsInBatch(List<ListItemCollection> destItems);
    /// <summary>
    /// Lists are passed back as results rather than updated in place, so callers should use the
    /// returned collection.
    /// </summary>
    ListItemCollection PutVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime);

    Item SetFolderProperties(Folder folder);
    bool SetListProperties(SPList list);

    bool CheckOut(string documentUrl);
    bool CheckIn(string documentUrl, string comment);

    Dictionary<string, string[]> GetBlockedFileExtensions();
    SPWebTemplateCollection GetWebTemplates(uint lcid);
    void LoadDefaultResources();
    SPLanguage[] GetLanguages();

    Site CreateSubSite(Site site, int lcid, string siteTemplateName, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId);
    bool DeleteProperty(SPList list, Property prop);
    List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName);
    List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId);
    bool CreateProperty(SPList list, Property prop);
    bool UpdateProperty(SPList list, Property prop);
    Dictionary<string, string> GetUpdatedPropertyName(string listUrl);
    bool UpdatePropertySet(SPList list, PropertyCollection newPropSet, bool isRemoveUnusedProperty);
    Item SetItemProperty(Item item);
    bool DeleteList(SPList list);
    bool DeleteDocument(Item item);
    bool DeleteDocument(Item item, string siteurl, string listguid);
    bool DeleteFolder(Item item);
    bool DeleteSite(string url);

    VirtualServer FindCurrentVirtualServer(string relevantUrl);

    void SetSiteTitleAndDesc(string siteUrl, int lcid, string title, string description, bool inheritNavigation);
    Site CreateRootSite(Site site, SPWebTemplate webTemplate, Site portalSite, ErrorInfo priorError);

    string AddAttachment(Item item, string attachmentUrl, string filename, NetworkCredential attachmentCredentials);
    byte[] GetAttachmentBinaryData(ListItem item, string attachmentUrl, NetworkCredential attachmentCredentials);

    void UpdateACL(ISPSecurityElement listOrSite);
    SPRole CreateSiteGroup(Site site, SPRole role);
    void RemoveSiteGroup(Site site, string roleName);
    void UpdateSiteGroup(Site site, SPRole role);
    void UpdateSiteGroup(Site site, SPRole role, string newRoleName);

    /// <summary>
    /// Create group and return a copy of the created group
    /// </summary>
    /// <param name="site">the site in which the group is checked for existence</param>
    /// <param name="csGroup">SPGroup</param>
    /// <returns>returned newly created group</returns>
    SPGroup CreateCrossSiteGroup(Site site, SPGroup csGroup);
    void RemoveCrossSiteGroup(Site site, string groupName, string groupUid);
    /// <summary>
    /// Updates a cross-site group, currently only description and permission level can be changed - no members are added at this point
    /// </summary>
    /// <param name="getExistingGroupById">True if group is to be fetched by id.</param>
    void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById);
    void UpdateCrossSiteGroup(Site site, SPGroup group);
    /// <summary>
    /// Add a user to the site
    /// </summary>
    /// <param name="site">The site on which to perform the operation</param>
    /// <param name="user">The user to add</param>
    void AddUserToSite(Site site, SPUser user);
    void SetSecurityInheritance(ISPSecurityElement listOrSite, bool inherit);

    bool CheckIfSiteQuotaAvailable(Site site, ulong docSize);

    Site GetSite(Site partialSite, bool lite, bool readNavigation);
    SiteCollection GetRootSitesLite(VirtualServer virtualServer);
    SiteCollection GetSubSites(Site site, bool lite, string specificItemUrl, bool readNavigation);
    SiteCollection GetRootSites(VirtualServer virtualServer);

    void UpdatePropSetCache(SPList list);
    SPList GetList(Site parentSite, Guid guid);
    SPList GetList(SPList partialList, int[] listTemplateIds);
    SPHandlerViewCollection GetViews(SPList partialList);
    SPListCollection GetLists(Site site, bool showHiddenLists, string itemUrl, bool updatelrsdb);
    SPListCollection GetLists(Site site, bool lite, bool showHiddenLists, string itemUrl, int[] listTemplateIds, bool updatelrsdb);
    Dictionary<string, string> GetMetaData(Site site);

    ItemCollection GetItemsAndProperties(SPList list, Folder folder);
    ItemCollection GetItemsAndProperties(SPList list, Folder folder, bool readVersions);
    ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props);
    /// <summary>
    /// Each overload adds optional reads on top of the previous one. Pass false for any flag whose
    /// data is not needed.
    /// </summary>
    ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions,
        bool readOnlyFolders);
    ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, string specificItemUrl, bool updateLrsDB);
    ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions,
        bool readOnlyFolders, bool readSecurity, bool readDiscussionWithItems);
    Item GetListItem(Item item);
    ListItemCollection GetDocumentVersions(Item document);
    FileDetailsCollection GetAttachmentCollection(ListItem item);
    #region SP_HANDLER_2003_NET_1_4 user&roles
    SPUserCollection FindUsers(Site site, string keyword);
    SPUserCollection GetUserCollectionFromSite(Site site, bool useCache);
    #endregion SP_HANDLER_2003_NET_1_4 user&roles

    #region 1.4 net config
    string[] GetServerNames();
    IDictionary<string, VirtualServer> GetVirtualServers(bool useNetConfigCache);
    #endregion // 1.4 net config

    SPRole GetSiteGroup(Site site, string roleName);
    SPGroup GetCrossSiteGroup(Site site, string groupName);
    SPRoleCollection GetSiteGroupsFromSite(Site site);
    SPGroupCollection GetCrossSiteGroupsFromSite(Site site);
    SPGroupCollection GetPartialGroupsFromSite(Site site);

    SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite);

    List<string> GetTrustedDomainList(NetworkCredential networkCredential);

    void WriteItemSourceToPropertyBag(ISPSecurityElement item);

    /// <summary>
    /// Problems are reported through the errors array rather than by a false result. Check it even
    /// when a collection comes back.
    /// </summary>
    TzSPWebPartCollection GetPageWebParts(string siteUrl, string pageUrl, string listGuid, string webRelativeUrl, string owner, out string[] errors);
    string[] GetZoneInfoProgId(string siteUrl, string pageUrl);
    /// <param name="warning">
    /// One of the reasons the function fails is that the
    /// destination is read-only and WebPart change result
    /// can only be stored to database file. In that case
    /// all web parts are successfully added, but the
    /// destination page is read-only, so their properties 
    /// cannot be set. This function returns true in such
    /// a case, but sets the warning string to an appropriate
    /// warning.
    /// </param> 
    bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, out TzSPWebPartCollection newWebParts, out string warning);
    /// <summary>
    /// The out parameters follow the same rules as AddWebPartsToPage. A true result can still carry
    /// a warning.
    /// </summary>
    bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts,
                                   bool isEnterpriseWikiSite, 
                                   bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out
      string warning);
    bool RemoveExistingWebParts(string siteUrl, string pageUrl);

    void UpdateQuickLaunch(Site commitSite, string quickLaunch,
        bool inheritCurrentNavigation,
        bool includeSubSiteNavigation,
        bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid);

    List<string> UpdateTopNavigationBar(Site commitSite, string topNavigationBar,
        bool includeSubSiteNavigation,
        bool includePageNavigation, bool onTopNavigationBar, bool inheritParentNavigationBar,
      bool isParentDeploySourceNull,  Hashtable excludedUrlsWithGuid);

    /// <summary>
    /// Fired when site data is being read (reflects the whole read phase in size)
    /// </summary>
    event EventHandler<SiteEventArgs> SiteRead;

    #region Cross SharePoint Link  

    bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl);
    bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl);

    #endregion // Cross SharePoint Link


    #region SP2007

    /// <summary>
    /// Update group data
    /// </summary>
    /// <param name="siteUrl">Url of the site</param>
    /// <param name="groupId">new id of group</param>
    /// <param name="newName">new name of group</param>
    /// <param name="newDesciption">new description of group</param>
    /// <param name="newOwnerId">new owner id of group</param>
    /// <param name="newOwnerName">new owner name of group</param>
    /// <param name="ownerType">new owner type of group</param>
    void UpdateGroupData(string siteUrl, int groupId, string newName, string newDesciption, int newOwnerId, string newOwnerName, string ownerType);

    /// <summary>
    /// Add every UserInfo object in the collection to the selected group
    /// </summary>
    /// <param name="siteUrl">The URL of the site where the CS group is</param>
    /// <param name="groupName">The CS group name</param>
    /// <param name="usersInfoXml">The collection of UserInfo objects</param>
    void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml);

    /// <summary>
    /// Remove every UserInfo object in the collection from the selected group
    /// </summary>
    /// <param name="siteUrl">The URL of the site where the CS group is</param>
    /// <param name="groupName">The CS group name</param>
    /// <param name="usersInfoXml">The collection of UserInfo objects</param>
    void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml);

    void SetSiteGroupAssociation(Site site, SPGroup group, int groupAssociation);

    void SetSiteGroupCreation(Site site, SPGroup group);


    /// <summary>
    /// itemVersionNumber is passed by ref, so the caller's variable may hold a new value when the
    /// call returns.
    /// </summary>
    bool UpdateTargetItemPropertiesIncremental(InfoItem sourceItem, string parentWeb, string parentListId, ListItem convertedItem, bool requireVersionNumberOnly, ref int itemVersionNumber);

    /// <summary>
    /// Mehtod checks if item is allready on server and populated at Mem (snapshot probably)
    /// </summary>
    bool ItemExistsOffline(string parentWeb, string parentList, string parentListId, string uniqueProperty);

    /// <summary>
    /// Method fetches and populate at mem items for specific list
    /// </summary>
    bool FetchAndFillTargetListItems(string parentWeb, string parentListUrl, string parentListId, string uniqueProperty);

    /// <summary>
    /// Method validates if specific site has already been cached at any point during the deployment
    /// </summary>
    bool EntryForListExists(string parentWeb, string list, string listId);

    /// <summary>
    /// Check if url is valid and exist
    /// </summary>
    bool IsValidUrl(string url);
    #endregion // SP2007
  }

  /// <summary>
  /// These values carry no explicit numbers, so their order is their value. SP2016 and SP2019 come
  /// after the cloud and remote entries, so a numeric comparison such as "at least SP2013" does not
  /// mean "newer than SP2013".
  /// </summary>
  public enum SharePointType
  {
    SP2003,
    SP2007,
    SP2010,
    SP2013,
    Office365,
    SPRemote,
    SPS2013Remote,
    SPS2013Online,

    SP2016,
    SP2019,
    // The names 043's contents manager, feature manager and CSOM handler compare with.
    Item,
    SPFoundation2013,
    SPF2016,
    _2013OnpremMt,
    _2013OnpremStMt,
    // The names 043's template manager compares with.
    SP2010Admin,
    SP2010Online
  }

  [Serializable]
  public enum PrefixType
  {
    ExplicitInclusion,
    WildcardInclusion,
    Exclusion
  }

  [Serializable]
  public enum PropertyType
  {
    Counter,
    DateTime,
    User,
    ModStat,
    Computed,
    Calculated,
    Integer,
    BigInt,
    Text,
    Choice,
    MultiChoice,
    Note,
    File,
    Lookup,
    Number,
    Currency,
    Boolean,
    URL,
    Attachments,
    Guid,
    Recurrence,
    CrossProjectLink,
    Threading,
    ContentTypeId,
    ThreadIndex,
    LayoutVariationsField,
    Image,
    HTML,
    SummaryLinks,
    AllDayEvent,
    ContentTypeIdFieldType,
    LookupMulti,
    UserMulti,
    TargetTo,
    WorkflowEventType,
    WorkflowStatus,
    GridChoice,
    PageSeparator,
    OutcomeChoice,
    Undefined,
    TaxonomyField,
    Geolocation,
    Thumbnail,
    PublishingHyperLink,
    FullHtml,
    URLWithDescription,
    File_ComputedFileLeafRef,
    Author
  }

  /// <summary>
  /// Several names share one number, for example 200, 201, 202, 204, 207, 210, 211, 212 and 119.
  /// ToString on such a value may return any of its names. Two case labels in one switch cannot use
  /// names that share a value.
  /// </summary>
  public enum SPListTemplateType
  {
    /// <summary>
    /// Zero is also the default of an unset field of this type. InvalidType (-1) is kept apart from
    /// it.
    /// </summary>
    NoListTemplate = 0,
    InvalidType = -1,
    DocumentLibrary = 101,
    Survey = 102,
    Links = 103,
    Announcements = 104,
    Contacts = 105,
    Events = 106,
    Tasks = 107,
    HierarchyTasks = 171,
    DiscussionBoard = 108,
    PictureLibrary = 109,
    DataSources = 110,
    WebTemplateCatalog = 111,
    UserInformation = 112,
    WebPartCatalog = 113,
    ListTemplateCatalog = 114,
    XMLForm = 115,
    MasterPageCatalog = 116,
    NoCodeWorkflows = 117,
    WorkflowProcess = 118,
    WebPageLibrary = 119,
    CustomGrid = 120,
    SolutionCatalog = 121,
    NoCodePublic = 122,
    ThemeCatalog = 123,
    GenericList = 100,
    Agenda = 201,
    Meetings = 200,
    MeetingSeriesList = 200,
    MeetingUser = 202,
    AreaDocumentLibrary = 200,
    PortalSitesList = 300,
    PersonalDocumentLibrary = 2002,
    PrivateDocumentLibrary = 2003,
    MeetingAgenda = 201,
    MeetingAttendees = 202,
    Decision = 204,
    MeetingDecisions = 204,
    MeetingEnd = 212,
    MeetingEvents = 200,
    MeetingMax = 299,
    MeetingObjective = 207,
    MeetingObjectives = 207,
    MeetingStart = 200,
    MeetingTextbox = 210,
    MeetingThingsToBring = 211,
    MeetingWorkspacePages = 212,
    TextBox = 210,
    ThingsToBring = 211,
    WorkflowHistory = 140,
    GanttTasks = 150,
    Posts = 301,
    Comments = 302,
    Categories = 303,
    IssueTracking = 1100,
    AdminTasks = 1200,
    HealthReports = 1221,
    HealthRules = 1220,
    CallTrack = 404,
    Circulation = 405,
    Timecard = 420,
    Holidays = 421,
    Whereabouts = 403,
    Facility = 402,
    HomePageLibrary = 212,
    IMEDic = 499,
    DataConnectionLibrary = 130,
    WikiPageLibrary = 119,
    PagesLibrary = 850,
    MicroFeedList = 544,
    LanguageAndTranslators = 1301,
    StatusList = 432,

    ExternalList = 600,

  }

  /// <summary>
  /// Enum of the base types
  /// </summary>
  public enum SPBaseType
  {
    /// <summary>
    /// Negative means no base type. The value 2 is named Unused, and the numbers 0 to 5 stay fixed
    /// as declared.
    /// </summary>
    UnspecifiedBaseType = -1,
    GenericList = 0,
    DocumentLibrary = 1,
    Unused = 2,
    DiscussionBoard = 3,
    Survey = 4,
    Issue = 5
  }
  /// <summary>
  /// The negative values are chosen so they do not collide with SPListTemplateType numbers when
  /// either is cast to int. They also stay clear of -1 and 0 there.
  /// </summary>
  public enum SPDeployerListTemplateType
  {
    AreaListings = -2,
    SPS2003ListTemplate = -3
  }

  public enum NoteTextTypeEnum
  {
    PlainText,
    RichText,
    EnhancedRichText,
    Unknown
  }

  /// <summary>
  /// There is no member with value 0, so default(LookupToChoice) matches no name.
  /// </summary>
  public enum LookupToChoice
  {
    LeaveAsIs = 1,
    Modify = 3
  }

  /// <summary>
  /// Enum of user selection modes.
  /// </summary>
  public enum UserSelectionMode
  {
    PeopleOnly = 0,
    PeopleAndGroups = 1,
    Unknown = 2
  }

  /// <summary>
  /// Steps are listed in the order they complete. Comparing two values with &lt; or &gt; relies on
  /// this declaration order.
  /// </summary>
  internal enum SubSiteProgress
  {
    NotStarted,
    DoneCreateSite,
    DoneSetTemplate,
    DoneSetSiteTitleAndDesc,
    DonePortalLink,
    DonePermissionInheritance,
    DoneUpdateACL
  }

  /// <summary>
  /// Like SubSiteProgress, the declaration order gives the sequence of states, ending with Done.
  /// </summary>
  enum SiteCreationState
  {
    CreateSite,
    RefreshUsers,
    UpdatePermissions,
    Done
  }

  /// <summary>
  /// These values carry no explicit numbers, so adding a member anywhere except the end renumbers
  /// the ones after it.
  /// </summary>
  public enum UploadMethod
  {
    TzWinHttp,     //Client method
    TzWinHttp23,   //TzWinHttp23 is special for 2003 - should be used for WebDAV on FEs servers for version 2.0.
    XmlHttpOld,    //XmlHttpOld is the same as XmlHttp (for 2003) in the UX (but is not removed for back compatibility).
    HttpWebRequestPUT,
    HttpWebRequestFPSE, //Server method
    Database,

  }

  public enum StatusCodeEnum
  {
    INFO,
    SUCCEEDED,
    WARNING,
    FAILED
  }

  public enum Location
  {
    Source,
    Target
  }
}
