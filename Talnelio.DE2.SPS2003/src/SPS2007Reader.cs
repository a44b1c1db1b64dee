/*
 * Reads a 2007-style SharePoint source into an InfoStore by extending the base SPSReader. It
 * builds an SPS2007ContentsManager, then copies content types, RSS settings, site columns and
 * security from manager objects onto the store's site, list and item objects. It also forwards
 * domain, Active Directory, membership-provider, download and remote-service-log calls to the
 * current contents manager. Nearly every public method first calls InitContentsManager when
 * _contentsManager is null. Some methods branch on the manager's runtime type
 * (SPRemoteContentsManager, SP2013RemoteContentsManager, otherwise SPS2007ContentsManager), while
 * others cast straight to the SPS2007 type and so assume it.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPRemoteHandler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.Models;

#endregion

namespace Talnelio.DE2.SPS2003
{
    #region SPS2007 reader

    /// <summary>
    /// Sps2007 reader
    /// </summary>
    public class SPS2007Reader : SPSReader
    {
        #region cst/dst

        /// <summary>
        /// 
        /// </summary>
        /// <param name="store"></param>
        public SPS2007Reader(InfoStore store) : base(store)
        {
            // The constructor resets the contents manager. Later calls still check
            // _contentsManager for null and initialise it on first use.
            ResetContentManager();
        }

        #endregion


        #region SPReader overrides

        /// <summary>
        /// Supplies the contents manager the base class builds from the network configuration. It
        /// also passes on the base's _trustedDomainAdEntities, so the manager gets the
        /// trusted-domain entities this reader holds.
        /// </summary>
        protected override ISPSContentsManager CreateContentsManager(SPS2003NetworkConfiguration networkConfiguration)
        {
            return new SPS2007ContentsManager(networkConfiguration, _trustedDomainAdEntities);
        }


        /// <summary>
        /// Gets the remote service logs list of the selected date range.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        public string[] GetRemoteServiceLogsList(DateTime startDate, DateTime endDate)
        {
            // Initialises the manager on demand. The cast below assumes it is an
            // SPS2007ContentsManager, because only that type exposes RemoteService here.
            if (_contentsManager == null)
                InitContentsManager();

            // Passes the date range unchanged to the remote service and returns its log file names
            // as given.
            return ((SPS2007ContentsManager) _contentsManager).RemoteService.GetRemoteServiceLogsList(startDate, endDate);
        }

        /// <summary>
        /// Gets the remote service log.
        /// </summary>
        /// <param name="logFileName">Name of the log file.</param>
        public byte[] GetRemoteServiceLog(string logFileName)
        {
            if (_contentsManager == null)
                InitContentsManager();

            // The returned bytes come straight from the remote service for the named log file.
            // Valid names are the ones GetRemoteServiceLogsList returns.
            return ((SPS2007ContentsManager) _contentsManager).RemoteService.GetRemoteServiceLog(logFileName);
        }

        /// <summary>
        /// Collects
        /// </summary>
        public void RemoteServiceGCCollect()
        {
            if (_contentsManager == null)
                InitContentsManager();

            // Any exception from the remote collection request is swallowed, so callers never see
            // it fail. InitContentsManager above sits outside the try, so its errors still
            // propagate.
            try
            {
                ((SPS2007ContentsManager) _contentsManager).RemoteService.DebugGcCollect();
            }
            catch
            {
            }
        }

        protected override void SetSiteContentTypes(SPS2003Wss wss, Site siteManager)
        {
            // Converts the site manager's content types through SPS2003Converter and appends the
            // whole range to the web in one call.
            wss.AddContentTypeRange(SPS2003Converter.ConvertSiteManagerContentTypeToSPSContentType(wss, siteManager));
        }

        protected override void SetListContentTypes(SPS2003BaseList list, SPList listManager)
        {
            // Content types are added before the order is copied, so the order refers to types the
            // list already holds.
            list.AddContentTypeRange(SPS2003Converter.ConvertListManagerContentTypeToSPSContentType(list, listManager));
            list.ContentTypeOrder = listManager.ContentTypeOrder;
        }

        protected override void SetListRssSettings(SPS2003BaseList list, SPList listManager)
        {
            // Assigns the manager's RSS settings object directly to the store list.
            list.RssSettings = listManager.RssSettings;
        }

        /// <summary>
        /// Static counterpart of SetSiteColumns that needs no reader instance. It converts each
        /// column with ConvertManagerPropertyToInfoItemPropertyForSettingColumns and logs without a
        /// reader context. Any failure, including the argument checks, is logged and rethrown.
        /// </summary>
        public static void ConvertSiteColumnsToInfoItemPropertySetAndSetColumns(SPS2003Wss wss, Site siteManager)
        {
            try
            {
                if (wss == null)
                    throw new ArgumentNullException("wss");
                if (siteManager == null)
                    throw new ArgumentNullException("siteManager");
                if (siteManager.SiteColumns == null)
                {
                    Log.WriteLine("Site, {0}, does not contains any site columns", wss.Url);
                    // A site with no SiteColumns collection counts as an error. It is logged and
                    // thrown, so wss.SiteColumns keeps its previous value.
                    throw new NullReferenceException("WSS.SiteColumns");
                }
                // The set is keyed by the site URL with Id -1. Each column below is converted
                // against this set's CompositeType.
                InfoItemPropertySet infoItemPropertySet = new InfoItemPropertySet(wss.Url, "site columns", null)
                {
                    Id = -1
                };
                foreach (Property siteColumn in siteManager.SiteColumns)
                    {
                        var infoItemProperty = ConvertManagerPropertyToInfoItemPropertyForSettingColumns(siteColumn, infoItemPropertySet.CompositeType);
                        infoItemPropertySet.Add(infoItemProperty);
                    }

                    // The set is assigned only after every column has converted. If one conversion
                    // throws, the web keeps its old SiteColumns.
                    wss.SiteColumns = infoItemPropertySet;
                
            }
            catch (Exception ex)
            {
                Log.WriteLine("Failed to set site columns for site {0}", wss.Url, ex);
                throw;
            }
        }

        /// <summary>
        /// Instance version used during reading. It uses the same checks as the static method but
        /// converts columns with ConvertManagerPropertyToInfoItemProperty and logs with this reader
        /// as context. Errors are logged and rethrown.
        /// </summary>
        protected override void SetSiteColumns(SPS2003Wss wss, Site siteManager)
        {
            try
            {
                if (wss == null)
                    throw new ArgumentNullException("wss");
                if (siteManager == null)
                    throw new ArgumentNullException("siteManager");
                if (siteManager.SiteColumns == null)
                {
                    Log.WriteLine(this, "Site, {0}, does not contains any site columns", wss.Url);
                    throw new NullReferenceException("WSS.SiteColumns");
                }
                InfoItemPropertySet infoItemPropertySet = new InfoItemPropertySet(wss.Url, "site columns", null)
                {
                    Id = -1
                };
                foreach (Property siteColumn in siteManager.SiteColumns)
                {
                    InfoItemProperty infoItemProperty = ConvertManagerPropertyToInfoItemProperty(siteColumn, infoItemPropertySet.CompositeType);
                    infoItemPropertySet.Add(infoItemProperty);
                }

                wss.SiteColumns = infoItemPropertySet;
            }
            catch (Exception ex)
            {
                Log.WriteLine(this, "Failed to set site columns for site {0}", wss.Url, ex);
                throw;
            }
        }

        protected override void SetSiteSecurity(SPS2003Site site, Site siteManager)
        {
            // Role definitions are converted and registered for the site only when the manager has
            // at least one.
            if (siteManager.RoleDefinitions != null && siteManager.RoleDefinitions.Count > 0)
                InfoStore.InfoStoreSecurity.AddItemSecurityRole(site,
                                                                siteManager.RoleDefinitions.ConvertAll(
                                                                    ConvertRoleDefinitionToBaseType));

            // The report entry is written whether or not the site has unique permissions.
            ExecutionReport?.AddEntry(ExecutionReportEntryType.Information,
                                      "Assigning security settings to Site: '{0}'...", site.Title);
            // set permissions
            if (siteManager.Permissions != null && !siteManager.InheritedSecurity)
            {
                // The permission set gets the site as its owner before it is stored against the
                // site. It is stored only when the site does not inherit security.
                siteManager.Permissions.Owner = site;
                InfoStore.InfoStoreSecurity[site] = siteManager.Permissions;
            }
            // Only root sites register users and cross-site groups, recompute the deleted-user
            // list and copy the owner, so these run once per site collection.
            if (site is ISPS2003RootSite)
            {
                // The deleted-user list is cleared for every root site. It is refilled only for an
                // SPO migration-manager store when on-premise is not treated as online. Otherwise
                // it stays empty.
                InfoStore.InfoStoreSecurity.DeletedUsers.Clear();
                if (!Options.OptionIsTargetOnPremiseAsOnline &&
                    InfoStore.InfoStoreType == InfoStoreType.SPOMigrationManager)
                    InfoStore.InfoStoreSecurity.DeletedUsers.AddRange(GetDeletedUsers(siteManager.SiteUsers));
                InfoStore.InfoStoreSecurity.AddItemSecurityEntity(site, siteManager.SiteUsers);
                InfoStore.InfoStoreSecurity.AddItemSecurityEntity(site, siteManager.CrossSiteGroups);

                site.Owner = siteManager.Owner;
            }

            // For a web with its own security, each associated-group metadata value is copied only
            // when its key exists. Missing keys leave that property unchanged.
            if (site is SPS2003Wss && !site.InheritSecurity)
            {
                string associatedMemberGroup;
                if (siteManager.MetaData.TryGetValue("vti_associatemembergroup", out associatedMemberGroup))
                {
                    ((SPS2003Wss) site).AssociateMemberGroup = associatedMemberGroup;
                }
                string associatedOwnerGroup;
                if (siteManager.MetaData.TryGetValue("vti_associateownergroup", out associatedOwnerGroup))
                {
                    ((SPS2003Wss) site).AssociateOwnerGroup = associatedOwnerGroup;
                }
                string associatedVisitorGroup;
                if (siteManager.MetaData.TryGetValue("vti_associatevisitorgroup", out associatedVisitorGroup))
                {
                    ((SPS2003Wss) site).AssociateVisitorGroup = associatedVisitorGroup;
                }
                string createdAssociatedGroups;
                if (siteManager.MetaData.TryGetValue("vti_createdassociategroups", out createdAssociatedGroups))
                {
                    ((SPS2003Wss) site).CreatedAssociateGroups = createdAssociatedGroups;
                }
                string associateGroups;
                if (siteManager.MetaData.TryGetValue("vti_associategroups", out associateGroups))
                {
                    ((SPS2003Wss) site).AssociateGroups = associateGroups;
                }
            }
        }

        /// <summary>
        /// Returns site users who are missing from the directory source. First it keeps non-group
        /// logins that start with "i:0#.f", excluding "SHAREPOINT\system". Then it removes any that
        /// match a directory name, ignoring case. Example: logins L1 and L2 with the directory
        /// holding L1 in other casing yields only L2.
        /// </summary>
        private IEnumerable<string> GetDeletedUsers(SPUserCollection users)
        {
            var original = users.Where(x => {
                return !x.IsGroup &&
                       !x.LoginName.Equals("SHAREPOINT\\system") &&
                       x.LoginName.StartsWith("i:0#.f"); }).Select(x => x.LoginName);

            IEnumerable<string> usersSource;
            try
            {
                // In Service mode the directory names come from the O365 AD service. It is queried
                // with the domain URL built from the first root's server name, and the cast
                // assumes that root is an SPS2003VirtualServer.
                if (Options.OptionReadFromAD == ReadADSecurityEnum.Service)
                {
                    var siteUrl = Utils.GetDomainUrl(((SPS2003VirtualServer) _infoStore.FirstRoot).ServerName);
                    usersSource = Talnelio.Common.ServiceClientManager
                                  .O365ADServiceClient.ReadFromService(x => x.GetEntities(siteUrl))
                                  .Select(x => x.Name);
                }
                else
                {
                    // Any other read mode takes the entity names from the entities file.
                    var result = Models.Entities.FromFile();

                    // An empty or unreadable entities file returns no users at all, unlike the
                    // failure path, which rethrows.
                    if (result == null || result.Entity == null || result.Entity.Count == 0)
                        return Enumerable.Empty<string>();

                    usersSource = result.Entity.Select(x => x.Name);
                }
            }
            catch (Exception ex)
            {
                // Any failure reading the directory is logged and rethrown, so the call fails
                // rather than returning every filtered login as new.
                Log.DebugWrite("SPS2007Reader", ex, "Failed to read users from xml or service. Read Method: {0}", Options.OptionReadFromAD);
                throw;
            }

            //only "new" users
            return original.Except(usersSource, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An item's permissions are stored only when it uses unique permissions. Ownership points
        /// back at the InfoItem, as it does for sites.
        /// </summary>
        protected override void SetListItemSecurity(InfoItem infoItem, ListItem spItem)
        {
            if (((Talnelio.Common.SPS2003Handler.ISPSecurityElement)spItem).Permissions != null && spItem.UsingUniquePermissions)
            {
                ((Talnelio.Common.SPS2003Handler.ISPSecurityElement)spItem).Permissions.Owner = infoItem;
                InfoStore.InfoStoreSecurity[infoItem] = ((Talnelio.Common.SPS2003Handler.ISPSecurityElement)spItem).Permissions;
            }
        }

        protected override void GetWebScopedListTemplates(Site subSite, SPS2003Site sps2003SubSite)
        {
            // Skipped for a Source store. Otherwise it reads the custom web template with id -1,
            // if one exists.
            if (InfoStore.Location != InfoStoreLocation.Source)
            {
                if (subSite.CustomSiteTemplates != null)
                {
                    var webTemplate = subSite.CustomSiteTemplates.GetWebTemplateById(-1);

                    if (webTemplate != null)
                    {
                        // Collects the feature ids of list templates the store site already
                        // supports, ignoring empty ids.
                        HashSet<Guid> siteTemplateVisitor = new HashSet<Guid>();
                        foreach (SPS2003ListTemplate localTemplates in sps2003SubSite.SupportedListTemplates)
                            if (localTemplates.FeatureId != Guid.Empty)
                                siteTemplateVisitor.Add(localTemplates.FeatureId);

                        foreach (ListTemplate manager in webTemplate.ListTemplates)
                        {
                            // Adds each manager template whose feature id is empty or not yet
                            // supported. Example: local F1 with manager templates F1, F2 and an
                            // empty id adds F2 and the empty-id template.
                            if (manager.FeatureId == Guid.Empty || !siteTemplateVisitor.Contains(manager.FeatureId))
                                ManagerListTemplateToSPSListTemplate(manager, sps2003SubSite);
                        }
                        siteTemplateVisitor.Clear();
                    }
                }
            }
        }

        protected override void LoadListTemplates(SPS2003BaseList sps2003List, SPList list)
        {
            // Acts only on document libraries whose server template is XMLForm. Every other list
            // returns at once.
            if (sps2003List.BaseType != (uint) SPBaseType.DocumentLibrary ||
                sps2003List.ServerTemplate != (int) SPListTemplateType.XMLForm)
                return;

            try
            {
                ExecutionReport?.AddEntry(ExecutionReportEntryType.Information,
                                          "Reading List templates: '{0}'...", list.Url);
                var templates = new List<InfoPathTemplate>();
                sps2003List.AddTemplates(templates);
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as errors but not rethrown, so reading the list
                // carries on.
                Log.WriteLine(LogLevel.Error, LogName, "LoadListTemplates: Failed to get FormLib templates: {0}",
                              sps2003List.Url, ex);
                ExecutionReport?.AddEntry(ExecutionReportEntryType.Error, "Failed reading List templates: '{0}'",
                                          list.Url);
            }
        }

        protected override bool CanPropertyBeModified(Property managerProperty)
        {
            // Whether a property can be modified follows the shared 2007 rule in SPSUtils rather
            // than the base class logic.
            return Talnelio.Common.SPS2003Handler.SPSUtils.Can2007PropertyBeModified(managerProperty);

        }

        /// <summary>
        /// Domains the list provider.
        /// </summary>
        /// <returns></returns>
        public override ReadDomainListResponse DomainListProvider()
        {
            // Starts as null, so an exception raised before a response arrives returns null to the
            // caller.
            ReadDomainListResponse result = null;
            try
            {
                if(_contentsManager == null)
                    InitContentsManager();

                // Dispatches on the manager's runtime type. Any type other than the first two is
                // cast to SP2013RemoteContentsManager.
                if (_contentsManager is SPS2007ContentsManager)
                    result = ((SPS2007ContentsManager)_contentsManager).GetDomainList();
                else if (_contentsManager is SPRemoteContentsManager)
                    result = ((SPRemoteContentsManager) _contentsManager).GetDomainList();
                else
                    result = ((Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)_contentsManager).GetDomainList();


                if (result == null)
                    return result;
                // A response without a domain list is reported and logged as an error but still
                // returned. Callers must check DomainList themselves.
                if (result.DomainList == null)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.Error,
                                              "Failed retrieving list of domains, see logs for details,");
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving list of domains.");
                    return result;
                }

                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// Tries the two remote manager types first and falls back to the SPS2007 remote service.
        /// Exceptions are not caught here.
        /// </summary>
        public override bool CheckAdConnectivity(string userName, string password, string domainName)
        {
            if (_contentsManager == null)
                InitContentsManager();

            if (_contentsManager is SPRemoteContentsManager)
                return ((SPRemoteContentsManager) _contentsManager).IsAdReachable(userName, password, domainName);
            if (_contentsManager is Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)
                return
                    ((Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager) _contentsManager).IsAdReachable(userName,
                                                                                                             password,
                                                                                                             domainName);

            return ((SPS2007ContentsManager) _contentsManager).RemoteService.IsAdReachable(userName, password,
                                                                                           domainName);
        }
        /// <summary>
        /// Uses the same dispatch order as CheckAdConnectivity. The domain list goes through
        /// unchanged and the result comes back as the manager returns it.
        /// </summary>
        public override string[] GetCachedDomainsList(string[] domainList)
        {
            if (_contentsManager == null)
                InitContentsManager();


            if (_contentsManager is SPRemoteContentsManager)
                return ((SPRemoteContentsManager)_contentsManager).GetCachedDomainsList(domainList);
            if (_contentsManager is Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)
                return (
                    (Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)_contentsManager).GetCachedDomainsList(domainList);
            return ((SPS2007ContentsManager)_contentsManager).RemoteService.GetCachedDomainsList(domainList);
        }

        /// <summary>
        /// Uses the same dispatch order. The manager resolves the domain name using the given
        /// credentials.
        /// </summary>
        public override string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            if (_contentsManager == null)
                InitContentsManager();

            if (_contentsManager is SPRemoteContentsManager)
                return ((SPRemoteContentsManager)_contentsManager).GetValidNameForDomain(inDomainName, username, password);
            if (_contentsManager is Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)
                return ((Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)_contentsManager).GetValidNameForDomain(inDomainName, username, password);
            return ((SPS2007ContentsManager)_contentsManager).RemoteService.GetValidNameForDomain(inDomainName, username,
                                                                                           password);
        }

        /// <summary>
        /// File is inside Zip, unzip and place in temporary location
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="tempFilePath"></param>
        /// <returns></returns>
        public override bool DownloadDocumentVersion(Item listItem, string tempFilePath)
        {
            // Casts to the ISPS2007ContentsManager interface rather than the concrete class, so
            // any manager implementing it is accepted.
            if (_contentsManager == null)
                InitContentsManager();
            return ((ISPS2007ContentsManager) _contentsManager).DownloadDocumentVersion(listItem,
                                                                                                        tempFilePath);
        }

        public override bool DownloadAttachment(Item listItem, FileDetails attachment,
                                                string attachmentPath)
        {
            if (_contentsManager == null)
                InitContentsManager();
            // Unlike document versions, attachments are downloaded through the concrete
            // SPS2007ContentsManager, which the cast requires.
            return ((SPS2007ContentsManager) _contentsManager).DownloadAttachment(listItem,
                                                                                                        attachment,
                                                                                                        attachmentPath);
        }

        /// <summary>
        /// Returns an empty collection whenever providers can't be read. The null result gives a
        /// new empty list, and an exception gives the shared empty array, so callers never receive
        /// null.
        /// </summary>
        public override IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            try
            {
                if (_contentsManager == null)
                    InitContentsManager();
                IEnumerable<MembershipProvider> result;
                // Each of the two remote manager types is used through its own cast. Any other
                // manager is treated as SPS2007ContentsManager.
                if (_contentsManager is SPRemoteContentsManager ||
                    _contentsManager is Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)
                {
                    if (_contentsManager is SPRemoteContentsManager)
                        result = ((SPRemoteContentsManager) _contentsManager).GetMembershipProviders();
                    else
                        result =
                            ((Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager) _contentsManager).
                                GetMembershipProviders();
                }
                else
                {
                    result = ((SPS2007ContentsManager) _contentsManager).GetMembershipProviders();

                }

                if (result == null)
                {
                    ExecutionReport?.AddEntry(ExecutionReportEntryType.Warning,
                                              "Failed retrieving list of membership providers, see logs for details,");
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving list of membership providers.");
                    return new List<MembershipProvider>(0);
                }

                // Enumerates the result once to count providers and log their web applications and
                // names. Any exception here is swallowed, so logging never stops the result from
                // being returned.
                try
                {
                    int count = 0;
                    StringBuilder log = new StringBuilder();
                    foreach (var member in result)
                    {
                        count ++;
                        log.AppendLine($"WebApp: {member.WebApplication}, Provider: {member.Name}");
                    }
                    Log.WriteLine(LogLevel.Error, LogName, "Retrieved {0} membership providers:\r\n{1}", count, log);
                }
                catch (Exception)
                {
                }

                return result;
            }
            catch (Exception ex)
            {
                // Unexpected failures, including manager initialisation, are reported as warnings
                // rather than errors and are not rethrown.
                ExecutionReport?.AddEntry(ExecutionReportEntryType.Warning,
                                          "Failed retrieving list of membership providers, see logs for details");
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving list of membership providers.", ex);
                return Talnelio.Common.Collection.EmptyArray<MembershipProvider>.Instance;
            }
        }

        #endregion
    }

    #endregion
}
