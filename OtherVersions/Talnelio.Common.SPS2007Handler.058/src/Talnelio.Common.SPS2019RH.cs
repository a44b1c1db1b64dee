/*
 * Provides static helpers that write source content into a SharePoint farm: opening sites and
 * webs, mostly under elevated privileges, resolving users, groups, lookups and parent or
 * related-item references, saving items through whichever non-public update overload the runtime
 * type exposes, and cleaning names. UrlMappings is shared state read by ResolveMappedUrl, which
 * EnsureSiteUser and FindPrincipal apply before their user lookups. Source identity XML kept in
 * web and item property bags links source IDs to target items, and the lookup, parent-reference
 * and related-item resolvers all scan it. Webs and sites opened here stay open for the caller, who
 * releases them, for example through DisposeWeb. RewriteLinks and RewriteRelatedItems map source
 * links through an ILinkResolver chosen by type name.
 */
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
using CalneNia;
using HandlerConstants = Talnelio.Common.SPS2007Handler.Constants;
using HandlerDataUtils = Talnelio.Common.SPS2007Handler.DataUtils;
using IUtilities = Talnelio.Common.SPS2007Handler.IUtilities;
using RemoteDeployerService = Talnelio.Common.SPS2007Handler.RemoteDeployerService;
using SourceSiteCustomMetaData = Talnelio.Common.SPS2007Handler.SourceSiteCustomMetaData;
using TSPModerationStatusType = Talnelio.Common.SPS2007Handler.TSPModerationStatusType;

internal partial class DeployerHelpers
{
    /// <summary>
    /// DeclaredOnly limits every reflective lookup below to members declared on the object's exact
    /// runtime type, so an overload inherited from a base class is not found. NonPublic lets
    /// non-public members be reached, and InvokeMethod tells InvokeMember to call a method rather
    /// than read a property or field.
    /// </summary>
    private const BindingFlags ReflectionFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;

    /// <summary>
    /// When true, UpdateInternal returns at once and makes no update at all, so the ForceCheckout
    /// branch of UpdateItemWithVersion then saves nothing.
    /// </summary>
    private static bool skipUpdateInternal;

    /// <summary>
    /// Mapping table shared by every caller of ResolveMappedUrl; while it is null, logins pass
    /// through unchanged. Keys are matched with the dictionary's default comparer, which is
    /// case-sensitive.
    /// </summary>
    internal static Dictionary<string, string> UrlMappings;

    /// <summary>
    /// Returns true only when every node selected by the resource XPath under node holds a
    /// hexadecimal number equal to zero. An empty selection also gives true, because the loop never
    /// clears the flag; a null node gives false.
    /// </summary>
    internal static bool HasZeroValuedNodes(XmlNode node)
    {
        if (node == null)
        {
            return false;
        }
        try
        {
            var namespaceManager = new XmlNamespaceManager(new NameTable());
            namespaceManager.AddNamespace(ResourceStrings.GetString(9748), ResourceStrings.GetString(9755));
            XmlNodeList valueNodes = node.SelectNodes(ResourceStrings.GetString(10213), namespaceManager);
            bool result = true;
            foreach (XmlNode valueNode in valueNodes)
            {
                // Each value is read as hexadecimal: "00" is zero and the scan goes on, while "1A"
                // is 26 and stops the loop with false. A non-hex value or one above
                // UInt32.MaxValue throws into the catch, which also gives false.
                if (Convert.ToUInt32(valueNode.InnerXml, 16) != 0)
                {
                    result = false;
                    break;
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
    /// Calls a member by name on target with ReflectionFlags and unwraps TargetInvocationException,
    /// so callers such as UpdateInternal and CheckinFile see the exception the invoked member
    /// raised instead of the reflection wrapper. Overload choice is left to the default binder,
    /// which matches on the runtime types of args.
    /// </summary>
    internal static object InvokeReflected(object target, string methodName, params object[] args)
    {
        try
        {
            return target.GetType().InvokeMember(methodName, ReflectionFlags, null, target, args);
        }
        catch (TargetInvocationException ex)
        {
            throw ex.InnerException;
        }
    }

    /// <summary>
    /// Saves listItem through a non-public method found by name, probing signatures of nine, ten
    /// and eleven parameters in that order and calling the first one present. Each shape starts
    /// with two bools and a Guid followed only by bools; arguments the found shape lacks are
    /// dropped. When none of the three exists, each miss is logged and MissingMethodException is
    /// thrown.
    /// </summary>
    internal static void UpdateInternal(SPListItem listItem, bool bSystem, bool bPreserveItemVersion, Guid newGuidOnAdd, bool bMigration, bool bPublish, bool bNoVersion, bool bCheckOut, bool bCheckin, bool suppressAfterEvents, bool bPreserveItemUIVersion)
    {
        if (skipUpdateInternal)
        {
            return;
        }
        Type boolType = typeof(bool);
        // Nine parameters: bSystem, bPreserveItemVersion, newGuidOnAdd, then six bools ending with
        // suppressAfterEvents; bPreserveItemUIVersion is not passed in this shape.
        Type[] typeArgs = new Type[] { boolType, boolType, typeof(Guid), boolType, boolType, boolType, boolType, boolType, boolType };
        if (listItem.GetType().GetMethod(ResourceStrings.GetString(10196), ReflectionFlags, null, typeArgs, null) != null)
        {
            InvokeReflected(listItem, ResourceStrings.GetString(10196), bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents);
            return;
        }

        // Logged at Verbose only; the search simply moves on to the next shape.
        Log.WriteLine(LogLevel.Verbose, ResourceStrings.GetString(10183), ResourceStrings.GetString(10169));

        // Ten parameters: the same list with bPreserveItemUIVersion added at the end.
        typeArgs = new Type[] { boolType, boolType, typeof(Guid), boolType, boolType, boolType, boolType, boolType, boolType, boolType };
        if (listItem.GetType().GetMethod(ResourceStrings.GetString(10196), ReflectionFlags, null, typeArgs, null) != null)
        {
            InvokeReflected(listItem, ResourceStrings.GetString(10196), bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents, bPreserveItemUIVersion);
            return;
        }

        Log.WriteLine(LogLevel.Verbose, ResourceStrings.GetString(10183), ResourceStrings.GetString(9994));

        // Eleven parameters: the ten above plus one more bool, for which this code always supplies
        // false.
        typeArgs = new Type[] { boolType, boolType, typeof(Guid), boolType, boolType, boolType, boolType, boolType, boolType, boolType, boolType };
        if (listItem.GetType().GetMethod(ResourceStrings.GetString(10196), ReflectionFlags, null, typeArgs, null) != null)
        {
            InvokeReflected(listItem, ResourceStrings.GetString(10196), bSystem, bPreserveItemVersion, newGuidOnAdd, bMigration, bPublish, bNoVersion, bCheckOut, bCheckin, suppressAfterEvents, bPreserveItemUIVersion, false);
            return;
        }

        Log.WriteLine(LogLevel.Verbose, ResourceStrings.GetString(10183), ResourceStrings.GetString(8259));
        // Reached only when all three signature probes returned null; the exception message is the
        // method name that was searched for.
        throw new MissingMethodException(ResourceStrings.GetString(10196));
    }

    /// <summary>
    /// Calls a check-in member by name on file with four arguments, including the principal who
    /// holds the checkout. The member is resolved reflectively, so if it is missing, InvokeMember
    /// throws MissingMethodException.
    /// </summary>
    internal static void CheckinFile(SPFile file, string comment, SPCheckinType checkinType, bool includeDependents, SPPrincipal checkedOutBy)
    {
        InvokeReflected(file, ResourceStrings.GetString(8675), comment, checkinType, includeDependents, checkedOutBy);
    }

    /// <summary>
    /// Returns the site-user ID for loginName. Any failure, including a login that is not a site
    /// user, is logged with the web URL and rethrown as FaultException&lt;ExceptionDetail&gt;
    /// carrying the original message, a form that a WCF caller receives as a typed fault.
    /// </summary>
    internal static int GetUserId(SPWeb web, string loginName)
    {
        try
        {
            return web.SiteUsers[loginName].ID;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(8683), new object[] { loginName, web.Url, ex });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
        }
    }

    /// <summary>
    /// Only SPDocumentLibrary exposes CheckedOutFiles, so for any other list this is false. The
    /// scan is linear and stops at the first entry whose item ID matches.
    /// </summary>
    internal static bool HasCheckedOutItem(SPList list, int itemId)
    {
        if (list is SPDocumentLibrary)
        {
            foreach (SPCheckedOutFile file in (list as SPDocumentLibrary).CheckedOutFiles)
            {
                if (file.ListItemId == itemId)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Gets an item that may be checked out to another user. In a document library, when a
    /// checked-out entry matches itemId and the current user holds it, the item is read through
    /// list; otherwise a new SPSite is opened with the holder's user token and the item is read
    /// there. With no matching entry a plain GetItemById is used. Any other list type throws
    /// FormattedException naming the list URL.
    /// </summary>
    internal static SPListItem GetCheckedOutItem(SPList list, int itemId)
    {
        SPFolder rootFolder = list.RootFolder;
        // The URL is only used for logging and the error message; without a root folder it is
        // assembled from the parent web URL, a resource separator and the list title.
        string listUrl = rootFolder == null ? list.ParentWebUrl + ResourceStrings.GetString(8628) + list.Title : list.RootFolder.ServerRelativeUrl;
        LogHelper.LogInfo(ResourceStrings.GetString(8634), new object[] { itemId, listUrl });
        if (list is SPDocumentLibrary)
        {
            foreach (SPCheckedOutFile file in (list as SPDocumentLibrary).CheckedOutFiles)
            {
                if (file.ListItemId != itemId)
                {
                    continue;
                }
                if (list.ParentWeb.CurrentUser == file.CheckedOutBy)
                {
                    return list.GetItemById(itemId);
                }
                // The site and web stay open with the item returned from them.
                SPSite site = new SPSite(list.ParentWeb.Site.ID, file.CheckedOutBy.UserToken);
                // The holder's token gives the returned item that user's context, and list and web
                // are found again by ID because list itself belongs to the current user's context.
                return site.OpenWeb(list.ParentWeb.ID).Lists[list.ID].GetItemById(itemId);
            }
            // No checked-out entry matched, so the item is read normally; GetItemById throws if
            // the ID does not exist.
            return list.GetItemById(itemId);
        }
        throw new FormattedException(ResourceStrings.GetString(8570), new object[] { listUrl });
    }

    /// <summary>
    /// Reads an item under RunWithElevatedPrivileges. For document libraries a failed or null read
    /// is logged and retried through GetCheckedOutItem, which can open the item as its checkout
    /// holder; other lists get one plain read. Any exception that escapes the delegate is logged
    /// with the best location available and rethrown unchanged.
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
                            // A null result is turned into an exception so the catch below takes
                            // the same checked-out fallback as a thrown lookup failure.
                            throw new NullReferenceException(ResourceStrings.GetString(2724));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(ResourceStrings.GetString(2735), new object[] { itemId, list.ID, ex });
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
            // Location for the log entry only: root folder URL, else the default view URL, else
            // the list ID as text.
            string listLocation;
            if (list.RootFolder != null)
            {
                listLocation = list.RootFolder.Url;
            }
            else
            {
                listLocation = list.DefaultViewUrl ?? list.ID.ToString();
            }
            LogHelper.LogInfo(ResourceStrings.GetString(8499), new object[] { itemId, listLocation, ex });
            throw;
        }
    }

    /// <summary>
    /// Turns a lookup-style user value into an SPUser. A null, non-string or empty value throws
    /// SPException, and a value equal to a resource string, ignoring case, returns null. Otherwise
    /// the text before the first ';' is the numeric ID: "12;#Name" gives GetByID(12). A ';' at
    /// position 0 or none at all throws SPException, and a non-numeric prefix makes int.Parse throw
    /// FormatException.
    /// </summary>
    internal static SPUser ResolveUserFromLookup(SPWeb web, object value)
    {
        string login = value as string;
        if (string.IsNullOrEmpty(login))
        {
            throw new SPException(ResourceStrings.GetString(8455));
        }
        if (login.Equals(ResourceStrings.GetString(8942), StringComparison.InvariantCultureIgnoreCase))
        {
            return null;
        }
        int index = login.IndexOf(';');
        if (index <= 0)
        {
            throw new SPException(string.Format(ResourceStrings.GetString(8914), login));
        }
        int id = int.Parse(login.Substring(0, index));
        return web.SiteUsers.GetByID(id);
    }

    /// <summary>
    /// Returns the site user for login after passing it through ResolveMappedUrl. An existing site
    /// user is returned directly; the indexer's failure for an unknown login is swallowed so the
    /// code falls through to EnsureUser. Null or empty login returns null, and a user that still
    /// cannot be read back is logged and raises NullReferenceException.
    /// </summary>
    internal static SPUser EnsureSiteUser(SPWeb web, string login)
    {
        if (string.IsNullOrEmpty(login))
        {
            return null;
        }
        login = ResolveMappedUrl(login);
        try
        {
            SPUser existingUser = web.SiteUsers[login];
            if (existingUser != null)
            {
                return existingUser;
            }
        }
        catch (Exception)
        {
        }
        // EnsureUser adds the login to the site's users when it is not there yet, so this call can
        // change the target site.
        SPUser user = web.EnsureUser(login);
        // Reading back by user.LoginName rather than login picks up the name EnsureUser resolved,
        // which need not match the text passed in.
        user = web.SiteUsers[user.LoginName];
        if (user == null)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(8865), new object[] { login, web.Url });
            throw new NullReferenceException(ResourceStrings.GetString(8837));
        }
        return user;
    }

    /// <summary>
    /// Rewrites a value split by StringSplits.BackSlash into exactly two parts when its first part
    /// is a key of UrlMappings. If that part is not a key but starts with a resource prefix, the
    /// text after its first '|' is tried instead; with no '|' IndexOf gives -1, so the whole part
    /// is tried again. Other part counts and unmapped values are logged and returned unchanged; a
    /// null UrlMappings skips everything without logging.
    /// </summary>
    public static string ResolveMappedUrl(string value)
    {
        if (UrlMappings == null)
        {
            return value;
        }
        string mappedValue;
        string[] parts = value.Split(StringSplits.BackSlash);
        if (parts.Length == 2)
        {
            if (UrlMappings.TryGetValue(parts[0], out mappedValue))
            {
                return FormatMappedUrl(parts[0], mappedValue, parts[1]);
            }
            if (parts[0].StartsWith(ResourceStrings.GetString(8844)))
            {
                string key = parts[0].Substring(parts[0].IndexOf('|') + 1);
                if (UrlMappings.TryGetValue(key, out mappedValue))
                {
                    return FormatMappedUrl(parts[0], mappedValue, parts[1]);
                }
            }
        }
        LogHelper.LogInfo(ResourceStrings.GetString(8817), new object[] { value });
        return value;
    }

    /// <summary>
    /// Builds the mapped result from the mapped value and the untouched remainder; key is used only
    /// in the log. A value whose first part maps to M and whose second part is r becomes the
    /// resource format string applied to M and r, so the layout comes entirely from that string.
    /// </summary>
    private static string FormatMappedUrl(string key, string mappedValue, string remainder)
    {
        LogHelper.LogInfo(ResourceStrings.GetString(8761), new object[] { key, mappedValue });
        return string.Format(ResourceStrings.GetString(12114), mappedValue, remainder);
    }

    /// <summary>
    /// Same order as EnsureSiteUser with a site-group check in between: mapped login, then an
    /// existing site user, then a site group of that name, and only then EnsureUser. A name
    /// matching both a user and a group returns the user, because users are checked first; null or
    /// empty login returns null.
    /// </summary>
    internal static SPPrincipal FindPrincipal(SPWeb web, string login)
    {
        if (string.IsNullOrEmpty(login))
        {
            return null;
        }
        login = ResolveMappedUrl(login);
        try
        {
            SPUser existingUser = web.SiteUsers[login];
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
            SPGroup group = web.SiteGroups[login];
            if (group != null)
            {
                return group;
            }
        }
        catch (Exception)
        {
        }
        SPUser user = web.EnsureUser(login);
        user = web.SiteUsers[user.LoginName];
        if (user == null)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(8865), new object[] { login, web.Url });
            throw new NullReferenceException(ResourceStrings.GetString(8837));
        }
        return user;
    }

