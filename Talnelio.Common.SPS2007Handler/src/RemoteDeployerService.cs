/*
 * Exposes SharePoint role assignments of sites and lists over a per-session WCF service that
 * allows concurrent calls, as XML text, and rewrites a site's role assignments from such XML. The
 * constructor reads two app settings: a numeric read limit kept in ConfiguredLimit, and a list of
 * name:value pairs loaded into SharePointHelper.UrlMappings. The Get operations open a web, return
 * an empty string when permissions are inherited, and otherwise serialise the assignments with
 * BuildRoleAssignmentsXml. SetSiteRoleAssignments hands the XML to ApplyRoleAssignmentsXml, which
 * keeps and rebinds principals named in the XML, removes the rest, and adds assignments for named
 * principals that had none, before the web is updated. Every public operation logs a failure and
 * rethrows it as a FaultException<ExceptionDetail>, and it disposes the web in finally.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

using Talnelio.Common.ActiveDirectory;
using Talnelio.Common;
using Talnelio.Common.License;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;

using Microsoft.SharePoint;


namespace Talnelio.Common.SPS2007Handler
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public partial class RemoteDeployerService :
		IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		#region (Scan)

		List<RenamedSiteCol> RenamedSites;
		Dictionary<string, int> SiteIndexByUrl;
		/// <summary>
		/// Set only in the constructor: 0 when maxReadLicenseInScan is missing or empty, the parsed
		/// value when it is an integer, and -1 when it is present but not an integer.
		/// </summary>
		readonly int ConfiguredLimit;
		IADReadManager DirectoryReader;
		Dictionary<String, Int64> SizeByName;
		private bool foldersInitialized;
		private bool isDisposed;

		public RemoteDeployerService()
		{
			// Function retrieves the Scans's license Limitation.
			try
			{
				string license = ConfigurationManager.AppSettings["maxReadLicenseInScan"];
				if (!String.IsNullOrEmpty(license))
				{
					// TryParse writes 0 into the field on failure, so the -1 assignment below is
					// what marks an unparsable setting.
					if (!Int32.TryParse(license, out ConfiguredLimit))
					{
						ConfiguredLimit = -1;
					}
				}
			}
			catch
			{
			}

			// A failure here is logged and swallowed, so a malformed mapping never stops the
			// service from being constructed.
			try
			{
				string appSettings = ConfigurationManager.AppSettings["MemberGroupsMappingTable"];

				if (!String.IsNullOrEmpty(appSettings))
				{
					LogHelper.LogMessage("Found appSetting. MemberGroupsMappingTable = {0}", appSettings);
					// Either a comma-separated list of pairs such as "Owners:5,Members:3", which
					// gives two entries, or a single pair such as "Owners:5", which the else
					// branch handles.
					string[] split = appSettings.Split(Talnelio.Common.StringSplits.Comma);
					if (split.Length > 1)
					{
						// The mapping is replaced by every service instance that reads a valid
						// setting, and its keys compare case-insensitively, so "owners" and
						// "Owners" are the same key.
						SharePointHelper.UrlMappings = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);

						foreach (string member in split)
						{
							// Parts that do not split into exactly two pieces on the colon are
							// skipped without a log entry.
							string[] values = member.Split(Talnelio.Common.StringSplits.Colon);
							if (values.Length == 2)
							{
								// A repeated key makes Add throw, which ends up in the outer catch
								// and leaves only the pairs added before it.
								SharePointHelper.UrlMappings.Add(values[0].Trim(), values[1].Trim());
								LogHelper.LogMessage("Adding to list of members and groups: MemberOrGroup = {0}, Number of permissions = {1}", values[0], values[1]);
							}
						}
					}
					else
					{
						// With one item and no usable pair, UrlMappings is left as it was before
						// this constructor ran.
						string[] values = appSettings.Split(Talnelio.Common.StringSplits.Colon);
						if (values.Length == 2)
						{
							SharePointHelper.UrlMappings = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
							SharePointHelper.UrlMappings.Add(values[0].Trim(), values[1].Trim());
							LogHelper.LogMessage("Adding to list of members and groups: MemberOrGroup = {0}, Number of permissions = {1}", values[0], values[1]);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Leave the defaults at the caller level.
				LogHelper.LogMessage("Utils.RemoteDeployerService() - error extracting license limitation members from web.config", ex);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetSiteRoleAssignments(string siteUrl)
		{
			// Declared outside the try so the finally block can release whatever was opened,
			// including on the early return.
			SPWeb web = null;

			try
			{
				web = SharePointHelper.OpenWeb(siteUrl);
				if (!web.HasUniqueRoleAssignments)
				{
					// An empty string tells the caller the site has no unique permissions of its
					// own.
					return ""; // Inherits role from parent object
				}
				return BuildRoleAssignmentsXml(web.RoleAssignments);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Error : GetSiteRoleAssignments()", ex);
				// The original exception is carried in the fault detail so the client sees the
				// SharePoint error text.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(web);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public bool SetSiteRoleAssignments(string siteUrl, string newRoleAssignmentXml)
		{
			// The method returns true after Update succeeds; any failure reaches the caller as a
			// fault, not as false.
			bool result = false;
			SPWeb oSPWeb = null;
			try
			{
				LogHelper.LogMessage("SetSiteRoleAssignments Called. SiteUrl = {0}", siteUrl);
				LogHelper.LogMessage("SetSiteRoleAssignments  = {0}", newRoleAssignmentXml);
				oSPWeb = SharePointHelper.OpenWeb(siteUrl);
				// Role assignments are changed on the live collection first, and only then does
				// oSPWeb.Update persist the web.
				ApplyRoleAssignmentsXml(oSPWeb.RoleAssignments, newRoleAssignmentXml);
				LogHelper.LogMessage("Updating SPWeb role assignment", siteUrl);
				oSPWeb.Update();
				result = true;
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Error : SetSiteRoleAssignments()", ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(oSPWeb);
			}
			return result;
		}

		#region SPRoleAssignment Helpers

		/// <summary>
		/// Replace SPRoleAssignment from all lists and sites within this collection.
		/// First setting with Group (SPGroup) and then with User (SPRoleAssignment)
		/// </summary>
		/// <param name="spRoleAssignmentCollection"></param>
		/// <param name="xmlRoleAssignmentCollection"></param>
		private static void ApplyRoleAssignmentsXml(SPRoleAssignmentCollection spRoleAssignmentCollection, String xmlRoleAssignmentCollection)
		{
#pragma warning disable 219 //variable is assigned but never used.
			SPRoleDefinitionCollection spParentRoleDefinitionCollection = null;
			SPWeb parentWeb = null;
			try
			{
				// The role definitions and the site users must come from the web that owns the
				// collection, whether the parent is a list item, a list or a web.
				SPListItem spListItem = spRoleAssignmentCollection.Parent as SPListItem;
				if (spListItem != null)
				{   // than SPListItem.HasUniqueRoleAssignments = true;
					parentWeb = spListItem.Web;
					spParentRoleDefinitionCollection = spListItem.Web.RoleDefinitions;
				}
				else if (spRoleAssignmentCollection.Parent is SPList)
				{   // than SPListItem.HasUniqueRoleAssignments = true;
					parentWeb = ((SPList)spRoleAssignmentCollection.Parent).ParentWeb;
					spParentRoleDefinitionCollection = ((SPList)spRoleAssignmentCollection.Parent).ParentWeb.RoleDefinitions;
				}
				else if (spRoleAssignmentCollection.Parent is SPWeb)
				{   // Parent is SPSite
					parentWeb = (SPWeb)spRoleAssignmentCollection.Parent;
					spParentRoleDefinitionCollection = ((SPWeb)spRoleAssignmentCollection.Parent).RoleDefinitions;
				}

				// Any other kind of parent leaves parentWeb null, and the call fails before
				// anything is changed.
				if (parentWeb == null)
				{
					throw new NullReferenceException("SetRoleAssignment - ParentWeb is null, did not know where to get SiteUsers from");
				}

				// Users and groups share one ID space here, so a group whose ID equals a user's ID
				// would make Add throw and end the whole call.
				var userNames = new Dictionary<Int32, SPPrincipal>();
				foreach (SPPrincipal user in parentWeb.SiteUsers)
				{
					userNames.Add(user.ID, user);
				}
				foreach (SPPrincipal group in parentWeb.SiteGroups)
				{
					userNames.Add(group.ID, group);
				}

				// Reset/Clear the principals from its Role Assignments. We will set it now from the received XML file.
				Dictionary<String, List<String>> mapPrincipalRoleDefs = new Dictionary<String, List<String>>();
				Dictionary<String, List<String>> restMapPrincipalRoleDefs = new Dictionary<String, List<String>>();
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(xmlRoleAssignmentCollection);
				// Each child element must carry principalId and roleDefId attributes, and repeated
				// principals accumulate. For example, (7,2), (7,3) and (9,2) give {"7":["2","3"],
				// "9":["2"]}.
				foreach (XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes)
				{
					string principalId = xmlNode.Attributes["principalId"].Value;
					string roleDefId = xmlNode.Attributes["roleDefId"].Value;

					if (!mapPrincipalRoleDefs.ContainsKey(principalId))
					{
						mapPrincipalRoleDefs.Add(principalId, new List<String>());
					}

					mapPrincipalRoleDefs[principalId].Add(roleDefId);
				}

				List<SPRoleAssignment> newRoleAssignments = new List<SPRoleAssignment>();

				//Collect the new SPRoleAssignment
				List<SPRoleAssignment> oSPRoleAssignmentListForSiteUsers2 = new List<SPRoleAssignment>();
				LogHelper.LogMessage("Collecting role assignments");

				// Splits the current assignments into those whose member appears in the XML, which
				// are kept and rebound, and those that do not, which are removed below.
				foreach (SPRoleAssignment oSPRoleAssignment in spRoleAssignmentCollection)
				{
					List<String> roleDef;
					if (mapPrincipalRoleDefs.TryGetValue(oSPRoleAssignment.Member.ID.ToString(), out roleDef))
					{
						// List the role Definition for specific Princpal
						restMapPrincipalRoleDefs.Add(oSPRoleAssignment.Member.ID.ToString(), roleDef);
						newRoleAssignments.Add(oSPRoleAssignment);
					}
					else
					{
						oSPRoleAssignmentListForSiteUsers2.Add(oSPRoleAssignment);
					}
				}

				// Remove the SiteUsers that we don't want to touch.
				foreach (SPRoleAssignment oSPRoleAssignment in newRoleAssignments)
				{
					// At this point we'll remove the current princpal from the mapping list, so we wanna be left with only
					// the princpals that need to be deleted from this SPSiteCollection
					mapPrincipalRoleDefs.Remove(oSPRoleAssignment.Member.ID.ToString());
				}

				LogHelper.LogMessage("Removing role assignments");
				// The dictionary collects distinct member IDs, so each principal is removed once
				// even if it has several assignments.
				Dictionary<int, Boolean> _restMapPrincipalRoleDefs2 = new Dictionary<int, Boolean>();
				foreach (SPRoleAssignment oSPRoleAssignment in oSPRoleAssignmentListForSiteUsers2)
				{
					_restMapPrincipalRoleDefs2[oSPRoleAssignment.Member.ID] = true;
				}

				List<Int32> _restMapPrincipalRoleDefs3 = new List<int>();
				// Removal runs in blocks of 100 IDs through SharePointHelper.InvokeInstanceMethod.
				// With 250 IDs, two full blocks are removed inside the loop and the last 50 after
				// it.
				foreach (Int32 Id in _restMapPrincipalRoleDefs2.Keys)
				{
					_restMapPrincipalRoleDefs3.Add(Id);
					if (_restMapPrincipalRoleDefs3.Count >= 100)
					{
						LogHelper.LogMessage("Removing a block of role assignments, blockSize: {0}", _restMapPrincipalRoleDefs3.Count);
						SharePointHelper.InvokeInstanceMethod(spRoleAssignmentCollection, "Remove", new object[] { _restMapPrincipalRoleDefs3.ToArray(), -1 });
						_restMapPrincipalRoleDefs3.Clear();
					}
				}

				if (_restMapPrincipalRoleDefs3.Count > 0)
				{
					LogHelper.LogMessage("Removing the final block of role assignments, blockSize: {0}", _restMapPrincipalRoleDefs3.Count);
					SharePointHelper.InvokeInstanceMethod(spRoleAssignmentCollection, "Remove", new object[] { _restMapPrincipalRoleDefs3.ToArray(), -1 });
				}

				LogHelper.LogMessage("Adding users to site groups");
				#region SPSiteGroup - Adding to existing list of SiteGroup
				// Assignments that survived the removal step get a new binding collection built
				// from the role definition IDs sent for their principal.
				foreach (SPRoleAssignment oSPRoleAssignment in newRoleAssignments)
				{
					SPRoleDefinitionBindingCollection roleDefs = new SPRoleDefinitionBindingCollection();
					foreach (string Id in restMapPrincipalRoleDefs[oSPRoleAssignment.Member.ID.ToString()])
					{
						// Unlike the loop for new principals, an ID that is not numeric or not
						// found is not caught here and fails the whole call.
						SPRoleDefinition roleDef = spParentRoleDefinitionCollection.GetById(Int32.Parse(Id));
						if (roleDef.Type == SPRoleType.Guest)
						{
							// When the only role sent is a Guest role, the existing bindings are
							// kept but cut down to their Guest entries. A Guest role sent with
							// other roles is skipped, and only the others are bound.
							if (restMapPrincipalRoleDefs[oSPRoleAssignment.Member.ID.ToString()].Count == 1)
							{
								roleDefs = oSPRoleAssignment.RoleDefinitionBindings;
								// Keep only the role definitions with type = Guest
								for (int i = 0; i < roleDefs.Count; )
								{
									SPRoleDefinition roleDefTemp = roleDefs[i];
									if (roleDefTemp.Type == SPRoleType.Guest)
									{
										i++;
									}
									else
									{
										LogHelper.LogMessage("Removing role Guest {0} for {1} - (with Guest permissions, it means that Request Access is enabled)", roleDefTemp.Name, oSPRoleAssignment.Member.Name);
										roleDefs.Remove(roleDefTemp);
									}
								}
							}
							else
							{
								LogHelper.LogMessage("Keeping role for {0} because role count more then 1 (it could be Request Access role with additional rules and it should be kept", oSPRoleAssignment.Member.Name);
							}
						}
						else if (!roleDefs.Contains(roleDef))
						{
							LogHelper.LogMessage("Adding role {1} for {0}", oSPRoleAssignment.Member.Name, roleDef.Name);
							roleDefs.Add(roleDef);
						}
					}

					LogHelper.LogMessage("Importing role definition binding for {0}", oSPRoleAssignment.Member.Name);
					// An empty collection is not imported, yet Update still runs for the
					// assignment.
					if (roleDefs.Count > 0)
					{
						// It sometimes failed when roleDefs.Count == 0
						oSPRoleAssignment.ImportRoleDefinitionBindings(roleDefs);
					}
					else
					{
						LogHelper.LogMessage("Unable to import role definition because role def count is 0");
					}
					oSPRoleAssignment.Update();
				}
				#endregion
				LogHelper.LogMessage("Done adding users to site groups");

				#region SPSiteUsers - Adding to existing list of SiteUsers
				// We should keep foreach inside another foreach, don't change the order/location !!!
				foreach (KeyValuePair<String, List<String>> item in mapPrincipalRoleDefs)
				{
					LogHelper.LogMessage("Adding role assignemnt for principalId {0}", item.Key);
					SPPrincipal principal = null;
					try
					{
						// A non-numeric key throws inside Parse; the catch lists the known
						// principals and the null principal then skips this entry.
						userNames.TryGetValue(int.Parse(item.Key), out principal);
					}
					catch (Exception ex)
					{
						LogHelper.LogMessage("Error retreiving principal for principalId {0} from userNames dictionary, error: {1}", item.Key, ex);
						LogHelper.LogMessage("Listing all principal ids and their names in the userNames dictionary");
						foreach (SPPrincipal principal2 in userNames.Values)
						{
							LogHelper.LogMessage("Principal id = {0}; Principal name = {1}", principal2.ID, principal2.Name);
						}
					}

					if (principal == null)
					{
						LogHelper.LogMessage("Cannot add role assignment for principalId {0}", item.Key);
						// Principals that are not site users or site groups of the parent web are
						// skipped, not created.
						continue;
					}

					SPRoleAssignment oRassign = null;

					try
					{
						oRassign = spRoleAssignmentCollection.GetAssignmentByPrincipal(principal);
					}
					catch (Exception ex1)
					{
						LogHelper.LogMessage("Failed getting assignment for principal {0}, error = {1}", principal.Name, ex1);
					}

					// A null result or a failed lookup both lead to a new assignment for the
					// principal.
					if (oRassign == null)
					{
						LogHelper.LogMessage("Failed to GetAssignmentByPrincipal for {0}, creating new SPRoleAssignment for this principal instead", principal.Name);
						SPRoleAssignment oNewRassign = new SPRoleAssignment(principal);
						foreach (String Id in item.Value)
						{
							SPRoleDefinition roleDef;
							try
							{
								roleDef = spParentRoleDefinitionCollection.GetById(int.Parse(Id));
							}
							catch (Exception ex2)
							{
								LogHelper.LogMessage("Failed getting role definition for item with principalId = {0}, error = {1}", Id, ex2);
								LogHelper.LogMessage("Listing all spParentRoleDefinitionCollection Name and ID; Name and Id (msdn.microsoft.com/en-us/library/ms439101(v=office.12).aspx)");
								foreach (SPRoleDefinition _roleDef in spParentRoleDefinitionCollection)
								{
									LogHelper.LogMessage("RoleDef.Name = {0}; RoleDef.Id = {1}", _roleDef.Name, _roleDef.Id);
								}
								// An unknown role definition ID is logged and skipped, and the
								// remaining IDs for the principal are still processed.
								continue;
							}
							// Guest roles are never bound to a newly created assignment, whatever
							// else is in the list.
							if (roleDef.Type == SPRoleType.Guest)
							{
								LogHelper.LogMessage("Keeping role for {0} because role count more then 1 (it could be Request Access role with additional rules and it should be kept", principal.Name);
							}
							else if (!oNewRassign.RoleDefinitionBindings.Contains(roleDef))
							{
								LogHelper.LogMessage("Adding role {1} for {0}", principal.Name, roleDef.Name);
								oNewRassign.RoleDefinitionBindings.Add(roleDef);
							}
						}

						LogHelper.LogMessage("Finished adding role definition bindings for {0}", principal.Name);
						// Could be that item.Value contains only ReferenceRoleDefinitions so there's nothing to add to the SPRoleAssignment, so we cannot try to add it here
						if (oNewRassign.RoleDefinitionBindings.Count > 0)
						{
							spRoleAssignmentCollection.Add(oNewRassign);
						}
						else
						{
							LogHelper.LogMessage("Unable to import role definition because role def count is 0");
						}
					}
					else
					{
						LogHelper.LogMessage("Role assignment found for {0}, cannot need to add more role assigments to it", principal.Name);

					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Error : SetRoleAssignment() ", ex);
				// Rethrown unchanged so the public operation can wrap it as a fault after logging.
				throw;
			}
		}
#pragma warning restore 219 

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetListRoleAssignments(string siteUrl, Guid listId)
		{
			SPWeb web = null;

			try
			{
				web = SharePointHelper.OpenWeb(siteUrl);
				// Web, list lookup and permission check run inside one try, so a missing list is
				// reported to the client as a fault like any other error.
				SPList list = web.Lists[listId];

				if (list == null)
				{
					throw new NullReferenceException(String.Format("Cannot find list {0} on site {1}", listId, siteUrl));
				}

				if (!list.HasUniqueRoleAssignments)
				{
					// As for sites, an empty string means the list inherits its permissions from
					// its parent.
					return ""; // Inherits role from parent object
				}
				return BuildRoleAssignmentsXml(list.RoleAssignments);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("Error : GetListRoleAssignments()", ex);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				SharePointHelper.DisposeWebAndSite(web);
			}
		}

		#endregion
		#endregion
	}




}
