/*
 * Reads and changes SharePoint 2013/Online sites, lists, groups and permissions for the contents
 * manager, passing most calls to SharePointApiHandler or to CSOM client contexts. Group
 * synchronisation compares the group's current members with the wanted members and pushes only the
 * differences through the API handler. It then updates the group's name, description and owner,
 * and copies SpsId values back onto newly added users. Site discovery builds WSS objects either
 * from the root web's details or from tenant site-collection properties, and sub-site reading
 * replaces bucket webs with their child webs. Several base operations are not supported here and
 * throw, and the directory helpers work on the local file system.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using System.Security.Principal;
using System.Xml;

using Talnelio.Common;
using Talnelio.Common.MSOHandler;
using Talnelio.Common.Sys;
using Talnelio.Common.Branding;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.ServiceClientManager;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Utils = Talnelio.SP2013Online.Utils;
using VirtualServer = Talnelio.Common.SPS2003Handler.VirtualServer;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager
    {
        /// <summary>
        /// Makes the SharePoint group's membership match the users in group. Current members that
        /// are not listed are removed, and listed SPUsers that exist in the site collection but are
        /// not yet members are added. When getExistingGroupById is true, the target is found by
        /// group.SpsId; otherwise, or when no match is found, the passed group itself (addressed by
        /// name) is used. Errors inside the try are wrapped, logged through
        /// TalnelioException.CreateAndLog and rethrown.
        /// </summary>
        public override void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById)
        {
           ExecutionReport.ERDebug("Getting user collection from site");
            // This is read before the try block, so an exception here is not wrapped. The
            // collection filters out users unknown to the site collection and later supplies SpsId
            // values.
            SPUserCollection siteUserCollection = GetUserCollectionFromSite(site, false);
            
            // usersToRemove is keyed by Sid, while usersToAdd and activeUsers are keyed by Uid.
            // The later removal steps look up Sid values in Uid-keyed maps and the reverse, so the
            // two identifiers must hold the same value for a given user.
            Dictionary<String, SPUser> usersToRemove = new Dictionary<String, SPUser>();
            Dictionary<String, SPUser> usersToAdd = new Dictionary<String, SPUser>();
            Dictionary<String, SPUser> activeUsers = new Dictionary<String, SPUser>();

            string xml = null;
            try
            {
                if (site == null || group == null)
                    throw new SPS2003HandlerException("Invalid site or group was specified");

                // Portal Areas are rejected with a user-facing exception type instead of the
                // generic handler exception.
                if ((site is Area))
                    throw new SPS2003HandlerUserException(
                        "Updating Cross Site Group in a Portal Area is not applicable.");

                if (group.Owner == null)
                    throw new SPS2003HandlerException("Invalid Owner of SPGroup");

                LogER("Updating group '{0}' in site '{1}'", group.Name, site.Url);
                SPGroup siteGroup = null;
                if (getExistingGroupById)
                {
                    siteGroup = GetCrossSiteGroupsFromSite(site).FindSPGroupBySPId(group.SpsId);
                }

                if (siteGroup == null)
                    siteGroup = group;

                
                
                LogWriteLine(LogLevel.VERBOSE, @"Reading current user collection");
                // Members are read from the resolved siteGroup's name, which can differ from
                // group.Name when the group was found by id.
                SPUserCollection userColl = GetUserCollectionFromGroup(site, siteGroup.Name);
                foreach (SPUser user in userColl)
                {
                    // Every current member starts out marked for removal. The loop over group
                    // later removes the ones that are still wanted.
                    usersToRemove[user.Sid] = user;
                }

                foreach (Talnelio.Common.Security.SecurityEntity user in group)
                {
                    if (user == null)
                        continue;
                    if (user is SPUser)
                    {
                        // Site-collection membership is matched by Name. A user who is not found
                        // is neither added nor marked active, but the loop below still keeps them
                        // from removal if they are already a member.
                        if (siteUserCollection.Any(x => x.Name == user.Name))
                        {
                            usersToAdd[user.Uid] = (SPUser)user;
                            activeUsers[user.Uid] = (SPUser)user;
                        }
                        else
                        {
                            LogWriteLine(LogLevel.VERBOSE, @"Skipped adding user {0}. The user wasn't found in the target site collection.", user.Name);
                        }
                    }
                    else
                    {
                        LogERWarning("SecurityEntity type '{0}' is invalid in Cross-Site Group context",
                                     user.GetType().ToString());
                    }
                }
                // Current members are dropped from usersToAdd so that only new members are sent.
                // For example, current {A,B} and wanted {B,C} give usersToAdd {C} and
                // usersToRemove {A}.
                foreach (var user in userColl)
                {
                    usersToAdd.Remove(user.Sid);
                }
                foreach (Talnelio.Common.Security.SecurityEntity user in group)
                {
                    // ADUser entries also protect existing members from removal, even though only
                    // SPUser entries are ever added.
                    if ((user is SPUser) || (user is Talnelio.Common.Security.ADUser))
                    {
                        usersToRemove.Remove(user.Uid);
                    }
                }

                // Additions run before removals. If either call throws, the outer catch wraps the
                // error, and no metadata update or SpsId back-fill happens.
                SharePointApiHandler.AddUsersToGroup(site, usersToAdd, siteGroup);
                SharePointApiHandler.RemoveUsersFromGroup(site, usersToRemove, siteGroup);

                string ownerType = @"user";
                if (group.Owner is SPGroup)
                    ownerType = @"group";

                // A null description becomes an empty string, so the update request and the debug
                // log never receive null.
                if (string.IsNullOrEmpty(group.Description))
                    group.Description = "";
                xml = null;
                ExecutionReport?.ERDebug(
                    "Updating Cross-site Group Info. Name: '{0}', Owner (type {2}): '{1}', Description: {3}",
                    siteGroup.Name, group.Owner.Name, ownerType, group.Description);

                // The group is re-read by name to get its SpsId, which is written back into group
                // before the request is built. int.Parse throws on a non-numeric group or owner
                // SpsId. The inner catch only logs that failure, so the membership changes already
                // made are kept.
                SPGroup GroupInfo = GetCrossSiteGroup(site, siteGroup.Name);
                group.SpsId = GroupInfo.SpsId;
                try
                {
                    UpdateGroupDataRequest request = new UpdateGroupDataRequest(int.Parse(group.SpsId), group.Name, group.Description)
                    { SiteUrl = site.Url, OwnerType = ( group.Owner is SPGroup )? "group": "user", NewOwnerLoginName = group.Owner.Name, NewOwnerId = int.Parse(group.Owner.SpsId) };
                    UpdateGroupData(request);
                }
                catch(Exception ex)
                {
                    LogWriteLine("Failed to update group using CSOM", ex);
                }
                Log.WriteLine(LogLevel.VERBOSE, "SPRemoteHandler", "Updating SpsID for newly created Users by adding to an SPGroup");
                // Users added without an SpsId get one copied from SharePoint. A single user is
                // looked up directly by login name. Several users are matched against the site
                // user collection read at the start, whose entries already carry ids.
                if (usersToAdd.Count == 1)
                {
                    // The dictionary has exactly one value here, so one MoveNext positions the
                    // enumerator on it.
                    System.Collections.IEnumerator enumerator = usersToAdd.Values.GetEnumerator();
                    enumerator.MoveNext();

                    SPUser newlyAddedUser = (SPUser)enumerator.Current;
                    if (newlyAddedUser != null && string.IsNullOrEmpty(newlyAddedUser.SpsId))
                    {
                        SPUser existingAddedUser = GetUserByLoginName(site.Url, newlyAddedUser.LoginName);
                        if (existingAddedUser != null)
                            newlyAddedUser.SpsId = existingAddedUser.SpsId;
                    }
                }
                else if (usersToAdd.Count > 0)
                {
                    foreach (SPUser partialUser in siteUserCollection)
                    {
                        SPUser usr;
                        // partialUser.Sid is looked up among usersToAdd's Uid keys. An SpsId that
                        // is already set is never overwritten.
                        if (usersToAdd.TryGetValue(partialUser.Sid, out usr))
                        {
                            if (string.IsNullOrEmpty(usr.SpsId))
                                usr.SpsId = partialUser.SpsId;
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPRemoteHandler", ex,
                                                    "Error occurred while updating group '{0}' in site '{1}'",
                                                    group == null ? "<null>" : group.Name,
                                                    site == null ? "<null>" : site.Url,
                                                    ex);
            }
            finally
            {
                if (xml != null)
                {
                    LogWriteLine(LogLevel.VERBOSE, "Error Dump\r\n{0}", xml);
                }
            }
        }

        /// <summary>
        /// Adds the user with the User principal type.
        /// </summary>
        public override void AddUserToSite(Site site, SPUser user)
        {
            AddUserToSite(site, user, SPPrincipalType.User);
        }

        /// <summary>
        /// Sends the request to the site, list-item or list routine depending on the runtime type.
        /// Any other ISPSecurityElement is ignored without error.
        /// </summary>
        public override void SetSecurityInheritance(ISPSecurityElement listOrSite, bool inherit)
        {
            if (listOrSite is Site)
                SetSiteSecurityInheritance(listOrSite as Site, inherit);
            else if (listOrSite is ListItem)
            {
                ListItem item = listOrSite as ListItem;

                int itemId = 0;

                // The stored Id is used when it is set and is not "0" or "-1". A value that does
                // not parse leaves itemId at 0. Otherwise the id is resolved from the item's URL
                // within its parent site.
                if (!string.IsNullOrEmpty(item.Id) && item.Id != "0" && item.Id != "-1")
                {
                    int.TryParse(item.Id, out itemId);
                }
                else
                {
                    itemId = GetFileItemId(item.List.ParentSite.Url, item.Url);
                }

                // inherit false breaks the item's role inheritance; inherit true resets it.
                if (!inherit)
                    BreakListItemRoleInheritance(item.List.ParentSite.Url, item.List.Guid, itemId, true);

                else
                    ResetListItemRoleInheritance(item.List.ParentSite.Url, item.List.Guid, itemId);
            }
            else if (listOrSite is SPList)
            {
                // For lists, inherit true restores inherited permissions and false breaks them.
                if (inherit)
                    ResetListInheritPermission(listOrSite as SPList);
                else
                    BreakListInheritance(listOrSite);
            }
        }

        /// <summary>
        /// Gets the virtual server root sites.
        /// </summary>
        /// <returns></returns>
        public override SiteCollection GetRootSitesLite(VirtualServer vServer)
        {
            Guid virtualServerId = vServer.Id;
            string url = vServer.Url;

            try
            {
                VirtualServer virtualServer = new VirtualServer(virtualServerId, url, url);
                SiteCollection rootSites = new SiteCollection();
                string rootUri = virtualServer.Url;

                Dictionary<string, object> webDetails = SharePointApiHandler.GetWebBasicDetail(rootUri);

                if (webDetails.ContainsKey(String.Concat(PropertyTitle.ID)))
                {
                    // The ID value must be a boxed Guid, or the cast throws.
                    Guid id = (Guid)webDetails[String.Concat(PropertyTitle.ID)];
                    string ServerRelativeUrl = webDetails[String.Concat(PropertyTitle.ServerRelativeUrl)].ToString();
                    string Title = webDetails[String.Concat(PropertyTitle.Title)].ToString();
                    uint lcid = Convert.ToUInt32(webDetails[String.Concat(PropertyTitle.LCID)]);
                    String Url = Utils.GetSiteUrl(ServerRelativeUrl);

                    Uri rootAddress = new Uri(rootUri);
                    // new Uri requires an absolute URL, so GetSiteUrl must produce one here or a
                    // UriFormatException is thrown.
                    Uri siteAddress = new Uri(Url);
                    if (Uri.Compare(rootAddress, siteAddress, UriComponents.Host | UriComponents.Path | UriComponents.Query, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        List<object> sitesCollectionsProperties = ClientContextHandler.GetAllSiteCollectionsProperties(url);

                        // The virtual server is named after its root web's title.
                        vServer.Name = Title;

                        foreach (SiteProperties spproperty in sitesCollectionsProperties)
                        {
                            // A new random Guid is generated for each site collection on each
                            // call, so these ids are not stable between calls. RootSiteId equals
                            // the site's own id.
                            id = Guid.NewGuid();
                            Title = spproperty.Title;
                            ServerRelativeUrl = spproperty.Url;

                            Site site = new WSS(id, Title, ServerRelativeUrl)
                            {
                                VirtualServerId = virtualServerId,
                                RootSiteId = id,
                                SiteDbName = string.Empty,
                                Url = spproperty.Url,
                                LCID = spproperty.Lcid
                            };
                            rootSites.Add(site);
                        }
                    }
                    else
                    {

                        Site rootSite = new WSS(id, Title, ServerRelativeUrl)
                        {
                            VirtualServerId= virtualServerId,
                            RootSiteId = id,
                            SiteDbName = string.Empty,
                        };
                       
                        // When the web's URL does not start with the server URL (trailing slash
                        // ignored), its scheme, host and port are replaced with the server's.
                        if (!rootSite.Url.StartsWith(rootUri.TrimEnd(StringSplits.Slash)))
                        {
                            // get host name  specified in web application - correct url of for the site we got
                            Uri rootSiteUrl = new Uri(rootSite.Url);
                            Uri webAppUri = new Uri(rootUri);

                            // replace the host with the one from the endpoint\virtual server
                            rootSite.Url = rootSite.Url.Replace(rootSiteUrl.GetLeftPart(UriPartial.Authority),
                                                                webAppUri.GetLeftPart(UriPartial.Authority));
                        }

                        // The Url finally stored is the web's URL from the web details.
                        rootSite.Url = ServerRelativeUrl;
                        rootSite.SiteDbName = string.Empty;
                        rootSite.VirtualServerId = virtualServerId;
                        rootSite.LCID = lcid;
                        rootSites.Add(rootSite);
                    }
                }
                return rootSites;
            }
            catch (Exception ex)
            {
                // The process's Windows identity is logged to help diagnose access failures before
                // the exception is rethrown.
                LogWriteLine("Failed to get RootSites from Virtual Server '{0}'", virtualServerId, ex);
                var ident = WindowsIdentity.GetCurrent();
                if (ident != null)
                    LogWriteLine("Identity of the current user is: '{0}'", ident.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the child webs of site. When specificItemUrl is given, only the web whose URL
        /// matches it exactly (ordinal, case-sensitive) is kept. Each web is read through GetSite;
        /// a failed read is logged and marks the site with BadItemId, but the site is still
        /// returned. Bucket webs are left out, and their SubWebUrls are read in a second pass that
        /// uses the same filter.
        /// </summary>
        public override SiteCollection GetSubSites(Site site, bool lite, string specificItemUrl, bool readNavigation)
        {
            LogER("Getting sub-sites of site: {0}", site.Url);
            WSSCollection subSites = new WSSCollection();

            using (Stoppers.StartStopper("SPS2003ContentsManager - GetSubSites"))
            {
                try
                {

                    Dictionary<string,string> webCollection = SharePointApiHandler.GetWebCollection(site.Url);
                    List<string> bucketWebSubSitesURLs = new List<string>();
                    foreach (KeyValuePair<string,string> webPair in webCollection)
                    {
                        string subWebTitle = webPair.Value;
                        string subWebUrl = webPair.Key;
                        if (string.IsNullOrEmpty(specificItemUrl) || subWebUrl.Equals(specificItemUrl))
                        {
                            Site subSite = new WSS(site, Guid.Empty, subWebTitle, subWebUrl, string.Empty, null, null);

                            try
                            {
                                GetSite(subSite, lite, readNavigation);
                            }
                            catch (Exception ex)
                            {
                                LogERError("Failed to fully read sub-site: {0}", subWebUrl, ex);
                                subSite.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
                            }

                            if (subSite.Web.IsBucketWeb)
                            {
                                // The sub-web URLs of a bucket web are collected here and expanded
                                // only after the first loop ends.
                                bucketWebSubSitesURLs.AddRange(subSite.Web.SubWebUrls.Cast<string>());
                            }
                            else
                            {
                                subSites.Add(subSite as WSS);
                            }

                        }
                    }

                    foreach (var subWebUrl in bucketWebSubSitesURLs)
                    {
                        if (string.IsNullOrEmpty(specificItemUrl) || subWebUrl.Equals(specificItemUrl))
                        {
                            // Webs found through a bucket start with an empty title and are added
                            // without a further bucket check, so only one level of buckets is
                            // expanded.
                            Site subSite = new WSS(site, Guid.Empty, "", subWebUrl, string.Empty, null, null);

                            try
                            {
                                GetSite(subSite, lite, readNavigation);
                            }
                            catch (Exception ex)
                            {
                                LogERError("Failed to fully read sub-site: {0}", subWebUrl, ex);
                                subSite.Guid = Talnelio.Common.SPS2003Handler.Constants.BadItemId;
                            }

                            subSites.Add(subSite as WSS);
                        }
                    }
                    return new SiteCollection(subSites);
                }
                catch (Exception ex)
                {
                    throw TalnelioException.CreateAndLog("SPRemoteHandler", ex,
                                                        "Error occurred while getting SubSites from {0}", site.Url);
                }
            }
        }

        // Unlike the base GetSite(), this one also retrieves the current
        // content types and site columns from the site when not in lite mode.
        public override Site GetSite(Site partialSite, bool lite, bool readNavigation)
        {
            // Site columns and content types are read from partialSite.Url, not from result.Url.
            Site result = ReadSite(partialSite, lite, readNavigation);

            if (!lite)
            {
                result.SiteColumns = GetSPSSiteColumns(partialSite.Url);
                var conReq = new GetSiteContentTypesRequest { Url = partialSite.Url };
                var conRsp = GetSiteContentTypes(conReq);
                result.ContentTypes = conRsp.ContentTypes.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Gets SPS2007 site columns.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <returns></returns>
        private PropertyCollection GetSPSSiteColumns(string siteUrl)
        {
            LogER("Getting Site Columns from site '{0}'", siteUrl);

            SPFieldData[] sfields = GetSiteColumns(siteUrl);

            // Fields are converted in parallel. TryAdd on propNameHash lets only the first field
            // to claim a name add its property. When names repeat, which field wins and the final
            // order of props can change from run to run.
            ConcurrentDictionary<String, bool> propNameHash = new ConcurrentDictionary<string, bool>();
            PropertyCollection props = new PropertyCollection();
            Parallel.ForEach(sfields, data =>
            {
                Property p = PropertyFromField(data, TemplateManager, siteUrl);
                if (p == null)
                    return;

                if (!propNameHash.TryAdd(p.Name, true))
                    return;

                // PropertyCollection is written from several threads, so each Add is done under a
                // lock on it.
                lock (props)
                {
                    props.Add(p);
                }

                propNameHash.TryAdd(p.Name, true);
            });

            return props;
        }


        /// <summary>
        /// Builds a Property from a field. The name comes from StaticName through the resource
        /// reader, Group is copied, and the field's SchemaXml is parsed. LoadXml throws on
        /// malformed schema XML. FieldNodeToProperty may return null, which GetSPSSiteColumns
        /// skips.
        /// </summary>
        public static Property PropertyFromField(SPFieldData data, SPSTemplateManager templateManager, string siteUrl)
        {
            Property p = new Property
            {
                Name = ResourceReader.CheckAndGetResourceString(data.StaticName)
            };

            XmlDocument xmlDoc = new XmlDocument();
            p.Group = data.Group;
            xmlDoc.LoadXml(data.SchemaXml);

           

            // The resource reader's LCID is cast to uint for the template manager.
            return templateManager.FieldNodeToProperty(xmlDoc.DocumentElement, p, (uint)ResourceReader.LCID, false, siteUrl);
        }

        public SPListCollection GetListsLite(Site site, bool showHiddenLists, string itemSpecificUrl)
        {
            return SharePointApiHandler.GetListsLite(site, showHiddenLists, itemSpecificUrl);
        }


        /// <summary>
        /// Calls the base-class list reading directly, bypassing the API-handler version above.
        /// </summary>
        public SPListCollection GetListsLiteBase(Site site, bool showHiddenLists, string itemSpecificUrl)
        {
            return base.GetListsLite(site, showHiddenLists, itemSpecificUrl);
        }


        /// <summary>
        /// When OptionReadNoFolders is set and the list's BaseType is DocumentLibrary, the item
        /// count is also recorded in ItemsInTarget.
        /// </summary>
        public override SPList GetList(SPList partialList, int[] listTemplateIds)
        {
            SPList result = SharePointApiHandler.GetList(partialList, listTemplateIds);
            if ( Options.OptionReadNoFolders) {
                if ( partialList.BaseType.ToString().Equals("DocumentLibrary") ){
                    result.ItemsInTarget = GetItemsInTarget(partialList);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens an authenticated client context on the list's parent site, finds the list by title
        /// (its Name) and loads only ItemCount. Any failure, such as a missing list, returns null
        /// instead of throwing.
        /// </summary>
        public int? GetItemsInTarget(SPList partialList)
        {
            try
            {
                using (Microsoft.SharePoint.Client.ClientContext ctx = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(partialList.ParentSite.Url))
                {
                    Microsoft.SharePoint.Client.List l = ctx.Web.Lists.GetByTitle(partialList.Name);
                    ctx.Load(l, i => i.ItemCount);
                    ctx.ExecuteQuery();
                    return l.ItemCount;
                }
            }
            catch ( Exception)
            {
                return null;
            }
        }

        public ListTemplateCollection GetSiteListTemplates(Site site)
        {
            ListTemplateCollection listTemplates = SharePointApiHandler.GetSiteListTemplates(site);
            // Quick-launch handling is applied to the templates using the site's LCID and the
            // feature manager.
            TemplateManager.HandleQuickLaunch(site.LCID, listTemplates, FeatureManager);
            return listTemplates;
        }

        /// <summary>
        /// Exposes the base-class template reading, bypassing the override above.
        /// </summary>
        public ListTemplateCollection GetSiteListTemplatesBase(Site site)
        {
            return base.GetSiteListTemplates(site);
        }

        public void UpdateAdvancedListProperties(SPList newList)
        {
            SharePointApiHandler.UpdateAdvancedListProperties(newList);
        }

        public override SPHandlerViewCollection GetViews(SPList partialList)
        {
            return SharePointApiHandler.GetListViews(partialList);
        }

        public override SPListCollection GetLists(Site site, bool showHiddenLists, string itemUrl, bool updatelrsdb)
        {
            // Forwards to the wider GetLists overload, passing false and null for the arguments
            // this overload does not take.
            return GetLists(site, false, showHiddenLists, itemUrl, null, updatelrsdb);
        }

        /// <summary>
        /// This operation and several that follow throw NotImplementedException, so callers must
        /// not reach them through this manager.
        /// </summary>
        public override Dictionary<String, string> GetMetaData(Site site)
        {
            throw new NotImplementedException("GetMetaData not implemented");
        }

        public override XmlNode GetListCollection(Site site)
        {
            return SharePointApiHandler.GetListCollection(site);
        }


        public override ListItemCollection GetDocumentVersions(Item document)
        {
            throw new NotImplementedException("GetDocumentVersions not implemented");
        }

        public override SPUserCollection FindUsers(Site site, string keyword)
        {
            throw new NotImplementedException("FindUsers not implemented");
        }

        public override string[] GetServerNames()
        {
            throw new NotImplementedException("GetServerNames not implemented");
        }

        // The network configuration cache is always used.
        public override IDictionary<string, VirtualServer> GetVirtualServers(bool useNetConfigCache)
        {
            useNetConfigCache = true;
            return base.GetVirtualServers(useNetConfigCache);
        }

        public override SPRole GetSiteGroup(Site site, string roleName)
        {
            throw new NotImplementedException("GetSiteGroup not implemented");
        }

        public override SPRoleCollection GetSiteGroupsFromSite(Site site)
        {
            throw new NotImplementedException("GetSiteGroupsFromSite not implemented");
        }

        public override SPGroupCollection GetCrossSiteGroupsFromSite(Site site)
        {
            try
            {
                // Only the log wording depends on IsMOSS; the same API call is made in both cases.
                // Failures are wrapped, logged and rethrown.
                LogER(IsMOSS ? "Reading groups collection form site '{0}'"
                        : "Reading cross-site groups collection form site '{0}'",
                    site.Url);
                return SharePointApiHandler.GetSiteGroups(site, false);
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog("SPRemoteHandler", ex,
                                                    "Failed to get Cross-site group collection form site '{0}'",
                                                    site.Url);
            }
        }

        public SPGroupCollection GetGroupsFromWeb(Site site)
        {
            // Throws unconditionally, whatever the site.
            throw new NotImplementedException("GetCrossSiteGroupsFromSite not implemented");
        }

        public override SPGroupCollection GetPartialGroupsFromSite(Site site)
        {
            throw new NotImplementedException("GetPartialGroupsFromSite not implemented");
        }

        public override SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite)
        {
            return SharePointApiHandler.GetPermissionCollection(listOrSite);
        }

        /// <summary>
        /// Packs the arguments into an UpdateGroupDataRequest, the same request
        /// UpdateCrossSiteGroup builds, and sends it through the request-based overload.
        /// </summary>
        public override void UpdateGroupData(string siteUrl, int groupId, string newName, string newDesciption,
                                             int newOwnerId, string newOwnerName, string ownerType)
        {
            {
            var request = new UpdateGroupDataRequest(groupId, newName, newDesciption)
                              {
                                  SiteUrl = siteUrl,
                                  OwnerType = ownerType,
                                  NewOwnerLoginName = newOwnerName,
                                  NewOwnerId = newOwnerId
                              };
            UpdateGroupData(request);
            }
        }

        /// <summary>
        /// Both XML-based membership operations throw unconditionally. Membership changes in this
        /// class go through SharePointApiHandler.AddUsersToGroup and RemoveUsersFromGroup instead.
        /// </summary>
        public override void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            throw new Exception("Should not be implemented here.Call Dana");
        }

        public override void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            throw new Exception("Should not be implemented here.Call Dana");
        }
        
        
        public override List<String> GetTrustedDomainList(NetworkCredential networkCredential)
        {
            throw new NotImplementedException("GetTrustedDomainList not implemented");
        }

        /// <summary>
        /// For a list with SourceXml, stores that XML in the parent web's property bag under a
        /// fixed key together with the list Guid. The ListItem exception is thrown inside the try,
        /// so it is only logged as a warning. Other element types are ignored, and no failure
        /// reaches the caller.
        /// </summary>
        public override void WriteItemSourceToPropertyBag(ISPSecurityElement item)
        {
            try
            {
                if (item is ListItem)
                {
                    throw new NotImplementedException("This code should not be executed - Call Alex");
                }
                else if (item is SPList)
                {
                    SPList list = item as SPList;

                    if (list.SourceXml != null)
                    {
                        AddValueToWebPropertyBag(list.ParentSite.Url, "{DFC8691F-2432-4741-B780-3CAE3235A612}", list.Guid, list.SourceXml);
                    }
                }
            }
            catch (Exception xe)
            {
                LogERWarning("Failed saving list information to the web propertybag.", xe);
            }
        }

        public override string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern)
        {
            try
            {
                // A null or empty directory raises ArgumentNullException, which is logged and
                // rethrown like any other error. An empty pattern defaults to "*.*", and the files
                // are listed from the local file system.
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("remoteDirectory");
                }
                if (string.IsNullOrEmpty(searchPattern))
                {
                    searchPattern = "*.*";
                }
                return System.IO.Directory.GetFiles(remoteDirectory, searchPattern);
            }
            catch (Exception e)
            {
                Log.WriteLine(Talnelio.Common.LogLevel.ERROR, "Error in GetRemoteDirectoryFiles for '{0}'", remoteDirectory ?? "<NULL>", e);
                throw e;
            }
        }

        public override bool GetRemoteDirectoryExists(string remoteDirectory)
        {
            try
            {
                // A null or empty path throws after logging. Otherwise Directory.Exists returns
                // false for a missing or inaccessible directory instead of throwing.
                if (string.IsNullOrEmpty(remoteDirectory))
                {
                    throw new ArgumentNullException("remoteDirectory");
                }
                return System.IO.Directory.Exists(remoteDirectory);
            }
            catch (Exception e)
            {
                Log.WriteLine(Talnelio.Common.LogLevel.ERROR, "Unexpected error in GetRemoteDirectoryExists for '{0}'", remoteDirectory ?? "<NULL>", e);
                throw e;
            }
        }
    }
}