    /// <summary>
    /// Cancels the list's default content approval workflow on item. Nothing happens when the list
    /// has none (empty ID) or when the current user lacks the combined EditListItems and
    /// ApproveItems permissions; the cancel itself runs elevated.
    /// </summary>
    internal static void EnsureListItemAccess(SPListItem item)
    {
        SPList parentList = item.ParentList;
        if (parentList.DefaultContentApprovalWorkflowId == Guid.Empty)
        {
            return;
        }
        if (item.DoesUserHavePermissions(SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems))
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                foreach (SPWorkflow workflow in item.Workflows)
                {
                    // Instances are matched by association ID, so only instances started from the
                    // default approval association are cancelled and other workflows keep running.
                    if (workflow.ParentAssociation.Id != parentList.DefaultContentApprovalWorkflowId)
                    {
                        continue;
                    }
                    SPWorkflowManager.CancelWorkflow(workflow);
                    LogHelper.LogInfo(ResourceStrings.GetString(2403), new object[] { workflow.WebId, item.Title, item.Url });
                }
            });
        }
    }

    /// <summary>
    /// Collects lower-cased internal names of multi-value fields: user fields, lookup fields, and
    /// fields whose type display name equals a resource string. The third test casts to
    /// SPFieldLookup, so it relies on such fields being lookups; the continue statements add each
    /// field at most once.
    /// </summary>
    internal static List<string> GetRelevantFieldNames(SPList list)
    {
        SPFieldCollection fields = list.Fields;
        var names = new List<string>();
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
            if (field.TypeDisplayName == ResourceStrings.GetString(9202) && ((SPFieldLookup)field).AllowMultipleValues)
            {
                names.Add(field.InternalName.ToLower());
            }
        }
        return names;
    }

    /// <summary>
    /// Returns the server-relative path of an absolute URL. It finds a resource marker, then the
    /// first '/' searched from two characters past the marker's start; the path runs from there to
    /// the end with one trailing '/' removed, so "/sites/a/" becomes "/sites/a" while "/" stays
    /// "/". No '/' after the marker returns a resource string; a missing marker, or one starting
    /// two characters before the end, throws ArgumentException.
    /// </summary>
    internal static string ExtractSitePath(string url)
    {
        int index = url.IndexOf(ResourceStrings.GetString(9187));
        if (index < 0 || index == url.Length - 2)
        {
            throw new ArgumentException();
        }
        int pathStart = url.IndexOf('/', index + 2);
        if (pathStart < 0)
        {
            return ResourceStrings.GetString(8628);
        }
        string path = url.Substring(pathStart);
        if (path.Length > 1 && path[path.Length - 1] == '/')
        {
            return path.Substring(0, path.Length - 1);
        }
        return path;
    }

    /// <summary>
    /// Opens the web at url with no user token, so it runs with the elevated identity; the caller
    /// owns the returned web and its site.
    /// </summary>
    internal static SPWeb OpenWebByUrl(string url)
    {
        return OpenWebAsUser(url, null);
    }

    /// <summary>
    /// Opens the web addressed by url inside RunWithElevatedPrivileges, as user when that user has
    /// a token. The web is located by the path ExtractSitePath takes from the URL-decoded address;
    /// if it does not exist, the parameterless OpenWeb of the same site is tried, and if that also
    /// does not exist an SPException names the URL. The SPSite is not disposed here, so the caller
    /// must dispose web and web.Site, as DisposeWeb does.
    /// </summary>
    internal static SPWeb OpenWebAsUser(string url, SPUser user)
    {
        SPWeb web = null;
        SPSecurity.RunWithElevatedPrivileges(delegate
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
            // AllowUnsafeUpdates is set on the site here and on the web below so writes made
            // through these objects outside a form post are accepted.
            site.AllowUnsafeUpdates = true;
            // Decoding first turns %20 and other escapes back into characters before the path is
            // cut out and passed to OpenWeb; ExtractSitePath throws ArgumentException if the URL
            // lacks its marker.
            web = site.OpenWeb(ExtractSitePath(HttpUtility.UrlDecode(url)));
            if (web == null)
            {
                throw new NullReferenceException(string.Format(ResourceStrings.GetString(12612), url));
            }
            // OpenWeb returns an object even for a path with no web, so existence is tested
            // through Exists rather than by null.
            if (!web.Exists)
            {
                web = site.OpenWeb();
            }
            if (web == null)
            {
                throw new NullReferenceException(string.Format(ResourceStrings.GetString(12612), url));
            }
            if (!web.Exists)
            {
                throw new SPException(string.Format(ResourceStrings.GetString(2382), url));
            }
            web.AllowUnsafeUpdates = true;
        });
        return web;
    }

    /// <summary>
    /// Opens a web by its ID inside an elevated site that the caller must dispose. If the ID is
    /// missing, it falls back to the root web.
    /// </summary>
    internal static SPWeb OpenWebById(string siteUrl, Guid webId)
    {
        SPWeb web = null;
        SPSecurity.RunWithElevatedPrivileges(delegate
        {
            // The site is created inside the elevated delegate and not disposed here, so the
            // caller must dispose web.Site along with the web, as DisposeWeb does.
            SPSite site = new SPSite(siteUrl) { AllowUnsafeUpdates = true };
            {
                web = site.OpenWeb(webId);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(ResourceStrings.GetString(12612), siteUrl));
                }
                // A web ID absent from the site yields a web whose Exists is false rather than
                // null, which is what triggers the fallback.
                if (!web.Exists)
                {
                    web = site.OpenWeb();
                }
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(ResourceStrings.GetString(12612), siteUrl));
                }
                if (!web.Exists)
                {
                    // The message carries both the site URL and the requested web ID.
                    throw new SPException(string.Format(ResourceStrings.GetString(2350), siteUrl, webId));
                }
                web.AllowUnsafeUpdates = true;
            }
        });
        return web;
    }

    /// <summary>
    /// Opens the site collection at siteUrl with no user token, so inside the elevated delegate it
    /// carries the elevated identity.
    /// </summary>
    internal static SPSite OpenSite(string siteUrl)
    {
        return OpenSiteAsUser(siteUrl, null);
    }

    /// <summary>
    /// Creates an SPSite under RunWithElevatedPrivileges, with user's token when it has one. Only
    /// construction happens here: AllowUnsafeUpdates is not set and the site is not disposed, so
    /// the caller owns it.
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
    /// Returns the administration object for url. With strict set, the URL is first checked with
    /// SPSite.Exists and a missing site collection throws SPException with a SharePoint-localized
    /// message; a relative or malformed url then makes new Uri throw UriFormatException. Without
    /// strict, only the SPSiteAdministration constructor checks the URL.
    /// </summary>
    internal static SPSiteAdministration GetSiteAdministration(string url, bool strict)
    {
        if (strict && !SPSite.Exists(new Uri(url)))
        {
            throw new SPException(SPResource.GetString(ResourceStrings.GetString(9190), new object[] { url }));
        }
        return new SPSiteAdministration(url);
    }

    /// <summary>
    /// Releases a web opened by OpenWebByUrl, OpenWebAsUser or OpenWebById together with the SPSite
    /// those methods leave open. Every error, including one while disposing, is swallowed, so the
    /// call does not throw; a null web does nothing.
    /// </summary>
    internal static void DisposeWeb(SPWeb web)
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
    /// Replaces placeholder tokens in value from the item outwards: list and web tokens first
    /// through ResolveListTokens, then an item-ID token. An unsaved item (ID 0) keeps its ID token,
    /// and a null item leaves value untouched, list and web tokens included.
    /// </summary>
    internal static string ResolveItemTokens(string value, SPListItem item)
    {
        if (item == null)
        {
            return value;
        }
        value = ResolveListTokens(value, item.ParentList);
        if (item.ID != 0)
        {
            value = value.Replace(ResourceStrings.GetString(9170), item.ID.ToString());
        }
        return value;
    }

    /// <summary>
    /// Resolves web tokens through ResolveWebTokens, then replaces a list token with the absolute
    /// URL of the list's root folder, built by MakeFullUrl from its server-relative URL. A null
    /// list returns value unchanged.
    /// </summary>
    internal static string ResolveListTokens(string value, SPList list)
    {
        if (list == null)
        {
            return value;
        }
        value = ResolveWebTokens(value, list.ParentWeb);
        value = value.Replace(ResourceStrings.GetString(9177), list.ParentWeb.Site.MakeFullUrl(list.RootFolder.ServerRelativeUrl));
        return value;
    }

    /// <summary>
    /// Replaces a web token with web.Url; string.Replace matches it ordinally and case-sensitively.
    /// </summary>
    internal static string ResolveWebTokens(string value, SPWeb web)
    {
        if (web == null)
        {
            return value;
        }
        return value.Replace(ResourceStrings.GetString(9157), web.Url);
    }

    /// <summary>
    /// Wraps value between two resource strings only when the web's property bag holds source XML
    /// whose source info store type equals a resource string, ignoring case, and the farm build's
    /// major version is 14. An absent or empty property, any other store type or any other version
    /// returns value unchanged.
    /// </summary>
    internal static string AppendVersionSuffix(string value, SPListItem item)
    {
        SPWeb web = item.ParentList.ParentWeb;
        string sourceXml = string.Empty;
        if (web.Properties.ContainsKey(ResourceStrings.GetString(9137)))
        {
            sourceXml = web.Properties[ResourceStrings.GetString(9137)];
        }
        if (string.IsNullOrEmpty(sourceXml) || string.Compare(GetSourceInfoStoreType(sourceXml), ResourceStrings.GetString(9112), StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return value;
        }
        // BuildVersion can be null, and then value is returned unchanged.
        Version buildVersion = SPFarm.Local.BuildVersion;
        if (buildVersion != null && buildVersion.Major == 14)
        {
            var builder = new StringBuilder();
            builder.Append(ResourceStrings.GetString(9088));
            builder.Append(value);
            builder.Append(ResourceStrings.GetString(9040));
            return builder.ToString();
        }
        return value;
    }

    /// <summary>
    /// Each call creates a new role definition named from a resource prefix and a fresh GUID, with
    /// every base permission, binds it to user through a new role assignment and saves the web. The
    /// add, the assignment and Update run elevated; the returned definition is the one just added.
    /// </summary>
    internal static SPRoleDefinition GetOrCreateRoleDefinition(SPWeb web, SPUser user)
    {
        LogHelper.LogInfo(ResourceStrings.GetString(9051), new object[] { user.ToString(), web.Url });
        var roleDefinition = new SPRoleDefinition();
        // The GUID makes each new definition's name distinct, so repeated calls do not clash on
        // name.
        roleDefinition.Name = ResourceStrings.GetString(9002) + Guid.NewGuid().ToString();
        roleDefinition.Description = ResourceStrings.GetString(8983);
        roleDefinition.BasePermissions = SPBasePermissions.FullMask;
        SPSecurity.RunWithElevatedPrivileges(delegate
        {
            web.RoleDefinitions.Add(roleDefinition);
            var roleAssignment = new SPRoleAssignment(user);
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
            web.RoleAssignments.Add(roleAssignment);
            web.Update();
            LogHelper.LogInfo(ResourceStrings.GetString(2810), new object[] { roleDefinition.Name });
        });
        return roleDefinition;
    }

    /// <summary>
    /// Maps a source lookup value to the target. A value without the resource separator, or one
    /// LookupDeployerSplitter does not split into exactly two non-empty parts, is returned
    /// unchanged. Otherwise the first part is a source item ID looked up in list listId through
    /// FindItemInList: if the matching target item has ID 42, the result is 42, the separator and
    /// the original lookup text. No match returns an empty string rather than the input.
    /// </summary>
    internal static string ResolveLookupValue(SPWeb web, string listId, string value)
    {
        if (!value.Contains(ResourceStrings.GetString(13967)))
        {
            return value;
        }
        string[] parts = value.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            return value;
        }
        string sourceId = parts[0];
        string lookupText = parts[1];
        SPListItem item = FindItemInList(web, listId, sourceId);
        if (item != null)
        {
            return string.Concat(item.ID, ResourceStrings.GetString(13967), lookupText);
        }
        return string.Empty;
    }

    /// <summary>
    /// Same mapping as ResolveLookupValue but with the target list already known, so
    /// FindItemBySourceId is called directly and no list GUID has to be parsed; web is not used.
    /// </summary>
    internal static string ResolveLookupValueForList(SPWeb web, SPList list, string value)
    {
        if (!value.Contains(ResourceStrings.GetString(13967)))
        {
            return value;
        }
        string[] parts = value.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            return value;
        }
        string sourceId = parts[0];
        SPListItem item = FindItemBySourceId(list, sourceId);
        string lookupText = parts[1];
        if (item != null)
        {
            return string.Concat(item.ID, ResourceStrings.GetString(13967), lookupText);
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds a lookup value pointing at item itself. It needs a saved item (ID above 0) and a
    /// lookup field whose LookupList is a resource string, ignoring case, or the GUID of item's own
    /// list. The value split by LookupSplitter must give at least two parts with the first equal,
    /// ignoring case, to a resource string; item 7 then gives 7, the separator and the second part.
    /// A failed check returns false with an empty result.
    /// </summary>
    private static bool TryBuildSelfLookupValue(SPListItem item, SPFieldLookup field, string value, out string result)
    {
        result = string.Empty;
        if (item.ID <= 0)
        {
            return false;
        }
        if (string.Compare(field.LookupList, ResourceStrings.GetString(6417), true) != 0)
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
        if (string.Compare(parts[0], ResourceStrings.GetString(6426), true) != 0)
        {
            return false;
        }
        result = string.Concat(item.ID, ResourceStrings.GetString(13967), parts[1]);
        return true;
    }

    /// <summary>
    /// Turns a value split by StringSplits.Pipe into exactly two parts into a taxonomy lookup
    /// string; the second part must be a GUID term ID, or the Guid constructor throws
    /// FormatException. The result is the WSS ID IUtilities reports for that term on item, the
    /// separator, then the whole original value rather than one part of it. Any other part count
    /// returns an empty string.
    /// </summary>
    private static string BuildTermLookupValue(SPListItem item, string value)
    {
        string[] parts = value.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            return string.Empty;
        }
        Guid termId = new Guid(parts[1]);
        return string.Concat(HandlerDataUtils.GetIOC<IUtilities>().GetWssIdByTermId(item, termId), ResourceStrings.GetString(13967), value);
    }

    /// <summary>
    /// Returns the stored source generator for one list as listId, a resource separator and its
    /// XML, or an empty string when the web's property bag has no generator collection or the
    /// collection lacks that list GUID. The collection is deserialized from the property on every
    /// call. A listId that is not a GUID, or any failure reading the property, is logged with the
    /// web URL and rethrown.
    /// </summary>
    public static string GetSourceXmlGenerator(SPWeb web, string listId)
    {
        try
        {
            LogHelper.LogInfo(ResourceStrings.GetString(6424), new object[] { web.Url, listId });
            LogHelper.LogInfo(ResourceStrings.GetString(6850), new object[] { web.Url, web.Properties.Count });
            if (!web.Properties.ContainsKey(ResourceStrings.GetString(7356)))
            {
                return string.Empty;
            }
            SourceXmlGeneratorCollection generators = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[ResourceStrings.GetString(7356)]);
            Guid listGuid = new Guid(listId);
            SourceXmlGenerator generator;
            if (generators.TryGetValue(listGuid, out generator))
            {
                return listId + ResourceStrings.GetString(6768) + Utils.SerializeToXml(generator);
            }
            return string.Empty;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(6774), new object[] { web.Url, ex });
            throw;
        }
    }

    public static SPS2003BaseListSourceXmlGenerator GetListSourceXmlGenerator(SPWeb web, SPList list)
    {
        string generatorXml = GetSourceXmlGenerator(web, list.ID.ToString());
        if (string.IsNullOrEmpty(generatorXml))
        {
            return null;
        }
        // The serialized XML starts after the first '#'; with none, IndexOf gives -1 and the whole
        // string is parsed.
        generatorXml = generatorXml.Substring(generatorXml.IndexOf('#') + 1);
        return Utils.DeserializeFromXml<SPS2003BaseListSourceXmlGenerator>(generatorXml);
    }

    /// <summary>
    /// Returns the text of one resource-named node in the list's stored generator XML, or an empty
    /// string when there is no generator or no such node. Malformed XML makes LoadXml throw
    /// XmlException, which is not caught here; IsExcludedPath calls this for an empty path.
    /// </summary>
    private static string ReadListSourceText(SPWeb web, SPList list)
    {
        string generatorXml = GetSourceXmlGenerator(web, list.ID.ToString());
        if (!string.IsNullOrEmpty(generatorXml))
        {
            generatorXml = generatorXml.Substring(generatorXml.IndexOf('#') + 1);
        }
        if (string.IsNullOrEmpty(generatorXml))
        {
            return string.Empty;
        }
        // A null XmlResolver keeps LoadXml from fetching any external DTD or entity the text
        // refers to.
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(generatorXml);
        XmlNode node = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(6732));
        if (node == null)
        {
            return string.Empty;
        }
        return node.InnerText;
    }

    /// <summary>
    /// Returns the inner text of a resource-named node under the root element, or an empty string
    /// for null or empty input or a missing node; malformed XML throws XmlException.
    /// </summary>
    public static string ReadXmlText(string xml)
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
        XmlNode node = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(6732));
        if (node == null)
        {
            return string.Empty;
        }
        return node.InnerText;
    }

    /// <summary>
    /// Same as ReadXmlText, but reads a different resource-named node.
    /// </summary>
    public static string ReadXmlAltText(string xml)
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
        XmlNode node = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(6688));
        if (node == null)
        {
            return string.Empty;
        }
        return node.InnerText;
    }

    /// <summary>
    /// Finds the item in the list with GUID listId whose stored source ID equals sourceId. A null
    /// list gives null, and a bad GUID or any other failure is logged and also gives null.
    /// </summary>
    private static SPListItem FindItemInList(SPWeb web, string listId, string sourceId)
    {
        SPListItem item;
        try
        {
            SPList list = web.Lists[new Guid(listId)];
            if (list == null)
            {
                LogHelper.LogInfo(ResourceStrings.GetString(6692), new object[0]);
                item = null;
            }
            else
            {
                item = FindItemBySourceId(list, sourceId);
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(6664), new object[] { ex });
            item = null;
        }
        return item;
    }

    /// <summary>
    /// Linear scan for the first item whose property bag holds source XML with an ID node equal to
    /// sourceId, ignoring case. Items lacking the property or the ID node are skipped; discussion
    /// boards are read through an SPQuery built from resource strings instead of Items. Any
    /// exception, such as malformed XML on one item, ends the whole scan with null even if a later
    /// item would match.
    /// </summary>
    private static SPListItem FindItemBySourceId(SPList list, string sourceId)
    {
        try
        {
            SPListItemCollection items;
            if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
            {
                SPQuery query = new SPQuery();
                // The resource attributes are appended to whatever ViewAttributes the new query
                // already has.
                query.ViewAttributes = query.ViewAttributes + ResourceStrings.GetString(7148);
                query.Query = ResourceStrings.GetString(7110);
                items = list.GetItems(query);
            }
            else
            {
                items = list.Items;
            }
            LogHelper.LogInfo(ResourceStrings.GetString(7084), new object[] { list.Items.Count });
            foreach (SPListItem item in items)
            {
                if (!item.Properties.ContainsKey(ResourceStrings.GetString(7356)))
                {
                    continue;
                }
                object sourceXml = item.Properties[ResourceStrings.GetString(7356)];
                LogHelper.LogInfo(ResourceStrings.GetString(7039), new object[] { item.Url, sourceXml });
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.LoadXml(sourceXml.ToString());
                XmlNode idNode = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(7029));
                if (idNode == null)
                {
                    LogHelper.LogInfo(ResourceStrings.GetString(5374), new object[] { item.Url });
                    continue;
                }
                string itemSourceId = idNode.InnerText;
                // Compared ignoring case; the first item that matches is returned and the rest are
                // not read.
                if (string.Compare(sourceId, itemSourceId, true) != 0)
                {
                    continue;
                }
                LogHelper.LogInfo(ResourceStrings.GetString(6945), new object[] { item.Url });
                return item;
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(6664), new object[] { ex });
            return null;
        }
        return null;
    }

    /// <summary>
    /// Saves item with the default rule of UpdateItemWithVersion, so published or non-draft items
    /// of versioned lists are saved without a new version.
    /// </summary>
    internal static void ApplyItemUpdate(SPListItem item)
    {
        UpdateItemWithVersion(item, false);
    }

    /// <summary>
    /// Chooses how to save item. For a versioned list that is not a document library, unless
    /// forceVersionUpdate is set, a published item or a draft whose moderation status is not Draft
    /// is saved with SystemUpdate(false), which adds no version. Otherwise lists that force
    /// checkout go through UpdateInternal, and every remaining case calls UpdateOverwriteVersion
    /// inside an EventFiringGuard scope.
    /// </summary>
    internal static void UpdateItemWithVersion(SPListItem item, bool forceVersionUpdate)
    {
        bool useSystemUpdate = false;
        if (item.ParentList.BaseType != SPBaseType.DocumentLibrary && item.ParentList.EnableVersioning && !forceVersionUpdate)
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
                    // Without ModerationInformation the status is read from a resource-named field
                    // as text and compared with the numeric Draft value, so a stored "3" keeps the
                    // normal save path.
                    string moderationStatus = item[ResourceStrings.GetString(5309)].ToString();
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
            // Flags in order: not system, preserve item version, no new GUID, migration on, no
            // publish, no version, no check-out, no check-in, after-events not suppressed, item UI
            // version not preserved.
            UpdateInternal(item, false, true, Guid.Empty, true, false, true, false, false, false, false);
            return;
        }
        // The guard is disposed when the using block ends, right after the overwrite save.
        using (new EventFiringGuard())
        {
            item.UpdateOverwriteVersion();
        }
    }

    /// <summary>
    /// Items without a file give false. On a moderated list an Approved status gives true;
    /// otherwise only lists with minor versions can give true, and then only when the file's level
    /// is Published.
    /// </summary>
    internal static bool IsPublishPending(SPListItem item)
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
        if (!list.EnableMinorVersions)
        {
            return false;
        }
        return item.File.Level == SPFileLevel.Published;
    }

    /// <summary>
    /// Pulls an optional user and date out of values. The user entry may be an SPUser, a login
    /// resolved through EnsureSiteUser, or a site-user ID; failures in the last two are logged and
    /// leave user null, as does any other type. The date entry may be a DateTime or a string parsed
    /// with the web's language culture; text that does not parse throws FormatException, and other
    /// types leave date null.
    /// </summary>
    internal static void ExtractUserAndDate(SPWeb web, Dictionary<string, object> values, out SPUser user, out DateTime? date)
    {
        user = null;
        object userValue;
        if (values.TryGetValue(ResourceStrings.GetString(7432), out userValue))
        {
            if (userValue is SPUser)
            {
                user = userValue as SPUser;
            }
            else if (userValue is string)
            {
                string login = userValue as string;
                try
                {
                    user = EnsureSiteUser(web, login);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(ResourceStrings.GetString(5267), new object[] { userValue, web.Url, ex });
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
                    LogHelper.LogInfo(ResourceStrings.GetString(5204), new object[] { userValue, web.Url, ex });
                }
            }
        }
        date = null;
        object dateValue;
        if (!values.TryGetValue(ResourceStrings.GetString(7903), out dateValue))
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
            // The culture comes from web.Language as an LCID with user overrides allowed, so the
            // same text can give different dates on webs with different languages.
            date = DateTime.Parse(dateValue as string, new CultureInfo((int)web.Language, true));
        }
    }

    /// <summary>
    /// Reports whether item's current version counts as published. On a moderated list any status
    /// except Draft counts, and missing ModerationInformation gives false. On an unmoderated list
    /// it needs minor versions and a file whose level is not Draft, so lists without minor versions
    /// or items without files give false.
    /// </summary>
    internal static bool IsVersionPublished(SPListItem item)
    {
        SPList list = item.ParentList;
        if (list.EnableModeration)
        {
            if (item.ModerationInformation == null)
            {
                return false;
            }
            return item.ModerationInformation.Status != SPModerationStatusType.Draft;
        }
        if (!list.EnableMinorVersions)
        {
            return false;
        }
        if (item.File == null)
        {
            return false;
        }
        return item.File.Level != SPFileLevel.Draft;
    }

    /// <summary>
    /// Reads a resource-named boolean field, but only for Events lists; every other template gives
    /// false without reading anything. T must be SPListItem or SPListItemVersion, other types give
    /// false. A missing or null value throws inside the try and is logged with the item ID and URL
    /// gathered so far; the result is then false.
    /// </summary>
    internal static bool ReadItemFlag<T>(SPListTemplateType templateType, T item)
    {
        bool flag = false;
        string itemUrl = string.Empty;
        int itemId = -1;
        if (templateType == SPListTemplateType.Events)
        {
            try
            {
                if (typeof(T) == typeof(SPListItem))
                {
                    SPListItem listItem = item as SPListItem;
                    itemId = listItem.ID;
                    itemUrl = listItem.Url;
                    // TryParse leaves flag false for any text other than a boolean word, so a
                    // malformed value reads as false without an error.
                    bool.TryParse(listItem[ResourceStrings.GetString(7890)].ToString(), out flag);
                }
                else if (typeof(T) == typeof(SPListItemVersion))
                {
                    SPListItemVersion version = item as SPListItemVersion;
                    itemId = version.ListItem.ID;
                    itemUrl = version.Url;
                    bool.TryParse(version[ResourceStrings.GetString(7890)].ToString(), out flag);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(ResourceStrings.GetString(5163), new object[] { itemId, itemUrl, ex });
            }
        }
        return flag;
    }

    /// <summary>
    /// Collects every field value of item except page separators into a per-field dictionary and
    /// passes it to BuildFieldValueDictionary with the Events flag from ReadItemFlag for both flag
    /// arguments. Taxonomy-style lookups take values from IUtilities when it returns one; plain
    /// lookups whose text contains the separator and whose target field is a date go through
    /// TryConvertDateLookupValue. A field whose value cannot be read is logged and left out.
    /// </summary>
    internal static Dictionary<string, object> GetItemFieldValues(SPListItem item)
    {
        bool isEventItem = ReadItemFlag<SPListItem>(item.ParentList.BaseTemplate, item);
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
                if (field.Type == SPFieldType.Lookup)
                {
                    // Four tests mark a taxonomy-style lookup: two on the type name, ignoring
                    // case, and two on the name of the value type, compared case-sensitively.
                    if (string.Compare(field.TypeAsString, ResourceStrings.GetString(12602), true) == 0
                        || string.Compare(field.TypeAsString, ResourceStrings.GetString(12584), true) == 0
                        || string.Compare(field.FieldValueType.ToString(), ResourceStrings.GetString(7884)) == 0
                        || string.Compare(field.FieldValueType.ToString(), ResourceStrings.GetString(7819)) == 0)
                    {
                        object taxonomyValue = HandlerDataUtils.GetIOC<IUtilities>().GetTaxonomyFieldValuesForDeployer(item, field);
                        // A null from IUtilities keeps the raw field value.
                        value = taxonomyValue ?? value;
                    }
                    else
                    {
                        SPFieldLookup lookupField = (SPFieldLookup)field;
                        string lookupList = lookupField.LookupList;
                        if (!string.IsNullOrEmpty(lookupList) && value is string && value.ToString().Contains(ResourceStrings.GetString(13967)))
                        {
                            try
                            {
                                SPList targetList = null;
                                // A LookupList equal to this resource string, ignoring case, means
                                // the lookup targets the item's own list, so no web is opened.
                                if (string.Compare(lookupList, ResourceStrings.GetString(5587), StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    targetList = item.ParentList;
                                }
                                else
                                {
                                    // A lookup into another web opens that web through OpenWebById
                                    // on the item's site collection; within the same web the
                                    // item's own web is reused.
                                    SPWeb lookupWeb = item.Web.ID != lookupField.LookupWebId ? OpenWebById(item.Web.Site.Url, lookupField.LookupWebId) : item.Web;
                                    if (lookupWeb != null)
                                    {
                                        targetList = lookupWeb.Lists[new Guid(lookupList)];
                                    }
                                }
                                if (targetList != null)
                                {
                                    SPField targetField = targetList.Fields.GetFieldByInternalName(lookupField.LookupField);
                                    object convertedValue;
                                    if (targetField != null && targetField.Type == SPFieldType.DateTime && TryConvertDateLookupValue(item, value, lookupField, out convertedValue))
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
                // Reached for every non-separator field whose value was read, including lookups
                // whose conversion failed quietly; those keep their raw value.
                fieldValues.Add(field, value);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(ResourceStrings.GetString(5588), new object[] { field.Title, field.InternalName, item.ID, item.ParentList.RootFolder.ServerRelativeUrl, ex });
            }
        }
        return BuildFieldValueDictionary(fieldValues, isEventItem, isEventItem);
    }

    /// <summary>
    /// Rewrites a date lookup to UTC. The value is parsed as a lookup; when its text is a date, it
    /// is read as local time of item's web and converted with that web's time zone, giving the
    /// lookup ID, the separator and the UTC time in the current culture's default format. ID 5 with
    /// 10:00 local in a zone one hour ahead of UTC gives 5, the separator and 09:00. Any failure or
    /// non-date text returns false with convertedValue left as value.
    /// </summary>
    private static bool TryConvertDateLookupValue(SPListItem item, object value, SPFieldLookup field, out object convertedValue)
    {
        convertedValue = value;
        try
        {
            SPFieldLookupValue lookupValue = (SPFieldLookupValue)field.GetFieldValue(value.ToString());
            if (lookupValue.LookupValue == null)
            {
                return false;
            }
            if (Utils.IsDate(lookupValue.LookupValue, true))
            {
                DateTime localDate = Convert.ToDateTime(lookupValue.LookupValue);
                convertedValue = lookupValue.LookupId.ToString() + ResourceStrings.GetString(13967) + item.Web.RegionalSettings.TimeZone.LocalTimeToUTC(localDate).ToString();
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
    /// Version counterpart of GetItemFieldValues, without lookup handling. For Events lists the
    /// start and end dates are converted from the web's local time to UTC; a null or non-DateTime
    /// value makes the cast throw, and that field is logged and left out. The first flag passed to
    /// BuildFieldValueDictionary is always true here.
    /// </summary>
    internal static Dictionary<string, object> GetVersionFieldValues(SPListItemVersion version)
    {
        bool isEventItem = ReadItemFlag<SPListItemVersion>(version.ListItem.ParentList.BaseTemplate, version);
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
                if (isEventItem && (field.Id == SPBuiltInFieldId.StartDate || field.Id == SPBuiltInFieldId.EndDate))
                {
                    value = version.ListItem.Web.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)value);
                }
                fieldValues.Add(field, value);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(ResourceStrings.GetString(5588), new object[] { field.Title, field.InternalName, version.ListItem.ID, version.ListItem.ParentList.RootFolder.ServerRelativeUrl, ex });
            }
        }
        return BuildFieldValueDictionary(fieldValues, true, isEventItem);
    }

    /// <summary>
    /// Parses value as an enum member name, case-sensitively. A null value or a failed parse
    /// returns false and leaves result unchanged. Enum.Parse also accepts numeric text, so "7"
    /// succeeds for any enum even if no member has that value.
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
    /// Copies name while lower-casing the up to four characters after each _x escape, so "_x00E9_"
    /// becomes "_x00e9_" and text outside escapes keeps its case.
    /// </summary>
    internal static string DecodeXmlFieldName(string name)
    {
        int length = name.Length;
        var builder = new StringBuilder(length);
        int index = 0;
        while (index < length)
        {
            // Both tests guard the read of name[index + 1]; an underscore in the last position is
            // copied as an ordinary character.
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
                // At most four characters are consumed; near the end of the string fewer remain
                // and only those are copied.
                for (int digit = 0; digit < 4; digit++)
                {
                    if (index < length)
                    {
                        builder.Append(char.ToLower(name[index++], CultureInfo.InvariantCulture));
                    }
                }
            }
            // After an escape this copies the character that follows it, and the index++ below
            // moves past it; for ordinary characters it is the only copy.
            if (index < length)
            {
                builder.Append(name[index]);
            }
            index++;
        }
        return builder.ToString();
    }

    /// <summary>
    /// Makes a content type name valid: trims whitespace and trailing StringSplits.Period
    /// characters, replaces one resource string with another, turns each invalid content type
    /// character into '_' and shortens long names. With ensureUnique, a resource format adds a
    /// counter until no available content type has that name. Errors are logged and the name is
    /// returned as far as it was processed.
    /// </summary>
    internal static string SanitizeContentTypeName(SPWeb web, string name, bool ensureUnique)
    {
        try
        {
            name = name.Trim();
            name = name.TrimEnd(StringSplits.Period);
            name = name.Replace(ResourceStrings.GetString(4254), ResourceStrings.GetString(7192));
            if (name.IndexOfAny(HandlerConstants.SPContentTypeInvalidCharacters) > -1)
            {
                char[] invalidCharacters = HandlerConstants.SPContentTypeInvalidCharacters;
                for (int i = 0; i < invalidCharacters.Length; i++)
                {
                    name = name.Replace(invalidCharacters[i], '_');
                }
            }
            // A name of exactly 128 characters is kept; one of 129 or more is cut to its first
            // 127.
            if (name.Length > 128)
            {
                name = name.Substring(0, 127);
            }
            if (ensureUnique)
            {
                string candidate = name;
                int counter = 1;
                // The plain name is tried first and each clash advances the counter, so when the
                // plain name and the one formatted with 1 both exist, the result is formatted with
                // 2.
                while (web.AvailableContentTypes[candidate] != null)
                {
                    candidate = string.Format(ResourceStrings.GetString(4253), name, counter++);
                }
                name = candidate;
            }
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Verbose, ResourceStrings.GetString(4228), ex);
        }
        return name;
    }

    /// <summary>
    /// Makes a file name valid as a URL leaf: URL-decodes it, turns each illegal character into
    /// '_', replaces one resource string with another until none is left, trims, fixes a leading or
    /// trailing resource string by trimming StringSplits.Period and adding another resource string,
    /// and shortens results over 128 characters. message stays null unless a resource-string
    /// rewrite or the shortening happened; replacing illegal characters sets no message, and
    /// extraCharacters is not read.
    /// </summary>
    internal static string SanitizeFileName(string fileName, out string message, params char[] extraCharacters)
    {
        message = null;
        string name = Utils.UrlDecode(fileName);
        int illegalIndex = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(name);
        while (illegalIndex > -1)
        {
            // Replace changes every occurrence of the offending character at once, so the loop
            // runs once per distinct illegal character rather than once per occurrence.
            name = name.Replace(name[illegalIndex], '_');
            illegalIndex = SPUrlUtility.IndexOfIllegalCharInUrlLeafName(name);
        }
        // Repeating the replacement handles occurrences a single pass leaves behind or creates.
        while (name.IndexOf(ResourceStrings.GetString(4254)) != -1)
        {
            message = ResourceStrings.GetString(4168);
            name = name.Replace(ResourceStrings.GetString(4254), ResourceStrings.GetString(4114));
        }
        string result = name.Trim();
        if (result.StartsWith(ResourceStrings.GetString(4114)))
        {
            message = ResourceStrings.GetString(4168);
            result = ResourceStrings.GetString(7192) + result.TrimStart(StringSplits.Period);
        }
        if (result.EndsWith(ResourceStrings.GetString(4114)))
        {
            message = ResourceStrings.GetString(4168);
            result = result.TrimEnd(StringSplits.Period) + ResourceStrings.GetString(7192);
        }
        // Results of up to 128 characters return here with any message set above.
        if (result.Length <= 128)
        {
            return result;
        }
        Log.WriteLine(LogLevel.Verbose, ResourceStrings.GetString(4112), result);
        string extension = Path.GetExtension(result);
        string baseName = Path.GetFileNameWithoutExtension(result);
        // Three cases. An extension over 128 characters keeps the first 128 characters of the
        // name. A base longer than the extension is cut so base plus extension is 128: a
        // 150-character base with ".docx" keeps 123 characters plus the 5-character extension.
        // Otherwise the joined name is cut to 128 characters.
        if (extension.Length > 128)
        {
            result = result.Remove(128);
        }
        else if (extension.Length < baseName.Length)
        {
            // Remove(128 - extension.Length) keeps exactly that many leading characters of the
            // base.
            baseName = baseName.Remove(128 - extension.Length);
            result = baseName + extension;
        }
        else
        {
            result = baseName + extension;
            result = result.Remove(128);
        }
        if (message != null)
        {
            message = message + ResourceStrings.GetString(4600);
        }
        else
        {
            message = ResourceStrings.GetString(4546);
        }
        Log.WriteLine(LogLevel.Verbose, ResourceStrings.GetString(4518), baseName);
        return result;
    }

    /// <summary>
    /// Reads the moderation status field as text and casts its number to TSPModerationStatusType; a
    /// value that is not a string, or text that is not an integer, becomes -1.
    /// </summary>
    internal static TSPModerationStatusType GetModerationStatus(SPListItem item)
    {
        int status;
        if (!int.TryParse(item[ResourceStrings.GetString(5309)] as string, out status))
        {
            status = -1;
        }
        return (TSPModerationStatusType)status;
    }

    /// <summary>
    /// Version counterpart of GetModerationStatus with the same -1 rule for non-string or
    /// non-numeric values.
    /// </summary>
    internal static TSPModerationStatusType GetVersionModerationStatus(SPListItemVersion version)
    {
        int status;
        if (!int.TryParse(version[ResourceStrings.GetString(5309)] as string, out status))
        {
            status = -1;
        }
        return (TSPModerationStatusType)status;
    }

    /// <summary>
    /// True when either the base type or the template marks a discussion board, so other templates
    /// on that base type count too.
    /// </summary>
    internal static bool IsDiscussionList(SPList list)
    {
        return list.BaseType == SPBaseType.DiscussionBoard || list.BaseTemplate == SPListTemplateType.DiscussionBoard;
    }

    /// <summary>
    /// An empty path is excluded only when the list's stored source text equals a resource string,
    /// ignoring case; any other path is excluded when it starts with one of two resource prefixes,
    /// compared with the current culture. A null path throws NullReferenceException.
    /// </summary>
    internal static bool IsExcludedPath(string path, SPWeb web, SPList list)
    {
        if (path.Equals(string.Empty))
        {
            return string.Compare(ReadListSourceText(web, list), ResourceStrings.GetString(4470), true) == 0;
        }
        return path.StartsWith(ResourceStrings.GetString(4486)) || path.StartsWith(ResourceStrings.GetString(4495));
    }

    /// <summary>
    /// Builds a navigation node for web titled title, or the web's own title when title is empty,
    /// linking to the server-relative web URL, a resource separator and the root folder's welcome
    /// page, or a resource default page when none is set. A null web gives null.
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
            welcomePage = ResourceStrings.GetString(4478);
        }
        // The third argument false marks the node as not external.
        return new SPNavigationNode(title, web.ServerRelativeUrl + ResourceStrings.GetString(8628) + welcomePage, false);
    }

    /// <summary>
    /// Adds web to its parent's Quick Launch through IUtilities. Nothing happens for a root web or
    /// when the parent uses shared navigation, and the node is added only when neither the root web
    /// nor the parent is a publishing web and neither the site's publishing infrastructure nor the
    /// web's publishing feature is active. SPException is logged rather than thrown.
    /// </summary>
    internal static void AddToQuickLaunch(SPWeb web)
    {
        SPWeb parentWeb = web.ParentWeb;
        if (parentWeb == null)
        {
            return;
        }
        LogHelper.LogInfo(ResourceStrings.GetString(4459), new object[] { web.Title, web.ParentWeb.Title });
        IUtilities utilities = HandlerDataUtils.GetIOC<IUtilities>();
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
                LogHelper.LogInfo(ResourceStrings.GetString(4395), new object[] { web.Title, web.ParentWeb.Title });
            }
        }
        catch (SPException ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(4800), new object[] { web.Title, web.ParentWeb.Title, ex });
        }
        catch (FileNotFoundException)
        {
            // A FileNotFoundException from the checks or from the add itself leads to one more
            // attempt that skips the publishing checks; an SPException there is logged too.
            try
            {
                SPNavigationNode node = CreateNavigationNode(web, web.Title);
                utilities.AddtoQuickLaunch(web, node);
                LogHelper.LogInfo(ResourceStrings.GetString(4395), new object[] { web.Title, web.ParentWeb.Title });
            }
            catch (SPException ex)
            {
                LogHelper.LogInfo(ResourceStrings.GetString(4800), new object[] { web.Title, web.ParentWeb.Title, ex });
            }
        }
    }

    /// <summary>
    /// Classifies types as simple values. Enums are rejected first because GetTypeCode reports
    /// their underlying integer code, which would otherwise give true. Numbers, bool, char,
    /// decimal, DateTime and string are simple, as are byte[], Uri, XmlQualifiedName, TimeSpan,
    /// Guid, the Enum and ValueType base types, XmlElement and XmlNode[]; object, Array and
    /// anything else, such as int? whose type code is Object, are not.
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
        if (type == typeof(Uri))
        {
            return true;
        }
        if (type == typeof(XmlQualifiedName))
        {
            return true;
        }
        if (type == typeof(TimeSpan))
        {
            return true;
        }
        if (type == typeof(Guid))
        {
            return true;
        }
        // typeof(Enum) reaches this test because IsEnum is false for the Enum base type itself.
        if (type == typeof(Enum) || type == typeof(ValueType))
        {
            return true;
        }
        if (type == typeof(Array))
        {
            return false;
        }
        if (type == typeof(XmlElement))
        {
            return true;
        }
        return type == typeof(XmlNode[]);
    }

    /// <summary>
    /// Throws a FaultException with the message IUtilities builds when it recognizes exception as a
    /// list data validation failure, after logging URL, list ID and message. For any other
    /// exception it returns normally, so the caller must still deal with the original error.
    /// </summary>
    internal static void HandleValidationError(Guid listId, string url, Exception exception)
    {
        string message;
        if (HandlerDataUtils.GetIOC<IUtilities>().HandleListDataValidationException(exception, out message))
        {
            LogHelper.LogInfo(ResourceStrings.GetString(4726), new object[] { url, listId, message, exception });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), message);
        }
    }

    /// <summary>
    /// Deletes every web part on the page whose full type name differs, ignoring case, from one
    /// resource string; matching parts stay. Parts are collected first and deleted in a second loop
    /// so the collection is not changed while it is enumerated. A failed delete is logged by title,
    /// or by ID when the title is null, and the loop goes on; a null manager does nothing.
    /// </summary>
    internal static void RemoveDataFormWebParts(SPLimitedWebPartManager manager)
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
                if (string.Compare(webPart.GetType().FullName, ResourceStrings.GetString(4656), true) != 0)
                {
                    webPartsToDelete.Add(webPart);
                }
            }
            foreach (WebPart webPart in webPartsToDelete)
            {
                try
                {
                    manager.DeleteWebPart(webPart);
                    LogHelper.LogInfo(ResourceStrings.GetString(4611), new object[] { webPart.Title });
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(ResourceStrings.GetString(5094), new object[] { webPart.Title ?? webPart.ID, ex });
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(5062), new object[] { ex });
        }
    }

    /// <summary>
    /// Rewrites href values of selected anchors and src values of selected elements through the
    /// ILinkResolver for resolverType and returns the saved document in result. Any parse error, or
    /// an exception outside the per-node loops, returns the original html and false. Marked nodes
    /// are skipped and per-node exceptions ignored; the return is true only when every href and src
    /// resolution succeeded, though the rewritten document is returned either way.
    /// </summary>
    public static bool RewriteLinks(string html, string resolverType, string sourceUrl, string targetUrl, out string result)
    {
        string linkTarget = null;
        string textTarget = null;
        string sourceTarget = null;
        bool success = true;
        try
        {
            ILinkResolver resolver = LinkResolverFactory.GetLinkResolver(resolverType);
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);
            // Set before Save so tag and attribute names keep their source case in the output.
            document.OptionOutputOriginalCase = true;
            if (document.ParseErrors.Any())
            {
                result = html;
                return false;
            }

            HtmlNodeCollection anchors = document.DocumentNode.SelectNodes(ResourceStrings.GetString(5019));
            if (anchors != null)
            {
                foreach (HtmlNode anchor in anchors)
                {
                    try
                    {
                        if (IsSkippedLink(anchor))
                        {
                            continue;
                        }
                        HtmlAttribute href = anchor.Attributes[ResourceStrings.GetString(4998)];
                        string originalValue = href.Value;
                        // Values starting with this resource prefix are left exactly as they are.
                        if (originalValue.StartsWith(ResourceStrings.GetString(6768)))
                        {
                            continue;
                        }
                        // When the href has exactly one '#', the resolved URL gets the resource
                        // separator and that fragment appended; with two or more '#' the fragment
                        // is not re-added.
                        string[] parts = href.Value.Split(new char[] { '#' });
                        // The resolver sees the full href, fragment included; one failure clears
                        // success for the whole call.
                        success &= resolver.TryGetMatchingTargetItemUrl(href.Value, sourceUrl, targetUrl, ref linkTarget);
                        if (parts.Length == 2)
                        {
                            linkTarget = string.Concat(linkTarget, ResourceStrings.GetString(6768), parts[1]);
                        }
                        href.Value = linkTarget;

                        // For one resolver type, a result IsMatchingListUrl accepts is rebased
                        // onto targetUrl by RebaseUrl; every other case writes linkTarget.
                        if (resolverType == ResourceStrings.GetString(5003))
                        {
                            if (IsMatchingListUrl(href.Value, linkTarget))
                            {
                                href.Value = RebaseUrl(href.Value, linkTarget, sourceUrl, targetUrl);
                            }
                            else
                            {
                                href.Value = linkTarget;
                            }
                        }
                        else
                        {
                            href.Value = linkTarget;
                        }

                        if (anchor.FirstChild != null)
                        {
                            string innerHtml = Utils.UrlDecode(anchor.FirstChild.InnerHtml);
                            string innerText = Utils.UrlDecode(anchor.FirstChild.InnerText);
                            originalValue = Utils.UrlDecode(originalValue);
                            // Link text that shows the old URL is rewritten too, but only when a
                            // target was found and the decoded inner HTML contains the decoded old
                            // URL.
                            if (!string.IsNullOrEmpty(linkTarget) && innerHtml.Contains(originalValue))
                            {
                                string replacedText = originalValue;
                                int textStart = innerText.IndexOf(ResourceStrings.GetString(6639));
                                // The span runs from a resource marker to the end of the old URL
                                // in the text: with the marker at 4 and a 10-character URL
                                // starting at 8, the length is 8 + 10 - 4 = 14. If the marker is
                                // missing or the span is not positive, the old URL alone is
                                // replaced.
                                int textLength = innerText.IndexOf(originalValue) + originalValue.Length - textStart;
                                if (textStart >= 0 && textLength > 0)
                                {
                                    replacedText = innerText.Substring(textStart, textLength);
                                }
                                // The shown text goes through the overload that takes no source or
                                // target URL, and its result replaces that span in the inner HTML.
                                resolver.TryGetMatchingTargetItemUrl(replacedText, ref textTarget);
                                anchor.FirstChild.InnerHtml = innerHtml.Replace(replacedText, textTarget);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Second pass over elements with a source attribute; their values are resolved whole,
            // without the fragment handling anchors get.
            HtmlNodeCollection sources = document.DocumentNode.SelectNodes(ResourceStrings.GetString(4982));
            if (sources != null)
            {
                foreach (HtmlNode sourceNode in sources)
                {
                    try
                    {
                        if (IsSkippedLink(sourceNode))
                        {
                            continue;
                        }
                        HtmlAttribute source = sourceNode.Attributes[ResourceStrings.GetString(4962)];
                        success &= resolver.TryGetMatchingTargetItemUrl(source.Value, ref sourceTarget);
                        source.Value = sourceTarget;
                    }
                    catch
                    {
                    }
                }
            }

            // Saving through a StringWriter yields the text of the whole modified document, not
            // only the changed nodes.
            var builder = new StringBuilder();
            using (var writer = new StringWriter(builder))
            {
                document.Save(writer);
            }
            result = builder.ToString();
            return success;
        }
        catch
        {
            result = html;
            return false;
        }
    }

    /// <summary>
    /// True only when a resource-named attribute is present with exactly a resource value; a node
    /// without the attribute is never skipped.
    /// </summary>
    private static bool IsSkippedLink(HtmlNode node)
    {
        HtmlAttribute attribute = node.Attributes[ResourceStrings.GetString(4966)];
        if (attribute == null)
        {
            return false;
        }
        return attribute.Value == ResourceStrings.GetString(4958);
    }

    private static bool IsMatchingListUrl(string url, string targetUrl)
    {
        bool isMatch = false;
        if (url == targetUrl)
        {
            try
            {
                if (url.Split(new char[] { '/' })[4].ToLower() == ResourceStrings.GetString(4931))
                {
                    isMatch = true;
                }
            }
            catch
            {
            }
        }
        return isMatch;
    }

    /// <summary>
    /// Moves the last segment of url onto targetUrl. The file name runs from the last '/' onward,
    /// slash included; the target is cut at the last occurrence, ignoring case, of one resource
    /// suffix when it ends with it, else at the last occurrence of another resource string, and the
    /// file name is appended. A failure such as a missing cut point logs and returns fallbackUrl;
    /// an empty sourceUrl or targetUrl logs and returns url unchanged.
    /// </summary>
    private static string RebaseUrl(string url, string fallbackUrl, string sourceUrl, string targetUrl)
    {
        if (!string.IsNullOrEmpty(sourceUrl) && !string.IsNullOrEmpty(targetUrl))
        {
            try
            {
                // For ".../lib/doc.aspx" this takes "/doc.aspx".
                string fileName = url.Substring(url.LastIndexOf('/'));
                string rebasedUrl;
                if (targetUrl.EndsWith(ResourceStrings.GetString(4942), StringComparison.InvariantCultureIgnoreCase))
                {
                    rebasedUrl = targetUrl.Substring(0, targetUrl.LastIndexOf(ResourceStrings.GetString(4942), StringComparison.InvariantCultureIgnoreCase)) + fileName;
                }
                else
                {
                    rebasedUrl = targetUrl.Substring(0, targetUrl.LastIndexOf(ResourceStrings.GetString(4898), StringComparison.InvariantCultureIgnoreCase)) + fileName;
                }
                url = rebasedUrl;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Medium, ResourceStrings.GetString(4887), ResourceStrings.GetString(4869), fallbackUrl, ex);
                url = fallbackUrl;
            }
            return url;
        }
        Log.WriteLine(LogLevel.Medium, ResourceStrings.GetString(3304), ResourceStrings.GetString(3289), url);
        return url;
    }

    /// <summary>
    /// True when the web has the wiki home page feature; a failure while reading features is logged
    /// and gives false.
    /// </summary>
    internal static bool HasWikiHomePageFeature(SPWeb web)
    {
        try
        {
            return web.Features[HandlerConstants.WikiPageHomePageFeatureId] != null;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(3260), new object[] { ex });
        }
        return false;
    }

    /// <summary>
    /// Web-scoped publishing feature check; a null web or a read failure gives false.
    /// </summary>
    internal static bool HasPublishingFeature(SPWeb web)
    {
        try
        {
            if (web != null)
            {
                return web.Features[HandlerConstants.PublishingFeatureId] != null;
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(3176), new object[] { ex });
        }
        return false;
    }

    /// <summary>
    /// Site-scoped publishing infrastructure check; a null site or a read failure gives false.
    /// </summary>
    internal static bool HasPublishingInfrastructure(SPSite site)
    {
        try
        {
            if (site != null)
            {
                return site.Features[HandlerConstants.PublishingInfraStructureFeatureId] != null;
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(ResourceStrings.GetString(3101), new object[] { ex });
        }
        return false;
    }

    /// <summary>
    /// Activates featureId on web with force when it is not active yet and reports through
    /// alreadyActive whether it already was. Returns false, with the error logged by web title,
    /// when reading or activating fails; alreadyActive is then false.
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
            LogHelper.LogInfo(ResourceStrings.GetString(3489), new object[] { web.Title, ex });
            return false;
        }
    }

    /// <summary>
    /// Site collection counterpart of EnsureWebFeature, logging failures with the site URL.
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
            LogHelper.LogInfo(ResourceStrings.GetString(3432), new object[] { site.Url, ex });
            return false;
        }
    }

    /// <summary>
    /// Shorthand for SetCurrentWebContext without browser capabilities.
    /// </summary>
    public static void SetCurrentWeb(SPWeb web)
    {
        SetCurrentWebContext(web, false);
    }

    /// <summary>
    /// Makes web reachable through HttpContext.Current. When there is no current context, a request
    /// for web.Url with a response writing to TextWriter.Null is installed, optionally with empty
    /// browser capabilities. The web is then stored in Items under a resource key unless one is
    /// already there, so the first web stored stays until ClearCurrentWebContext. All errors are
    /// swallowed.
    /// </summary>
    public static void SetCurrentWebContext(SPWeb web, bool withBrowser)
    {
        try
        {
            if (HttpContext.Current == null)
            {
                // Only the URL is filled; the file name and query string are empty.
                HttpRequest request = new HttpRequest("", web.Url, "");
                if (withBrowser)
                {
                    try
                    {
                        request.Browser = new HttpBrowserCapabilities();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(ResourceStrings.GetString(3336), new object[] { ex });
                    }
                }
                HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
            }
            if (HttpContext.Current.Items[ResourceStrings.GetString(3734)] == null)
            {
                HttpContext.Current.Items[ResourceStrings.GetString(3734)] = web;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sets HttpContext.Current to null whether or not SetCurrentWebContext created it, so it also
    /// clears a context that came from a real request.
    /// </summary>
    public static void ClearCurrentWebContext()
    {
        HttpContext.Current = null;
    }

    /// <summary>
    /// Copies regional settings from metaData onto web. Each nullable setting is written only when
    /// it has a value and differs from the current one, while ShowWeeks and Time24 are written on
    /// every call. No Update is called here, so the caller decides when the web is saved.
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
    /// Maps internal field names to static names from list schema XML. Field nodes with fewer than
    /// two attributes are skipped; a pair is recorded only when the two names differ, compared
    /// case-sensitively, and the first occurrence of an internal name wins. All pairs then go to
    /// IUtilities, whose returned pairs overwrite or add entries, so its answer takes precedence.
    /// </summary>
    public static Dictionary<string, string> BuildFieldNameMap(string webUrl, Guid listId, string schemaXml)
    {
        Dictionary<string, string> fieldNames = new Dictionary<string, string>();
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(schemaXml);
        XmlNodeList fieldNodes = document.SelectNodes(ResourceStrings.GetString(3719));
        IUtilities utilities = HandlerDataUtils.GetIOC<IUtilities>();
        Dictionary<string, string> allFieldNames = new Dictionary<string, string>();
        foreach (XmlNode fieldNode in fieldNodes)
        {
            if (fieldNode.Attributes.Count < 2)
            {
                continue;
            }
            string internalName = fieldNode.Attributes[ResourceStrings.GetString(3705)].Value;
            string staticName = fieldNode.Attributes[ResourceStrings.GetString(3680)].Value;
            if (string.Compare(internalName, staticName, false) != 0 && !fieldNames.ContainsKey(internalName))
            {
                fieldNames.Add(internalName, staticName);
            }
            // The indexer keeps the last static name for a repeated internal name, unlike the
            // first-wins rule above.
            allFieldNames[internalName] = staticName;
        }
        foreach (KeyValuePair<string, string> pair in utilities.FieldsWithDiffInternalAndStaticName(webUrl, listId, allFieldNames))
        {
            fieldNames[pair.Key] = pair.Value;
        }
        return fieldNames;
    }

    /// <summary>
    /// Deserializes site source XML and returns its SourceInfoStoreType, or an empty string when
    /// deserialization gives null.
    /// </summary>
    internal static string GetSourceInfoStoreType(string xml)
    {
        SiteSourceXmlGenerator generator = Utils.DeserializeFromXml<SiteSourceXmlGenerator>(xml);
        if (generator != null)
        {
            return generator.SourceInfoStoreType;
        }
        return string.Empty;
    }

    /// <summary>
    /// Checks by XPath over web.RoleDefinitions.Xml whether a definition with this name exists,
    /// inserting name between a resource prefix and suffix as it stands. Any failure, including an
    /// expression that does not parse with that name, gives false.
    /// </summary>
    public static bool RoleDefinitionExists(SPWeb web, string name)
    {
        try
        {
            XPathDocument document = new XPathDocument(new StringReader(web.RoleDefinitions.Xml));
            if (document.CreateNavigator().SelectSingleNode(ResourceStrings.GetString(3691) + name + ResourceStrings.GetString(3674)) == null)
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
    /// Same check over web.SiteGroups.Xml for a site group name, with the same false-on-failure
    /// rule.
    /// </summary>
    public static bool SiteGroupExists(SPWeb web, string name)
    {
        try
        {
            XPathDocument document = new XPathDocument(new StringReader(web.SiteGroups.Xml));
            if (document.CreateNavigator().SelectSingleNode(ResourceStrings.GetString(3673) + name + ResourceStrings.GetString(3674)) == null)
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
    /// Points a child item's parent reference at the target copy of its parent. It acts only when
    /// three resource keys are present, a fourth key is absent or empty, and source XML with a list
    /// node exists. The parent key is the parent value, a resource separator and that list node's
    /// text; a parent found by FindItemBySourceKey supplies its ID and its value for the fourth
    /// key, while no match sets two entries to empty strings.
    /// </summary>
    private static void ResolveParentItemReference(IDictionary<string, object> values, SPList list)
    {
        if (!values.ContainsKey(ResourceStrings.GetString(3657)))
        {
            return;
        }
        if (!values.ContainsKey(ResourceStrings.GetString(3639)))
        {
            return;
        }
        if (!values.ContainsKey(ResourceStrings.GetString(3626)))
        {
            return;
        }
        int itemType;
        // A failed TryParse leaves the item type unknown and processing goes on; only a parsed
        // type other than 3 or 4 stops here.
        if (int.TryParse(Convert.ToString(values[ResourceStrings.GetString(3657)]), out itemType) && itemType != 4 && itemType != 3)
        {
            return;
        }
        if (values.ContainsKey(ResourceStrings.GetString(3607)) && !string.IsNullOrEmpty(Convert.ToString(values[ResourceStrings.GetString(3607)])))
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[ResourceStrings.GetString(7356)])))
        {
            return;
        }
        object sourceXml = values[ResourceStrings.GetString(7356)];
        XmlDocument document = new XmlDocument { XmlResolver = null };
        document.LoadXml(sourceXml.ToString());
        if (document.DocumentElement == null)
        {
            return;
        }
        XmlNode listNode = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(3611));
        if (listNode == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[ResourceStrings.GetString(3639)])))
        {
            return;
        }
        object parentValue = values[ResourceStrings.GetString(3639)];
        string parentKey = (parentValue == null ? null : parentValue.ToString()) + ResourceStrings.GetString(15490) + listNode.InnerText;
        SPListItem parentItem = FindItemBySourceKey(list, parentKey);
        if (parentItem == null)
        {
            values[ResourceStrings.GetString(3639)] = string.Empty;
            values[ResourceStrings.GetString(3626)] = string.Empty;
            return;
        }
        // The parent's target ID replaces the source parent value, and the parent's field value is
        // copied under the fourth key, replacing or adding it.
        values[ResourceStrings.GetString(3639)] = parentItem.ID;
        if (values.ContainsKey(ResourceStrings.GetString(3607)))
        {
            values[ResourceStrings.GetString(3607)] = parentItem[ResourceStrings.GetString(3607)];
            return;
        }
        values.Add(ResourceStrings.GetString(3607), parentItem[ResourceStrings.GetString(3607)]);
    }

    /// <summary>
    /// Linear scan of all list items for one whose stored source ID, a resource separator and list
    /// node text equal key, ignoring case. Items without the property, a root element or either
    /// node are skipped; malformed XML makes LoadXml throw out of the method.
    /// </summary>
    private static SPListItem FindItemBySourceKey(SPList list, string key)
    {
        foreach (SPListItem item in list.Items)
        {
            if (!item.Properties.ContainsKey(ResourceStrings.GetString(7356)))
            {
                continue;
            }
            object sourceXml = item.Properties[ResourceStrings.GetString(7356)];
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(sourceXml.ToString());
            if (document.DocumentElement == null)
            {
                continue;
            }
            XmlNode idNode = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(7029));
            XmlNode listNode = document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(3611));
            if (idNode == null || listNode == null)
            {
                continue;
            }
            if (string.Compare(idNode.InnerText + ResourceStrings.GetString(15490) + listNode.InnerText, key, true) == 0)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Fills two time-zone entries in values when both are present and empty and three further
    /// entries are present and non-null. A first flag parsing to true sets one entry to the time
    /// zone ID; for item type 1 the other entry gets a resource constant when the second flag is
    /// true, otherwise the text from FormatTimeZoneInformation. Flags that do not parse count as
    /// false, and a type that does not parse counts as 0.
    /// </summary>
    private static void ApplyTimeZoneValues(IDictionary<string, object> values, SPTimeZone timeZone)
    {
        object value;
        if (!values.TryGetValue(ResourceStrings.GetString(3589), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
        {
            return;
        }
        if (!values.TryGetValue(ResourceStrings.GetString(4082), out value) || !string.IsNullOrEmpty(Convert.ToString(value)))
        {
            return;
        }
        object firstFlagValue;
        if (!values.TryGetValue(ResourceStrings.GetString(4091), out firstFlagValue) || firstFlagValue == null)
        {
            return;
        }
        object secondFlagValue;
        if (!values.TryGetValue(ResourceStrings.GetString(7890), out secondFlagValue) || secondFlagValue == null)
        {
            return;
        }
        object typeValue;
        if (!values.TryGetValue(ResourceStrings.GetString(3657), out typeValue) || typeValue == null)
        {
            return;
        }
        bool firstFlag;
        bool.TryParse(Convert.ToString(firstFlagValue), out firstFlag);
        if (firstFlag)
        {
            values[ResourceStrings.GetString(3589)] = timeZone.ID;
        }
        int itemType;
        int.TryParse(Convert.ToString(typeValue), out itemType);
        if (itemType == 1)
        {
            bool secondFlag;
            bool.TryParse(Convert.ToString(secondFlagValue), out secondFlag);
            if (secondFlag)
            {
                values[ResourceStrings.GetString(4082)] = ResourceStrings.GetString(4071);
            }
            else
            {
                values[ResourceStrings.GetString(4082)] = FormatTimeZoneInformation(timeZone.Information);
            }
        }
    }

    /// <summary>
    /// Formats the zone's bias, daylight bias and any standard and daylight transition dates with
    /// resource format strings, then appends a resource terminator. A transition with month 0 is
    /// left out, since FormatSystemTime could not build a DateTime from it. A failure part way is
    /// logged and the text built so far is returned.
    /// </summary>
    private static string FormatTimeZoneInformation(SPTimeZoneInformation information)
    {
        StringBuilder builder = new StringBuilder();
        try
        {
            builder.AppendFormat(ResourceStrings.GetString(3953), information.Bias);
            builder.AppendFormat(ResourceStrings.GetString(3904), information.DaylightBias);
            SPSystemTime transitionDate = information.StandardDate;
            if (transitionDate.Month != 0)
            {
                builder.AppendFormat(ResourceStrings.GetString(3861), FormatSystemTime(information.StandardDate));
            }
            transitionDate = information.DaylightDate;
            if (transitionDate.Month != 0)
            {
                builder.AppendFormat(ResourceStrings.GetString(2298), FormatSystemTime(information.DaylightDate));
            }
            builder.Append(ResourceStrings.GetString(2267));
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Medium, ResourceStrings.GetString(10183), ResourceStrings.GetString(2251), ex);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Formats a transition as its month, weekday name and week name, with Day read as the week of
    /// the month, then a time of day from a DateTime. Year 0 becomes the current year, and Day is
    /// also the DateTime day: Month 3, Day 2, Hour 2 gives the name for week 2 and a time from 2
    /// March at 02:00:00. Day 0 makes the DateTime constructor throw.
    /// </summary>
    private static string FormatSystemTime(SPSystemTime systemTime)
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(ResourceStrings.GetString(2196), systemTime.Month, DayOfWeekName(systemTime.DayOfWeek), WeekOfMonthName(systemTime.Day));
        DateTime time = new DateTime(systemTime.Year != 0 ? systemTime.Year : DateTime.Now.Year, systemTime.Month, systemTime.Day, systemTime.Hour, systemTime.Minute, systemTime.Second);
        builder.AppendFormat(ResourceStrings.GetString(2134), time.ToString(ResourceStrings.GetString(2107)));
        return builder.ToString();
    }

    /// <summary>
    /// Maps 0 through 6 to resource day names; any other value gives an empty string.
    /// </summary>
    private static string DayOfWeekName(ushort dayOfWeek)
    {
        switch (dayOfWeek)
        {
            case 0:
                return ResourceStrings.GetString(2109);
            case 1:
                return ResourceStrings.GetString(2080);
            case 2:
                return ResourceStrings.GetString(2087);
            case 3:
                return ResourceStrings.GetString(2090);
            case 4:
                return ResourceStrings.GetString(2089);
            case 5:
                return ResourceStrings.GetString(2092);
            case 6:
                return ResourceStrings.GetString(2067);
            default:
                return "";
        }
    }

    /// <summary>
    /// Maps 1 through 5 to resource week names; 0 and values above 5 give an empty string.
    /// </summary>
    private static string WeekOfMonthName(ushort week)
    {
        switch (week)
        {
            case 1:
                return ResourceStrings.GetString(2070);
            case 2:
                return ResourceStrings.GetString(2072);
            case 3:
                return ResourceStrings.GetString(2051);
            case 4:
                return ResourceStrings.GetString(2053);
            case 5:
                return ResourceStrings.GetString(2060);
            default:
                return "";
        }
    }

    /// <summary>
    /// Rewrites a JSON related-items value for item. Each entry is keyed as list ID, a resource
    /// separator and item ID; entries without web and list IDs take the list ID from the list node
    /// of listSourceXml and are skipped when it is empty. Keys the resolver cannot match are
    /// dropped, and for a saved item each match also gets a back reference on the related item. Any
    /// exception makes the whole result an empty string.
    /// </summary>
    private static string RewriteRelatedItems(SPListItem item, string value, string resolverType, string listSourceXml)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        string result = string.Empty;
        string matchedUrl = null;
        try
        {
            ILinkResolver resolver = LinkResolverFactory.GetLinkResolver(resolverType);
            // The input must be a JSON array of related items; invalid JSON throws into the outer
            // catch and gives an empty string.
            RelatedItemValueList sourceItems = JsonConvert.DeserializeObject<RelatedItemValueList>(value);
            RelatedItemValueList targetItems = new RelatedItemValueList();
            foreach (RelatedItemsValue relatedItem in sourceItems)
            {
                string sourceKey;
                if (string.IsNullOrEmpty(relatedItem.WebId) && string.IsNullOrEmpty(relatedItem.ListId))
                {
                    if (string.IsNullOrEmpty(listSourceXml))
                    {
                        continue;
                    }
                    XmlDocument document = new XmlDocument { XmlResolver = null };
                    document.LoadXml(listSourceXml);
                    // A missing list node throws NullReferenceException into the outer catch,
                    // which again gives an empty string.
                    sourceKey = string.Concat(document.DocumentElement.SelectSingleNode(ResourceStrings.GetString(3611)).InnerText, ResourceStrings.GetString(2545), relatedItem.ItemId);
                }
                else
                {
                    sourceKey = string.Concat(relatedItem.ListId, ResourceStrings.GetString(2545), relatedItem.ItemId);
                }
                if (!resolver.TryGetMatchingTargetItemUrl(sourceKey, ref matchedUrl))
                {
                    continue;
                }
                RelatedItemsValue targetItem = new RelatedItemsValue();
                // The match must split by DoubleHash into three parts of web, list and item ID;
                // with fewer, the index throws and the outer catch returns an empty string, while
                // the limit of 3 leaves later separators inside the item part.
                string[] parts = matchedUrl.Split(StringSplits.DoubleHash, 3, StringSplitOptions.None);
                targetItem.WebId = parts[0].ToLower();
                targetItem.ListId = parts[1].ToLower();
                targetItem.ItemId = parts[2].ToLower();
                targetItems.Add(targetItem);
                // An unsaved item (ID 0) has no ID to point back to, so back references are added
                // only for saved items.
                if (item.ID == 0)
                {
                    continue;
                }
                try
                {
                    SPListItem relatedListItem = FindRelatedItem(item.Web, targetItem);
                    if (relatedListItem != null)
                    {
                        try
                        {
                            RelatedItemsValue backReference = ToRelatedItemsValue(item);
                            AddRelatedItem(relatedListItem, backReference);
                        }
                        finally
                        {
                            // FindRelatedItem returns an item from a web opened through AllWebs,
                            // so that web is disposed here whether or not the back reference was
                            // written.
                            relatedListItem.Web.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Medium, ResourceStrings.GetString(10183), ResourceStrings.GetString(2548), value, ex);
                    throw;
                }
            }
            result = JsonConvert.SerializeObject(targetItems);
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Medium, ResourceStrings.GetString(10183), ResourceStrings.GetString(2492), value, ex);
        }
        return result;
    }

    /// <summary>
    /// Opens the web by ID through Site.AllWebs and returns the related item, or null for empty
    /// GUIDs, a missing list or a list without a resource-named field. The opened web is disposed
    /// on those null paths; on success the caller disposes the returned item's web. A malformed
    /// GUID or item ID throws, as does GetItemById for a missing item.
    /// </summary>
    private static SPListItem FindRelatedItem(SPWeb web, RelatedItemsValue relatedItem)
    {
        Guid webId = new Guid(relatedItem.WebId);
        if (webId == Guid.Empty)
        {
            return null;
        }
        Guid listId = new Guid(relatedItem.ListId);
        if (listId == Guid.Empty)
        {
            return null;
        }
        // AllWebs[webId] opens a new SPWeb that this code has to dispose.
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
            if (!list.Fields.ContainsField(ResourceStrings.GetString(7512)))
            {
                relatedWeb.Dispose();
                return null;
            }
            return list.GetItemById(Convert.ToInt32(relatedItem.ItemId));
        }
    }

    /// <summary>
    /// Builds a reference to item itself: web and list GUIDs formatted with a resource format and
    /// lower-cased, and the item ID in decimal; a null item gives null.
    /// </summary>
    private static RelatedItemsValue ToRelatedItemsValue(SPListItem item)
    {
        if (item == null)
        {
            return null;
        }
        return new RelatedItemsValue
        {
            WebId = item.Web.ID.ToString(ResourceStrings.GetString(2429)).ToLower(),
            ListId = item.ParentList.ID.ToString(ResourceStrings.GetString(2429)).ToLower(),
            ItemId = item.ID.ToString()
        };
    }

    /// <summary>
    /// Appends relatedItem to the JSON list held in a resource-named field of item and saves with
    /// SystemUpdate(false), so no new version is made. A missing field does nothing; entries
    /// already present are not compared, so repeated calls add the same reference again.
    /// </summary>
    private static void AddRelatedItem(SPListItem item, RelatedItemsValue relatedItem)
    {
        SPField field = item.Fields.GetFieldByInternalName(ResourceStrings.GetString(7512));
        if (field == null)
        {
            return;
        }
        string currentValue = Convert.ToString(item[ResourceStrings.GetString(7512)]);
        RelatedItemValueList relatedItems;
        if (string.IsNullOrEmpty(currentValue))
        {
            relatedItems = new RelatedItemValueList();
        }
        else
        {
            relatedItems = JsonConvert.DeserializeObject<RelatedItemValueList>(currentValue);
        }
        relatedItems.Add(relatedItem);
        item[ResourceStrings.GetString(7512)] = JsonConvert.SerializeObject(relatedItems);
        item.SystemUpdate(false);
    }

    /// <summary>
    /// Hands the view to IUtilities to fix calendar recurrence; all the work happens there.
    /// </summary>
    internal static void FixCalendarRecurrence(SPView view)
    {
        HandlerDataUtils.GetIOC<IUtilities>().FixRecurrenceOnCalenderView(view);
    }
}
