/*
 * Reads and changes SharePoint sites through the client object model (CSOM): webs, users, groups,
 * role definitions and assignments, lists, items, views, content types, features and list
 * templates, turning server objects into the handler's own SPWeb, SPList, SPUser, SPGroup and
 * permission types. Nearly every method opens its own authenticated ClientContext from a URL,
 * queues Load or change calls, and sends them in one ExecuteQueryWithIncrementalRetry or
 * ExecuteQuery round trip, so loaded properties can be read only after that call. State shared
 * between calls lives on the passed-in Site object (SidToSiteUser, SiteUsers, CrossSiteGroups,
 * RoleDefinitions, ListTemplateGallery). GetWeb fills the site's RoleDefinitions before it asks
 * for permissions, because turning role assignments into permissions looks roles up on the site.
 * ReadList keeps lists in an Enterprise Library cache keyed by list id, and UpdateListProperties
 * evicts that entry.
 */
using HtmlAgilityPack;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.PnPCoreHandler;
using Talnelio.Common.Security;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.SP2013Online.Utils;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;
using ListTemplate = Talnelio.Common.SPS2003Handler.ListTemplate;
using ListTemplateCollection = Talnelio.Common.SPS2003Handler.ListTemplateCollection;
using Site = Talnelio.Common.SPS2003Handler.Site;
using User = Microsoft.SharePoint.Client.User;
using Group = Microsoft.SharePoint.Client.Group;
using SPRoleDefinition = Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition;
using SPUser = Talnelio.Common.SPS2003Handler.Security.SPUser;
using SPUserCollection = Talnelio.Common.SPS2003Handler.Security.SPUserCollection;
using SPWeb = Talnelio.Common.SPS2003Handler.SPWeb;
using SPWebTemplate = Talnelio.Common.SPS2003Handler.SPWebTemplate;
using ViewScope = Talnelio.Common.OnlineCommonUtils.ViewScope;

namespace Talnelio.Common.SP2013OnlineHandler
{
	/// <summary>
	/// Implementation of <see cref="ApiHandlerBase"/> with ClientOM Api calls
	/// </summary>
	public class CSOMApiHandler : ApiHandlerBase
	{
		/// <summary>
		/// Used wherever list schema XML must become properties, an item must be built from field
		/// values, a lookup source field's type is needed, or a list template cab file must be
		/// parsed.
		/// </summary>
		protected SP2013RemoteContentsManager ContentManager;
		/// <summary>
		/// Category passed to Log.WriteLine by most methods here; a few log under "SPRemoteHandler"
		/// instead, and the Log.WriteLine calls that take no category pass a format string first.
		/// </summary>
		public string MANAGERLOG = "CSOMApiHandler";

		/// <summary>
		/// The execution report and the global user collection go to the base class; the content
		/// manager is kept for the list, item, lookup and template work listed above.
		/// </summary>
		public CSOMApiHandler(SP2013RemoteContentsManager contentManager, IExecutionReport executionReport, ADSecurityEntityCollection globalUsers) : base(executionReport, globalUsers)
		{
			ContentManager = contentManager;
		}

		/// <summary>
		/// No conversion is made here: the page URL comes back unchanged, so callers treat it as
		/// the web URL itself.
		/// </summary>
		public override string WebUrlFromPageUrl(string pageUrl)
		{
			return pageUrl;
		}

		public override Dictionary<string, string> GetWebCollection(string siteUrl)
		{
			// Any failure is logged with the site URL and rethrown to the caller.
			try
			{
				var webCollection = new Dictionary<string, string>();
				var context = Admin.GetAuthenticatedClientContext(siteUrl);
				var web = context.Web;
				// Webs and Title are queued together and fetched in one round trip; Web.Webs holds
				// only the direct child webs, so deeper descendants are not in the result.
				context.Load(web, website => website.Webs, website => website.Title);
				context.ExecuteQueryWithIncrementalRetry();

				foreach (var webs in web.Webs)
				{
					// Keyed by each child web's absolute URL with its title as value; assigning by
					// indexer means a repeated URL keeps the last title instead of throwing.
					webCollection[webs.Url] = webs.Title;
				}

				return webCollection;
			}
			catch (Exception ex)
			{
				Log.WriteLine("Failed to get web applications for item '{0}'", siteUrl, ex);
				throw ex;
			}
		}

