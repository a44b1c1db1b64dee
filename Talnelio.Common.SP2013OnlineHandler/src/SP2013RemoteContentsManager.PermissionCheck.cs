/*
 * Checks that a SharePoint target is reachable and usable, and performs list, folder and file
 * operations against it. CheckPermissions resolves and caches the server IP under impersonation,
 * checks the SharePoint version, authenticates through SharePointApiHandler, confirms a root site
 * exists, and fills in a missing WebServerExtensionLocation and VirtualServers on NetworkConfig.
 * It then logs the user's login, groups and roles through GetLoginUserDetails. The values it
 * writes to NetworkConfig are reused on later calls instead of being fetched again. The other
 * members rename items, add content types and views to lists, create folders and push
 * attribute-marked list properties to the server as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.ServiceModel.Security;
using System.Text;
using System.Xml;

using Talnelio.Common;
using Talnelio.Common.Contracts;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

using Talnelio.SP2013Online.Utils;

using ClientContext = Microsoft.SharePoint.Client.ClientContext;
using User = Microsoft.SharePoint.Client.User;
using GroupCollection = Microsoft.SharePoint.Client.GroupCollection;


namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        /// <summary>
        /// Returns true only when every stage succeeds. Exceptions inside the main try, and any
        /// exception from GetLoginUserDetails, are recorded in ExecutionReport (when present) and
        /// turned into a false result rather than thrown. A failed version check returns false
        /// directly, without adding an ExecutionReport entry.
        /// </summary>
        public override bool CheckPermissions(string sharepointBuildVersion, bool lite)
        {
            LogER("Checking Permissions and Connectivity to the Server.");
            // The host name is taken from the cluster address and serves as the DNS query, the
            // Host2ValidIPCache key and the server name in messages. This line sits outside the
            // try, so an exception here reaches the caller instead of producing false.
            string sharePointServerName = Talnelio.Common.SP2013OnlineHandler.WebUtils.GetHostNameFormFullPath(this.NetworkConfig.SPS2003ClusterAddress);
            try
            {
                IPAddress ipAddress = null;
                // DNS resolution runs while impersonating SpsServerCredentials. If impersonation
                // fails, the exception thrown below is caught by the outer handler and the method
                // returns false.
                using (UserImpersonation impersonator = new UserImpersonation())
                {
                    if (!impersonator.ImpersonateUser(this.NetworkConfig.SpsServerCredentials))
                        throw new SPS2003HandlerUserException("User Impersonation Failed. Check local user rights.", sharePointServerName);

                    // DNS is queried only when no IP is already stored on NetworkConfig. Once a
                    // non-null address is stored, later calls reuse it without a lookup.
                    if (NetworkConfig.SPS2003ClusterIP == null)
                    {
                        try
                        {
                            IPAddress[] addrList = Dns.GetHostEntry(sharePointServerName).AddressList;

                            string report = string.Format("Found {0} IP address(es) for server '{1}'", addrList.Length, sharePointServerName);
                            // The separator appears only between addresses. With one address, only
                            // that address is appended after the server name. With two addresses A
                            // and B, the appended text is "A - IP: B".
                            report += string.Join(" - IP: ", addrList.Select(x => x.ToString()));
                            LogER(report);

                            foreach (var ip in addrList)
                            {
                                if (IPAddress.IsLoopback(ip))
                                {
                                    ipAddress = IPAddress.Loopback;
                                    break;
                                }

                                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    ipAddress = ip;
                                    break;
                                }
                            }

                            // A null result is stored too, so the next call finds SPS2003ClusterIP
                            // null and resolves again.
                            NetworkConfig.SPS2003ClusterIP = ipAddress;
                        }
                        catch (Exception ex)
                        {
                            // A resolution failure is only logged. The method continues, and a
                            // null address is placed in the cache.
                            Log.WriteLine("SPRemoteHandler",
                                "Failed to resolve ip address for hostname '{0}'.", sharePointServerName, ex);
                        }
                    }
                    else
                    {
                        ipAddress = NetworkConfig.SPS2003ClusterIP;
                    }

                    // The cache entry for this host is overwritten on every call and may hold
                    // null.
                    Host2ValidIPCache[sharePointServerName] = ipAddress;
                }

                LogWriteLine("Checking version of target SharePoint.");
                // This check runs outside the impersonation scope. A false result returns
                // immediately, without the execution-report and cookie handling done in the outer
                // catch.
                if (!CheckSharePointVersion())
                {
                    LogERError("Failed connecting to Server: '{0}'. The target machine does not contain relevant SharePoint configuration.", this.NetworkConfig.SPS2003ClusterAddress);
                    return false;
                }

                LogER(@"Checking connectivity to SharePoint '{0}'...", this.NetworkConfig.SPS2003ClusterAddress);
                try
                {
                    LogWriteLine(@"Checking connectivity and permission on the SharePoint");
                    if (SharePointApiHandler.CheckPermissions(this.NetworkConfig))
                    {
                        // The displayed user is the part after the last "|membership|" marker,
                        // followed by "@" and the domain. For example, "i:0#.f|membership|user"
                        // becomes "user@" plus Domain. A name without the marker is shown whole.
                        LogER(@"Successfully authenticated to SharePoint: {0} with user: {1}",
                            NetworkConfig.SPSServerDomainName, NetworkConfig.TargetCredentials.UserName.Split(new string[] { @"|membership|" }, StringSplitOptions.None).Last() + "@" + NetworkConfig.TargetCredentials.Domain);
                    }
                    else
                    {
                        // This throw sits before the nested try, so the catch at the end of this
                        // block handles it, not the site-lookup catch below.
                        throw new SPS2003HandlerUserException("{0}", NetworkConfig.SPSServerDomainName);
                    }

                    try
                    {
                        // Only the first web application returned is probed. An empty site list
                        // throws, and the catch below turns that into a "not found" error.
                        var vsDict = GetVirtualServers();
                        var firstWebApplication = vsDict.Select(x => x.Value).FirstOrDefault();
                        var actualSite = GetRootSitesLite(firstWebApplication);
                        if (actualSite.Count > 0)
                        {
                            LogER(@"Successfully connected to SharePoint {0}", NetworkConfig.SPSServerDomainName);
                        }
                        else
                        {
                            throw new SPS2003HandlerUserException("SharePoint Site address not found {0}", NetworkConfig.SPSServerDomainName);
                        }
                    }
                    catch (Exception e)
                    {
                        // Access denial is recognized only by the "E_ACCESSDENIED" text in the
                        // message. It becomes an UnauthorizedAccessException so the following
                        // catch passes it on and the outer catch clears cookies.
                        if (e.Message.Contains("E_ACCESSDENIED"))
                        {
                            string message = string.Format("No permission for SharePoint Site address {0} ", NetworkConfig.SPSServerDomainName);
                            LogERError(message);

                            throw new UnauthorizedAccessException(message);
                        }
                        else
                        {
                            LogERError("SharePoint Site address {0} NOT FOUND", NetworkConfig.SPSServerDomainName);
                            throw new SPS2003HandlerUserException("{0} : {1}'", NetworkConfig.SPSServerDomainName, e.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A SecurityNegotiationException gets the credential-specific message only
                    // when its inner exception is an InvalidCredentialException or
                    // AuthenticationException. Otherwise it falls through to the generic wrapping
                    // at the end of this catch.
                    if (ex is SecurityNegotiationException)
                    {
                        if (ex.InnerException != null)
                        {
                            if (ex.InnerException is InvalidCredentialException || ex.InnerException is AuthenticationException)
                            {

                                LogERError("Failed connecting to SharePoint.\r\n{0}",
                                string.Format("{0}: {1}", ex.InnerException.InnerException.Message, ex.InnerException.Message), ex.InnerException);
                                throw new SPS2003HandlerUserException("Failed connecting to SharePoint '{0}'", NetworkConfig.SPS2003ClusterAddress);
                            }
                        }

                    }
                    //catch back the unauthorized error so it can be handled in the ui/tmu environment
                    else if (ex is UnauthorizedAccessException)
                    {
                        // The exception is rethrown unchanged so the outer catch can still see its
                        // UnauthorizedAccessException type.
                        throw ex;
                    }

                    //check whether selenium driver service error
                    if (ex.Message.Contains("your browser could not be downloaded") || ex.GetType().ToString() == "OpenQA.Selenium.DriverServiceNotFoundException")
                    {
                        throw ex;
                    }
                    // Every other failure is wrapped into an SPS2003HandlerUserException naming
                    // the cluster address. The original type is lost, and only its message goes to
                    // the log.
                    LogERError("Failed connecting to SharePoint.\r\n{0}", ex.Message, ex);
                    throw new SPS2003HandlerUserException("Failed connecting to SharePoint '{0}'", NetworkConfig.SPS2003ClusterAddress);
                }

                // The location is fetched only when empty, and the result is kept on NetworkConfig
                // for later calls.
                if (String.IsNullOrEmpty(this.NetworkConfig.WebServerExtensionLocation))
                {
                    string remoteLocation = GetWebServerExtensionLocation();
                    NetworkConfig.WebServerExtensionLocation = remoteLocation;
                }

                using (UserImpersonation impersonator = new UserImpersonation())
                {
                    if (!impersonator.ImpersonateUser(this.NetworkConfig.SpsServerCredentials))
                        throw new SPS2003HandlerUserException("User Impersonation Failed. Check local user rights.");

                    // The web application list is fetched only when none is configured. A null
                    // result is turned into an exception, and any failure here is wrapped as
                    // SPRemoteHandlerException, which the outer catch turns into false.
                    if (this.NetworkConfig.VirtualServers == null || this.NetworkConfig.VirtualServers.Count == 0)
                    {
                        try
                        {
                            IDictionary<string, Talnelio.Common.SPS2003Handler.VirtualServer> vs = GetVirtualServers(false);

                            if (vs == null)
                                throw new NullReferenceException("GetVirtualServers returned NULL");

                            Log.WriteLine("SPRemoteHandler", "Found {0} Web Applications.", vs.Count);
                            NetworkConfig.VirtualServers = new VirtualServerCollection(vs.Values);

                        }
                        catch (Exception vex)
                        {
                            throw new SPRemoteHandlerException("Failed to retrieve Virtual Server list form SharePoint. Error: '{0}'", vex.Message, vex);
                        }
                    }
                    else
                    {
                        IDictionary<string, Talnelio.Common.SPS2003Handler.VirtualServer> vs = new Dictionary<string, Talnelio.Common.SPS2003Handler.VirtualServer>();
                        foreach (Talnelio.Common.SPS2003Handler.VirtualServer virtualServer in NetworkConfig.VirtualServers)
                        {
                            vs[virtualServer.Url.ToLower()] = virtualServer;
                        }
                    }

                    // The configuration is exported to XML and passed through
                    // CleanNetworkConfigXml before being written at verbose level.
                    string netConfig = CleanNetworkConfigXml(this.NetworkConfig.ExportToXml());
                    Log.WriteLine(LogLevel.Verbose, "CheckPermissions", "Dumping NetworkConfig:\r\n{0}", netConfig);

                    string serverAddress = sharePointServerName;
                    // The success message names the first web application URL when one is known,
                    // and otherwise the host name.
                    if (NetworkConfig.VirtualServers != null && NetworkConfig.VirtualServers.Count > 0)
                    {
                        serverAddress = NetworkConfig.VirtualServers[0].Url;
                    }

                    LogER("Checking permissions for Server '{0}' succeeded.", serverAddress);

                    try
                    {
                        // Failing to enumerate the report is only logged, so a successful check is
                        // not turned into a failure at this point.
                        if (ExecutionReport != null)
                        {
                            foreach (Talnelio.Common.ExecutionReport.IExecutionReportEntry item in ExecutionReport)
                                Log.WriteLine("CheckPermissions", "\t{0}", item.Description);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine("CheckPermissions", "Failed to dump execution report to log", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure from the stages above ends here and produces false. Report entries
                // are added only when ExecutionReport is set.
                if (ExecutionReport != null)
                {
                    // Driver errors return early, skipping the fatal log and the cookie clearing.
                    // When the match was made on the message rather than the type, the inner
                    // exception is recorded instead of the outer one.
                    if (ex.Message.Contains("your browser could not be downloaded") || ex.GetType().ToString() == "OpenQA.Selenium.DriverServiceNotFoundException")
                    {
                        //get inner exception to get complete error
                        if (ex.GetType().ToString() != "OpenQA.Selenium.DriverServiceNotFoundException")
                        {
                            ex = ex.InnerException;
                        }
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "The driver for your browser could not be downloaded or doesn't exist", ex);
                        Log.WriteLine(LogLevel.Info, "The driver for your browser could not be downloaded or doesn't exist", ex);
                        
                        return false;
                    }

                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, string.Format("Check permissions failed for '{0}'.", sharePointServerName), ex);
                }

                LogERFatal("Check permission failed with '{0}'. Check the user credentials and server connectivity and try again.", ex.Message);
                Log.WriteLine("CheckPermissions", "Check permission for server '{0}' failed. Status:", sharePointServerName);
                if (ExecutionReport != null)
                {
                    foreach (Talnelio.Common.ExecutionReport.IExecutionReportEntry item in ExecutionReport)
                        Log.WriteLine("CheckPermissions", "\t{0}", item.Description);
                }

                // After an access denial, ClearCookies is called on the ICookieAuthenticator
                // resolved from the IoC container.
                if(ex is UnauthorizedAccessException)
                {
                    Log.WriteLine("CheckPermissions", ex.Message);
                    Talnelio.Common.IoC.Container.Current.Resolve<ICookieAuthenticator>().ClearCookies();
                }
                return false;
            }
            // This point is reached only when the main try completed without an exception.
            SPSUtils.DumpNetConfigToLog(NetworkConfig);

            //Get user's Permission Details
            try
            {
                // The username argument is built from UserName, DomainNameSeparator and Domain,
                // and is used only in log messages. The site URL passed is SPSServerDomainName.
                // Only exceptions that GetLoginUserDetails rethrows make the check fail here.
                GetLoginUserDetails(this.NetworkConfig.TargetCredentials.UserName + this.NetworkConfig.DomainNameSeparator + this.NetworkConfig.TargetCredentials.Domain, this.NetworkConfig.SPSServerDomainName);
            }
            catch (Exception ex)
            {
                if (ExecutionReport != null)
                {
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, string.Format("Check permissions failed for '{0}'.", sharePointServerName), ex);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// The client context will load the no. of properties i.e LoginName , IsSiteAdmin , Roles and Groups
        /// and will retrieve the all loaded properties of user
        /// </summary>
        /// <param name="username">Username of the login user</param>
        private void GetLoginUserDetails(string username, string siteurl)
        {
            // The outer try catches only failures outside the inner block, chiefly from obtaining
            // the client context, and rethrows them. Failures while loading user data are logged
            // and swallowed, so CheckPermissions still returns true.
            try
            {

                string output = "LoginName:";
                // Obtaining the context is the only step whose failure is rethrown to
                // CheckPermissions.
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteurl);


                try
                {
                    // Get Current User
                    User oUser = clientContext.Web.CurrentUser;
                    // The user, group collection and role-assignment objects are only proxies
                    // until ExecuteQueryWithIncrementalRetry runs. Their properties can be read
                    // only after the query.
                    GroupCollection oUserGroups = oUser.Groups;
                    var WebSiteRoleCollection = clientContext.Web.RoleAssignments;

                    //load current user information
                    clientContext.Load(oUser);
                    //load current user associate groups
                    clientContext.Load(oUserGroups);
                    //load role assignmentlist
                    clientContext.Load(WebSiteRoleCollection);
                    //execute the queue in SharePoint
                    clientContext.ExecuteQueryWithIncrementalRetry();
                    // IsSiteAdmin and LoginName are available only because the first query above
                    // loaded the user.
                    bool isAdmin = oUser.IsSiteAdmin;

                    output += oUser.LoginName + "\n IsSiteCollectionAdministrator : " + isAdmin.ToString() + "\n";

                    //get user's associate groups
                    output += "Associated Groups : ";
                    // Group login names are joined with commas, and the trailing comma is trimmed.
                    // For example, groups A and B give "Associated Groups : A,B".
                    foreach (string groupname in oUserGroups.Select(x => x.LoginName).ToArray())
                    {
                        output += groupname + ",";
                    }
                    output = output.TrimEnd(',');

                    //retrieve user roles assignment
                    foreach (var roleAssignment in WebSiteRoleCollection)
                    {
                        // A second round trip is needed because Member and RoleDefinitionBindings
                        // of each assignment are not loaded with the collection itself.
                        clientContext.Load(roleAssignment, r => r.Member, s => s.RoleDefinitionBindings);

                    }
                    clientContext.ExecuteQueryWithIncrementalRetry();

                    output += "\nAssociated Roles : ";
                    foreach (var ra in WebSiteRoleCollection)
                    {

                        // The login names are compared ignoring case. Only the first assignment
                        // made directly to the user contributes role names, and assignments made
                        // to the user's groups are not listed.
                        if (string.Compare(ra.Member.LoginName, oUser.LoginName, true) == 0)
                        {
                            foreach (string name in ra.RoleDefinitionBindings.Select(x => x.Name).ToArray())
                            {
                                output += name + ",";
                            }
                            break;
                        }


                    }


                    Log.WriteLine("Getting user's details:", output.TrimEnd(','));
                }
                catch (Exception ex)
                {
                    Log.WriteLine(string.Format("Failed retrieving details of user: {0}", username), ex.ToString());
                }

            }

            catch (Exception ex)
            {
                Log.WriteLine(string.Format("Failed retrieving details of user: {0}", username), ex.ToString());
                throw;
            }


        }

        public override bool RenameList(Site parentSite, SPList list, string newName)
        {
            throw new NotImplementedException("RenameList not implemented");
        }

        /// <summary>
        /// The folder path delegates to RenameFileOrFolder and wraps any exception through
        /// TalnelioException.CreateAndLog. RenameFile, by contrast, lets exceptions pass unchanged.
        /// </summary>
        public override bool RenameFolder(Item item, string newName)
        {
            try
            {
                return RenameFileOrFolder(TSPFileSystemObjectType.Folder, item, newName);
            }
            catch (Exception ex)
            {
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPRemoteHandler", ex, "Failed to rename Folder/File '{0}'", item.Url);
            }
        }

        public override bool RenameFile(ListItem item, string newName)
        {
            // The rename is logged and, when ExecutionReport is set, recorded as an Info entry
            // before the call is made.
            Log.WriteLine(LogLevel.Info, "SPRemoteHandler", "Renaming File '{0}' to '{1}'", item.Url, newName);
            if (ExecutionReport != null)
                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Renaming File '{0}' to '{1}'", item.Url, newName);

            return RenameFileOrFolder(TSPFileSystemObjectType.File, item, newName);
        }

        public override void CreateContentTypeInList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> addedProperty)
        {
            // Nothing is done for lists that do not support content types or that define none.
            if (!list.SupportContentType || list.ContentTypes == null)
            {
                return;
            }
            // The property map is stored on the shared AddedMissingProperties member before
            // content types are added.
            AddedMissingProperties = addedProperty;
            var getListContenTypeReq = new GetListContentTypesRequest
            {
                ListId = list.Guid,
                Url = list.ParentSite.Url
            };

            var allContentTypes = this.GetAllListContentTypes(getListContenTypeReq);


            // Existing content types are keyed by name, so two existing types with the same name
            // make ToDictionary throw.
            var existingCTsDict = allContentTypes.ContentTypes.ToDictionary(contentType => contentType.Name, contentType => contentType);

            // AddContentTypeToList is called only when at least one requested content type is
            // missing from the list. For example, requesting {Document, Contract} against existing
            // {Document, Folder} triggers it because Contract is missing.
            var hasValidContentTypePropertyName = list.ContentTypes.Any(ctName => !existingCTsDict.ContainsKey(ctName.Name));

            if (hasValidContentTypePropertyName == true)
            {
                AddContentTypeToList(list, isNewlyCreatedList, addedProperty, allContentTypes, new Dictionary<string, string>(), new List<SPContentTypeData>());
            }

        }

        /// <summary>
        /// Unlike the public overload, this one logs a failure and returns null instead of
        /// throwing.
        /// </summary>
        private SPContentTypeData CreateContentTypeInList(string contentTypeName, string listParentUrl, Guid listId, string spContentTypeId)
        {
            LogER("Creating ContentType in List '{0}'", listParentUrl);
            try
            {
                return CreateContentTypesInList(contentTypeName, listParentUrl, listId, spContentTypeId);
            }
            catch (Exception ex)
            {
                LogERError("Failed to create ContentType '{0}' in List '{1}'", contentTypeName, listParentUrl, ex);
                return null;
            }

        }

        public override void CreateRssSettingsInList(SPList list)
        {
        }

        public override void AddViewsToList(SPList listToCreate)
        {
            // A null list throws. Lists marked SkipViews, or lists with no views, return without
            // any server call.
            if (listToCreate == null)
                throw new ArgumentNullException("listToCreate");
            if (listToCreate.HandleViews == ListHandleViews.SkipViews ||
                listToCreate.Views == null ||
                listToCreate.Views.Count == 0)
                return;

            try
            {
                LogWriteLine("Updating list views.");
                // A false result from UpdateListViews is converted into an exception so it is
                // logged and rethrown like any other failure.
                bool result = UpdateListViews(listToCreate.ParentSite.Url, listToCreate.Guid, listToCreate.Views, listToCreate.HandleViews);
                if (!result)
                {
                    LogWriteLine(LogLevel.Verbose, "Failed updating list views");
                    throw new Exception(string.Format("Result returned false"));
                }
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed updating list views.", ex);
                throw;
            }

            // The list's views are read back through GetListViews only after a successful update.
            GetListViews(listToCreate);

        }

        public override Folder CreateFolder(Folder folder)
        {
            if (folder == null)
                throw new ArgumentNullException("folder");

            try
            {
                string folderUrl = folder.Url;
                // An empty URL is rejected before any server call.
                if (String.IsNullOrEmpty(folderUrl))
                    throw new ArgumentException("folderUrl");

                LogER("Creating folder '{0}'", folderUrl);


                if (!folderUrl.StartsWith(folder.List.Url, true, CultureInfo.InstalledUICulture))
                    throw new SPS2003HandlerException("Invalid folder Url '{0}'. List Url is different '{1}'", folderUrl, folder.List.Url);

                // The folder is sent as a one-item collection through AddListItemVersions, and
                // only the first returned item is used.
                ListItemCollection items = new ListItemCollection(folder);
                ListItemCollection result = AddListItemVersions(items);

                if (result.Count == 0)
                {
                    throw new SPRemoteHandlerException("Invalid response from AddListItemVersions");
                }

                ListItem response = result[0];

                // In document libraries, a folder whose ContentType value is not "Folder" has its
                // visible properties, other than ContentType, added to that content type.
                if (response.List.BaseType == SPBaseType.DocumentLibrary)
                {



                    Property contentType = response.Properties.GetPropertyByName("ContentType");
                    if (contentType != null && !contentType.Value.Equals("Folder"))
                    {
                        List<string> addedPropertyToMappedCT = response.Properties.Where(n => (n.Hidden == false && n.Name != "ContentType")).Select(p => p.Name).ToList();

                        AddMissingPropertiesFieldToMappedCT(response.List.ParentSite.Url, response.List.Guid.ToString(), contentType.Value.ToString(), addedPropertyToMappedCT, response.Id);

                        if (Options.OptionDeleteAutoCreatedProperties && addedPropertyToMappedCT.Count > 0)
                        {

                            // When the option is set and some properties were added, the same
                            // field names are removed from the content type identified by an empty
                            // string.
                            DeleteExtraFieldsFromDefaultCT(response.List.ParentSite.Url, response.List.Guid.ToString(), string.Empty, addedPropertyToMappedCT);
                        }
                    }
                }

                // The cast throws InvalidCastException if GetListItem returns an item that is not
                // a Folder.
                return (Folder)GetListItem(response);
            }

            catch (Exception ex)
            {
                LogERError("Failed to create Folder '{0}'", folder == null || folder.Url == null ? "<NULL>" : folder.Url, ex);
                throw;
            }

        }

        /// <summary>
        /// Builds XML of the form `&lt;List ListGuid SiteUrl&gt;&lt;Property Name
        /// Value/&gt;...&lt;/List&gt;` from list properties marked with RemoteListPropertyAttribute
        /// and sends it to UpdateListProperties. The method either returns true or throws a wrapped
        /// exception; it never returns false.
        /// </summary>
        public override bool SetListProperties(SPList list)
        {
            try
            {

                StringBuilder stringBuilder = new StringBuilder();
                XmlTextWriter writer = new XmlTextWriter(new StringWriter(stringBuilder));
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                writer.WriteStartElement("List");
                writer.WriteAttributeString("ListGuid", list.Guid.ToString());
                writer.WriteAttributeString("SiteUrl", list.ParentSite.Url);
                // TypeDescriptor supplies the list's properties with their attributes, so only
                // properties carrying RemoteListPropertyAttribute produce Property elements.
                PropertyDescriptorCollection propertyDescriptors = TypeDescriptor.GetProperties(list);

                foreach (PropertyDescriptor descriptor in propertyDescriptors)
                {
                    if (descriptor.Attributes[typeof(RemoteListPropertyAttribute)] == null)
                        continue;

                    RemoteListPropertyAttribute remoteListPropertyAttribute = descriptor.Attributes[typeof(RemoteListPropertyAttribute)] as RemoteListPropertyAttribute;
                    if (remoteListPropertyAttribute == null)
                        continue;

                    // MultipleDataList is written only when the parent site's TemplateId equals 2.
                    if (list.ParentSite.TemplateId != 2 && remoteListPropertyAttribute.Name == "MultipleDataList")
                        continue;

                    if (list.ServerTemplate == (int)SPListTemplateType.HierarchyTasks && string.Compare(remoteListPropertyAttribute.Name, "EnableFolderCreation") == 0)
                        continue;

                    // The filters below drop properties by base type. EnableMinorVersions is sent
                    // only for document libraries, EnableAttachments is dropped for document
                    // libraries and discussion boards, and EnableModeration and EnableVersioning
                    // are dropped for discussion boards.
                    if (remoteListPropertyAttribute.Name == "EnableMinorVersions"
                        && list.BaseType != SPBaseType.DocumentLibrary)
                        continue;

                    if ((list.BaseType == SPBaseType.DocumentLibrary || list.BaseType == SPBaseType.DiscussionBoard)
                        && remoteListPropertyAttribute.Name == "EnableAttachments")
                        continue;

                    if (list.BaseType == SPBaseType.DiscussionBoard &&
                        (remoteListPropertyAttribute.Name == "EnableModeration" ||
                        remoteListPropertyAttribute.Name == "EnableVersioning"))
                        continue;

                    // The raw property value is converted to a string, which may be empty for
                    // null. It is then mapped through the attribute's GetValue before being
                    // written.
                    string propertyValue = remoteListPropertyAttribute.GetValue(Convert.ToString(descriptor.GetValue(list)));

                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString("Name", remoteListPropertyAttribute.Name);
                    writer.WriteAttributeString("Value", propertyValue);
                    writer.WriteEndElement();
                }


                writer.WriteEndElement();
                // Flushing before reading the StringBuilder ensures all written elements are
                // present in props.
                writer.Flush();

                string props = stringBuilder.ToString();

                try
                {
                    LogWriteLine("Updating list properties.");


                    // A false result is turned into an exception so the XML sent is logged before
                    // rethrowing.
                    bool result = SharePointApiHandler.UpdateListProperties(props, GetListVersion(list));

                    if (!result)
                    {
                        LogWriteLine(LogLevel.Verbose, "Update List Properties - returned false");
                        throw new Exception(string.Format("Result returned false"));
                    }

                }
                catch (Exception ex)
                {
                    LogWriteLine("Failed updating list properties.", ex);
                    LogWriteLine("Dumping list properties xml: {0}", props);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the false result above, reaches the caller as the
                // exception built by TalnelioException.CreateAndLog.
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPRemoteHandler", ex, "Failed to set properties of List '{0}'", list.Url);
            }

            return true;
        }
    }
}
