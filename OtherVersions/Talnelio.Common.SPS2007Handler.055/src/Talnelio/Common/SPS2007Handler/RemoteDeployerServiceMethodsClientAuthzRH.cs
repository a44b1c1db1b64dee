/*
 * A per-session WCF service that reads and writes SharePoint permissions for a web or a list. The
 * constructor reads two app settings: a numeric delay, and a comma- and colon-separated URL
 * mapping list that it installs into SharePointUtils. GetSiteRoleAssignments and
 * GetListRoleAssignments return serialized role assignments, or "partial" when the object has no
 * unique assignments. SetSiteRoleAssignments passes the web's assignment collection and an XML
 * description to ApplyRoleAssignments, then calls Update. Each public operation opens its own
 * SPWeb, disposes it in finally, and turns any exception into a FaultException<ExceptionDetail>.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using Microsoft.SharePoint;
using Talnelio.Common.ActiveDirectory;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, System.IDisposable
	{
		private List<RenamedSiteCol> renamedSiteCols;
		private Dictionary<string, int> attributeIndexes;
		/// <summary>
		/// Readonly, so only the constructor sets it: 0 when the setting is absent or empty, -1
		/// when it is not an integer, otherwise the parsed value.
		/// </summary>
		private readonly int sleepMilliseconds;
		private IADReadManager adReadManager;
		private Dictionary<string, long> domainEntityCounts;
		private bool hasSettings;
		private bool isEnabled;

		public RemoteDeployerService() {
			// Any exception while reading the delay setting is swallowed, leaving the value at 0.
			try {
				string sleepSetting = ConfigurationManager.AppSettings[StringResolver.GetString(7059)];
				if (!string.IsNullOrEmpty(sleepSetting)) {
					if (!int.TryParse(sleepSetting, out sleepMilliseconds)) {
						sleepMilliseconds = -1;
					}
				}
			}
			catch {
			}

			try {
				string mappingSetting = ConfigurationManager.AppSettings[StringResolver.GetString(7143)];
				if (!string.IsNullOrEmpty(mappingSetting)) {
					LogHelper.WriteInfoLog(StringResolver.GetString(7155), mappingSetting);
					// A value such as "a:b,c:d" yields two mappings, a->b and c->d, matched
					// ignoring case; an entry that does not split into exactly two parts at the
					// colon is skipped.
					string[] pairs = mappingSetting.Split(StringSplits.Comma);
					if (pairs.Length > 1) {
						// A repeated key, ignoring case, makes Add throw; the outer catch logs it,
						// and the entries added before it stay in the shared dictionary.
						SharePointUtils.UrlMappings = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
						foreach (string pair in pairs) {
							string[] parts = pair.Split(StringSplits.Colon);
							if (parts.Length != 2) {
								continue;
							}
							SharePointUtils.UrlMappings.Add(parts[0].Trim(), parts[1].Trim());
							LogHelper.WriteInfoLog(StringResolver.GetString(6183), parts[0], parts[1]);
						}
					}
					else {
						// With no comma there is one entry, which is used only if it splits into
						// exactly two parts.
						string[] parts = mappingSetting.Split(StringSplits.Colon);
						if (parts.Length == 2) {
							SharePointUtils.UrlMappings = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
							SharePointUtils.UrlMappings.Add(parts[0].Trim(), parts[1].Trim());
							LogHelper.WriteInfoLog(StringResolver.GetString(6183), parts[0], parts[1]);
						}
					}
				}
			}
			catch (System.Exception ex) {
				LogHelper.WriteInfoLog(StringResolver.GetString(6192), ex);
			}
		}

		/// <summary>
		/// Impersonation is allowed rather than required, so whether the call runs as the caller
		/// depends on the service configuration.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetSiteRoleAssignments(string siteUrl) {
			SPWeb web = null;
			try {
				web = SharePointUtils.OpenWeb(siteUrl);
				// A web that inherits its permissions returns the literal "partial" instead of
				// XML.
				return web.HasUniqueRoleAssignments ? SerializeRoleAssignments(web.RoleAssignments) : "partial";
			}
			catch (System.Exception ex) {
				LogHelper.WriteInfoLog("$$$The Error occured while processing GetSiteRoleAssignments()2$$$", ex);
				throw new FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
			}
			finally {
				SharePointUtils.DisposeWeb(web);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool SetSiteRoleAssignments(string siteUrl, string newRoleAssignmentXml) {
			// Every failure leaves through the thrown fault, so a caller that gets a normal return
			// always gets true.
			var returnValue = false;
			SPWeb web = null;
			
			try {
				LogHelper.WriteInfoLog("$$$siteUrl = {0}$$$", siteUrl);
				LogHelper.WriteInfoLog(StringResolver.GetString(6378), newRoleAssignmentXml);
				web = SharePointUtils.OpenWeb(siteUrl);
				ApplyRoleAssignments(web.RoleAssignments, newRoleAssignmentXml);
				LogHelper.WriteInfoLog("$$$RoleAssignment3 successfullly imported to {0}$$$", siteUrl);
				// Update runs only after ApplyRoleAssignments has finished without throwing.
				web.Update();
				returnValue = true;
			}
			catch (System.Exception ex) {
				LogHelper.WriteInfoLog("$$$The Error occured while processing SetSiteRoleAssignments()13$$$", ex);
				throw new FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
			}
			finally {
				SharePointUtils.DisposeWeb(web);
			}
			return returnValue;
		}

		/// <summary>
		/// Makes the collection match the XML, e.g. XML pairs (RoleGroups 5, roleDefinitioins 10),
		/// (5, 11), (9, 10) against existing assignments for members 5 and 7: member 7 is removed,
		/// member 5 is rebound to roles 10 and 11, and principal 9 gets a new assignment with role
		/// 10 if it exists and has none.
		/// </summary>
		private static void ApplyRoleAssignments(Microsoft.SharePoint.SPRoleAssignmentCollection roleAssignments, string siteRoleAssignmentXml) {
			SPRoleDefinitionCollection newSPRoleDefinitionCollection = null;
			SPWeb spWeb = null;
			try {
				SPListItem roleAssignmentCollection = roleAssignments.Parent as SPListItem;
				// The loop body runs exactly once; it works out the owning web from the
				// collection's parent (list item, list or web) and throws if none matches.
				do {
					if (roleAssignmentCollection != null) {
						spWeb = ((SPListItem) roleAssignments.Parent).Web;
						newSPRoleDefinitionCollection = ((SPListItem) roleAssignments.Parent).Web.RoleDefinitions;
					}
					else {
						if (roleAssignments.Parent is SPList) {
							spWeb = ((SPList) roleAssignments.Parent).ParentWeb;
							newSPRoleDefinitionCollection = ((SPList) roleAssignments.Parent).ParentWeb.RoleDefinitions;
						}
						else {
							if (roleAssignments.Parent is SPWeb) {
								spWeb = (SPWeb) roleAssignments.Parent;
								newSPRoleDefinitionCollection = ((SPWeb) roleAssignments.Parent).RoleDefinitions;
							}
						}
					}
					if (spWeb == null) {
						throw new System.NullReferenceException("we don't have newSPRoleDefinitionCollection");
					}
				} while (false);

				// Site users and site groups share one ID-keyed map, so Add throws if an ID
				// appears in both.
				var allUsersAndGroups = new Dictionary<int,  SPPrincipal>();
				foreach (SPUser spUser in spWeb.SiteUsers) {
					allUsersAndGroups.Add(spUser.ID, spUser);
				}
				foreach (SPGroup spGroup in spWeb.SiteGroups) {
					allUsersAndGroups.Add(spGroup.ID, spGroup);
				}    

				var groupAndItsRoles = new Dictionary<string, List<string>>();
				var allRoles = new Dictionary<string, List<string>>();
				var doc1 = new System.Xml.XmlDocument();
				// With no resolver, the XML loader does not fetch external resources such as DTDs.
				doc1.XmlResolver = null;
				doc1.LoadXml(siteRoleAssignmentXml);
				// Each child element names a role definition ID in "roleDefinitioins" and a
				// principal ID in "RoleGroups"; both attributes must exist or the lookup throws.
				// allRoles is keyed by the second and collects the first, and the later passes
				// match that key against member IDs.
				foreach (System.Xml.XmlNode node in doc1.DocumentElement.ChildNodes) {
					var attribute = node.Attributes["RoleGroups"].Value;
					var attribute1 = node.Attributes["roleDefinitioins"].Value;
					if (!allRoles.ContainsKey(attribute)) {
						allRoles.Add(attribute, new List<string>());
					}

					allRoles[attribute].Add(attribute1);
				}            

				var assignSPRoleAssignments = new List<SPRoleAssignment>();
				var spRoleAssignments = new List<SPRoleAssignment>();

				LogHelper.WriteInfoLog("Search for the items in group list");

				// Existing assignments whose member ID is absent from the XML are marked for
				// removal; the others keep their XML roles in groupAndItsRoles to be rebound.
				foreach (SPRoleAssignment spRoleAssignment in roleAssignments) {
					List<string> roles;
					if (!allRoles.TryGetValue(spRoleAssignment.Member.ID.ToString(), out roles)) {
						assignSPRoleAssignments.Add(spRoleAssignment);
					}
					else {
						groupAndItsRoles.Add(spRoleAssignment.Member.ID.ToString(), roles);
						spRoleAssignments.Add(spRoleAssignment);
					}
				}

				// After this, allRoles holds only principals that had no existing assignment,
				// which the final pass creates.
				foreach (var spRoleAssignment in spRoleAssignments) {
					allRoles.Remove(spRoleAssignment.Member.ID.ToString());
				}

				LogHelper.WriteInfoLog("Search for the items in group list");

				// The dictionary keeps each member ID once before the IDs are batched.
				var assignedIDs = new Dictionary<int, bool>();
				foreach (var spRoleAssignment in assignSPRoleAssignments) {
					assignedIDs[spRoleAssignment.Member.ID] = true;
				}

				var principalIDs = new List<int>();

				var enumerator5 = assignedIDs.Keys.GetEnumerator();
				while (enumerator5.MoveNext()) {
					var principalID = enumerator5.Current;
					principalIDs.Add(principalID);
					// IDs go out in batches of 100 with -1 through InvokeMethodUnwrapped; 250 IDs
					// give calls of 100 and 100 here, and the last 50 are sent after the loop.
					if (principalIDs.Count >= 100) {
						LogHelper.WriteInfoLog("Unassigning {0} roles", new object[]
						{
							principalIDs.Count
						});
						SharePointUtils.InvokeMethodUnwrapped(roleAssignments, StringResolver.GetString(6550), new object[]
						{
							principalIDs.ToArray(), -1
						});
						principalIDs.Clear();
					}
				}

				if (principalIDs.Count > 0) {
					LogHelper.WriteInfoLog("Unassigning {0} roles", new object[]
					{
						principalIDs.Count
					});
					SharePointUtils.InvokeMethodUnwrapped(roleAssignments, StringResolver.GetString(6550), new object[]
					{
						principalIDs.ToArray(), -1
					});
				}
				LogHelper.WriteInfoLog("Remove from the XML the items that are already asssigned");                
				
				foreach (SPRoleAssignment spRoleAssignment in spRoleAssignments) {
					// Each assignment starts from an empty binding collection, so only roles named
					// in the XML are added in the non-Guest branch.
					SPRoleDefinitionBindingCollection sPRoleDefinitionCollection = new SPRoleDefinitionBindingCollection();
					var num = groupAndItsRoles[spRoleAssignment.Member.ID.ToString()];
					foreach (string current in num) {
						var SPRoleDefinition = newSPRoleDefinitionCollection.GetById(System.Int32.Parse(current));
						if (SPRoleDefinition.Type == SPRoleType.Guest) {
							var list2 = groupAndItsRoles[spRoleAssignment.Member.ID.ToString()];
							// A Guest role is honoured only when it is the member's sole XML role;
							// then the assignment's own bindings are used and every non-Guest
							// binding is stripped from them.
							if (list2.Count == 1) {
								sPRoleDefinitionCollection = spRoleAssignment.RoleDefinitionBindings;
								// The index advances only past Guest bindings, because Remove
								// shifts the next binding into the current slot.
								for (var i = 0; i < sPRoleDefinitionCollection.Count;) {
									var spRoleDefinition = sPRoleDefinitionCollection[i];
									if (spRoleDefinition.Type == SPRoleType.Guest) {
										i++;
										continue;
									}
									LogHelper.WriteInfoLog("Removing {0} role from {1} user/group because we need to apply Reader only", spRoleDefinition.Name, spRoleAssignment.Member.Name);
									sPRoleDefinitionCollection.Remove(spRoleDefinition);
								}
							}
							else {
								LogHelper.WriteInfoLog("We cannot assign to {0} only Reader role because there are some other roles that should be applied", spRoleAssignment.Member.Name);
							}
						}
						else {

							if (sPRoleDefinitionCollection.Contains(SPRoleDefinition)) continue;
							LogHelper.WriteInfoLog("User/group {0} needs {1} role to be applied", spRoleAssignment.Member.Name, SPRoleDefinition.Name);
							sPRoleDefinitionCollection.Add(SPRoleDefinition);							
						}
					}
					LogHelper.WriteInfoLog("We are starting to apply roles for {0} user/group", spRoleAssignment.Member.Name);
					// An empty collection is not imported and only logged, but Update still runs
					// on the assignment.
					if (sPRoleDefinitionCollection.Count > 0) {
						spRoleAssignment.ImportRoleDefinitionBindings(sPRoleDefinitionCollection);
					}
					else {
						LogHelper.WriteInfoLog(StringResolver.GetString(7897));
					}
					spRoleAssignment.Update();
				}
		
				LogHelper.WriteInfoLog("StartAdding");
				foreach (var key in allRoles.Keys) {
					LogHelper.WriteInfoLog("StartAdding {0}", key);
					SPPrincipal value = null;
					try {
						// A key that is not an integer throws in int.Parse; the catch logs all
						// known principals and value stays null, so the key is skipped.
						allUsersAndGroups.TryGetValue(int.Parse(key), out value);
					}
					catch (System.Exception ex) {
						LogHelper.WriteInfoLog("The TryGetValue(int.Parse(s)/{0}) geneated the error message {1}", key, ex);
						LogHelper.WriteInfoLog("Printing allUsersAndGroups");
						foreach (var v in allUsersAndGroups.Values) {
							LogHelper.WriteInfoLog("allUsersAndGroups value = {0}/{1}", v.ID, v.Name);
						}
					}
					if (value == null) {
						LogHelper.WriteInfoLog(StringResolver.GetString(8082), key);
						continue;
					}
					SPRoleAssignment x = null;
					// A lookup that throws is treated as "no assignment", and a new one is
					// created.
					try {
						x = roleAssignments.GetAssignmentByPrincipal(value);
					}
					catch (System.Exception e) {
						LogHelper.WriteInfoLog("the principal named {0} has not been found in role assignments collection", value.Name, e);
					}
					
					// A principal that already has an assignment is left unchanged.
					if (x != null) {
						LogHelper.WriteInfoLog(StringResolver.GetString(7322), value.Name);
						continue;
					}
					LogHelper.WriteInfoLog("Cannot find role assignment for {0}, created new", value.Name);
					var spRoleAssignment2 = new SPRoleAssignment(value);
					foreach (var current in allRoles[key]) {
						SPRoleDefinition SPRoleDefinition;
						try {
							// A role ID that is unknown or not an integer is logged with the web's
							// full role list and skipped.
							SPRoleDefinition = newSPRoleDefinitionCollection.GetById(System.Int32.Parse(current));
						}
						catch (System.Exception e) {
							LogHelper.WriteInfoLog("!!!Error: ageting SPRoleDefinition from ID = {0}", current, e);
							LogHelper.WriteInfoLog("Printing all user roles for the Web");

							foreach (SPRoleDefinition roleDefinition in newSPRoleDefinitionCollection)
							{
								LogHelper.WriteInfoLog("Role: {0} and the ID = {1}", roleDefinition.Name, roleDefinition.Id);
							}
							continue;
						}
						
						// For new assignments, Guest roles are never bound, whether or not they
						// are the only role.
						if (SPRoleDefinition.Type == SPRoleType.Guest) {
							LogHelper.WriteInfoLog("We cannot assign to {0} only Reader role because there are some other roles that should be applied", spRoleAssignment2.Member.Name);
						}
						else {
							if (spRoleAssignment2.RoleDefinitionBindings.Contains(SPRoleDefinition)) continue;
							LogHelper.WriteInfoLog("User/group {0} needs {1} role to be applied", spRoleAssignment2.Member.Name, SPRoleDefinition.Name);
							spRoleAssignment2.RoleDefinitionBindings.Add(SPRoleDefinition);
						}
					}
					LogHelper.WriteInfoLog("We are starting to apply roles for {0} user/group", spRoleAssignment2.Member.Name);
					// The new assignment is added only if at least one non-Guest role was bound to
					// it.
					if (spRoleAssignment2.RoleDefinitionBindings.Count > 0) {
						roleAssignments.Add(spRoleAssignment2);
					}
					else {											
						LogHelper.WriteInfoLog(StringResolver.GetString(7897));
					}
				}
			}
			catch (System.Exception ex) {
				LogHelper.WriteInfoLog("The Error occured while processing ImportRoleAssignments()15 {0}",ex);
				// The rethrow keeps the original stack trace, and the public operation wraps the
				// exception into a fault.
				throw;
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetListRoleAssignments(string siteUrl, System.Guid listId) {
			SPWeb web = null;
			try {
				web = SharePointUtils.OpenWeb(siteUrl);
				var list = web.Lists[listId];
				// A null list is turned into an exception naming the list ID and site URL, which
				// the catch below wraps into a fault like any other error.
				if (list == null) {
					throw new System.NullReferenceException(
						string.Format("SharePoint list with id {0} wasn't found in web site {1}", listId,
							siteUrl));
				}
				else
					return list.HasUniqueRoleAssignments
						? SerializeRoleAssignments(list.RoleAssignments)
						: "partial";
			}
			catch (System.Exception ex) {
				LogHelper.WriteInfoLog("$$$The Error occured while processing GetListRoleAssignments()17$$$", ex);
				throw new FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
			}
			finally {
				SharePointUtils.DisposeWeb(web);
			}
		}
	}
}