		public override Dictionary<string, object> GetWebBasicDetail(string siteUrl)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(siteUrl);
				var web = context.Web;
				// Language is the web's numeric locale id, so the LCID entry holds a number, not a
				// culture name.
				context.Load(web, w => w.Title, w => w.Id, w => w.Url, w => w.Language);
				context.ExecuteQueryWithIncrementalRetry();
				// The language goes under LCID, and the web's URL under ServerRelativeUrl too: the root site read takes both and compares that URL with the endpoint's.
				var webProp = new Dictionary<string, object>()
				{ {PropertyTitle.Title.ToString(), web.Title}, {PropertyTitle.URL.ToString(), web.Url},
					{PropertyTitle.ID.ToString(), web.Id}, {PropertyTitle.LCID.ToString(), web.Language },
					{PropertyTitle.ServerRelativeUrl.ToString(), web.Url }
				};
				return webProp;
			}
			catch (Exception e)
			{
				throw;
			}
		}

		public override SPUserCollection GetSiteUsers(Site site)
		{
			try
			{
				// The check runs before any server call, because ConvertCsomUserToSPUser hands
				// globalADUserList to SPUser.BuildSPUserObject for every user.
				if (globalADUserList == null) throw new ArgumentNullException("adUsersGroups");

				var context = Admin.GetAuthenticatedClientContext(site.Url);

				// LoadQuery with a Where on PrincipalType returns only principals of type User, so
				// SharePoint groups and security groups that also appear among SiteUsers are left
				// out.
				var users = context.LoadQuery(context.Web.SiteUsers.Where(u => u.PrincipalType == PrincipalType.User));

				context.ExecuteQueryWithIncrementalRetry();
				return ConvertCsomUserCollectionToSpUserCollection(users, site);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Turns each CSOM user into an SPUser and, when the site's SidToSiteUser map already holds
		/// an entry for that user's Sid, puts the existing instance in the result instead, so the
		/// site map and the returned collection share one object per user.
		/// </summary>
		private SPUserCollection ConvertCsomUserCollectionToSpUserCollection(IEnumerable<User> siteUsers, Site site)
		{
			var userCollection = new SPUserCollection();
			foreach (var us in siteUsers)
			{
				var user = ConvertCsomUserToSPUser(us);

				SPUser cachedUser;
				if (site.SidToSiteUser.TryGetValue(user.Sid, out cachedUser))
				{
					// The cached user receives the server's SpsId only when it has none, so an id
					// already set on the cached instance is never overwritten.
					if (String.IsNullOrEmpty(cachedUser.SpsId))
					{
						cachedUser.SpsId = user.SpsId;
					}
					user = cachedUser;
				}

				userCollection.Add(user);
			}
			return userCollection;
		}

		/// <summary>
		/// Copies id, login, title, email and the site-admin flag from the loaded CSOM user; Sid
		/// goes in empty and the domain-group flag false, leaving SPUser.BuildSPUserObject to work
		/// from globalADUserList.
		/// </summary>
		private SPUser ConvertCsomUserToSPUser(User user)
		{
			var id = user.Id.ToString();
			// The display name prefers the login name and falls back to the title when the login
			// name is null.
			var name = user.LoginName ?? user.Title;
			var title = user.Title;
			var loginName = user.LoginName;
			var email = user.Email;
			var sid = String.Empty;
			var isSiteAdmin = user.IsSiteAdmin == true;
			var isDomainGroup = false;

			if (String.IsNullOrEmpty(name))
			{
				name = loginName ?? title;
			}
			return SPUser.BuildSPUserObject(id, name, title, loginName, email, sid, isSiteAdmin, isDomainGroup, globalADUserList);
		}

		public override SPUserCollection GetUserCollectionFromGroup(Site site, string groupName)
		{
			try
			{
				// SiteGroups.GetByName is resolved on the server during ExecuteQuery, so an
				// unknown group name surfaces as an exception from that call and is rethrown.
				var ctx = Admin.GetAuthenticatedClientContext(site.Url);
				var world = ctx.Web.SiteGroups.GetByName(groupName);
				var users = world.Users;
				ctx.Load(users);
				// Plain ExecuteQuery is used here, not the retrying variant used by most methods
				// in this class.
				ctx.ExecuteQuery();
				return ConvertCsomUserCollectionToSpUserCollection(users, site);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// The site argument is a URL; the user is looked up among the site's existing users by
		/// login name, so a login not yet on the site makes ExecuteQuery throw.
		/// </summary>
		public override SPUser GetUserDetail(string site, string loginName)
		{
			try
			{
				var ctx = Admin.GetAuthenticatedClientContext(site);
				var user = ctx.Web.SiteUsers.GetByLoginName(loginName);
				ctx.Load(user);
				ctx.ExecuteQuery();
				return ConvertCsomUserToSPUser(user);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Expects the group's Users collection to be loaded already, as GetGroupInfo does; the
		/// members pass through the same Sid-based site cache as the other user readers.
		/// </summary>
		public SPUserCollection GetUserCollectionFromCSOMGroup(Site site, Group oGroup)
		{
			try
			{
				return ConvertCsomUserCollectionToSpUserCollection(oGroup.Users, site);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override SPGroup GetGroupInfo(Site site, string groupName)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var group = context.Web.SiteGroups.GetByName(groupName);
				// Stays null unless the first load succeeds; a null owner later yields an empty
				// owner id and a false domain-group flag.
				Principal owner = null;

				context.Load(group);
				try
				{
					// Users and Owner are requested together with the group's default properties
					// in a single round trip.
					context.Load(group, g => g.Users, g => g.Owner);
					context.ExecuteQueryWithIncrementalRetry();
					owner = group.Owner;
				}
				catch (Exception ex)
				{
					// Only a server error whose message contains "Unknown Error" triggers a second
					// load without Owner; owner stays null on that path.
					if (ex.Message.Contains("Unknown Error"))
					{
						context.Load(group, g => g.Users, g => g.Id, g => g.Description);
						context.ExecuteQueryWithIncrementalRetry();
					}
				}


				var id = group.Id;
				var description = group.Description;

				var isDomainGroup = false;
				var ownerId = "";
				// The flag is derived from the owner's principal type: true when the owner is a
				// user, false when it is a group.
				if (owner != null)
				{
					isDomainGroup = owner.PrincipalType == PrincipalType.User;
					ownerId = owner.Id.ToString();
				}

				var users = GetUserCollectionFromCSOMGroup(site, group);
				// Member ids are the SPUser ids as strings, so the group records its members by
				// id, not by object.
				return SPGroup.BuildSPGroupFromParameter(Convert.ToString(id), groupName, description, isDomainGroup, ownerId, users.Select(d => d.Id.ToString()).ToList(), site);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override void AddUserToSite(Site site, SPUser user, MSOHandler.SPPrincipalType pType)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				// EnsureUser adds the login to the site's users when it is not there yet and
				// returns the site user, which is loaded in the same round trip.
				var spUser = context.Web.EnsureUser(user.LoginName);
				context.Load(spUser);
				context.ExecuteQueryWithIncrementalRetry();
				var spPrincipalInfo = ConvertWSPrincipalInfo(spUser);
				// The loaded user is wrapped as one principal info entry and checked by
				// IsUserResolved; a mismatch becomes an SPS2003HandlerException that the catch
				// below logs and rethrows.
				if (!IsUserResolved(user, new RSPrincipalInfo[] { spPrincipalInfo }))
				{
					throw new SPS2003HandlerException("Principal '{0}' cannot be resolved", user.LoginName);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(MANAGERLOG, "Failed adding user to site. User : '" + user.LoginName + "' could not be resolved.", ex);
				throw;
			}
		}

		/// <summary>
		/// Builds the principal info from the loaded user, marking it resolved since the server
		/// returned it; both names are taken from the user's Title.
		/// </summary>
		private RSPrincipalInfo ConvertWSPrincipalInfo(User ctxUser)
		{
			var principalInfo = new RSPrincipalInfo()
			{
				AccountName = ctxUser.LoginName,
				DisplayName = ctxUser.Title,
				Email = ctxUser.Email,
				IsResolved = true,
				Title = ctxUser.Title,
				UserInfoId = ctxUser.Id,
				PrincipalType = (RSSPPrincipalType)ctxUser.PrincipalType
			};
			return principalInfo;
		}

		public override void AddUsersToGroup(Talnelio.Common.SPS2003Handler.Site site, Dictionary<string, Talnelio.Common.SPS2003Handler.Security.SPUser> usersToAdd, Talnelio.Common.SPS2003Handler.Security.SPGroup currentGroup)
		{
			try
			{
				// With no users to add, no context is opened and no server call is made.
				if (usersToAdd.Count > 0)
				{

					var context = Admin.GetAuthenticatedClientContext(site.Url);
					var group = context.Web.SiteGroups.GetByName(currentGroup.Name);
					// Every EnsureUser and AddUser is queued on the same context and sent in one
					// round trip after the loop, so N users cost one call, not N.
					foreach (var u in usersToAdd)
					{
						var userOnSite = context.Web.EnsureUser(u.Value.LoginName);
						group.Users.AddUser(userOnSite);
					}

					// A failure for any user makes this call throw and the exception is rethrown
					// to the caller.
					context.ExecuteQueryWithIncrementalRetry();

				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override void RemoveUsersFromGroup(Talnelio.Common.SPS2003Handler.Site site, Dictionary<string, Talnelio.Common.SPS2003Handler.Security.SPUser> usersToRemove, Talnelio.Common.SPS2003Handler.Security.SPGroup currentGroup)
		{
			try
			{
				// An empty dictionary ends the method without contacting the server.
				if (usersToRemove.Count > 0)
				{
					var context = Admin.GetAuthenticatedClientContext(site.Url);
					var group = context.Web.SiteGroups.GetByName(currentGroup.Name);
					foreach (var user in usersToRemove)
					{
						var userOnSite = context.Web.EnsureUser(user.Value.LoginName);
						// Removal is by login name within the group's Users; all removals go out
						// in one batch after the loop.
						group.Users.RemoveByLoginName(user.Value.LoginName);
					}
					context.ExecuteQueryWithIncrementalRetry();
				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Removes a group from a site
		/// </summary>
		/// <param name="siteUrl">site's URL</param>
		/// <param name="strGroupName">name of the group to be removed</param>
		public override void RemoveGroup(string siteUrl, string strGroupName)
		{
			try
			{
				// Logged before and after the call, so a missing success line in the log marks a
				// failed removal.
				Log.WriteLine(MANAGERLOG, "Removing Group from site Site:'{0}' Group : '{1}'", siteUrl, strGroupName);
				var context = Admin.GetAuthenticatedClientContext(siteUrl);
				var group = context.Web.SiteGroups.GetByName(strGroupName);

				// The group is found by name and removed in the same round trip; an unknown name
				// makes ExecuteQuery throw.
				context.Web.SiteGroups.Remove(group);
				context.ExecuteQueryWithIncrementalRetry();
				Log.WriteLine(MANAGERLOG, "Succeed Removing Group from site Site:'{0}' Group : '{1}'", siteUrl, strGroupName);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Turns CSOM role definitions into SPRoleDefinition objects, writing their base
		/// permissions as a comma-separated list of permission kind names.
		/// </summary>
		private List<SPRoleDefinition> GetSPRoleDefinitionsFromCSOMRoleDefinitions(RoleDefinitionCollection roleDefinitions)
		{
			try
			{
				var spRoleDefinitionsList = new List<SPRoleDefinition>();
				var values = Enum.GetValues(typeof(SPBasePermissions));

				foreach (var item in roleDefinitions)
				{
					var basePermissions = new List<string>();
					SPRoleDefinition spRoleDefinition;
					// Each SPBasePermissions value is matched to PermissionKind by its name; names
					// with no PermissionKind counterpart are skipped, and the kinds the definition
					// holds are kept in enum value order, e.g. two matches give "First,Second".
					foreach (var perm in values)
					{
						try
						{
							PermissionKind permissionKind;
							if (Enum.TryParse(perm.ToString(), out permissionKind))
							{
								if (item.BasePermissions.Has(permissionKind))
								{
									basePermissions.Add(permissionKind.ToString());
								}
							}
						}
						catch (Exception ex)
						{
							// A failure testing one kind is logged and only that kind is skipped;
							// the other kinds and the definition itself are still added.
							Log.WriteLine(MANAGERLOG, "New permission kind: \"" + item.Name + "\" Observed", ex);
						}
					}

					// The two flags after the role type name are both true only for the
					// Administrator and Guest role types, and false for every other type.
					spRoleDefinition = SPRoleDefinition.BuildSpRoleDefFromParameter(
					    this.ExecutionReport,
						item.Id,
						item.Order,
						item.Name,
						item.Description,
						item.Hidden,
						item.RoleTypeKind.ToString(),
						(item.RoleTypeKind == Microsoft.SharePoint.Client.RoleType.Administrator || item.RoleTypeKind == Microsoft.SharePoint.Client.RoleType.Guest),
						(item.RoleTypeKind == Microsoft.SharePoint.Client.RoleType.Administrator || item.RoleTypeKind == Microsoft.SharePoint.Client.RoleType.Guest),
						String.Join(",", basePermissions)
						);
					spRoleDefinitionsList.Add(spRoleDefinition);
				}
				return spRoleDefinitionsList;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Builds an SPPermissionCollection from role assignments: each binding is matched to a
		/// role definition already stored on the site by id, and each member to a user or group on
		/// the site.
		/// </summary>
		private SPPermissionCollection BuildPermissionsFromCSOMPermissionCollection(Site site, RoleAssignmentCollection roleAsignmentCollection)
		{
			try
			{
				var permissions = new SPPermissionCollection();
				// Guards the reload of site users and groups below: it runs on the first unknown
				// member and is repeated on later misses only while the commit command is reported
				// as running.
				var isFirstAttempt = true;


				foreach (var roleAssignment in roleAsignmentCollection)
				{
					var principalID = roleAssignment.Member.Id.ToString();
					var roleDefs = new List<SPRoleDefinition>();

					foreach (var roleDefBind in roleAssignment.RoleDefinitionBindings)
					{
						// Roles come from the site's own RoleDefinitions, so these must be filled
						// first, as GetWeb does before asking for permissions.
						var roleDef = site.GetRoleDefByID(roleDefBind.Id);
						if (roleDef == null)
						{
							Log.WriteLine(MANAGERLOG, "Role definition with id: {0} was not found in site.", roleDefBind.Id);
							continue;
						}

						roleDefs.Add(roleDef);
					}

					// An assignment whose bindings all point to roles unknown to the site adds
					// nothing and its member is not looked up.
					if (roleDefs.Count == 0)
					{
						continue;
					}

					var entity = GetMemberById(site, principalID);

					if (entity == null)
					{
						if (isFirstAttempt)
						{
							// Reload users and groups in case the site collection was just commited
							site.SiteUsers = GetSiteUsers(site);
							site.CrossSiteGroups = GetSiteGroups(site, false);
							try
							{
								// If this check throws, the failure is logged and isFirstAttempt
								// stays true, so the next unknown member triggers another reload.
								isFirstAttempt = Commands.CommandManager.IsCommandOfTypeRunning(Type.GetType("Talnelio.DE2.SPS2003.StartCommitToSPS2003Command, Talnelio.DE2.SPS2003"));
							}
							catch (Exception ex)
							{
								Log.WriteLine(MANAGERLOG, "Not able to confirm Commit/Load process.");
							}
						}
						// Set whenever a member was missing, whether or not a reload happened on
						// this pass, and the lookup is then tried once more.
						site.SecurityEntitiesUpdated = true;
						entity = GetMemberById(site, principalID);
					}

					if (entity != null)
					{
						if (entity is SecurityEntity)
						{
							// One permission entry is added per role, so a member bound to three
							// known roles gives three entries.
							foreach (var r in roleDefs)
							{
								permissions.Add((SecurityEntity)entity, r);
							}
						}
						else
						{
							Log.WriteLine(MANAGERLOG, string.Format("Entity was not a security entity: {0}", entity.GetType()));
						}
					}
					else
					{
						// A member still unknown after the retry is logged and skipped; the
						// remaining assignments are still processed.
						Log.WriteLine(MANAGERLOG, "Did not find group or user with id: {0} in site: {1}", principalID, site.Url);
					}

				}


				return permissions;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// The returned collection belongs to a context opened here, and hasUniqueRoleAssignment
		/// tells whether the web has its own permissions or inherits them.
		/// </summary>
		public RoleAssignmentCollection GetSiteRoleAssignments(string siteUrl, out bool hasUniqueRoleAssignment)
		{
			try
			{
				var ctx = Admin.GetAuthenticatedClientContext(siteUrl);

				SecurableObject securableObject = ctx.Web;
				return GetRoleAssignments(out hasUniqueRoleAssignment, ctx, securableObject);
			}
			catch (Exception e)
			{
				// The exception is rethrown here with nothing logged, unlike the list variant
				// below, which logs at debug level first.
				throw e;
			}
		}

		/// <summary>
		/// The list is found by id on the web at siteUrl; an unknown id makes the shared load in
		/// GetRoleAssignments throw.
		/// </summary>
		public RoleAssignmentCollection GetListRoleAssignments(string siteUrl, Guid listId, out bool hasUniqueRoleAssignment)
		{
			try
			{

				var ctx = Admin.GetAuthenticatedClientContext(siteUrl);
				var list = ctx.Web.Lists.GetById(listId);

				return GetRoleAssignments(out hasUniqueRoleAssignment, ctx, list);
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Failed to GetListRoleAssignments", e);
				throw e;
			}
		}

		/// <summary>
		/// The item is addressed by list id and integer item id, both resolved on the server in the
		/// single round trip made by GetRoleAssignments.
		/// </summary>
		public RoleAssignmentCollection GetListItemRoleAssignments(string siteUrl, Guid listId, int itemId, out bool hasUniqueRoleAssignment)
		{
			try
			{
				var ctx = Admin.GetAuthenticatedClientContext(siteUrl);
				var itemSpo = ctx.Web.Lists.GetById(listId);

				var listItem = itemSpo.GetItemById(itemId);
				return GetRoleAssignments(out hasUniqueRoleAssignment, ctx, listItem);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Dispatches on the runtime type of listOrSite; for items and lists, inheriting
		/// permissions give an empty collection, while for a site the assignments are always turned
		/// into permissions.
		/// </summary>
		public override SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite)
		{
			// Declared outside the try so the catch can name the object; it is still null when the
			// argument type is not one of the three supported types.
			string url = null;
			try
			{
				bool hasUniqueRoleAssignments = false;
				Site site;
				if (listOrSite is ListItem)
				{
					var listItem = ((ListItem)listOrSite);
					site = listItem.List.ParentSite;
					url = listItem.Url;
					var itemId = listItem.Id;
					Log.WriteLine(LogLevel.Verbose, MANAGERLOG, "Getting permission collection for SharePoint Item.'{0}'", url);
					// Int32.Parse needs the item's Id to be a decimal string; any other value
					// throws, and the catch below wraps it.
					var roleAsignmentCollection = GetListItemRoleAssignments(listItem.List.ParentSite.Url, listItem.List.Guid, Int32.Parse(itemId), out hasUniqueRoleAssignments);

					// The flag is set on the item before the early return, so callers see it even
					// when the result is empty.
					listItem.UsingUniquePermissions = hasUniqueRoleAssignments;

					if (!hasUniqueRoleAssignments)
					{
						return new SPPermissionCollection();
					}

					return BuildPermissionsFromCSOMPermissionCollection(site, roleAsignmentCollection);
				}
				else if (listOrSite is SPList)
				{
					var spList = ((SPList)listOrSite);
					var siteUrl = spList.ParentSite.Url;
					url = spList.Url;
					site = spList.ParentSite;
					Log.WriteLine(LogLevel.Verbose, MANAGERLOG, "Getting permission collection for SharePoint List.'{0}'", url);
					var roleAsignmentCollection = GetListRoleAssignments(siteUrl, spList.Guid, out hasUniqueRoleAssignments);

					// The list's inheritance flag is stored on the list object itself, so the
					// caller also learns it from the list.
					spList.InheritedSecurity = !hasUniqueRoleAssignments;

					if (spList.InheritedSecurity)
					{
						return new SPPermissionCollection();
					}

					return BuildPermissionsFromCSOMPermissionCollection(site, roleAsignmentCollection);
				}
				else if (listOrSite is Site)
				{
					site = ((Site)listOrSite);
					url = site.Url;
					Log.WriteLine(LogLevel.Verbose, MANAGERLOG, "Getting permission collection for SharePoint Site.'{0}'", url);
					var roleAsignmentCollection = GetSiteRoleAssignments(url, out hasUniqueRoleAssignments);

					// No inheritance check is made for a site: its assignments are always mapped,
					// even when the web inherits them.
					return BuildPermissionsFromCSOMPermissionCollection(site, roleAsignmentCollection);
				}
				else
				{
					throw new TalnelioException("Parameter type must be SPList, Site, or ListItem");
				}

			}
			catch (Exception ex)
			{
				// Every failure, including the unsupported type error above, is rethrown wrapped
				// in a TalnelioException that names the URL.
				throw TalnelioException.CreateAndLog(MANAGERLOG, ex, "Failed to get permissions of '{0}'", url);
			}
		}

		/// <summary>
		/// Removes a role definition from site
		/// </summary>
		/// <param name="site"></param>
		/// <param name="roleName">name of the role</param>
		public override void RemoveRoleDefinition(Site site, string roleName)
		{
			try
			{
				Log.WriteLine(MANAGERLOG, "Removing Role '{0}' from Web '{1}'", roleName, site.Url);

				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var roleDef = context.Web.RoleDefinitions.GetByName(roleName);
				// The definition is found by name on this web and deleted in one round trip; an
				// unknown name fails on ExecuteQuery and is logged with the site and role before
				// rethrow.
				roleDef.DeleteObject();
				context.ExecuteQueryWithIncrementalRetry();
				Log.WriteLine(MANAGERLOG, "Succeed to remove Role '{0}'", roleName);
			}
			catch (Exception ex)
			{
				Log.WriteLine(MANAGERLOG, "Failed to remove role for site: '{0}' role name: '{1}'", site.Url, roleName, ex);
				throw;
			}
		}

		public override List<SPRoleDefinition> GetRoleDefinitionsForSite(Site site)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var web = context.Web;
				// Url and Title are loaded next to RoleDefinitions in the same round trip; only
				// the definitions are used for the result.
				context.Load(web, d => d.Url, d => d.Title, d => d.RoleDefinitions);
				context.ExecuteQueryWithIncrementalRetry();
				return GetSPRoleDefinitionsFromCSOMRoleDefinitions(web.RoleDefinitions);
			}
			catch (Exception e)
			{
				throw;
			}
		}

		public override void AddRoleDef(Site site, SPRoleDefinition roleDef)
		{
			try
			{
				// Null arguments are rejected before any server call.
				if (site == null || roleDef == null)
				{
					throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException("Invalid site or role was specified");
				}
				// Areas other than the root one cannot take new permission levels; only the root
				// area or ordinary sites go on.
				if (site is Area && !site.IsRootSite)
				{
					throw new Talnelio.Common.SPS2003Handler.SPS2003HandlerException("Creating Permission Level in a sub area is not applicable. Try updating Permission Level in the Home Area instead.");
				}
				// The role's permission set is cast to a 64-bit mask; the id the server assigns is
				// written back to roleDef.SpsId so later lookups by id match.
				var roleDefId = AddRoleDefinition(site.Url, roleDef.Name, roleDef.Description, (ulong)roleDef.BasePermissions);
				roleDef.SpsId = roleDefId;
			}
			catch (Exception e)
			{
				Log.WriteLine(MANAGERLOG, "Failed to add Role Definition '{0}' to Web: '{1}'", roleDef.Name, site.Url, e);
				throw e;
			}
		}

		/// <summary>
		/// Same server call as the overload above, but the new definition's id is not returned to
		/// the caller.
		/// </summary>
		public override void AddRoleDef(String siteUrl, String roleName, String description, UInt64 permissionMask)
		{
			try
			{
				AddRoleDefinition(siteUrl, roleName, description, permissionMask);
			}
			catch (Exception e)
			{
				Log.WriteLine(MANAGERLOG, "Failed to add Role Definition '{0}' to Web: '{1}'", roleName, siteUrl, e);
				throw e;
			}
		}

		/// <summary>
		/// Adds a new role definition to a site
		/// </summary>
		/// <param name="siteUrl">URL of the site</param>
		/// <param name="roleName">Role's name</param>
		/// <param name="description">Role's description</param>
		/// <param name="permissionMask">The base permission to use for this role</param>		
		private int AddRoleDefinition(string siteUrl, string roleName, string description, ulong permissionMask)
		{
			try
			{
				Log.WriteLine(MANAGERLOG, "Adding RoleDefinition '{0}'", roleName);
				var ctx = Admin.GetAuthenticatedClientContext(siteUrl);
				var web = ctx.Site.RootWeb; //Taking Root web since role def's scope is on site collection level

				BasePermissions basePermissions = new BasePermissions();
				// The 64-bit mask is split into PermissionKind values by DERemoteUtilityInternal,
				// and each one is set on an empty BasePermissions, so the new role holds exactly
				// those kinds.
				foreach (var permKind in DERemoteUtilityInternal.GetPermissionsFromMask(permissionMask))
				{
					basePermissions.Set(permKind);
				}

				var roleDefinitionCreationInfo = new RoleDefinitionCreationInformation();
				roleDefinitionCreationInfo.Name = roleName;
				roleDefinitionCreationInfo.Description = description;
				roleDefinitionCreationInfo.BasePermissions = basePermissions;

				var roleDefinition = web.RoleDefinitions.Add(roleDefinitionCreationInfo);
				// Loading the new definition in the same round trip makes its server-assigned Id
				// readable after ExecuteQuery.
				ctx.Load(roleDefinition);

				//execute the query to the server.
				ctx.ExecuteQueryWithIncrementalRetry();
				Log.WriteLine(MANAGERLOG, "Succeed adding RoleDefinition '{0}'", roleName);

				//If no error returned, role definition is created. Returning id
				return roleDefinition.Id;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Updates the base permissions for a role definition in a site
		/// </summary>
		/// <param name="site">site</param>
		/// <param name="roleDef">role definition to be updated</param>
		/// <param name="newName">New name of the role, if needed to be updated</param>>
		public override void UpdateRoleDefinition(Site site, SPRoleDefinition roleDef, string newName)
		{
			try
			{
				Log.WriteLine(MANAGERLOG, "Updating RoleDefinition '{0}'", roleDef.Name);

				var context = Admin.GetAuthenticatedClientContext(site.Url);
				// The definition is looked up by its current name, roleDef.Name, before the new
				// name is applied.
				var roleDefinition = context.Web.RoleDefinitions.GetByName(roleDef.Name);

				BasePermissions basePermissions = new BasePermissions();
				// The permission set is built from scratch, so the update replaces the role's
				// permissions instead of adding to them.
				foreach (var permKind in DERemoteUtilityInternal.GetPermissionsFromMask((ulong)roleDef.BasePermissions))
				{
					basePermissions.Set(permKind);
				}

				// The name is always written, so a caller that wants to keep the name must pass
				// the current one as newName.
				roleDefinition.Name = newName;
				roleDefinition.Description = roleDef.Description;
				roleDefinition.BasePermissions = basePermissions;
				roleDefinition.Update();

				context.ExecuteQueryWithIncrementalRetry();
				Log.WriteLine(MANAGERLOG, "Succeed update RoleDefinition '{0}'", roleDef.Name);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var web = context.Web;
				var role = context.Web.RoleDefinitions.GetByName(roleName);
				// One binding collection holding the single role is reused for every user, since
				// each assignment gets that same role.
				var collRoleDefinitionBinding = new RoleDefinitionBindingCollection(context);
				collRoleDefinitionBinding.Add(role);

				//loop through the users and add them to  the rolemember collection
				foreach (var userToAdd in usersToAdd)
				{
					// Users are looked up among the site's existing users by login name, so each
					// login must already be on the site or the batch fails.
					Principal user = context.Web.SiteUsers.GetByLoginName(userToAdd.Value.LoginName);
					context.Web.RoleAssignments.Add(user, collRoleDefinitionBinding);
				}
				// All assignments go out in one round trip; an empty dictionary sends a batch with
				// nothing queued.
				context.ExecuteQueryWithIncrementalRetry();
			}
			catch (Exception ex)
			{
				// Failures here are logged and rethrown, as in AddGroupToRole below. The role
				// remove methods below only log failures, so callers get no sign that a removal
				// was not made.
				Log.WriteLine(MANAGERLOG, "Failed adding user collection to Role.Role : " + roleName + " Users : "
					+ string.Join(",", usersToAdd.Select(d => d.Value.LoginName).ToArray())
					, ex);
				throw;
			}
		}

		public override void RemoveUserCollectionfromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var web = context.Web;
				var role = context.Web.RoleDefinitions.GetByName(roleName);
				var collRoleDefinitionBinding = new RoleDefinitionBindingCollection(context);
				collRoleDefinitionBinding.Add(role);

				//loop through the users and remove them from the role
				foreach (var userToDelete in usersToDelete)
				{
					Principal user = context.Web.SiteUsers.GetByLoginName(userToDelete.Value.LoginName);
					// Each user's assignment on this web is fetched by principal and the role
					// binding removed from it, then saved; all of this is sent in one batch after
					// the loop.
					var roleAssignment = context.Web.RoleAssignments.GetByPrincipal(user);
					roleAssignment.RoleDefinitionBindings.Remove(role);
					roleAssignment.Update();
				}
				context.ExecuteQueryWithIncrementalRetry();
			}
			catch (Exception ex)
			{
				Log.WriteLine(MANAGERLOG, "Failed removing user collection from Role.Role : " + roleName + " Users : "
					+ string.Join(",", usersToDelete.Select(d => d.Value.LoginName).ToArray())
					, ex);
			}
		}

		public override void AddGroupToRole(Site site, SPGroup group, string roleName)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var web = context.Web;
				var role = context.Web.RoleDefinitions.GetByName(roleName);
				var collRoleDefinitionBinding = new RoleDefinitionBindingCollection(context);
				collRoleDefinitionBinding.Add(role);
				// The group is found by name and receives the role on this web in one round trip.
				Principal groupPrincipal = context.Web.SiteGroups.GetByName(group.Name);
				context.Web.RoleAssignments.Add(groupPrincipal, collRoleDefinitionBinding);
				context.ExecuteQueryWithIncrementalRetry();
			}
			catch (Exception ex)
			{
				Log.WriteLine(MANAGERLOG, "Failed adding Group '" + group.Name + "' to Role '" + roleName + "'", ex);
				throw;
			}
		}

		public override void RemoveGroupFromRole(Site site, SPGroup group, string roleName)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var web = context.Web;
				var role = context.Web.RoleDefinitions.GetByName(roleName);
				var collRoleDefinitionBinding = new RoleDefinitionBindingCollection(context);
				collRoleDefinitionBinding.Add(role);
				Principal groupPrincipal = context.Web.SiteGroups.GetByName(group.Name);
				// The group's assignment on this web is fetched by principal, the role binding
				// removed and the assignment saved in one round trip.
				var roleAssignment = context.Web.RoleAssignments.GetByPrincipal(groupPrincipal);
				roleAssignment.RoleDefinitionBindings.Remove(role);
				roleAssignment.Update();
				context.ExecuteQueryWithIncrementalRetry();
			}
			catch (Exception ex)
			{
				// The failure is only logged; callers cannot tell from this method that the role
				// was not removed.
				Log.WriteLine(MANAGERLOG, "Failed removing Group from Role. Role : " + roleName + " Group : " + group.Name
					, ex);
			}
		}

		public override SPWeb GetWeb(Site site, bool lite, bool readNavigation)
		{

			try
			{
				var context = Admin.GetAuthenticatedClientContext(site.Url);
				var web = context.Web;


				// All properties the mapping below needs come in one round trip, including the
				// nested RegionalSettings.TimeZone used for the time zone id.
				context.Load(web, 
					d => d.Id, 
					d => d.Title,
					d => d.HasUniqueRoleAssignments,
					d => d.LastItemModifiedDate,
					d => d.Description,
					d => d.WelcomePage,
					d => d.CurrentUser,
					d => d.Lists,
					d => d.RoleDefinitions,
					d => d.Webs,
					d => d.AllProperties,
					d => d.WebTemplate,
					d => d.ListTemplates,
					d => d.RegionalSettings,
					d => d.RegionalSettings.TimeZone,
					d => d.WebTemplateConfiguration,
					d => d.Configuration,
					d => d.Language
					);
				
				context.ExecuteQueryWithIncrementalRetry();

				var spWeb = new SPWeb();

				// Portal-era properties with no counterpart on the web are filled with fixed
				// values; only the ones read from the web differ between webs.
				spWeb.AllowAnonymousAccess = false;
				spWeb.AnonymousViewListItems = true;
				spWeb.CategoryBucketId = null;
				spWeb.CategoryId = null;
				spWeb.CategoryIdPath = null;
				spWeb.CategoryName = null;
				spWeb.Description = web.Description;
				spWeb.ExternalSecurity = false;
				// InheritedSecurity is true when the web has no unique role assignments, and it
				// decides below whether roles and permissions are read at all.
				spWeb.InheritedSecurity = !web.HasUniqueRoleAssignments;
				spWeb.IsBucketWeb = false;
				spWeb.LanguageId = web.Language;
				spWeb.LastModified = web.LastItemModifiedDate;
				spWeb.LastModifiedForceRecrawl = DateTime.MinValue;
				spWeb.NoIndex = null;
				spWeb.Title = web.Title;
				spWeb.UsedInAutocat = false;
				spWeb.ValidSecurityInfo = true;
				spWeb.WebId = web.Id.ToString();
				spWeb.InheritNavigation = false;
				// The template id is looked up in SharePointTemplates.WebTemplates using the web's
				// template configuration string as key.
				spWeb.TemplateId = SharePointTemplates.WebTemplates[web.WebTemplateConfiguration];
				spWeb.Template = new SPWebTemplate(web.WebTemplateConfiguration, spWeb.TemplateId);
				// The server's time zone id is narrowed to ushort.
				spWeb.TimeZone = (ushort)web.RegionalSettings.TimeZone.Id;
				spWeb.LocaleId = web.RegionalSettings.LocaleId;
				spWeb.WelcomePageUrl = web.WelcomePage;

				if (web.CurrentUser != null)
				{
					var user = web.CurrentUser;
					ConvertCsomUserToSPUser(user);
				}
				// Clear the cache
				DERemoteUtilityInternal.ClearSitePropertyBagCache(site.Url);
				// Every value in the web's property bag is turned into its string form, so the bag
				// maps names to strings only.
				spWeb.PropertyBag = web.AllProperties.FieldValues.ToDictionary(d => d.Key, d => d.Value.ToString());

				foreach (var subWeb in web.Webs)
				{
					spWeb.SubWebUrls.Add(subWeb.Url);
				}


				foreach (var list in web.Lists)
				{
					spWeb.ListIDs.Add(list.EntityTypeName);
				}

				// Get list template gallery ID if exists
				var templateList =
					web.Lists.FirstOrDefault(d => d.BaseTemplate == (int)SPListTemplateType.ListTemplateCatalog);
				// Stays null when the web has no list template gallery; GetSiteListTemplates reads
				// custom templates only when this is set.
				site.ListTemplateGallery = (templateList == null ? (Guid?)null : templateList.Id);

				// The fields a new list of a template gets: those of a list of that template on the web, else those a list of
				// the web has from its base type (Title, Created, Modified, Created By, Modified By).
				foreach (var list in web.Lists)
					context.Load(list, l => l.SchemaXml);
				// A second round trip, needed because SchemaXml is not among the properties loaded
				// with the web's lists.
				context.ExecuteQueryWithIncrementalRetry();
				// Parses a list's schema into properties; when fromBaseType is true, Field
				// elements not marked FromBaseType='TRUE' are removed first, and ToList takes the
				// matches before removal so the node list is not changed while being walked.
				Func<List, bool, PropertyCollection> fieldsOf = (list, fromBaseType) =>
				{
					var schema = new XmlDocument();
					schema.LoadXml(list.SchemaXml);
					if (fromBaseType)
						foreach (XmlElement field in schema.SelectNodes("/List/Fields/Field[not(@FromBaseType='TRUE')]").Cast<XmlElement>().ToList())
							field.ParentNode.RemoveChild(field);
					return GetPropertiesFromNode(site.Url, web.Language, schema.DocumentElement);
				};
				// Lists whose template the web offers are grouped by template, and the first list
				// of each group gives that template's fields; e.g. two lists on one template use
				// the first list's fields.
				var fieldsOfTemplate = web.Lists.Where(l => web.ListTemplates.Any(t => t.ListTemplateTypeKind == l.BaseTemplate)).GroupBy(l => l.BaseTemplate)
					.ToDictionary(g => g.Key, g => fieldsOf(g.First(), false));
				// Only the first list is parsed for base-type fields, because FirstOrDefault stops
				// the lazy Select after one element; a web with no lists gets an empty collection.
				var baseTypeFields = web.Lists.Select(l => fieldsOf(l, true)).FirstOrDefault() ?? new PropertyCollection();

				// The list templates the web offers, as the server lists them: a library's lists at the web's root, others under Lists/.
				spWeb.ListTemplates = new ListTemplateCollection(web.ListTemplates.Select(t => new ListTemplate(t.Name, (t.BaseType == BaseType.DocumentLibrary ? "" : "Lists/") + t.InternalName, t.ListTemplateTypeKind, false, false, fieldsOfTemplate.ContainsKey(t.ListTemplateTypeKind) ? fieldsOfTemplate[t.ListTemplateTypeKind] : baseTypeFields)
					{ Name = t.InternalName, DisplayName = t.Name, BaseType = (SPBaseType)(int)t.BaseType, FeatureId = t.FeatureId, IsHidden = t.Hidden, OnQuickLaunch = t.OnQuickLaunch, Language = (int)web.Language, SupportFolderCreation = t.BaseType == BaseType.DocumentLibrary, ServerTemplateCanCreateFolders = true }));

				// Filling Web Roles and Permissions 
				try
				{
					var isPortalSiteArea = false;
					// Roles and permissions are read only for a web with unique assignments that
					// is not an area or portal area and when lite is false; every other case gets
					// empty roles and permissions.
					if (!spWeb.InheritedSecurity && !(site is Area) && !site.IsSPS2003PortalArea && !isPortalSiteArea && !lite)
					{
						spWeb.RoleDefinitions = GetSPRoleDefinitionsFromCSOMRoleDefinitions(web.RoleDefinitions);
						// Stored on the site before GetPermissionCollection runs, because turning
						// assignments into permissions finds roles through the site's
						// RoleDefinitions.
						site.RoleDefinitions = spWeb.RoleDefinitions;
						spWeb.Permissions = GetPermissionCollection(site);
					}
					else
					{
						// If this web does not have unique role definitions , then Roles must be empty.
						// We won't try to fetch the role definitions anyway, so we set the Roles and Permissions to empty collections
						spWeb.Roles = new SPRoleCollection(0);
						spWeb.Permissions = new SPPermissionCollection();
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine("SPRemoteHandler", "Error occured reading Site security", ex);
					// Any failure while reading security is rethrown as an SPS2003HandlerException
					// wrapping the original exception.
					throw new SPS2003HandlerException(ex, "Error occurred reading Site security using GetWeb method.");
				}
				return spWeb;
			}
			catch (Exception ex)
			{
				throw;
			}



		}

		public override SPList GetList(SPList partialList, int[] listTemplateIds)
		{
			try
			{
				// Reads the full list through the private overload, which also reads properties,
				// views and permissions.
				var list = GetList(partialList, listTemplateIds, true);
				// Content types are read when no template ids are given, when exactly one id is
				// given and the list is a document library, or when the list filter option has
				// text; e.g. ids {101, 100} with no filter skip them.
				if (listTemplateIds == null || (listTemplateIds.Length == 1 && list.BaseType == SPBaseType.DocumentLibrary) || !string.IsNullOrEmpty(Options.OptionsListFilterText))
				{
					Log.WriteLine(MANAGERLOG, "Getting list Content Types for list: {0}", partialList.Name);
					var request = new GetListContentTypesRequest();
					request.ListId = partialList.Guid;
					request.Url = partialList.ParentSite.Url;
					// Read through GetAllListContentTypes, which opens its own context, so this
					// costs a separate connection and round trip.
					var response = GetAllListContentTypes(request);
					list.ContentTypes = response.ContentTypes;
					list.ContentTypeOrder = response.ContentTypeOrder;

				}
				return list;

			}
			catch (Exception ex)
			{
				throw;
			}


		}

		private SPList GetList(SPList partialList, int[] listTemplateIds
			, bool addCT)
		{

			try
			{

				if (partialList == null) throw new SPS2003HandlerException("Invalid List");

				// Area listings are returned as given, without any server call.
				if (partialList is AreaListing || partialList.Guid.Equals(Talnelio.Common.SPS2003Handler.Constants.AreaListingTypeId))
					return partialList;


				// A list with an empty or bad Guid must at least carry a Name or Url; the server
				// lookup below uses the Url.
				if (partialList.Guid.Equals(Guid.Empty) || partialList.Guid.Equals(Talnelio.Common.SPS2003Handler.Constants.BadItemId))
				{
					if (string.IsNullOrEmpty(partialList.Name) && string.IsNullOrEmpty(partialList.Url))
						throw new SPS2003HandlerException("Invalid list. No Guid, Name or Url was specified");
				}

				// The parent site's URL is required because the context is opened on it.
				if (partialList.ParentSite == null || string.IsNullOrEmpty(partialList.ParentSite.Url))
					throw new SPS2003HandlerException("Invalid parent site of list '{0}'", partialList.Url);

				SPList outDocLib;
				try
				{
					var context = Admin.GetAuthenticatedClientContext(partialList.ParentSite.Url);

					// The list is found by its URL on the web, not by Guid.
					var oList = context.Web.GetList(partialList.Url);
					context.Load(oList, l => l.RootFolder, l => l.BaseType, l => l.AllowDeletion,
						l => l.BaseTemplate, l => l.Id, l => l.SchemaXml, l => l.Fields, l => l.Title);

					context.ExecuteQueryWithIncrementalRetry();

					var listRootFolderUniqueId = oList.RootFolder.UniqueId;
					var baseType = (int)oList.BaseType;
					var allowDeletion = oList.AllowDeletion;
					var id = oList.Id;
					var baseTemplate = oList.BaseTemplate;


					var uriScheme = new Uri(partialList.ParentSite.Url).GetLeftPart(UriPartial.Authority) +
					                oList.RootFolder.ServerRelativeUrl;

					// A picture library becomes an ImageLibrary: the given object is reused when
					// it already is one, otherwise a new one is made with the same parent site.
					if (baseTemplate == (int)SPListTemplateType.PictureLibrary) //Image Library
					{
						if (partialList is ImageLibrary)
							outDocLib = partialList;

						else
						{
							outDocLib = new ImageLibrary();
							outDocLib.ParentSite = partialList.ParentSite;
						}

					}
					else if (baseTemplate == (int)SPListTemplateType.DocumentLibrary || baseTemplate == 200)
					{
						if (partialList is DocumentLibrary)
						{
							outDocLib = partialList;
						}
						else
						{
							outDocLib = new DocumentLibrary()
							{
								ParentSite = partialList.ParentSite
							};
						}

					}
					else
					{
						// Every other template reuses the given list object, so its other fields
						// stay as the caller set them.
						outDocLib = partialList;
					}
					outDocLib.Url = uriScheme;
					outDocLib.Guid = id;
					outDocLib.AllowDeletion = allowDeletion;
					outDocLib.ServerTemplate = baseTemplate;
					outDocLib.BaseType = (SPBaseType)baseType;
					// The locale comes from the parent site object held in memory, not from the
					// server.
					outDocLib.Locale = partialList.ParentSite.Locale.LCID;

					//fill full list information
					var listXml = GetListXml(context, oList, partialList.ParentSite.Url);
					SPSContentsManager.ExtractSPListPropertiesFromXml(outDocLib, listXml);
					FixListBaseType(outDocLib);
					//Fetch fields
					outDocLib.Properties = ContentManager.GetPropertiesFromNode(partialList, listXml);

					UpdateAdvancedListProperties(outDocLib);
					//Fetch Views
					outDocLib.Views = GetListViews(partialList);

					var canvas1 = outDocLib.Properties.GetPropertyByName("CanvasContent1");
					// CanvasContent1, when present, is made writable so its value can be set
					// later.
					if (canvas1 != null) canvas1.ReadOnly = false;

					// Marks the properties shown in the default view: field names are decoded
					// first, fields with no matching property are skipped, and the loop stops
					// after the first default view.
					if (outDocLib.Views != null && outDocLib.Views.Count > 0)
					{
						foreach (var view in outDocLib.Views)
						{
							if (view.DefaultView)
							{
								foreach (var viewField in view.ViewFields)
								{
									var fieldName = SPSRemoteUtils.DecodeName(viewField);
									var prop = outDocLib.Properties.GetPropertyByName(fieldName);
									if (prop != null) prop.DefaultView = true;
								}
								break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine(MANAGERLOG, "Failed to read list details.", ex);
					throw;
				}

				// Permissions are read for lists not in an area; GetPermissionCollection also sets
				// the list's InheritedSecurity flag.
				if (!(partialList.ParentSite is Area) && !partialList.ParentSite.IsSPS2003PortalArea)
				{
					outDocLib.Permissions = GetPermissionCollection(outDocLib);
				}
				outDocLib.IsFullyReaded = true;


				return outDocLib;
			}
			catch (Exception ex)
			{
				// Every failure is rethrown wrapped in a TalnelioException naming the list URL, or
				// "<null>" when no list was given.
				throw TalnelioException.CreateAndLog(MANAGERLOG, ex, "FAILED to fully read List '{0}'", partialList == null ? "<null>" : partialList.Url);
			}
		}

		public override List<Dictionary<string, object>> GetListItemsProperties(string siteUrl, Guid listId, string folderRelativeUrl,
			List<CAMLFilterParamter> queryFilters, Condition filterMainCondition, List<string> viewFields)
		{
			try
			{
				var uri = new Uri(siteUrl);

				using (var context = Admin.GetAuthenticatedClientContext(siteUrl))
				{
					var oList = context.Web.Lists.GetById(listId);
					context.Load(oList,
						l => l.EnableModeration,
						l => l.TemplateTypeId,
						l => l.EnableVersioning,
						l => l.Title,
						l => l.Fields,
						l => l.ContentTypes);
					context.Load(context.Web, d => d.Language, d => d.RegionalSettings, d => d.Url);
					context.ExecuteQueryWithIncrementalRetry();
					// The viewFields argument is replaced by the internal names of every field in
					// the list, so all fields are requested whatever the caller passed.
					viewFields = oList.Fields.Select(d => d.InternalName).ToList();

					var spItems = new List<Dictionary<string, object>>();
					// Items are read page by page through the private GetListItems, then each one
					// costs another round trip to load its HTML field values, so N items take at
					// least N extra calls.
					foreach (var item in GetListItems
						(context, oList, viewFields, folderRelativeUrl, queryFilters, filterMainCondition))
					{
						context.Load(item.FieldValuesAsHtml);

						context.ExecuteQueryWithIncrementalRetry();
						// Values are converted with the context still open; the using block
						// disposes the context only after all items are converted.
						var itemValues = DERemoteUtilityInternal.ConvertSPFieldValuesForDeployer(context,
							siteUrl, item,
							true, SharePointType.Item);

						spItems.Add(itemValues);
					}
					return spItems;
				}
			}
			catch (Exception ex)
			{
				throw;
			}

		}

		/// <summary>
		/// Runs a CAML query built from fields, filters, condition and scope and gathers every page
		/// of results into one list.
		/// </summary>
		private static List<Microsoft.SharePoint.Client.ListItem> GetListItems(ClientContext clientContext, List oList,
							List<string> parentFields, string folderRelativeUrl,
							List<CAMLFilterParamter> filters,
							Condition condition = Condition.AND,
							ViewScope scope = ViewScope.Default)
		{
			try
			{
				// The view XML is built once and reused for every page; only the collection
				// position changes between requests.
				var camlViewXml = CAMLFilterParamter.CreateQueryViewXml(parentFields, filters, condition
					, scope
					);
				var invokeResult = new List<Microsoft.SharePoint.Client.ListItem>();
				ListItemCollectionPosition position = null;
				do
				{
					var cq = new CamlQuery();
					cq.ListItemCollectionPosition = position;
					cq.ViewXml = camlViewXml;
					// A null folder URL queries the list from its root folder.
					cq.FolderServerRelativeUrl = folderRelativeUrl;
					var items = oList.GetItems(cq);

					clientContext.Load(items);
					clientContext.ExecuteQueryWithIncrementalRetry();
					// The server returns the position of the next page, or null after the last
					// one, so two pages cost two round trips.
					position = items.ListItemCollectionPosition;
					invokeResult.AddRange(items);
				} while (position != null);

				return invokeResult;
			}
			catch (Exception ex)
			{

				throw;
			}
		}

		public override XmlNode GetListItems(Site site, string listName, string viewName, XmlNode ndQuery, XmlNode ndViewFields, string rowLimit, XmlNode ndQueryOptions, string strWebId)
		{
			throw new Exception("Need to remove this method. Added this exception to identify where its still in use");
		}

		public override SPS2003Handler.Item GetListItem(Talnelio.Common.SPS2003Handler.Item partialItem)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(partialItem.List.ParentSite.Url);

				Microsoft.SharePoint.Client.List oList = context.Web.Lists.GetById(partialItem.List.Guid);
				// Filters the list by integer ID equal to the item's Id, so at most one item is
				// expected.
				var filters = new List<CAMLFilterParamter>() { new CAMLFilterParamter() { Name = "ID", Condition = Condition.Equal, Type = FieldDataType.Integer, Value = partialItem.Id } };
				var items = GetListItems(context, oList, null, null,
				  filters);
				// When no item matches, the failure is logged and the partial item comes back
				// unchanged instead of an exception.
				if (items.Count == 0)
				{
					Log.WriteLine("SPRemoteHandler", "Failed to get list Item. ID: {0} - URL: '{1}'", partialItem.Id, partialItem.Url);
					return partialItem;
				}

				var fieldValues = DERemoteUtilityInternal.ConvertSPFieldValuesForDeployer(context, partialItem.List.ParentSite.Url, items[0], true, SharePointType.Item);
				// Only the first match is used; its converted field values fill the item through
				// the content manager.
				return ContentManager.CreateListItemFromDictionary(partialItem, fieldValues);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override FileDetailsCollection GetAttachmentCollection(ListItem item)
		{
			try
			{
				var fileDetails = new FileDetailsCollection();

				var context = Admin.GetAuthenticatedClientContext(item.List.ParentSite.Url);

				Microsoft.SharePoint.Client.List oList = context.Web.Lists.GetById(item.List.Guid);
				// Same ID filter as GetListItem; an item that is not found yields an empty
				// collection.
				var filters = new List<CAMLFilterParamter>() { new CAMLFilterParamter() { Name = "ID", Condition = Condition.Equal, Type = FieldDataType.Integer, Value = item.Id } };
				var items = GetListItems(context, oList, null, null,
				  filters);
				if (items.Count > 0)
				{
					var attachmentCollection = items[0].AttachmentFiles;
					context.Load(attachmentCollection);
					// The attachments are loaded with plain ExecuteQuery, without the retrying
					// variant.
					context.ExecuteQuery();

					foreach (var attachment in attachmentCollection)
					{
						// Each attachment's absolute URL joins the site's domain part with the
						// attachment's server-relative URL.
						fileDetails.Add(new FileDetails(attachment.FileName, Utils.GetDomainUrl(item.List.ParentSite.Url) + attachment.ServerRelativeUrl));
					}
				}

				return fileDetails;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override string[] GetLookupPropertyValueChoices(SPList list,
			 string lookupListGuidStr, string lookupShowField,
			 string webId, bool allowNone)
		{
			// "Self", in any letter case, means the lookup points at the same list, so the list's
			// own Guid is used.
			if (string.Compare(lookupListGuidStr, "Self", true) == 0)
			{
				lookupListGuidStr = list.Guid.ToString();
			}
			return GetLookupPropertyValueChoices(list.ParentSite.Url, lookupListGuidStr, lookupShowField, webId, allowNone);
		}

		public override string[] GetLookupPropertyValueChoices(string siteUrl,
			string lookupListGuidStr, string lookupShowField, string webId, bool allowNone)
		{
			var list = new List<string>();

			// With allowNone, the "0;#(None)" entry comes first, ahead of the real values.
			if (allowNone)
			{
				list.Add("0;#(None)");
			}

			var context = Admin.GetAuthenticatedClientContext(siteUrl);

			var olist = context.Web.Lists.GetById(new Guid(lookupListGuidStr));

			// Only ID and the shown field are requested, with no filter, so every item of the
			// lookup list is read.
			var result = GetListItems(context, olist, new List<string> { "ID", lookupShowField }, null, null);

			foreach (var item in result)
			{
				var id = item["ID"].ToString();
                var lookupField = item[lookupShowField]?.ToString();

                // Each choice has the form "id;#value", e.g. item 7 showing "North" gives
                // "7;#North".
                var lookupValue = $"{id};#{lookupField}"; 

                // For values that parse as dates, the source field type is fetched for each such
                // item; only a DateTime source makes the value be re-parsed in invariant culture,
                // adjusted to UTC and written back with the default DateTime string form.
                if (Utils.IsDate(lookupField))
				{
					var lookupSourceFieldType = ContentManager.GetLookupSourceFieldType(siteUrl, new Guid(lookupListGuidStr), lookupShowField);
					if (lookupSourceFieldType != null && lookupSourceFieldType.Equals("DateTime"))
					{
                        lookupValue = id + ";#" + DateTime.Parse(lookupField, CultureInfo.InvariantCulture,
								DateTimeStyles.AdjustToUniversal);
					}
				}

				// Items with a null or empty shown value are left out, so the result can hold
				// fewer entries than the list has items.
				if (!string.IsNullOrEmpty(lookupField))
				{
					list.Add(lookupValue);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Read List and cache it
		/// </summary>
		/// <param name="siteUrl"></param>
		/// <param name="listId"></param>
		/// <returns></returns>
		public override MSOList ReadList(string siteUrl, string listId)
		{
			var cacheManager = CacheFactory.GetCacheManager();

			// The cache key is the listId string as passed, so another spelling of the same Guid
			// is a separate entry, and the site URL is not part of the key.
			if (cacheManager.Contains(listId))
			{
				return (MSOList)cacheManager.GetData(listId);
			}

			var list = new MSOList();
			list.ParentSiteUrl = siteUrl;

			var ctx = Admin.GetAuthenticatedClientContext(siteUrl);

			var web = ctx.Web;
			// Web language and regional settings, including the time zone, are queued with the
			// list's properties so both come back in one round trip.
			ctx.Load(web, d => d.Language, d => d.RegionalSettings, d => d.RegionalSettings.TimeZone);
			var oList = web.Lists.GetById(new Guid(listId));
			ctx.Load(oList, l => l.Title, l => l.EntityTypeName, l => l.Description,
				l => l.ForceCheckout, l => l.EnableMinorVersions, l => l.EnableModeration, l => l.EnableVersioning,
				l => l.EnableAttachments, l => l.RootFolder,
				l => l.BaseType, l => l.AllowDeletion, l => l.BaseTemplate, l => l.Id, l => l.SchemaXml);
			ctx.ExecuteQueryWithIncrementalRetry();

			list.BaseType = (MSOHandler.SPBaseType)oList.BaseType;
			list.ServerTemplate = (MSOHandler.SPListTemplateType)oList.BaseTemplate;
			list.ID = oList.Id;
			list.Name = oList.EntityTypeName;
			list.Title = oList.Title;
			list.Description = oList.Description;
			list.ForceCheckout = oList.ForceCheckout;
			list.EnableMinorVersion = oList.EnableMinorVersions;
			list.EnableModeration = oList.EnableModeration;
			list.EnableVersioning = oList.EnableVersioning;
			list.EnableAttachments = oList.EnableAttachments;
			list.Version = null; //Ignored in 2013
			var rootFolderName = oList.RootFolder.ServerRelativeUrl;
			Uri rootFolderUrl;
			// The root folder's server-relative URL is combined with the site URL. If that fails,
			// Url is left unset and only a log line is written.
			if (!Uri.TryCreate(new Uri(list.ParentSiteUrl), rootFolderName, out rootFolderUrl))
			{
				Logging.LogWriteLine("Something wrong with the RootFolderUrl. SiteUrl: '{0}' - RootFolder: '{1}'",
					list.ParentSiteUrl ?? "<NULL>", rootFolderName ?? "<NULL>");
			}
			if (rootFolderUrl != null)
			{
				list.Url = rootFolderUrl.ToString();
			}

			// Every regional setting is stored as a string, taken from the web that holds the
			// list.
			list.RegionalSettings = new RegionalSettings();
			list.RegionalSettings.Language = web.Language.ToString();
			list.RegionalSettings.Locale = web.RegionalSettings.LocaleId.ToString();
			list.RegionalSettings.Time24 = web.RegionalSettings.Time24.ToString();
			list.RegionalSettings.AdvanceHijri = web.RegionalSettings.AdjustHijriDays.ToString();
			list.RegionalSettings.CalendarType = web.RegionalSettings.CalendarType.ToString();
			list.RegionalSettings.TimeZone = web.RegionalSettings.TimeZone.Id.ToString();

			var xmlDoc = new XmlDocument();
			// The list's full schema XML is parsed, and its root element is the source of the
			// list's properties.
			xmlDoc.LoadXml(oList.SchemaXml);
			var node = xmlDoc.DocumentElement;

			list.Properties = GetPropertiesFromNode(siteUrl, list.RegionalSettings.LCID, node);

			// A sliding expiry of ten minutes means each read through the cache keeps the entry
			// alive another ten minutes.
			cacheManager.Add(listId, list, CacheItemPriority.Normal, null,
				new SlidingTime(TimeSpan.FromMinutes(10)));
			return list;
		}

		public override XmlNode GetListXml(string siteUrl, string strListName)
		{

            
			var context = Admin.GetAuthenticatedClientContext(siteUrl);
			var web = context.Web;
			try
			{
				List spList;
				Guid result;
				// A value that parses as a Guid is taken as the list id; any other value is taken
				// as the list title.
				if (Guid.TryParse(strListName, out result))
				{
					spList = web.Lists.GetById(result);
				}
				else
				{
					spList = web.Lists.GetByTitle(strListName);
				}

				// SchemaXml, Fields and Title are loaded because the private overload parses the
				// schema and uses the title in its logs.
				context.Load(spList, item => item.SchemaXml, item => item.Fields, item => item.Title);
				context.ExecuteQueryWithIncrementalRetry();
				return GetListXml(context, spList, siteUrl);
			}
			catch (Exception ex)
			{

				Log.WriteLine("SPRemoteHandler", "Failed to get list for site: '{0}' list: '{1}'", siteUrl, strListName, ex);
				throw;
			}
		}

		/// <summary>
		/// Parses the list schema and, for each field element under the first child of the root,
		/// adds CHOICES: terms for managed metadata fields, content type names for the ContentType
		/// field.
		/// </summary>
		private XmlNode GetListXml(ClientContext clientContext, List spList, string siteUrl)
		{
			try
			{
				var xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(spList.SchemaXml);
				var xmlNode = xmlDoc.DocumentElement;
				foreach (XmlNode childNode in xmlNode.ChildNodes[0].ChildNodes)
				{
                    if (childNode.Attributes != null)
					{

						//Handling Taxonomy Columns
						var value = childNode.Attributes["Type"].Value;
						if (!string.IsNullOrEmpty(value) && string.Compare(value, "TaxonomyFieldType", true) == 0 || string.Compare(value, "TaxonomyFieldTypeMulti", true) == 0)
						{
							string fieldName = null;
							// A failure for one managed metadata field is logged and that field is
							// left as it is; the other fields are still handled.
							try
							{
								fieldName = childNode.Attributes["Name"].Value;
								var field = spList.Fields.GetByInternalNameOrTitle(fieldName);
								clientContext.Load(field);
								clientContext.ExecuteQueryWithIncrementalRetry();
								GetTermSetInfo(clientContext, field, siteUrl, childNode);
							}
							catch (Exception ex)
							{
								Log.WriteLine("SPRemoteHandler", "Failed to get lists of choices for managed metadata field '{0}' of site: '{1}' list: '{2}'", fieldName, siteUrl, spList, ex);
							}
						}

						//Get ContentType per item                        
						var name = childNode.Attributes["Name"].Value;
						// The ContentType field costs one more round trip to load the list's
						// content types.
						if (!string.IsNullOrEmpty(name) && string.Compare(name, "ContentType", true) == 0)
						{
							try
							{
								var contentTypeCollection = spList.ContentTypes;
								clientContext.Load(contentTypeCollection);
								clientContext.ExecuteQueryWithIncrementalRetry();
								var list = new List<string>((contentTypeCollection.Count));

								foreach (var item in contentTypeCollection)
								{
									if (!String.IsNullOrEmpty(item.Name))
									{
										list.Add(item.Name);
									}
								}

								// CHOICES is created only once a non-empty name exists, so a list
								// without named content types gets no empty element.
								XmlNode ndChoices = null;
								foreach (var item in list)
								{
									if (ndChoices == null)
									{
										ndChoices = childNode.OwnerDocument.CreateElement("CHOICES");
									}
									var ndChoice = ndChoices.OwnerDocument.CreateElement("CHOICE");
									ndChoice.InnerText = item;
									ndChoices.AppendChild(ndChoice);
								}
								if (ndChoices != null)
								{
									childNode.AppendChild(ndChoices);
								}
							}
							catch (Exception ex)
							{
								Log.WriteLine("SPRemoteHandler", "Failed to get list Content Types for site: '{0}' list: '{1}'", siteUrl, spList.Title, ex);
							}
						}
					}
				}
				return xmlNode;
			}
			catch (Exception ex)
			{
				Log.WriteLine("SPRemoteHandler", "Failed to get list Managed Metadata and Content Types for site: '{0}' list: '{1}'", siteUrl, spList.Title, ex);
				throw;
			}

		}

		private void GetTermSetInfo(ClientContext clientContext, object field, string siteUrl, XmlNode xmlNode)
		{
			// The field is rewritten in place as MultiChoice for multi-value fields and Choice
			// otherwise, before any terms are read.
			if (xmlNode.Attributes["Type"].Value.Equals("TaxonomyFieldTypeMulti"))
			{
				xmlNode.Attributes["Type"].Value = "MultiChoice";
			}
			else
			{
				xmlNode.Attributes["Type"].Value = "Choice";
			}

			//This is how SharePoint returns enardkeyword. Just ignoring taxonomy read as we need the migarted keyowrds
			if (xmlNode.Attributes["DisplayName"].Value == "Enterprise Keywords")
			{
				var taxonomyHandler = new TaxonomyHandler();
				taxonomyHandler.GetEnterpriseKeywords(clientContext, xmlNode);
				return;
			}

			var fieldTyped = field as Microsoft.SharePoint.Client.Field;
			var schemaDoc = new XmlDocument();
			schemaDoc.LoadXml(fieldTyped.SchemaXml);

			var termSetId = string.Empty;
			var anchorId = string.Empty;
			var sspId = string.Empty;

			// TermSetId, AnchorId and SspId are read from the field schema's Property name/value
			// pairs; each one missing stays an empty string.
			var selNode = schemaDoc.SelectSingleNode("//Property/Value[../Name = 'TermSetId']");
			if (selNode != null)
			{
				termSetId = selNode.InnerText;
			}
			var anchorIdNode = schemaDoc.SelectSingleNode("//Property/Value[../Name = 'AnchorId']");
			if (anchorIdNode != null)
			{
				anchorId = anchorIdNode.InnerText;
			}
			var sspIdNode = schemaDoc.SelectSingleNode("//Property/Value[../Name = 'SspId']");
			if (sspIdNode != null)
			{
				sspId = sspIdNode.InnerText;
			}

			// Terms are fetched from the term store through DERemoteUtilityInternal and become one
			// CHOICE each; no CHOICES element is added when there are none.
			IEnumerable<string> list = DERemoteUtilityInternal.GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId);

			XmlNode ndChoices = null;
			foreach (var item in list)
			{
				if (ndChoices == null)
				{
					ndChoices = xmlNode.OwnerDocument.CreateElement("CHOICES");
				}
				var ndChoice = ndChoices.OwnerDocument.CreateElement("CHOICE");
				ndChoice.InnerText = item;
				ndChoices.AppendChild(ndChoice);
			}
			if (ndChoices != null)
			{
				xmlNode.AppendChild(ndChoices);
			}

		}

		public override bool UpdateListProperties(string xml, string listVersion)
		{
			var data = Utils.DeserializeFromXml<XSD.List>(xml);

			var cacheManager = CacheFactory.GetCacheManager();
			// The cached copy from ReadList is evicted before the update, so the next ReadList
			// goes back to the server.
			if (cacheManager.Contains(data.ListGuid))
			{
				cacheManager.Remove(data.ListGuid);
			}

			var result = new XmlDocument();
			var node = result.CreateElement("List");
			// Each property becomes an attribute on a scratch element; a repeated name keeps the
			// last value.
			foreach (var tzuListProperty in data.Property)
			{
				node.SetAttribute(tzuListProperty.Name, tzuListProperty.Value);
			}

			var ctx = Admin.GetAuthenticatedClientContext(data.SiteUrl);
			var spList = ctx.Web.Lists.GetById(new Guid(data.ListGuid));
			// The CSOM list's properties are found by reflection, so attribute names must match
			// List property names; unknown names and read-only properties are skipped without a
			// log line.
			var props = TypeDescriptor.GetProperties(spList);

			foreach (XmlAttribute item in node.Attributes)
			{
				var pp = props[item.Name];
				if (pp != null && !pp.IsReadOnly)
				{
					var value = item.Value;
					object p = item.Value;
					// Only Boolean, Int32 and String properties are set; e.g. "EnableVersioning"
					// with "true" is parsed to a bool, and a value that does not parse throws out
					// of the method.
					if (pp.PropertyType == typeof(Boolean))
					{
						p = Boolean.Parse(value);
					}
					else if (pp.PropertyType == typeof(Int32))
					{
						p = Int32.Parse(value);
					}
					else if (pp.PropertyType == typeof(String))
					{
						//Nothing particular to do
					}
					else
					{
						Log.WriteLine("SPRemoteHandler", string.Format("Property {0} is from unknown type: {1}", item.Name, pp.PropertyType));
						continue;
					}
					pp.SetValue(spList, p);
				}
			}
			// All the property changes go out in one Update and round trip, and true is returned
			// only when that call succeeds.
			spList.Update();
			ctx.ExecuteQueryWithIncrementalRetry();
			return true;

		}

		public override string UpdateList(string siteUrl, string strListName, XmlNode strListPropXML,
										  XmlNode strNewFieldsXML, XmlNode strUpdateFieldsXML,
										  XmlNode strDeleteFieldsXML, string listVersion)
		{
			var columnName = string.Empty;
			try
			{
				var ctx = Admin.GetAuthenticatedClientContext(siteUrl);
				var spList = ctx.Web.Lists.GetById(new Guid(strListName));
				Microsoft.SharePoint.Client.Field field = null;

				// Deletion runs before addition and update; each section handles only the first
				// field under the first child of its node, because of the break.
				if (strDeleteFieldsXML != null && strDeleteFieldsXML.ChildNodes.Count > 0)
				{
					foreach (XmlNode ndField in strDeleteFieldsXML.ChildNodes[0].ChildNodes)
					{
						columnName = ndField.Attributes["Name"].Value;
						field = spList.Fields.GetByInternalNameOrTitle(columnName);
						field.DeleteObject();
						break;
					}
					ctx.Load(field);
					ctx.ExecuteQueryWithIncrementalRetry();
				}

				if (strNewFieldsXML != null && strNewFieldsXML.ChildNodes.Count > 0)
				{
					foreach (XmlNode ndField in strNewFieldsXML.ChildNodes[0].ChildNodes)
					{
						var fields = ctx.Web.Fields;

						try
						{
                            // The field is first added as a site column on the web; a failure
                            // here, such as an existing column, is ignored and the column is then
                            // taken from AvailableFields.
                            field = fields.AddFieldAsXml(ndField.OuterXml, false, AddFieldOptions.AddFieldInternalNameHint);
							ctx.ExecuteQueryWithIncrementalRetry();
						}
						catch (Exception ex)
						{
							//for fields groups comparison, which is equal
						}
					    columnName = ndField.Attributes["Name"].Value;
						field = ctx.Web.AvailableFields.GetByInternalNameOrTitle(columnName);
						// The site column is added to the list by its Name attribute, then the
						// list is saved and the field loaded in one round trip.
						spList.Fields.Add(field);
						break;
					}
					spList.Update();
					ctx.Load(field);
					ctx.ExecuteQueryWithIncrementalRetry();
				}

				if (strUpdateFieldsXML != null && strUpdateFieldsXML.ChildNodes.Count > 0)
				{
					foreach (XmlNode ndField in strUpdateFieldsXML.ChildNodes[0].ChildNodes)
					{
						columnName = ndField.Attributes["Name"].Value;
						field = spList.Fields.GetByInternalNameOrTitle(columnName);
						// The field's whole schema is replaced by the given XML, not merged with
						// the existing one.
						field.SchemaXml = ndField.OuterXml;

						break;
					}
					field.Update();
					ctx.Load(field);
					ctx.ExecuteQueryWithIncrementalRetry();
				}

				// Returns the schema of the last field touched; any failure returns null,
				// including the case where no section ran and no field was set.
				return field.SchemaXml;
			}
			catch (Exception ex)
			{
				Log.WriteLine("SPRemoteHandler", "Failed to update list for site: '{0}' list: '{1}' and column: {2}", siteUrl, strListName, columnName, ex);
				return null;
			}
		}

		public override bool DeleteList(SPList list)
		{
			try
			{
				Log.WriteLine(MANAGERLOG, "Removing list '{0}'", list.Name);
				var context = Admin.GetAuthenticatedClientContext(list.ParentSite.Url);

				// The list is deleted by Guid in one round trip; true is returned on success and
				// failures are rethrown.
				context.Web.Lists.GetById(list.Guid).DeleteObject();
				context.ExecuteQueryWithIncrementalRetry();
				Log.WriteLine(MANAGERLOG, "Succeed removing list '{0}'", list.Name);

				return true;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override bool RemoveListItem(SPS2003Handler.Item item)
		{
			try
			{

				Log.WriteLine(MANAGERLOG, "Removing item '{0}'", item.Name);
				var context = Admin.GetAuthenticatedClientContext(item.List.ParentSite.Url);
				// The item is deleted by its list Guid and item id in one round trip.
				context.Web.Lists.GetById(item.List.Guid).GetItemById(item.Id).DeleteObject();
				context.ExecuteQueryWithIncrementalRetry();
				Log.WriteLine(MANAGERLOG, "Succeed removing item '{0}'", item.Name);
				try
				{
					// Deregistration from the delta service runs after the delete, and any failure
					// there is ignored, so the method still returns true.
					DeltaServiceClient.Fetch<bool>(x => x.UnRegisterIncrementalItem(item.List.Guid.ToString(), item.IdAsInt), true);
				}
				catch (Exception ex)
				{
				}
				return true;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override ListTemplateCollection GetSiteListTemplates(Site site)
		{
			var templates = new ListTemplateCollection();
			// Only a root site whose GetWeb call found a template gallery has custom templates
			// read; any other site gets an empty collection.
			if (site.IsRootSite && site.ListTemplateGallery.HasValue)
			{
				// GetListItemsProperties requests all fields anyway, which includes the three
				// columns the template builder reads.
				var templatePropertiesList = GetListItemsProperties(site.Url, (Guid)site.ListTemplateGallery, null, null, Condition.AND
					, new List<string>() { "TemplateTitle", "EncodedAbsUrl", "LinkFilename" });


				BuildSiteTemplateFromItems(site, templates, templatePropertiesList);
			}

			return templates;
		}

		public void BuildSiteTemplateFromItems(Site site, ListTemplateCollection templates, List<Dictionary<string, object>> templateProperties)
		{
			foreach (var item in templateProperties)
			{
				// The three values are read before the try, so a missing key or null value ends
				// the whole method instead of skipping one item.
				var templateTitle = item["TemplateTitle"].ToString();
				var fileUrl = item["EncodedAbsUrl"].ToString();
				var fileName = item["LinkFilename"].ToString();

				string tempPath = null;
				try
				{
					// Path.GetTempPath ends with a separator, so each item gets its own new folder
					// named by a Guid under the temp path.
					tempPath = Path.GetTempPath() + Guid.NewGuid().ToString();

					//Create a temp folder
					Directory.CreateDirectory(tempPath);
					var cabFileName = Path.Combine(tempPath, fileName + ".cab");

					if (SaveTemplateFile(site.Url, fileUrl, cabFileName))
					{
						// extract schema.xml
						var schemaNode = ContentManager.TemplateManager.GetXmlNodeOfCabFile(fileName, fileUrl, tempPath, cabFileName);
						// A cab file without a schema is skipped; the finally block still deletes
						// the temp folder.
						if (schemaNode == null) continue;

						var template = ContentManager.TemplateManager.BuildListTemplateFromCabFile(site, site.LCID, fileUrl, templateTitle, schemaNode);
						if (template != null)
						{
							templates.Add(template);
						}
					}
				}
				catch (Exception ex)
				{
					// A failure for one template is logged and the loop goes on to the next item.
					Log.WriteLine(MANAGERLOG, "Failure reading custom list template.", ex);
				}
				finally
				{
					// Cleanup
					if (!String.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
						Directory.Delete(tempPath, true);
				}

			}
		}

		public virtual bool SaveTemplateFile(string siteUrl, string fileUrl, string physicalPath)
		{
			try
			{
				var context = Admin.GetAuthenticatedClientContext(siteUrl);
				// Two round trips with plain ExecuteQuery: one loads the file, the other opens its
				// content stream.
				var file = context.Web.GetFileByUrl(fileUrl);
				context.Load(file);
				context.ExecuteQuery();
				var moss2009FileUrl = file.ServerRelativeUrl;
				var binaryStreamResult = file.OpenBinaryStream();
				context.ExecuteQuery();

				// File.Create overwrites any file already at physicalPath; false is returned after
				// logging when any step fails.
				using (var fileStream = System.IO.File.Create(physicalPath))
				{
					binaryStreamResult.Value.CopyTo(fileStream);
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine("Failed to get/save template file. File URL:  '{0}'", fileUrl, ex);
				return false;
			}
		}

		public override SPWebTemplateCollection GetSiteCustomWebTemplates(Site site, uint lcid)
		{
			// No custom web templates are reported: the result is always an empty collection.
			return new SPWebTemplateCollection();
		}

		/// <summary>
		/// Ids of the features activated on the web and on its site collection.
		/// </summary>
		public override List<Guid> GetActivatedFeatures(string siteUrl)
		{
			using (var context = Admin.GetAuthenticatedClientContext(siteUrl))
			{
				context.Load(context.Web.Features);
				context.Load(context.Site.Features);
				context.ExecuteQueryWithIncrementalRetry();
				// Web-scoped and site-collection-scoped features are fetched in one round trip,
				// and Distinct drops an id that appears at both scopes.
				return context.Web.Features.Select(f => f.DefinitionId)
					.Concat(context.Site.Features.Select(f => f.DefinitionId)).Distinct().ToList();
			}
		}

		/// <summary>
		/// The list's content types, with the order of the list's New menu.
		/// </summary>
		public override GetContentTypesResponse GetAllListContentTypes(GetListContentTypesRequest request)
		{
			using (var context = Admin.GetAuthenticatedClientContext(request.Url))
			{
				var list = context.Web.Lists.GetById(request.ListId);
				// The root folder is loaded with the content types in the same round trip, before
				// both go to SPSContentTypeUtils.
				context.Load(list, l => l.ContentTypes, l => l.RootFolder);
				context.ExecuteQueryWithIncrementalRetry();
				return new GetContentTypesResponse
				{
					ContentTypes = SPSContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(context, list.ContentTypes),
					ContentTypeOrder = SPSContentTypeUtils.GetContentTypeOrder(context, list)
				};
			}
		}

		/// <summary>
		/// The list's public views.
		/// </summary>
		public override SPHandlerViewCollection GetListViews(SPList partialList)
		{
			var result = new SPHandlerViewCollection();
			using (var context = Admin.GetAuthenticatedClientContext(partialList.ParentSite.Url))
			{
				var list = context.Web.Lists.GetById(partialList.Guid);
				context.Load(list.Views);
				context.ExecuteQueryWithIncrementalRetry();
				foreach (var view in list.Views)
				{
					// Personal views are skipped, so only public views are returned.
					if (view.PersonalView)
						continue;
					result.Add(new SPHandlerView(view.Title, view.Id, view.ViewFields.ToList(), view.BaseViewId)
					{
						DefaultView = view.DefaultView,
						Hidden = view.Hidden,
						Query = view.ViewQuery,
						RowLimit = view.RowLimit,
						Paged = view.Paged,
						Scope = (SPHandlerViewScope)(int)view.Scope,
						ServerRelativeUrl = view.ServerRelativeUrl,
						MobileView = view.MobileView,
						MobileDefaultView = view.MobileDefaultView,
						IncludeRootFolder = view.IncludeRootFolder,
						EditorModified = view.EditorModified,
						DefaultViewForContentType = view.DefaultViewForContentType,
						Formats = view.Formats,
						Aggregations = view.Aggregations,
						AggregationsStatus = view.AggregationsStatus,
						ViewData = view.ViewData,
						ReadOnlyView = view.ReadOnlyView
					});
				}
			}
			return result;
		}

		/// <summary>
		/// The web's lists without their properties, views or permissions (GetList reads those).
		/// Hidden lists only when asked for; with an item URL, only the list that holds the item.
		/// </summary>
		public override SPListCollection GetListsLite(Site site, bool showHiddenLists, string itemUrl)
		{
			var result = new SPListCollection();
			using (var context = Admin.GetAuthenticatedClientContext(site.Url))
			{
				var lists = context.Web.Lists;
				context.Load(lists);
				context.ExecuteQueryWithIncrementalRetry();
				var authority = new Uri(site.Url).GetLeftPart(UriPartial.Authority);
				foreach (var oList in lists)
				{
					if (oList.Hidden && !showHiddenLists)
						continue;
					// The list URL joins the site's scheme and host with the root folder's
					// server-relative path.
					var url = authority + oList.RootFolder.ServerRelativeUrl;
					// With an item URL, a list is kept only when the item URL equals the list URL
					// or starts with it plus "/", ignoring case; e.g. ".../Docs" keeps
					// ".../Docs/a.txt" but not ".../Docs2/a.txt".
					if (!string.IsNullOrEmpty(itemUrl) &&
						!itemUrl.StartsWith(url.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase) &&
						!itemUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
						continue;
					SPList list;
					// The picture library test comes before the base type test, since a picture
					// library's base type is DocumentLibrary too.
					if (oList.BaseTemplate == (int)SPListTemplateType.PictureLibrary)
						list = new ImageLibrary(oList.Title, url, site, oList.Id, oList.Description, oList.EnableVersioning, oList.EnableModeration, oList.AllowDeletion);
					else if (oList.BaseType == BaseType.DocumentLibrary)
						list = new DocumentLibrary(oList.Title, url, site, oList.Id, oList.Description, oList.EnableVersioning, oList.EnableModeration, oList.AllowDeletion, oList.BaseTemplate, (int)oList.BaseType);
					else
						list = new SPList(oList.Title, url, site, oList.Id, oList.Description, oList.EnableVersioning, oList.EnableModeration, oList.AllowDeletion, oList.BaseTemplate, (SPBaseType)(int)oList.BaseType);
					result.Add(list);
				}
			}
			return result;
		}

		/// <summary>
		/// The site's groups: with isPartial, names and ids only; otherwise each group as GetGroupInfo reads it.
		/// </summary>
		public override SPGroupCollection GetSiteGroups(Site site, bool isPartial)
		{
			var result = new SPGroupCollection(0);
			using (var context = Admin.GetAuthenticatedClientContext(site.Url))
			{
				var groups = context.Web.SiteGroups;
				context.Load(groups);
				context.ExecuteQueryWithIncrementalRetry();
				foreach (var group in groups)
				{
					// With isPartial, only title, description and id come from this one call;
					// otherwise GetGroupInfo opens a new context for each group, so N groups cost
					// N more connections.
					result.Add(isPartial
						? new SPGroup(group.Title, group.Description, group.Id.ToString(CultureInfo.InvariantCulture))
						: GetGroupInfo(site, group.Title));
				}
			}
			return result;
		}

		/// <summary>
		/// Whether the web holds a list with this title.
		/// </summary>
		public override bool IsListExist(string siteUrl, string strListName)
		{
			using (var context = Admin.GetAuthenticatedClientContext(siteUrl))
			{
				var lists = context.Web.Lists;
				context.Load(lists);
				context.ExecuteQueryWithIncrementalRetry();
				// Titles are compared ignoring case, and all of the web's lists are loaded to do
				// it.
				return lists.Any(l => string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// Loads the object's role assignments (with their members and role definitions) and tells
		/// whether it has its own or inherits them.
		/// </summary>
		private static RoleAssignmentCollection GetRoleAssignments(out bool hasUniqueRoleAssignment, ClientContext ctx, SecurableObject securableObject)
		{
			// The inheritance flag and the assignments are queued together and fetched in one
			// round trip; if that call throws, the exception reaches the caller before the out
			// value is set.
			ctx.Load(securableObject, o => o.HasUniqueRoleAssignments);
			ctx.Load(securableObject.RoleAssignments);
			ctx.ExecuteQueryWithIncrementalRetry();
			hasUniqueRoleAssignment = securableObject.HasUniqueRoleAssignments;
			return securableObject.RoleAssignments;
		}
	}
}
