/*
 * Exposes a WCF session service that reads and writes SharePoint permission settings for sites and
 * lists, and loads domain-mapping settings from app configuration when a session instance is
 * created. The read methods open a web by URL and return serialized role assignments when the
 * object has unique permissions, or a fixed Inherited marker when it does not, disposing the web
 * in a finally block. SetSiteRoleAssignments hands the web's assignment collection to
 * ApplyRoleAssignmentsXml, which reconciles it with an XML list of member and role-definition id
 * pairs, then calls Update on the web. Failures are logged and passed to clients as
 * FaultException<ExceptionDetail>.
 */
using Microsoft.SharePoint;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession, ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		private List<RenamedSiteCol> renamedSiteCols;

		private Dictionary<string, int> propertyIndexes;

		/// <summary>
		/// Set only in the constructor from the adThreadsToSleepBetweenUgpCalls setting: it stays 0
		/// when the setting is missing or empty and becomes -1 when the setting is present but not
		/// an integer.
		/// </summary>
		private readonly int maxDeployments;

		private IADReadManager adReadManager;

		private Dictionary<string, long> domainEntryCounts;

		private bool isRoleSyncEnabled;

		private bool isLoggingEnabled;

		/// <summary>
		/// Runs for each new session instance because of PerSession mode, and assigns the static
		/// SharePointUtils.SettingsByKey shared by all instances; each setting is read inside its
		/// own try so a bad value does not stop the instance from being created.
		/// </summary>
		public RemoteDeployerService()
		{
			string[] domainEntries;
			string[] entryParts;
			try
			{
				string str = System.Configuration.ConfigurationManager.AppSettings["adThreadsToSleepBetweenUgpCalls"];
				if (!string.IsNullOrEmpty(str) && !int.TryParse(str, out this.maxDeployments))
				{
					// TryParse has already set the field to 0 on failure, so -1 is assigned
					// explicitly to mark an unparsable value.
					this.maxDeployments = -1;
				}
			}
			catch
			{
			}
			try
			{
				string usersToLink = System.Configuration.ConfigurationManager.AppSettings["UsersToLink"];
				if (!string.IsNullOrEmpty(usersToLink))
				{
					LogHelper.LogInfo("UsersToLink in \"IADService.config\": [{0}]", new object[] { usersToLink });
					// UsersToLink is a comma-separated list of key:value pairs; for example "A:B,
					// C:D" maps A to B and C to D after trimming, and lookups ignore case.
					domainEntries = usersToLink.Split(StringSplits.Comma);
					// A single pair contains no comma and is handled in the else branch. In this
					// branch the dictionary is created even when none of the pairs is well formed.
					if (domainEntries.Length > 1)
					{
						SharePointUtils.SettingsByKey = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
						for (int i = 0; i < domainEntries.Length; i++)
						{
							entryParts = domainEntries[i].Split(StringSplits.Colon);
							// Items without exactly one colon are skipped. A repeated key makes
							// Add throw, which ends parsing and is logged by the catch below,
							// while the pairs added before it are kept.
							if (entryParts.Length == 2)
							{
								SharePointUtils.SettingsByKey.Add(entryParts[0].Trim(), entryParts[1].Trim());
								LogHelper.LogInfo("Domain: \"{0}\" resolved as: \"{1}\"", new object[] { entryParts[0], entryParts[1] });
							}
						}
					}
					else
					{
						entryParts = usersToLink.Split(StringSplits.Colon);
						if (entryParts.Length == 2)
						{
							// The dictionary is created here only when the single pair is well
							// formed, so a malformed single entry leaves SettingsByKey as it was.
							SharePointUtils.SettingsByKey = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
							SharePointUtils.SettingsByKey.Add(entryParts[0].Trim(), entryParts[1].Trim());
							LogHelper.LogInfo("Domain: \"{0}\" resolved as: \"{1}\"", new object[] { entryParts[0], entryParts[1] });
						}
					}
				}
			}
			catch (Exception exception)
			{
				LogHelper.LogInfo("Problem reading usersToLink [{0}]", new object[] { exception });
			}
		}

		/// <summary>
		/// Returns the ToRoleAssignmentsXml output when the web has unique permissions, or the
		/// literal &lt;Settings&gt;Inherited&lt;/Settings&gt; when it inherits them.
		/// </summary>
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetSiteRoleAssignments(string siteUrl)
		{
			string result;
			SPWeb web = null;
			try
			{
				web = SharePointUtils.OpenWebByUrl(siteUrl);
				result = (web.HasUniqueRoleAssignments ? ToRoleAssignmentsXml(web.RoleAssignments) : "<Settings>Inherited</Settings>");
			}
			catch (Exception exception)
			{
				LogHelper.LogInfo("Problem getting site role assignments [{0}]", new object[] { exception });
				// Wrapping the exception in FaultException<ExceptionDetail> sends it to WCF
				// clients as a typed fault that carries the exception's details.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
			return result;
		}

		/// <summary>
		/// Returns true on success. Every failure is logged and thrown as a fault, so the method
		/// has no path that returns false.
		/// </summary>
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public bool SetSiteRoleAssignments(string siteUrl, string newRoleAssignmentXml)
		{
			bool result;
			SPWeb web = null;
			try
			{
				try
				{
					LogHelper.LogInfo("Setting Site role assignments: [{0}]", new object[] { siteUrl });
					LogHelper.LogInfo("Adding role assignments [{0}]", new object[] { newRoleAssignmentXml });
					web = SharePointUtils.OpenWebByUrl(siteUrl);
					ApplyRoleAssignmentsXml(web.RoleAssignments, newRoleAssignmentXml);
					LogHelper.LogInfo("Clearing unique permissions on site [{0}]", new object[] { siteUrl });
					// Runs after ApplyRoleAssignmentsXml has changed the web's assignment
					// collection, so the web is saved once with the reconciled assignments.
					web.Update();
					result = true;
				}
				catch (Exception exception)
				{
					LogHelper.LogInfo("Problem setting role assignments [{0}]", new object[] { exception });
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
				}
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
			return result;
		}

		/// <summary>
		/// Makes the collection match the XML. Members missing from the XML lose their assignment,
		/// members found on both sides get their bindings merged, and members found only in the XML
		/// get a new assignment if they are site users or groups of the owning web.
		/// </summary>
		private static void ApplyRoleAssignmentsXml(SPRoleAssignmentCollection roleAssignments, string roleAssignmentsXml)
		{
			SPRoleDefinitionCollection roleDefinitions = null;
			SPWeb web = null;
			try
			{
				// The owning web is taken from the collection's parent, so role definitions and
				// principals come from that web. The list item case is tested before the list
				// case.
				if (roleAssignments.Parent is SPListItem)
				{
					web = ((SPListItem)roleAssignments.Parent).Web;
					roleDefinitions = ((SPListItem)roleAssignments.Parent).Web.RoleDefinitions;
				}
				else if (roleAssignments.Parent is SPList)
				{
					web = ((SPList)roleAssignments.Parent).ParentWeb;
					roleDefinitions = ((SPList)roleAssignments.Parent).ParentWeb.RoleDefinitions;
				}
				else if (roleAssignments.Parent is SPWeb)
				{
					web = (SPWeb)roleAssignments.Parent;
					roleDefinitions = ((SPWeb)roleAssignments.Parent).RoleDefinitions;
				}
				if (web == null)
				{
					// Any other parent type leaves web null and ends the call here.
					throw new NullReferenceException("Unique security on Site Collection: Did not find the site of parent security object.");
				}
				// Site users and site groups are indexed by ID for the add phase. A group whose id
				// equals a user id makes Add throw and aborts the whole update.
				Dictionary<int, SPPrincipal> principals = new Dictionary<int, SPPrincipal>();
				foreach (SPPrincipal user in web.SiteUsers)
				{
					principals.Add(user.ID, user);
				}
				foreach (SPPrincipal group in web.SiteGroups)
				{
					principals.Add(group.ID, group);
				}
				Dictionary<string, List<string>> rolesToAdd = new Dictionary<string, List<string>>();
				Dictionary<string, List<string>> rolesToMerge = new Dictionary<string, List<string>>();
				XmlDocument xmlDocument = new XmlDocument();
				// A null resolver stops external resources from being resolved while the XML
				// loads.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(roleAssignmentsXml);
				foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
				{
					// Every child of the root needs both attributes, or this line throws. For
					// example, nodes (5,10), (5,11) and (7,10) build rolesToAdd as {5:[10,11],
					// 7:[10]}.
					string memberId = xmlNode.Attributes["MemberID"].Value;
					string roleDefinitionId = xmlNode.Attributes["RoleDefinitionID"].Value;
					if (!rolesToAdd.ContainsKey(memberId))
					{
						rolesToAdd.Add(memberId, new List<string>());
					}
					rolesToAdd[memberId].Add(roleDefinitionId);
				}
				List<SPRoleAssignment> assignmentsToRemove = new List<SPRoleAssignment>();
				List<SPRoleAssignment> assignmentsToMerge = new List<SPRoleAssignment>();
				LogHelper.LogInfo("Gathering role assignments to merge and to add", new object[0]);
				// Existing assignments are split by whether their member id is in the XML.
				// Continuing the example, an existing assignment for 5 is merged and one for 9 is
				// removed.
				foreach (SPRoleAssignment assignment in roleAssignments)
				{
					List<string> roleIds;
					if (!rolesToAdd.TryGetValue(assignment.Member.ID.ToString(), out roleIds))
					{
						assignmentsToRemove.Add(assignment);
					}
					else
					{
						rolesToMerge.Add(assignment.Member.ID.ToString(), roleIds);
						assignmentsToMerge.Add(assignment);
					}
				}
				// Merged members are dropped from rolesToAdd, so only members with no current
				// assignment stay, here {7:[10]}.
				foreach (SPRoleAssignment assignment in assignmentsToMerge)
				{
					rolesToAdd.Remove(assignment.Member.ID.ToString());
				}
				LogHelper.LogInfo("Removing all role assignments to merge", new object[0]);
				// Keying by member id removes duplicate ids before batching, and removal starts
				// only after the enumeration above has finished.
				Dictionary<int, bool> memberIdsToRemove = new Dictionary<int, bool>();
				foreach (SPRoleAssignment assignment in assignmentsToRemove)
				{
					memberIdsToRemove[assignment.Member.ID] = true;
				}
				// Ids are removed in batches of up to 100 through RemoveByIdShim, invoked with
				// InvokeMember2. For example, 250 ids make calls of 100, 100 and 50.
				List<int> batch = new List<int>();
				foreach (int memberId in memberIdsToRemove.Keys)
				{
					batch.Add(memberId);
					if (batch.Count >= 100)
					{
						LogHelper.LogInfo("Going to remove {0} principals in one call [web.Roleassignments.RemoveById(IList principalIds)]", new object[] { batch.Count });
						SharePointUtils.InvokeMember2(roleAssignments, "RemoveByIdShim", new object[] { batch.ToArray(), -1 });
						batch.Clear();
					}
				}
				if (batch.Count > 0)
				{
					LogHelper.LogInfo("Finaly remove the rest to merge - ({0})", new object[] { batch.Count });
					SharePointUtils.InvokeMember2(roleAssignments, "RemoveByIdShim", new object[] { batch.ToArray(), -1 });
				}
				LogHelper.LogInfo("Going to add role assignments for principals to merge with", new object[0]);
				foreach (SPRoleAssignment assignment in assignmentsToMerge)
				{
					// The set starts empty, so for ordinary roles the imported bindings are
					// exactly the member's roles in the XML, not a union with the current
					// bindings.
					SPRoleDefinitionBindingCollection bindings = new SPRoleDefinitionBindingCollection();
					foreach (string roleDefinitionId in rolesToMerge[assignment.Member.ID.ToString()])
					{
						SPRoleDefinition roleDefinition = roleDefinitions.GetById(int.Parse(roleDefinitionId));
						// A Guest role is handled separately. If it is the member's only role in
						// the XML, bindings switches to the assignment's current bindings and
						// every non-Guest binding is removed. If other roles appear with it, the
						// Guest entry is only logged.
						if (roleDefinition.Type == SPRoleType.Guest)
						{
							if (rolesToMerge[assignment.Member.ID.ToString()].Count == 1)
							{
								bindings = assignment.RoleDefinitionBindings;
								int index = 0;
								// The index moves on only past Guest entries, because Remove
								// shifts the next binding into the current position.
								while (index < bindings.Count)
								{
									SPRoleDefinition boundDefinition = bindings[index];
									if (boundDefinition.Type == SPRoleType.Guest)
									{
										index++;
									}
									else
									{
										LogHelper.LogInfo("Removing role assignment {0} for principal {1}", new object[] { boundDefinition.Name, assignment.Member.Name });
										bindings.Remove(boundDefinition);
									}
								}
							}
							else
							{
								LogHelper.LogInfo("Principal [{0}] should not have more than one role assignment - leave the role assignment as is and do not sync it.", new object[] { assignment.Member.Name });
							}
						}
						else if (!bindings.Contains(roleDefinition))
						{
							LogHelper.LogInfo("Adding role assignment {0} for principal {1}", new object[] { assignment.Member.Name, roleDefinition.Name });
							bindings.Add(roleDefinition);
						}
					}
					LogHelper.LogInfo("Importing merge role bindings for principal[{0}]", new object[] { assignment.Member.Name });
					// An empty binding set is not imported, so the assignment keeps its earlier
					// bindings, but Update is still called.
					if (bindings.Count > 0)
					{
						assignment.ImportRoleDefinitionBindings(bindings);
					}
					else
					{
						LogHelper.LogInfo("Warning - No role bindings at all for principal.", new object[0]);
					}
					assignment.Update();
				}
				LogHelper.LogInfo("Done job of merging role assignments - now proceeding with adding the remaining role assignments - thus fixing the role assignments.", new object[0]);
				// The remaining entries are members with no assignment in this collection; ids
				// that match no site principal are logged and skipped.
				foreach (KeyValuePair<string, List<string>> entry in rolesToAdd)
				{
					string memberId = entry.Key;
					SPPrincipal principal = null;
					LogHelper.LogInfo("Find principal by id [{0}]", new object[] { memberId });
					try
					{
						// int.Parse throws on a non-numeric MemberID. The catch logs every known
						// principal, and principal stays null.
						principals.TryGetValue(int.Parse(memberId), out principal);
					}
					catch (Exception exception)
					{
						LogHelper.LogInfo("Can't find principal with Id : '{0}'! [{1}]", new object[] { memberId, exception });
						LogHelper.LogInfo("all users:", new object[0]);
						foreach (SPPrincipal knownPrincipal in principals.Values)
						{
							LogHelper.LogInfo("{0}, {1}", new object[] { knownPrincipal.ID, knownPrincipal.Name });
						}
					}
					if (principal == null)
					{
						LogHelper.LogInfo("Can't find principal with Id : '{0}'!", new object[] { memberId });
					}
					else
					{
						SPRoleAssignment existingAssignment = null;
						try
						{
							// A principal that already holds an assignment here is left unchanged.
							// A lookup that throws is logged and treated as no assignment.
							existingAssignment = roleAssignments.GetAssignmentByPrincipal(principal);
						}
						catch (Exception exception)
						{
							LogHelper.LogInfo("Could not get role assignments for principal : '{0}' - [{1}]", new object[] { principal.Name, exception });
						}
						if (existingAssignment == null)
						{
							LogHelper.LogInfo("Missing! role assignments for principal: '{0}'", new object[] { principal.Name });
							SPRoleAssignment newAssignment = new SPRoleAssignment(principal);
							foreach (string roleDefinitionId in entry.Value)
							{
								SPRoleDefinition roleDefinition;
								try
								{
									// A role id that is unknown or not numeric is logged with the
									// full list of definitions and skipped, so the other roles for
									// this member are still applied.
									roleDefinition = roleDefinitions.GetById(int.Parse(roleDefinitionId));
								}
								catch (Exception exception)
								{
									LogHelper.LogInfo("Could not get role definition for Id: {0} - [{1}]", new object[] { roleDefinitionId, exception });
									LogHelper.LogInfo("all roleDefs:", new object[0]);
									foreach (SPRoleDefinition definition in roleDefinitions)
									{
										LogHelper.LogInfo("{0}, {1}", new object[] { definition.Name, definition.Id });
									}
									continue;
								}
								// Guest roles are never added to a new assignment.
								if (roleDefinition.Type == SPRoleType.Guest)
								{
									LogHelper.LogInfo("Principal [{0}] should not have more than one role assignment - leave the role assignment as is and do not sync it.", new object[] { principal.Name });
								}
								else if (!newAssignment.RoleDefinitionBindings.Contains(roleDefinition))
								{
									LogHelper.LogInfo("Adding role assignment {0} for principal {1}", new object[] { principal.Name, roleDefinition.Name });
									newAssignment.RoleDefinitionBindings.Add(roleDefinition);
								}
							}
							LogHelper.LogInfo("Adding role assignment collection for Principal: '{0}'", new object[] { principal.Name });
							// The new assignment is added only if at least one binding remains.
							if (newAssignment.RoleDefinitionBindings.Count > 0)
							{
								roleAssignments.Add(newAssignment);
							}
							else
							{
								LogHelper.LogInfo("Warning - No role bindings at all for principal.", new object[0]);
							}
						}
						else
						{
							LogHelper.LogInfo("DONE - nothing to add - already has role assignments: '{0}'", new object[] { principal.Name });
						}
					}
				}
			}
			catch (Exception exception)
			{
				LogHelper.LogInfo("Problem setting role assignments [{0}]", new object[] { exception });
				// Rethrows the original exception so the calling service method can turn it into a
				// fault.
				throw;
			}
		}

		/// <summary>
		/// Works like GetSiteRoleAssignments, but reads the permissions of one list in the web,
		/// found by its id.
		/// </summary>
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetListRoleAssignments(string siteUrl, Guid listId)
		{
			string result;
			SPWeb web = null;
			try
			{
				web = SharePointUtils.OpenWebByUrl(siteUrl);
				SPList list = web.Lists[listId];
				// A null list gets an error message that names both the list and the site, and
				// below it becomes a fault like any other error.
				if (list == null)
				{
					throw new NullReferenceException(string.Format("List [{0}] was not found in site [{1}]", listId, siteUrl));
				}
				result = (list.HasUniqueRoleAssignments ? ToRoleAssignmentsXml(list.RoleAssignments) : "<Settings>Inherited</Settings>");
			}
			catch (Exception exception)
			{
				LogHelper.LogInfo("Problem getting list role assignments [{0}]", new object[] { exception });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(web);
			}
			return result;
		}
	}
}
