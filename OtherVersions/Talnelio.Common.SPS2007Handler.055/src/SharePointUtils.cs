/*
 * Static helpers over the SharePoint object model. They open sites and webs with elevated or
 * impersonated rights, resolve users and principals through an optional domain mapping, and read
 * and write list items under versioning, moderation and check-out rules. Several methods call
 * non-public SharePoint members through reflection, probing for known signatures. Lookup, parent
 * and related-item references are mapped from source to target by scanning items for source XML
 * kept in property bags, and by asking an ILinkResolver, which also drives the HTML link
 * rewriting. The shared state is the static UrlMappings table and HttpContext.Current, and webs
 * opened here belong to the caller together with their sites and are released with DisposeWeb.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using HtmlAgilityPack;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using Newtonsoft.Json;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2007Handler;
using CalneNia;

internal partial class SharePointUtils
{
    /// <summary>
    /// Reflection flags used with InvokeMember and GetMethod: instance members declared directly on
    /// the object's runtime type, whether public or not. Because of DeclaredOnly, a member
    /// inherited from a base type is not found when the object is of a derived type.
    /// </summary>
    private const BindingFlags InvokeFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;

    /// <summary>
    /// Domain mapping table read by ResolveUrlMapping. While it is null, login names pass through
    /// unchanged. It is static, so one table serves every caller in the process.
    /// </summary>
    internal static Dictionary<string, string> UrlMappings;

    /// <summary>
    /// Returns true when every node selected by the namespaced XPath parses as hexadecimal zero,
    /// including when nothing matches. It returns false on the first non-zero value, for a null
    /// node, or when anything throws. Example: values "0" and "00" give true; "0" then "1A" gives
    /// false after two nodes.
    /// </summary>
    internal static bool HasNonZeroHexNode(XmlNode node)
    {
        if (node == null)
        {
            return false;
        }
        try
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
            // The XPath below is resolved against this manager, so any prefix it uses must be
            // registered here; an unregistered prefix throws and ends in the catch, which returns
            // false.
            namespaceManager.AddNamespace(StringResolver.GetString(13241), StringResolver.GetString(13190));
            XmlNodeList hexNodes = node.SelectNodes(StringResolver.GetString(13288), namespaceManager);
            bool allZero = true;
            foreach (XmlNode hexNode in hexNodes)
            {
                // Convert.ToUInt32 in base 16 throws for non-hex text or values above 0xFFFFFFFF,
                // and the catch turns that into false.
                if (Convert.ToUInt32(hexNode.InnerXml, 16) != 0u)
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
    /// Invokes a member by name through reflection with InvokeFlags on the runtime type, so
    /// non-public members of SharePoint objects can be called. The TargetInvocationException
    /// wrapper is replaced by the exception the member itself threw, so callers can catch
    /// SharePoint's own exception types. A member that doesn't exist raises MissingMethodException
    /// directly from InvokeMember.
    /// </summary>
    internal static object InvokeMethodUnwrapped(object target, string methodName, params object[] args)
    {
        try
        {
            return target.GetType().InvokeMember(methodName, InvokeFlags, null, target, args);
        }
        catch (TargetInvocationException ex)
        {
            throw ex.InnerException;
        }
    }

    /// <summary>
    /// Calls a non-public update method on the list item by reflection. It probes three parameter
    /// shapes of nine, ten and eleven arguments in that order, invokes the first one found and
    /// returns. Each miss logs a warning, and when no shape matches a MissingMethodException naming
    /// the method is thrown. bPreserveItemUIVersion reaches only the ten- and eleven-argument
    /// shapes, and the eleventh argument is always false.
    /// </summary>
    internal static void UpdateInternal(SPListItem listItem, bool bSystem, bool bPreserveItemVersion, Guid newGuidOnAdd, bool bMigration, bool bPublish, bool bNoVersion, bool bCheckOut, bool bCheckin, bool suppressAfterEvents, bool bPreserveItemUIVersion)
    {
        string methodName = StringResolver.GetString(13305);
        Type boolType = typeof(bool);

        // The first probe has nine parameters with the Guid in third place and omits
        // bPreserveItemUIVersion. GetMethod needs exact types and count; any difference returns
        // null and moves on to the next shape.
        Type[] parameterTypes = new Type[] { boolType, boolType, typeof(Guid), boolType, boolType, boolType, boolType, boolType, boolType };
        if (listItem.GetType().GetMethod(methodName, InvokeFlags, null, parameterTypes, null) != null)
        {
            InvokeMethodUnwrapped(listItem, methodName, new object[] { bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents });
            return;
        }
        Log.WriteLine(LogLevel.Warning, StringResolver.GetString(13258), StringResolver.GetString(12324), new object[0]);

        // The second probe adds a tenth bool, filled from bPreserveItemUIVersion.
        parameterTypes = new Type[] { boolType, boolType, typeof(Guid), boolType, boolType, boolType, boolType, boolType, boolType, boolType };
        if (listItem.GetType().GetMethod(methodName, InvokeFlags, null, parameterTypes, null) != null)
        {
            InvokeMethodUnwrapped(listItem, methodName, new object[] { bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents, bPreserveItemUIVersion });
            return;
        }
        Log.WriteLine(LogLevel.Warning, StringResolver.GetString(13258), StringResolver.GetString(12439), new object[0]);

        // The third probe adds an eleventh bool, for which false is supplied.
        parameterTypes = new Type[] { boolType, boolType, typeof(Guid), boolType, boolType, boolType, boolType, boolType, boolType, boolType, boolType };
        if (listItem.GetType().GetMethod(methodName, InvokeFlags, null, parameterTypes, null) != null)
        {
            InvokeMethodUnwrapped(listItem, methodName, new object[] { bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents, bPreserveItemUIVersion, false });
            return;
        }
        Log.WriteLine(LogLevel.Warning, StringResolver.GetString(13258), StringResolver.GetString(12622), new object[0]);
        // Reached only when none of the three shapes exists on the item's runtime type.
        throw new MissingMethodException(methodName);
    }

    /// <summary>
    /// Checks the file in through a member looked up by reflection, passing comment, check-in type,
    /// keep-checked-out flag and principal in that order; the member must accept exactly these
    /// arguments. Its exceptions reach the caller unwrapped.
    /// </summary>
    internal static void CheckInFile(SPFile file, string comment, SPCheckinType checkinType, bool keepCheckedOut, SPPrincipal principal)
    {
        InvokeMethodUnwrapped(file, StringResolver.GetString(12782), new object[] { comment, checkinType, keepCheckedOut, principal });
    }

    /// <summary>
    /// Returns the site-user ID for a login name. Any failure, including a login missing from
    /// SiteUsers, is logged with the web URL and rethrown as FaultException&lt;ExceptionDetail&gt;
    /// carrying the original message, so it can travel back over WCF as a typed fault.
    /// </summary>
    internal static int GetUserId(SPWeb web, string loginName)
    {
        try
        {
            return web.SiteUsers[loginName].ID;
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(12790), new object[] { loginName, web.Url, ex });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
        }
    }

    /// <summary>
    /// True only when the list is a document library and one of its CheckedOutFiles entries has
    /// this item ID; every other list type gives false without any enumeration. The scan is linear
    /// in the number of checked-out files.
    /// </summary>
    internal static bool IsCheckedOutInLibrary(SPList list, int itemId)
    {
        if (list is SPDocumentLibrary)
        {
            foreach (SPCheckedOutFile checkedOutFile in ((SPDocumentLibrary)list).CheckedOutFiles)
            {
                if (checkedOutFile.ListItemId == itemId)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the item with the given ID, opened as the user who has it checked out when that
    /// differs from the current user. listUrl is used only in log and error text; without a root
    /// folder it is built from the parent web URL, a separator string and the title. Non-library
    /// lists throw FormattedException, and an ID not found among CheckedOutFiles falls back to a
    /// plain GetItemById on the list passed in.
    /// </summary>
    internal static SPListItem GetCheckedOutItem(SPList list, int itemId)
    {
        string listUrl = list.RootFolder == null
            ? list.ParentWebUrl + StringResolver.GetString(12761) + list.Title
            : list.RootFolder.ServerRelativeUrl;
        LogHelper.WriteInfoLog(StringResolver.GetString(13863), new object[] { itemId, listUrl });

        if (!(list is SPDocumentLibrary))
        {
            throw new FormattedException(StringResolver.GetString(13927), new object[] { listUrl });
        }

        foreach (SPCheckedOutFile checkedOutFile in ((SPDocumentLibrary)list).CheckedOutFiles)
        {
            if (checkedOutFile.ListItemId != itemId)
            {
                continue;
            }
            // The two users are compared by object reference, so this matches only when both
            // properties return the same SPUser instance; otherwise the impersonated path below is
            // taken even for the same account.
            if ((object)list.ParentWeb.CurrentUser == (object)checkedOutFile.CheckedOutBy)
            {
                return list.GetItemById(itemId);
            }
            // The site and web stay open with the item returned from them.
            SPSite site = new SPSite(list.ParentWeb.Site.ID, checkedOutFile.CheckedOutBy.UserToken);
            // The web and list are located by the IDs of the passed list on the impersonated site,
            // so the same item is reached under the other user's token.
            return site.OpenWeb(list.ParentWeb.ID).Lists[list.ID].GetItemById(itemId);
        }
        return list.GetItemById(itemId);
    }

    /// <summary>
    /// Reads an item with elevated privileges. For document libraries, a GetItemById that throws or
    /// returns null is logged and retried through GetCheckedOutItem, which can reach items held by
    /// whoever checked them out; other list types have no fallback. Any exception leaving the
    /// elevated delegate is logged with the best available list location and rethrown.
    /// </summary>
    internal static SPListItem GetItemElevated(SPList list, int itemId)
    {
        SPListItem item = null;
        try
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                if (list is SPDocumentLibrary)
                {
                    try
                    {
                        item = list.GetItemById(itemId);
                        if (item == null)
                        {
                            // Turns a null result into an exception so that it takes the same
                            // fallback path as a thrown lookup failure.
                            throw new NullReferenceException(StringResolver.GetString(3889));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(3898), new object[] { itemId, list.ID, ex });
                        item = GetCheckedOutItem(list, itemId);
                    }
                }
                else
                {
                    item = list.GetItemById(itemId);
                }
            });
            return item;
        }
        catch (Exception ex)
        {
            // The location for the log prefers the root folder URL, then the default view URL,
            // then the list ID as text.
            string listLocation;
            if (list.RootFolder != null)
            {
                listLocation = list.RootFolder.Url;
            }
            else
            {
                listLocation = list.DefaultViewUrl ?? list.ID.ToString();
            }
            LogHelper.WriteInfoLog(StringResolver.GetString(13918), new object[] { itemId, listLocation, ex });
            throw;
        }
    }

    /// <summary>
    /// Resolves a user from a lookup string made of an ID, a ';' and the rest; for example
    /// "12;#Name" gives separatorIndex 2 and user ID 12. Non-string or empty input throws
    /// SPException, and so does a separator that is missing or at position 0. One specific value,
    /// compared case-insensitively, yields null instead of a user. A non-numeric prefix makes
    /// int.Parse throw FormatException, and an unknown ID makes GetByID throw.
    /// </summary>
    internal static SPUser GetUserFromLookupValue(SPWeb web, object lookupValue)
    {
        string value = lookupValue as string;
        if (string.IsNullOrEmpty(value))
        {
            throw new SPException(StringResolver.GetString(13962));
        }
        if (value.Equals(StringResolver.GetString(14067), StringComparison.InvariantCultureIgnoreCase))
        {
            return null;
        }
        int separatorIndex = value.IndexOf(';');
        if (separatorIndex <= 0)
        {
            throw new SPException(string.Format(StringResolver.GetString(14079), value));
        }
        int userId = int.Parse(value.Substring(0, separatorIndex));
        return web.SiteUsers.GetByID(userId);
    }

    /// <summary>
    /// Finds or adds a site user for a login after applying the domain mapping. Failures of the
    /// SiteUsers lookup are swallowed so that EnsureUser can add the account. The user is then
    /// reread from SiteUsers by the login name SharePoint reports, which can differ in form from
    /// the input. Empty input returns null; a user still missing afterwards is logged and raises
    /// NullReferenceException.
    /// </summary>
    internal static SPUser GetOrEnsureUser(SPWeb web, string loginName)
    {
        if (string.IsNullOrEmpty(loginName))
        {
            return null;
        }
        loginName = ResolveUrlMapping(loginName);
        try
        {
            SPUser existingUser = web.SiteUsers[loginName];
            if (existingUser != null)
            {
                return existingUser;
            }
        }
        catch (Exception)
        {
        }
        SPUser user = web.EnsureUser(loginName);
        user = web.SiteUsers[user.LoginName];
        if (user == null)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(14124), new object[] { loginName, web.Url });
            throw new NullReferenceException(StringResolver.GetString(14088));
        }
        return user;
    }

    /// <summary>
    /// Rewrites the domain part of a backslash-separated login through UrlMappings. Only names that
    /// split into exactly two parts are considered. The domain is looked up as is, and, when it
    /// starts with a resolved prefix, again by the text after its first '|' (for example CORP for a
    /// part ending in |CORP; with no '|' IndexOf gives -1 and the whole part is used). With
    /// UrlMappings null the input returns silently; otherwise an unmapped name is logged and
    /// returned unchanged.
    /// </summary>
    public static string ResolveUrlMapping(string loginName)
    {
        if (UrlMappings == null)
        {
            return loginName;
        }
        string[] parts = loginName.Split(StringSplits.BackSlash);
        if (parts.Length == 2)
        {
            string mappedValue;
            if (UrlMappings.TryGetValue(parts[0], out mappedValue))
            {
                loginName = FormatMappedLogin(parts[0], mappedValue, parts[1]);
                return loginName;
            }
            if (parts[0].StartsWith(StringResolver.GetString(14097)))
            {
                string prefixedDomain = parts[0].Substring(parts[0].IndexOf('|') + 1);
                if (UrlMappings.TryGetValue(prefixedDomain, out mappedValue))
                {
                    loginName = FormatMappedLogin(parts[0], mappedValue, parts[1]);
                    return loginName;
                }
            }
        }
        LogHelper.WriteInfoLog(StringResolver.GetString(14108), new object[] { loginName });
        return loginName;
    }

    /// <summary>
    /// Logs the substitution and builds the new login from a resolved format string, with the
    /// mapped domain as argument 0 and the user name as argument 1; the original domain appears
    /// only in the log line.
    /// </summary>
    private static string FormatMappedLogin(string domain, string mappedDomain, string userName)
    {
        LogHelper.WriteInfoLog(StringResolver.GetString(14244), new object[] { domain, mappedDomain });
        return string.Format(StringResolver.GetString(14239), mappedDomain, userName);
    }

    /// <summary>
    /// Resolves a name to a principal in this order: site user, site group, then a user added with
    /// EnsureUser. Exceptions from the first two lookups are ignored so that the next step is
    /// tried. The domain mapping is applied before all three, so a group name containing one
    /// backslash is also rewritten when its first part is mapped. Empty input returns null.
    /// </summary>
    internal static SPPrincipal GetPrincipal(SPWeb web, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        name = ResolveUrlMapping(name);
        try
        {
            SPUser existingUser = web.SiteUsers[name];
            if (existingUser != null)
            {
                return existingUser;
            }
        }
        catch (Exception)
        {
        }
        try
        {
            SPGroup group = web.SiteGroups[name];
            if (group != null)
            {
                return group;
            }
        }
        catch (Exception)
        {
        }
        SPUser user = web.EnsureUser(name);
        user = web.SiteUsers[user.LoginName];
        if (user == null)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(14124), new object[] { name, web.Url });
            throw new NullReferenceException(StringResolver.GetString(14088));
        }
        return user;
    }

    /// <summary>
    /// Cancels the item's instances of the list's default content approval workflow; lists without
    /// one (Guid.Empty) are left alone. The permission check runs as the calling user and needs
    /// both edit and approve rights, and only then is the cancellation done with elevated
    /// privileges, each cancelled instance being logged. Without those rights the method silently
    /// does nothing.
    /// </summary>
    internal static void ClearApprovalWorkflows(SPListItem item)
    {
        SPList list = item.ParentList;
        if (list.DefaultContentApprovalWorkflowId == Guid.Empty)
        {
            return;
        }
        if (item.DoesUserHavePermissions(SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems))
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                foreach (SPWorkflow workflow in item.Workflows)
                {
                    if (workflow.ParentAssociation.Id != list.DefaultContentApprovalWorkflowId)
                    {
                        continue;
                    }
                    SPWorkflowManager.CancelWorkflow(workflow);
                    LogHelper.WriteInfoLog(StringResolver.GetString(3702), new object[] { workflow.WebId, item.Title, item.Url });
                }
            });
        }
    }

    /// <summary>
    /// Returns the lowercased internal names of multi-value fields only: multi-user fields,
    /// multi-value lookups, and fields whose type display name equals one resolved string and which
    /// are multi-value lookups. Single-value fields and all other types are left out, so an empty
    /// result means no such field.
    /// </summary>
    internal static List<string> GetLowerFieldNames(SPList list)
    {
        List<string> names = new List<string>();
        foreach (SPField field in list.Fields)
        {
            bool isMultiValue = (field.Type == SPFieldType.User && ((SPFieldUser)field).AllowMultipleValues)
                || (field.Type == SPFieldType.Lookup && ((SPFieldLookup)field).AllowMultipleValues)
                || (field.TypeDisplayName == StringResolver.GetString(14311) && ((SPFieldLookup)field).AllowMultipleValues);
            if (isMultiValue)
            {
                names.Add(field.InternalName.ToLower());
            }
        }
        return names;
    }

    /// <summary>
    /// Returns the path part of an absolute URL. The first '/' is searched from two characters past
    /// the start of a resolved scheme marker, and a trailing slash is trimmed unless the path is a
    /// lone '/'. Example: a path found there as '/sites/a/' gives '/sites/a'. With no '/' after the
    /// marker a resolved root string is returned, and a missing marker, or one at the
    /// second-to-last position, throws ArgumentException.
    /// </summary>
    internal static string ExtractWebRelativePath(string url)
    {
        int schemeIndex = url.IndexOf(StringResolver.GetString(14326));
        if (schemeIndex < 0 || schemeIndex == url.Length - 2)
        {
            throw new ArgumentException();
        }
        int pathIndex = url.IndexOf('/', schemeIndex + 2);
        if (pathIndex < 0)
        {
            return StringResolver.GetString(12761);
        }
        string path = url.Substring(pathIndex);
        if (path.Length > 1 && path[path.Length - 1] == '/')
        {
            return path.Substring(0, path.Length - 1);
        }
        return path;
    }

    /// <summary>
    /// Opens the web for a URL with elevated rights and no user token, through OpenWebElevated.
    /// </summary>
    internal static SPWeb OpenWeb(string url)
    {
        return OpenWebElevated(url, null);
    }

    /// <summary>
    /// Opens a site and web for a URL inside RunWithElevatedPrivileges, impersonating the user when
    /// a token is available. Objects created in the delegate keep that context after it returns.
    /// Both site and web get AllowUnsafeUpdates so that updates are accepted without request
    /// validation. The caller owns the returned web and its Site, and DisposeWeb releases both.
    /// </summary>
    internal static SPWeb OpenWebElevated(string url, SPUser user)
    {
        SPWeb web = null;
        SPSecurity.RunWithElevatedPrivileges(delegate
        {
            SPSite site = user != null && user.UserToken != null ? new SPSite(url, user.UserToken) : new SPSite(url);
            site.AllowUnsafeUpdates = true;
            // The web path comes from the decoded URL, so percent-encoded characters match the
            // server-relative path. If that web doesn't exist, the parameterless OpenWeb below is
            // tried before giving up with SPException.
            web = site.OpenWeb(ExtractWebRelativePath(HttpUtility.UrlDecode(url)));
            if (web == null)
            {
                throw new NullReferenceException(string.Format(StringResolver.GetString(10270), url));
            }
            if (!web.Exists)
            {
                web = site.OpenWeb();
            }
            if (web == null)
            {
                throw new NullReferenceException(string.Format(StringResolver.GetString(10270), url));
            }
            if (!web.Exists)
            {
                throw new SPException(string.Format(StringResolver.GetString(3675), url));
            }
            web.AllowUnsafeUpdates = true;
        });
        return web;
    }

    /// <summary>
    /// Follows the same sequence as OpenWebElevated but locates the web by ID within the site for
    /// the URL, without impersonation. A web that doesn't exist falls back to the parameterless
    /// OpenWeb, and if that also doesn't exist, an SPException naming both URL and ID is thrown.
    /// The caller owns the returned web and its Site.
    /// </summary>
    internal static SPWeb OpenWebById(string url, Guid webId)
    {
        SPWeb web = null;
        SPSecurity.RunWithElevatedPrivileges(delegate
        {
            SPSite site = new SPSite(url) { AllowUnsafeUpdates = true };
            {
                web = site.OpenWeb(webId);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(StringResolver.GetString(10270), url));
                }
                if (!web.Exists)
                {
                    web = site.OpenWeb();
                }
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(StringResolver.GetString(10270), url));
                }
                if (!web.Exists)
                {
                    throw new SPException(string.Format(StringResolver.GetString(3771), url, webId));
                }
                web.AllowUnsafeUpdates = true;
            }
        });
        return web;
    }

    /// <summary>
    /// Opens a site with elevated rights and no user token, through OpenSiteElevated.
    /// </summary>
    internal static SPSite OpenSite(string url)
    {
        return OpenSiteElevated(url, null);
    }

    /// <summary>
    /// Creates the SPSite inside the elevated delegate, with the user's token when there is one, so
    /// it keeps that context after returning; the caller must dispose it.
    /// </summary>
    internal static SPSite OpenSiteElevated(string url, SPUser user)
    {
        SPSite site = null;
        SPSecurity.RunWithElevatedPrivileges(delegate
        {
            if (user != null && user.UserToken != null)
            {
                site = new SPSite(url, user.UserToken);
                return;
            }
            site = new SPSite(url);
        });
        return site;
    }

    /// <summary>
    /// With checkExists, a site collection that doesn't exist raises SPException with a localized
    /// message from SPResource. Otherwise the administration object is created directly, and any
    /// failure comes from its constructor.
    /// </summary>
    internal static SPSiteAdministration GetSiteAdministration(string url, bool checkExists)
    {
        if (checkExists && !SPSite.Exists(new Uri(url)))
        {
            throw new SPException(SPResource.GetString(StringResolver.GetString(14323), new object[] { url }));
        }
        return new SPSiteAdministration(url);
    }

    /// <summary>
    /// Disposes the web and then its Site, swallowing any exception, so it can be called from
    /// finally blocks and with a null web. It is the release step for webs from OpenWeb,
    /// OpenWebElevated and OpenWebById.
    /// </summary>
    internal static void DisposeWeb(SPWeb web)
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
    /// Replaces placeholder tokens with values from the item after first applying the list and web
    /// tokens through ReplaceListTokens. An ID of 0, as for an item not yet saved, leaves the item
    /// ID token in place; a null item returns the text unchanged.
    /// </summary>
    internal static string ReplaceItemTokens(string text, SPListItem item)
    {
        if (item == null)
        {
            return text;
        }
        text = ReplaceListTokens(text, item.ParentList);
        if (item.ID != 0)
        {
            text = text.Replace(StringResolver.GetString(14279), item.ID.ToString());
        }
        return text;
    }

    /// <summary>
    /// Applies web tokens first, then replaces the list token with the absolute URL of the list's
    /// root folder, built with the site's MakeFullUrl. A null list returns the text unchanged.
    /// </summary>
    internal static string ReplaceListTokens(string text, SPList list)
    {
        if (list == null)
        {
            return text;
        }
        text = ReplaceWebTokens(text, list.ParentWeb);
        text = text.Replace(StringResolver.GetString(14284), list.ParentWeb.Site.MakeFullUrl(list.RootFolder.ServerRelativeUrl));
        return text;
    }

    /// <summary>
    /// Replaces the web token with the web's absolute URL; a null web leaves the text alone.
    /// </summary>
    internal static string ReplaceWebTokens(string text, SPWeb web)
    {
        if (web == null)
        {
            return text;
        }
        text = text.Replace(StringResolver.GetString(14288), web.Url);
        return text;
    }

    /// <summary>
    /// Wraps the text in two fixed strings only when the item's web stores site source XML whose
    /// source info store type equals one resolved value (case-insensitive) and the farm build's
    /// major version is 14. In every other case, including a missing or empty property, the text
    /// comes back unchanged.
    /// </summary>
    internal static string AppendVersionTag(string text, SPListItem item)
    {
        SPWeb web = item.ParentList.ParentWeb;
        string siteSourceXml = string.Empty;
        if (web.Properties.ContainsKey(StringResolver.GetString(13348)))
        {
            siteSourceXml = web.Properties[StringResolver.GetString(13348)];
        }
        if (string.IsNullOrEmpty(siteSourceXml) || string.Compare(GetSourceInfoStoreType(siteSourceXml), StringResolver.GetString(13325), StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return text;
        }
        Version buildVersion = SPFarm.Local.BuildVersion;
        if (buildVersion != null && buildVersion.Major == 14)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(StringResolver.GetString(13333));
            builder.Append(text);
            builder.Append(StringResolver.GetString(13381));
            return builder.ToString();
        }
        return text;
    }

    /// <summary>
    /// Creates a role definition with the full permission mask and binds it to the user on this
    /// web. The name is a resolved prefix plus a new GUID, so repeated calls don't collide. Inside
    /// the elevated delegate the definition is added to the web, an assignment for the user binds
    /// it, and web.Update persists both. The returned object is the instance that was added.
    /// </summary>
    internal static SPRoleDefinition CreateRoleDefinition(SPWeb web, SPUser user)
    {
        LogHelper.WriteInfoLog(StringResolver.GetString(13465), new object[] { user.ToString(), web.Url });
        SPRoleDefinition roleDefinition = new SPRoleDefinition();
        roleDefinition.Name = StringResolver.GetString(13390) + Guid.NewGuid().ToString();
        roleDefinition.Description = StringResolver.GetString(13393);
        roleDefinition.BasePermissions = SPBasePermissions.FullMask;
        SPSecurity.RunWithElevatedPrivileges(delegate
        {
            web.RoleDefinitions.Add(roleDefinition);
            SPRoleAssignment roleAssignment = new SPRoleAssignment(user);
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
            web.RoleAssignments.Add(roleAssignment);
            web.Update();
            LogHelper.WriteInfoLog(StringResolver.GetString(3823), new object[] { roleDefinition.Name });
        });
        return roleDefinition;
    }

    /// <summary>
    /// Maps a lookup value from source form to target form. A value already containing the target
    /// separator is returned unchanged, as is one that doesn't split into exactly two non-empty
    /// parts on StringSplits.LookupDeployerSplitter. Otherwise the first part is a source item ID,
    /// searched for in the list with the given ID, and the result is the target item ID, the
    /// separator and the display part. An unknown source ID gives an empty string.
    /// </summary>
    internal static string ResolveLookupValue(SPWeb web, string listId, string value)
    {
        if (value.Contains(StringResolver.GetString(9379)))
        {
            return value;
        }
        string[] parts = value.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            return value;
        }
        string sourceItemId = parts[0];
        string displayValue = parts[1];
        SPListItem item = FindItemInWebList(web, listId, sourceItemId);
        if (item != null)
        {
            return item.ID + StringResolver.GetString(9379) + displayValue;
        }
        return string.Empty;
    }

    /// <summary>
    /// Same mapping as ResolveLookupValue, but it searches a list that is already open, so there is
    /// no web lookup and no list GUID parsing.
    /// </summary>
    internal static string ResolveLookupValueInList(SPWeb web, SPList list, string value)
    {
        if (value.Contains(StringResolver.GetString(9379)))
        {
            return value;
        }
        string[] parts = value.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            return value;
        }
        string sourceItemId = parts[0];
        string displayValue = parts[1];
        SPListItem item = FindItemBySourceId(list, sourceItemId);
        if (item != null)
        {
            return item.ID + StringResolver.GetString(9379) + displayValue;
        }
        return string.Empty;
    }

    /// <summary>
    /// Resolves a lookup that points to the item itself. It applies only to saved items (ID &gt; 0)
    /// whose lookup field targets either a resolved special marker or the item's own list GUID. The
    /// value must split into at least two parts on StringSplits.LookupSplitter, the first equal
    /// case-insensitively to a resolved marker, and the result is the item's ID, the separator and
    /// the second part. Any unmet condition returns false with an empty result.
    /// </summary>
    private static bool TryResolveSelfLookupValue(SPListItem item, SPFieldLookup lookupField, string value, out string resolvedValue)
    {
        resolvedValue = string.Empty;
        if (item.ID <= 0)
        {
            return false;
        }
        if (string.Compare(lookupField.LookupList, StringResolver.GetString(16004), true) != 0)
        {
            if (!Utils.IsGuid(lookupField.LookupList))
            {
                return false;
            }
            if (new Guid(lookupField.LookupList) != item.ParentList.ID)
            {
                return false;
            }
        }
        string[] parts = value.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length <= 1)
        {
            return false;
        }
        if (string.Compare(parts[0], StringResolver.GetString(16015), true) != 0)
        {
            return false;
        }
        resolvedValue = item.ID + StringResolver.GetString(9379) + parts[1];
        return true;
    }

    /// <summary>
    /// Converts a value of two '|'-separated parts, the second a term GUID, into that term's WSS ID
    /// for the item, the separator and the entire original value. Any other part count gives an
    /// empty string, and a second part that isn't a GUID makes the Guid constructor throw
    /// FormatException.
    /// </summary>
    private static string ResolveTaxonomyValue(SPListItem item, string value)
    {
        string[] parts = value.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            return string.Empty;
        }
        Guid termId = new Guid(parts[1]);
        return DataUtils.GetIOC<IUtilities>().GetWssIdByTermId(item, termId) + StringResolver.GetString(9379) + value;
    }

    /// <summary>
    /// Returns the list's source generator serialized as XML, prefixed with the list ID and a
    /// resolved separator. The web property holds a serialized SourceXmlGeneratorCollection keyed
    /// by list GUID; a missing property or no entry for the list gives an empty string. A listId
    /// that isn't a GUID, or any deserialization failure, is logged with the web URL and rethrown.
    /// </summary>
    public static string GetSourceXml(SPWeb web, string listId)
    {
        try
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(16013), new object[] { web.Url, listId });
            LogHelper.WriteInfoLog(StringResolver.GetString(16087), new object[] { web.Url, web.Properties.Count });
            if (web.Properties.ContainsKey(StringResolver.GetString(13609)))
            {
                SourceXmlGeneratorCollection generators = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[StringResolver.GetString(13609)]);
                Guid listGuid = new Guid(listId);
                SourceXmlGenerator generator;
                if (generators.TryGetValue(listGuid, out generator))
                {
                    return listId + StringResolver.GetString(16229) + Utils.SerializeToXml(generator);
                }
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(16227), new object[] { web.Url, ex });
            throw;
        }
    }

    /// <summary>
    /// Drops everything through the first '#' of GetSourceXml's result and deserializes the rest.
    /// With no '#', IndexOf gives -1 and the whole string is used. It returns null when the list
    /// has no source XML.
    /// </summary>
    public static SPS2003BaseListSourceXmlGenerator GetBaseListGenerator(SPWeb web, SPList list)
    {
        string sourceXml = GetSourceXml(web, list.ID.ToString());
        if (string.IsNullOrEmpty(sourceXml))
        {
            return null;
        }
        sourceXml = sourceXml.Substring(sourceXml.IndexOf('#') + 1);
        return Utils.DeserializeFromXml<SPS2003BaseListSourceXmlGenerator>(sourceXml);
    }

    /// <summary>
    /// Reads one node's text from the list's source generator XML, returning an empty string when
    /// there is no source XML or no matching node. External resources are not resolved because
    /// XmlResolver is null, and malformed XML throws to the caller.
    /// </summary>
    private static string GetListSourceXmlInnerText(SPWeb web, SPList list)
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
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(sourceXml);
        XmlNode node = document.DocumentElement.SelectSingleNode(StringResolver.GetString(16217));
        if (node == null)
        {
            return string.Empty;
        }
        return node.InnerText;
    }

    /// <summary>
    /// Loads the XML and returns the inner text of a fixed path below the root. Empty or null
    /// input, or a missing node, gives an empty string; malformed XML throws XmlException to the
    /// caller.
    /// </summary>
    public static string ExtractXmlInnerText(string xml)
    {
        if (string.IsNullOrEmpty(xml))
        {
            return string.Empty;
        }
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(xml);
        if (document.DocumentElement == null)
        {
            return string.Empty;
        }
        XmlNode node = document.DocumentElement.SelectSingleNode(StringResolver.GetString(16217));
        if (node == null)
        {
            return string.Empty;
        }
        return node.InnerText;
    }

    /// <summary>
    /// Same as ExtractXmlInnerText but with a different XPath.
    /// </summary>
    public static string ExtractXmlInnerTextAlt(string xml)
    {
        if (string.IsNullOrEmpty(xml))
        {
            return string.Empty;
        }
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(xml);
        if (document.DocumentElement == null)
        {
            return string.Empty;
        }
        XmlNode node = document.DocumentElement.SelectSingleNode(StringResolver.GetString(16309));
        if (node == null)
        {
            return string.Empty;
        }
        return node.InnerText;
    }

    /// <summary>
    /// Opens the list by GUID in the web and searches it with FindItemBySourceId. Any exception,
    /// including a list ID that isn't a GUID or a list the web doesn't contain, is logged and
    /// turned into null, the same result as an item that isn't found.
    /// </summary>
    private static SPListItem FindItemInWebList(SPWeb web, string listId, string sourceItemId)
    {
        try
        {
            SPList list = web.Lists[new Guid(listId)];
            if (list == null)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(16305), new object[0]);
                return null;
            }
            return FindItemBySourceId(list, sourceItemId);
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(16285), new object[] { ex });
            return null;
        }
    }

    /// <summary>
    /// Scans the list for the first item whose property-bag source XML has an ID node equal,
    /// case-insensitively, to sourceItemId. Discussion boards are read through a query with added
    /// view attributes and a resolved query string; other lists use Items. Items without the
    /// property are skipped, and items whose XML lacks the ID node are logged. An item with
    /// unparsable XML aborts the whole search with a logged null, so later items are not examined.
    /// </summary>
    private static SPListItem FindItemBySourceId(SPList list, string sourceItemId)
    {
        try
        {
            SPListItemCollection items;
            if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
            {
                SPQuery query = new SPQuery();
                query.ViewAttributes = query.ViewAttributes + StringResolver.GetString(16377);
                query.Query = StringResolver.GetString(16339);
                items = list.GetItems(query);
            }
            else
            {
                items = list.Items;
            }
            LogHelper.WriteInfoLog(StringResolver.GetString(15417), new object[] { list.Items.Count });
            foreach (SPListItem item in items)
            {
                if (!item.Properties.ContainsKey(StringResolver.GetString(13609)))
                {
                    continue;
                }
                object sourceXml = item.Properties[StringResolver.GetString(13609)];
                LogHelper.WriteInfoLog(StringResolver.GetString(15456), new object[] { item.Url, sourceXml });
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.LoadXml(sourceXml.ToString());
                XmlNode sourceIdNode = document.DocumentElement.SelectSingleNode(StringResolver.GetString(15530));
                if (sourceIdNode != null)
                {
                    string sourceId = sourceIdNode.InnerText;
                    if (string.Compare(sourceItemId, sourceId, true) != 0)
                    {
                        continue;
                    }
                    LogHelper.WriteInfoLog(StringResolver.GetString(15540), new object[] { item.Url });
                    return item;
                }
                LogHelper.WriteInfoLog(StringResolver.GetString(15595), new object[] { item.Url });
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(16285), new object[] { ex });
            return null;
        }
        return null;
    }

    /// <summary>
    /// Updates the item without forcing a version overwrite, through UpdateItemWithVersioning.
    /// </summary>
    internal static void SystemUpdateItem(SPListItem item)
    {
        UpdateItemWithVersioning(item, false);
    }

    /// <summary>
    /// Picks one of three update paths. SystemUpdate(false) is used only for versioned lists that
    /// aren't document libraries, when overwriteVersion is false and the item is published, or is a
    /// draft whose moderation status isn't Draft. Failing that, ForceCheckout lists go through
    /// UpdateInternal and all others get UpdateOverwriteVersion inside an EventFiringScope.
    /// Example: a published item in a versioned custom list gets SystemUpdate with overwriteVersion
    /// false, and falls through to the later paths with true.
    /// </summary>
    internal static void UpdateItemWithVersioning(SPListItem item, bool overwriteVersion)
    {
        bool useSystemUpdate = false;
        if (item.ParentList.BaseType != SPBaseType.DocumentLibrary && item.ParentList.EnableVersioning && !overwriteVersion)
        {
            SPFileLevel level = item.Level;
            if (level == SPFileLevel.Published)
            {
                useSystemUpdate = true;
            }
            else if (level == SPFileLevel.Draft)
            {
                if (item.ModerationInformation == null)
                {
                    // Without moderation information, the status field is read as text and
                    // compared with Draft's numeric value; a null field value makes ToString throw
                    // to the caller.
                    string moderationStatus = item[StringResolver.GetString(15656)].ToString();
                    useSystemUpdate = string.Compare(moderationStatus, ((int)SPModerationStatusType.Draft).ToString(), true, CultureInfo.InvariantCulture) != 0;
                }
                else
                {
                    useSystemUpdate = item.ModerationInformation.Status != SPModerationStatusType.Draft;
                }
            }
        }

        if (useSystemUpdate)
        {
            item.SystemUpdate(false);
            return;
        }
        if (item.ParentList.ForceCheckout)
        {
            // Arguments in order: not a system update, preserve item version, no new GUID,
            // migration mode, no publish, no new version, no check-out, no check-in, after events
            // not suppressed, UI version not preserved.
            UpdateInternal(item, false, true, Guid.Empty, true, false, true, false, false, false, false);
            return;
        }
        using (new EventFiringScope())
        {
            item.UpdateOverwriteVersion();
        }
    }

    /// <summary>
    /// True only for items with a file: either moderation is on and the item is Approved, or minor
    /// versions are on and the file is Published. Items without a file, such as plain list items,
    /// always give false.
    /// </summary>
    internal static bool NeedsModerationApproval(SPListItem item)
    {
        SPList list = item.ParentList;
        if (item.File == null)
        {
            return false;
        }
        if (list.EnableModeration && item.ModerationInformation != null && item.ModerationInformation.Status == SPModerationStatusType.Approved)
        {
            return true;
        }
        return list.EnableMinorVersions && item.File.Level == SPFileLevel.Published;
    }

    /// <summary>
    /// Reads the editor and modified date from a value map under two resolved keys. The editor may
    /// be an SPUser, a login string resolved through GetOrEnsureUser, or an int site-user ID;
    /// lookup failures are logged and leave it null, and values of other types are ignored. The
    /// date may be a DateTime or a string parsed with the web's language culture, user overrides
    /// allowed. A string that doesn't parse throws FormatException to the caller, and missing keys
    /// leave both outputs null.
    /// </summary>
    internal static void ExtractEditorAndDate(SPWeb web, Dictionary<string, object> values, out SPUser editor, out DateTime? modified)
    {
        editor = null;
        object editorValue;
        if (values.TryGetValue(StringResolver.GetString(15005), out editorValue))
        {
            if (editorValue is SPUser)
            {
                editor = editorValue as SPUser;
            }
            else if (editorValue is string)
            {
                string loginName = editorValue as string;
                try
                {
                    editor = GetOrEnsureUser(web, loginName);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(15622), new object[] { editorValue, web.Url, ex });
                }
            }
            else if (editorValue is int)
            {
                try
                {
                    editor = web.SiteUsers.GetByID((int)editorValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(15681), new object[] { editorValue, web.Url, ex });
                }
            }
        }

        modified = null;
        object modifiedValue;
        if (values.TryGetValue(StringResolver.GetString(15050), out modifiedValue))
        {
            if (modifiedValue is DateTime)
            {
                modified = (DateTime)modifiedValue;
                // Returning here is final only for the date part; the editor was already settled
                // above.
                return;
            }
            if (modifiedValue is string)
            {
                modified = DateTime.Parse(modifiedValue as string, new CultureInfo((int)web.Language, true));
            }
        }
    }

    /// <summary>
    /// Tells whether the item is past draft state. With moderation on, it is true unless moderation
    /// information is missing or its status is Draft. Without moderation, it is true only when
    /// minor versions are on, the item has a file and the file's level isn't Draft. Example:
    /// moderation off and minor versions off give false for every item.
    /// </summary>
    internal static bool IsEditableByModeration(SPListItem item)
    {
        SPList list = item.ParentList;
        if (list.EnableModeration)
        {
            SPModerationInformation moderation = item.ModerationInformation;
            if (moderation == null)
            {
                return false;
            }
            if (item.ModerationInformation.Status == SPModerationStatusType.Draft)
            {
                return false;
            }
            return true;
        }
        if (!list.EnableMinorVersions)
        {
            return false;
        }
        if (item.File == null)
        {
            return false;
        }
        if (item.File.Level == SPFileLevel.Draft)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reads a boolean field from an Events-list item or item version; every other template returns
    /// false. The type test uses exact equality with typeof(T), so derived types are not handled
    /// and give false. A missing or null field value throws inside the try and is logged with the
    /// item ID and URL, and an unparsable value leaves the result false.
    /// </summary>
    internal static bool ReadItemMetadata<T>(SPListTemplateType templateType, T item)
    {
        bool result = false;
        string url = string.Empty;
        int itemId = -1;
        if (templateType == SPListTemplateType.Events)
        {
            try
            {
                if (typeof(T) == typeof(SPListItem))
                {
                    SPListItem listItem = (object)item as SPListItem;
                    itemId = listItem.ID;
                    url = listItem.Url;
                    bool.TryParse(listItem[StringResolver.GetString(15047)].ToString(), out result);
                }
                else if (typeof(T) == typeof(SPListItemVersion))
                {
                    SPListItemVersion version = (object)item as SPListItemVersion;
                    itemId = version.ListItem.ID;
                    url = version.Url;
                    bool.TryParse(version[StringResolver.GetString(15047)].ToString(), out result);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(15806), new object[] { itemId, url, ex });
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a field-to-value map for the item and hands it to ConvertFieldValues, passing the
    /// Events flag from ReadItemMetadata as both of its flags. Page separators are skipped, and a
    /// field whose value can't be read is logged and left out without failing the item.
    /// Taxonomy-style lookups take their value from IUtilities when it returns one. Ordinary
    /// lookups whose target field is a DateTime get their display date converted to UTC.
    /// </summary>
    internal static Dictionary<string, object> GetItemFieldValues(SPListItem item)
    {
        bool convertDates = ReadItemMetadata<SPListItem>(item.ParentList.BaseTemplate, item);
        Dictionary<SPField, object> fieldValues = new Dictionary<SPField, object>();
        foreach (SPField field in item.Fields)
        {
            try
            {
                if (field.Type == SPFieldType.PageSeparator)
                {
                    continue;
                }
                object value = item[field.Id];
                SPFieldType fieldType = field.Type;
                if (fieldType.Equals(SPFieldType.Lookup))
                {
                    // Two type names and two value-type names mark a lookup as taxonomy; the value
                    // type is compared through its ToString form, which is the type's full name.
                    if (string.Compare(field.TypeAsString, StringResolver.GetString(10348), true) == 0
                        || string.Compare(field.TypeAsString, StringResolver.GetString(10362), true) == 0
                        || string.Compare(field.FieldValueType.ToString(), StringResolver.GetString(15065)) == 0
                        || string.Compare(field.FieldValueType.ToString(), StringResolver.GetString(15134)) == 0)
                    {
                        object taxonomyValue = DataUtils.GetIOC<IUtilities>().GetTaxonomyFieldValuesForDeployer(item, field);
                        value = taxonomyValue ?? value;
                    }
                    else
                    {
                        SPFieldLookup lookupField = (SPFieldLookup)field;
                        string lookupListId = lookupField.LookupList;
                        // Only string values that already contain the lookup separator are
                        // candidates, so empty or non-string lookups keep their raw value.
                        if (!string.IsNullOrEmpty(lookupListId) && value is string && value.ToString().Contains(StringResolver.GetString(9379)))
                        {
                            try
                            {
                                SPList lookupList = null;
                                // A resolved marker in LookupList means the lookup targets its own
                                // list; a lookup into another web opens that web by ID through
                                // OpenWebById. Any failure here is swallowed and the original
                                // value kept.
                                if (string.Compare(lookupListId, StringResolver.GetString(15814), StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    lookupList = item.ParentList;
                                }
                                else
                                {
                                    SPWeb lookupWeb = item.Web.ID != lookupField.LookupWebId ? OpenWebById(item.Web.Site.Url, lookupField.LookupWebId) : item.Web;
                                    if (lookupWeb != null)
                                    {
                                        lookupList = lookupWeb.Lists[new Guid(lookupListId)];
                                    }
                                }
                                if (lookupList != null)
                                {
                                    SPField targetField = lookupList.Fields.GetFieldByInternalName(lookupField.LookupField);
                                    object convertedValue;
                                    if (targetField != null && targetField.Type == SPFieldType.DateTime && TryConvertLookupDateToUtc(item, value, lookupField, out convertedValue))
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
                LogHelper.WriteInfoLog(StringResolver.GetString(15809), new object[] { field.Title, field.InternalName, item.ID, item.ParentList.RootFolder.ServerRelativeUrl, ex });
            }
        }
        return ConvertFieldValues(fieldValues, convertDates, convertDates);
    }

    /// <summary>
    /// Parses the value as a lookup and, when its display text is a date, converts it from the
    /// web's time zone to UTC. Example: ID 7 with a date display text yields "7", the separator,
    /// then the UTC date's ToString. Convert.ToDateTime and ToString both use the current thread
    /// culture. Non-date text, a null display value or any exception return false with
    /// convertedValue equal to the input.
    /// </summary>
    private static bool TryConvertLookupDateToUtc(SPListItem item, object value, SPFieldLookup lookupField, out object convertedValue)
    {
        convertedValue = value;
        try
        {
            SPFieldLookupValue lookupValue = (SPFieldLookupValue)lookupField.GetFieldValue(value.ToString());
            if (lookupValue.LookupValue == null)
            {
                return false;
            }
            if (Utils.IsDate(lookupValue.LookupValue, true))
            {
                DateTime localDate = Convert.ToDateTime(lookupValue.LookupValue);
                convertedValue = lookupValue.LookupId.ToString() + StringResolver.GetString(9379) + item.Web.RegionalSettings.TimeZone.LocalTimeToUTC(localDate).ToString();
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Version counterpart of GetItemFieldValues. It reads values by internal name and skips page
    /// separators, and when the Events flag is set it converts the built-in start and end dates
    /// from local time to UTC. A failing field, including a null date under the cast, is logged and
    /// omitted. ConvertFieldValues always gets true as its first flag here, unlike the item path.
    /// </summary>
    internal static Dictionary<string, object> GetVersionFieldValues(SPListItemVersion version)
    {
        bool convertDates = ReadItemMetadata<SPListItemVersion>(version.ListItem.ParentList.BaseTemplate, version);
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
                if (convertDates && (field.Id == SPBuiltInFieldId.StartDate || field.Id == SPBuiltInFieldId.EndDate))
                {
                    value = version.ListItem.Web.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)value);
                }
                fieldValues.Add(field, value);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(15809), new object[] { field.Title, field.InternalName, version.ListItem.ID, version.ListItem.ParentList.RootFolder.ServerRelativeUrl, ex });
            }
        }
        return ConvertFieldValues(fieldValues, true, convertDates);
    }

    /// <summary>
    /// Parses an enum name, or a numeric string, which Enum.Parse also accepts, case-sensitively
    /// into result. On null input or failure, result keeps its incoming value and false is
    /// returned. A T that isn't an enum makes Enum.Parse throw ArgumentException, which is also
    /// caught.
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
    /// Copies the name while lowercasing the four characters after each "_x" (lowercase 'x' only);
    /// everything else is copied as is. Example: "a_x00C0b" becomes "a_x00c0b". When the 'x' lies
    /// within the last five characters, it is replaced by '_' instead: "ab_x12" becomes "ab__12",
    /// and "_x0041" becomes "__0041".
    /// </summary>
    internal static string DecodeEncodedName(string name)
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
            // After a sequence, the character that follows the four copied characters is appended
            // here unchanged and index moves past it.
            if (index < length)
            {
                builder.Append(name[index]);
            }
            index++;
        }
        return builder.ToString();
    }

    /// <summary>
    /// Makes a content type name usable. It trims whitespace and trailing periods, replaces one
    /// resolved substring with another, turns each invalid content-type character into '_', and
    /// cuts names over 128 characters to their first 127, so a 200-character name becomes 127 long.
    /// With ensureUnique, numbered variants from a resolved format are tried, counting from 1. Any
    /// exception is logged as a warning and the name as processed so far is returned.
    /// </summary>
    internal static string SanitizeContentTypeName(SPWeb web, string name, bool ensureUnique)
    {
        try
        {
            name = name.Trim();
            name = name.TrimEnd(StringSplits.Period);
            name = name.Replace(StringResolver.GetString(267), StringResolver.GetString(13709));
            if (name.IndexOfAny(Talnelio.Common.SPS2007Handler.Constants.SPContentTypeInvalidCharacters) > -1)
            {
                foreach (char invalidChar in Talnelio.Common.SPS2007Handler.Constants.SPContentTypeInvalidCharacters)
                {
                    name = name.Replace(invalidChar, '_');
                }
            }
            if (name.Length > 128)
            {
                name = name.Substring(0, 127);
            }
            if (ensureUnique)
            {
                string candidate = name;
                int counter = 1;
                // AvailableContentTypes also includes types inherited from parent webs, so a name
                // used higher up counts as taken too.
                while (web.AvailableContentTypes[candidate] != null)
                {
                    candidate = string.Format(StringResolver.GetString(264), name, counter++);
                }
                name = candidate;
            }
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Warning, StringResolver.GetString(273), new object[] { ex });
        }
        return name;
    }

    /// <summary>
    /// Decodes a URL-encoded file name, makes it a valid leaf name and sets message when certain
    /// changes were needed. Illegal leaf-name characters become '_', and a resolved substring is
    /// replaced until none remains. Leading and trailing periods are trimmed, with a replacement
    /// string added in their place. Names over 128 characters are shortened. Replacing illegal
    /// characters alone doesn't set message, so null means no other change was made.
    /// </summary>
    internal static string SanitizeFileName(string fileName, out string message, params char[] invalidChars)
    {
        message = null;
        string decodedName = Utils.UrlDecode(fileName);
        string sanitizedName = decodedName;
        int illegalIndex = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(sanitizedName);
        while (illegalIndex > -1)
        {
            // Replace swaps every occurrence of that character, so each pass removes one distinct
            // illegal character until SharePoint finds none.
            sanitizedName = sanitizedName.Replace(sanitizedName[illegalIndex], '_');
            illegalIndex = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(sanitizedName);
        }
        decodedName = sanitizedName;
        // Runs until no occurrence remains, setting the change message each time.
        while (decodedName.IndexOf(StringResolver.GetString(267)) != -1)
        {
            message = StringResolver.GetString(349);
            decodedName = decodedName.Replace(StringResolver.GetString(267), StringResolver.GetString(391));
        }

        string result = decodedName.Trim();
        if (result.StartsWith(StringResolver.GetString(391)))
        {
            message = StringResolver.GetString(349);
            result = StringResolver.GetString(13709) + result.TrimStart(StringSplits.Period);
        }
        if (result.EndsWith(StringResolver.GetString(391)))
        {
            message = StringResolver.GetString(349);
            result = result.TrimEnd(StringSplits.Period) + StringResolver.GetString(13709);
        }
        if (result.Length <= 128)
        {
            return result;
        }

        Log.WriteLine(LogLevel.Warning, StringResolver.GetString(389), result, new object[0]);
        string extension = Path.GetExtension(result);
        string nameWithoutExtension = Path.GetFileNameWithoutExtension(result);
        // There are three ways to shorten. An extension longer than 128 characters keeps the first
        // 128 characters of the whole name. A base name longer than its extension is cut to 128
        // minus the extension length: a 145-character base with ".docx" becomes 123 + 5 = 128.
        // Otherwise base and extension are rejoined and cut to 128.
        if (extension.Length > 128)
        {
            result = result.Remove(128);
        }
        else if (extension.Length < nameWithoutExtension.Length)
        {
            nameWithoutExtension = nameWithoutExtension.Remove(128 - extension.Length);
            result = nameWithoutExtension + extension;
        }
        else
        {
            result = nameWithoutExtension + extension;
            result = result.Remove(128);
        }

        // An earlier change message gets a suffix appended; otherwise the length message alone is
        // used.
        if (message != null)
        {
            message = message + StringResolver.GetString(493);
        }
        else
        {
            message = StringResolver.GetString(471);
        }
        Log.WriteLine(LogLevel.Warning, StringResolver.GetString(1587), nameWithoutExtension, new object[0]);
        return result;
    }

    /// <summary>
    /// Reads the moderation status field as a string and casts its number to
    /// TSPModerationStatusType; a non-string or non-numeric value becomes -1 before the cast.
    /// </summary>
    internal static TSPModerationStatusType GetModerationStatus(SPListItem item)
    {
        int status;
        if (!int.TryParse(item[StringResolver.GetString(15656)] as string, out status))
        {
            status = -1;
        }
        return (TSPModerationStatusType)status;
    }

    /// <summary>
    /// Version counterpart of GetModerationStatus, with the same -1 default.
    /// </summary>
    internal static TSPModerationStatusType GetVersionModerationStatus(SPListItemVersion version)
    {
        int status;
        if (!int.TryParse(version[StringResolver.GetString(15656)] as string, out status))
        {
            status = -1;
        }
        return (TSPModerationStatusType)status;
    }

    /// <summary>
    /// True for discussion boards detected by either base type or base template; every other list
    /// gives false.
    /// </summary>
    internal static bool IsDocumentSetOrLibrary(SPList list)
    {
        return list.BaseType == SPBaseType.DiscussionBoard || list.BaseTemplate == SPListTemplateType.DiscussionBoard;
    }

    /// <summary>
    /// A non-empty URL is skipped when it starts with either of two resolved prefixes. An empty URL
    /// is judged instead by the list's source generator XML: it is skipped when the selected node's
    /// text equals a resolved value, case-insensitively. url must not be null, since Equals is
    /// called on it.
    /// </summary>
    internal static bool IsSkippedUrl(string url, SPWeb web, SPList list)
    {
        if (!url.Equals(string.Empty))
        {
            return url.StartsWith(StringResolver.GetString(1555)) || url.StartsWith(StringResolver.GetString(1562));
        }
        return string.Compare(GetListSourceXmlInnerText(web, list), StringResolver.GetString(1635), true) == 0;
    }

    /// <summary>
    /// Builds a non-external navigation node for the web's welcome page. An empty title falls back
    /// to the web title, and a missing welcome page to a resolved page name. The URL is the
    /// server-relative web URL, a separator string and the page; a null web gives null.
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
            welcomePage = StringResolver.GetString(1643);
        }
        return new SPNavigationNode(title, web.ServerRelativeUrl + StringResolver.GetString(12761) + welcomePage, false);
    }

    /// <summary>
    /// Adds the web to its parent's quick launch unless it is a root web, the parent uses shared
    /// navigation, or any publishing check is true (the root web, the parent, site infrastructure,
    /// the web feature). An SPException from the checks or the add is logged. If the checks throw
    /// FileNotFoundException, the node is added without them.
    /// </summary>
    internal static void AddToQuickLaunch(SPWeb web)
    {
        SPWeb parentWeb = web.ParentWeb;
        if (parentWeb == null)
        {
            return;
        }
        LogHelper.WriteInfoLog(StringResolver.GetString(1662), new object[] { web.Title, web.ParentWeb.Title });
        IUtilities utilities = DataUtils.GetIOC<IUtilities>();
        if (parentWeb.Navigation.UseShared)
        {
            return;
        }
        try
        {
            if (!RemoteDeployerService.IsPublishingWeb(web.Site.RootWeb)
                && !RemoteDeployerService.IsPublishingWeb(web.ParentWeb)
                && !HasPublishingInfrastructure(web.Site)
                && !HasPublishingFeature(web))
            {
                SPNavigationNode node = CreateNavigationNode(web, web.Title);
                utilities.AddtoQuickLaunch(web, node);
                LogHelper.WriteInfoLog(StringResolver.GetString(1726), new object[] { web.Title, web.ParentWeb.Title });
            }
        }
        catch (SPException ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(1749), new object[] { web.Title, web.ParentWeb.Title, ex });
        }
        catch (FileNotFoundException)
        {
            try
            {
                SPNavigationNode node = CreateNavigationNode(web, web.Title);
                utilities.AddtoQuickLaunch(web, node);
                LogHelper.WriteInfoLog(StringResolver.GetString(1726), new object[] { web.Title, web.ParentWeb.Title });
            }
            catch (SPException ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(1749), new object[] { web.Title, web.ParentWeb.Title, ex });
            }
        }
    }

    /// <summary>
    /// Reports whether a type counts as simple: the numeric primitives, bool, char, decimal,
    /// DateTime, string, byte[], Uri, XmlQualifiedName, TimeSpan, Guid, XmlElement, XmlNode[], and
    /// the Enum and ValueType types themselves. Concrete enum types, object, Array and all other
    /// types give false. Enums are tested first because their type code is that of the underlying
    /// integer, which the switch would accept.
    /// </summary>
    internal static bool IsSimpleType(Type type)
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
        }
        if (type == typeof(byte[]))
        {
            return true;
        }
        if (type == typeof(object))
        {
            return false;
        }
        if (type == typeof(Uri) || type == typeof(XmlQualifiedName) || type == typeof(TimeSpan) || type == typeof(Guid))
        {
            return true;
        }
        if (type == typeof(Enum) || type == typeof(ValueType))
        {
            return true;
        }
        if (type == typeof(Array))
        {
            return false;
        }
        return type == typeof(XmlElement) || type == typeof(XmlNode[]);
    }

    /// <summary>
    /// Throws a WCF fault only when IUtilities recognizes the exception as a list data validation
    /// error, using the message it supplies. Otherwise it returns normally and the caller still has
    /// to handle the exception.
    /// </summary>
    internal static void ThrowValidationFault(Guid listId, string itemUrl, Exception exception)
    {
        string message;
        if (DataUtils.GetIOC<IUtilities>().HandleListDataValidationException(exception, out message))
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(1891), new object[] { itemUrl, listId, message, exception });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), message);
        }
    }

    /// <summary>
    /// Deletes every web part whose runtime type full name differs, case-insensitively, from one
    /// resolved type name. Parts are collected first and deleted afterwards, because deleting while
    /// enumerating manager.WebParts would change the collection under its enumerator. A failure on
    /// one part is logged and the rest continue; a failure during enumeration is logged and ends
    /// the method.
    /// </summary>
    internal static void DeleteCustomWebParts(SPLimitedWebPartManager manager)
    {
        if (manager == null)
        {
            return;
        }
        try
        {
            List<WebPart> webPartsToDelete = new List<WebPart>(manager.WebParts.Count);
            foreach (WebPart webPart in manager.WebParts)
            {
                if (string.Compare(webPart.GetType().FullName, StringResolver.GetString(1957), true) != 0)
                {
                    webPartsToDelete.Add(webPart);
                }
            }
            foreach (WebPart webPart in webPartsToDelete)
            {
                try
                {
                    manager.DeleteWebPart(webPart);
                    LogHelper.WriteInfoLog(StringResolver.GetString(1942), new object[] { webPart.Title });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(2035), new object[] { webPart.Title ?? webPart.ID, ex });
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(2003), new object[] { ex });
        }
    }

    /// <summary>
    /// Rewrites anchor hrefs, anchor link text and image sources through the named ILinkResolver
    /// and returns the saved document in result. The return value is true only when every href and
    /// image resolution succeeded, and rewriting continues after a failed one. HTML with any parse
    /// error, or an exception outside the per-node handlers, returns the original HTML and false.
    /// Per-node exceptions are swallowed, leaving that node as far as it had been changed.
    /// </summary>
    public static bool RewriteLinks(string html, string resolverName, string sourceUrl, string targetUrl, out string result)
    {
        bool allResolved = true;
        // These three values persist across loop iterations and go to the resolver by ref, so each
        // call starts from the previous node's result.
        string targetItemUrl = null;
        string targetTextUrl = null;
        string targetImageUrl = null;
        try
        {
            ILinkResolver resolver = LinkResolverFactory.GetLinkResolver(resolverName);
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);
            document.OptionOutputOriginalCase = true;
            // The loop returns on its first iteration, so any entry in ParseErrors aborts the
            // rewrite.
            foreach (HtmlParseError parseError in document.ParseErrors)
            {
                result = html;
                return false;
            }

            HtmlNodeCollection anchors = document.DocumentNode.SelectNodes(StringResolver.GetString(1038));
            if (anchors != null)
            {
                foreach (HtmlNode anchor in anchors)
                {
                    try
                    {
                        if (IsLinkExcluded(anchor))
                        {
                            continue;
                        }
                        HtmlAttribute href = anchor.Attributes[StringResolver.GetString(1043)];
                        string originalUrl = href.Value;
                        // Hrefs beginning with the resolved separator string are left untouched.
                        if (originalUrl.StartsWith(StringResolver.GetString(16229)))
                        {
                            continue;
                        }
                        // Example: href "a.aspx#top" resolving to "b.aspx" splits into "a.aspx"
                        // and "top". Since "a.aspx" differs from the target, href and
                        // targetItemUrl become "b.aspx", the separator and "top". Without a '#',
                        // the href is just the resolved target.
                        string[] urlParts = href.Value.Split(new char[] { '#' });
                        allResolved &= resolver.TryGetMatchingTargetItemUrl(href.Value, sourceUrl, targetUrl, ref targetItemUrl);
                        if (urlParts.Length == 2 && urlParts[0] == targetItemUrl)
                        {
                            href.Value = targetItemUrl = urlParts[0] + StringResolver.GetString(16229) + urlParts[1];
                        }
                        else if (urlParts.Length == 2)
                        {
                            href.Value = targetItemUrl = targetItemUrl + StringResolver.GetString(16229) + urlParts[1];
                        }
                        else
                        {
                            href.Value = targetItemUrl;
                        }

                        // For one resolver name the href is rebased onto targetUrl when
                        // HasMatchingPathSegment holds. Every other case assigns targetItemUrl,
                        // which already carries any fragment added above.
                        if (resolverName == StringResolver.GetString(1054))
                        {
                            if (HasMatchingPathSegment(href.Value, targetItemUrl))
                            {
                                href.Value = RebaseUrl(href.Value, targetItemUrl, sourceUrl, targetUrl);
                            }
                            else
                            {
                                href.Value = targetItemUrl;
                            }
                        }
                        else
                        {
                            href.Value = targetItemUrl;
                        }

                        // Link text is rewritten only when the first child shows the decoded
                        // original URL. The span replaced runs from a resolved marker in the text
                        // to the end of the URL: with the marker at 0 and a 20-character URL at
                        // 10, textLength is 30 and characters 0 to 29 are resolved. With the
                        // marker absent or the span empty, the URL alone is used.
                        if (anchor.FirstChild != null)
                        {
                            string innerHtml = Utils.UrlDecode(anchor.FirstChild.InnerHtml);
                            string innerText = Utils.UrlDecode(anchor.FirstChild.InnerText);
                            originalUrl = Utils.UrlDecode(originalUrl);
                            if (!string.IsNullOrEmpty(targetItemUrl) && innerHtml.Contains(originalUrl))
                            {
                                string linkText = originalUrl;
                                int textStart = innerText.IndexOf(StringResolver.GetString(14842));
                                int textLength = innerText.IndexOf(originalUrl) + originalUrl.Length - textStart;
                                if (textStart >= 0 && textLength > 0)
                                {
                                    linkText = innerText.Substring(textStart, textLength);
                                }
                                // This resolver call doesn't affect the return value.
                                resolver.TryGetMatchingTargetItemUrl(linkText, ref targetTextUrl);
                                anchor.FirstChild.InnerHtml = innerHtml.Replace(linkText, targetTextUrl);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Image sources use the two-argument resolver overload, without source and target
            // URLs, and take its result even when it reports failure.
            HtmlNodeCollection images = document.DocumentNode.SelectNodes(StringResolver.GetString(1123));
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
                        HtmlAttribute source = image.Attributes[StringResolver.GetString(1143)];
                        allResolved &= resolver.TryGetMatchingTargetItemUrl(source.Value, ref targetImageUrl);
                        source.Value = targetImageUrl;
                    }
                    catch
                    {
                    }
                }
            }

            StringBuilder builder = new StringBuilder();
            using (StringWriter writer = new StringWriter(builder))
            {
                document.Save(writer);
            }
            result = builder.ToString();
            return allResolved;
        }
        catch
        {
            result = html;
            return false;
        }
    }

    /// <summary>
    /// True only when the node has a specific attribute whose value equals a resolved string
    /// exactly; such nodes are not rewritten.
    /// </summary>
    private static bool IsLinkExcluded(HtmlNode node)
    {
        HtmlAttribute attribute = node.Attributes[StringResolver.GetString(1139)];
        if (attribute != null && attribute.Value == StringResolver.GetString(1099))
        {
            return true;
        }
        return false;
    }

    private static bool HasMatchingPathSegment(string url, string targetItemUrl)
    {
        bool result = false;
        if (url == targetItemUrl)
        {
            try
            {
                if (url.Split(new char[] { '/' })[4].ToLower() == StringResolver.GetString(1110))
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
    /// Replaces the part of targetUrl from the last occurrence of one of two resolved markers with
    /// the URL's last '/' segment. The first marker is used when targetUrl ends with it, the second
    /// otherwise, both case-insensitively. Example: a url ending "/b.aspx" supplies "/b.aspx". If
    /// the chosen marker is absent, Substring gets -1 and throws, and targetItemUrl is returned; an
    /// empty sourceUrl or targetUrl returns url unchanged.
    /// </summary>
    private static string RebaseUrl(string url, string targetItemUrl, string sourceUrl, string targetUrl)
    {
        if (!string.IsNullOrEmpty(sourceUrl) && !string.IsNullOrEmpty(targetUrl))
        {
            try
            {
                string fileName = url.Substring(url.LastIndexOf('/'));
                string rebasedUrl;
                if (targetUrl.EndsWith(StringResolver.GetString(1115), StringComparison.InvariantCultureIgnoreCase))
                {
                    rebasedUrl = targetUrl.Substring(0, targetUrl.LastIndexOf(StringResolver.GetString(1115), StringComparison.InvariantCultureIgnoreCase)) + fileName;
                }
                else
                {
                    rebasedUrl = targetUrl.Substring(0, targetUrl.LastIndexOf(StringResolver.GetString(1207), StringComparison.InvariantCultureIgnoreCase)) + fileName;
                }
                url = rebasedUrl;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, StringResolver.GetString(1154), StringResolver.GetString(1168), new object[] { targetItemUrl, ex });
                url = targetItemUrl;
            }
            return url;
        }
        Log.WriteLine(LogLevel.Debug, StringResolver.GetString(1277), StringResolver.GetString(1228), new object[] { url });
        return url;
    }

    /// <summary>
    /// True when the wiki home page feature is active on the web. The features indexer gives null
    /// for inactive features, and exceptions, a null web among them, are logged and give false.
    /// </summary>
    internal static bool HasWikiHomeFeature(SPWeb web)
    {
        try
        {
            return web.Features[Talnelio.Common.SPS2007Handler.Constants.WikiPageHomePageFeatureId] != null;
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(1321), new object[] { ex });
        }
        return false;
    }

    /// <summary>
    /// Web-level publishing feature check; a null web returns false without logging.
    /// </summary>
    internal static bool HasPublishingFeature(SPWeb web)
    {
        try
        {
            if (web != null)
            {
                return web.Features[Talnelio.Common.SPS2007Handler.Constants.PublishingFeatureId] != null;
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(1405), new object[] { ex });
        }
        return false;
    }

    /// <summary>
    /// Site-collection publishing infrastructure check; a null site returns false without logging.
    /// </summary>
    internal static bool HasPublishingInfrastructure(SPSite site)
    {
        try
        {
            if (site != null)
            {
                return site.Features[Talnelio.Common.SPS2007Handler.Constants.PublishingInfraStructureFeatureId] != null;
            }
        }
        catch (Exception ex)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(1416), new object[] { ex });
        }
        return false;
    }

    /// <summary>
    /// Activates the feature with force when it isn't active, and sets alreadyActive when it is. It
    /// returns true in both cases, and false after logging when the lookup or activation throws.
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
            LogHelper.WriteInfoLog(StringResolver.GetString(2612), new object[] { web.Title, ex });
            return false;
        }
    }

    /// <summary>
    /// Site-collection counterpart of EnsureWebFeature.
    /// </summary>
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
            LogHelper.WriteInfoLog(StringResolver.GetString(2685), new object[] { site.Url, ex });
            return false;
        }
    }

    /// <summary>
    /// Sets up a request context for the web without browser capabilities.
    /// </summary>
    public static void SetHttpContextWeb(SPWeb web)
    {
        SetHttpContext(web, false);
    }

    /// <summary>
    /// Gives code that reads HttpContext.Current a context when none exists. The context is built
    /// from a request for the web URL, with empty file name and query string, and a response
    /// writing to TextWriter.Null. A resolved Items key is set to the web only when it is empty, so
    /// an existing entry wins. Every exception is swallowed, so the caller isn't told when setup
    /// fails.
    /// </summary>
    public static void SetHttpContext(SPWeb web, bool withBrowser)
    {
        try
        {
            if (HttpContext.Current == null)
            {
                HttpRequest request = new HttpRequest("", web.Url, "");
                if (withBrowser)
                {
                    try
                    {
                        request.Browser = new HttpBrowserCapabilities();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(2717), new object[] { ex });
                    }
                }
                HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
            }
            if (HttpContext.Current.Items[StringResolver.GetString(2819)] == null)
            {
                HttpContext.Current.Items[StringResolver.GetString(2819)] = web;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clears HttpContext.Current unconditionally, including a context that SetHttpContext didn't
    /// create.
    /// </summary>
    public static void ClearHttpContext()
    {
        HttpContext.Current = null;
    }

    /// <summary>
    /// Copies regional settings from source metadata onto the web. Each nullable value is written
    /// only when it is present and differs; ShowWeeks and Time24 are assigned every time. The
    /// method doesn't call web.Update, so persisting the change is left to the caller.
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
    /// Parses field mapping XML into source-to-target internal names. Nodes with fewer than two
    /// attributes are skipped. A pair whose names differ case-sensitively is added once, the first
    /// occurrence winning, while allFields keeps the last. IUtilities then reports fields whose
    /// internal and static names differ, and its entries override or add to the mapping. A node
    /// with two attributes but not the expected ones throws NullReferenceException.
    /// </summary>
    public static Dictionary<string, string> ParseFieldMapping(string webUrl, Guid listId, string mappingXml)
    {
        Dictionary<string, string> mapping = new Dictionary<string, string>();
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(mappingXml);
        XmlNodeList fieldNodes = document.SelectNodes(StringResolver.GetString(2834));
        IUtilities utilities = DataUtils.GetIOC<IUtilities>();
        Dictionary<string, string> allFields = new Dictionary<string, string>();
        foreach (XmlNode fieldNode in fieldNodes)
        {
            if (fieldNode.Attributes.Count < 2)
            {
                continue;
            }
            string sourceName = fieldNode.Attributes[StringResolver.GetString(2933)].Value;
            string targetName = fieldNode.Attributes[StringResolver.GetString(2924)].Value;
            if (string.Compare(sourceName, targetName, false) != 0 && !mapping.ContainsKey(sourceName))
            {
                mapping.Add(sourceName, targetName);
            }
            allFields[sourceName] = targetName;
        }
        foreach (KeyValuePair<string, string> pair in utilities.FieldsWithDiffInternalAndStaticName(webUrl, listId, allFields))
        {
            mapping[pair.Key] = pair.Value;
        }
        return mapping;
    }

    /// <summary>
    /// Deserializes site source XML and returns its store type; a null deserialization result gives
    /// an empty string.
    /// </summary>
    internal static string GetSourceInfoStoreType(string siteSourceXml)
    {
        SiteSourceXmlGenerator generator = Utils.DeserializeFromXml<SiteSourceXmlGenerator>(siteSourceXml);
        if (generator != null)
        {
            return generator.SourceInfoStoreType;
        }
        return string.Empty;
    }

    /// <summary>
    /// Checks for a role definition by name with an XPath over the collection's XML, built by
    /// placing name between two resolved fragments. A name that makes the expression invalid, or
    /// any other error, gives false.
    /// </summary>
    public static bool RoleDefinitionExists(SPWeb web, string name)
    {
        try
        {
            XPathDocument document = new XPathDocument(new StringReader(web.RoleDefinitions.Xml));
            return document.CreateNavigator().SelectSingleNode(StringResolver.GetString(2942) + name + StringResolver.GetString(2895)) != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Same XPath check for site groups, with false on any error.
    /// </summary>
    public static bool GroupExists(SPWeb web, string name)
    {
        try
        {
            XPathDocument document = new XPathDocument(new StringReader(web.SiteGroups.Xml));
            return document.CreateNavigator().SelectSingleNode(StringResolver.GetString(2892) + name + StringResolver.GetString(2895)) != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Rewrites a parent-item reference in the values from source to target. It acts only when
    /// three keys exist, the item type is 3 or 4 or not an integer, a fourth value is absent or
    /// empty, the source XML is non-empty and has the list node, and the parent value is non-empty.
    /// The parent is found by source key (parent value, separator, list text). When found, its ID
    /// is stored and the fourth value copied from it; otherwise both reference values are cleared.
    /// </summary>
    private static void ResolveParentItemReference(IDictionary<string, object> values, SPList list)
    {
        if (!values.ContainsKey(StringResolver.GetString(2908))
            || !values.ContainsKey(StringResolver.GetString(2978))
            || !values.ContainsKey(StringResolver.GetString(3007)))
        {
            return;
        }
        int itemType;
        // A type that fails to parse doesn't return here, so non-numeric types still proceed.
        if (int.TryParse(Convert.ToString(values[StringResolver.GetString(2908)]), out itemType) && itemType != 4 && itemType != 3)
        {
            return;
        }
        if (values.ContainsKey(StringResolver.GetString(2946)) && !string.IsNullOrEmpty(Convert.ToString(values[StringResolver.GetString(2946)])))
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[StringResolver.GetString(13609)])))
        {
            return;
        }
        object sourceXml = values[StringResolver.GetString(13609)];
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(sourceXml.ToString());
        if (document.DocumentElement == null)
        {
            return;
        }
        XmlNode listNode = document.DocumentElement.SelectSingleNode(StringResolver.GetString(2958));
        if (listNode == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[StringResolver.GetString(2978)])))
        {
            return;
        }
        object parentValue = values[StringResolver.GetString(2978)];
        string sourceKey = (parentValue == null ? null : parentValue.ToString()) + StringResolver.GetString(9811) + listNode.InnerText;
        SPListItem parentItem = FindItemBySourceKey(list, sourceKey);
        if (parentItem == null)
        {
            values[StringResolver.GetString(2978)] = string.Empty;
            values[StringResolver.GetString(3007)] = string.Empty;
            return;
        }
        values[StringResolver.GetString(2978)] = parentItem.ID;
        if (values.ContainsKey(StringResolver.GetString(2946)))
        {
            values[StringResolver.GetString(2946)] = parentItem[StringResolver.GetString(2946)];
            return;
        }
        values.Add(StringResolver.GetString(2946), parentItem[StringResolver.GetString(2946)]);
    }

    /// <summary>
    /// Scans every list item for one whose source XML ID and list node texts, joined by the same
    /// separator, equal sourceKey case-insensitively. Items without the property, without a root
    /// element or missing either node are skipped, and malformed XML throws to the caller. It
    /// returns the first match or null.
    /// </summary>
    private static SPListItem FindItemBySourceKey(SPList list, string sourceKey)
    {
        foreach (SPListItem item in list.Items)
        {
            if (!item.Properties.ContainsKey(StringResolver.GetString(13609)))
            {
                continue;
            }
            object sourceXml = item.Properties[StringResolver.GetString(13609)];
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(sourceXml.ToString());
            if (document.DocumentElement == null)
            {
                continue;
            }
            XmlNode idNode = document.DocumentElement.SelectSingleNode(StringResolver.GetString(15530));
            XmlNode listNode = document.DocumentElement.SelectSingleNode(StringResolver.GetString(2958));
            if (idNode == null || listNode == null)
            {
                continue;
            }
            if (string.Compare(idNode.InnerText + StringResolver.GetString(9811) + listNode.InnerText, sourceKey, true) == 0)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Fills event time-zone values only when both time-zone keys exist and are empty and the two
    /// flag keys and the type key hold non-null values. The zone ID is set when the first flag
    /// parses as true. For event type 1 only, the second value becomes a fixed string when the
    /// second flag is true, and XML built from the zone's information otherwise. Unparsable flags
    /// count as false and an unparsable type as 0.
    /// </summary>
    private static void ApplyEventTimeZone(IDictionary<string, object> values, SPTimeZone timeZone)
    {
        object value;
        if (!values.TryGetValue(StringResolver.GetString(2960), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
        {
            return;
        }
        if (!values.TryGetValue(StringResolver.GetString(3047), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
        {
            return;
        }
        object timeZoneFlagValue;
        if (!values.TryGetValue(StringResolver.GetString(3054), out timeZoneFlagValue) || timeZoneFlagValue == null)
        {
            return;
        }
        object fixedZoneFlagValue;
        if (!values.TryGetValue(StringResolver.GetString(15047), out fixedZoneFlagValue) || fixedZoneFlagValue == null)
        {
            return;
        }
        object eventTypeValue;
        if (!values.TryGetValue(StringResolver.GetString(2908), out eventTypeValue) || eventTypeValue == null)
        {
            return;
        }

        bool applyTimeZone;
        bool.TryParse(Convert.ToString(timeZoneFlagValue), out applyTimeZone);
        if (applyTimeZone)
        {
            values[StringResolver.GetString(2960)] = timeZone.ID;
        }

        int eventType;
        int.TryParse(Convert.ToString(eventTypeValue), out eventType);
        if (eventType != 1)
        {
            return;
        }
        bool fixedZone;
        bool.TryParse(Convert.ToString(fixedZoneFlagValue), out fixedZone);
        if (fixedZone)
        {
            values[StringResolver.GetString(3047)] = StringResolver.GetString(3058);
        }
        else
        {
            values[StringResolver.GetString(3047)] = BuildTimeZoneXml(timeZone.Information);
        }
    }

    /// <summary>
    /// Builds time-zone XML from the bias, the daylight bias and the standard and daylight
    /// transition dates, then a closing fragment; a transition with month 0 is left out. An
    /// exception is logged and the partial text, without its closing fragment, is returned.
    /// </summary>
    private static string BuildTimeZoneXml(SPTimeZoneInformation information)
    {
        StringBuilder builder = new StringBuilder();
        try
        {
            builder.AppendFormat(StringResolver.GetString(2148), information.Bias);
            builder.AppendFormat(StringResolver.GetString(2133), information.DaylightBias);
            if (information.StandardDate.Month != 0)
            {
                builder.AppendFormat(StringResolver.GetString(2176), FormatSystemTime(information.StandardDate));
            }
            if (information.DaylightDate.Month != 0)
            {
                builder.AppendFormat(StringResolver.GetString(2287), FormatSystemTime(information.DaylightDate));
            }
            builder.Append(StringResolver.GetString(2254));
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Debug, StringResolver.GetString(13258), StringResolver.GetString(2270), new object[] { ex });
        }
        return builder.ToString();
    }

    /// <summary>
    /// Formats a transition as month, weekday name, a week-of-month name taken from Day, then a
    /// time string; Day also becomes the day of the DateTime, and a zero year is replaced by the
    /// current year. Example: month 3, day 2, hour 2, year 0 gives week name 2 and March 2 of the
    /// current year at 02:00:00.
    /// </summary>
    private static string FormatSystemTime(SPSystemTime systemTime)
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(StringResolver.GetString(2305), systemTime.Month, GetDayOfWeekName(systemTime.DayOfWeek), GetWeekOfMonthName(systemTime.Day));
        int year = systemTime.Year != 0 ? systemTime.Year : DateTime.Now.Year;
        DateTime time = new DateTime(year, systemTime.Month, systemTime.Day, systemTime.Hour, systemTime.Minute, systemTime.Second);
        builder.AppendFormat(StringResolver.GetString(2371), time.ToString(StringResolver.GetString(2478)));
        return builder.ToString();
    }

    /// <summary>
    /// Maps day numbers 0 to 6 to resolved names; any other number gives an empty string.
    /// </summary>
    private static string GetDayOfWeekName(ushort dayOfWeek)
    {
        switch (dayOfWeek)
        {
            case 0:
                return StringResolver.GetString(2472);
            case 1:
                return StringResolver.GetString(2485);
            case 2:
                return StringResolver.GetString(2482);
            case 3:
                return StringResolver.GetString(2495);
            case 4:
                return StringResolver.GetString(2492);
            case 5:
                return StringResolver.GetString(2489);
            case 6:
                return StringResolver.GetString(2438);
            default:
                return "";
        }
    }

    /// <summary>
    /// Maps week numbers 1 to 5 to resolved names; any other number gives an empty string.
    /// </summary>
    private static string GetWeekOfMonthName(ushort week)
    {
        switch (week)
        {
            case 1:
                return StringResolver.GetString(2435);
            case 2:
                return StringResolver.GetString(2445);
            case 3:
                return StringResolver.GetString(2454);
            case 4:
                return StringResolver.GetString(2448);
            case 5:
                return StringResolver.GetString(2457);
            default:
                return "";
        }
    }

    /// <summary>
    /// Converts related-items JSON from source references to target ones with the named resolver
    /// and returns the new JSON. Each source key is the list ID, or the list node of sourceXml when
    /// web and list IDs are both empty, then a separator and the item ID. Entries the resolver
    /// can't map, or that need a missing sourceXml, are dropped. For a saved item, a back reference
    /// is added to each related item. Any exception, including the rethrown back-reference failure,
    /// makes the whole call return an empty string.
    /// </summary>
    private static string RewriteRelatedItems(SPListItem item, string relatedItemsJson, string resolverName, string sourceXml)
    {
        if (string.IsNullOrEmpty(relatedItemsJson))
        {
            return string.Empty;
        }
        string result = string.Empty;
        string targetItemKey = null;
        try
        {
            ILinkResolver resolver = LinkResolverFactory.GetLinkResolver(resolverName);
            RelatedItemValueList sourceValues = JsonConvert.DeserializeObject<RelatedItemValueList>(relatedItemsJson);
            RelatedItemValueList targetValues = new RelatedItemValueList();
            foreach (RelatedItemsValue sourceValue in sourceValues)
            {
                string sourceKey;
                if (string.IsNullOrEmpty(sourceValue.WebId) && string.IsNullOrEmpty(sourceValue.ListId))
                {
                    if (string.IsNullOrEmpty(sourceXml))
                    {
                        continue;
                    }
                    XmlDocument document = new XmlDocument { XmlResolver = null };
                    document.LoadXml(sourceXml);
                    sourceKey = document.DocumentElement.SelectSingleNode(StringResolver.GetString(2958)).InnerText + StringResolver.GetString(2532) + sourceValue.ItemId;
                }
                else
                {
                    sourceKey = sourceValue.ListId + StringResolver.GetString(2532) + sourceValue.ItemId;
                }

                if (!resolver.TryGetMatchingTargetItemUrl(sourceKey, ref targetItemKey))
                {
                    continue;
                }
                RelatedItemsValue targetValue = new RelatedItemsValue();
                // The split on StringSplits.DoubleHash is limited to three parts, so further
                // separators stay in the item part; a key with fewer parts throws here and empties
                // the result.
                string[] keyParts = targetItemKey.Split(StringSplits.DoubleHash, 3, StringSplitOptions.None);
                targetValue.WebId = keyParts[0].ToLower();
                targetValue.ListId = keyParts[1].ToLower();
                targetValue.ItemId = keyParts[2].ToLower();
                targetValues.Add(targetValue);
                if (item.ID == 0)
                {
                    continue;
                }
                try
                {
                    SPListItem relatedItem = GetRelatedListItem(item.Web, targetValue);
                    if (relatedItem != null)
                    {
                        try
                        {
                            RelatedItemsValue backReference = CreateRelatedItemsValue(item);
                            AddRelatedItem(relatedItem, backReference);
                        }
                        finally
                        {
                            // GetRelatedListItem opened this web, so it is disposed here once the
                            // back reference is written, even when writing fails.
                            relatedItem.Web.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Debug, StringResolver.GetString(13258), StringResolver.GetString(2529), new object[] { relatedItemsJson, ex });
                    throw;
                }
            }
            result = JsonConvert.SerializeObject(targetValues);
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Debug, StringResolver.GetString(13258), StringResolver.GetString(3625), new object[] { relatedItemsJson, ex });
        }
        return result;
    }

    /// <summary>
    /// Opens the related web from the site's AllWebs by ID and returns the item from the list.
    /// Empty GUIDs, a missing web or list, or a list without the related-items field give null, and
    /// those paths dispose the web here. On a non-null return the caller owns item.Web and must
    /// dispose it. IDs that aren't GUIDs make the Guid constructor throw.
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
            if (!list.Fields.ContainsField(StringResolver.GetString(14925)))
            {
                relatedWeb.Dispose();
                return null;
            }
            return list.GetItemById(Convert.ToInt32(value.ItemId));
        }
    }

    /// <summary>
    /// Builds a reference to the item with web and list GUIDs formatted by a resolved format string
    /// and lowercased, plus the numeric item ID; a null item gives null.
    /// </summary>
    private static RelatedItemsValue CreateRelatedItemsValue(SPListItem item)
    {
        if (item == null)
        {
            return null;
        }
        return new RelatedItemsValue
        {
            WebId = item.Web.ID.ToString(StringResolver.GetString(3688)).ToLower(),
            ListId = item.ParentList.ID.ToString(StringResolver.GetString(3688)).ToLower(),
            ItemId = item.ID.ToString()
        };
    }

    /// <summary>
    /// Appends the reference to the item's related-items JSON, starting a new list when the field
    /// is empty, and saves with SystemUpdate(false) so that no new version is created. No check for
    /// an equal entry is made, so repeated calls add duplicates. Items without the field are left
    /// unchanged.
    /// </summary>
    private static void AddRelatedItem(SPListItem item, RelatedItemsValue value)
    {
        if (item.Fields.GetFieldByInternalName(StringResolver.GetString(14925)) == null)
        {
            return;
        }
        string relatedItemsJson = Convert.ToString(item[StringResolver.GetString(14925)]);
        RelatedItemValueList relatedItems;
        if (string.IsNullOrEmpty(relatedItemsJson))
        {
            relatedItems = new RelatedItemValueList();
        }
        else
        {
            relatedItems = JsonConvert.DeserializeObject<RelatedItemValueList>(relatedItemsJson);
        }
        relatedItems.Add(value);
        item[StringResolver.GetString(14925)] = JsonConvert.SerializeObject(relatedItems);
        item.SystemUpdate(false);
    }

    /// <summary>
    /// Passes recurrence repair for the calendar view to IUtilities.
    /// </summary>
    internal static void FixCalendarRecurrence(SPView view)
    {
        DataUtils.GetIOC<IUtilities>().FixRecurrenceOnCalenderView(view);
    }
}
