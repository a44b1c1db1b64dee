/*
 * Exposes SharePoint site, list-item, farm and server operations as service calls. Most methods
 * follow one pattern: open an SPWeb through SharePointHelper, do the work, log progress, turn any
 * exception into a FaultException<ExceptionDetail> and dispose the web and its site in a finally
 * block. SetSiteTitleAndDescription hands its work to ApplySiteSettings on a ThreadHelper and
 * waits for it to finish. The enumeration methods run under RunWithElevatedPrivileges and fill a
 * list that the delegate captures, because the delegate cannot return a value. GetServers has no
 * catch, so its exceptions are not wrapped in a fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Microsoft.SharePoint;
using System.IO;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Permissions

        /// <summary>
        /// Breaks the role inheritance of a securable SPWeb instance.
        /// </summary>
        /// <param name="siteUrl">The SPWeb for which to break role inheritance.</param>
        /// <param name="copyRoleAssignments">A Boolean value that specifies whether to copy the role assignments of the parent Web site.</param> 
        /// <remarks>
        /// If item-level permissions are changed in a child site before you call the BreakSiteRoleInheritance method, they will revert back to the parent permissions when you call the method.
        /// </remarks>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakSiteRoleInheritance(string siteUrl, bool copyRoleAssignments)
        {
            // Declared outside the try so the finally block can dispose it. It is still null there
            // if OpenWeb failed.
            SPWeb web = null;
            try
            {
                LogHelper.LogMessage(ResourceStrings.GetString(20600), siteUrl);            
                web = SharePointHelper.OpenWeb(siteUrl);
                // Only a web that still inherits is broken. A web that already has unique
                // assignments is logged and left alone, and the method returns true in both cases.
                // The first argument true copies the parent's role definitions, and
                // copyRoleAssignments decides whether the parent's role assignments are copied
                // too.
                if (!web.HasUniqueRoleAssignments)
                    web.RoleDefinitions.BreakInheritance(true, copyRoleAssignments);
                else
                    LogHelper.LogMessage(ResourceStrings.GetString(20526), web.Name);
                LogHelper.LogMessage(ResourceStrings.GetString(20965), siteUrl);
                return true;
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(20937), siteUrl, exception);
                // Every failure, including a failure to open the web, reaches the caller as a
                // fault that carries the original exception's detail and message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception),
                                                                          exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Restores inheritance of a child SPWeb object from its parent.
        /// </summary>
        /// <param name="siteUrl">The SPWeb for which to break role inheritance.</param>
        /// <returns>bool</returns>
        /// <remarks>
        /// Permissions on the child Web site are automatically replaced by the role assignments for its parent.
        /// </remarks>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetSiteRoleInheritance(string siteUrl)
        {
            // Stays false only on a path that throws. Any call that returns normally therefore
            // returns true.
            bool isInheritenceReset = false;
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // Replaces the web's unique role assignments with those of its parent.
                web.ResetRoleInheritance();
                isInheritenceReset = true;
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(20921), siteUrl, exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception),
                                                                          exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            return isInheritenceReset;
        }

        #endregion 

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SiteListItemSystemProperties(string siteUrl, Guid listId, int itemId, DateTime createdDate, DateTime lastModified, DateTime discussionLastUpdated, int authorUserId, int editorUserId)
        {
            SPList list;
            SPWeb web = null;
            try
            {
                LogHelper.LogMessage(ResourceStrings.GetString(20841), siteUrl, listId, itemId);

                web = SharePointHelper.OpenWeb(siteUrl);
                // The list is looked up by its Guid in the web that was opened from siteUrl.
                list = web.Lists[listId];
               
                if (list == null)
                {
                    throw new DeployerException(ResourceStrings.GetString(20792), listId);
                }
                // Item ids of zero or less are rejected before any lookup is made.
                if(itemId<=0)
                {
                    throw new DeployerException(ResourceStrings.GetString(20766), itemId);
                }

                // Fetched through the helper's elevated path, so the item can be read whatever the
                // caller's own rights are.
                SPListItem listItem = SharePointHelper.GetListItemElevated(list, itemId);

                // A checked-out file is checked in first as a minor version, keeping its current
                // comment or using an empty one. The item is then read again from the file so that
                // later writes go to the checked-in item and not to the stale instance.
                if (listItem.File != null && listItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(21236));
                    SharePointHelper.CheckInFile(listItem.File, listItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn, true,
                                          web.CurrentUser);

                    listItem = listItem.File.Item;
                }

                // An author id of zero or less leaves the author untouched. Otherwise the user is
                // looked up first, so a failed lookup ends in the catch before anything is saved.
                // The id-based field is then set, and the login-name field is set only if the item
                // has it.
                if(authorUserId>0)
                {
                    SPUser author = web.SiteUsers.GetByID(authorUserId);

                    listItem[ResourceStrings.GetString(25773)] = authorUserId;
                    if(listItem.Fields.ContainsField(ResourceStrings.GetString(21141)))
                        listItem[ResourceStrings.GetString(21141)] = author.LoginName;
                }
                // Follows the same rule as the author branch: ids of zero or less are skipped, and
                // the login-name field is written only when it exists.
                if(editorUserId>0)
                {
                    SPUser editor = web.SiteUsers.GetByID(editorUserId);
                    
                    listItem[ResourceStrings.GetString(25766)] = editorUserId;
                    if (listItem.Fields.ContainsField(ResourceStrings.GetString(21094)))
                        listItem[ResourceStrings.GetString(21094)] = editor.LoginName; 
                }

                LogHelper.LogMessage(ResourceStrings.GetString(21104), createdDate);
                
                // Created and modified dates are always written, whatever the author and editor
                // arguments were.
                listItem[ResourceStrings.GetString(25754)] = createdDate;
                LogHelper.LogMessage(ResourceStrings.GetString(21036), lastModified);
                listItem[ResourceStrings.GetString(25745)] = lastModified;
                // discussionLastUpdated is used only for discussion-board lists that define the
                // field. For any other list it is ignored.
                if (listItem.ParentList.BaseTemplate == SPListTemplateType.DiscussionBoard)
                {
                    if (listItem.ParentList.Fields.GetFieldByInternalName(ResourceStrings.GetString(21078)) != null)
                    {
                        listItem[ResourceStrings.GetString(21078)] = discussionLastUpdated;
                    }
                }
                
                // Issue lists are saved with SystemUpdate(false), which writes the values without
                // creating a new version. Other lists use UpdateOverwriteVersion, which overwrites
                // the current version so that the dates just set are kept.
                if (listItem.ParentList is SPIssueList)
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(21000));
                    listItem.SystemUpdate(false);
                }
                else
                {
                    listItem.UpdateOverwriteVersion();
                }

                LogHelper.LogLevelMessage(LogLevel.Debug, ResourceStrings.GetString(21479), itemId);

                return true;
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21468), itemId, listId, siteUrl, exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            } 
        }

        /// <summary>
        /// Sets the SPWeb title and description
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="title">The string value that contains the title of the SPWeb.</param>
        /// <param name="description">The string value that contains the description of the SPWeb.</param>
        /// <param name="inheritNavigation">The navigationStructure string value that contains the inherit navigation of the SPWeb.</param>
        /// <returns>bool</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation)
        {
            try
            {
                // ApplySiteSettings runs on a separate ThreadHelper thread. The call then starts
                // it, waits for it and calls ThrowException, in that order, before Output is read.
                ThreadHelper thread = new ThreadHelper(new FourArgBoolHandler(ApplySiteSettings), siteUrl, title, description,
                                                                              inheritNavigation);
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();

                // The type test makes a missing or non-bool Output give false instead of throwing
                // a cast exception.
                return thread.Output is bool && (bool) thread.Output;
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21346), siteUrl, exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception),
                                                                          exception.Message);
            }
        }

        /// <summary>
        /// Thread function that sets the SPWeb title and description
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="title">The string value that contains the title of the SPWeb.</param>
        /// <param name="description">The string value that contains the description of the SPWeb.</param>
        /// <param name="inheritNavigation">The navigationStructure string value that contains the inherit navigation of the SPWeb.</param>
        /// <returns>bool</returns>
        private bool ApplySiteSettings(string siteUrl, string title, string description, bool inheritNavigation)
        {
            // There is no catch here. Exceptions pass to the thread wrapper, and
            // SetSiteTitleAndDescription logs them and turns them into a fault.
            SPWeb web = null;
            
            try
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21341), title, description, siteUrl);
                web = SharePointHelper.OpenWeb(siteUrl);
                web.Description = description;
                web.Title = title;
                // The shared-navigation setting is applied only to subsites. For a root web,
                // inheritNavigation is ignored.
                if (!web.IsRootWeb)
                    web.Navigation.UseShared = inheritNavigation;
                // Nothing is saved until Update runs, so the title, description and navigation
                // values are persisted together.
                web.Update();
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            return true;
        }

        /// <summary>
        /// Gets the administration web sites; all web sites with deployment permissions in the content database.
        /// </summary>
        /// <returns>string[]</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetAdminWebSites()
        {
            try
            {
                List<string> siteUrls = new List<string>();
                // The URLs are gathered under elevated privileges into a list the delegate
                // captures. The array is built only after the delegate returns.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {                    
                    // Web applications with no site collections are skipped. For each site name
                    // the collection is opened through SiteUrlGet to read its full URL, so with
                    // two applications holding three and zero sites, three URLs are returned.
                    siteUrls.AddRange(from spVirtualServer in SPWebService.ContentService.WebApplications where spVirtualServer.Sites.Names.Length > 0   from spSiteName in spVirtualServer.Sites.Names select SiteUrlGet(spVirtualServer.Sites, spSiteName));
                });
                return siteUrls.ToArray();
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21259), exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception),
                                                                          exception.Message);
            }
        }

        /// <summary>
        /// Opens a site collection by name only to read its URL. The using block disposes the
        /// SPSite before the URL is returned.
        /// </summary>
        private static string SiteUrlGet(SPSiteCollection sites, string siteName)
        {
            using (SPSite site = sites[siteName])
            {
                return site.Url;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public VirtualServer[] GetVirtualServers()
        {            
            try
            {
                List<VirtualServer> virtualSites = new List<VirtualServer>();
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // One VirtualServer is built per web application in the content service,
                    // copying its Id, its name and its web service's default server comment.
                    foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                    virtualSites.Add(new VirtualServer {
                                                                                                                                        Id = webApp.Id, 
                                                                                                                                        FullName = webApp.Name,
                                                                                                                                        NetBIOS = webApp.WebService.DefaultServerComment
                                                                                                                                     });
                });
                return virtualSites.ToArray();
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21736), exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception),
                                                                          exception.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RootSite[] GetRootSitesLite(Guid virtualServerId)
        {
            try
            {
                List<RootSite> rootsSitesCollection = new List<RootSite>();
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {                    
                    // Only the web application whose Id matches virtualServerId contributes root
                    // sites. If nothing matches, an empty array is returned rather than an error.
                    foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                    {
                        if (webApp.Id != virtualServerId)
                            continue;

                        
                        IEnumerable<RootSite> rootSites = SharePointHelper.WebApplicationAsRootSiteCollectionLiteGet(webApp);

                        rootsSitesCollection.AddRange(rootSites);
                    }
                });

                return rootsSitesCollection.ToArray();
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21710), virtualServerId, exception);
                // The current Windows identity is logged as well, so a permission failure can be
                // matched to the account the call ran under.
                LogHelper.LogMessage(ResourceStrings.GetString(21688), WindowsIdentity.GetCurrent().Name);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception),exception.Message);
            }
        }

        /// <summary>
        /// Gets the user id.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="loginName">Name of the login.</param>
        /// <returns>int</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetUserId(string siteUrl, string loginName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // The web only supplies context for the helper's lookup. It is disposed in the
                // finally block after the id has been returned.
                return SharePointHelper.GetUserId(web, loginName);
            }
            catch (Exception exception)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21607), loginName, siteUrl, exception);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception),
                                                                          exception.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /* this function returns the 12 hive path */
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebServerExtensionLocation()
        {
            string wss = "";
            try
            {
                // The empty relative path makes this return the root of the setup folder itself.
                wss = SPUtility.GetGenericSetupPath("");
            }

            catch (Exception e)
            {
                LogHelper.LogMessage(ResourceStrings.GetString(21589), e);
                // The fallback starts as a path from resource strings. If the environment variable
                // named by resource 21953 is set, the fallback becomes that variable's value
                // combined with a relative path.
                string envVariable = ResourceStrings.GetString(21560);
                string commonFiles = Environment.GetEnvironmentVariable(ResourceStrings.GetString(21953));
                if (!(String.IsNullOrEmpty(commonFiles)))
                {
                    envVariable = Path.Combine(commonFiles, ResourceStrings.GetString(21980));
                }
                LogHelper.LogMessage(ResourceStrings.GetString(21895), envVariable);
                // The fallback is used only if the directory exists. Otherwise the original
                // exception from GetGenericSetupPath is rethrown as a fault. The first failure is
                // logged even when the fallback succeeds.
                if ((Directory.Exists(envVariable)))
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(21873));
                    wss = envVariable;
                }
                else
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(21851));
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
                }
            }
            return wss;
        }

        /// <summary>
        /// Gets the SP servers from the local farm
        /// </summary>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPServerData[] GetServers()
        {
            // The farm's servers are copied into a list so ConvertAll can map each one to a plain
            // SPServerData, with its Role enum written as a string.
            List<SPServer> servers = new List<SPServer>(SPFarm.Local.Servers);
            return servers.ConvertAll(server => new SPServerData
                                                    {
                                                        Address = server.Address, 
                                                        Name = server.Name,
                                                        DisplayName = server.DisplayName, 
                                                        Id = server.Id, 
                                                        Role = server.Role.ToString()
                                                    }).ToArray();
        }
    }
}
