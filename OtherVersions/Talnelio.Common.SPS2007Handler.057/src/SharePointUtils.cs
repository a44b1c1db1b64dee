/*
 * Static helpers that a deployment service uses against the SharePoint server object model. They
 * open sites and webs under elevated privileges, resolve users and groups, read and save list
 * items, convert field values, clean names, rewrite links inside HTML and apply features,
 * navigation and regional settings. Account names pass through ResolveLookupPath first, which
 * remaps them with the shared static SettingsByKey table when it is set. Many lookups match items
 * by the serialized source XML kept in web or item property bags under string-table entry 21413,
 * so GetSourceXml, FindItemBySourcePath, FindItemByPath and ResolveParentItemReference all depend
 * on that property being present and well formed. The Open* methods hand their SPSite and SPWeb
 * objects to the caller, who must dispose them, for example through DisposeWebAndSite.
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
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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

internal partial class SharePointUtils
{
    /// <summary>
    /// When true, UpdateInternal returns at once and the item is not written by the reflection
    /// path.
    /// </summary>
    private static bool skipUpdateInternal;
    private static bool secondaryFlag;
    /// <summary>
    /// Maps the first segment of a two-part backslash path to its replacement. While it is null,
    /// ResolveLookupPath returns every name unchanged and logs nothing.
    /// </summary>
    internal static Dictionary<string, string> SettingsByKey;

    /// <summary>
    /// Returns true when every node matched by the XPath from entry 26988 holds hexadecimal text
    /// equal to zero, and also when no node matches. It returns false on a null node, on the first
    /// non-zero value, and on any failure. For example, values "0" and "00" give true; "1A" gives
    /// false; "zz" throws a FormatException inside the try, so the result is false.
    /// </summary>
    internal static bool AnyNodeNonZero(XmlNode node)
    {
        if (node == null)
        {
            return false;
        }
        try
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
            // The XPath from entry 26988 uses this prefix. Without the registration SelectNodes
            // throws, and the catch turns that into false.
            namespaceManager.AddNamespace(StringTable.Get(26909), StringTable.Get(26906));

            XmlNodeList nodes = node.SelectNodes(StringTable.Get(26988), namespaceManager);
            bool result = true;
            IEnumerator nodeEnumerator = nodes.GetEnumerator();
            try
            {
                // The loop ends as soon as result turns false, so later nodes are never parsed
                // once a non-zero value has been found.
                while (result && nodeEnumerator.MoveNext())
                {
                    XmlNode current = (XmlNode)nodeEnumerator.Current;
                    // Base 16 parsing: "FF" is 255. Text above FFFFFFFF overflows a UInt32, and
                    // the resulting OverflowException also ends in the catch and returns false.
                    if (Convert.ToUInt32(current.InnerXml, 16) != 0)
                    {
                        result = false;
                    }
                }
            }
            finally
            {
                // Written-out form of what foreach does: the enumerator is disposed only if it
                // implements IDisposable.
                IDisposable disposable = nodeEnumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return result;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Calls an instance method by name, including non-public ones. DeclaredOnly restricts the
    /// search to methods declared on the runtime type itself, so a method inherited from a base
    /// class is not found and a MissingMethodException results. The TargetInvocationException
    /// wrapper is removed so callers catch the invoked method's own exception type.
    /// </summary>
    internal static object InvokeMember2(object target, string methodName, params object[] args)
    {
        try
        {
            return target.GetType().InvokeMember(methodName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, target, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    /// <summary>
    /// Saves an item through a non-public method named by entry 26973. It tries three exact
    /// signatures in turn: 9 parameters, then 10 adding bPreserveItemUIVersion, then 11 adding a
    /// trailing false. The first signature found is invoked and the method returns. Each miss logs
    /// a warning, and a MissingMethodException is thrown when none of the three exists.
    /// </summary>
    internal static void UpdateInternal(SPListItem listItem, bool bSystem, bool bPreserveItemVersion, Guid newGuidOnAdd, bool bMigration, bool bPublish, bool bNoVersion, bool bCheckOut, bool bCheckin, bool suppressAfterEvents, bool bPreserveItemUIVersion)
    {
        if (skipUpdateInternal)
        {
            return;
        }
        Type typeof_bool = typeof(bool);
        Type[] parameterTypes = new Type[] { typeof_bool, typeof_bool, typeof(Guid), typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool };
        // GetMethod with an exact parameter-type array matches only that signature. Checking it
        // first keeps InvokeMember from binding to another overload or failing on an
        // argument-count mismatch.
        if (listItem.GetType().GetMethod(StringTable.Get(26973), BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, parameterTypes, null) != null)
        {
            // Nine arguments, matching the bool, bool, Guid and six bools of the type array above.
            // suppressAfterEvents is the last of them, and bPreserveItemUIVersion is not passed in
            // this form.
            InvokeMember2(listItem, StringTable.Get(26973), bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents);
            return;
        }
        Log.WriteLine(LogLevel.Warning, StringTable.Get(26958), StringTable.Get(26808));
        parameterTypes = new Type[] { typeof_bool, typeof_bool, typeof(Guid), typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool };
        if (listItem.GetType().GetMethod(StringTable.Get(26973), BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, parameterTypes, null) != null)
        {
            InvokeMember2(listItem, StringTable.Get(26973), bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents, bPreserveItemUIVersion);
            return;
        }
        Log.WriteLine(LogLevel.Warning, StringTable.Get(26958), StringTable.Get(26635));
        parameterTypes = new Type[] { typeof_bool, typeof_bool, typeof(Guid), typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool, typeof_bool };
        if (listItem.GetType().GetMethod(StringTable.Get(26973), BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, parameterTypes, null) != null)
        {
            // The eleventh argument is a fixed false, since the caller supplies no value for it.
            InvokeMember2(listItem, StringTable.Get(26973), bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents, bPreserveItemUIVersion, false);
            return;
        }
        Log.WriteLine(LogLevel.Warning, StringTable.Get(26958), StringTable.Get(28610));
        throw new MissingMethodException(StringTable.Get(26973));
    }

    /// <summary>
    /// Check-in goes through the same reflection helper, passing comment, check-in type, flag and
    /// principal to the method named by entry 28514. Any exception that method throws reaches the
    /// caller unwrapped.
    /// </summary>
    internal static void CheckInFile(SPFile file, string comment, SPCheckinType checkinType, bool checkInFlag, SPPrincipal principal)
    {
        InvokeMember2(file, StringTable.Get(28514), comment, checkinType, checkInFlag, principal);
    }

    /// <summary>
    /// Looks the login up in the site users collection. Any failure, such as an unknown login, is
    /// logged with the web URL and rethrown as a FaultException&lt;ExceptionDetail&gt; carrying the
    /// original message, which WCF delivers to the client as a typed fault.
    /// </summary>
    internal static int GetUserId(SPWeb web, string loginName)
    {
        try
        {
            return ((SPMember)web.SiteUsers[loginName]).ID;
        }
        catch (Exception e)
        {
            LogHelper.LogInfo(StringTable.Get(28522), loginName, web.Url, e);
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
        }
    }

    /// <summary>
    /// Only document libraries are inspected. Every other list type returns false without a lookup.
    /// The check scans CheckedOutFiles for an entry with the given item ID.
    /// </summary>
    internal static bool IsCheckedOutItem(SPList list, int itemId)
    {
        if (list is SPDocumentLibrary)
        {
            using (IEnumerator<SPCheckedOutFile> enumerator = (list as SPDocumentLibrary).CheckedOutFiles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.ListItemId == itemId)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// For document libraries, an item listed in CheckedOutFiles is read in the context of the user
    /// who holds the checkout. It is read directly when that user is the current user, and
    /// otherwise through a new SPSite opened with that user's token. Items with no checked-out
    /// entry fall back to GetItemById. Any other list type throws a DeploymentException.
    /// </summary>
    internal static SPListItem GetItemIncludingCheckedOut(SPList list, int itemId)
    {
        // The folder URL serves only the log line and the exception message. When RootFolder is
        // null it is rebuilt from the parent web URL, entry 28349 and the list title.
        string parentFolderUrl = list.RootFolder == null ? list.ParentWebUrl + StringTable.Get(28349) + list.Title : list.RootFolder.ServerRelativeUrl;
        LogHelper.LogInfo(StringTable.Get(28347), itemId, parentFolderUrl);
        if (list is SPDocumentLibrary)
        {
            using (IEnumerator<SPCheckedOutFile> enumerator = (list as SPDocumentLibrary).CheckedOutFiles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SPCheckedOutFile checkedOutFile = enumerator.Current;
                    if (checkedOutFile.ListItemId != itemId) continue;

                    if (list.ParentWeb.CurrentUser == checkedOutFile.CheckedOutBy)
                    {
                        return list.GetItemById(itemId);
                    }
                    // The site and web stay open, since the returned item belongs to them.
                    SPSite site = new SPSite(list.ParentWeb.Site.ID, checkedOutFile.CheckedOutBy.UserToken);
                    return site.OpenWeb(list.ParentWeb.ID).Lists[list.ID].GetItemById(itemId);
                }
            }
            return list.GetItemById(itemId);
        }
        throw new DeploymentException(StringTable.Get(28411), parentFolderUrl);
    }

    /// <summary>
    /// Runs the read under RunWithElevatedPrivileges. For document libraries, an exception or a
    /// null result from GetItemById triggers a second attempt through GetItemIncludingCheckedOut.
    /// For other lists the first failure propagates to the outer catch, which logs the root folder
    /// URL, else the default view URL, else the list ID, and rethrows.
    /// </summary>
    internal static SPListItem GetItemElevated(SPList list, int itemId)
    {
        SPListItem spListItem = null;
        try
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                if (list is SPDocumentLibrary)
                {
                    try
                    {
                        spListItem = list.GetItemById(itemId);
                        if (spListItem == null)
                        {
                            // A null item is turned into an exception so that the null case and a
                            // thrown lookup take the same fallback path.
                            throw new NullReferenceException(StringTable.Get(17837));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(StringTable.Get(17814), itemId, list.ID, ex);
                        spListItem = GetItemIncludingCheckedOut(list, itemId);
                    }
                }
                else
                {
                    spListItem = list.GetItemById(itemId);
                }
            });
            // RunWithElevatedPrivileges runs the delegate synchronously, so the captured variable
            // is already set when this line runs.
            return spListItem;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.Get(28210), itemId, (list.RootFolder != null) ? list.RootFolder.Url : (list.DefaultViewUrl ?? list.ID.ToString()), ex);
            throw;
        }
    }

    /// <summary>
    /// Expects a user field value whose text before the first ';' is a numeric user ID. For "12;#x"
    /// the ID is 12, and SiteUsers.GetByID(12) supplies the user. A non-string or empty value
    /// throws SPException. A value equal to entry 28247, ignoring case, yields null. A value with
    /// no ';' or with ';' first throws SPException. A non-numeric prefix makes int.Parse throw a
    /// FormatException.
    /// </summary>
    internal static SPUser ResolveUserFromValue(SPWeb web, object value)
    {
        string userValue = value as string;
        if (string.IsNullOrEmpty(userValue))
        {
            throw new SPException(StringTable.Get(28174));
        }
        if (userValue.Equals(StringTable.Get(28247), StringComparison.InvariantCultureIgnoreCase))
        {
            return null;
        }
        int separatorIndex = userValue.IndexOf(';');
        if (separatorIndex <= 0)
        {
            throw new SPException(string.Format(StringTable.Get(28243), userValue));
        }
        int userId = int.Parse(userValue.Substring(0, separatorIndex));
        return web.SiteUsers.GetByID(userId);
    }

    /// <summary>
    /// Returns null for a null or empty login. The login is remapped first. Then an existing site
    /// user is looked up, with lookup exceptions treated as not found. Otherwise EnsureUser adds
    /// the user, and the user is read back from SiteUsers by the login SharePoint stored. If that
    /// read-back yields null, the failure is logged and a NullReferenceException is thrown.
    /// </summary>
    internal static SPUser EnsureSiteUser(SPWeb web, string loginName)
    {
        if (string.IsNullOrEmpty(loginName))
        {
            return null;
        }
        loginName = ResolveLookupPath(loginName);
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
        SPUser sPUser = web.EnsureUser(loginName);
        sPUser = web.SiteUsers[sPUser.LoginName];
        if (sPUser == null)
        {
            LogHelper.LogInfo(StringTable.Get(28064), loginName, web.Url);
            throw new NullReferenceException(StringTable.Get(28044));
        }
        return sPUser;
    }

    public static string ResolveLookupPath(string path)
    {
        if (SettingsByKey == null)
        {
            return path;
        }
        string[] parts = path.Split(StringSplits.BackSlash);
        string replacement;
        if (parts.Length == 2)
        {
            if (SettingsByKey.TryGetValue(parts[0], out replacement))
            {
                path = FormatMappedPath(parts[0], replacement, parts[1]);
                return path;
            }
            if (parts[0].StartsWith(StringTable.Get(28149)))
            {
                // If the first part has no '|', IndexOf gives -1, so the key becomes the whole
                // first part, which has already failed the direct lookup.
                string key = parts[0].Substring(parts[0].IndexOf('|') + 1);
                if (SettingsByKey.TryGetValue(key, out replacement))
                {
                    path = FormatMappedPath(parts[0], replacement, parts[1]);
                    return path;
                }
            }
        }
        LogHelper.LogInfo(StringTable.Get(28144), path);
        return path;
    }

    /// <summary>
    /// The key is used only in the log line. The result is the entry-24787 format string with {0}
    /// as the replacement and {1} as the name after the backslash.
    /// </summary>
    private static string FormatMappedPath(string key, string replacement, string name)
    {
        LogHelper.LogInfo(StringTable.Get(27960), key, replacement);
        return string.Format(StringTable.Get(24787), replacement, name);
    }

    /// <summary>
    /// Same order as EnsureSiteUser, with site groups tried between existing users and EnsureUser.
    /// A group is returned only if it already exists, because the fallback can create only users.
    /// Exceptions from both collection lookups are swallowed.
    /// </summary>
    internal static SPPrincipal ResolvePrincipal(SPWeb web, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        name = ResolveLookupPath(name);
        try
        {
            SPUser sPUser = web.SiteUsers[name];
            if (sPUser != null)
            {
                return sPUser;
            }
        }
        catch (Exception)
        {
        }
        try
        {
            SPGroup sPGroup = web.SiteGroups[name];
            if (sPGroup != null)
            {
                return sPGroup;
            }
        }
        catch (Exception)
        {
        }
        SPUser ensuredUser = web.EnsureUser(name);
        ensuredUser = web.SiteUsers[ensuredUser.LoginName];
        if (ensuredUser == null)
        {
            LogHelper.LogInfo(StringTable.Get(28064), name, web.Url);
            throw new NullReferenceException(StringTable.Get(28044));
        }
        return ensuredUser;
    }

    /// <summary>
    /// Acts only when the list has a default content approval workflow and the current user holds
    /// both EditListItems and ApproveItems, since the combined mask requires every bit. Under
    /// elevation, each workflow on the item that belongs to that association is cancelled and
    /// logged. Workflows of other associations are left running.
    /// </summary>
    internal static void EnsureApprovalPermissions(SPListItem item)
    {
        SPList parentList = item.ParentList;
        if (parentList.DefaultContentApprovalWorkflowId != Guid.Empty && item.DoesUserHavePermissions(SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems))
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                foreach (SPWorkflow workflow in item.Workflows)
                {
                    if (workflow.ParentAssociation.Id != parentList.DefaultContentApprovalWorkflowId)
                    {
                        continue;
                    }
                    SPWorkflowManager.CancelWorkflow(workflow);
                    LogHelper.LogInfo(StringTable.Get(18146), workflow.WebId, item.Title, item.Url);
                }
            });
        }
    }

    /// <summary>
    /// Collects the internal names, in lower case, of fields that hold multiple values: multi-user
    /// fields, multi-lookup fields, and fields whose type display name equals entry 28019 with
    /// AllowMultipleValues set. A field matching only by that display name must derive from
    /// SPFieldLookup for the cast to succeed.
    /// </summary>
    internal static List<string> GetFieldInternalNames(SPList list)
    {
        SPFieldCollection fields = list.Fields;
        List<string> names = new List<string>();
        foreach (SPField field in fields)
        {
            if (field.Type == SPFieldType.User && ((SPFieldUser)field).AllowMultipleValues)
            {
                names.Add(field.InternalName.ToLower());
                continue;
            }
            if (field.Type == SPFieldType.Lookup && ((SPFieldLookup)field).AllowMultipleValues)
            {
                names.Add(field.InternalName.ToLower());
                continue;
            }
            if (field.TypeDisplayName == StringTable.Get(28019) && ((SPFieldLookup)field).AllowMultipleValues)
            {
                names.Add(field.InternalName.ToLower());
            }
        }
        return names;
    }

    /// <summary>
    /// Returns the server-relative path of an absolute URL. The search for the next '/' starts two
    /// characters past the index where entry 28002 is found. A missing separator, or one at the
    /// last two characters, throws ArgumentException. With no further '/', entry 28349 is returned.
    /// Otherwise the rest of the URL is returned with one trailing '/' removed: a path of
    /// "/sites/a/" becomes "/sites/a", while a lone "/" stays "/".
    /// </summary>
    internal static string GetWebRelativeUrl(string url)
    {
        int schemeIndex = url.IndexOf(StringTable.Get(28002));
        if (schemeIndex < 0 || schemeIndex == url.Length - 2)
        {
            throw new ArgumentException();
        }
        int slashIndex = url.IndexOf('/', schemeIndex + 2);
        if (slashIndex < 0)
        {
            return StringTable.Get(28349);
        }
        string relativeUrl = url.Substring(slashIndex);
        if (relativeUrl.Length > 1 && relativeUrl[relativeUrl.Length - 1] == '/')
        {
            return relativeUrl.Substring(0, relativeUrl.Length - 1);
        }
        return relativeUrl;
    }

    /// <summary>
    /// Opens without a user token, so the site runs under the elevated identity. The caller owns
    /// both the returned web and its Site.
    /// </summary>
    internal static SPWeb OpenWebByUrl(string url)
    {
        return OpenWebElevated(url, null);
    }

    /// <summary>
    /// Everything runs inside RunWithElevatedPrivileges, so an SPSite created without a token
    /// carries the elevated identity. The web is opened at the decoded server-relative path. If
    /// that web does not exist, the site's default web for the URL is opened instead. If neither
    /// exists, an SPException is thrown. Neither the site nor the web is disposed here, because the
    /// returned web depends on its site.
    /// </summary>
    internal static SPWeb OpenWebElevated(string url, SPUser user)
    {
        SPWeb result = null;
        SPSecurity.RunWithElevatedPrivileges(delegate ()
        {
            SPSite site;
            if (user != null && user.UserToken != null)
            {
                site = new SPSite(url, user.UserToken);
            }
            else
            {
                site = new SPSite(url);
            }
            // Setting AllowUnsafeUpdates on both objects lets callers write through them without a
            // form digest from a page request.
            site.AllowUnsafeUpdates = true;
            result = site.OpenWeb(GetWebRelativeUrl(HttpUtility.UrlDecode(url)));
            if (result == null)
            {
                throw new NullReferenceException(string.Format(StringTable.Get(32461), url));
            }
            if (!result.Exists)
            {
                result = site.OpenWeb();
            }
            if (result == null)
            {
                throw new NullReferenceException(string.Format(StringTable.Get(32461), url));
            }
            if (!result.Exists)
            {
                throw new SPException(string.Format(StringTable.Get(17975), url));
            }
            result.AllowUnsafeUpdates = true;
        });
        return result;
    }

    /// <summary>
    /// Like OpenWebElevated but selects the web by ID, with the same fallback to the default web
    /// and the same ownership rule. The exception text carries both the URL and the requested ID.
    /// </summary>
    internal static SPWeb OpenWebById(string url, Guid webId)
    {
        SPWeb webBase = null;
        SPSecurity.RunWithElevatedPrivileges(delegate ()
        {
            SPSite site = new SPSite(url) { AllowUnsafeUpdates = true };
            {
                webBase = site.OpenWeb(webId);
                if (webBase == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.Get(32461), url));
                }
                if (!webBase.Exists)
                {
                    webBase = site.OpenWeb();
                }
                if (webBase == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.Get(32461), url));
                }
                if (!webBase.Exists)
                {
                    throw new SPException(string.Format(StringTable.Get(17943), url, webId));
                }
                webBase.AllowUnsafeUpdates = true;
            }
        });
        return webBase;
    }

    internal static SPSite OpenSite(string url)
    {
        return OpenSiteAsUser(url, null);
    }

    /// <summary>
    /// A user without a token is treated the same as no user, and the site opens under the elevated
    /// identity. The caller must dispose the returned site.
    /// </summary>
    internal static SPSite OpenSiteAsUser(string url, SPUser user)
    {
        SPSite returnedSite = null;
        SPSecurity.RunWithElevatedPrivileges(delegate ()
        {
            if (user == null || user.UserToken == null)
            {
                returnedSite = new SPSite(url);
                return;
            }
            returnedSite = new SPSite(url, user.UserToken);
        });
        return returnedSite;
    }

    /// <summary>
    /// The existence check is optional. When requested and the site is missing, the SPException
    /// message comes from the SharePoint resource named by entry 28015, formatted with the URL.
    /// </summary>
    internal static SPSiteAdministration GetSiteAdministration(string url, bool checkExists)
    {
        if (checkExists && !SPSite.Exists(new Uri(url)))
        {
            throw new SPException(SPResource.GetString(StringTable.Get(28015), new object[] { url }));
        }
        return new SPSiteAdministration(url);
    }

    /// <summary>
    /// Disposes the web and then its Site. Every exception is swallowed, so a failure here never
    /// interrupts cleanup on the caller's side.
    /// </summary>
    internal static void DisposeWebAndSite(SPWeb web)
    {
        try
        {
            if (web != null)
            {
                web.Dispose();
                if (web.Site != null)
                {
                    web.Site.Dispose();
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Token replacement cascades from item to list to web. Web tokens are replaced first, then the
    /// list URL token, then the item ID token. An item with ID 0 leaves the ID token in the text.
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
            text = text.Replace(StringTable.Get(27987), item.ID.ToString());
        }
        return text;
    }

    internal static string ReplaceListTokens(string text, SPList list)
    {
        if (list == null)
        {
            return text;
        }
        text = ReplaceWebTokens(text, list.ParentWeb);
        // The list token becomes the absolute URL of the list's root folder, built by MakeFullUrl
        // from its server-relative URL.
        text = text.Replace(StringTable.Get(27992), list.ParentWeb.Site.MakeFullUrl(list.RootFolder.ServerRelativeUrl));
        return text;
    }

    internal static string ReplaceWebTokens(string text, SPWeb web)
    {
        if (web == null)
        {
            return text;
        }
        text = text.Replace(StringTable.Get(27980), web.Url);
        return text;
    }

    /// <summary>
    /// Wraps the text between entries 27777 and 27857 only when both conditions hold. First, the
    /// web property entry 27824 holds site source XML whose SourceInfoStoreType equals entry 27801,
    /// ignoring case. Second, the local farm's build major version is 14. In every other case the
    /// text is returned unchanged.
    /// </summary>
    internal static string ApplyOfficeVersionPrefix(string text, SPListItem item)
    {
        SPWeb parentWeb = item.ParentList.ParentWeb;
        string settingsValue = string.Empty;
        if (parentWeb.Properties.ContainsKey(StringTable.Get(27824)))
        {
            settingsValue = parentWeb.Properties[StringTable.Get(27824)];
        }
        if (string.IsNullOrEmpty(settingsValue) || string.Compare(GetSourceInfoStoreType(settingsValue), StringTable.Get(27801), StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return text;
        }
        Version buildVersion = SPFarm.Local.BuildVersion;
        if (buildVersion != null && buildVersion.Major == 14)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(StringTable.Get(27777));
            stringBuilder.Append(text);
            stringBuilder.Append(StringTable.Get(27857));
            return stringBuilder.ToString();
        }
        return text;
    }

    /// <summary>
    /// Creates a role definition with FullMask permissions. A new GUID is appended to the name, so
    /// repeated calls never clash. Under elevation it adds the definition to the web, binds it to
    /// the user through a new role assignment and calls Update on the web. The definition object
    /// built here is returned.
    /// </summary>
    internal static SPRoleDefinition CreateFullRoleDefinition(SPWeb web, SPUser user)
    {
        LogHelper.LogInfo(StringTable.Get(27866), user.ToString(), web.Url);
        SPRoleDefinition role = new SPRoleDefinition();
        role.Name = StringTable.Get(27691) + Guid.NewGuid().ToString();
        role.Description = StringTable.Get(27678);
        role.BasePermissions = SPBasePermissions.FullMask;
        SPSecurity.RunWithElevatedPrivileges(delegate ()
        {
            web.RoleDefinitions.Add(role);
            SPRoleAssignment roleAssignment = new SPRoleAssignment(user);
            roleAssignment.RoleDefinitionBindings.Add(role);
            web.RoleAssignments.Add(roleAssignment);
            web.Update();
            LogHelper.LogInfo(StringTable.Get(18043), role.Name);
        });
        return role;
    }

    /// <summary>
    /// A value containing the separator from entry 31222 that splits into exactly two non-empty
    /// parts is treated as "source item path, display text". The path is looked up among source-XML
    /// properties in the list listId. If the item is found with ID 7, the result is "7", the
    /// separator, then the text. If no item is found, the result is an empty string. Values without
    /// the separator, or that split into another number of parts, come back unchanged.
    /// </summary>
    internal static string ResolveWebLookup(SPWeb web, string listId, string value)
    {
        if (!value.Contains(StringTable.Get(31222)))
        {
            return value;
        }
        string[] array = value.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length != 2)
        {
            return value;
        }
        string itemPath = array[0];
        string text = array[1];
        SPListItem lookup = FindItemInWebList(web, listId, itemPath);
        if (lookup != null)
        {
            return string.Concat(lookup.ID, StringTable.Get(31222), text);
        }
        return string.Empty;
    }

    /// <summary>
    /// Same conversion as ResolveWebLookup, but the list object is given directly and skips the
    /// lookup by ID.
    /// </summary>
    internal static string ResolveListLookup(SPWeb web, SPList list, string value)
    {
        if (!value.Contains(StringTable.Get(31222)))
        {
            return value;
        }
        string[] array = value.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length != 2)
        {
            return value;
        }
        string itemPath = array[0];
        string text = array[1];
        SPListItem lookup = FindItemBySourcePath(list, itemPath);
        if (lookup != null)
        {
            return string.Concat(lookup.ID, StringTable.Get(31222), text);
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds a lookup value that points at the item itself. The item must be saved (ID above 0).
    /// The field's LookupList must equal entry 22032, ignoring case, or be a GUID equal to the
    /// item's own list ID. The value must split into at least two parts with the first equal to
    /// entry 22043, ignoring case. For item 5 and parts [entry 22043, "T"], result is "5", the
    /// separator, then "T".
    /// </summary>
    private static bool TryBuildSelfLookupValue(SPListItem item, SPFieldLookup lookupField, string value, out string result)
    {
        result = string.Empty;
        if (item.ID <= 0)
        {
            return false;
        }
        if (string.Compare(lookupField.LookupList, StringTable.Get(22032), true) != 0)
        {
            if (!Utils.IsGuid(lookupField.LookupList))
            {
                return false;
            }
            if (!object.Equals(new Guid(lookupField.LookupList), item.ParentList.ID))
            {
                return false;
            }
        }
        string[] array = value.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length <= 1)
        {
            return false;
        }
        if (string.Compare(array[0], StringTable.Get(22043), true) != 0)
        {
            return false;
        }
        result = string.Concat(item.ID, StringTable.Get(31222), array[1]);
        return true;
    }

    /// <summary>
    /// The value must split on '|' into exactly two non-empty parts, and the second must parse as a
    /// GUID or a FormatException is thrown. The result puts the WSS ID found for that term in front
    /// of the separator and the whole original value, not just one part, after it. Any other part
    /// count gives an empty string.
    /// </summary>
    private static string GetTermLookupValue(SPListItem item, string value)
    {
        string[] array = value.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length != 2)
        {
            value = string.Empty;
        }
        else
        {
            Guid termId = new Guid(array[1]);
            value = string.Concat(DataUtils.GetIOC<IUtilities>().GetWssIdByTermId(item, termId), StringTable.Get(31222), value);
        }
        return value;
    }

    /// <summary>
    /// Reads the collection serialized in web property entry 21413, keyed by list GUID. It returns
    /// the list ID, entry 22001 and that list's generator serialized to XML. The result is empty
    /// when the property or the list's entry is missing. A listId that is not a GUID, or a failed
    /// deserialization, is logged and rethrown.
    /// </summary>
    public static string GetSourceXml(SPWeb web, string listId)
    {
        try
        {
            LogHelper.LogInfo(StringTable.Get(22041), web.Url, listId);
            LogHelper.LogInfo(StringTable.Get(22083), web.Url, web.Properties.Count);
            if (web.Properties.ContainsKey(StringTable.Get(21413)))
            {
                SourceXmlGeneratorCollection sourceXmlGeneratorCollection = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[StringTable.Get(21413)]);
                Guid key = new Guid(listId);
                SourceXmlGenerator value;
                if (!sourceXmlGeneratorCollection.TryGetValue(key, out value))
                {
                    return string.Empty;
                }
                return listId + StringTable.Get(22001) + Utils.SerializeToXml(value);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.Get(22015), web.Url, ex);
            throw;
        }
    }

    public static SPS2003BaseListSourceXmlGenerator GetListSourceGenerator(SPWeb web, SPList list)
    {
        string s = GetSourceXml(web, list.ID.ToString());
        if (!string.IsNullOrEmpty(s))
        {
            // Keeps the text after the first '#'. If there is no '#', IndexOf gives -1 and the
            // whole string is passed on.
            s = s.Substring(s.IndexOf('#') + 1);
            return Utils.DeserializeFromXml<SPS2003BaseListSourceXmlGenerator>(s);
        }
        return null;
    }

    /// <summary>
    /// Reads the title node, selected by entry 21813, from this list's source XML. The result is
    /// empty when there is no source XML or no such node. Malformed XML makes LoadXml throw.
    /// </summary>
    private static string GetListSourceTitle(SPWeb web, SPList list)
    {
        string item = GetSourceXml(web, list.ID.ToString());
        if (!string.IsNullOrEmpty(item))
        {
            item = item.Substring(item.IndexOf('#') + 1);
        }
        if (!string.IsNullOrEmpty(item))
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(item);
            XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(21813));
            if (xmlNode != null)
            {
                return xmlNode.InnerText;
            }
            return string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the inner text of the node selected by entry 21813, or an empty string for empty
    /// input or a missing node. Malformed XML throws from LoadXml, since nothing here catches it.
    /// </summary>
    public static string ExtractTitleFromXml(string xml)
    {
        if (!string.IsNullOrEmpty(xml))
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            if (xmlDocument.DocumentElement == null)
            {
                return string.Empty;
            }
            XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(21813));
            if (xmlNode != null)
            {
                return xmlNode.InnerText;
            }
            return string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// Same as ExtractTitleFromXml, but selects the node from entry 21793.
    /// </summary>
    public static string ExtractDisplayNameFromXml(string xml)
    {
        if (!string.IsNullOrEmpty(xml))
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            if (xmlDocument.DocumentElement == null)
            {
                return string.Empty;
            }
            XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(21793));
            if (xmlNode != null)
            {
                return xmlNode.InnerText;
            }
            return string.Empty;
        }
        return string.Empty;
    }

    /// <summary>
    /// Finds the list by GUID and searches it for the item. A bad GUID, a missing list or any other
    /// exception is logged and gives null rather than propagating.
    /// </summary>
    private static SPListItem FindItemInWebList(SPWeb web, string listId, string itemPath)
    {
        SPListItem result;
        try
        {
            SPList list = web.Lists[new Guid(listId)];
            if (list == null)
            {
                LogHelper.LogInfo(StringTable.Get(21805));
                result = null;
            }
            else
            {
                result = FindItemBySourcePath(list, itemPath);
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.Get(21769), ex);
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Scans items one by one and returns the first whose source-XML property holds a node (entry
    /// 21542) equal to itemPath, ignoring case. Discussion boards are read through an SPQuery with
    /// the view attributes and query from entries 21845 and 21839, the other lists through Items.
    /// One malformed property makes LoadXml throw, which ends the whole search with null.
    /// </summary>
    private static SPListItem FindItemBySourcePath(SPList list, string itemPath)
    {
        try
        {
            SPListItemCollection sPListItemCollection;
            if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
            {
                SPQuery sPQuery = new SPQuery();
                sPQuery.ViewAttributes += StringTable.Get(21845);
                sPQuery.Query = StringTable.Get(21839);
                sPListItemCollection = list.GetItems(sPQuery);
            }
            else
            {
                sPListItemCollection = list.Items;
            }
            // The count logged is always list.Items, even when a discussion board is scanned
            // through the query collection.
            LogHelper.LogInfo(StringTable.Get(21653), list.Items.Count);
            foreach (SPListItem sPListItem in sPListItemCollection)
            {
                if (!sPListItem.Properties.ContainsKey(StringTable.Get(21413)))
                {
                    continue;
                }
                object sourceXml = sPListItem.Properties[StringTable.Get(21413)];
                LogHelper.LogInfo(StringTable.Get(21756), sPListItem.Url, sourceXml);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(sourceXml.ToString());
                XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(21542));
                if (xmlNode != null)
                {
                    if (string.Compare(itemPath, xmlNode.InnerText, true) != 0)
                    {
                        continue;
                    }
                    LogHelper.LogInfo(StringTable.Get(21536), sPListItem.Url);
                    return sPListItem;
                }
                LogHelper.LogInfo(StringTable.Get(21607), sPListItem.Url);
            }
            return null;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.Get(21769), ex);
            return null;
        }
    }

    internal static void SaveItem(SPListItem item)
    {
        SaveItemWithCheckout(item, false);
    }

    /// <summary>
    /// On lists that are not document libraries and have versioning on, unless bypassSystemUpdate
    /// is set, published items are saved with SystemUpdate(false) so no new version is created. So
    /// are drafts whose moderation status is not draft. All other items go through the
    /// reflection-based UpdateInternal when the list forces checkout, and through
    /// UpdateOverwriteVersion inside an ItemUpdateScope otherwise.
    /// </summary>
    internal static void SaveItemWithCheckout(SPListItem item, bool bypassSystemUpdate)
    {
        bool useSystemUpdate = false;
        if (item.ParentList.BaseType != SPBaseType.DocumentLibrary && item.ParentList.EnableVersioning && !bypassSystemUpdate)
        {
            switch (item.Level)
            {
                case SPFileLevel.Published:
                    useSystemUpdate = true;
                    break;
                case SPFileLevel.Draft:
                    if (item.ModerationInformation == null)
                    {
                        // Without moderation information, the raw text of the field from entry
                        // 23460 is compared with "3", the value held in draftStatus. A null field
                        // value makes ToString throw a NullReferenceException.
                        string status = item[StringTable.Get(23460)].ToString();
                        int draftStatus = 3;
                        useSystemUpdate = string.Compare(status, draftStatus.ToString(), true, CultureInfo.InvariantCulture) != 0;
                    }
                    else
                    {
                        useSystemUpdate = item.ModerationInformation.Status != SPModerationStatusType.Draft;
                    }
                    break;
            }
        }
        if (useSystemUpdate)
        {
            item.SystemUpdate(false);
        }
        else if (item.ParentList.ForceCheckout)
        {
            UpdateInternal(item, bSystem: false, bPreserveItemVersion: true, newGuidOnAdd: Guid.Empty, bMigration: true, bPublish: false, bNoVersion: true, bCheckOut: false, bCheckin: false, suppressAfterEvents: false, bPreserveItemUIVersion: false);
        }
        else
        {
            using (new ItemUpdateScope())
            {
                item.UpdateOverwriteVersion();
            }
        }
    }

    /// <summary>
    /// Items without a file return false. With moderation on, an approved status returns true.
    /// Otherwise, with minor versions on, the result is whether the file level is Published. Lists
    /// with neither moderation approval nor minor versions return false.
    /// </summary>
    internal static bool IsDraftItem(SPListItem item)
    {
        SPList parentList = item.ParentList;
        SPFile file = item.File;
        if (file == null)
        {
            return false;
        }
        if (parentList.EnableModeration && item.ModerationInformation != null && item.ModerationInformation.Status == SPModerationStatusType.Approved)
        {
            return true;
        }
        if (!parentList.EnableMinorVersions)
        {
            return false;
        }
        return item.File.Level == SPFileLevel.Published;
    }

    /// <summary>
    /// Reads optional author and date entries from the values map. The author may arrive as an
    /// SPUser, as a login resolved through EnsureSiteUser, or as a site user ID. Lookup failures
    /// are logged and leave author null, and other value types are ignored. A string date is parsed
    /// with the culture of the web's language ID, and a parse failure is not caught.
    /// </summary>
    internal static void ExtractAuthorAndDate(SPWeb web, Dictionary<string, object> values, out SPUser author, out DateTime? date)
    {
        author = null;
        object value;
        if (values.TryGetValue(StringTable.Get(21001), out value))
        {
            if (value is SPUser)
            {
                author = value as SPUser;
            }
            else if (value is string)
            {
                string loginName = value as string;
                try
                {
                    author = EnsureSiteUser(web, loginName);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.Get(23442), value, web.Url, ex);
                }
            }
            else if (value is int)
            {
                try
                {
                    author = web.SiteUsers.GetByID((int)value);
                }
                catch (Exception ex2)
                {
                    LogHelper.LogInfo(StringTable.Get(23517), value, web.Url, ex2);
                }
            }
        }
        date = null;
        object dateValue;
        if (values.TryGetValue(StringTable.Get(21062), out dateValue))
        {
            if (dateValue is DateTime)
            {
                date = new DateTime?((DateTime)dateValue);
            }
            else if (dateValue is string)
            {
                date = new DateTime?(DateTime.Parse(dateValue as string, new CultureInfo((int)web.Language, true)));
            }
        }
    }

    /// <summary>
    /// With moderation on, the item counts as published when moderation information exists and its
    /// status is not Draft, so pending or denied items also return true. Without moderation, minor
    /// versions must be on and the file must exist at a level other than Draft. Lists with neither
    /// setting return false.
    /// </summary>
    internal static bool IsPublished(SPListItem item)
    {
        SPList parentList = item.ParentList;
        if (parentList.EnableModeration)
        {
            SPModerationInformation moderationInformation = item.ModerationInformation;
            if (moderationInformation == null)
            {
                return false;
            }
            if (item.ModerationInformation.Status == SPModerationStatusType.Draft)
            {
                return false;
            }
            return true;
        }
        if (!parentList.EnableMinorVersions)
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
    /// Returns the boolean stored in the field from entry 21075, and only for items or versions in
    /// Events lists. Other templates and other T types return false. A missing field or a null
    /// value throws inside the try, which is logged and gives false. The callers pass this flag on
    /// as their scaleImage value.
    /// </summary>
    internal static bool TryGetItemInfo<T>(SPListTemplateType templateType, T value)
    {
        string url = string.Empty;
        int itemId = -1;
        bool result = false;
        if (templateType == SPListTemplateType.Events)
        {
            try
            {
                if (typeof(T) == typeof(SPListItem))
                {
                    SPListItem sPListItem = (object)value as SPListItem;
                    itemId = sPListItem.ID;
                    url = sPListItem.Url;
                    bool.TryParse(sPListItem[StringTable.Get(21075)].ToString(), out result);
                }
                else if (typeof(T) == typeof(SPListItemVersion))
                {
                    SPListItemVersion sPListItemVersion = (object)value as SPListItemVersion;
                    itemId = sPListItemVersion.ListItem.ID;
                    url = sPListItemVersion.Url;
                    bool.TryParse(sPListItemVersion[StringTable.Get(21075)].ToString(), out result);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.Get(23338), itemId, url, ex);
            }
        }
        return result;
    }

    /// <summary>
    /// Collects every field value except page separators into a map keyed by SPField, then hands
    /// the map to ConvertFieldValues. Taxonomy-style lookups are replaced by the deployer value
    /// from IUtilities. Other lookups whose target field is a DateTime have their date converted to
    /// UTC. A failure on one field is logged and only that field is left out.
    /// </summary>
    internal static Dictionary<string, object> GetItemFieldValues(SPListItem item)
    {
        bool scaleImage = TryGetItemInfo<SPListItem>(item.ParentList.BaseTemplate, item);
        Dictionary<SPField, object> fieldValues = new Dictionary<SPField, object>();
        foreach (SPField sPField in item.Fields)
        {
            try
            {
                if (sPField.Type == SPFieldType.PageSeparator)
                {
                    continue;
                }
                object fieldValue = item[sPField.Id];
                if (sPField.Type.Equals(SPFieldType.Lookup))
                {
                    // A field counts as taxonomy-style when its TypeAsString matches entry 32315
                    // or 32297, ignoring case, or its value type name equals entry 20917 or 20874.
                    // If IUtilities returns null, the raw value is kept.
                    if (string.Compare(sPField.TypeAsString, StringTable.Get(32315), true) == 0
                        || string.Compare(sPField.TypeAsString, StringTable.Get(32297), true) == 0
                        || string.Compare(sPField.FieldValueType.ToString(), StringTable.Get(20917)) == 0
                        || string.Compare(sPField.FieldValueType.ToString(), StringTable.Get(20874)) == 0)
                    {
                        object taxonomyFieldValuesForDeployer = DataUtils.GetIOC<IUtilities>().GetTaxonomyFieldValuesForDeployer(item, sPField);
                        if (taxonomyFieldValuesForDeployer == null)
                        {
                            taxonomyFieldValuesForDeployer = fieldValue;
                        }
                        fieldValue = taxonomyFieldValuesForDeployer;
                    }
                    else
                    {
                        SPFieldLookup lookupField = (SPFieldLookup)sPField;
                        string lookupListId = lookupField.LookupList;
                        if (!string.IsNullOrEmpty(lookupListId) && fieldValue is string && fieldValue.ToString().Contains(StringTable.Get(31222)))
                        {
                            try
                            {
                                SPList lookupList = null;
                                // A LookupList equal to entry 23378 refers to the item's own list.
                                // Otherwise the list is taken from the item's web or, when
                                // LookupWebId differs, from a web opened by ID under elevation.
                                if (string.Compare(lookupListId, StringTable.Get(23378), StringComparison.OrdinalIgnoreCase) == 0)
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
                                    if (targetField != null && targetField.Type == SPFieldType.DateTime && TryConvertLookupDate(item, fieldValue, lookupField, out convertedValue))
                                    {
                                        fieldValue = convertedValue;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                fieldValues.Add(sPField, fieldValue);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.Get(23389), sPField.Title, sPField.InternalName, item.ID, item.ParentList.RootFolder.ServerRelativeUrl, ex);
            }
        }
        return ConvertFieldValues(fieldValues, scaleImage, scaleImage);
    }

    /// <summary>
    /// Parses the raw text into a lookup value. When the looked-up text is a date, it is rewritten
    /// as the lookup ID, the separator and the date converted from the web's regional time zone to
    /// UTC, formatted with the current culture. Any failure, including a cast or parse error,
    /// returns false with result still holding the original value.
    /// </summary>
    private static bool TryConvertLookupDate(SPListItem item, object value, SPFieldLookup lookupField, out object result)
    {
        result = value;
        try
        {
            SPFieldLookupValue sPFieldLookupValue = (SPFieldLookupValue)lookupField.GetFieldValue(value.ToString());
            if (sPFieldLookupValue.LookupValue == null)
            {
                return false;
            }
            if (Utils.IsDate(sPFieldLookupValue.LookupValue, true))
            {
                DateTime dateTime = Convert.ToDateTime(sPFieldLookupValue.LookupValue);
                result = sPFieldLookupValue.LookupId.ToString() + StringTable.Get(31222) + item.Web.RegionalSettings.TimeZone.LocalTimeToUTC(dateTime).ToString();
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
    /// Reads each field of a version by internal name, skipping page separators. For Events lists,
    /// StartDate and EndDate are converted from the web's local time to UTC. A null date there
    /// fails the DateTime cast, so that field is logged and left out. Unlike the item variant, the
    /// first ConvertFieldValues flag is always true.
    /// </summary>
    internal static Dictionary<string, object> GetVersionFieldValues(SPListItemVersion version)
    {
        bool scaleImage = TryGetItemInfo<SPListItemVersion>(version.ListItem.ParentList.BaseTemplate, version);
        Dictionary<SPField, object> dictionary = new Dictionary<SPField, object>();
        foreach (SPField sPField in version.Fields)
        {
            try
            {
                if (sPField.Type == SPFieldType.PageSeparator)
                {
                    continue;
                }
                object fieldValue = version[sPField.InternalName];
                if (scaleImage && (sPField.Id == SPBuiltInFieldId.StartDate || sPField.Id == SPBuiltInFieldId.EndDate))
                {
                    fieldValue = version.ListItem.Web.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)fieldValue);
                }
                dictionary.Add(sPField, fieldValue);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.Get(23389), sPField.Title, sPField.InternalName, version.ListItem.ID, version.ListItem.ParentList.RootFolder.ServerRelativeUrl, ex);
            }
        }
        return ConvertFieldValues(dictionary, true, scaleImage);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive and accepts numeric text even if no member has that value, so
    /// "99" succeeds. On null or failure, value keeps what the caller passed in.
    /// </summary>
    internal static bool TryParseEnum<T>(string text, ref T value)
    {
        try
        {
            if (text == null)
            {
                return false;
            }
            value = (T)Enum.Parse(typeof(T), text);
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rewrites "_x" escape sequences. '_' is copied. The 'x' is kept, or replaced by '_' when it
    /// sits within the last five characters. The next up to four characters are lowercased, and the
    /// character after them is copied as is. "A_x00C9_B" gives "A_x00c9_B", while "ab_x12" gives
    /// "ab__12". Characters outside such sequences are copied unchanged.
    /// </summary>
    internal static string DecodeEscapedName(string name)
    {
        int length = name.Length;
        StringBuilder stringBuilder = new StringBuilder(length);
        int i = 0;
        while (i < length)
        {
            if (name[i] == '_' && i < length - 1 && name[i + 1] == 'x')
            {
                stringBuilder.Append(name[i++]);
                if (i > length - 6)
                {
                    stringBuilder.Append('_');
                    i++;
                }
                else
                {
                    stringBuilder.Append(name[i++]);
                }
                if (i < length)
                {
                    stringBuilder.Append(char.ToLower(name[i++], CultureInfo.InvariantCulture));
                }
                if (i < length)
                {
                    stringBuilder.Append(char.ToLower(name[i++], CultureInfo.InvariantCulture));
                }
                if (i < length)
                {
                    stringBuilder.Append(char.ToLower(name[i++], CultureInfo.InvariantCulture));
                }
                if (i < length)
                {
                    stringBuilder.Append(char.ToLower(name[i++], CultureInfo.InvariantCulture));
                }
            }
            // This also copies the character right after a four-character escape, without
            // lowercasing, before the loop moves on.
            if (i < length)
            {
                stringBuilder.Append(name[i]);
            }
            i++;
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Trims whitespace and trailing periods, replaces entry 24455 with entry 21273, turns each
    /// content-type invalid character into '_' and cuts names longer than 128 to 127 characters.
    /// With ensureUnique, the entry-24452 format with a counter from 1 is tried until no available
    /// content type has that name. An exception is logged, and the name is returned as it stood
    /// when the exception was thrown.
    /// </summary>
    internal static string SanitizeContentTypeName(SPWeb web, string name, bool ensureUnique)
    {
        try
        {
            name = name.Trim();
            name = name.TrimEnd(StringSplits.Period);
            name = name.Replace(StringTable.Get(24455), StringTable.Get(21273));
            if (name.IndexOfAny(Constants.SPContentTypeInvalidCharacters) > -1)
            {
                char[] invalidCharacters = Constants.SPContentTypeInvalidCharacters;
                for (int index = 0; index < invalidCharacters.Length; index++)
                {
                    name = name.Replace(invalidCharacters[index], '_');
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
                while (web.AvailableContentTypes[candidate] != null)
                {
                    candidate = string.Format(StringTable.Get(24452), name, counter++);
                }
                name = candidate;
            }
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Warning, StringTable.Get(24461), e);
        }
        return name;
    }

    /// <summary>
    /// Returns a leaf name SharePoint accepts and sets message whenever the name had to change.
    /// Each illegal character found is replaced everywhere by '_' until none remain, and entry
    /// 24455 is replaced by entry 24339 until none is left. A leading or trailing period run is
    /// swapped for entry 21273. Names over 128 characters are then shortened.
    /// </summary>
    internal static string SanitizeFileName(string fileName, out string message, params char[] extraCharacters)
    {
        message = null;
        string text = Utils.UrlDecode(fileName);
        int num = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(text);
        while (num > -1)
        {
            // Replace swaps every occurrence of the illegal character at once, so each pass
            // removes one distinct character.
            text = text.Replace(text[num], '_');
            num = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(text);
        }
        string text2 = text;
        while (text2.IndexOf(StringTable.Get(24455)) != -1)
        {
            message = StringTable.Get(24521);
            text2 = text2.Replace(StringTable.Get(24455), StringTable.Get(24339));
        }
        string text3 = text2.Trim();
        if (text3.StartsWith(StringTable.Get(24339)))
        {
            message = StringTable.Get(24521);
            text3 = StringTable.Get(21273) + text3.TrimStart(StringSplits.Period);
        }
        if (text3.EndsWith(StringTable.Get(24339)))
        {
            message = StringTable.Get(24521);
            text3 = text3.TrimEnd(StringSplits.Period) + StringTable.Get(21273);
        }
        if (text3.Length > 128)
        {
            Log.WriteLine(LogLevel.Warning, StringTable.Get(24337), text3);
            string extension = Path.GetExtension(text3);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text3);
            // Example: a 140-character name with a 5-character extension keeps the extension and
            // cuts the base to 123 characters, total 128. When the extension is not shorter than
            // the base, the joined name is cut to 128. An extension over 128 characters on its own
            // also yields the first 128 characters of the name.
            if (extension.Length > 128)
            {
                text3 = text3.Remove(128);
            }
            else if (extension.Length < fileNameWithoutExtension.Length)
            {
                fileNameWithoutExtension = fileNameWithoutExtension.Remove(128 - extension.Length);
                text3 = fileNameWithoutExtension + extension;
            }
            else
            {
                text3 = fileNameWithoutExtension + extension;
                text3 = text3.Remove(128);
            }
            if (message != null)
            {
                message = message + StringTable.Get(24441);
            }
            else
            {
                message = StringTable.Get(24387);
            }
            Log.WriteLine(LogLevel.Warning, StringTable.Get(24239), fileNameWithoutExtension);
        }
        return text3;
    }

    /// <summary>
    /// Reads the field from entry 23460 as a string. A missing, non-string or non-numeric value
    /// becomes -1 before the cast, so callers can receive a value no enum member names.
    /// </summary>
    internal static TSPModerationStatusType GetModerationStatus(SPListItem item)
    {
        int status;
        bool parsed = int.TryParse(item[StringTable.Get(23460)] as string, out status);
        if (!parsed)
        {
            status = -1;
        }
        return (TSPModerationStatusType)status;
    }

    internal static TSPModerationStatusType GetVersionModerationStatus(SPListItemVersion version)
    {
        int status;
        bool parsed = int.TryParse(version[StringTable.Get(23460)] as string, out status);
        if (!parsed)
        {
            status = -1;
        }
        return (TSPModerationStatusType)status;
    }

    /// <summary>
    /// Returns true only for discussion boards, matched either by base type or by template.
    /// </summary>
    internal static bool IsSurveyOrDiscussion(SPList list)
    {
        if (list.BaseType == SPBaseType.DiscussionBoard)
        {
            return true;
        }
        return list.BaseTemplate == SPListTemplateType.DiscussionBoard;
    }

    /// <summary>
    /// A non-empty URL is excluded when it starts with entry 24207 or entry 24310. An empty URL
    /// instead compares the list's source title, read from the web's source XML, with entry 24319,
    /// ignoring case. A null URL throws from Equals.
    /// </summary>
    internal static bool IsExcludedUrl(string url, SPWeb web, SPList list)
    {
        if (!url.Equals(string.Empty))
        {
            if (url.StartsWith(StringTable.Get(24207)))
            {
                return true;
            }
            return url.StartsWith(StringTable.Get(24310));
        }
        return string.Compare(GetListSourceTitle(web, list), StringTable.Get(24319), true) == 0;
    }

    /// <summary>
    /// Builds a node titled with the given text, or the web title when that is empty, pointing at
    /// the web's welcome page. Entry 24295 stands in when the web has none. The node is only
    /// created here, not added to any navigation.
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
            welcomePage = StringTable.Get(24295);
        }
        return new SPNavigationNode(title, web.ServerRelativeUrl + StringTable.Get(28349) + welcomePage, false);
    }

    /// <summary>
    /// Does nothing for a root web or when the parent inherits shared navigation. The node is added
    /// only when neither the root web nor the parent is a publishing web, the site lacks the
    /// publishing infrastructure feature and the web lacks the publishing feature. An SPException
    /// is logged. A FileNotFoundException from those checks still leads to the node being added.
    /// </summary>
    internal static void AddToQuickLaunch(SPWeb web)
    {
        IUtilities iUtilities = null;
        SPWeb parentWeb = web.ParentWeb;
        if (parentWeb == null)
        {
            return;
        }
        LogHelper.LogInfo(StringTable.Get(24298), web.Title, web.ParentWeb.Title);
        iUtilities = DataUtils.GetIOC<IUtilities>();
        if (parentWeb.Navigation.UseShared)
        {
            return;
        }
        try
        {
            if (!RemoteDeployerService.IsPublishingWeb(web.Site.RootWeb) && !RemoteDeployerService.IsPublishingWeb(web.ParentWeb) && !HasPublishingInfrastructure(web.Site) && !HasPublishingFeature(web))
            {
                SPNavigationNode navigationNode = CreateNavigationNode(web, web.Title);
                iUtilities.AddtoQuickLaunch(web, navigationNode);
                LogHelper.LogInfo(StringTable.Get(24106), web.Title, web.ParentWeb.Title);
            }
        }
        catch (SPException ex)
        {
            LogHelper.LogInfo(StringTable.Get(24129), web.Title, web.ParentWeb.Title, ex);
        }
        catch (FileNotFoundException)
        {
            try
            {
                SPNavigationNode sPNavigationNode = CreateNavigationNode(web, web.Title);
                iUtilities.AddtoQuickLaunch(web, sPNavigationNode);
                LogHelper.LogInfo(StringTable.Get(24106), web.Title, web.ParentWeb.Title);
            }
            catch (SPException ex2)
            {
                LogHelper.LogInfo(StringTable.Get(24129), web.Title, web.ParentWeb.Title, ex2);
            }
        }
    }

    /// <summary>
    /// Enum types return false, though the abstract Enum type itself returns true. Primitive type
    /// codes, DateTime and String are simple. So are byte[], Uri, XmlQualifiedName, TimeSpan, Guid,
    /// ValueType, XmlElement and XmlNode[]. Everything else is not, including object, Array and
    /// nullable types, whose type code is Object.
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
            default:
                {
                    if (type == typeof(byte[]))
                    {
                        return true;
                    }
                    if (type == typeof(object))
                    {
                        return false;
                    }
                    if (type == typeof(Uri) || type == typeof(XmlQualifiedName))
                    {
                        return true;
                    }
                    if (type == typeof(TimeSpan) || type == typeof(Guid))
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
                    if (type == typeof(XmlElement) || type == typeof(XmlNode[]))
                    {
                        return true;
                    }
                    return false;
                }
        }
    }

    /// <summary>
    /// Returns normally when IUtilities does not treat the exception as a list data-validation
    /// error, so the caller continues. Otherwise it logs and throws a
    /// FaultException&lt;ExceptionDetail&gt; carrying the message IUtilities produced.
    /// </summary>
    internal static void HandleListValidationError(Guid listId, string itemName, Exception exception)
    {
        string message;
        if (!DataUtils.GetIOC<IUtilities>().HandleListDataValidationException(exception, out message))
        {
            return;
        }
        LogHelper.LogInfo(StringTable.Get(24063), itemName, listId, message, exception);
        throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), message);
    }

    /// <summary>
    /// Deletes every web part whose full type name differs from entry 23857, ignoring case, so only
    /// parts of that one type remain. The parts are collected first because deleting while
    /// enumerating manager.WebParts would change the collection under the loop. Each failed
    /// deletion is logged and the rest continue.
    /// </summary>
    internal static void DeleteFilteredWebParts(SPLimitedWebPartManager manager)
    {
        if (manager == null)
        {
            return;
        }
        try
        {
            List<WebPart> list = new List<WebPart>(manager.WebParts.Count);
            foreach (WebPart webPart in manager.WebParts)
            {
                if (string.Compare(webPart.GetType().FullName, StringTable.Get(23857), true) != 0)
                {
                    list.Add(webPart);
                }
            }
            foreach (WebPart item in list)
            {
                try
                {
                    manager.DeleteWebPart(item);
                    LogHelper.LogInfo(StringTable.Get(23810), ((System.Web.UI.WebControls.WebParts.Part)item).Title);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.Get(23919), ((System.Web.UI.WebControls.WebParts.Part)item).Title ?? ((System.Web.UI.Control)item).ID, ex);
                }
            }
        }
        catch (Exception ex2)
        {
            LogHelper.LogInfo(StringTable.Get(23887), ex2);
        }
    }

    /// <summary>
    /// Rewrites link attributes in an HTML fragment through the named link resolver. Any parse
    /// error returns the input unchanged with false. Two node sets are processed: those from entry
    /// 23706 with source and target roots, and those from entry 23807 without. The result is true
    /// only if every resolver call matched and nothing outside the per-node catches failed. The
    /// three resolved-URL variables persist across nodes, so each call receives the previous node's
    /// result as its starting value.
    /// </summary>
    public static bool TryRewriteLinks(string html, string resolverType, string sourceRoot, string targetRoot, out string result)
    {
        string text = null;
        string text4 = null;
        string text5 = null;
        bool isMatched = true;
        try
        {
            ILinkResolver linkResolver = LinkResolverFactory.GetLinkResolver(resolverType);
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            // Set before Save so the output keeps the source casing of tags and attributes.
            htmlDocument.OptionOutputOriginalCase = true;
            using (IEnumerator<HtmlParseError> parseErrors = htmlDocument.ParseErrors.GetEnumerator())
            {
                if (parseErrors.MoveNext())
                {
                    result = html;
                    return false;
                }
            }
            HtmlNodeCollection htmlCollection = htmlDocument.DocumentNode.SelectNodes(StringTable.Get(23706));
            if (htmlCollection != null)
            {
                foreach (HtmlNode item in htmlCollection)
                {
                    try
                    {
                        if (IsSkippedNode(item))
                        {
                            continue;
                        }
                        HtmlAttribute attribute = item.Attributes[StringTable.Get(23695)];
                        string originalValue = attribute.Value;
                        // Values starting with entry 22001 are left untouched.
                        if (originalValue.StartsWith(StringTable.Get(22001)))
                        {
                            continue;
                        }
                        string[] array = attribute.Value.Split(new char[1]
                        {
                            '#'
                        });
                        isMatched &= linkResolver.TryGetMatchingTargetItemUrl(attribute.Value, sourceRoot, targetRoot, ref text);
                        // When the original value contains exactly one '#', the fragment is
                        // re-attached after entry 22001. The base is the part before '#' if the
                        // resolver returned exactly that, otherwise the resolver's result. For
                        // "a/b#top" resolved to "x/b" the value becomes "x/b", the separator, then
                        // "top".
                        if (array.Length == 2)
                        {
                            string text2;
                            if (array[0] == text)
                            {
                                attribute.Value = (text2 = string.Concat(array[0], StringTable.Get(22001), array[1]));
                            }
                            else
                            {
                                attribute.Value = (text2 = string.Concat(text, StringTable.Get(22001), array[1]));
                            }
                            text = text2;
                        }
                        else
                        {
                            attribute.Value = text;
                        }
                        if (resolverType == StringTable.Get(23690))
                        {
                            if (IsLibraryUrl(attribute.Value, text))
                            {
                                attribute.Value = RebaseUrl(attribute.Value, text, sourceRoot, targetRoot);
                            }
                            else
                            {
                                attribute.Value = text;
                            }
                        }
                        else
                        {
                            attribute.Value = text;
                        }
                        // Updates the visible link text as well. When the decoded first child
                        // contains the decoded original URL, the span from entry 22358 up to the
                        // end of that URL is resolved, or the whole URL when no valid span is
                        // found. That span is then replaced in the decoded inner HTML.
                        if (item.FirstChild != null)
                        {
                            string innerHtml = Utils.UrlDecode(item.FirstChild.InnerHtml);
                            string innerText = Utils.UrlDecode(item.FirstChild.InnerText);
                            originalValue = Utils.UrlDecode(originalValue);
                            if (!string.IsNullOrEmpty(text) && innerHtml.Contains(originalValue))
                            {
                                string text3 = originalValue;
                                int start = innerText.IndexOf(StringTable.Get(22358));
                                int count = innerText.IndexOf(originalValue) + originalValue.Length - start;
                                if (start >= 0 && count > 0)
                                {
                                    text3 = innerText.Substring(start, count);
                                }
                                if (linkResolver.TryGetMatchingTargetItemUrl(text3, ref text4))
                                    item.FirstChild.InnerHtml = innerHtml.Replace(text3, text4);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            HtmlNodeCollection htmlNodeCollection = htmlDocument.DocumentNode.SelectNodes(StringTable.Get(23807));
            if (htmlNodeCollection != null)
            {
                foreach (HtmlNode item2 in htmlNodeCollection)
                {
                    try
                    {
                        if (IsSkippedNode(item2))
                        {
                            continue;
                        }
                        HtmlAttribute attribute = item2.Attributes[StringTable.Get(23779)];
                        isMatched &= linkResolver.TryGetMatchingTargetItemUrl(attribute.Value, ref text5);
                        attribute.Value = text5;
                    }
                    catch
                    {
                    }
                }
            }
            // The edited document is written back through a StringWriter. Per-node failures have
            // already been swallowed, so partly rewritten documents are still returned.
            StringBuilder stringBuilder = new StringBuilder();
            using (StringWriter writer = new StringWriter(stringBuilder))
            {
                htmlDocument.Save(writer);
            }
            result = stringBuilder.ToString();
            return isMatched;
        }
        catch
        {
            result = html;
        }
        return false;
    }

    /// <summary>
    /// A node is skipped when its attribute from entry 23791 equals entry 23751 exactly, case
    /// included.
    /// </summary>
    private static bool IsSkippedNode(HtmlNode node)
    {
        HtmlAttribute htmlAttribute = node.Attributes[StringTable.Get(23791)];
        if (htmlAttribute != null && htmlAttribute.Value == StringTable.Get(23751))
        {
            return true;
        }
        return false;
    }

    private static bool IsLibraryUrl(string url, string resolvedUrl)
    {
        bool result = false;
        if (!(url == resolvedUrl))
        {
            try
            {
                if (url.Split(new char[1]
                {
                    '/'
                })[4].ToLower() == StringTable.Get(23746))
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
    /// Keeps the last path segment of url, leading '/' included, and attaches it to targetRoot cut
    /// before the last occurrence of a marker. The marker is entry 23607 when targetRoot ends with
    /// it, otherwise entry 23587. A missing marker makes Substring throw, so fallbackUrl is
    /// returned. Without both roots, url comes back unchanged.
    /// </summary>
    private static string RebaseUrl(string url, string fallbackUrl, string sourceRoot, string targetRoot)
    {
        if (!string.IsNullOrEmpty(sourceRoot) && !string.IsNullOrEmpty(targetRoot))
        {
            try
            {
                string text = url.Substring(url.LastIndexOf('/'));
                if (targetRoot.EndsWith(StringTable.Get(23607), StringComparison.InvariantCultureIgnoreCase))
                {
                    url = targetRoot.Substring(0, targetRoot.LastIndexOf(StringTable.Get(23607), StringComparison.InvariantCultureIgnoreCase)) + text;
                }
                else
                {
                    url = targetRoot.Substring(0, targetRoot.LastIndexOf(StringTable.Get(23587), StringComparison.InvariantCultureIgnoreCase)) + text;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Trace, StringTable.Get(23582), StringTable.Get(23564), fallbackUrl, e);
                url = fallbackUrl;
            }
            return url;
        }
        Log.WriteLine(LogLevel.Trace, StringTable.Get(23657), StringTable.Get(23640), url);
        return url;
    }

    /// <summary>
    /// Each feature probe returns whether the feature is active. An exception, including a null web
    /// or site in the unchecked case, is logged and treated as not active.
    /// </summary>
    internal static bool HasWikiHomePage(SPWeb web)
    {
        try
        {
            return web.Features[Constants.WikiPageHomePageFeatureId] != null;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.Get(17317), ex);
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
            LogHelper.LogInfo(StringTable.Get(17385), ex);
        }
        return false;
    }

    internal static bool HasPublishingInfrastructure(SPSite site)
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
            LogHelper.LogInfo(StringTable.Get(17156), ex);
        }
        return false;
    }

    /// <summary>
    /// Activates the feature with force when it is not active. It returns true both when activated
    /// and when already active, and alreadyActive tells which. Activation errors are logged and
    /// return false.
    /// </summary>
    public static bool TryActivateWebFeature(SPWeb web, Guid featureId, out bool alreadyActive)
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
            LogHelper.LogInfo(StringTable.Get(17056), web.Title, ex);
            return false;
        }
    }

    /// <summary>
    /// Site-collection counterpart of TryActivateWebFeature, with the same return and alreadyActive
    /// rules.
    /// </summary>
    public static bool TryActivateSiteFeature(SPSite site, Guid featureId, out bool alreadyActive)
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
            LogHelper.LogInfo(StringTable.Get(17129), site.Url, ex);
            return false;
        }
    }

    public static void EnsureHttpContext(SPWeb web)
    {
        EnsureHttpContextForWeb(web, false);
    }

    /// <summary>
    /// Outside a web request, creates an HttpContext for the web URL with output sent to
    /// TextWriter.Null, and optionally empty browser capabilities. The web is stored in Items under
    /// entry 16799 only if that slot is empty, so the first web stored stays. Every exception is
    /// swallowed.
    /// </summary>
    public static void EnsureHttpContextForWeb(SPWeb web, bool setBrowser)
    {
        try
        {
            HttpContext current = HttpContext.Current;
            if (current == null)
            {
                HttpRequest httpRequest = new HttpRequest("", web.Url, "");
                if (setBrowser)
                {
                    try
                    {
                        httpRequest.Browser = new HttpBrowserCapabilities();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(StringTable.Get(16905), ex);
                    }
                }
                HttpContext.Current = new HttpContext(httpRequest, new HttpResponse(TextWriter.Null));
            }
            if (HttpContext.Current.Items[StringTable.Get(16799)] == null)
            {
                HttpContext.Current.Items[StringTable.Get(16799)] = web;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clears whatever context is current, including a real request's context not created by
    /// EnsureHttpContextForWeb.
    /// </summary>
    public static void ClearHttpContext()
    {
        HttpContext.Current = null;
    }

    /// <summary>
    /// Each nullable setting is written only when it has a value that differs from the web's
    /// current one. ShowWeeks and Time24 are non-nullable and always overwritten. No Update is
    /// called here, so saving the web is left to the caller.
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
    /// Builds internal-to-static name mappings from the field XML. Only nodes with at least two
    /// attributes are read, and a missing attribute from entry 16888 or 16865 throws. Pairs that
    /// differ, case included, are added, with the first occurrence kept. Every pair, last
    /// occurrence kept, is sent to IUtilities, whose results overwrite or add entries.
    /// </summary>
    public static Dictionary<string, string> GetFieldNameMappings(string webUrl, Guid listId, string fieldsXml)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(fieldsXml);
        XmlNodeList xmlNodeList = xmlDocument.SelectNodes(StringTable.Get(16782));
        IUtilities iUtilities = DataUtils.GetIOC<IUtilities>();
        Dictionary<string, string> allNames = new Dictionary<string, string>();
        foreach (XmlNode xmlNode in xmlNodeList)
        {
            if (xmlNode.Attributes.Count < 2)
            {
                continue;
            }
            string internalName = xmlNode.Attributes[StringTable.Get(16888)].Value;
            string staticName = xmlNode.Attributes[StringTable.Get(16865)].Value;
            if (string.Compare(internalName, staticName, false) != 0 && !dictionary.ContainsKey(internalName))
            {
                dictionary.Add(internalName, staticName);
            }
            allNames[internalName] = staticName;
        }
        foreach (KeyValuePair<string, string> pair in iUtilities.FieldsWithDiffInternalAndStaticName(webUrl, listId, allNames))
        {
            dictionary[pair.Key] = pair.Value;
        }
        return dictionary;
    }

    /// <summary>
    /// Returns the store type of deserialized site source XML, or an empty string when
    /// deserialization yields null.
    /// </summary>
    internal static string GetSourceInfoStoreType(string xml)
    {
        SiteSourceXmlGenerator siteSourceXmlGenerator = Utils.DeserializeFromXml<SiteSourceXmlGenerator>(xml);
        if (siteSourceXmlGenerator != null)
        {
            return siteSourceXmlGenerator.SourceInfoStoreType;
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds an XPath from entry 16874, the raw name and entry 16859, and runs it over the role
    /// definitions XML. A name that breaks the expression throws, which returns false like a
    /// missing definition.
    /// </summary>
    public static bool RoleDefinitionExists(SPWeb web, string name)
    {
        try
        {
            XPathDocument xPathDocument = new XPathDocument(new StringReader(web.RoleDefinitions.Xml));
            if (xPathDocument.CreateNavigator().SelectSingleNode(StringTable.Get(16874) + name + StringTable.Get(16859)) == null)
            {
                return false;
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Same check against the site groups XML, with entry 16856 as the prefix.
    /// </summary>
    public static bool SiteGroupExists(SPWeb web, string name)
    {
        try
        {
            XPathDocument xPathDocument = new XPathDocument(new StringReader(web.SiteGroups.Xml));
            if (xPathDocument.CreateNavigator().SelectSingleNode(StringTable.Get(16856) + name + StringTable.Get(16859)) == null)
            {
                return false;
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Maps a parent reference from source values to the target list. It needs keys 16840, 16702
    /// and 16683, an item type of 3 or 4 or non-numeric, an empty 16670, source XML with node
    /// 16666, and a non-empty 16702. The path is the 16702 value, entry 29571, then that node's
    /// text. If found, 16702 takes the target ID and 16670 is copied; if not, 16702 and 16683 are
    /// cleared.
    /// </summary>
    private static void ResolveParentItemReference(IDictionary<string, object> values, SPList list)
    {
        if (!values.ContainsKey(StringTable.Get(16840)) || !values.ContainsKey(StringTable.Get(16702)) || !values.ContainsKey(StringTable.Get(16683)))
        {
            return;
        }
        int itemType;
        if (int.TryParse(Convert.ToString(values[StringTable.Get(16840)]), out itemType) && itemType != 4 && itemType != 3)
        {
            return;
        }
        if (values.ContainsKey(StringTable.Get(16670)) && !string.IsNullOrEmpty(Convert.ToString(values[StringTable.Get(16670)])))
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[StringTable.Get(21413)])))
        {
            return;
        }
        object sourceXml = values[StringTable.Get(21413)];
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(sourceXml.ToString());
        if (xmlDocument.DocumentElement == null)
        {
            return;
        }
        XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(16666));
        if (xmlNode == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[StringTable.Get(16702)])))
        {
            return;
        }
        object parentValue = values[StringTable.Get(16702)];
        string itemPath = (parentValue == null ? null : parentValue.ToString()) + StringTable.Get(29571) + xmlNode.InnerText;
        SPListItem sPListItem = FindItemByPath(list, itemPath);
        if (sPListItem == null)
        {
            values[StringTable.Get(16702)] = string.Empty;
            values[StringTable.Get(16683)] = string.Empty;
            return;
        }
        values[StringTable.Get(16702)] = sPListItem.ID;
        if (values.ContainsKey(StringTable.Get(16670)))
        {
            values[StringTable.Get(16670)] = sPListItem[StringTable.Get(16670)];
            return;
        }
        values.Add(StringTable.Get(16670), sPListItem[StringTable.Get(16670)]);
    }

    /// <summary>
    /// Linear scan over all items. An item matches when its node 21542, entry 29571 and node 16666
    /// joined equal itemPath, ignoring case. Malformed property XML throws to the caller.
    /// </summary>
    private static SPListItem FindItemByPath(SPList list, string itemPath)
    {
        foreach (SPListItem sPListItem in list.Items)
        {
            if (!sPListItem.Properties.ContainsKey(StringTable.Get(21413)))
            {
                continue;
            }
            object sourceXml = sPListItem.Properties[StringTable.Get(21413)];
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(sourceXml.ToString());
            if (xmlDocument.DocumentElement == null)
            {
                continue;
            }
            XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(21542));
            XmlNode xmlNode2 = xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(16666));
            if (xmlNode != null && xmlNode2 != null && string.Compare(xmlNode.InnerText + StringTable.Get(29571) + xmlNode2.InnerText, itemPath, true) == 0)
            {
                return sPListItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Fills time-zone values only when keys 16652 and 16755 exist and are empty, and keys 16762,
    /// 21075 and 16840 hold non-null values. A true 16762 sets 16652 to the zone ID. When 16840
    /// parses to 1, 16755 gets entry 16750 if 21075 is true, else the formatted zone rules.
    /// Unparsable text counts as false or 0.
    /// </summary>
    private static void ApplyTimeZoneValues(IDictionary<string, object> values, SPTimeZone timeZone)
    {
        object value;
        if (!values.TryGetValue(StringTable.Get(16652), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
        {
            return;
        }
        if (!values.TryGetValue(StringTable.Get(16755), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
        {
            return;
        }
        object value2;
        if (!values.TryGetValue(StringTable.Get(16762), out value2) || value2 == null)
        {
            return;
        }
        object value3;
        if (!values.TryGetValue(StringTable.Get(21075), out value3) || value3 == null)
        {
            return;
        }
        object value4;
        if (!values.TryGetValue(StringTable.Get(16840), out value4) || value4 == null)
        {
            return;
        }
        bool result;
        bool.TryParse(Convert.ToString(value2), out result);
        if (result)
        {
            values[StringTable.Get(16652)] = timeZone.ID;
        }
        int result2;
        int.TryParse(Convert.ToString(value4), out result2);
        if (result2 == 1)
        {
            bool isAllDay;
            bool.TryParse(Convert.ToString(value3), out isAllDay);
            if (isAllDay)
            {
                values[StringTable.Get(16755)] = StringTable.Get(16750);
            }
            else
            {
                values[StringTable.Get(16755)] = FormatTimeZoneInformation(timeZone.Information);
            }
        }
    }

    /// <summary>
    /// Appends bias and daylight bias, then each transition date whose Month is non-zero, then
    /// entry 16474. An exception is logged and the text built so far is returned.
    /// </summary>
    private static string FormatTimeZoneInformation(SPTimeZoneInformation information)
    {
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            stringBuilder.AppendFormat(StringTable.Get(16624), information.Bias);
            stringBuilder.AppendFormat(StringTable.Get(16577), information.DaylightBias);
            SPSystemTime systemTime = information.StandardDate;
            if (systemTime.Month != 0)
            {
                stringBuilder.AppendFormat(StringTable.Get(16412), FormatSystemTime(information.StandardDate));
            }
            systemTime = information.DaylightDate;
            if (systemTime.Month != 0)
            {
                stringBuilder.AppendFormat(StringTable.Get(16507), FormatSystemTime(information.DaylightDate));
            }
            stringBuilder.Append(StringTable.Get(16474));
        }
        catch (Exception e)
        {
            Log.WriteLine(LogLevel.Trace, StringTable.Get(26958), StringTable.Get(16458), e);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Day is passed as a week-of-month ordinal, 1 to 5, and is also used as the day of the
    /// DateTime. A Year of 0 is replaced by the current year so the date can be constructed and
    /// formatted with entry 18234.
    /// </summary>
    private static string FormatSystemTime(SPSystemTime systemTime)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendFormat(StringTable.Get(18333), systemTime.Month, GetDayOfWeekName(systemTime.DayOfWeek), GetWeekOfMonthName(systemTime.Day));
        DateTime dateTime = new DateTime(systemTime.Year == 0 ? DateTime.Now.Year : systemTime.Year, systemTime.Month, systemTime.Day, systemTime.Hour, systemTime.Minute, systemTime.Second);
        stringBuilder.AppendFormat(StringTable.Get(18399), dateTime.ToString(StringTable.Get(18234)));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Numbers 0 to 6 map to names from the string table, and any other number gives an empty
    /// string.
    /// </summary>
    private static string GetDayOfWeekName(ushort dayOfWeek)
    {
        switch (dayOfWeek)
        {
            case 0:
                return StringTable.Get(18212);
            case 1:
                return StringTable.Get(18209);
            case 2:
                return StringTable.Get(18222);
            case 3:
                return StringTable.Get(18219);
            case 4:
                return StringTable.Get(18216);
            case 5:
                return StringTable.Get(18197);
            case 6:
                return StringTable.Get(18194);
            default:
                return "";
        }
    }

    private static string GetWeekOfMonthName(ushort week)
    {
        switch (week)
        {
            case 1:
                return StringTable.Get(18207);
            case 2:
                return StringTable.Get(18201);
            case 3:
                return StringTable.Get(18178);
            case 4:
                return StringTable.Get(18188);
            case 5:
                return StringTable.Get(18293);
            default:
                return "";
        }
    }

    /// <summary>
    /// Converts a JSON list of related items to target references through the link resolver. The
    /// key is the list ID, entry 18288 and the item ID, or node 16666 of sourceXml when web and
    /// list IDs are both empty. Unresolved entries are dropped. For a saved item, each target gets
    /// a back-reference. Any exception, including a rethrown back-reference failure, discards the
    /// whole list and returns an empty string.
    /// </summary>
    private static string ResolveRelatedItems(SPListItem item, string value, string resolverType, string sourceXml)
    {
        string written = null;
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        string result = string.Empty;
        try
        {
            ILinkResolver linkResolver = LinkResolverFactory.GetLinkResolver(resolverType);
            RelatedItemValueList relatedItemValueList = JsonConvert.DeserializeObject<RelatedItemValueList>(value);
            RelatedItemValueList relatedItemValueList2 = new RelatedItemValueList();
            using (List<RelatedItemsValue>.Enumerator enumerator = relatedItemValueList.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    RelatedItemsValue current = enumerator.Current;
                    string text;
                    if (string.IsNullOrEmpty(current.WebId) && string.IsNullOrEmpty(current.ListId))
                    {
                        if (string.IsNullOrEmpty(sourceXml))
                        {
                            continue;
                        }
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(sourceXml);
                        text = string.Concat(xmlDocument.DocumentElement.SelectSingleNode(StringTable.Get(16666)).InnerText, StringTable.Get(18288), current.ItemId);
                    }
                    else
                    {
                        text = string.Concat(current.ListId, StringTable.Get(18288), current.ItemId);
                    }
                    if (!linkResolver.TryGetMatchingTargetItemUrl(text, ref written))
                    {
                        continue;
                    }
                    RelatedItemsValue relatedItemsValue = new RelatedItemsValue();
                    // The resolved text must split into three parts: web, list and item, all
                    // lowercased. Fewer parts throw IndexOutOfRange and end in the outer catch.
                    string[] array = written.Split(StringSplits.DoubleHash, 3, StringSplitOptions.None);
                    relatedItemsValue.WebId = array[0].ToLower();
                    relatedItemsValue.ListId = array[1].ToLower();
                    relatedItemsValue.ItemId = array[2].ToLower();
                    relatedItemValueList2.Add(relatedItemsValue);
                    if (item.ID != 0)
                    {
                        try
                        {
                            SPListItem sPListItem = GetRelatedTargetItem(item.Web, relatedItemsValue);
                            if (sPListItem != null)
                            {
                                try
                                {
                                    RelatedItemsValue relatedItemsValue2 = CreateRelatedItemValue(item);
                                    AddRelatedItem(sPListItem, relatedItemsValue2);
                                }
                                finally
                                {
                                    // The target item's web was opened through AllWebs in
                                    // GetRelatedTargetItem, so it is released here once the
                                    // back-reference is written.
                                    sPListItem.Web.Dispose();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.Trace, StringTable.Get(26958), StringTable.Get(18301), value, e);
                            throw;
                        }
                    }
                }
            }
            result = JsonConvert.SerializeObject(relatedItemValueList2);
        }
        catch (Exception e2)
        {
            Log.WriteLine(LogLevel.Trace, StringTable.Get(26958), StringTable.Get(18085), value, e2);
        }
        return result;
    }

    /// <summary>
    /// Both IDs must parse as GUIDs, and empty GUIDs return null. The web is opened through
    /// AllWebs, and an item is returned only if its list has the field from entry 21209. The web is
    /// disposed on every null return; on success its disposal is the caller's job.
    /// </summary>
    private static SPListItem GetRelatedTargetItem(SPWeb web, RelatedItemsValue related)
    {
        Guid webId = new Guid(related.WebId);
        if (webId == Guid.Empty)
        {
            return null;
        }
        Guid listId = new Guid(related.ListId);
        if (listId == Guid.Empty)
        {
            return null;
        }
        SPWeb sPWeb = web.Site.AllWebs[webId];
        {
            if (sPWeb == null)
            {
                return null;
            }
            SPList sPList = sPWeb.Lists[listId];
            if (sPList == null)
            {
                sPWeb.Dispose();
                return null;
            }
            if (sPList.Fields.ContainsField(StringTable.Get(21209)))
            {
                return sPList.GetItemById(Convert.ToInt32(related.ItemId));
            }
            sPWeb.Dispose();
            return null;
        }
    }

    /// <summary>
    /// IDs are formatted with entry 18148 and lowercased, so they compare equal to the lowercased
    /// values stored in the related-items list.
    /// </summary>
    private static RelatedItemsValue CreateRelatedItemValue(SPListItem item)
    {
        if (item == null)
        {
            return null;
        }
        return new RelatedItemsValue
        {
            WebId = item.Web.ID.ToString(StringTable.Get(18148)).ToLower(),
            ListId = item.ParentList.ID.ToString(StringTable.Get(18148)).ToLower(),
            ItemId = item.ID.ToString()
        };
    }

    /// <summary>
    /// Appends the reference to the JSON list held in the field from entry 21209, starting a new
    /// list when the field is empty. It saves with SystemUpdate(false), so no new version is
    /// created. No duplicate check is made, so the same reference can be appended more than once.
    /// </summary>
    private static void AddRelatedItem(SPListItem item, RelatedItemsValue related)
    {
        if (item.Fields.GetFieldByInternalName(StringTable.Get(21209)) != null)
        {
            string text = Convert.ToString(item[StringTable.Get(21209)]);
            RelatedItemValueList relatedItemValueList = string.IsNullOrEmpty(text) ? new RelatedItemValueList() : JsonConvert.DeserializeObject<RelatedItemValueList>(text);
            relatedItemValueList.Add(related);
            item[StringTable.Get(21209)] = JsonConvert.SerializeObject(relatedItemValueList);
            item.SystemUpdate(false);
        }
    }

    internal static void FixCalendarRecurrence(SPView view)
    {
        DataUtils.GetIOC<IUtilities>().FixRecurrenceOnCalenderView(view);
    }
}
