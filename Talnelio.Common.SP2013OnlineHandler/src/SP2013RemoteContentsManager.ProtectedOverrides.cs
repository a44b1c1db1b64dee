/*
 * Implements the remote SharePoint versions of the content manager's protected hooks. Most of them
 * forward to SharePointApiHandler; the rest build request XML or adjust the in-memory site, list
 * and item model. HandlePropertyValues fills a field definition element. For a lookup it points
 * List and ShowField at the matched target list using a stored property-bag entry, or falls back
 * to a choice field when no target exists; for a choice field it writes CHOICE nodes carrying
 * JumpTo attributes. Item-reading hooks merge version rows into dictionaries keyed "Id|Version"
 * and rebuild discussion reply trees. SiteUsersCache is shared state:
 * ConcreteGetUserCollectionFromSite stores each site's users under the site URL, and AddSiteUser
 * drops that entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.SP2013OnlineHandler {
	public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager {

		// Moved to API Handler
		protected override void HandlePropertyValues(SPList list, Property sourceProp, bool bCreate,
												 XmlDocument xmlDoc, XmlElement ndField, out bool propertyNeedUpdate) {
			// The choices are copied into a new list so the lookup branch can build rewritten
			// values and store them back on sourceProp. A null Choices becomes an empty list, so
			// the choice branch then writes an empty CHOICES element.
			List<string> target_choices = sourceProp.Choices != null
												   ? new List<string>(sourceProp.Choices)
												   : new List<string>();
			// Defaults to true; only the path for an update of a lookup that points at its own
			// list sets it to false.
			propertyNeedUpdate = true;
			if (sourceProp.IsLookup) {
				// Lookup Property
				try {
					string srcListId = sourceProp.IdOfListLookingAt;
					string showField = sourceProp.PropertyLookingAt;
					string webIdForLookup = sourceProp.IdOfWebLookingAt;
					string urlOfWebLookingAt = sourceProp.UrlOfWebLookingAt;
					// A case-insensitive "self" means the lookup targets the list being processed,
					// so that list's GUID is written in braced "b" form.
					if (String.Compare(srcListId, "self", true) == 0) {
						srcListId = list.Guid.ToString("b");
					}

					// The source values are written first, so any path below that returns early,
					// fails or finds no mapping leaves the field pointing at the source list and
					// show field.
					SetNodeAttr(ndField, "List", srcListId);
					SetNodeAttr(ndField, "ShowField", showField);
					SetNodeAttr(ndField, "Mult", sourceProp.AllowMultipleValues);
					// only if we have a unique id
					if (!string.IsNullOrEmpty(webIdForLookup) && Utils.IsGuid(webIdForLookup) &&
						webIdForLookup != Guid.Empty.ToString()) {
						// WebId is written only when the value parses as a GUID and differs from
						// Guid.Empty's string. new Guid(...).ToString() normalizes it to the
						// hyphenated form without braces.
						SetNodeAttr(ndField, "WebId", new Guid(webIdForLookup).ToString());
					}
					// For properties that IsDeployerCreatedProperty accepts, the source attributes
					// just written are final and no target mapping is looked up.
					if (IsDeployerCreatedProperty(sourceProp)) {
						return;
					}

					// Mapping lookups use the lookup's own web URL when one is given, otherwise
					// the URL of the list's parent site.
					string sourceSiteUrl = String.IsNullOrEmpty(urlOfWebLookingAt)
										 ? list.ParentSite.Url
										 : urlOfWebLookingAt;

					// Creation asks for a matching target list, an update for an existing one.
					// Either way the result holds a target list id and that list's creation XML,
					// separated by StringSplits.Hash.
					string targetMatchingListPropertyBag = bCreate
														   ? GetMatchingTargetListPropertyBag(sourceSiteUrl, srcListId)
														   : GetExistingTargetListPropertyBag(sourceSiteUrl, srcListId);
					if (!String.IsNullOrEmpty(targetMatchingListPropertyBag)) {
						// found mapped item - use it
						string[] data = targetMatchingListPropertyBag.Split(StringSplits.Hash, 2);
						string targetListId = data[0];
						string targetListCreateXml = data[1];
						int appliedTemplateValue = 0;
						if (!String.IsNullOrEmpty(targetListId)) {
							// The target id is normalized to the braced form used for List
							// elsewhere in this method.
							targetListId = new Guid(targetListId).ToString("b");
							SetNodeAttr(ndField, "List", targetListId);
						}

						if (appliedTemplateValue == 0) {   // not a deployer type list
							// xmlDoc's contents are replaced by the target list's creation XML so
							// its RelatedPropertyMapping element can be read.
							xmlDoc.LoadXml(targetListCreateXml);
							// The mapping element's inner text is itself an XML document whose
							// child nodes carry Source and Target attributes mapping source field
							// names to target names.
							XmlNode relatedPropertyMapping = xmlDoc.DocumentElement.SelectSingleNode("RelatedPropertyMapping");
							if (relatedPropertyMapping != null && !String.IsNullOrEmpty(relatedPropertyMapping.InnerText)) {
								// the only property valuable from RelatedPropertyMapping in this case is the Show Field
								XmlDocument tempDoc = new XmlDocument();
								tempDoc.LoadXml(relatedPropertyMapping.InnerText);
								foreach (XmlNode mappingNode in tempDoc.DocumentElement.ChildNodes) {
									string source = mappingNode.Attributes["Source"].Value;
									string target = mappingNode.Attributes["Target"].Value;
									// The first node that matches wins. Example: showField "Full
									// Name" equal to Source "Full Name" takes Target as is. If
									// showField is "Full_x0020_Name", only the encoded Source
									// matches, and Target is encoded too so ShowField keeps the
									// encoded form.
									if (String.Compare(showField, source, true) == 0) {
										// source and show field are usually not encoded twice
										showField = target;
										break;
									} else {
										string encname = XmlConvert.EncodeName(source);
										if (String.Compare(showField, encname, true) == 0) {
											showField = XmlConvert.EncodeName(target);
											break;
										}
									}
								}
							}
							SetNodeAttr(ndField, "ShowField", showField);
							// Lookup choice values have each ";*" rewritten to ";#" before they
							// are stored back on sourceProp; for example "3;*Alpha" becomes
							// "3;#Alpha".
							List<string> newChoices = new List<string>(target_choices.Count);
							foreach (string choice in target_choices) {
								string newChoice = choice;
								if (newChoice.IndexOf(";*") != -1) {
									newChoice = newChoice.Replace(";*", ";#");
								}
								newChoices.Add(newChoice);
							}
							sourceProp.Choices = newChoices.ToArray();
						} // end if deployer type list
					} else {
						// source is referring to its own list
						if (String.Compare(srcListId, list.Guid.ToString("b"), true) == 0 && !bCreate) {
							// Updating a lookup onto its own list needs no field change, so the
							// caller is told to skip the update.
							propertyNeedUpdate = false;
							return;
						}
						// source property is a lookup but the lookup list has no matching target container hence create it as choice,
						// unless the list is one of the target web (its List and ShowField stay as set above)
						if (bCreate && !IsListOfWeb(list.ParentSite.Url, srcListId)) {
							// On creation, a lookup list that is neither mapped nor part of the
							// target web turns the field into a choice field, built from the
							// copied choices.
							FallBackToChoiceProperty("could not find target list to match source list '{1}'",
													 sourceProp, srcListId, ndField, xmlDoc, target_choices);
						}
					}
					SetNodeAttr(ndField, "Mult", sourceProp.AllowMultipleValues);
				} catch(Exception ex){
					// Any failure in the lookup branch is logged at debug level and swallowed. The
					// field keeps the attributes set before the failure, and propertyNeedUpdate
					// stays true unless the self-list path already cleared it.
					Log.WriteLine(LogLevel.DBG, "SPRemoteHandler",
						"An exception was thrown while updating/creating new property", ex);
				}
			} else {
				// Choice Property
				XmlElement ndChoices = (XmlElement)ndField.AppendChild(xmlDoc.CreateElement("CHOICES"));
				XmlDocument extraAttrsXmlDoc = new XmlDocument();
				// ExtraAttributes must hold well-formed XML, because LoadXml throws otherwise and
				// this branch has no catch.
				extraAttrsXmlDoc.LoadXml(sourceProp.ExtraAttributes);
				// Get the JumpTo value for each choice. - this is for Radio buttons.
				// Radio buttons functionality allows passing a URL - which should result in being redirected to that URL.
				
				foreach (string choice in target_choices) {
					XmlElement choiceNode = xmlDoc.CreateElement("CHOICE");
					if (extraAttrsXmlDoc.DocumentElement != null) {
						// The first CHOICES/CHOICE entry whose text equals the choice, ignoring
						// case, decides JumpTo. A match with an empty JumpTo ends the search
						// without adding the attribute.
						foreach (XmlNode prop_node in extraAttrsXmlDoc.SelectNodes("//CHOICES/CHOICE")) {
							if (string.Compare(prop_node.InnerText, choice, true) == 0) {
								string jump_to = XmlUtils.GetNodeAttrStr(prop_node, "JumpTo", string.Empty);
								if (string.IsNullOrEmpty(jump_to)) {
									break;
								}
								XmlUtils.AddAttribute(choiceNode, "JumpTo", jump_to);
								break;
							}
						}
					}
					// Every target choice gets a CHOICE element in list order, with or without
					// JumpTo, so duplicate choices are written twice.
					ndChoices.AppendChild(choiceNode).InnerText = choice;
				}
				SetNodeAttr(ndField, "FillInChoice", sourceProp.FillInChoice);
			}
		}

		// Moved to API Handler
		protected override IList<string> GetAllSubWebCollection(string siteUrl) {
			throw new NotImplementedException("GetAllSubWebCollection not implemented");
		}

		// Moved to API Handler
		protected override bool DeleteListItemById(Item item, string listGUID, string parentSite) {
			return SharePointApiHandler.RemoveListItem(item);
		}

		// Moved to API Handler
		protected override bool DeleteListItemById(SPList list, Item item) {
			return SharePointApiHandler.RemoveListItem(item);
		}

		// Moved to API Handler
		protected override bool SetListItemSystemProperties(ListItem item, DateTime? createdDateVal,
														DateTime? lastModifiedVal, object author, object editor,
														DateTime discussionLastUpdated, string title) {
			throw new NotImplementedException("SetListItemSystemProperties not implemented");
		}

		// Moved to API Handler
		protected override XmlNode GetVersions(Item item, string fullItemUrl) {
			throw new Exception("Should not be implemented here.");
		}

		// Moved to API Handler
		protected override string GetDocumentParams(string fileUrl, PropertyCollection adjustedProperties) {
			throw new NotImplementedException("GetDocumentParams not implemented");
		}

		// Moved to API Handler
		protected override SPUser AddSiteUser(Site site, string userName, string roleName) {
			// The user is looked up by login name first and by display name only if that finds
			// nothing.
			SPUser user = site.GetUserByLoginName(userName) ?? site.GetUserByName(userName);
			// Drops this site's entry from the users cache that ConcreteGetUserCollectionFromSite
			// fills, so the next read goes back to the site.
			SiteUsersCache.Remove(site.Url);
			if (user == null) {
				// With IgnoreInvalidUserTypeValues set, a user that cannot be found only logs a
				// message and yields null.
				if (IgnoreInvalidUserTypeValues) {
					LogWriteLine("Could not find user {0} in site object with url: {1}. Ignoring Missing user. " + Branding.Branding.ProductName +" user value will be used.",
								 userName, site.Url);
					return null;
				}
				LogWriteLine("Could not find user {0} in site object with url: {1}. Ignoring Missing user.", userName,
							 site.Url);
			}
			if (user != null || !IgnoreInvalidUserTypeValues) {
				try {
					AddUserToSite(site, user);
				} catch {
					// If adding the user fails, ignore mode logs and returns null; otherwise the
					// original exception is rethrown.
					if (IgnoreInvalidUserTypeValues) {
						LogWriteLine("Failed to add user {0} to site {1}, IGNORING and setting empty user value to property",
									 userName, site.Url);
						return null;
					}
					throw;
				}
				return user;
			}
			return null;
		}

		// Moved to API Handler
		protected override void SetSiteTitleAndDesc(string siteUrl, uint lcid, string title,
												string description, bool inheritNavigation) {
			// The argument checks throw inside the try, so callers receive the TalnelioException
			// built by CreateAndLog, not a bare ArgumentNullException. A null description is sent
			// as an empty string.
			try {
				if (String.IsNullOrEmpty(siteUrl)) {
					throw new ArgumentNullException("siteUrl");
				}
				if (String.IsNullOrEmpty(title)) {
					throw new ArgumentNullException("title");
				}
				if (description == null) {
					description = String.Empty;
				}
				LogWriteLine("Setting Tile '{0}' and Description '{1}' for site '{2}'", title, description, siteUrl);
				if (!SetSiteTitleAndDescription(siteUrl, title, description, inheritNavigation)) {
					throw new SPS2003HandlerException("Failed to update site Title and Description");
				}
			} catch (Exception ex) {
				throw TalnelioException.CreateAndLog("SPRemoteHandler", ex, "Failed to update title and description for site: {0}", siteUrl);
			}
		}

		// Moved to API Handler
		protected override string CreateRootSite(Site site, SPWebTemplate webTemplate, string portalUrl, string portalName) {
			throw new NotImplementedException("CreateRootSite not implemented");
		}

		// Moved to API Handler
		protected override void SettingRootSitePermissions(Site site) {
			// Only the parts that are present on the site model are pushed: cross-site groups,
			// then role definitions.
			if (site.CrossSiteGroups != null) {
				SetCrossSiteGroupCollectionInSite(site);
			}
			if (site.RoleDefinitions != null) {
				UpdateRoleDefinitionsInSite(site);
			}
		}

		// Moved to API Handler
		protected override Site CreateSubSite(Site site, SPWebTemplate webTemplate, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId) {
			LogER("Creating new Site '{0}'", site.Url);
			// The web is created from the template name before any group work, because group
			// association targets the new site.
			CreateSubSite(site, webTemplate.Name);
			try {
				// Each of Owners, Members and Visitors is associated and created only when its
				// SpsId is not a GUID. Any failure in this block is swallowed, so the site is
				// still returned.
				if (site.Owners != null && !Utils.IsGuid(site.Owners.SpsId)) {
					SetSiteGroupAssociation(site, site.Owners, SPWebGroupType.Owner);
					SetSiteGroupCreation(site, site.Owners);  // create groups if needed
				}
				if (site.Members != null && !Utils.IsGuid(site.Members.SpsId)) {
					SetSiteGroupAssociation(site, site.Members, SPWebGroupType.Member);
					SetSiteGroupCreation(site, site.Members);  // create groups if needed
				}
				if (site.Visitors != null && !Utils.IsGuid(site.Visitors.SpsId)) {
					SetSiteGroupAssociation(site, site.Visitors, SPWebGroupType.Visitor);
					SetSiteGroupCreation(site, site.Visitors);  // create groups if needed
				}
			} catch {
			}
			// Users, role definitions and permissions are read from the site only when the model
			// lacks them, so values supplied by the caller are kept.
			if (site.SiteUsers == null) {
				site.SiteUsers = GetUserCollectionFromSite(site, false);
			}
			if (site.RoleDefinitions == null) {
				site.RoleDefinitions = SharePointApiHandler.GetRoleDefinitionsForSite(site);
			}
			if (site.Permissions == null) {
				site.Permissions = GetPermissionCollection(site);
			}
			return site;
		}

		// Moved to API Handler
		protected override string ConcreteAddAttachments(Item item, string filename, byte[] data) {
			throw new NotImplementedException("ConcreteAddAttachments not implemented");
		}

		// Moved to API Handler
		protected override void AddRole(Site site, SPRole role, int permissionMask) {
			// The int mask is widened to ulong with sign extension, so -1 becomes
			// 0xFFFFFFFFFFFFFFFF.
			SharePointApiHandler.AddRoleDef(site.Url, role.Name, role.Description, (ulong)permissionMask);
		}

		// Moved to API Handler
		protected override void RemoveRole(Site site, string roleName) {
			SharePointApiHandler.RemoveRoleDefinition(site, roleName);
		}

		// Moved to API Handler
		protected override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName) {
			SharePointApiHandler.AddUserCollectionToRole(site, usersToAdd, roleName);
		}

		// Moved to API Handler
		protected override void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName) {
			SharePointApiHandler.RemoveUserCollectionfromRole(site, usersToDelete, roleName);
		}

		// Moved to API Handler
		protected override void AddGroupToRole(Site site, SPGroup group, string roleName) {
			SharePointApiHandler.AddGroupToRole(site, group, roleName);
		}

		// Moved to API Handler
		protected override void RemoveGroupFromRole(Site site, SPGroup group, string roleName) {
			SharePointApiHandler.RemoveGroupFromRole(site, group, roleName);
		}

		// Moved to API Handler
		protected override void UpdateRoleInfo(Site site, string strOldRoleName, string strRoleName,
										   string strDescription, int permissionMask) {
			Log.WriteLine(LogLevel.DBG, "SPRemoteHandler", "Updating Role Info. OldName: '{0}', NewName: '{1}', Desc.: '{2}' \r\nPermissions '{3}'", strOldRoleName, strRoleName, strDescription, permissionMask.ToString());
			try {
				// Name carries the old role name so the handler can find the existing definition,
				// and strRoleName is passed as the new name. Failures are logged at debug level
				// and swallowed.
				SharePointApiHandler.UpdateRoleDefinition(site, new SPRoleDefinition {
					Name = strOldRoleName,
					Description = strDescription,
					BasePermissions = (SPBasePermissions)permissionMask
				}, strRoleName);
			} catch (Exception ex) {
				LogWriteLine(LogLevel.DBG, "Failed getting group collection from site with remote service.", ex);
			}
		}

		// Moved to API Handler
		protected override void SetSiteSecurityInheritance(Site site, bool inherit) {
			try {
				// Passing false breaks role inheritance (with true as the second argument);
				// passing true resets it. Failures are wrapped and logged as TalnelioException.
				if (!inherit) {
					BreakSiteRoleInheritance(site.Url, true);
				} else {
					ResetSiteRoleInheritance(site.Url);
				}
			} catch (Exception ex) {
				throw TalnelioException.CreateAndLog(base.ExecutionReport, "SPRemoteHandler", ex,
													"Failed to update Permission Inheritance for Site '{0}'",
													site.Url, ex);
			}
		}

		// Moved to API Handler
		protected override void ResetListInheritPermission(SPList list) {
			try {
				LogER("Updating List '{0}' to inherit permissions from the parent Web site.",
					  list.Name);
				ResetListRoleInheritance(list.ParentSite.Url, list.Guid);
			} catch (Exception ex) {
				throw TalnelioException.CreateAndLog("SPRemoteHandler", ex,
													"Failed to update List '{0}' to Inherit permissions from the parent Web site.",
													list.Url, ex);
			}
		}

		// Moved to API Handler
		protected override void BreakListInheritance(ISPSecurityElement listOrSite) {
			// Only SPList instances are handled; any other security element makes this a no-op.
			if (listOrSite is SPList) {
				try {
					BreakListRoleInheritance((listOrSite as SPList).ParentSite.Url,
											 (listOrSite as SPList).Guid, true);
				} catch (Exception ex) {
					LogWriteLine("Failed to break permission inheritance using remote handler", ex);
					throw;
				}
			}
		}

		#region Office365ApiHandler

		// Done using API Handler
		public SPWeb GetWeb(Site site, bool lite, bool readNavigation) {
			return SharePointApiHandler.GetWeb(site, lite, readNavigation);
		}

		// Moved to API Handler
		protected override uint GetWebProperties(Site site, SPWeb web, out string permissions,
											 out string strRoles, out string[] vRolesUsers,
											 out string[] vRolesGroups, bool readNavigation) {
			throw new Exception("Moved to SOAP API handler");
		}

		// Moved to SOAP API handler
		protected override XmlNode GetWeb(string siteUrl, string webUrl) {
			throw new Exception("Moved to SOAP API handler");
		}

		// Done with the API
		protected void MeetingWorkspaceHandler(Site site, bool lite) {
			SharePointApiHandler.MeetingWorkspaceHandler(site, lite);
		}

		// Moved to API Handler
		protected override void GetRolesAndRoleDefinitions(Site site, SPWeb web) {
			// The web and the site model share the same role-definition collection instance.
			web.RoleDefinitions = SharePointApiHandler.GetRoleDefinitionsForSite(site);
			site.RoleDefinitions = web.RoleDefinitions;
		}

		// Moved to API Handler
		protected override void GetWebSecurity(Site site, SPWeb web, string permissionsStr,
										   string strRoles, string[] vRolesUsers, string[] vRolesGroups,
										   SPPermissionCollection permissions, SPRoleCollection roles) {
			throw new Exception("Moved to SOAP API handler");
		}

		// Not implemented by default
		protected override Site GetRootSiteByToken(VirtualServer virtualServer, string siteUrlPath) {
			throw new NotImplementedException("GetRootSiteByToken not implemented");
		}

		// Moved to API Handler
		protected override XmlNode GetListXml(string siteUrl, string listName) {
			return SharePointApiHandler.GetListXml(siteUrl, listName);
		}

		// Moved to API Handler
		protected override void GetListPermissions(SPList newList) {
			SharePointApiHandler.GetPermissionCollection(newList);
		}

		// Done 
		protected override string GetListVersion(SPList list) {
			// Reads the Version attribute from the list XML, requesting the list by its GUID in
			// default string format.
			return GetListAttributeValue(GetListXml(list.ParentSite.Url, list.Guid.ToString()), "Version");
		}

		// Moved to API Handler 
		protected override Guid GetDefaultView(SPList list) {
			throw new NotImplementedException("GetDefaultView not implemented");
		}

		// Old Implementation 
		protected override string GetSPSDocId(SPList list, string itemUrl) {
			throw new NotImplementedException("GetSPSDocId not implemented");
		}

		// Done with API Handler
		protected override void BuildDiscussionItemsHierarchy(Dictionary<string, DiscussionItem> discussionItems, SPList list, bool readVersions) {
			// Each item is cast to MOSSDiscussionItem. Only root posts, where IsRootPost is "1",
			// trigger a read of the items under the folder at the post's URL.
			foreach (DiscussionItem itemTemp in discussionItems.Values) {
				MOSSDiscussionItem item = (MOSSDiscussionItem)itemTemp;
				// only need to find and add the root posts
				if (item.GetProperty("IsRootPost").Value.ToString() == "1") {
					Folder folder = new Folder {Url = item.Url};
					ItemCollection icItems = GetItemsAndProperties(list, folder, item.Properties, readVersions, false);

					foreach (MOSSDiscussionItem currentItem in icItems) {
						// A reply whose parent is found in the same result is attached to that
						// parent; any other reply is attached directly to the root post.
						MOSSDiscussionItem parentItem = currentItem.FindParentInList(icItems);
						if (parentItem != null) {
							// parent found in the list, add the current item as its child
							parentItem.AddChild(currentItem);
						} else {
							// no parent found, add the current item as a child of the root post
							item.AddChild(currentItem);
						}
					}
				}
			}
		}

		// Moved to API Handler
		protected override bool HandleItemVersions(SPList list, Dictionary<string, Item> items, Item newItem,
											   Dictionary<string, DiscussionItem> discussionItems, bool dontAddDirectlyToItems, bool readAllVersions) {
			// Entries are keyed by Id and Version joined with "|"; for example, item 7 at version
			// 3 becomes "7|3".
			ItemCollection tempItems = GetItemVersions(newItem, readAllVersions);
			if (newItem is Folder) {
				// A folder adds only its first version row, or the item itself when there are no
				// rows. Dictionary.Add throws if that key is already present.
				Item itm = (tempItems.Count > 0) ? tempItems[0] : newItem;
				items.Add(itm.Id + "|" + itm.Version, itm);
			} else {
				foreach (Item tempItem in tempItems) {
					// The version row matching the current item's version takes the current item's
					// attachments.
					if (tempItem.Version == newItem.Version) {
						((ListItem)tempItem).Attachments = ((ListItem)newItem).Attachments;
					}

					// On a discussion board, rows go into discussionItems (first key wins) instead
					// of items, and the caller is told not to add the item directly.
					if (list.BaseType == SPBaseType.DiscussionBoard && newItem is DiscussionItem) {
						// fix for discussion board hierarchy problem
						dontAddDirectlyToItems = true;
						string key = tempItem.Id + "|" + tempItem.Version;
						if (!(discussionItems.Keys.Contains(key))) {
							discussionItems.Add(key, (DiscussionItem)tempItem);
						}
					} else {
						// Other rows already present under the same key are skipped, so re-reading
						// versions does not throw.
						if (items.ContainsKey(tempItem.Id + "|" + tempItem.Version)) {
							continue;
						}
						items.Add(tempItem.Id + "|" + tempItem.Version, tempItem);
					}
				}
			}
			// Returns true whenever a discussion row was handled; otherwise it returns the flag
			// passed in.
			return dontAddDirectlyToItems;
		}

		// Moved to the API Handler
		protected override XmlElement CreateQueryNode(XmlDocument xmlDoc, SPList list, string queryOrderBy, bool readOnlyFolders) {
			// queryOrderBy is joined as raw text ahead of any Where clause, so it must be a
			// well-formed query fragment or empty.
			XmlElement query = xmlDoc.CreateElement("Query");
			// create the query node
			// This is a workaround -
			// GetListItems ignore the ViewAttributes="Scope = Recursive" child but retrieve the folders in the root when we wont recursive only
			// we query according to the values we want to get, helping reduce processing time (not retrieving all on every occasion)
			if (readOnlyFolders) {
				string pQueryString = queryOrderBy;
				// Folder-only reads keep rows whose FSObjType equals 1.
				pQueryString += "<Where><Eq><FieldRef Name=\"FSObjType\"/><Value Type=\"Integer\">1</Value></Eq></Where>";
				query.InnerXml = pQueryString;
			} else {
				string pQueryString = queryOrderBy;
				// A document library excludes FSObjType 1 rows; other list types get no Where
				// clause, so all their rows come back.
				if (list.BaseType == SPBaseType.DocumentLibrary) {
					pQueryString += "<Where><Neq><FieldRef Name=\"FSObjType\"/><Value Type=\"Integer\">1</Value></Neq></Where>";
				}
				query.InnerXml = pQueryString;
			}
			return query;
		}

		// Old Impl - it should not be implemented. Need necessary updates on API handler
		protected override XmlNode ConcreteGetAttachmentCollection(ListItem item) {
			throw new Exception("It should not be implemented. Need necessary updates on API handler");
		}

		// Moved to the API Handler
		protected override XmlNode GetUserCollectionXmlFromGroup(Site site, string groupName) {
			return SharePointApiHandler.GetUserCollectionXmlFromGroup(site, groupName);
		}

		// Moved to the API Handler
		public override SPUserCollection GetUserCollectionFromGroup(Site site, string groupName) {
			try {
				return SharePointApiHandler.GetUserCollectionFromGroup(site, groupName);
			} catch (Exception) {
				throw;
			}
		}

		// Moved to API Handler
		protected override SPUserCollection ConcreteGetUserCollectionFromSite(Site site) {
			try {
				// The fetched collection overwrites this site's cache entry. A failure is logged
				// and rethrown wrapped in a TalnelioException.
				var userCollection = SharePointApiHandler.GetSiteUsers(site);
				SiteUsersCache[site.Url] = userCollection;
				return userCollection;

			} catch (Exception e) {
				LogWriteLine("Failed to get user collection for site: '{0}'", site.Url, e);
				throw new TalnelioException(String.Format("Failed to get user collection for site: '{0}'", site.Url), e);
			}
		}

		// Moved to API Handler
		protected override SPUser GetUserByLoginName(string siteUrl, string userLoginName) {
			return SharePointApiHandler.GetUserDetail(siteUrl, userLoginName);
		}

		// Not implemented by default
		protected override List<string> GetAdminWebSites(IPAddress ip) {
			throw new NotImplementedException("GetAdminWebSites not implemented");
		}

		// Not implemented by default
		protected override VirtualServer GetVirtualServerById(string url, Guid virtualServerId) {
			throw new NotImplementedException("GetVirtualServerById not implemented");
		}

		protected override Dictionary<string, VirtualServer> GetVirtualServers() {
			Dictionary<string, VirtualServer> virtualServers = new Dictionary<string, VirtualServer>();
			// Returns a single virtual server named by SPSServerDomainName, with a fresh random
			// GUID on each call. The default post limit is 250 × 1024³ = 268,435,456,000 bytes.
			VirtualServer virtualServer = new VirtualServer(Guid.NewGuid(), NetworkConfig.SPSServerDomainName,NetworkConfig.SPSServerDomainName) {
				MaxFilePostSize = 268435456000L,
			};
				
			if (IsOnPremiseAsOnline) {
				try {
					// 10 × 1024³ = 10,737,418,240 bytes.
					virtualServer.MaxFilePostSize = 10L * 1024L * 1024L * 1024L;  // Office 365 maximum for single file size post
					// The empty list is set before the file is read, so a failure below leaves no
					// blocked extensions while the lowered size limit stays in place.
					virtualServer.BlockedFileExtensions = new List<string>();
					XmlDocument ndListTemplateXml = new XmlDocument();
					ndListTemplateXml.Load(_customTemplateXml);
					// BlockedExtensions.xml is expected in the folder named by the path attribute
					// on the root of the custom template XML.
					string blockedExtensionsFilePath = Path.Combine(XmlUtils.GetNodeAttrStr(ndListTemplateXml.DocumentElement, "path"),
																"BlockedExtensions.xml");
					virtualServer.BlockedFileExtensions = FileUtil.GetBlockedExtensionsFromFile(blockedExtensionsFilePath);
				} catch (Exception blockedEx) {
					LogERError("Failed to read Blocked file extensions.", blockedEx);
				}
			}
			// The dictionary key is the lowercased URL.
			virtualServers.Add(virtualServer.Url.ToLower(), virtualServer);
			return virtualServers;
		}

		// Done with API Handler
		protected override XmlNode GetRoleInfo(Site site, string roleName) {
			throw new Exception("Should not be implemented here.Call Dana");
		}

		// Not implemented by default
		protected override XmlNode GetUserCollectionFromRole(Site site, SPRole role) {
			throw new NotImplementedException("GetUserCollectionFromRole not implemented");
		}

		// Not implemented by default
		protected override XmlNode GetUserCollectionFromRole(Site site, string roleName) {
			throw new NotImplementedException("GetUserCollectionFromRole not implemented");
		}

		// Not implemented by default
		protected override XmlNode GetGroupCollectionFromRole(Site site, string roleName) {
			throw new NotImplementedException("GetGroupCollectionFromRole not implemented");
		}

		// Moved to API Handler
		protected override SPGroup GetGroupInfo(Site site, string groupName) {
			try {
				return SharePointApiHandler.GetGroupInfo(site, groupName);
			} catch (Exception exc) {
				LogWriteLine("Failed to get group info for site: '{0}' group name: '{1}'", site.Url, groupName, exc);
				// Errors are logged and converted to a FaultException<ExceptionDetail> that
				// carries the original message.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
		}

		// Not implemented by default
		protected override XmlNode GetRoleCollectionFromWeb(Site site) {
			throw new NotImplementedException("GetRoleCollectionFromWeb not implemented");
		}

		// Moved to API Handler
		protected override SPGroupCollection GetGroupCollectionFromSite(Site site, bool isPartial = false) {
			try {
				return SharePointApiHandler.GetSiteGroups(site,isPartial);
			} catch (Exception exc) {
				LogWriteLine("Failed to get group collection for site: '{0}'", site.Url, exc);
				// Errors are logged and then rethrown unchanged.
				throw;
			}
		}

		// Not implemented by default
		protected override XmlNode GetGroupCollectionFromWeb(Site site) {
			throw new NotImplementedException("GetGroupCollectionFromWeb not implemented");
		}

		// moved to API Handler
		protected override uint GetSiteAndWeb(string url, out string siteUrl, out string webUrl) {
			throw new Exception("Moved to SOAP API handler");
		}

		// Possibly used Only by the Policy/Core Logic
		protected override bool UrlExists(string url) {
			// Checks the URL with the process default credentials cast to NetworkCredential.
			return new WebUtils((NetworkCredential)CredentialCache.DefaultCredentials, null).UrlExists(url);
		}

		// Implemented by default and not yet Used anywhere
		protected override bool ReadListsFolders(SPList list) {
			// Returns true for every list, so folder reading applies to all of them.
			return true;
		}

		// Not used.
		public override TzSPWebPartCollection GetPageWebParts(string siteUrl, string pageUrl, string listGuid, string webRelativeUrl, string owner, out string[] errors) {
			throw new NotImplementedException("GetPageWebParts not implemented");
		}

		#endregion
	}
}
