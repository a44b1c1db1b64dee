/*
 * SharePoint helpers for a content deployment: opening sites and webs with elevated rights or as a
 * given user, resolving users and groups, saving items without creating new versions, turning
 * source identifiers into target item IDs, cleaning names, and rewriting links in HTML and
 * related-item JSON. Source XML is stored under the property key from wd(25207) on webs and items.
 * GetSourceXml, FindItemBySourceId and FindItemBySourceKey read it back to match source items with
 * deployed ones. The static UrlMappings table feeds ResolveMappedUrl, which GetOrEnsureUser and
 * GetPrincipal call before every lookup. UpdateItemVersion picks among SystemUpdate, the
 * reflective UpdateInternal and UpdateOverwriteVersion, and skipInternalUpdate can turn the
 * reflective path into a no-op. The OpenWeb methods leave the SPSite they create open, and
 * DisposeWebAndSite disposes the web and its Site together.
 */
using HtmlAgilityPack;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2007Handler;
using CalneNia;

internal partial class SharePointHelper
{
	/// <summary>
	/// When true, UpdateInternal returns at once and saves nothing, so a ForceCheckout save in
	/// UpdateItemVersion becomes a no-op.
	/// </summary>
	private static bool skipInternalUpdate;

	/// <summary>
	/// Maps a scope key to a replacement value for principal names. When it is null,
	/// ResolveMappedUrl returns its input unchanged.
	/// </summary>
	internal static Dictionary<string, string> UrlMappings;

