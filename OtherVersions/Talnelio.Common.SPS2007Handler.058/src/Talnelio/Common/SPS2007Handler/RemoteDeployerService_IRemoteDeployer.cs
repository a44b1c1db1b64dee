using System;
using System.Collections.Generic;
#if SPS2007
#endif
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
#if SPS2010 || SPS2013 || SPS2016 || SPS2019
using System.Runtime.Serialization.Json;
#endif
using HtmlAgilityPack;
using Microsoft.Office.DocumentManagement.DocumentSets;

#if SPS2010 || SPS2013 || SPS2016 || SPS2019
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint.Publishing.Navigation;
#endif
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.XmlDataAccess.Common;
using Microsoft.XmlDataAccess.Publishing.DataObjects;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.Sps2007LicenseService.ServiceAndDataContract;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.Threading;
using Talnelio.CalneNia;
using LogLevel = Talnelio.Common.LogLevel;

#pragma warning disable 618, 612, 162

namespace Talnelio.Common.SPS2007Handler
{
    // Service class that implements the service contract.
    public partial class RemoteDeployerService : IRemoteDeployer
    {
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakSiteRoleInheritance(string siteUrl, bool copyRoleAssignments)
        {
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("Breaking site inheritance for site '{0}'.", siteUrl);
                web = DeployerHelpers.OpenWebByUrl(siteUrl);

                if (!web.HasUniqueRoleAssignments)
                {
                    web.RoleDefinitions.BreakInheritance(true, copyRoleAssignments);
                }
                else
                {
                    LogHelper.LogInfo("Site '{0}' already has unique role assignments.", web.Name);
                }

                LogHelper.LogInfo("Succesfully broke site inheritance for site '{0}'.", siteUrl);
                return true;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Failed to break site inheritance for site '{0}'.\n{1}", siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetSiteRoleInheritance(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);

                web.ResetRoleInheritance();
                return true;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Failed to reset site inheritance for site '{0}'.\n{1}", siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SiteListItemSystemProperties(string siteUrl, Guid listId, int itemId, DateTime createdDate, DateTime lastModified, DateTime discussionLastUpdated, int authorUserId, int editorUserId)
        {
            LogHelper.LogInfo("Running SiteListItemSystemProperties({0},{1},{2})", siteUrl, listId, itemId);
            SPList list = null;
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);

                list = web.Lists[listId];
                if (list == null)
                    throw new FormattedException(@"Could not retrieve list from the server. List ID: {0}", listId);
                if (itemId <= 0)
                    throw new FormattedException(@"Invalid item id: {0}", itemId);

                var item = DeployerHelpers.GetItemElevated(list,itemId);
                if (item.File != null)
                {
                    if (item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.LogInfo(@"Check out file");
                        DeployerHelpers.CheckinFile(item.File, item.File.CheckInComment ?? "",
                            SPCheckinType.MinorCheckIn, true, web.CurrentUser);
                        item = item.File.Item;
                    }
                }

                if(authorUserId > 0)
                {
                    var author = web.SiteUsers.GetByID(authorUserId);
                    item[SPBuiltInFieldId.Author] = authorUserId;
                    if (item.Fields.ContainsField("Author_x0020_ID2"))
                    {
                        item[@"Author_x0020_ID2"] = author.LoginName;
                    }
                }

                if (editorUserId > 0)
                {
                    var editor = web.SiteUsers.GetByID(editorUserId);
                    item[SPBuiltInFieldId.Editor] = editorUserId;
                    if (item.Fields.ContainsField("Editor_x0020_ID2"))
                    {
                        item[@"Editor_x0020_ID2"] = editor.LoginName;
                    }
                }


                LogHelper.LogInfo("createdDate : {0}", createdDate);
                item[SPBuiltInFieldId.Created] = createdDate;
                var item1 = item;
                if (item1.ParentList.BaseTemplate == SPListTemplateType.DiscussionBoard && item1.ParentList.Fields.GetFieldByInternalName("_LastReplyDate") != null)
                {
                    item[@"_LastReplyDate"] = discussionLastUpdated;
                }

                item[SPBuiltInFieldId.Modified] = lastModified;
                LogHelper.LogInfo("lastModified : {0}", lastModified);

                if (item.ParentList is SPIssueList) // for issues we need sync update.
                {
                    LogHelper.LogInfo(@"SPIssueList SystemUpdate");
                    item.SystemUpdate(false);
                }
                else
                {
                    item.UpdateOverwriteVersion();
                }

                LogHelper.LogWithLevel(LogLevel.Debug, @"Finished setting properties for item {0}", itemId);
                return true;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(@"Failed setting system properties of item id {0}, list {1} for site {2}.\n{3}", itemId, listId, siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation)
        {
            try
            {
                var thread = new ThreadHelper(new SiteSettingsAction(ApplySiteSettings), siteUrl, title, description, inheritNavigation);
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();
                return thread.Output is bool && (bool) thread.Output;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Failed to set title and description of site {0}\n{1}", siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }
        
        private bool ApplySiteSettings(string siteUrl, string title, string description, bool inheritNavigation)
        {
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("Setting title and description for site '{2}': {0}, {1}", title,
                    description, siteUrl);
                
                    web = DeployerHelpers.OpenWebByUrl(siteUrl);
                    web.Title = title;
                    web.Description = description;
                    if (!web.IsRootWeb)
                    {
                        web.Navigation.UseShared = inheritNavigation;
                    }
                    web.Update();
                
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
            return true;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetAdminWebSites()
        {
            try
            {
                var res = new List<string>();
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    foreach (SPService service in SPFarm.Local.Services)
                        if (service is SPWebService)
                        {
                            foreach (SPWebApplication webApp in ((SPWebService)service).WebApplications)
                            {
                                foreach (SPSite site in webApp.Sites)
                                {
                                    string s = site.Url.ToLower();
                                    if ((s.Contains("/sites/admin") || s.Contains("/sites/sps-admin") || s.Contains("/sites/sps-portal")) && !res.Contains(s))
                                        res.Add(s);
                                    site.Dispose();
                                }
                            }
                        }
                });
                return res.ToArray();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(@"Failed getting admin web sites\n{0}", e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public VirtualServer[] GetVirtualServers()
        {
            try
            {
                var res = new List<VirtualServer>();

                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    foreach (SPService service in SPFarm.Local.Services)
                        if (service is SPWebService)
                        {
                            foreach (SPWebApplication webApp in ((SPWebService) service).WebApplications)
                            {
                                foreach (SPSite site in webApp.Sites)
                                {
                                    res.Add(site.WebApplication.ToInfo());
                                    site.Dispose();
                                    break;
                                }
                            }
                        }
                });
                return res.ToArray();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(@"Failed getting virtual servers\n{0}", e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public RootSite[] GetRootSitesLite(Guid virtualServerId)
        {
            try
            {
                var res = new List<RootSite>();
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    foreach (SPService service in SPFarm.Local.Services)
                    {
                        if (service is SPWebService)
                        {
                            foreach (SPWebApplication webApp in ((SPWebService) service).WebApplications)
                            {
                                if (virtualServerId.Equals(Guid.Empty) || virtualServerId.Equals(webApp.Id))
                                {
                                    foreach (SPSite site in webApp.Sites)
                                    {
                                        foreach (SPWeb web in site.AllWebs)
                                        {                                            
                                            res.Add(web.ToRootSiteLite());
                                            web.Dispose();
                                        }
                                        site.Dispose();
                                    }
                                }
                            }
                        }
                    }
                });
                return res.ToArray();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(@"Failed in GetRootSitesLite virtualServerId '{0}' \n{1}", virtualServerId, e);
                LogHelper.LogInfo(@"Running under user: {0}", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetUserId(string siteUrl, string loginName)
        {
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                return DeployerHelpers.GetUserId(web, loginName);
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(@"Failed to create user '{0}' on site {1}.\n{2}", loginName, siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetWebServerExtensionLocation()
        {
            string genenricSetupPath = "";
            try
            {
                genenricSetupPath = Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath("");
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Failed to get web server extension location.\n{0}", e);

                string commonProgramFiles = Environment.GetEnvironmentVariable("CommonProgramFiles");
                string spPath = @"C:\Program Files\Common Files\Microsoft Shared\web server extensions\12";

                if (!string.IsNullOrEmpty(commonProgramFiles))
                    spPath = Path.Combine(commonProgramFiles, @"Microsoft Shared\web server extensions\12");

                LogHelper.LogInfo("Trying to get web server extension location blindly at '{0}'", spPath);
                if (Directory.Exists(spPath))
                {
                    LogHelper.LogInfo("Found Microsoft Common Files in file system");
                    genenricSetupPath = spPath;
                }
                else
                {
                    LogHelper.LogInfo("couldn't find Microsoft Common Files in file system - failing");
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
                }
            }
            return genenricSetupPath;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPServerData[] GetServers()
        {
            return SPFarm.Local.Servers.ToList().ConvertAll<SPServerData>(x => x).ToArray();
        }
    }
}
