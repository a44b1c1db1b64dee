/*
 * Exposes SharePoint remote-deployer service operations: breaking or resetting a site's permission
 * inheritance, overwriting a list item's system metadata, setting a site's title and description,
 * and listing farm objects such as admin site collections, root sites, servers and the setup
 * folder. Most operations open an SPWeb through SharePointUtils.OpenWebByUrl, release it with
 * DisposeWebAndSite in a finally block, and log any exception before rethrowing it as a
 * FaultException<ExceptionDetail>. The enumeration methods run inside
 * SPSecurity.RunWithElevatedPrivileges and fill a local list captured by the delegate, which is
 * returned as an array.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using System.Web;
using Talnelio.Common.Threading;
using System.ServiceModel;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
// SharePoint
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.Net;

namespace Talnelio.Common.SPS2007Handler {
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable {

		#region RemoteDeployer.Members

		/// <summary>
		/// Returns true whether or not anything changed; only failures surface, as a fault.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool BreakSiteRoleInheritance(string siteUrl, bool copyRoleAssignments) {
			SPWeb web = null;
			try {
				LogHelper.
					LogInfo(@"BreakSiteRoleInheritance( siteUrl = {0} )", siteUrl);
				web = SharePointUtils.OpenWebByUrl(siteUrl);
				// Breaking only when the web has no unique assignments leaves a site that already
				// has unique permissions untouched. The first argument copies the parent's role
				// definitions, and copyRoleAssignments decides whether the existing assignments
				// are kept.
				if (!web.HasUniqueRoleAssignments) {
					web.RoleDefinitions.BreakInheritance(true, copyRoleAssignments);
				}
				else {
					LogHelper.LogInfo("This site already has unique permissions (checked), no action was taken {0}.", web.Name);
				}
				LogHelper.
					LogInfo(@"return BreakSiteRoleInheritance( siteUrl = {0} )", siteUrl);
				return true;
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo(@"BreakSiteRoleInheritance( siteUrl = {0} ):{1}", siteUrl, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally { SharePointUtils.DisposeWebAndSite(web); }
		}

		/// <summary>
		/// Resets inheritance without first checking whether the web has unique assignments, and
		/// logs nothing on success.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool ResetSiteRoleInheritance(string siteUrl) {
			SPWeb spWeb = null;
			try {
				spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
				spWeb.ResetRoleInheritance();
				return true;
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo(@"ResetSiteRoleInheritance( siteUrl = {0} ):{1}", siteUrl, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally { SharePointUtils.DisposeWebAndSite(spWeb); }
		}

		/// <summary>
		/// Order matters: a checked-out file is checked in first and the item is reloaded, then
		/// authors and dates are written, and only then is the item saved. Values set before the
		/// reload would sit on a stale object.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool SiteListItemSystemProperties(string siteUrl, Guid listId, int itemId, DateTime createdDate, DateTime lastModified, DateTime discussionLastUpdated, int authorUserId, int editorUserId) {
			SPWeb web = null;
			try {
				LogHelper.
					LogInfo(@"SiteListItemSystemProperties( siteUrl = {0}, listId = {1}, itemId = {2} )", siteUrl, listId, itemId);

				web = SharePointUtils.OpenWebByUrl(siteUrl);
				SPList list = web.Lists[listId];
				if (list == null)
					throw new DeploymentException("List that contains the item id={0} was not found.", listId);
				// Item ids must be positive; zero or negative ids are rejected before any lookup.
				if (itemId <= 0)
					throw new DeploymentException("ItemId {0} is not valid.", itemId);

				SPListItem item = SharePointUtils.GetItemElevated(list, itemId);

				// Only a checked-out file is checked in, as a minor check-in by the current user,
				// with its existing comment or an empty string when that is null.
				if (item.File != null)
					if (item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None) {
						LogHelper.LogInfo("TRY TO CHECK IN");
						SharePointUtils.CheckInFile(item.File, item.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn, true, web.CurrentUser);
						// The check-in changes the item, so it is fetched again through the file
						// before any field is written.
						item = item.File.Item;
					}

				// A user id of zero or less leaves the field unchanged. The user is resolved to
				// fill the optional text column with the login name.
				if (authorUserId > 0) {
					SPUser author = web.SiteUsers.GetByID(authorUserId);
					item["Author"] = authorUserId;
					if (item.Fields.ContainsField("Author_x0020_Name"))
						item["Author_x0020_Name"] = author.LoginName;

				}
				if (editorUserId > 0) {
					SPUser editor = web.SiteUsers.GetByID(editorUserId);
					item["Editor"] = editorUserId;
					if (item.Fields.ContainsField("Editor_x0020_Name"))
						item["Editor_x0020_Name"] = editor.LoginName;
				}

				//Add the system columns before we do UpdateOverwriteVersion, or they will get overwrite.

				LogHelper.LogInfo("createdDate:{0}", createdDate);

				// Created and Modified are addressed by the built-in field id,
				// so the value lands on the system column even if a display name was changed.
				item[SPBuiltInFieldId.Created] = createdDate;
				LogHelper.LogInfo("lastModified:{0}", lastModified);

				item[SPBuiltInFieldId.Modified] = lastModified;

				// Discussion boards also carry a separate last-updated time, written only when the
				// list defines that field.
				if (item.ParentList.BaseTemplate == SPListTemplateType.DiscussionBoard) {
					if (item.ParentList.Fields.Contains(SPBuiltInFieldId.LastModified)) {
						item[SPBuiltInFieldId.LastModified] = discussionLastUpdated;
					}
				}

				// Issue lists are saved with SystemUpdate(false). Other lists use
				// UpdateOverwriteVersion, so the values overwrite the current version.
				if (item.ParentList is SPIssueList) {
					LogHelper.LogInfo("issues, setting createby");
					item.SystemUpdate(false);
				} else {
					item.UpdateOverwriteVersion();
				}

				LogHelper.LogAtLevel(LogLevel.Debug, "SiteListItemSystemProperties Item {0}", itemId);

				return true;
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo("SiteListItemSystemProperties Handler failed. itemId={0} listId={1} web={2}", itemId, listId, siteUrl, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally { SharePointUtils.DisposeWebAndSite(web); }
		}

		/// <summary>
		/// Runs ApplySiteSettings on a separate thread through ThreadHelper. Start, WaitForThread
		/// and ThrowException must run in that order so a worker exception is rethrown only after
		/// the thread has ended.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool SetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation) {
			try {
				ThreadHelper helper = new ThreadHelper(new SiteSettingsWorker(ApplySiteSettings), siteUrl, title, description, inheritNavigation);
				helper.Start();
				helper.WaitForThread();
				helper.ThrowException();
				// The result is true only when the worker returned a boxed true; any other output
				// yields false.
				bool result = helper.Output is bool && (bool)helper.Output;
				return result;
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo("SetSiteTitle Handler failed. web={0}", siteUrl, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// Runs on the ThreadHelper thread. Any exception propagates to that helper, which
		/// SetSiteTitleAndDescription then rethrows and turns into a fault.
		/// </summary>
		bool ApplySiteSettings(string siteUrl, string title, string description, bool inheritNavigation) {
			SPWeb web = null;
			try {

				LogHelper.LogInfo("SetSiteTitleAndDescription title={0} description={1} web={2}", title, description, siteUrl);
				web = SharePointUtils.OpenWebByUrl(siteUrl);

				web.Title = title;
				web.Description = description;

				//Not sure if it is OK to inheritNavigation on rootweb, or if it is even a problem to remove the navigation from the root.
				if (!web.IsRootWeb)
					web.Navigation.UseShared = inheritNavigation;
				// Update persists the title, description and navigation setting together.
				web.Update();
				return true;
			}
			finally { SharePointUtils.DisposeWebAndSite(web); }
		}

		/// <summary>
		/// Returns the site collection names of the central administration web application, read
		/// with elevated privileges.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string[] GetAdminWebSites() {
			try {
				List<string> urls = new List<string>();
				SPSecurity.RunWithElevatedPrivileges(delegate {
					string[] names = SPAdministrationWebApplication.Local.Sites.Names;
					LogHelper.LogInfo("addrange with size of {0}",names.Length);

					foreach(string name in  names )
						urls.Add(name);
				});
				return urls.ToArray();
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo("GetAdminWebSites Handler failed. {0}", ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public VirtualServer[] GetVirtualServers() {
			try {
				List<VirtualServer> urls = new List<VirtualServer>();
				SPSecurity.RunWithElevatedPrivileges(delegate {
					// Each level is null-checked, so a missing application or collection yields an
					// empty array instead of an exception.
					SPAdministrationWebApplication local = SPAdministrationWebApplication.Local;
				
					if (local != null) {
						SPSiteCollection sites = local.Sites;
						if (sites != null) {
							string[] names = sites.Names;
							if (names != null) {
								foreach (string name in names) {
									urls.Add(new VirtualServer(name));
								}
							}
						}
					}
					LogHelper.LogInfo("GetVirtualServers Handler Count = {0}", urls.Count);
				});

				return urls.ToArray();
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo("GetVirtualServers Handler failed. {0}", ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// virtualServerId is only logged. Every site collection in every web application of every
		/// farm service is returned, with IsDefault set when its zone is Default.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public RootSite[] GetRootSitesLite(Guid virtualServerId) {
			try {
				List<RootSite> rootSites = new List<RootSite>();
				SPSecurity.RunWithElevatedPrivileges(delegate {
					foreach (SPService service in SPFarm.Local.Services) {
						foreach (SPWebApplication webApp in service.WebApplications) {
							// Each enumerated SPSite is disposed in the finally block even if
							// reading its root web fails, though such a failure still ends the
							// whole enumeration.
							foreach (SPSite site in webApp.Sites) {
								try {
									LogHelper.LogInfo("Found Site Name {0} {1} {2}", site.RootWeb.Title, site.Url,
										site.Zone.ToString());
									rootSites.Add(new RootSite(site.Id, site.Url, site.RootWeb.Title, site.Zone.ToString(), site.Zone == SPUrlZone.Default));
								}
								finally { site.Dispose(); }
							}
						}
					}
				});
				return rootSites.ToArray();
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo("GetRootSitesLite( virtualServerId = {0} ):{1}", virtualServerId, ex);
				// Logged after the elevated block has ended, so it records the Windows identity
				// this request runs under.
				LogHelper.LogInfo("RunWithElevatedPrivileges User:{0}", WindowsIdentity.GetCurrent().Name);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}

		/// <summary>
		/// The lookup is delegated to SharePointUtils.GetUserId on the opened web.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public int GetUserId(string siteUrl, string loginName) {
			SPWeb web = null;

			try {
				web = SharePointUtils.OpenWebByUrl(siteUrl);
				return SharePointUtils.GetUserId(web, loginName);
			}
			catch (Exception ex) {
				LogHelper.
					LogInfo("GetUserId() loginName={0} web={1} failed: {2}", loginName, siteUrl, ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally { SharePointUtils.DisposeWebAndSite(web); }
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetWebServerExtensionLocation() {
			string location;
			try {
				// An empty relative path yields the SharePoint setup root itself.
				location = SPUtility.GetGenericSetupPath("");
			} catch (Exception ex) {
				LogHelper.LogInfo("GetWebServerExtensionLocation() failed to locate from registry. {0}", ex);

				// try to deduce:
				string programFilesLocation = Environment.GetEnvironmentVariable("ProgramFiles");
				// If ProgramFiles is unset, the path stays empty, Directory.Exists("") is false,
				// and the original exception is rethrown as a fault. For example, with
				// ProgramFiles set to C:\Program Files, the candidate path is C:\Program
				// Files\Microsoft Shared\web server extensions\12.
				string deducedLocation = "";
				if (!string.IsNullOrEmpty(programFilesLocation))
					deducedLocation = Path.Combine(programFilesLocation, @"Microsoft Shared\web server extensions\12");

				LogHelper.LogInfo(@"GetWebServerExtensionLocation() '{0}'", deducedLocation);
				if (!Directory.Exists(deducedLocation)) {
					LogHelper.LogInfo(@"GetWebServerExtensionLocation() doesn't exist.");
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
				}
				LogHelper.LogInfo(@"GetWebServerExtensionLocation() directory found.");
				location = deducedLocation;
			}

			return location;
		}

		/// <summary>
		/// Copies the farm's server collection and wraps each server in SPServerData. There is no
		/// try/catch here, so failures are not converted into a FaultException.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public SPServerData[] GetServers() {
			List<SPServer> servers = new List<SPServer>(SPFarm.Local.Servers);
			return servers.ConvertAll(e => new SPServerData(e)).ToArray();
		}

		#endregion

	}
}
