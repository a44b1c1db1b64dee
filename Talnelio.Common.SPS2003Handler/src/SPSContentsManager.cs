/*
 * Forms the shared base of a SharePoint contents manager whose concrete subclasses supply the
 * site, list, item, security, navigation and web-part operations through the abstract members. The
 * constructor stores the network configuration and global AD user list, logs the accounts in use,
 * builds the web, SQL and SPS helpers, and then reads settings from Options: the custom template
 * path, paging limits, timeouts clamped to Int32.MaxValue, the remote service credential and a
 * DNS-to-NetBIOS domain map. Replacing NetworkConfiguration moves the Modified subscription so
 * that helpers and caches are rebuilt whenever the active configuration changes. The concrete
 * helpers test AD connectivity, check the Central Admin site, gather users from local, AD and XML
 * sources into a shared ADSecurityEntityCollectionSync, and rewrite user names through the domain
 * map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Configuration;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Security;
using Talnelio.Common.Threading;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler {
    /// <summary>
    /// Depicts the SharePoint Migration functionalities
    /// </summary>
    public abstract partial class SPSContentsManager : SPSContentsManagerBase, ISPSContentsManager, IDisposable {
        #region Public Senders

        /// <summary>
        /// Stays null unless the DNSToNetBiosMapping option yields at least one valid
        /// "domain:netbios" pair; ResolveDnstoNetBiosMapping returns names unchanged while it is
        /// null.
        /// </summary>
        public Dictionary<string, string> DomainToNetBiosMapping;

        #endregion Public Senders

        #region Private Fields

        /// <summary>
        /// Its keys are what GetAllNewlyAddedListProperties returns, copied into a new array so
        /// callers cannot change the dictionary through the result.
        /// </summary>
        private readonly Dictionary<string, string> _addedProperties = new Dictionary<string, string>();

        private readonly Dictionary<string, List<PropsToAddedByProperyMapping>> _allListAddedProperty =
            new Dictionary<string, List<PropsToAddedByProperyMapping>>();

        private Dictionary<string, string> _addedPropertybyMapping;
        private string _queryOrderBy;
        private string _queryOrderByForItems;
        private string _specificItemUrl;

        /// <summary>
        /// Maps a culture name to a numeric locale id; the comparer ignores case under the current
        /// culture, so "PT-BR" finds the "pt-br" entry. Region-specific keys sit beside bare
        /// language keys, so "zh" and "zh-tw" resolve to different ids.
        /// </summary>
        private Dictionary<string, int> CultureNameToLocaleIdMapping =
            new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase) {
                { "ar", 1025 },
                { "bg", 1026 },
                { "ca", 1027 },
                { "zh", 2052 },
                { "zh-tw", 1028 },
                { "hr", 1050 },
                { "cs", 1029 },
                { "da", 1030 },
                { "nl", 1043 },
                { "en", 1033 },
                { "et", 1061 },
                { "fi", 1035 },
                { "fr", 1036 },
                { "de", 1031 },
                { "el", 1032 },
                { "he", 1037 },
                { "hi", 1081 },
                { "hu", 1038 },
                { "it", 1040 },
                { "ja", 1041 },
                { "kk", 1087 },
                { "ko", 1042 },
                { "lv", 1062 },
                { "lt", 1063 },
                { "nb", 1044 },
                { "pl", 1045 },
                { "pt-br", 1046 },
                { "pt", 2070 },
                { "ro", 1048 },
                { "ru", 1049 },
                { "sr", 2074 },
                { "sk", 1051 },
                { "sl", 1060 },
                { "es", 3082 },
                { "sv", 1053 },
                { "th", 1054 },
                { "tr", 1055 },
                { "uk", 1058 }
            };

        #endregion Private Fields

        #region Internal Fields

        protected List<RenamedListCol> RenamedListColumns = new List<RenamedListCol>();

        #endregion Internal Fields

        #region Constructor

        protected SPSContentsManager(SPS2003NetworkConfiguration netConfig,
            ADSecurityEntityCollection globalADUserList) {
            // Both values are stored first because the logging, the helper rebuild and the option
            // reading below all go through NetworkConfig.
            this.GlobalADUserList = globalADUserList;
            this.NetworkConfig = netConfig;

            // Only the user name and domain of the global credentials are written; the same text
            // goes to the execution report when one is attached, hence the null-conditional call.
            Log.WriteLine("SPS2003Handler", "Credentials: UserName:'{0}' - Domain:'{1}'",
                this.NetworkConfig.GlobalCredentials.UserName, this.NetworkConfig.GlobalCredentials.Domain);
            this.ExecutionReport?.AddEntry(ExecutionReportEntryType.Info, "Credentials: UserName:'{0}' - Domain:'{1}'",
                this.NetworkConfig.GlobalCredentials.UserName, this.NetworkConfig.GlobalCredentials.Domain);

            // Records the account the process itself runs under, taken from the USERDOMAIN
            // environment variable and Environment.UserName.
            Log.WriteLine("SPS2003Handler", "Local User: {0}\\{1}", Environment.GetEnvironmentVariable("USERDOMAIN"),
                Environment.UserName);
            this.ExecutionReport?.AddEntry(ExecutionReportEntryType.Info, "Local User: {0}\\{1}",
                Environment.GetEnvironmentVariable("USERDOMAIN"), Environment.UserName);

            if (this.NetworkConfig.IgnoreServerCertificates) {
                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => { return true; };
            }

            // Builds the web, SQL and SPS helpers from the configuration just stored and clears
            // the cache, the same work a later Modified event triggers.
            this.netConfig_Modified();

            // Any failure while reading options is logged and swallowed, so construction still
            // completes; settings read before the failure keep their new values and the rest keep
            // their defaults.
            try {
                // Forces appSettings to be re-read from the configuration file instead of served
                // from the cached copy, so edits made while the process runs are seen.
                ConfigurationManager.RefreshSection("appSettings");
                string tempCustomTemplateXml = Options.OptionCustomXmlTemplate;

                // A null option keeps whatever CustomTemplateXml already holds.
                if (tempCustomTemplateXml != null) this.CustomTemplateXml = tempCustomTemplateXml;

                // A relative template path is tried first against the current working directory,
                // then against the folder from Utils.GetExeFilePath; e.g. "Templates\custom.xml"
                // becomes the first full path that exists, and if neither exists the relative path
                // is kept as it is.
                if (!String.IsNullOrEmpty(this.CustomTemplateXml) &&
                    !Path.IsPathRooted(this.CustomTemplateXml)) {
                    if (File.Exists(Path.GetFullPath(this.CustomTemplateXml))) {
                        this.CustomTemplateXml = Path.GetFullPath(this.CustomTemplateXml);
                    }
                    else if (File.Exists(Path.Combine(Utils.GetExeFilePath(), this.CustomTemplateXml))) {
                        this.CustomTemplateXml = Path.Combine(Utils.GetExeFilePath(), this.CustomTemplateXml);
                    }
                }

                string tempIgnoreInvalidUserTypeValues = Options.OptionIgnoreInvalidUserTypeValues.ToString();
                // TryParse writes straight into the field, and the && keeps it true only when
                // parsing succeeded and the value was true, so "True" gives true while an
                // unparseable text gives false.
                this.IgnoreInvalidUserTypeValues = Boolean.TryParse(tempIgnoreInvalidUserTypeValues, out this.IgnoreInvalidUserTypeValues) && this.IgnoreInvalidUserTypeValues;

                if (Boolean.TryParse("", out bool optimizeConnectionProcessingMode) && optimizeConnectionProcessingMode) {
                    this.NetworkConfig.CurrentProxyHandlingMode = ProxyHandlingMode.CopyOfOriginal;
                }

                // A value that does not parse as an int leaves the existing MaxItemCountInLists
                // untouched; the same rule holds for MaxRowToRead below.
                if (Int32.TryParse(Options.OptionMaxItemCountInLists, out int optionMaxItemCountInLists)) {
                    this.MaxItemCountInLists = optionMaxItemCountInLists;
                }

                if (Int32.TryParse(Options.OptionNumberOfListItemsToRead, out int optionMaxRowToRead)) {
                    this.MaxRowToRead = optionMaxRowToRead;
                }

                string tempGlobalListItemCollectionPositionNext =
                    Options.OptionListItemCollectionPositionNext;

                // A null option keeps the existing GlobalListItemCollectionPositionNext.
                if (tempGlobalListItemCollectionPositionNext != null)
                    this.GlobalListItemCollectionPositionNext = tempGlobalListItemCollectionPositionNext;

                // The option type is wider than int, so values above Int32.MaxValue are clamped
                // instead of wrapping in the cast; e.g. 3000000000 becomes 2147483647.
                this.NetworkConfig.ReadingADBaseTimeOutInSeconds =
                    Options.OptionReadingADBaseTimeOutInSeconds > Int32.MaxValue
                        ? Int32.MaxValue
                        : (Int32) Options.OptionReadingADBaseTimeOutInSeconds;

                // When the SPS helper yields both a user name and a password, a credential built
                // from them is used for remote services; if either is empty, the target
                // credentials of the configuration passed in are used.
                this.SPSUtils.GetCredentials(out string credentialsUsername, out string credentialsPassword);
                if (!String.IsNullOrEmpty(credentialsUsername) && !String.IsNullOrEmpty(credentialsPassword)) {
                    this.NetworkConfig.RemoteServiceCredential =
                        UserImpersonation.CreateCredential(credentialsUsername, credentialsPassword);
                }
                else {
                    this.NetworkConfig.RemoteServiceCredential = netConfig.TargetCredentials;
                }

                // Clamped the same way as the AD read timeout above.
                this._registrationTimeOut = Options.OptionURLRegistrationTimeOut > Int32.MaxValue
                    ? Int32.MaxValue
                    : (Int32) Options.OptionURLRegistrationTimeOut;

                // A separate try keeps mapping errors under their own log message; Dictionary.Add
                // throws on a domain key seen before (case ignored), and pairs added before that
                // point stay in the map.
                try {
                    if (!String.IsNullOrEmpty(Options.OptionDNSToNetBiosMapping)) {
                        var domainNetBios = Options.OptionDNSToNetBiosMapping;
                        // Expected form is "alpha.local:ALPHA,beta.local:BETA", giving two
                        // entries; a segment without exactly one colon, such as an empty one after
                        // a trailing comma, is skipped.
                        string[] fieldSeperatedValues = domainNetBios.Split(StringSplits.Comma);
                        Log.WriteLine(this, "The value of key DNSToNetBiosMapping is {0}",
                            Options.OptionDNSToNetBiosMapping);
                        // More than one segment means at least one comma was present.
                        if (fieldSeperatedValues.Length > 1) {
                            // Invariant, case-insensitive keys let ResolveDnstoNetBiosMapping
                            // match the domain part of a user name whatever its case.
                            this.DomainToNetBiosMapping =
                                new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

                            foreach (string fieldSeperatedValue in fieldSeperatedValues) {
                                string[] domainNetBiosPair = fieldSeperatedValue.Split(StringSplits.Colon);
                                if (domainNetBiosPair.Length == 2) {
                                    this.DomainToNetBiosMapping.Add(domainNetBiosPair[0].Trim(),
                                        domainNetBiosPair[1].Trim());
                                    Log.WriteLine("Added pair {0} and {1}", domainNetBiosPair[0],
                                        domainNetBiosPair[1]);
                                }
                            }
                        }
                        else {
                            // We did not find a delimiter so
                            // this variable could still hold a maximum two valid values.
                            string[] domainNetBiosPair = Options.OptionDNSToNetBiosMapping.Split(StringSplits.Colon);
                            // Without a comma only a single "domain:netbios" pair is accepted;
                            // anything else leaves DomainToNetBiosMapping null.
                            if (domainNetBiosPair.Length == 2) {
                                this.DomainToNetBiosMapping =
                                    new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

                                this.DomainToNetBiosMapping.Add(domainNetBiosPair[0].Trim(),
                                    domainNetBiosPair[1].Trim());
                                Log.WriteLine("Added pair {0} and {1}", domainNetBiosPair[0],
                                    domainNetBiosPair[1]);
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    Log.WriteLine(this, "Failed to read value for the flag DNSToNetBiosMapping",
                        ex);
                }
            }
            catch (Exception ex) {
                Log.WriteLine(this, "Error on reading AppSettings", ex);
            }
        }

        ~SPSContentsManager() {
            // Passes false so Dispose can tell it was reached from the finalizer rather than from
            // an explicit call.
            this.Dispose(false);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Moves the Modified handler from the old configuration to the new one, so only the active
        /// configuration triggers helper rebuilds; assigning the same instance returns early, which
        /// also keeps the handler from being subscribed twice, and null is accepted without
        /// subscribing.
        /// </summary>
        public override SPS2003NetworkConfiguration NetworkConfiguration {
            get => base.NetworkConfiguration;
            set {
                if (base.NetworkConfiguration == value) return;

                if (base.NetworkConfiguration != null) {
                    base.NetworkConfiguration.Modified -= netConfig_Modified;
                }
                base.NetworkConfiguration = value;
                if (base.NetworkConfiguration != null) {
                    base.NetworkConfiguration.Modified += netConfig_Modified;
                }
            }
        }

        #endregion Public Properties

        #region SPHandlerBase Implementation

        private readonly HashSet<string> _infoPathMigrationCache = new HashSet<string>();

        #endregion SPHandlerBase Implementation

        #region Private Methods

        /// <summary>
        /// Event adapter so the Modified event can reach the parameterless rebuild.
        /// </summary>
        private void netConfig_Modified(object sender, EventArgs e) => this.netConfig_Modified();

        /// <summary>
        /// Recreates the web helper from the target credentials, certificate flag and proxy
        /// settings, then the SQL and SPS helpers, then clears the cache, so nothing built from an
        /// earlier configuration outlives a change.
        /// </summary>
        private void netConfig_Modified() {
            this.WebUtils = new WebUtils(this.NetworkConfig.TargetCredentials,
                this.NetworkConfig.IgnoreServerCertificates, this.NetworkConfig.GetProxySettings());
            this.SQLDbUtils = new SqlDbUtils(this.NetworkConfig);
            this._spsUtils = new SPSUtils();
            this.ClearCache();
        }

        #endregion Private Methods

        #region Abstract Members

        /// <summary>
        /// Platform-specific operations that subclasses implement; the concrete helpers below call
        /// some of them, e.g. ADConnectivityTest uses GetAndUpdateServerDomainDetails and
        /// CheckConnectivityToAd, and GetCachedUserCollectionFromSite uses
        /// ConcreteGetUserCollectionFromSite.
        /// </summary>
        public abstract bool CheckPermissions(string sharepointBuildVersion, bool lite);
        public abstract bool RenameList(Site parentSite, SPList list, string newName);
        public abstract bool RenameFolder(Item item, string newName);
        public abstract bool RenameFile(ListItem item, string newName);

        public abstract void CreateContentTypeInList(SPList list, bool isNewlyCreatedList,
            Dictionary<string, string> addedProperty);

        public abstract bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns);
        public abstract string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField);
        public abstract void CreateRssSettingsInList(SPList list);

        protected abstract SPList CreateList(SPList listToCreate, bool retrieveExisting, ErrorInfo priorErrorInfo,
            Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs,
            List<SPContentTypeData> mappedCTObject);

        public abstract SPList CreateListFromListTemplate(Site parentSite, string title, string templateName);
        public abstract Folder CreateFolder(Folder folder);

        protected abstract ListItemCollection UploadOrAddListItemVersions(ListItemCollection destItems,
            ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime);

        public abstract bool SetListProperties(SPList list);
        protected abstract SPLanguage[] GetLanguages(string adminWebSiteUrl);
        public abstract bool DeleteProperty(SPList list, Property prop);

        public abstract List<string> UpdateTermStore(string listUrl, List<string> terms, string listName,
            string propName);

        public abstract List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId,
            string anchorId);

        protected abstract bool CanPropertyBeModified(Property property);
        protected abstract Item SetItemProperty(Item item, bool updateDb, bool usePropertySetCache);
        protected abstract bool CreateTaxonomyField(SPList list, Property prop);
        protected abstract string UpdateList(SPList list, XmlElement ndFields, bool create, string listVersion);

        protected abstract void HandlePropertyValues(SPList list, Property sourceProp, bool bCreate,
            XmlDocument xmlDoc, XmlElement ndField, out bool propertyNeedUpdate);

        protected abstract IList<string> GetAllSubWebCollection(string siteUrl);
        public abstract bool DeleteList(SPList list);
        public abstract bool DeleteDocument(Item item);
        public abstract bool DeleteDocument(Item item, string siteurl, string listurl);
        protected abstract bool DeleteListItemById(SPList list, Item item);
        protected abstract bool DeleteListItemById(Item item, string listGUID, string parentSite);
        public abstract bool DeleteSite(string url);

        protected abstract bool SetListItemSystemProperties(ListItem item, DateTime? createdDateVal,
            DateTime? lastModifiedVal, object author, object editor, DateTime discussionLastUpdated, string title);

        protected abstract XmlNode GetVersions(Item item, string fullItemUrl);
        protected abstract string GetDocumentParams(string fileUrl, PropertyCollection adjustedProperties);
        protected abstract SPUser AddSiteUser(Site site, string userName, string roleName);

        protected abstract void SetSiteTitleAndDesc(string siteUrl, uint lcid, string title, string description,
            bool inheritNavigation);

        protected abstract string CreateRootSite(Site site, SPWebTemplate webTemplate, string portalUrl,
            string portalName);

        protected abstract void SettingRootSitePermissions(Site site);

        protected abstract Site CreateSubSite(Site site, SPWebTemplate webTemplate, ErrorInfo errorInfo,
            Site portalSite, string customWebFeatureId);

        protected abstract string ConcreteAddAttachments(Item item, string filename, byte[] data);
        public abstract void UpdateACL(ISPSecurityElement listOrSite);
        protected abstract void AddRole(Site site, SPRole role, int permissionMask);
        protected abstract void RemoveRole(Site site, string roleName);

        protected abstract void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd,
            string roleName);

        protected abstract void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete,
            string roleName);

        protected abstract void AddGroupToRole(Site site, SPGroup group, string roleName);
        protected abstract void RemoveGroupFromRole(Site site, SPGroup group, string roleName);

        protected abstract void UpdateRoleInfo(Site site, string strOldRoleName, string strRoleName,
            string strDescription, int permissionMask);

        public abstract SPGroup CreateCrossSiteGroup(Site site, SPGroup csGroup);
        public abstract void RemoveCrossSiteGroup(Site site, string groupName, string groupUid);
        public abstract void AddUserToSite(Site site, SPUser user);
        protected abstract void SetSiteSecurityInheritance(Site site, bool inherit);
        protected abstract void ResetListInheritPermission(SPList list);
        protected abstract void BreakListInheritance(ISPSecurityElement listOrSite);
        public abstract void SetSecurityInheritance(ISPSecurityElement listOrSite, bool inherit);
        public abstract SiteCollection GetRootSitesLite(VirtualServer virtualServer);

        protected abstract uint GetWebProperties(Site site, SPWeb web, out string permissions, out string strRoles,
            out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation);

        protected abstract XmlNode GetWeb(string siteUrl, string webUrl);
        protected abstract void GetRolesAndRoleDefinitions(Site site, SPWeb web);

        protected abstract void GetWebSecurity(Site site, SPWeb web, string permissionsStr, string strRoles,
            string[] vRolesUsers, string[] vRolesGroups, SPPermissionCollection permissions, SPRoleCollection roles);

        protected abstract Site GetRootSiteByToken(VirtualServer virtualServer, string siteUrlPath);

        public abstract SiteCollection GetSubSites(Site site, bool lite, string specificItemUrl,
            bool readNavigation);

        protected abstract XmlNode GetListXml(string siteUrl, string listName);
        protected abstract void GetListPermissions(SPList newList);
        public abstract SPHandlerViewCollection GetViews(SPList partialList);
        protected abstract string GetListVersion(SPList list);
        protected abstract Guid GetDefaultView(SPList list);
        protected abstract string GetSPSDocId(SPList list, string itemUrl);
        public abstract XmlNode GetIssuesItems(SPList list, string listName, string query, uint rowLimit);

        protected abstract void BuildDiscussionItemsHierarchy(Dictionary<string, DiscussionItem> discussionItems,
            SPList list, bool readVersions);

        protected abstract bool HandleItemVersions(SPList list, Dictionary<string, Item> items, Item newItem,
            Dictionary<string, DiscussionItem> discussionItems, bool dontAddDirectlyToItems, bool readAllVersions);

        protected abstract XmlElement CreateQueryNode(XmlDocument xmlDoc, SPList list, string queryOrderBy,
            bool readOnlyFolders);

        protected abstract XmlNode ConcreteGetAttachmentCollection(ListItem item);
        protected abstract XmlNode GetUserCollectionXmlFromGroup(Site site, string groupName);
        public abstract SPUserCollection GetUserCollectionFromGroup(Site site, string groupName);
        protected abstract SPUserCollection ConcreteGetUserCollectionFromSite(Site site);
        protected abstract SPUser GetUserByLoginName(string siteUrl, string userLoginName);
        protected abstract List<string> GetAdminWebSites(IPAddress ip);
        protected abstract VirtualServer GetVirtualServerById(string url, Guid virtualServerId);
        protected abstract Dictionary<string, VirtualServer> GetVirtualServers();
        protected abstract XmlNode GetRoleInfo(Site site, string roleName);
        protected abstract XmlNode GetUserCollectionFromRole(Site site, SPRole role);
        protected abstract XmlNode GetUserCollectionFromRole(Site site, string roleName);
        protected abstract XmlNode GetGroupCollectionFromRole(Site site, string roleName);
        protected abstract SPGroup GetGroupInfo(Site site, string groupName);
        protected abstract XmlNode GetRoleCollectionFromWeb(Site site);
        protected abstract SPGroupCollection GetGroupCollectionFromSite(Site site, bool isPartial);
        protected abstract XmlNode GetGroupCollectionFromWeb(Site site);
        public abstract SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite);
        protected abstract uint GetSiteAndWeb(string url, out string siteUrl, out string webUrl);
        protected abstract bool UrlExists(string url);
        public abstract List<string> GetTrustedDomainList(NetworkCredential networkCredential);
        protected abstract bool ReadListsFolders(SPList list);

        public abstract TzSPWebPartCollection GetPageWebParts(string siteUrl, string pageUrl, string listGuid,
            string webRelativeUrl, string owner, out string[] errors);

        public abstract string[] GetZoneInfoProgId(string siteUrl, string pageUrl);

        public abstract bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts,
            out TzSPWebPartCollection newWebParts, out string warning);

        public abstract bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts,
            bool isEnterpriseWikiSite, bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts,
            out string warning);

        public abstract bool RemoveExistingWebParts(string siteUrl, string pageUrl);

        public abstract void UpdateQuickLaunch(Site commitSite, string quickLaunch, bool inheritCurrentNavigation,
            bool includeSubSiteNavigation, bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid);

        public abstract List<string> UpdateTopNavigationBar(Site commitSite, string topNavigationBar,
            bool includeSubSiteNavigation, bool includePageNavigation, bool onTopNavigationBar,
            bool inheritParentNavigationBar, bool isParentDeploySourceNull, Hashtable excludedUrlsWithGuid);

        public abstract bool UpdateTargetItemPropertiesIncremental(InfoItem sourceItem, string parentWeb,
            string parentListId, ListItem convertedItem, bool requireVersionNumberOnly, ref int itemVersionNumber);

        public abstract bool ItemExistsOffline(string parentWeb, string parentList, string parentListId,
            string uniqueProperty);

        public abstract bool FetchAndFillTargetListItems(string parentWeb, string parentList, string parentListId,
            string uniqueProperty);

        public abstract bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl);
        public abstract bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl);

        public abstract void UpdateGroupData(string siteUrl, int groupId, string newName, string newDesciption,
            int newOwnerId, string newOwnerName, string ownerType);

        public abstract void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml);
        public abstract void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml);
        public abstract void SetSiteGroupAssociation(Site site, SPGroup group, int groupAssociation);
        public abstract void SetSiteGroupCreation(Site site, SPGroup group);

        #endregion Abstract Members

        #region Protected Methods

        /// <summary>
        /// ADConnectivityTest expects this to set NetworkConfig.SPSServerDomainName as a side
        /// effect and to return the domain controller address, which it logs with leading
        /// backslashes trimmed.
        /// </summary>
        protected abstract string GetAndUpdateServerDomainDetails(string ip);
        protected abstract bool CheckConnectivityToAd(string spsServerDomainName, NetworkCredential credential);

        /// <summary>
        /// Resolves the server's domain name once if it is not known yet, then, for a domain
        /// member, checks AD connectivity in at most two passes. A failed name lookup only logs a
        /// warning, and with no domain name the check is skipped.
        /// </summary>
        protected void ADConnectivityTest(string ip) {
            if (String.IsNullOrEmpty(this.NetworkConfig.SPSServerDomainName)) {
                try {
                    string serverDomainController = this.GetAndUpdateServerDomainDetails(ip);
                    // The name is checked on the configuration, not on the return value, because
                    // the lookup reports it there; an empty name is raised into the catch below,
                    // which turns it into a warning.
                    if (String.IsNullOrEmpty(this.NetworkConfig.SPSServerDomainName))
                        throw new SPS2003HandlerException("Invalid domain name was received");

                    Log.WriteLine("SPS2003Handler", "Succeeded to retrieve the Domain Name of SPS server. Domain name: '{0}'",
                        this.NetworkConfig.SPSServerDomainName);
                    this.ExecutionReport?.AddEntry(ExecutionReportEntryType.Info,
                        "Succeeded to retrieve the Domain Name of SharePoint Server Domain name: '{0}'",
                        this.NetworkConfig.SPSServerDomainName);
                    Log.WriteLine("SPS2003Handler", "The address of the Domain Controller: '{0}'",
                        serverDomainController.TrimStart(StringSplits.BackSlash));
                    this.ExecutionReport?.AddEntry(ExecutionReportEntryType.Info,
                        "The address of the Domain Controller: '{0}'",
                        serverDomainController.TrimStart(StringSplits.BackSlash));
                }
                catch (Exception ex) {
                    Log.WriteLine("SPS2003Handler", "Failed to retrieve the Domain Name of '{0}' Error: '{1}'", ip, ex.Message, ex);
                    this.ExecutionReport?.AddEntry(ExecutionReportEntryType.Warning,
                        "Failed to retrieve the Domain Name of '{0}' Error: '{1}'", ex,
                        ip, ex.Message);
                }
            }

            // Non-members return before ActiveDirectoryCredential is touched, keeping whatever
            // value it had.
            if (!this.NetworkConfig.SPSServerIsADDomainMember) {
                this.LogER("The target computer '{0}' is not part of an Active Directory Domain, ignoring further AD connectivity checks",
                    this.NetworkConfig.SPS2003ClusterAddress);
                return;
            }

            // Every call starts the passes from the SPS server credentials.
            this.NetworkConfig.ActiveDirectoryCredential = this.NetworkConfig.SpsServerCredentials;
            if (String.IsNullOrEmpty(this.NetworkConfig.SPSServerDomainName)) return;

            // What this verifies:
            // 1) First trying to connect with the NetworkCredential supplied, which might be from SPConfigurator App or given through command line args.
            // 2) If #1 fails, then trying with Windows Credentials (this will work if our handler is working locally on a Computer joined to that AD).

            for (int i = 0;
                    i < 2;
                i++) // i=0 Credential ; i=1 DefaultCredential (this might give an exception saying that the given domain is not trusted)
            {
                // Pass one uses the server credentials; if that throws, pass two uses the
                // process's default credentials; if that throws too, the server credentials are
                // put back. A check that returns false without throwing leaves the credential as
                // it is, so the second pass retries the same one.
                try {
                    this.LogER("Checking connectivity to Active Directory domain '{0}'...", this.NetworkConfig.SPSServerDomainName);
                    if (this.CheckConnectivityToAd(this.NetworkConfig.SPSServerDomainName,
                        this.NetworkConfig.ActiveDirectoryCredential)) {
                        this.LogER("Successfully connected to Active Directory domain '{0}'",
                            this.NetworkConfig.SPSServerDomainName);
                        break;
                    }
                }
                catch (Exception ex) {
                    this.LogERWarning(
                        "Failed to connect to domain '{0}' with the credential supplied. Error: '{1}'",
                        this.NetworkConfig.SPSServerDomainName, ex.Message.Trim() + "See Logs for detail", ex);
                    // Default credentials come from CredentialCache as ICredentials, hence the
                    // cast to NetworkCredential.
                    if (i == 0) {
                        this.NetworkConfig.ActiveDirectoryCredential =
                            CredentialCache.DefaultCredentials as NetworkCredential;
                    }
                    else {
                        this.NetworkConfig.ActiveDirectoryCredential = this.NetworkConfig.SpsServerCredentials;
                    }
                }
            }
        }

        /// <summary>
        /// Walks all nodes breadth-first with a queue and drops Password and EncryptedPassword
        /// attributes wherever they occur, returning the re-serialized XML. Input that fails to
        /// parse is returned as given instead of raising an exception.
        /// </summary>
        protected internal static string CleanNetworkConfigXml(string xml) {
            try {
                var d = new XmlDocument();
                d.LoadXml(xml);
                var q = new Queue<XmlNode>();
                q.Enqueue(d.DocumentElement);

                while (q.Count > 0) {
                    XmlNode n = q.Dequeue();
                    foreach (XmlNode child in n.ChildNodes) q.Enqueue(child);

                    // Text and comment nodes have null Attributes, hence the check;
                    // RemoveNamedItem returns null rather than throwing when the attribute is
                    // absent.
                    if (n.Attributes != null && n.Attributes.Count > 0) {
                        n.Attributes.RemoveNamedItem("Password");
                        n.Attributes.RemoveNamedItem("EncryptedPassword");
                    }
                }

                return d.OuterXml;
            }
            catch {
                return xml;
            }
        }

        /// <summary>
        /// Returns "OK" on success, "MISSING" when no Central Admin URL is configured, or an error
        /// text: the invalid-URL message, VerifyUri's result when it is not "OK", or an exception
        /// message. Callers tell success apart only by the exact string "OK".
        /// </summary>
        protected string VerifySPS2003AdminSite() {
            try {
                this.LogER("Verifying connectivity to Central Admin Website");

                if (this.NetworkConfig.CentralAdminWebSite == null) return "MISSING";

                if (!NetworkValidation.IsValidUrl(this.NetworkConfig.CentralAdminWebSite)) {
                    return "Invalid URL was specified for Central Administration Website!";
                }

                string uriValidation =
                    SPS2003NetworkConfiguration.VerifyUri(new Uri(this.NetworkConfig.CentralAdminWebSite));
                // Only after the URL passes both format and VerifyUri checks is a real request
                // made; fetching the language list proves the site answers.
                if (uriValidation == "OK") {
                    try {
                        SPLanguage[] languages = this.GetLanguages();
                        // An empty list counts as a failure: the exception is caught just below
                        // and its message becomes the return value.
                        if (languages == null || languages.Length == 0)
                            throw new SPS2003HandlerException("Failed get Languages from Central Admin Website.");

                        this.LogER("Succeeded to retrieve languages from Central Administration Website! Found '{0}' Language(s)",
                            languages.Length);
                    }
                    catch (Exception ex) {
                        this.LogERWarning("Failed to Get Languages from Central Admin Website. Error: '{0}'", ex.Message, ex);
                        return ex.Message;
                    }
                }
                else {
                    return uriValidation;
                }
            }
            catch (Exception ex) {
                Log.WriteLine("SPS2003Handler", "Exception in VerifySPS2003AdminSite", ex);
                return ex.Message;
            }

            return "OK";
        }

		/// <summary>
		/// Runs GetADusersAndExport on the thread pool and blocks until it ends; an exception from
		/// it surfaces from Wait as an AggregateException, otherwise the result is true. The base
		/// GetADusersAndExport does nothing.
		/// </summary>
		public bool RefreshUsersOfAD(ADSecurityEntityCollectionSync globalUsers) {
			Task.Run(() => GetADusersAndExport(globalUsers)).Wait();
			
			return true;
		}
        /// <summary>
        /// Runs on the calling thread: local users are read first, then AD members when AD reading
        /// is enabled on a domain member, or when IsSPRemote is set. Only the fallback path calls
        /// SetActiveDirectory here; the two AD branches return without it.
        /// </summary>
        public void GetUsersOfDomainsAsync(ADSecurityEntityCollectionSync globalUsers) {
            LogWriteLine("Trying to retrieve Users & Groups of the selected domain and from target computer");

            this.GetLocalUsers(globalUsers);

            if (this.NetworkConfig.ReadADUsersAndGroups && this.NetworkConfig.SPSServerIsADDomainMember) {
                // The start message is written only when DomainNameSeparator contains "//"; the AD
                // read happens either way.
                if (this.NetworkConfig.DomainNameSeparator.Contains("//")) {
                    this.LogER("Started to read Active Directory users and groups");
                }
                this.GetActiveDirectoryDomainMember(globalUsers);
                return;
            }
            else if(IsSPRemote) {
                this.GetActiveDirectoryDomainMember(globalUsers);
                return;
            }

            Log.WriteLine("SPS2003Handler",
                "Reading Active Directory users was disabled. Only local Users & Groups from target computer were returned");
            globalUsers.SetActiveDirectory();
        }

        /// <summary>
        /// The users of a UserGroup answer (&lt;Root&gt;&lt;Users&gt;&lt;User .../&gt;...): the children
        /// of the root's first child; no answer gives no users.
        /// </summary>
        protected SPUserCollection UsersFromXml(XmlNode answer) {
            var users = new SPUserCollection();
            if (answer == null || answer.FirstChild == null) return users;

            foreach (XmlNode userNode in answer.FirstChild.ChildNodes) {
                // Whitespace, comment and other non-element children are skipped; each user
                // element is built with GlobalADUserList at hand.
                if (userNode.NodeType == XmlNodeType.Element)
                    users.Add(SPUser.BuildSPUserFormXml(userNode, this.GlobalADUserList));
            }

            return users;
        }

        /// <summary>
        /// The site's users, from SiteUsersCache when useCache is set and the site was read before.
        /// </summary>
        protected SPUserCollection GetCachedUserCollectionFromSite(Site site, bool useCache) {
            SPUserCollection users;
            // With useCache false, or for a site not read before, the site is queried anew and the
            // entry stored under site.Url exactly as given.
            if (useCache && this.SiteUsersCache.TryGetValue(site.Url, out users)) return users;

            users = this.ConcreteGetUserCollectionFromSite(site);
            // Indexer assignment replaces an existing entry, so an uncached call refreshes what
            // later cached calls return.
            this.SiteUsersCache[site.Url] = users;
            return users;
        }

        /// <summary>
        /// The site's users whose login or display name holds the keyword (case ignored).
        /// </summary>
        protected SPUserCollection FindUsersByKeyword(Site site, string keyword) {
            var found = new SPUserCollection();
            foreach (SPUser user in this.GetUserCollectionFromSite(site, true)) {
                // Null names count as empty text. An empty keyword matches every user, since
                // IndexOf of an empty string returns 0, while a null keyword makes IndexOf throw.
                if ((user.LoginName ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    (user.DisplayName ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    found.Add(user);
            }
            return found;
        }

        /// <summary>
        /// "dns.domain\user" as "NETBIOS\user" where the DNSToNetBiosMapping option maps that domain;
        /// any other value as it is.
        /// </summary>
        public string ResolveDnstoNetBiosMapping(string userName) {
            if (this.DomainToNetBiosMapping == null || String.IsNullOrEmpty(userName)) return userName;

            int slash = userName.IndexOf('\\');
            // No backslash, or one in the first position, leaves nothing to map, so the name is
            // returned as it is.
            if (slash <= 0) return userName;

            return this.DomainToNetBiosMapping.TryGetValue(userName.Substring(0, slash), out string netBios)
                ? netBios + userName.Substring(slash)
                : userName;
        }

        /// <summary>
        /// The names of the properties added to the lists created or updated so far.
        /// </summary>
        public string[] GetAllNewlyAddedListProperties() {
            return new List<string>(this._addedProperties.Keys).ToArray();
        }

        /// <summary>
        /// Downloads the file at url to filePath with the given credentials. An existing file is
        /// replaced when overwrite is set, else kept (and true returned); useProxy sends the request
        /// through the network configuration's proxy.
        /// </summary>
        public bool DownloadFileUsingWebClient(string url, NetworkCredential credential, string filePath, bool overwrite, bool useProxy) {
            // A return of true does not mean a fresh download: with an existing file and overwrite
            // unset nothing is fetched. Download errors arrive as exceptions from WebClient, never
            // as false.
            if (File.Exists(filePath)) {
                if (!overwrite) return true;
                File.Delete(filePath);
            }

            using (var client = new WebClient()) {
                // A null credential falls back to the target credentials of the configuration.
                client.Credentials = credential ?? this.NetworkConfig.TargetCredentials;
                if (useProxy) client.Proxy = this.NetworkConfig.GetProxySettings();
                client.DownloadFile(url, filePath);
            }

            return true;
        }

        /// <summary>
        /// Virtual no-ops: the base versions add nothing to globalUsers, so user reading only
        /// happens in subclasses that override them.
        /// </summary>
        protected virtual void GetLocalUsers(ADSecurityEntityCollectionSync globalUsers) { return; }

        protected virtual void GetActiveDirectoryDomainMember(ADSecurityEntityCollectionSync globalUsers) { return; }

        protected virtual void GetADusersAndExport(ADSecurityEntityCollectionSync globalUsers) { return;}


        /// <summary>
        /// With XML import enabled, ImportUsersFromXml starts on a ThreadHelper with the configured
        /// file path and the collection, and this method returns at once. When disabled, SetXml is
        /// still called, matching the call ImportUsersFromXml makes in its finally block, so the
        /// collection gets that call on both paths.
        /// </summary>
        public void ImportUsersFromXmlAsync(ADSecurityEntityCollectionSync globalUsers) {
            if (this.NetworkConfig.ImportUsersFromXml) {
                this.LogER("Started to read XML users and groups asynchronously");

                var reader = new ThreadHelper(new ReadUsersFromDelegate(this.ImportUsersFromXml),
                    this.NetworkConfig.UsersXmlFilePath, globalUsers);
                reader.Start();
            }
            else {
                globalUsers.SetXml();
            }
        }

        /// <summary>
        /// The finally block calls SetXml even when the file cannot be read or parsed; the
        /// exception still leaves this method afterwards.
        /// </summary>
        public void ImportUsersFromXml(string xmlPath, ADSecurityEntityCollectionSync globalUsers) {
            try {
                var reader = new XmlUsersAndGroupsReader();
                IEnumerable<IADSecurityEntity> entities = reader.Import(xmlPath);
                // Entities are added only after the whole file has been imported, so a failing
                // import adds none of them.
                globalUsers.AddRange(entities);
            }
            finally {
                globalUsers.SetXml();
            }
        }

        #endregion Protected Methods
    }
}