	/// <summary>
	/// Returns false for a null node. If any selected node's text is not valid base-16, the catch
	/// also returns false. If no nodes match the XPath, the loop never runs and the result is true.
	/// </summary>
	internal static bool IsAllNodesHexZero(XmlNode node)
	{
		if (node == null)
		{
			return false;
		}
		try
		{
			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
			namespaceManager.AddNamespace(ResourceStrings.wd(28103), ResourceStrings.wd(28098));
			XmlNodeList nodes = node.SelectNodes(ResourceStrings.wd(28080), namespaceManager);
			bool allZero = true;
			// Each node's InnerXml is parsed as an unsigned base-16 number. For example, "0000"
			// counts as zero and "1A" as nonzero; the first nonzero value ends the scan.
			foreach (XmlNode child in nodes)
			{
				if (Convert.ToUInt32(child.InnerXml, 16) != 0u)
				{
					allZero = false;
					break;
				}
			}
			return allZero;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Calls an instance method by name through reflection, including non-public methods.
	/// BindingFlags.DeclaredOnly limits the search to members declared on the runtime type of
	/// target itself.
	/// </summary>
	internal static object InvokeInstanceMethod(object target, string method, params object[] parameters)
	{
		object result;
		try
		{
			result = target.GetType().InvokeMember(method, BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly, null, target, parameters);
		}
		catch (TargetInvocationException tie)
		{
			// Unwraps the reflection wrapper so callers catch the exception the invoked method
			// actually raised.
			throw tie.InnerException;
		}
		return result;
	}

	/// <summary>
	/// Saves an item through the list item's non-public UpdateInternal method. It probes for the
	/// 9-, 10- and 11-parameter overloads in that order and calls the first one that exists.
	/// bPreserveItemUIVersion is passed only to the 10- and 11-parameter forms, and the
	/// 11-parameter form always gets false as its last argument. If none of the three exists, it
	/// throws MissingMethodException.
	/// </summary>
	internal static void UpdateInternal(SPListItem listItem, bool bSystem, bool bPreserveItemVersion, Guid newGuidOnAdd, bool bMigration, bool bPublish, bool bNoVersion, bool bCheckOut, bool bCheckin, bool suppressAfterEvents, bool bPreserveItemUIVersion)
	{
		if (skipInternalUpdate)
		{
			return;
		}
		Type t = typeof(bool);
		Type[] types = new Type[]
		{
			t,
			t,
			typeof(Guid),
			t,
			t,
			t,
			t,
			t,
			t
		};
		// GetMethod matches the exact parameter types in types, so the overload is found only when
		// its signature has exactly these nine Boolean/Guid slots in this order.
		if (listItem.GetType().GetMethod("UpdateInternal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.InvokeMethod, null, types, null) != null)
		{
			InvokeInstanceMethod(listItem, "UpdateInternal", new object[]
			{
				bSystem,
				bPreserveItemVersion,
				newGuidOnAdd,
				bMigration,
				bPublish,
				bNoVersion,
				bCheckOut,
				bCheckin,
				suppressAfterEvents
			});
			return;
		}
		Log.WriteLine(LogLevel.Debug, "WSSUtils.UpdateInternal", "No update method with 9 parameters.");
		types = new Type[]
		{
			t,
			t,
			typeof(Guid),
			t,
			t,
			t,
			t,
			t,
			t,
			t
		};
		if (listItem.GetType().GetMethod("UpdateInternal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.InvokeMethod, null, types, null) != null)
		{
			InvokeInstanceMethod(listItem, "UpdateInternal", new object[]
			{
				bSystem,
				bPreserveItemVersion,
				newGuidOnAdd,
				bMigration,
				bPublish,
				bNoVersion,
				bCheckOut,
				bCheckin,
				suppressAfterEvents,
				bPreserveItemUIVersion
			});
			return;
		}
		Log.WriteLine(LogLevel.Debug, "WSSUtils.UpdateInternal", "No update method with 10 parameters.");
		types = new Type[]
		{
			t,
			t,
			typeof(Guid),
			t,
			t,
			t,
			t,
			t,
			t,
			t,
			t
		};
		if (listItem.GetType().GetMethod("UpdateInternal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.InvokeMethod, null, types, null) != null)
		{
			InvokeInstanceMethod(listItem, "UpdateInternal", new object[]
			{
				bSystem,
				bPreserveItemVersion,
				newGuidOnAdd,
				bMigration,
				bPublish,
				bNoVersion,
				bCheckOut,
				bCheckin,
				suppressAfterEvents,
				bPreserveItemUIVersion,
				false
			});
			return;
		}
		Log.WriteLine(LogLevel.Debug, "WSSUtils.UpdateInternal", "No update method with 11 parameters.");
		throw new MissingMethodException("UpdateInternal");
	}

	/// <summary>
	/// Checks a file in through its non-public VirtualCheckIn method, which takes the comment,
	/// check-in type, migration flag and the principal recorded as the one checking in. Exceptions
	/// from that method reach the caller unwrapped.
	/// </summary>
	internal static void CheckInFile(SPFile file, string checkInComment, SPCheckinType checkinType, bool bSubMigration, SPPrincipal userToCheckIn)
	{
		InvokeInstanceMethod(file, "VirtualCheckIn", new object[]
		{
			checkInComment,
			checkinType,
			bSubMigration,
			userToCheckIn
		});
	}

	/// <summary>
	/// Any lookup failure, including an unknown login, is logged and rethrown as a WCF
	/// FaultException that carries the original exception's message.
	/// </summary>
	internal static int GetUserId(SPWeb web, string loginName)
	{
		try
		{
			return web.SiteUsers[loginName].ID;
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(28594), new object[] { loginName, web.Url, ex });
			throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
		}
	}

	/// <summary>
	/// Only document libraries can report checked-out files. For any other list type the answer is
	/// false without a lookup.
	/// </summary>
	internal static bool IsItemCheckedOut(SPList list, int listItemID)
	{
		if (list is SPDocumentLibrary)
		{
			foreach (SPCheckedOutFile ofFile in (list as SPDocumentLibrary).CheckedOutFiles)
			{
				if (ofFile.ListItemId == listItemID)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the item for Id in a document library. If another user has the file checked out, the
	/// item is loaded through a site opened with that user's token. Non-library lists raise
	/// DeployerException.
	/// </summary>
	internal static SPListItem GetListItemById(SPList list, int Id)
	{
		// Builds a display name for logs. It uses the root folder's server-relative URL, or the
		// parent web URL plus the list title when there is no root folder.
		string name = ((list.RootFolder == null) ? (list.ParentWebUrl + "/" + list.Title) : list.RootFolder.ServerRelativeUrl);
		LogHelper.LogMessage(ResourceStrings.wd(28513), new object[] { Id, name });
		if (!(list is SPDocumentLibrary))
		{
			throw new DeployerException(ResourceStrings.wd(28449), new object[] { name });
		}
		foreach (SPCheckedOutFile checkedOutFile in (list as SPDocumentLibrary).CheckedOutFiles)
		{
			if (checkedOutFile.ListItemId != Id)
			{
				continue;
			}
			// If the current user holds the checkout, the plain lookup already sees the
			// checked-out state, so no second site is needed.
			if (list.ParentWeb.CurrentUser == checkedOutFile.CheckedOutBy)
			{
				return list.GetItemById(Id);
			}
			// The site and web opened here stay open, since the returned item belongs to them.
			SPSite site = new SPSite(list.ParentWeb.Site.ID, checkedOutFile.CheckedOutBy.UserToken);
			return site.OpenWeb(list.ParentWeb.ID).Lists[list.ID].GetItemById(Id);
		}
		return list.GetItemById(Id);
	}

	/// <summary>
	/// Loads an item with elevated privileges. For document libraries, if the plain lookup fails or
	/// returns null, it retries through GetListItemById so that files checked out by other users
	/// are found. Failures outside the delegate are logged with the best available list URL and
	/// rethrown.
	/// </summary>
	internal static SPListItem GetListItemElevated(SPList list, int Id)
	{
		SPListItem result = null;
		try
		{
			SPListItem item = null;
			SPSecurity.RunWithElevatedPrivileges(delegate
			{
				if (list is SPDocumentLibrary)
				{
					try
					{
						item = list.GetItemById(Id);
						if (item == null)
						{
							throw new NullReferenceException(ResourceStrings.wd(18481));
						}
					}
					catch (Exception ex)
					{
						LogHelper.LogMessage(ResourceStrings.wd(18488), new object[] { Id, list.ID, ex });
						item = GetListItemById(list, Id);
					}
				}
				else
				{
					item = list.GetItemById(Id);
				}
			});
			result = item;
		}
		catch (Exception ex)
		{
			// Picks the root folder URL, then the default view URL, then the list GUID, whichever
			// is available first, for the log line.
			string url = (list.RootFolder != null) ? list.RootFolder.Url : (list.DefaultViewUrl ?? list.ID.ToString());
			LogHelper.LogMessage("Got the exception while getting the list item by id '{0}'. URL is '{1}'", new object[]
			{
				Id,
				url,
				ex
			});
			throw;
		}
		return result;
	}

	/// <summary>
	/// Expects a string whose text before the first ';' is a numeric user ID. For example,
	/// "12;anything" resolves to the site user with ID 12. A value equal to wd(24765), ignoring
	/// case, yields null. A null, empty or non-string value, or one with no ';' or a leading ';',
	/// throws SPException.
	/// </summary>
	internal static SPUser GetUserFromIdString(SPWeb web, object userObject)
	{
		string userIdLookup = userObject as string;
		if (string.IsNullOrEmpty(userIdLookup))
		{
			throw new SPException("Supplied value cannot be converted to SPUser.");
		}
		if (userIdLookup.Equals(ResourceStrings.wd(24765), StringComparison.InvariantCultureIgnoreCase))
		{
			return null;
		}
		int tokenPos = userIdLookup.IndexOf(';');
		if (tokenPos <= 0)
		{
			throw new SPException(string.Format(ResourceStrings.wd(24761), userIdLookup));
		}
		// int.Parse throws FormatException if the text before ';' is not a number.
		int userId = int.Parse(userIdLookup.Substring(0, tokenPos));
		return web.SiteUsers.GetByID(userId);
	}

	/// <summary>
	/// Resolves a login to a site user. It first applies UrlMappings, then tries the existing
	/// SiteUsers entry, and falls back to EnsureUser. A null or empty login yields null.
	/// </summary>
	internal static SPUser GetOrEnsureUser(SPWeb web, string loginName)
	{
		if (string.IsNullOrEmpty(loginName))
		{
			return null;
		}
		loginName = ResolveMappedUrl(loginName);
		try
		{
			SPUser tmpUser = web.SiteUsers[loginName];
			if (tmpUser != null)
			{
				return tmpUser;
			}
		}
		catch (Exception)
		{
		}
		// The user is read again from SiteUsers by the login name EnsureUser returned, so the
		// result is the site-collection user object rather than whatever EnsureUser handed back.
		SPUser user = web.EnsureUser(loginName);
		user = web.SiteUsers[user.LoginName];
		if (user == null)
		{
			LogHelper.LogMessage(ResourceStrings.wd(24692), new object[] { loginName, web.Url });
			throw new NullReferenceException(ResourceStrings.wd(24656));
		}
		return user;
	}

	/// <summary>
	/// Rewrites a two-part name split at StringSplits.BackSlash when its first part, or that part
	/// without a leading "|", is a key in UrlMappings. For example, with a mapping for "Scope",
	/// both "Scope" + separator + "user" and "|Scope" + separator + "user" become the wd(25049)
	/// format filled with the mapped value and "user". Anything else is logged and returned
	/// unchanged.
	/// </summary>
	public static string ResolveMappedUrl(string prop)
	{
		if (UrlMappings == null)
		{
			return prop;
		}
		string[] sArray = prop.Split(StringSplits.BackSlash);
		if (sArray.Length == 2)
		{
			string mapped;
			if (UrlMappings.TryGetValue(sArray[0], out mapped))
			{
				return BuildMappedUrl(sArray[0], mapped, sArray[1]);
			}
			if (sArray[0].StartsWith("|"))
			{
				string strTitle = sArray[0].Substring(sArray[0].IndexOf('|') + 1);
				if (UrlMappings.TryGetValue(strTitle, out mapped))
				{
					return BuildMappedUrl(sArray[0], mapped, sArray[1]);
				}
			}
		}
		LogHelper.LogMessage(ResourceStrings.wd(24612), new object[] { prop });
		return prop;
	}

	/// <summary>
	/// strScope is used only in the log line. The result is built from the mapped value and the
	/// principal part alone.
	/// </summary>
	private static string BuildMappedUrl(string strScope, string strGuid, string strPrincipal)
	{
		LogHelper.LogMessage(ResourceStrings.wd(25068), new object[] { strScope, strGuid });
		return string.Format(ResourceStrings.wd(25049), strGuid, strPrincipal);
	}

	/// <summary>
	/// Same resolution order as GetOrEnsureUser, with one added step: after a failed site-user
	/// lookup it tries a site group of that name. So a group wins over ensuring a new user, while
	/// an existing user wins over a group.
	/// </summary>
	internal static SPPrincipal GetPrincipal(SPWeb web, string loginName)
	{
		if (string.IsNullOrEmpty(loginName))
		{
			return null;
		}
		loginName = ResolveMappedUrl(loginName);
		try
		{
			SPUser tmpUser = web.SiteUsers[loginName];
			if (tmpUser != null)
			{
				return tmpUser;
			}
		}
		catch (Exception)
		{
		}
		try
		{
			SPGroup group = web.SiteGroups[loginName];
			if (group != null)
			{
				return group;
			}
		}
		catch (Exception)
		{
		}
		SPUser user = web.EnsureUser(loginName);
		user = web.SiteUsers[user.LoginName];
		if (user == null)
		{
			LogHelper.LogMessage(ResourceStrings.wd(24692), new object[] { loginName, web.Url });
			throw new NullReferenceException(ResourceStrings.wd(24656));
		}
		return user;
	}

	/// <summary>
	/// Cancels the list's default content-approval workflow instances on the item. Nothing happens
	/// when the list has no such workflow, or when the current user lacks the combined
	/// approve-and-edit permissions. The cancel loop itself runs elevated.
	/// </summary>
	internal static void CancelContentApprovalWorkflows(SPListItem item)
	{
		SPList list = item.ParentList;
		if (list.DefaultContentApprovalWorkflowId == Guid.Empty)
		{
			return;
		}
		if (!item.DoesUserHavePermissions(SPBasePermissions.ApproveItems | SPBasePermissions.EditListItems))
		{
			return;
		}
		SPSecurity.RunWithElevatedPrivileges(delegate
		{
			foreach (SPWorkflow workflow in item.Workflows)
			{
				if (workflow.ParentAssociation.Id != list.DefaultContentApprovalWorkflowId)
				{
					continue;
				}
				SPWorkflowManager.CancelWorkflow(workflow);
				LogHelper.LogMessage(ResourceStrings.wd(18658), new object[] { workflow.WebId, item.Title, item.Url });
			}
		});
	}

	/// <summary>
	/// Collects the lowercased internal names of multi-value fields: user and lookup fields that
	/// allow multiple values, plus fields whose TypeDisplayName equals wd(24993) and that allow
	/// multiple values.
	/// </summary>
	internal static List<string> GetFieldInternalNames(SPList list)
	{
		List<string> names = new List<string>();
		foreach (SPField field in list.Fields)
		{
			bool isMultiValue = (field.Type == SPFieldType.User && ((SPFieldLookup)field).AllowMultipleValues)
				|| (field.Type == SPFieldType.Lookup && ((SPFieldLookup)field).AllowMultipleValues)
				|| (field.TypeDisplayName == ResourceStrings.wd(24993) && ((SPFieldLookup)field).AllowMultipleValues);
			if (isMultiValue)
			{
				names.Add(field.InternalName.ToLower());
			}
		}
		return names;
	}

	/// <summary>
	/// Takes the path part of an absolute URL: everything from the first '/' found at least two
	/// characters after the wd(25010) marker. One trailing '/' is dropped unless the path is a
	/// single character, so "/sites/a/" becomes "/sites/a" and "/" stays "/". With no such '/', it
	/// returns wd(28519). A missing marker, or a marker at the last two positions, throws
	/// ArgumentException.
	/// </summary>
	internal static string GetSiteRelativePath(string url)
	{
		int schemeIndex = url.IndexOf(ResourceStrings.wd(25010));
		if (schemeIndex < 0 || schemeIndex == url.Length - 2)
		{
			throw new ArgumentException();
		}
		int pathIndex = url.IndexOf('/', schemeIndex + 2);
		if (pathIndex < 0)
		{
			return ResourceStrings.wd(28519);
		}
		string path = url.Substring(pathIndex);
		if (path.Length > 1 && path[path.Length - 1] == '/')
		{
			return path.Substring(0, path.Length - 1);
		}
		return path;
	}

	internal static SPWeb OpenWeb(string webUrl)
	{
		return OpenWebAsUser(webUrl, null);
	}

	/// <summary>
	/// Opens a web by URL inside RunWithElevatedPrivileges. The SPSite uses the user's token when
	/// one is given, otherwise the elevated context. If the web at the decoded path does not exist,
	/// the site's root web is used instead, and if that does not exist either, SPException is
	/// thrown. The SPSite is left open for the returned web, and DisposeWebAndSite releases both.
	/// </summary>
	internal static SPWeb OpenWebAsUser(string webUrl, SPUser user)
	{
		SPWeb web = null;
		SPSecurity.RunWithElevatedPrivileges(delegate
		{
			SPSite site;
			if (user != null && user.UserToken != null)
			{
				site = new SPSite(webUrl, user.UserToken);
			}
			else
			{
				site = new SPSite(webUrl);
			}
			// Unsafe updates are enabled on both the site and the web, so callers can write
			// without a form digest.
			site.AllowUnsafeUpdates = true;
			web = site.OpenWeb(GetSiteRelativePath(HttpUtility.UrlDecode(webUrl)));
			if (web == null)
			{
				throw new NullReferenceException(string.Format(ResourceStrings.wd(18645), webUrl));
			}
			if (!web.Exists)
			{
				web = site.OpenWeb();
			}
			if (web == null)
			{
				throw new NullReferenceException(string.Format(ResourceStrings.wd(18645), webUrl));
			}
			if (!web.Exists)
			{
				throw new SPException(string.Format(ResourceStrings.wd(18655), webUrl));
			}
			web.AllowUnsafeUpdates = true;
		});
		return web;
	}

	internal static SPWeb OpenWebById(string webUrl, Guid webId)
	{
		SPWeb web = null;
		SPSecurity.RunWithElevatedPrivileges(delegate
		{
			// The site stays open with the web it opened, which is returned to the caller.
			SPSite site = new SPSite(webUrl) { AllowUnsafeUpdates = true };
			{
				web = site.OpenWeb(webId);
				if (web == null)
				{
					throw new NullReferenceException(string.Format(ResourceStrings.wd(18645), webUrl));
				}
				if (!web.Exists)
				{
					web = site.OpenWeb();
				}
				if (web == null)
				{
					throw new NullReferenceException(string.Format(ResourceStrings.wd(18645), webUrl));
				}
				if (!web.Exists)
				{
					throw new SPException(string.Format(ResourceStrings.wd(18623), webUrl, webId));
				}
				web.AllowUnsafeUpdates = true;
			}
		});
		return web;
	}

	internal static SPSite OpenSite(string siteUrl)
	{
		return OpenSiteAsUser(siteUrl, null);
	}

	/// <summary>
	/// Creates the SPSite inside the elevated block. Without a user token, the returned site
	/// carries the elevated identity; with a token, it acts as that user. The caller owns and
	/// disposes the site.
	/// </summary>
	internal static SPSite OpenSiteAsUser(string siteUrl, SPUser user)
	{
		SPSite site = null;
		SPSecurity.RunWithElevatedPrivileges(delegate
		{
			if (user != null && user.UserToken != null)
			{
				site = new SPSite(siteUrl, user.UserToken);
				return;
			}
			site = new SPSite(siteUrl);
		});
		return site;
	}

	/// <summary>
	/// When bFeatureCheck is set, SPSite.Exists must report the URL before SPSiteAdministration is
	/// constructed; otherwise an SPException is thrown.
	/// </summary>
	internal static SPSiteAdministration GetSiteAdministration(string siteUrl, bool bFeatureCheck)
	{
		if (bFeatureCheck)
		{
			if (!SPSite.Exists(new Uri(siteUrl)))
			{
				throw new SPException(SPResource.GetString("SiteAlreadyExists", new object[]
				{
					siteUrl
				}));
			}
		}
		return new SPSiteAdministration(siteUrl);
	}

	/// <summary>
	/// Disposes the web and then its Site. Any exception from either step is swallowed, so callers
	/// can use this in cleanup paths.
	/// </summary>
	internal static void DisposeWebAndSite(SPWeb web)
	{
		try
		{
			if (web != null)
			{
				web.Dispose();
			}
			if (web != null && web.Site != null)
			{
				web.Site.Dispose();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Replaces list and web placeholders through ReplaceListPlaceholders, then the item-ID
	/// placeholder. An item with ID 0, such as one not yet saved, keeps its ID placeholder text,
	/// while an item with ID 42 has it replaced with "42".
	/// </summary>
	internal static string ReplaceItemPlaceholders(string strSource, SPListItem listItem)
	{
		if (listItem == null)
		{
			return strSource;
		}
		strSource = ReplaceListPlaceholders(strSource, listItem.ParentList);
		if (listItem.ID != 0)
		{
			strSource = strSource.Replace(ResourceStrings.wd(24961), listItem.ID.ToString());
		}
		return strSource;
	}

	/// <summary>
	/// Runs the web replacement first, then swaps the list placeholder for the absolute URL of the
	/// list's root folder, built with the site's MakeFullUrl.
	/// </summary>
	internal static string ReplaceListPlaceholders(string strSource, SPList spList)
	{
		if (spList == null)
		{
			return strSource;
		}
		strSource = ReplaceWebPlaceholders(strSource, spList.ParentWeb);
		strSource = strSource.Replace(ResourceStrings.wd(24980), spList.ParentWeb.Site.MakeFullUrl(spList.RootFolder.ServerRelativeUrl));
		return strSource;
	}

	internal static string ReplaceWebPlaceholders(string strSource, SPWeb oWeb)
	{
		if (oWeb == null)
		{
			return strSource;
		}
		return strSource.Replace(ResourceStrings.wd(24984), oWeb.Url);
	}

	/// <summary>
	/// Wraps value in the wd(24915) prefix and wd(24835) suffix only when three things hold: the
	/// item's web carries the source property wd(24940), that source XML's store type equals
	/// wd(24907) ignoring case, and the local farm build's major version is 14. In every other case
	/// the value is returned untouched.
	/// </summary>
	internal static string FormatIfVersion14(string value, SPListItem listItem)
	{
		SPWeb web = listItem.ParentList.ParentWeb;
		string sourceXml = string.Empty;
		if (web.Properties.ContainsKey(ResourceStrings.wd(24940)))
		{
			sourceXml = web.Properties[ResourceStrings.wd(24940)];
		}
		if (string.IsNullOrEmpty(sourceXml) || string.Compare(GetSourceInfoStoreType(sourceXml), ResourceStrings.wd(24907), StringComparison.InvariantCultureIgnoreCase) != 0)
		{
			return value;
		}
		Version buildVersion = SPFarm.Local.BuildVersion;
		if (buildVersion != null && buildVersion.Major == 14)
		{
			StringBuilder strData = new StringBuilder();
			strData.Append(ResourceStrings.wd(24915));
			strData.Append(value);
			strData.Append(ResourceStrings.wd(24835));
			return strData.ToString();
		}
		return value;
	}

	/// <summary>
	/// Creates a role definition with full permissions, whose name is the wd(25337) prefix plus a
	/// fresh GUID so that repeated calls never collide. It is bound to the user on the web and
	/// saved with web.Update. The definition object is built before elevation; the add and
	/// assignment run elevated.
	/// </summary>
	internal static SPRoleDefinition CreateRoleDefinition(SPWeb web, SPUser user)
	{
		LogHelper.LogMessage(ResourceStrings.wd(24842), new object[] { user.ToString(), web.Url });
		SPRoleDefinition roleDefinition = new SPRoleDefinition();
		roleDefinition.Name = ResourceStrings.wd(25337) + Guid.NewGuid().ToString();
		roleDefinition.Description = ResourceStrings.wd(25294);
		roleDefinition.BasePermissions = SPBasePermissions.FullMask;
		SPSecurity.RunWithElevatedPrivileges(delegate
		{
			web.RoleDefinitions.Add(roleDefinition);
			SPRoleAssignment roleAssignment = new SPRoleAssignment(user);
			roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
			web.RoleAssignments.Add(roleAssignment);
			web.Update();
			LogHelper.LogMessage(ResourceStrings.wd(18531), new object[] { roleDefinition.Name });
		});
		return roleDefinition;
	}

	/// <summary>
	/// Translates a "sourceId&lt;separator&gt;text" lookup value into the target list's form. For
	/// example, if the item whose source id is "S1" now has ID 7, the result is "7" + wd(25819) +
	/// "text". Values without the separator, or that do not split into exactly two non-empty parts,
	/// are returned as-is. When no matching item is found, the result is an empty string.
	/// </summary>
	internal static string ResolveLookupValue(SPWeb web, string listId, string strSource)
	{
		if (!strSource.Contains(ResourceStrings.wd(25819)))
		{
			return strSource;
		}
		string[] sValue = strSource.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
		if (sValue.Length != 2)
		{
			return strSource;
		}
		string sourceId = sValue[0];
		string retVal = sValue[1];
		SPListItem listItem = FindLookupItem(web, listId, sourceId);
		if (listItem != null)
		{
			return string.Concat(listItem.ID, ResourceStrings.wd(25819), retVal);
		}
		return string.Empty;
	}

	/// <summary>
	/// Same translation as ResolveLookupValue, but searches the given list directly instead of
	/// opening a list by GUID from the web.
	/// </summary>
	internal static string ResolveListLookupValue(SPWeb web, SPList spList, string strSource)
	{
		if (!strSource.Contains(ResourceStrings.wd(25819)))
		{
			return strSource;
		}
		string[] sValue = strSource.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
		if (sValue.Length != 2)
		{
			return strSource;
		}
		string sourceId = sValue[0];
		string retVal = sValue[1];
		SPListItem listItem = FindItemBySourceId(spList, sourceId);
		if (listItem != null)
		{
			return string.Concat(listItem.ID, ResourceStrings.wd(25819), retVal);
		}
		return string.Empty;
	}

	/// <summary>
	/// Builds a lookup value pointing to the item itself. The item must already have an ID, and the
	/// field must look up wd(30898) or the item's own list by GUID. The value must split into at
	/// least two parts whose first part equals wd(30911), ignoring case. For example, item 15 with
	/// parts [wd(30911), "Title"] gives "15" + wd(25819) + "Title".
	/// </summary>
	private static bool TryBuildSelfLookupValue(SPListItem item, SPFieldLookup field, string value, out string result)
	{
		result = string.Empty;
		if (item.ID <= 0)
		{
			return false;
		}
		if (string.Compare(field.LookupList, ResourceStrings.wd(30898), true) != 0)
		{
			if (!Utils.IsGuid(field.LookupList))
			{
				return false;
			}
			if (!object.Equals(new Guid(field.LookupList), item.ParentList.ID))
			{
				return false;
			}
		}
		string[] parts = value.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length <= 1)
		{
			return false;
		}
		if (string.Compare(parts[0], ResourceStrings.wd(30911), true) != 0)
		{
			return false;
		}
		result = string.Concat(item.ID, ResourceStrings.wd(25819), parts[1]);
		return true;
	}

	/// <summary>
	/// Expects exactly two parts split at StringSplits.Pipe, the second being a term GUID. It
	/// prefixes the whole original value with that term's WssId and the lookup separator. Any other
	/// part count gives an empty string, and a second part that is not a GUID throws
	/// FormatException.
	/// </summary>
	private static string ResolveTaxonomyTermValue(SPListItem item, string value)
	{
		string[] parts = value.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != 2)
		{
			return string.Empty;
		}
		Guid termId = new Guid(parts[1]);
		return string.Concat(DataUtils.GetIOC<IUtilities>().GetWssIdByTermId(item, termId), ResourceStrings.wd(25819), value);
	}

	/// <summary>
	/// Reads the web's source-XML property, deserializes it into a collection of generators keyed
	/// by GUID, and returns id + wd(30737) + the matching generator's XML. If the property or the
	/// key is missing, it returns an empty string. A non-GUID id throws, and every exception is
	/// logged and rethrown.
	/// </summary>
	public static string GetSourceXml(SPWeb web, string id)
	{
		try
		{
			LogHelper.LogMessage(ResourceStrings.wd(30905), new object[] { web.Url, id });
			LogHelper.LogMessage(ResourceStrings.wd(30791), new object[] { web.Url, web.Properties.Count });
			if (web.Properties.ContainsKey(ResourceStrings.wd(25207)))
			{
				SourceXmlGeneratorCollection generators = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[ResourceStrings.wd(25207)]);
				Guid key = new Guid(id);
				SourceXmlGenerator generator;
				if (generators.TryGetValue(key, out generator))
				{
					return id + ResourceStrings.wd(30737) + Utils.SerializeToXml(generator);
				}
			}
			return string.Empty;
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(30739), new object[] { web.Url, ex });
			throw;
		}
	}

	public static SPS2003BaseListSourceXmlGenerator GetListSourceGenerator(SPWeb web, SPList list)
	{
		string sourceXml = GetSourceXml(web, list.ID.ToString());
		if (string.IsNullOrEmpty(sourceXml))
		{
			return null;
		}
		// Keeps the text after the first '#'. If there is no '#', IndexOf gives -1 and the whole
		// string is kept.
		sourceXml = sourceXml.Substring(sourceXml.IndexOf('#') + 1);
		return Utils.DeserializeFromXml<SPS2003BaseListSourceXmlGenerator>(sourceXml);
	}

	private static string GetListSourceNodeText(SPWeb web, SPList list)
	{
		string sourceXml = GetSourceXml(web, list.ID.ToString());
		if (!string.IsNullOrEmpty(sourceXml))
		{
			sourceXml = sourceXml.Substring(sourceXml.IndexOf('#') + 1);
		}
		if (string.IsNullOrEmpty(sourceXml))
		{
			return string.Empty;
		}
		// Leaving XmlResolver null stops the parser from fetching external entities or DTDs while
		// loading stored XML; the same setting recurs below.
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		document.LoadXml(sourceXml);
		XmlNode node = document.DocumentElement.SelectSingleNode(ResourceStrings.wd(31189));
		if (node == null)
		{
			return string.Empty;
		}
		return node.InnerText;
	}

	public static string ExtractXmlNodeText(string xml)
	{
		if (string.IsNullOrEmpty(xml))
		{
			return string.Empty;
		}
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		document.LoadXml(xml);
		if (document.DocumentElement == null)
		{
			return string.Empty;
		}
		XmlNode node = document.DocumentElement.SelectSingleNode(ResourceStrings.wd(31189));
		if (node == null)
		{
			return string.Empty;
		}
		return node.InnerText;
	}

	/// <summary>
	/// Differs from ExtractXmlNodeText only in the XPath it selects, wd(31137) instead of
	/// wd(31189).
	/// </summary>
	public static string ExtractXmlNodeTextAlt(string xml)
	{
		if (string.IsNullOrEmpty(xml))
		{
			return string.Empty;
		}
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		document.LoadXml(xml);
		if (document.DocumentElement == null)
		{
			return string.Empty;
		}
		XmlNode node = document.DocumentElement.SelectSingleNode(ResourceStrings.wd(31137));
		if (node == null)
		{
			return string.Empty;
		}
		return node.InnerText;
	}

	/// <summary>
	/// Opens the list by GUID on the web and searches it by source id. An unknown list, a malformed
	/// GUID or a search error is logged and turns into null.
	/// </summary>
	private static SPListItem FindLookupItem(SPWeb web, string listId, string sourceId)
	{
		SPListItem result;
		try
		{
			SPList list = web.Lists[new Guid(listId)];
			if (list == null)
			{
				LogHelper.LogMessage(ResourceStrings.wd(31149), new object[0]);
				result = null;
			}
			else
			{
				result = FindItemBySourceId(list, sourceId);
			}
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(31113), new object[] { ex });
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Scans the list for the first item whose stored source XML has an id node (wd(31006)) equal
	/// to sourceId, ignoring case. Items without the property, or without the id node, are skipped.
	/// Any exception, such as malformed XML, ends the scan with null. The cost grows with the
	/// number of items, since each one's XML is parsed.
	/// </summary>
	private static SPListItem FindItemBySourceId(SPList list, string sourceId)
	{
		try
		{
			SPListItemCollection items;
			// Discussion boards are read through a query with extra view attributes and a query
			// string, so their items are retrieved differently from the plain Items collection
			// used for other lists.
			if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
			{
				SPQuery query = new SPQuery();
				query.ViewAttributes = query.ViewAttributes + ResourceStrings.wd(31093);
				query.Query = ResourceStrings.wd(31043);
				items = list.GetItems(query);
			}
			else
			{
				items = list.Items;
			}
			LogHelper.LogMessage(ResourceStrings.wd(31029), new object[] { list.Items.Count });
			foreach (SPListItem item in items)
			{
				if (!item.Properties.ContainsKey(ResourceStrings.wd(25207)))
				{
					continue;
				}
				object sourceXml = item.Properties[ResourceStrings.wd(25207)];
				LogHelper.LogMessage(ResourceStrings.wd(31460), new object[] { item.Url, sourceXml });
				XmlDocument document = new XmlDocument();
				document.XmlResolver = null;
				document.LoadXml(sourceXml.ToString());
				XmlNode idNode = document.DocumentElement.SelectSingleNode(ResourceStrings.wd(31006));
				if (idNode == null)
				{
					LogHelper.LogMessage(ResourceStrings.wd(31387), new object[] { item.Url });
					continue;
				}
				string itemSourceId = idNode.InnerText;
				if (string.Compare(sourceId, itemSourceId, true) != 0)
				{
					continue;
				}
				LogHelper.LogMessage(ResourceStrings.wd(31394), new object[] { item.Url });
				return item;
			}
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(31113), new object[] { ex });
			return null;
		}
		return null;
	}

	internal static void SystemUpdateItem(SPListItem listItem)
	{
		UpdateItemVersion(listItem, false);
	}

	/// <summary>
	/// Chooses how to save an item. For a non-library list with versioning, when keepVersion is
	/// false, an item that is published, or in draft with a moderation status other than draft, is
	/// saved with SystemUpdate, which adds no version. Otherwise, lists that force checkout go
	/// through the reflective UpdateInternal, and all remaining cases overwrite the current version
	/// inside an OverwriteScope.
	/// </summary>
	internal static void UpdateItemVersion(SPListItem listItem, bool keepVersion)
	{
		const int draftStatus = 3;
		bool useSystemUpdate = false;
		if (listItem.ParentList.BaseType != SPBaseType.DocumentLibrary && listItem.ParentList.EnableVersioning && !keepVersion)
		{
			SPFileLevel level = listItem.Level;
			if (level == SPFileLevel.Published)
			{
				useSystemUpdate = true;
			}
			else if (level == SPFileLevel.Draft)
			{
				if (listItem.ModerationInformation == null)
				{
					// Without moderation information, the status is read from the wd(31270) field
					// as text and compared with the constant 3. For example, a field value "3"
					// keeps useSystemUpdate false.
					string status = listItem[ResourceStrings.wd(31270)].ToString();
					useSystemUpdate = string.Compare(status, draftStatus.ToString(), true, CultureInfo.InvariantCulture) != 0;
				}
				else
				{
					useSystemUpdate = listItem.ModerationInformation.Status != SPModerationStatusType.Draft;
				}
			}
		}
		if (useSystemUpdate)
		{
			listItem.SystemUpdate(false);
			return;
		}
		if (listItem.ParentList.ForceCheckout)
		{
			UpdateInternal(listItem, false, true, Guid.Empty, true, false, true, false, false, false, false);
			return;
		}
		using (new OverwriteScope())
		{
			listItem.UpdateOverwriteVersion();
		}
	}

	/// <summary>
	/// Returns false for items without a file. It returns true when moderation is on and the item
	/// is Approved, or, when minor versions are on, when the file is at the Published level. A list
	/// with neither setting gives false.
	/// </summary>
	internal static bool IsPendingModeration(SPListItem listItem)
	{
		SPList list = listItem.ParentList;
		if (listItem.File == null)
		{
			return false;
		}
		if (list.EnableModeration && listItem.ModerationInformation != null && listItem.ModerationInformation.Status == SPModerationStatusType.Approved)
		{
			return true;
		}
		if (!list.EnableMinorVersions)
		{
			return false;
		}
		return listItem.File.Level == SPFileLevel.Published;
	}

	/// <summary>
	/// Reads an author and a date from a value dictionary. The author may be an SPUser, a login
	/// string resolved with GetOrEnsureUser, or an integer site-user ID. Resolution failures are
	/// logged and leave user null. The date may be a DateTime or a string parsed with the culture
	/// of the web's language ID. A string that cannot be parsed throws, because that parse is not
	/// caught.
	/// </summary>
	internal static void ExtractAuthorAndDate(SPWeb web, Dictionary<string, object> values, out SPUser user, out DateTime? date)
	{
		user = null;
		object userValue;
		if (values.TryGetValue(ResourceStrings.wd(25766), out userValue))
		{
			if (userValue is SPUser)
			{
				user = userValue as SPUser;
			}
			else if (userValue is string)
			{
				string loginName = userValue as string;
				try
				{
					user = GetOrEnsureUser(web, loginName);
				}
				catch (Exception ex)
				{
					LogHelper.LogMessage(ResourceStrings.wd(31280), new object[] { userValue, web.Url, ex });
				}
			}
			else if (userValue is int)
			{
				try
				{
					user = web.SiteUsers.GetByID((int)userValue);
				}
				catch (Exception ex)
				{
					LogHelper.LogMessage(ResourceStrings.wd(31741), new object[] { userValue, web.Url, ex });
				}
			}
		}
		date = null;
		object dateValue;
		if (!values.TryGetValue(ResourceStrings.wd(25745), out dateValue))
		{
			return;
		}
		if (dateValue is DateTime)
		{
			date = (DateTime)dateValue;
			return;
		}
		if (dateValue is string)
		{
			date = DateTime.Parse(dateValue as string, new CultureInfo((int)web.Language, true));
		}
	}

	/// <summary>
	/// With moderation on, an item can be submitted when its moderation status exists and is not
	/// Draft. Without moderation, it needs minor versions enabled, a file, and a file level other
	/// than Draft.
	/// </summary>
	internal static bool CanSubmitForApproval(SPListItem listItem)
	{
		SPList list = listItem.ParentList;
		if (list.EnableModeration)
		{
			if (listItem.ModerationInformation == null)
			{
				return false;
			}
			return listItem.ModerationInformation.Status != SPModerationStatusType.Draft;
		}
		if (!list.EnableMinorVersions)
		{
			return false;
		}
		if (listItem.File == null)
		{
			return false;
		}
		return listItem.File.Level != SPFileLevel.Draft;
	}

	/// <summary>
	/// For Events lists only, reads the wd(25740) field of an SPListItem or SPListItemVersion as a
	/// Boolean. Other templates, other T types, values that do not parse and any exception all give
	/// false; an exception is logged with whatever ID and URL were read so far.
	/// </summary>
	internal static bool TryReadItemMetadata<T>(SPListTemplateType templateType, T item)
	{
		bool result = false;
		int itemId = -1;
		string itemUrl = string.Empty;
		if (templateType == SPListTemplateType.Events)
		{
			try
			{
				if (typeof(T) == typeof(SPListItem))
				{
					SPListItem listItem = (object)item as SPListItem;
					itemId = listItem.ID;
					itemUrl = listItem.Url;
					bool.TryParse(listItem[ResourceStrings.wd(25740)].ToString(), out result);
				}
				else if (typeof(T) == typeof(SPListItemVersion))
				{
					SPListItemVersion version = (object)item as SPListItemVersion;
					itemId = version.ListItem.ID;
					itemUrl = version.Url;
					bool.TryParse(version[ResourceStrings.wd(25740)].ToString(), out result);
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(31656), new object[] { itemId, itemUrl, ex });
			}
		}
		return result;
	}

	/// <summary>
	/// Collects field values of an item into a dictionary for ConvertFieldValues. Page separators
	/// are skipped. For lookup fields, taxonomy-like ones take their value from IUtilities, and
	/// plain lookups pointing at a DateTime field have the looked-up date rewritten to UTC. A field
	/// whose read fails is logged and left out, while the other fields continue.
	/// </summary>
	internal static Dictionary<string, object> GetItemFieldValues(SPListItem listItem)
	{
		bool isAllDayEvent = TryReadItemMetadata(listItem.ParentList.BaseTemplate, listItem);
		Dictionary<SPField, object> fieldValues = new Dictionary<SPField, object>();
		foreach (SPField field in listItem.Fields)
		{
			try
			{
				if (field.Type == SPFieldType.PageSeparator)
				{
					continue;
				}
				object value = listItem[field.Id];
				if (field.Type == SPFieldType.Lookup)
				{
					// A lookup counts as taxonomy-like when its TypeAsString matches wd(25698) or
					// wd(25724) ignoring case, or its FieldValueType name matches wd(25675) or
					// wd(25614). If IUtilities returns null, the raw value is kept.
					if (string.Compare(field.TypeAsString, ResourceStrings.wd(25698), true) == 0
						|| string.Compare(field.TypeAsString, ResourceStrings.wd(25724), true) == 0
						|| string.Compare(field.FieldValueType.ToString(), ResourceStrings.wd(25675)) == 0
						|| string.Compare(field.FieldValueType.ToString(), ResourceStrings.wd(25614)) == 0)
					{
						object taxonomyValue = DataUtils.GetIOC<IUtilities>().GetTaxonomyFieldValuesForDeployer(listItem, field);
						value = taxonomyValue ?? value;
					}
					else
					{
						SPFieldLookup lookupField = (SPFieldLookup)field;
						string lookupListId = lookupField.LookupList;
						if (!string.IsNullOrEmpty(lookupListId) && value is string && value.ToString().Contains(ResourceStrings.wd(25819)))
						{
							try
							{
								SPList lookupList = null;
								// A LookupList equal to wd(31600) means the lookup targets the
								// item's own list. Otherwise the list is found by GUID in the
								// lookup web, which is opened by ID only when it differs from the
								// item's web.
								if (string.Compare(lookupListId, ResourceStrings.wd(31600), StringComparison.OrdinalIgnoreCase) == 0)
								{
									lookupList = listItem.ParentList;
								}
								else
								{
									SPWeb lookupWeb = (listItem.Web.ID != lookupField.LookupWebId) ? OpenWebById(listItem.Web.Site.Url, lookupField.LookupWebId) : listItem.Web;
									if (lookupWeb != null)
									{
										lookupList = lookupWeb.Lists[new Guid(lookupListId)];
									}
								}
								if (lookupList != null)
								{
									SPField targetField = lookupList.Fields.GetFieldByInternalName(lookupField.LookupField);
									object convertedValue;
									if (targetField != null && targetField.Type == SPFieldType.DateTime && TryConvertLookupDateToUtc(listItem, value, lookupField, out convertedValue))
									{
										value = convertedValue;
									}
								}
							}
							catch (Exception)
							{
							}
						}
					}
				}
				fieldValues.Add(field, value);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(31613), new object[] { field.Title, field.InternalName, listItem.ID, listItem.ParentList.RootFolder.ServerRelativeUrl, ex });
			}
		}
		return ConvertFieldValues(fieldValues, isAllDayEvent, isAllDayEvent);
	}

	/// <summary>
	/// Parses the raw "id;#value" lookup text with the field, checks that the looked-up text is a
	/// date, and converts it from the web's time zone to UTC. For example, lookup ID 5 with a local
	/// date gives "5" + wd(25819) + the UTC date text. If anything fails, it returns false and
	/// result stays equal to the input value.
	/// </summary>
	private static bool TryConvertLookupDateToUtc(SPListItem listItem, object value, SPFieldLookup field, out object result)
	{
		result = value;
		try
		{
			SPFieldLookupValue lookupValue = (SPFieldLookupValue)field.GetFieldValue(value.ToString());
			if (lookupValue.LookupValue == null)
			{
				return false;
			}
			if (!Utils.IsDate(lookupValue.LookupValue, true))
			{
				return false;
			}
			DateTime localDate = Convert.ToDateTime(lookupValue.LookupValue);
			result = lookupValue.LookupId.ToString() + ResourceStrings.wd(25819) + listItem.Web.RegionalSettings.TimeZone.LocalTimeToUTC(localDate).ToString();
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Same collection as GetItemFieldValues, but for a version, and without the lookup handling.
	/// For all-day events, StartDate and EndDate are converted from the web's local time to UTC; a
	/// null date there throws on the cast, and that field is logged and skipped.
	/// </summary>
	internal static Dictionary<string, object> GetVersionFieldValues(SPListItemVersion version)
	{
		bool isAllDayEvent = TryReadItemMetadata(version.ListItem.ParentList.BaseTemplate, version);
		Dictionary<SPField, object> fieldValues = new Dictionary<SPField, object>();
		foreach (SPField field in version.Fields)
		{
			try
			{
				if (field.Type == SPFieldType.PageSeparator)
				{
					continue;
				}
				object value = version[field.InternalName];
				if (isAllDayEvent && (field.Id == SPBuiltInFieldId.StartDate || field.Id == SPBuiltInFieldId.EndDate))
				{
					value = version.ListItem.Web.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)value);
				}
				fieldValues.Add(field, value);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(31613), new object[] { field.Title, field.InternalName, version.ListItem.ID, version.ListItem.ParentList.RootFolder.ServerRelativeUrl, ex });
			}
		}
		return ConvertFieldValues(fieldValues, true, isAllDayEvent);
	}

	/// <summary>
	/// Returns false for null or any string Enum.Parse rejects, leaving result unchanged.
	/// Enum.Parse is case-sensitive here and also accepts numeric strings, even for values the enum
	/// does not define.
	/// </summary>
	internal static bool TryParseEnum<T>(string value, ref T result)
	{
		try
		{
			if (value == null)
			{
				return false;
			}
			result = (T)Enum.Parse(typeof(T), value);
		}
		catch
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Copies an XML-escaped name, lowercasing the four characters after each "_x" escape. For
	/// example, "_x004A_" becomes "_x004a_". When an "_x" starts fewer than seven characters before
	/// the end, its 'x' is written as '_' instead. For example, "_x1" becomes "__1".
	/// </summary>
	internal static string DecodeXmlEscapedName(string name)
	{
		int length = name.Length;
		StringBuilder builder = new StringBuilder(length);
		int index = 0;
		while (index < length)
		{
			if (name[index] == '_' && index < length - 1 && name[index + 1] == 'x')
			{
				builder.Append(name[index++]);
				if (index > length - 6)
				{
					builder.Append('_');
					index++;
				}
				else
				{
					builder.Append(name[index++]);
				}
				for (int digit = 0; digit < 4; digit++)
				{
					if (index < length)
					{
						builder.Append(char.ToLower(name[index++], CultureInfo.InvariantCulture));
					}
				}
			}
			// After the escape branch, the character following the four digits is copied here
			// without being checked for a new escape.
			if (index < length)
			{
				builder.Append(name[index]);
			}
			index++;
		}
		return builder.ToString();
	}

	/// <summary>
	/// Cleans a content type name in this order: trim spaces and trailing periods, replace
	/// wd(32315) with wd(25547), turn each invalid character into '_', and cut names longer than
	/// 128 characters to 127. With makeUnique, the wd(32262) format adds a counter starting at 1
	/// until the web has no content type of that name. An exception is logged and the name as
	/// processed so far is returned.
	/// </summary>
	internal static string SanitizeContentTypeName(SPWeb web, string name, bool makeUnique)
	{
		try
		{
			name = name.Trim();
			name = name.TrimEnd(StringSplits.Period);
			name = name.Replace(ResourceStrings.wd(32315), ResourceStrings.wd(25547));
			if (name.IndexOfAny(Constants.SPContentTypeInvalidCharacters) > -1)
			{
				foreach (char invalidChar in Constants.SPContentTypeInvalidCharacters)
				{
					name = name.Replace(invalidChar, '_');
				}
			}
			if (name.Length > 128)
			{
				name = name.Substring(0, 127);
			}
			if (makeUnique)
			{
				string candidate = name;
				int counter = 1;
				while (web.AvailableContentTypes[candidate] != null)
				{
					candidate = string.Format(ResourceStrings.wd(32262), name, counter++);
				}
				name = candidate;
			}
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Debug, ResourceStrings.wd(32269), new object[] { ex });
		}
		return name;
	}

	/// <summary>
	/// Cleans a file leaf name. It URL-decodes the name and replaces each illegal character
	/// everywhere it occurs with '_', then replaces every wd(32315) with wd(32695). A leading or
	/// trailing wd(32695) gets wd(25547) added on that side. Names over 128 characters are
	/// shortened. strNewUrl stays null when nothing changed and otherwise carries wd(32713),
	/// wd(32583) or wd(32713) plus wd(32665), depending on which steps applied.
	/// </summary>
	internal static string SanitizeFileName(string url, out string strNewUrl, params char[] invalidChars)
	{
		strNewUrl = null;
		string unescapedValue = Utils.UrlDecode(url);
		string name = unescapedValue;
		int index = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(name);
		while (index > -1)
		{
			name = name.Replace(name[index], '_');
			index = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(name);
		}
		unescapedValue = name;
		while (unescapedValue.IndexOf(ResourceStrings.wd(32315)) != -1)
		{
			strNewUrl = ResourceStrings.wd(32713);
			unescapedValue = unescapedValue.Replace(ResourceStrings.wd(32315), ResourceStrings.wd(32695));
		}
		string result = unescapedValue.Trim();
		if (result.StartsWith(ResourceStrings.wd(32695)))
		{
			strNewUrl = ResourceStrings.wd(32713);
			result = ResourceStrings.wd(25547) + result.TrimStart(StringSplits.Period);
		}
		if (result.EndsWith(ResourceStrings.wd(32695)))
		{
			strNewUrl = ResourceStrings.wd(32713);
			result = result.TrimEnd(StringSplits.Period) + ResourceStrings.wd(25547);
		}
		if (result.Length <= 128)
		{
			return result;
		}
		Log.WriteLine(LogLevel.Debug, ResourceStrings.wd(32689), result, new object[0]);
		string extension = Path.GetExtension(result);
		string unescapedName = Path.GetFileNameWithoutExtension(result);
		// Length rule examples: a 150-character name with ".docx" keeps its extension and cuts the
		// stem to 123 characters, giving 128. If the extension alone exceeds 128, the whole string
		// is cut at 128. If the extension is at least as long as the stem, stem plus extension is
		// cut at 128.
		if (extension.Length > 128)
		{
			result = result.Remove(128);
		}
		else if (extension.Length < unescapedName.Length)
		{
			unescapedName = unescapedName.Remove(128 - extension.Length);
			result = unescapedName + extension;
		}
		else
		{
			result = unescapedName + extension;
			result = result.Remove(128);
		}
		if (strNewUrl != null)
		{
			strNewUrl = strNewUrl + ResourceStrings.wd(32665);
		}
		else
		{
			strNewUrl = ResourceStrings.wd(32583);
		}
		Log.WriteLine(LogLevel.Debug, ResourceStrings.wd(32547), unescapedName, new object[0]);
		return result;
	}

	/// <summary>
	/// A wd(31270) value that is not a string, or that does not parse, becomes -1 before the cast,
	/// so callers see -1 rather than an exception.
	/// </summary>
	internal static TSPModerationStatusType GetModerationStatus(SPListItem listItem)
	{
		int status;
		if (!int.TryParse(listItem[ResourceStrings.wd(31270)] as string, out status))
		{
			status = -1;
		}
		return (TSPModerationStatusType)status;
	}

	internal static TSPModerationStatusType GetVersionModerationStatus(SPListItemVersion version)
	{
		int status;
		if (!int.TryParse(version[ResourceStrings.wd(31270)] as string, out status))
		{
			status = -1;
		}
		return (TSPModerationStatusType)status;
	}

	internal static bool IsDiscussionBoard(SPList list)
	{
		return list.BaseType == SPBaseType.DiscussionBoard || list.BaseTemplate == SPListTemplateType.DiscussionBoard;
	}

	/// <summary>
	/// An empty URL is skipped only when the list's source node text equals wd(32531), ignoring
	/// case. Any other URL is skipped when it starts with wd(32515) or wd(32532).
	/// </summary>
	internal static bool ShouldSkipUrl(string url, SPWeb web, SPList list)
	{
		if (url.Equals(string.Empty))
		{
			return string.Compare(GetListSourceNodeText(web, list), ResourceStrings.wd(32531), true) == 0;
		}
		return url.StartsWith(ResourceStrings.wd(32515)) || url.StartsWith(ResourceStrings.wd(32532));
	}

	/// <summary>
	/// Builds a non-external navigation node pointing to the web's welcome page. The title falls
	/// back to the web title, and the welcome page falls back to wd(32539). A null web gives null.
	/// </summary>
	internal static SPNavigationNode CreateNavigationNode(SPWeb web, string title)
	{
		if (web == null)
		{
			return null;
		}
		if (string.IsNullOrEmpty(title))
		{
			title = web.Title;
		}
		string welcomePage = web.RootFolder.WelcomePage;
		if (string.IsNullOrEmpty(welcomePage))
		{
			welcomePage = ResourceStrings.wd(32539);
		}
		return new SPNavigationNode(title, web.ServerRelativeUrl + ResourceStrings.wd(28519) + welcomePage, false);
	}

	/// <summary>
	/// Adds the web to its parent's quick launch. This is skipped for root webs, for parents that
	/// use shared navigation, and when the site root web, the parent web, the site's infrastructure
	/// feature or the web's publishing feature marks publishing. SPException is logged rather than
	/// raised.
	/// </summary>
	internal static void AddWebToQuickLaunch(SPWeb web)
	{
		SPWeb parentWeb = web.ParentWeb;
		if (parentWeb == null)
		{
			return;
		}
		LogHelper.LogMessage(ResourceStrings.wd(28904), new object[] { web.Title, web.ParentWeb.Title });
		IUtilities utilities = DataUtils.GetIOC<IUtilities>();
		if (parentWeb.Navigation.UseShared)
		{
			return;
		}
		try
		{
			if (!RemoteDeployerService.IsPublishingWeb(web.Site.RootWeb) && !RemoteDeployerService.IsPublishingWeb(web.ParentWeb) && !HasPublishingInfrastructureFeature(web.Site) && !HasPublishingFeature(web))
			{
				SPNavigationNode node = CreateNavigationNode(web, web.Title);
				utilities.AddtoQuickLaunch(web, node);
				LogHelper.LogMessage(ResourceStrings.wd(28840), new object[] { web.Title, web.ParentWeb.Title });
			}
		}
		catch (SPException ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(28737), new object[] { web.Title, web.ParentWeb.Title, ex });
		}
		catch (FileNotFoundException)
		{
			try
			{
				SPNavigationNode node = CreateNavigationNode(web, web.Title);
				utilities.AddtoQuickLaunch(web, node);
				LogHelper.LogMessage(ResourceStrings.wd(28840), new object[] { web.Title, web.ParentWeb.Title });
			}
			catch (SPException ex)
			{
				LogHelper.LogMessage(ResourceStrings.wd(28737), new object[] { web.Title, web.ParentWeb.Title, ex });
			}
		}
	}

	/// <summary>
	/// Enums are rejected before the type code is examined, even though their code would otherwise
	/// match an integer case. Besides the primitives, decimal, DateTime and string, it accepts
	/// byte[], Uri, XmlQualifiedName, TimeSpan, Guid, the Enum and ValueType base types, XmlElement
	/// and XmlNode[].
	/// </summary>
	internal static bool IsSimpleSerializableType(Type type)
	{
		if (type.IsEnum)
		{
			return false;
		}
		switch (Type.GetTypeCode(type))
		{
		case TypeCode.Boolean:
		case TypeCode.Char:
		case TypeCode.SByte:
		case TypeCode.Byte:
		case TypeCode.Int16:
		case TypeCode.UInt16:
		case TypeCode.Int32:
		case TypeCode.UInt32:
		case TypeCode.Int64:
		case TypeCode.UInt64:
		case TypeCode.Single:
		case TypeCode.Double:
		case TypeCode.Decimal:
		case TypeCode.DateTime:
		case TypeCode.String:
			return true;
		default:
			if (type == typeof(byte[]))
			{
				return true;
			}
			if (type == typeof(object))
			{
				return false;
			}
			if (type == typeof(Uri) || type == typeof(XmlQualifiedName) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Enum) || type == typeof(ValueType))
			{
				return true;
			}
			if (type == typeof(Array))
			{
				return false;
			}
			return type == typeof(XmlElement) || type == typeof(XmlNode[]);
		}
	}

	/// <summary>
	/// Throws a FaultException only when IUtilities recognizes ex as a list data validation error,
	/// using the reason it returns as the message. Otherwise it returns normally, and the caller
	/// must deal with ex.
	/// </summary>
	internal static void ThrowListValidationFault(Guid requestId, string methodName, Exception ex)
	{
		string strExceptionReason;
		bool bRetVal = DataUtils.GetIOC<IUtilities>().HandleListDataValidationException(ex, out strExceptionReason);
		if (bRetVal)
		{
			LogHelper.LogMessage(ResourceStrings.wd(28691), new object[]
			{
				methodName,
				requestId,
				strExceptionReason,
				ex
			});
			throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), strExceptionReason);
		}
	}

	/// <summary>
	/// Removes every web part whose runtime type full name differs from wd(29137), ignoring case,
	/// and keeps the ones that match. Each deletion failure is logged by title, or by ID when there
	/// is no title, and the others continue.
	/// </summary>
	internal static void DeleteWebPartsOfType(SPLimitedWebPartManager webPartManager)
	{
		if (webPartManager != null)
		{
			try
			{
				List<WebPart> webParts = new List<WebPart>(webPartManager.WebParts.Count);
				foreach (WebPart wp in webPartManager.WebParts)
				{
					if (string.Compare(wp.GetType().FullName, ResourceStrings.wd(29137), true) != 0)
						webParts.Add(wp);
				}
				// Deletion happens in a second pass so the manager's collection is not changed
				// while it is being enumerated.
				foreach (WebPart wp in webParts)
				{
					try
					{
						webPartManager.DeleteWebPart(wp);
						LogHelper.LogMessage(ResourceStrings.wd(29056),
								new object[] { wp.Title });
					}
					catch (Exception err)
					{
						LogHelper.LogMessage(ResourceStrings.wd(29027), new object[] { wp.Title ?? wp.ID, err });
					}
				}
			}
			catch (Exception err)
			{
				LogHelper.LogMessage(ResourceStrings.wd(28995),
						new object[] { err });
			}
		}
	}

	/// <summary>
	/// Rewrites anchor hrefs and image srcs through the named link resolver. Content with HTML
	/// parse errors, or any failure outside the per-node loops, returns false with result equal to
	/// the input. A resolver miss sets the return value to false but does not stop processing. An
	/// exception on one node is swallowed, and that node keeps whatever changes were already made.
	/// </summary>
	public static bool RewriteHtmlLinks(string content, string resolverName, string sourceUrl, string targetUrl, out string result)
	{
		string targetHref = null;
		string targetText = null;
		string targetSrc = null;
		bool success = true;
		try
		{
			ILinkResolver resolver = LinkResolverFactory.GetLinkResolver(resolverName);
			HtmlDocument document = new HtmlDocument();
			document.LoadHtml(content);
			document.OptionOutputOriginalCase = true;
			if (document.ParseErrors.Any())
			{
				result = content;
				return false;
			}
			HtmlNodeCollection links = document.DocumentNode.SelectNodes(ResourceStrings.wd(28984));
			if (links != null)
			{
				foreach (HtmlNode link in links)
				{
					try
					{
						if (IsLinkExcluded(link))
						{
							continue;
						}
						HtmlAttribute hrefAttribute = link.Attributes[ResourceStrings.wd(28931)];
						string originalHref = hrefAttribute.Value;
						if (originalHref.StartsWith(ResourceStrings.wd(30737)))
						{
							continue;
						}
						// The fragment is re-appended only when the href has exactly one '#'. For
						// example, "page.aspx#top" becomes the resolved URL + wd(30737) + "top".
						string[] hrefParts = hrefAttribute.Value.Split(new char[] { '#' });
						success &= resolver.TryGetMatchingTargetItemUrl(hrefAttribute.Value, sourceUrl, targetUrl, out targetHref);
						if (hrefParts.Length == 2)
						{
							targetHref = string.Concat(targetHref, ResourceStrings.wd(30737), hrefParts[1]);
						}
						hrefAttribute.Value = targetHref;
						// For the wd(28936) resolver, an href equal to the resolved one whose
						// fifth segment matches is rebuilt under the target URL by RebaseLinkUrl.
						if (resolverName == ResourceStrings.wd(28936))
						{
							if (IsSameLinkWithSegment(hrefAttribute.Value, targetHref))
							{
								hrefAttribute.Value = RebaseLinkUrl(hrefAttribute.Value, targetHref, sourceUrl, targetUrl);
							}
							else
							{
								hrefAttribute.Value = targetHref;
							}
						}
						else
						{
							hrefAttribute.Value = targetHref;
						}
						// If the link's first child shows the original URL, the displayed part is
						// swapped too. That part runs from the first wd(26474) in its text to the
						// end of the first occurrence of the original URL; if that range is not
						// valid, the whole original URL is replaced.
						if (link.FirstChild != null)
						{
							string innerHtml = Utils.UrlDecode(link.FirstChild.InnerHtml);
							string innerText = Utils.UrlDecode(link.FirstChild.InnerText);
							originalHref = Utils.UrlDecode(originalHref);
							if (!string.IsNullOrEmpty(targetHref) && innerHtml.Contains(originalHref))
							{
								string displayedUrl = originalHref;
								int startIndex = innerText.IndexOf(ResourceStrings.wd(26474));
								int length = innerText.IndexOf(originalHref) + originalHref.Length - startIndex;
								if (startIndex >= 0 && length > 0)
								{
									displayedUrl = innerText.Substring(startIndex, length);
								}
								resolver.TryGetMatchingTargetItemUrl(displayedUrl, out targetText);
								link.FirstChild.InnerHtml = innerHtml.Replace(displayedUrl, targetText);
							}
						}
					}
					catch
					{
					}
				}
			}
			HtmlNodeCollection images = document.DocumentNode.SelectNodes(ResourceStrings.wd(28947));
			if (images != null)
			{
				foreach (HtmlNode image in images)
				{
					try
					{
						if (IsLinkExcluded(image))
						{
							continue;
						}
						HtmlAttribute srcAttribute = image.Attributes[ResourceStrings.wd(29415)];
						success &= resolver.TryGetMatchingTargetItemUrl(srcAttribute.Value, out targetSrc);
						srcAttribute.Value = targetSrc;
					}
					catch
					{
					}
				}
			}
			StringBuilder output = new StringBuilder();
			using (StringWriter writer = new StringWriter(output))
			{
				document.Save(writer);
			}
			result = output.ToString();
			return success;
		}
		catch
		{
			result = content;
			return false;
		}
	}

	private static bool IsLinkExcluded(HtmlNode node)
	{
		HtmlAttribute attribute = node.Attributes[ResourceStrings.wd(29411)];
		return attribute != null && attribute.Value == ResourceStrings.wd(29435);
	}

	/// <summary>
	/// True only when both URLs are equal and the segment at index 4 of a '/' split matches
	/// wd(29376), ignoring case. For "a/b/c/d/E/f" that segment is "E". Too few segments throws
	/// inside the try and gives false.
	/// </summary>
	private static bool IsSameLinkWithSegment(string url, string targetUrl)
	{
		bool result = false;
		if (url == targetUrl)
		{
			try
			{
				if (url.Split(new char[] { '/' })[4].ToLower() == ResourceStrings.wd(29376))
				{
					result = true;
				}
			}
			catch
			{
			}
		}
		return result;
	}

	/// <summary>
	/// Keeps the URL's last '/'-segment, including the slash, and appends it to the target URL cut
	/// at its last wd(29387), or at its last wd(29351) when the target does not end with wd(29387).
	/// If the cut fails, the resolved URL is returned. An empty source or target returns url
	/// unchanged.
	/// </summary>
	private static string RebaseLinkUrl(string url, string resolvedUrl, string sourceUrl, string targetUrl)
	{
		if (!string.IsNullOrEmpty(sourceUrl) && !string.IsNullOrEmpty(targetUrl))
		{
			try
			{
				string leaf = url.Substring(url.LastIndexOf('/'));
				string newUrl;
				if (targetUrl.EndsWith(ResourceStrings.wd(29387), StringComparison.InvariantCultureIgnoreCase))
				{
					newUrl = targetUrl.Substring(0, targetUrl.LastIndexOf(ResourceStrings.wd(29387), StringComparison.InvariantCultureIgnoreCase)) + leaf;
				}
				else
				{
					newUrl = targetUrl.Substring(0, targetUrl.LastIndexOf(ResourceStrings.wd(29351), StringComparison.InvariantCultureIgnoreCase)) + leaf;
				}
				url = newUrl;
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Low, ResourceStrings.wd(29372), ResourceStrings.wd(29326), new object[] { resolvedUrl, ex });
				url = resolvedUrl;
			}
			return url;
		}
		Log.WriteLine(LogLevel.Low, ResourceStrings.wd(29289), ResourceStrings.wd(29306), new object[] { url });
		return url;
	}

	internal static bool HasWikiHomePageFeature(SPWeb web)
	{
		try
		{
			return web.Features[Constants.WikiPageHomePageFeatureId] != null;
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(29221), new object[] { ex });
		}
		return false;
	}

	internal static bool HasPublishingFeature(SPWeb web)
	{
		try
		{
			if (web != null)
			{
				return web.Features[Constants.PublishingFeatureId] != null;
			}
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(29673), new object[] { ex });
		}
		return false;
	}

	internal static bool HasPublishingInfrastructureFeature(SPSite site)
	{
		try
		{
			if (site != null)
			{
				return site.Features[Constants.PublishingInfraStructureFeatureId] != null;
			}
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(29574), new object[] { ex });
		}
		return false;
	}

	/// <summary>
	/// Activates the feature on the web with force when it is missing, and reports through
	/// alreadyActive whether it was already on. Activation failures are logged and return false
	/// instead of throwing.
	/// </summary>
	public static bool EnsureWebFeature(SPWeb web, Guid featureId, out bool alreadyActive)
	{
		alreadyActive = false;
		try
		{
			if (web.Features[featureId] == null)
			{
				web.Features.Add(featureId, true);
			}
			else
			{
				alreadyActive = true;
			}
			return true;
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(29474), new object[] { web.Title, ex });
			return false;
		}
	}

	public static bool EnsureSiteFeature(SPSite site, Guid featureId, out bool alreadyActive)
	{
		alreadyActive = false;
		try
		{
			if (site.Features[featureId] == null)
			{
				site.Features.Add(featureId, true);
			}
			else
			{
				alreadyActive = true;
			}
			return true;
		}
		catch (Exception ex)
		{
			LogHelper.LogMessage(ResourceStrings.wd(29929), new object[] { site.Url, ex });
			return false;
		}
	}

	public static void InitializeHttpContext(SPWeb web)
	{
		InitializeHttpContextForWeb(web, false);
	}

	public static void InitializeHttpContextForWeb(SPWeb web, bool setBrowser)
	{
		try
		{
			if (HttpContext.Current == null)
			{
				HttpRequest request = new HttpRequest("", web.Url, "");
				if (setBrowser)
				{
					try
					{
						request.Browser = new HttpBrowserCapabilities();
					}
					catch (Exception ex)
					{
						LogHelper.LogMessage(ResourceStrings.wd(29833), new object[] { ex });
					}
				}
				HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
			}
			if (HttpContext.Current.Items[ResourceStrings.wd(29747)] == null)
			{
				HttpContext.Current.Items[ResourceStrings.wd(29747)] = web;
			}
		}
		catch
		{
		}
	}

	public static void ClearHttpContext()
	{
		HttpContext.Current = null;
	}

	/// <summary>
	/// Copies each regional setting that has a value and differs from the current one. ShowWeeks
	/// and Time24 are assigned every time. Changes are made only on the RegionalSettings object;
	/// nothing here calls Update.
	/// </summary>
	internal static void ApplyRegionalSettings(SPWeb web, SourceSiteCustomMetaData metaData)
	{
		if (metaData.Locale.HasValue && web.RegionalSettings.LocaleId != metaData.Locale.Value)
		{
			web.RegionalSettings.LocaleId = metaData.Locale.Value;
		}
		if (metaData.Collation.HasValue && web.RegionalSettings.Collation != metaData.Collation.Value)
		{
			web.RegionalSettings.Collation = metaData.Collation.Value;
		}
		if (metaData.TimeZone.HasValue && web.RegionalSettings.TimeZone.ID != metaData.TimeZone.Value)
		{
			web.RegionalSettings.TimeZone.ID = metaData.TimeZone.Value;
		}
		if (metaData.CalendarType.HasValue && web.RegionalSettings.CalendarType != metaData.CalendarType.Value)
		{
			web.RegionalSettings.CalendarType = metaData.CalendarType.Value;
		}
		if (metaData.AdjustHijriDays.HasValue && web.RegionalSettings.AdjustHijriDays != metaData.AdjustHijriDays.Value)
		{
			web.RegionalSettings.AdjustHijriDays = metaData.AdjustHijriDays.Value;
		}
		web.RegionalSettings.ShowWeeks = metaData.ShowWeeks;
		if (metaData.AlternateCalendarType.HasValue && web.RegionalSettings.AlternateCalendarType != metaData.AlternateCalendarType.Value)
		{
			web.RegionalSettings.AlternateCalendarType = metaData.AlternateCalendarType.Value;
		}
		if (metaData.WorkDays.HasValue && web.RegionalSettings.WorkDays != metaData.WorkDays.Value)
		{
			web.RegionalSettings.WorkDays = metaData.WorkDays.Value;
		}
		if (metaData.FirstDayOfWeek.HasValue && web.RegionalSettings.FirstDayOfWeek != metaData.FirstDayOfWeek.Value)
		{
			web.RegionalSettings.FirstDayOfWeek = metaData.FirstDayOfWeek.Value;
		}
		if (metaData.FirstWeekOfYear.HasValue && web.RegionalSettings.FirstWeekOfYear != metaData.FirstWeekOfYear.Value)
		{
			web.RegionalSettings.FirstWeekOfYear = metaData.FirstWeekOfYear.Value;
		}
		if (metaData.WorkDayStartHour.HasValue && web.RegionalSettings.WorkDayStartHour != metaData.WorkDayStartHour.Value)
		{
			web.RegionalSettings.WorkDayStartHour = metaData.WorkDayStartHour.Value;
		}
		if (metaData.WorkDayEndHour.HasValue && web.RegionalSettings.WorkDayEndHour != metaData.WorkDayEndHour.Value)
		{
			web.RegionalSettings.WorkDayEndHour = metaData.WorkDayEndHour.Value;
		}
		web.RegionalSettings.Time24 = metaData.Time24;
	}

	/// <summary>
	/// Maps field names from the fields XML. Nodes with fewer than two attributes are skipped. A
	/// pair is added only when its two attribute values differ, case-sensitively, and the first
	/// name is new, so the first occurrence wins. IUtilities then gets every pair and its results
	/// overwrite or extend the map.
	/// </summary>
	public static Dictionary<string, string> BuildFieldNameMap(string webUrl, Guid listId, string fieldsXml)
	{
		Dictionary<string, string> map = new Dictionary<string, string>();
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		document.LoadXml(fieldsXml);
		XmlNodeList fieldNodes = document.SelectNodes(ResourceStrings.wd(29708));
		IUtilities utilities = DataUtils.GetIOC<IUtilities>();
		Dictionary<string, string> allFields = new Dictionary<string, string>();
		foreach (XmlNode fieldNode in fieldNodes)
		{
			if (fieldNode.Attributes.Count < 2)
			{
				continue;
			}
			string firstName = fieldNode.Attributes[ResourceStrings.wd(30177)].Value;
			string secondName = fieldNode.Attributes[ResourceStrings.wd(29722)].Value;
			if (string.Compare(firstName, secondName, false) != 0 && !map.ContainsKey(firstName))
			{
				map.Add(firstName, secondName);
			}
			allFields[firstName] = secondName;
		}
		foreach (KeyValuePair<string, string> pair in utilities.FieldsWithDiffInternalAndStaticName(webUrl, listId, allFields))
		{
			map[pair.Key] = pair.Value;
		}
		return map;
	}

	internal static string GetSourceInfoStoreType(string sourceXml)
	{
		SiteSourceXmlGenerator generator = Utils.DeserializeFromXml<SiteSourceXmlGenerator>(sourceXml);
		if (generator != null)
		{
			return generator.SourceInfoStoreType;
		}
		return string.Empty;
	}

	/// <summary>
	/// Checks the definitions XML with an XPath built from name. Any parse or XPath error, for
	/// example from quote characters in name, gives false.
	/// </summary>
	public static bool RoleDefinitionExists(SPWeb web, string name)
	{
		try
		{
			XPathDocument document = new XPathDocument(new StringReader(web.RoleDefinitions.Xml));
			return document.CreateNavigator().SelectSingleNode(ResourceStrings.wd(30184) + name + ResourceStrings.wd(30207)) != null;
		}
		catch
		{
			return false;
		}
	}

	public static bool SiteGroupExists(SPWeb web, string name)
	{
		try
		{
			XPathDocument document = new XPathDocument(new StringReader(web.SiteGroups.Xml));
			return document.CreateNavigator().SelectSingleNode(ResourceStrings.wd(30202) + name + ResourceStrings.wd(30207)) != null;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Re-points a discussion reply to its deployed parent. The key is the parent value + wd(30094)
	/// + the list node text from the reply's source XML. A found parent supplies its new ID and its
	/// wd(30140) value. A missing parent clears both parent fields. Item types that parse to
	/// anything but 3 or 4 are left alone, and so are items that already carry wd(30140).
	/// </summary>
	private static void FixDiscussionReplyParent(IDictionary<string, object> values, SPList list)
	{
		if (!values.ContainsKey(ResourceStrings.wd(30154)) || !values.ContainsKey(ResourceStrings.wd(30172)) || !values.ContainsKey(ResourceStrings.wd(30127)))
		{
			return;
		}
		int itemType;
		if (int.TryParse(Convert.ToString(values[ResourceStrings.wd(30154)]), out itemType) && itemType != 4 && itemType != 3)
		{
			return;
		}
		if (values.ContainsKey(ResourceStrings.wd(30140)) && !string.IsNullOrEmpty(Convert.ToString(values[ResourceStrings.wd(30140)])))
		{
			return;
		}
		if (string.IsNullOrEmpty(Convert.ToString(values[ResourceStrings.wd(25207)])))
		{
			return;
		}
		object sourceXml = values[ResourceStrings.wd(25207)];
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		document.LoadXml(sourceXml.ToString());
		if (document.DocumentElement == null)
		{
			return;
		}
		XmlNode listNode = document.DocumentElement.SelectSingleNode(ResourceStrings.wd(30136));
		if (listNode == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(Convert.ToString(values[ResourceStrings.wd(30172)])))
		{
			return;
		}
		object parentValue = values[ResourceStrings.wd(30172)];
		string key = (parentValue == null ? null : parentValue.ToString()) + ResourceStrings.wd(30094) + listNode.InnerText;
		SPListItem parentItem = FindItemBySourceKey(list, key);
		if (parentItem == null)
		{
			values[ResourceStrings.wd(30172)] = string.Empty;
			values[ResourceStrings.wd(30127)] = string.Empty;
			return;
		}
		values[ResourceStrings.wd(30172)] = parentItem.ID;
		if (values.ContainsKey(ResourceStrings.wd(30140)))
		{
			values[ResourceStrings.wd(30140)] = parentItem[ResourceStrings.wd(30140)];
			return;
		}
		values.Add(ResourceStrings.wd(30140), parentItem[ResourceStrings.wd(30140)]);
	}

	/// <summary>
	/// Scans every list item for stored source XML whose id and list nodes, joined with wd(30094),
	/// equal key, ignoring case. Items missing either node are skipped, while malformed XML throws
	/// to the caller.
	/// </summary>
	private static SPListItem FindItemBySourceKey(SPList list, string key)
	{
		foreach (SPListItem item in list.Items)
		{
			if (!item.Properties.ContainsKey(ResourceStrings.wd(25207)))
			{
				continue;
			}
			object sourceXml = item.Properties[ResourceStrings.wd(25207)];
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(sourceXml.ToString());
			if (document.DocumentElement == null)
			{
				continue;
			}
			XmlNode idNode = document.DocumentElement.SelectSingleNode(ResourceStrings.wd(31006));
			XmlNode listNode = document.DocumentElement.SelectSingleNode(ResourceStrings.wd(30136));
			if (idNode == null || listNode == null)
			{
				continue;
			}
			if (string.Compare(idNode.InnerText + ResourceStrings.wd(30094) + listNode.InnerText, key, true) == 0)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Runs only when the wd(30088) and wd(30097) entries exist and are empty, and the flag,
	/// all-day and event-type entries are present. A true flag stores the time zone ID. For event
	/// type 1, an all-day event gets wd(30062) and any other gets the formatted time zone
	/// information. Values that fail TryParse count as false or 0.
	/// </summary>
	private static void ApplyAllDayEventTimeZone(IDictionary<string, object> values, SPTimeZone timeZone)
	{
		object value;
		if (!values.TryGetValue(ResourceStrings.wd(30088), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
		{
			return;
		}
		if (!values.TryGetValue(ResourceStrings.wd(30097), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
		{
			return;
		}
		object timeZoneFlagValue;
		if (!values.TryGetValue(ResourceStrings.wd(30106), out timeZoneFlagValue) || timeZoneFlagValue == null)
		{
			return;
		}
		object allDayValue;
		if (!values.TryGetValue(ResourceStrings.wd(25740), out allDayValue) || allDayValue == null)
		{
			return;
		}
		object eventTypeValue;
		if (!values.TryGetValue(ResourceStrings.wd(30154), out eventTypeValue) || eventTypeValue == null)
		{
			return;
		}
		bool setTimeZone;
		bool.TryParse(Convert.ToString(timeZoneFlagValue), out setTimeZone);
		if (setTimeZone)
		{
			values[ResourceStrings.wd(30088)] = timeZone.ID;
		}
		int eventType;
		int.TryParse(Convert.ToString(eventTypeValue), out eventType);
		if (eventType == 1)
		{
			bool isAllDay;
			bool.TryParse(Convert.ToString(allDayValue), out isAllDay);
			if (isAllDay)
			{
				values[ResourceStrings.wd(30097)] = ResourceStrings.wd(30062);
			}
			else
			{
				values[ResourceStrings.wd(30097)] = FormatTimeZoneInformation(timeZone.Information);
			}
		}
	}

	/// <summary>
	/// Writes the bias and daylight bias, then the standard and daylight transition dates only when
	/// their Month is nonzero, since zero means the zone has no such transition. A formatting error
	/// is logged and the text built so far is returned.
	/// </summary>
	private static string FormatTimeZoneInformation(SPTimeZoneInformation information)
	{
		StringBuilder builder = new StringBuilder();
		try
		{
			builder.AppendFormat(ResourceStrings.wd(29980), information.Bias);
			builder.AppendFormat(ResourceStrings.wd(30403), information.DaylightBias);
			if (information.StandardDate.Month != 0)
			{
				builder.AppendFormat(ResourceStrings.wd(30392), FormatSystemTime(information.StandardDate));
			}
			if (information.DaylightDate.Month != 0)
			{
				builder.AppendFormat(ResourceStrings.wd(30361), FormatSystemTime(information.DaylightDate));
			}
			builder.Append(ResourceStrings.wd(30330));
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Low, ResourceStrings.wd(28054), ResourceStrings.wd(30282), new object[] { ex });
		}
		return builder.ToString();
	}

	/// <summary>
	/// In a transition date, Day is treated as the week-of-month index (1–5) and DayOfWeek names
	/// the weekday. A Year of 0 is replaced with the current year only for building the time-of-day
	/// text.
	/// </summary>
	private static string FormatSystemTime(SPSystemTime time)
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendFormat(ResourceStrings.wd(30271), time.Month, GetDayOfWeekName(time.DayOfWeek), GetWeekOfMonthName(time.Day));
		DateTime date = new DateTime(time.Year != 0 ? time.Year : DateTime.Now.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
		builder.AppendFormat(ResourceStrings.wd(30717), date.ToString(ResourceStrings.wd(30682)));
		return builder.ToString();
	}

	private static string GetDayOfWeekName(ushort dayOfWeek)
	{
		switch (dayOfWeek)
		{
		case 0:
			return ResourceStrings.wd(30624);
		case 1:
			return ResourceStrings.wd(30627);
		case 2:
			return ResourceStrings.wd(30638);
		case 3:
			return ResourceStrings.wd(30633);
		case 4:
			return ResourceStrings.wd(30644);
		case 5:
			return ResourceStrings.wd(30647);
		case 6:
			return ResourceStrings.wd(30642);
		default:
			return "";
		}
	}

	private static string GetWeekOfMonthName(ushort week)
	{
		switch (week)
		{
		case 1:
			return ResourceStrings.wd(30653);
		case 2:
			return ResourceStrings.wd(30651);
		case 3:
			return ResourceStrings.wd(30594);
		case 4:
			return ResourceStrings.wd(30600);
		case 5:
			return ResourceStrings.wd(30615);
		default:
			return "";
		}
	}

	/// <summary>
	/// Translates a related-items JSON list. Each entry's source key is its list ID + wd(30620) +
	/// item ID; entries without web and list IDs take the list from the source XML instead, and are
	/// dropped when there is none. Entries the resolver cannot match are dropped. Matches are split
	/// at StringSplits.DoubleHash into web, list and item IDs, and for a saved item a
	/// back-reference is written on the target. Any failure makes the whole result an empty string.
	/// </summary>
	private static string UpdateRelatedItemsValue(SPListItem listItem, string value, string resolverName, string sourceXml)
	{
		if (string.IsNullOrEmpty(value))
		{
			return string.Empty;
		}
		string result = string.Empty;
		try
		{
			ILinkResolver resolver = LinkResolverFactory.GetLinkResolver(resolverName);
			RelatedItemValueList sourceValues = JsonConvert.DeserializeObject<RelatedItemValueList>(value);
			RelatedItemValueList targetValues = new RelatedItemValueList();
			string targetKey = null;
			foreach (RelatedItemsValue relatedItem in sourceValues)
			{
				string sourceKey;
				if (string.IsNullOrEmpty(relatedItem.WebId) && string.IsNullOrEmpty(relatedItem.ListId))
				{
					if (string.IsNullOrEmpty(sourceXml))
					{
						continue;
					}
					XmlDocument document = new XmlDocument();
					document.XmlResolver = null;
					document.LoadXml(sourceXml);
					sourceKey = string.Concat(document.DocumentElement.SelectSingleNode(ResourceStrings.wd(30136)).InnerText, ResourceStrings.wd(30620), relatedItem.ItemId);
				}
				else
				{
					sourceKey = string.Concat(relatedItem.ListId, ResourceStrings.wd(30620), relatedItem.ItemId);
				}
				if (!resolver.TryGetMatchingTargetItemUrl(sourceKey, out targetKey))
				{
					continue;
				}
				RelatedItemsValue mappedValue = new RelatedItemsValue();
				string[] keyParts = targetKey.Split(StringSplits.DoubleHash, 3, StringSplitOptions.None);
				mappedValue.WebId = keyParts[0].ToLower();
				mappedValue.ListId = keyParts[1].ToLower();
				mappedValue.ItemId = keyParts[2].ToLower();
				targetValues.Add(mappedValue);
				if (listItem.ID == 0)
				{
					continue;
				}
				try
				{
					SPListItem targetItem = GetRelatedListItem(listItem.Web, mappedValue);
					if (targetItem != null)
					{
						try
						{
							RelatedItemsValue backReference = CreateRelatedItemsValue(listItem);
							AddRelatedItemReference(targetItem, backReference);
						}
						finally
						{
							// GetRelatedListItem leaves the related web open for the returned
							// item, so it is disposed here once the back-reference is written.
							targetItem.Web.Dispose();
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.Low, ResourceStrings.wd(28054), ResourceStrings.wd(30623), new object[] { value, ex });
					throw;
				}
			}
			result = JsonConvert.SerializeObject(targetValues);
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Low, ResourceStrings.wd(28054), ResourceStrings.wd(30503), new object[] { value, ex });
		}
		return result;
	}

	/// <summary>
	/// Returns null for empty web or list GUIDs, a missing list, or a list without the wd(25355)
	/// field. In those cases the opened web is disposed. A non-numeric item ID throws from
	/// Convert.ToInt32.
	/// </summary>
	private static SPListItem GetRelatedListItem(SPWeb web, RelatedItemsValue value)
	{
		Guid webId = new Guid(value.WebId);
		if (webId == Guid.Empty)
		{
			return null;
		}
		Guid listId = new Guid(value.ListId);
		if (listId == Guid.Empty)
		{
			return null;
		}
		// The related web stays open for the returned item; the caller disposes it through the
		// item's Web.
		SPWeb relatedWeb = web.Site.AllWebs[webId];
		{
			if (relatedWeb == null)
			{
				return null;
			}
			SPList list = relatedWeb.Lists[listId];
			if (list == null)
			{
				relatedWeb.Dispose();
				return null;
			}
			if (!list.Fields.ContainsField(ResourceStrings.wd(25355)))
			{
				relatedWeb.Dispose();
				return null;
			}
			return list.GetItemById(Convert.ToInt32(value.ItemId));
		}
	}

	private static RelatedItemsValue CreateRelatedItemsValue(SPListItem listItem)
	{
		if (listItem == null)
		{
			return null;
		}
		// IDs are formatted with wd(18656) and lowercased, matching the lowercased IDs
		// UpdateRelatedItemsValue stores, so the values compare consistently.
		return new RelatedItemsValue
		{
			WebId = listItem.Web.ID.ToString(ResourceStrings.wd(18656)).ToLower(),
			ListId = listItem.ParentList.ID.ToString(ResourceStrings.wd(18656)).ToLower(),
			ItemId = listItem.ID.ToString()
		};
	}

	/// <summary>
	/// Appends the reference to the item's related-items JSON and saves with SystemUpdate, so no
	/// new version is created. It does not check whether the reference is already present, so
	/// repeated calls add repeats. Items without the field are left untouched.
	/// </summary>
	private static void AddRelatedItemReference(SPListItem listItem, RelatedItemsValue value)
	{
		SPField field = listItem.Fields.GetFieldByInternalName(ResourceStrings.wd(25355));
		if (field == null)
		{
			return;
		}
		string currentValue = Convert.ToString(listItem[ResourceStrings.wd(25355)]);
		RelatedItemValueList values;
		if (string.IsNullOrEmpty(currentValue))
		{
			values = new RelatedItemValueList();
		}
		else
		{
			values = JsonConvert.DeserializeObject<RelatedItemValueList>(currentValue);
		}
		values.Add(value);
		listItem[ResourceStrings.wd(25355)] = JsonConvert.SerializeObject(values);
		listItem.SystemUpdate(false);
	}

	internal static void FixCalendarRecurrence(SPView webView)
	{
		DataUtils.GetIOC<IUtilities>().FixRecurrenceOnCalenderView(webView);
	}
}
