/*
 * Static SharePoint helpers that open sites and webs under elevated privileges, resolve users and
 * groups from login names, read item and version field values, map lookup, term, related-item and
 * HTML link references to target items, and clean up names, regional settings and time zone data.
 * Many helpers find an earlier copied item by scanning each item's property bag for an XML blob
 * under a configured key and comparing one node of it with a source id. Lookup-style values are
 * built from an id, a configured separator and a remainder, and the Resolve methods rebuild them
 * in that same shape after the id is mapped. Webs and sites from OpenWebAs, OpenWebById and
 * OpenSiteAs are left open for the caller, who releases them through DisposeWebAndSite or by
 * disposing the site. Reflection finds item update and file check-in methods by name and parameter
 * count, and many failures are logged through LogHelper and turned into null, empty or false
 * results rather than thrown.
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
using Microsoft.SharePoint.Workflow;
using Newtonsoft.Json;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2007Handler;
using CalneNia;

internal partial class SharePointHelper
{
    /// <summary>
    /// Keys are compared with the part of a login before the backslash in ResolveAliasPath, and the
    /// matching value replaces that part through FormatMappedLogin. The field is static and
    /// assignable, so ResolveAliasPath checks it for null, and any change is seen by every caller
    /// in the process.
    /// </summary>
    internal static Dictionary<string, string> urlMappings = new Dictionary<string, string>
    {
        {
            "1033",
            "en-US"
        },
        {
            "1044",
            "nb-NO"
        },
        {
            "1053",
            "sv-SE"
        },
        {
            "1043",
            "nl"
        },
        {
            "3073",
            "ar"
        }
    };

    /// <summary>
    /// Returns true only when every node selected by the namespace-aware XPath holds a base-16
    /// value of zero, and also when the XPath selects no node at all. A node holding 1A parses to
    /// 26 and ends the loop with false. Text that is not hex, or that needs more than 32 bits,
    /// throws inside the try and also gives false. A null node returns false before any parsing.
    /// </summary>
    internal static bool CheckXmlNodesHex(XmlNode node)
    {
        if (node == null)
        {
            return false;
        }
        bool result;
        try
        {
            // SelectNodes resolves any prefix in the XPath against this manager; an unknown prefix
            // throws and the catch returns false.
            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(new NameTable());
            xmlNamespaceManager.AddNamespace(StringTable.zm(8303), StringTable.zm(8290));
            XmlNodeList xmlNodeList = node.SelectNodes(StringTable.zm(8272), xmlNamespaceManager);
            bool flag = true;
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                // Convert.ToUInt32 with base 16 also accepts a leading 0x, so 0x0 counts as zero;
                // the first non-zero node stops the scan.
                if (Convert.ToUInt32(xmlNode.InnerXml, 16) != 0u)
                {
                    flag = false;
                    break;
                }
            }
            result = flag;
        }
        catch
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Calls an instance method by name on the runtime type of target, public or not. DeclaredOnly
    /// limits the search to members declared on that exact type, so a method inherited from a base
    /// class is not found and InvokeMember throws MissingMethodException. A null target throws
    /// NullReferenceException from GetType.
    /// </summary>
    internal static object InvokeMethod(object target, string methodName, params object[] args)
    {
        object result;
        try
        {
            // The default binder chooses among same-named overloads by the count and runtime types
            // of args.
            result = target.GetType().InvokeMember(methodName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, target, args);
        }
        catch (TargetInvocationException ex)
        {
            // Reflection wraps any exception from the called method in TargetInvocationException;
            // rethrowing the inner one lets callers catch the SharePoint exception type itself.
            throw ex.InnerException;
        }
        return result;
    }

    /// <summary>
    /// Calls an item update method through reflection, trying parameter lists of 9, 10 and 11
    /// entries in that order and invoking the first one declared on the item's runtime type. The
    /// 10-entry form adds bPreserveItemUIVersion and the 11-entry form also passes a fixed false
    /// last, so bPreserveItemUIVersion is ignored when the 9-entry form exists. Each missing form
    /// writes a routine log line, and when none exists MissingMethodException is thrown with the
    /// method name.
    /// </summary>
    internal static void UpdateInternal(SPListItem listItem, bool bSystem, bool bPreserveItemVersion, Guid newGuidOnAdd, bool bMigration, bool bPublish, bool bNoVersion, bool bCheckOut, bool bCheckin, bool suppressAfterEvents, bool bPreserveItemUIVersion)
    {
        // Every probe starts with bool, bool, Guid and continues with bools, so only the number of
        // trailing bool slots differs between the three signatures.
        Type typeFromHandle = typeof(bool);
        Type[] array = new Type[]
        {
            typeFromHandle,
            typeFromHandle,
            typeof(Guid),
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle
        };
        // GetMethod with an explicit type array matches parameter types, so the probe only
        // succeeds when an overload with exactly nine parameters of these types is declared.
        if (listItem.GetType().GetMethod(StringTable.zm(8623), BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, array, null) != null)
        {
            SharePointHelper.InvokeMethod(listItem, StringTable.zm(8623), new object[]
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
            // Returning here skips the later probes, so when several forms exist the shortest one
            // is used.
            return;
        }
        Log.WriteLine(LogLevel.Routine, StringTable.zm(8638), StringTable.zm(8580), new object[0]);
        array = new Type[]
        {
            typeFromHandle,
            typeFromHandle,
            typeof(Guid),
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle
        };
        if (listItem.GetType().GetMethod(StringTable.zm(8623), BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, array, null) != null)
        {
            SharePointHelper.InvokeMethod(listItem, StringTable.zm(8623), new object[]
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
        Log.WriteLine(LogLevel.Routine, StringTable.zm(8638), StringTable.zm(8561), new object[0]);
        array = new Type[]
        {
            typeFromHandle,
            typeFromHandle,
            typeof(Guid),
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle,
            typeFromHandle
        };
        // The 11-parameter form gets a fixed false in its last slot; no parameter of this method
        // feeds it.
        if (listItem.GetType().GetMethod(StringTable.zm(8623), BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, array, null) != null)
        {
            SharePointHelper.InvokeMethod(listItem, StringTable.zm(8623), new object[]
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
        Log.WriteLine(LogLevel.Routine, StringTable.zm(8638), StringTable.zm(9786), new object[0]);
        // Reached only when none of the three parameter lists is declared on the item's runtime
        // type.
        throw new MissingMethodException(StringTable.zm(8623));
    }

    /// <summary>
    /// Calls a check-in method on the file by reflection with comment, check-in type, overwrite
    /// flag and principal. Exceptions from that method surface unwrapped through InvokeMethod, and
    /// a file type that does not declare it throws MissingMethodException.
    /// </summary>
    internal static void CheckInFile(SPFile file, string comment, SPCheckinType checkinType, bool overwrite, SPPrincipal principal)
    {
        SharePointHelper.InvokeMethod(file, StringTable.zm(9818), new object[]
        {
            comment,
            checkinType,
            overwrite,
            principal
        });
    }

    /// <summary>
    /// Looks up the site user by login and returns its ID. Any failure, including a login the site
    /// collection does not know, is logged with the login and web URL and rethrown as a WCF
    /// FaultException&lt;ExceptionDetail&gt; carrying the original message, so a WCF client
    /// receives it as a typed fault.
    /// </summary>
    internal static int GetUserId(SPWeb web, string loginName)
    {
        int result;
        try
        {
            result = web.SiteUsers[loginName].ID;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.zm(9810), new object[]
            {
                loginName,
                web.Url,
                ex
            });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
        }
        return result;
    }

    /// <summary>
    /// True only for document libraries whose CheckedOutFiles holds an entry with the given item
    /// ID; any other list type returns false without a query. The scan is linear over the
    /// collection.
    /// </summary>
    internal static bool IsItemCheckedOut(SPList list, int itemId)
    {
        if (list is SPDocumentLibrary)
        {
            using (IEnumerator<SPCheckedOutFile> enumerator = (list as SPDocumentLibrary).CheckedOutFiles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SPCheckedOutFile checkedOutFile = enumerator.Current;
                    if (checkedOutFile.ListItemId == itemId)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reads an item from a document library, switching to the checkout owner's context when
    /// someone else holds the checkout. An item not listed in CheckedOutFiles is read through the
    /// given list. For any list that is not a document library a DeployerException naming the list
    /// location is thrown, so only libraries may be passed.
    /// </summary>
    internal static SPListItem GetListItemById(SPList list, int itemId)
    {
        SPFolder rootFolder = list.RootFolder;
        // Location label for the log and the error: the root folder's server-relative URL, or,
        // with no root folder, the parent web URL joined to the list title by a configured
        // separator.
        string value = (rootFolder == null) ? (list.ParentWebUrl + StringTable.zm(10127) + list.Title) : list.RootFolder.ServerRelativeUrl;
        LogHelper.LogInfo(StringTable.zm(10113), new object[]
        {
            itemId,
            value
        });
        if (list is SPDocumentLibrary)
        {
            using (IEnumerator<SPCheckedOutFile> enumerator = (list as SPDocumentLibrary).CheckedOutFiles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SPCheckedOutFile spcheckedOutFile = enumerator.Current;
                    if (spcheckedOutFile.ListItemId == itemId)
                    {
                        SPListItem result;
                        if (list.ParentWeb.CurrentUser == spcheckedOutFile.CheckedOutBy)
                        {
                            result = list.GetItemById(itemId);
                        }
                        else
                        {
                            // The SPSite and SPWeb opened here stay open with the item returned
                            // from them.
                            SPSite spsite = new SPSite(list.ParentWeb.Site.ID, spcheckedOutFile.CheckedOutBy.UserToken);
                            // The web and list are reopened by ID inside the site built with the
                            // owner's user token, so the item is read as that user would see it.
                            result = spsite.OpenWeb(list.ParentWeb.ID).Lists[list.ID].GetItemById(itemId);
                        }
                        return result;
                    }
                }
            }
            // A library item that nobody has checked out is read through the given list with no
            // context switch.
            return list.GetItemById(itemId);
        }
        throw new DeployerException(StringTable.zm(10177), new object[]
        {
            value
        });
    }

    /// <summary>
    /// Reads an item inside RunWithElevatedPrivileges. For document libraries a failed or null
    /// GetItemById falls back to GetListItemById, which can read through the checkout owner's
    /// context; other lists call GetItemById with no fallback. Exceptions leaving the elevated
    /// block are logged with the item ID and a location label and rethrown unchanged.
    /// </summary>
    internal static SPListItem GetItemElevated(SPList list, int itemId)
    {
        // Assigned inside the delegate; RunWithElevatedPrivileges runs it synchronously, so item
        // is set by the time it is returned.
        SPListItem item = null;
        try
        {
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                if (list is SPDocumentLibrary)
                {
                    try
                    {
                        item = list.GetItemById(itemId);
                        if (item == null)
                        {
                            // A null result becomes an exception so the catch below handles it the
                            // same way as a failed lookup.
                            throw new NullReferenceException(StringTable.zm(3231));
                        }
                    }
                    catch (Exception loadException)
                    {
                        LogHelper.LogInfo(StringTable.zm(3222), new object[]
                        {
                            itemId,
                            list.ID,
                            loadException
                        });
                        // GetListItemById can throw as well; that exception leaves the delegate
                        // and reaches the outer catch.
                        item = SharePointHelper.GetListItemById(list, itemId);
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
            SPFolder rootFolder = list.RootFolder;
            // The label falls back from the root folder URL to the default view URL and then to
            // the list ID, so logging still works when the list has no root folder.
            string text = (rootFolder != null) ? rootFolder.Url : (list.DefaultViewUrl ?? list.ID.ToString());
            LogHelper.LogInfo(StringTable.zm(9994), new object[]
            {
                itemId,
                text,
                ex
            });
            // throw; keeps the original stack trace for the caller.
            throw;
        }
    }

    /// <summary>
    /// Parses a user lookup value of the form id;text and returns the site user with that ID. A
    /// value that is not a string, or is empty, throws SPException, and a configured sentinel
    /// string, compared case-insensitively, returns null. For 12;rest IndexOf gives 2, 12 is parsed
    /// and GetByID(12) runs. A value with no ';' or starting with ';' throws SPException, and a
    /// non-numeric prefix throws FormatException from int.Parse.
    /// </summary>
    internal static SPUser GetUserByLookupValue(SPWeb web, object lookupValue)
    {
        string text = lookupValue as string;
        if (string.IsNullOrEmpty(text))
        {
            throw new SPException(StringTable.zm(10110));
        }
        if (text.Equals(StringTable.zm(10069), StringComparison.InvariantCultureIgnoreCase))
        {
            return null;
        }
        int num = text.IndexOf(';');
        if (num <= 0)
        {
            throw new SPException(string.Format(StringTable.zm(9385), text));
        }
        int userID = int.Parse(text.Substring(0, num));
        return web.SiteUsers.GetByID(userID);
    }

    /// <summary>
    /// Returns the site collection user for a login, adding it through EnsureUser when it is not
    /// already there. A null or empty login returns null. The login passes through ResolveAliasPath
    /// first, so mapped prefixes are rewritten before any lookup.
    /// </summary>
    internal static SPUser EnsureSiteUser(SPWeb web, string loginName)
    {
        if (string.IsNullOrEmpty(loginName))
        {
            return null;
        }
        loginName = ResolveAliasPath(loginName);
        try
        {
            // The SiteUsers indexer throws for an unknown login; the empty catch treats that like
            // a null result and falls through to EnsureUser.
            SPUser spuser = web.SiteUsers[loginName];
            if (spuser != null)
            {
                return spuser;
            }
        }
        catch (Exception)
        {
        }
        SPUser spuser3 = web.EnsureUser(loginName);
        // The user is read again from SiteUsers with the LoginName that EnsureUser reported, so
        // the returned object comes from the site collection's user list rather than from
        // EnsureUser.
        spuser3 = web.SiteUsers[spuser3.LoginName];
        // A null here is logged with the login and web URL and raised as NullReferenceException
        // with a configured message.
        if (spuser3 == null)
        {
            LogHelper.LogInfo(StringTable.zm(9372), new object[]
            {
                loginName,
                web.Url
            });
            throw new NullReferenceException(StringTable.zm(9456));
        }
        return spuser3;
    }

    public static string ResolveAliasPath(string loginName)
    {
        if (SharePointHelper.urlMappings == null)
        {
            return loginName;
        }
        string[] array = loginName.Split(Talnelio.Common.StringSplits.BackSlash);
        if (array.Length == 2)
        {
            string text;
            if (SharePointHelper.urlMappings.TryGetValue(array[0], out text))
            {
                return SharePointHelper.FormatMappedLogin(array[0], text, array[1]);
            }
            if (array[0].StartsWith(StringTable.zm(9463)))
            {
                // With no '|' in the part, IndexOf gives -1, the +1 makes the start 0, and the
                // whole part, already tried above, is looked up again.
                string name = array[0].Substring(array[0].IndexOf('|') + 1);
                if (SharePointHelper.urlMappings.TryGetValue(name, out text))
                {
                    // The full first part, prefix included, is passed only for the log; the format
                    // call below receives just the mapped value and the account.
                    return SharePointHelper.FormatMappedLogin(array[0], text, array[1]);
                }
            }
        }
        LogHelper.LogInfo(StringTable.zm(9420), new object[]
        {
            loginName
        });
        return loginName;
    }

    /// <summary>
    /// Logs the original first part with its mapping and formats the new login from the mapped
    /// value and the account only.
    /// </summary>
    private static string FormatMappedLogin(string prefix, string mappedValue, string account)
    {
        LogHelper.LogInfo(StringTable.zm(9220), new object[]
        {
            prefix,
            mappedValue
        });
        return string.Format(StringTable.zm(10537), mappedValue, account);
    }

    /// <summary>
    /// Resolves a name to a site user, then to a site group, then through EnsureUser, after alias
    /// rewriting. A user whose login equals a group name wins over the group. A null or empty name
    /// returns null. Failures in the first two lookups are swallowed; a failure in EnsureUser
    /// propagates, and a user that still cannot be read back is logged and raised as
    /// NullReferenceException.
    /// </summary>
    internal static SPPrincipal GetPrincipal(SPWeb web, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        name = ResolveAliasPath(name);
        try
        {
            SPUser spuser = web.SiteUsers[name];
            if (spuser != null)
            {
                return spuser;
            }
        }
        catch (Exception)
        {
        }
        try
        {
            SPGroup spgroup = web.SiteGroups[name];
            if (spgroup != null)
            {
                return spgroup;
            }
        }
        catch (Exception)
        {
        }
        // Reached only when neither the users nor the groups held the name, so EnsureUser receives
        // it as a login.
        SPUser spuser3 = web.EnsureUser(name);
        spuser3 = web.SiteUsers[spuser3.LoginName];
        if (spuser3 == null)
        {
            LogHelper.LogInfo(StringTable.zm(9372), new object[]
            {
                name,
                web.Url
            });
            throw new NullReferenceException(StringTable.zm(9456));
        }
        return spuser3;
    }

    /// <summary>
    /// Cancels running instances of the list's default content-approval workflow on the item when
    /// the current user lacks the combined edit and approve permissions. DoesUserHavePermissions
    /// with a combined mask needs every bit, so missing either one is enough. Lists whose
    /// DefaultContentApprovalWorkflowId is Guid.Empty are left alone. Each cancelled instance is
    /// logged with its web ID and the item's title and URL.
    /// </summary>
    internal static void EnsureItemPermissions(SPListItem item)
    {
        SPList list = item.ParentList;
        if (list.DefaultContentApprovalWorkflowId != Guid.Empty && !item.DoesUserHavePermissions(SPBasePermissions.EditListItems | SPBasePermissions.ApproveItems))
        {
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                foreach (SPWorkflow workflow in item.Workflows)
                {
                    // Only instances whose association is the default approval workflow are
                    // cancelled; other workflows on the item keep running.
                    if (workflow.ParentAssociation.Id != list.DefaultContentApprovalWorkflowId)
                    {
                        continue;
                    }
                    SPWorkflowManager.CancelWorkflow(workflow);
                    LogHelper.LogInfo(StringTable.zm(4058), new object[]
                    {
                        workflow.WebId,
                        item.Title,
                        item.Url
                    });
                }
            });
        }
    }

    /// <summary>
    /// Returns the lower-cased internal names of multi-value fields: user fields and lookup fields
    /// that allow multiple values, plus fields whose TypeDisplayName equals a configured string and
    /// whose lookup settings allow multiple values. Single-value fields are never included, and a
    /// list with no such fields gives an empty list.
    /// </summary>
    internal static List<string> GetIndexableFieldNames(SPList list)
    {
        SPFieldCollection fields = list.Fields;
        List<string> result = new List<string>();
        foreach (SPField spfield in fields)
        {
            // SPFieldUser derives from SPFieldLookup; the first two branches check Type before
            // casting, while the third relies on the display name alone.
            if ((spfield.Type == SPFieldType.User && ((SPFieldUser)spfield).AllowMultipleValues)
                || (spfield.Type == SPFieldType.Lookup && ((SPFieldLookup)spfield).AllowMultipleValues)
                || (spfield.TypeDisplayName == StringTable.zm(9289) && ((SPFieldLookup)spfield).AllowMultipleValues))
            {
                result.Add(spfield.InternalName.ToLower());
            }
        }
        return result;
    }

    /// <summary>
    /// Extracts the path part of an absolute URL: it finds a configured marker, then returns
    /// everything from the next '/' found at least two characters past the marker's start. With no
    /// further '/' a configured root value is returned. One trailing '/' is dropped unless the
    /// result is a lone '/', so /sites/a/ becomes /sites/a. A missing marker, or one starting two
    /// characters before the end, throws ArgumentException.
    /// </summary>
    internal static string GetServerRelativePath(string url)
    {
        int startIndex = url.IndexOf(StringTable.zm(9306));
        if (startIndex < 0 || startIndex == url.Length - 2)
        {
            throw new ArgumentException();
        }
        int num = url.IndexOf('/', startIndex + 2);
        if (num < 0)
        {
            return StringTable.zm(10127);
        }
        string text = url.Substring(num);
        if (text.Length > 1 && text[text.Length - 1] == '/')
        {
            return text.Substring(0, text.Length - 1);
        }
        return text;
    }

    /// <summary>
    /// Passes no user, so OpenWebAs opens the web under the elevated account.
    /// </summary>
    internal static SPWeb OpenWeb(string url)
    {
        return SharePointHelper.OpenWebAs(url, null);
    }

    /// <summary>
    /// Opens a web inside RunWithElevatedPrivileges, under the given user's token when that user
    /// has one, otherwise as the elevated account. Both site and web get AllowUnsafeUpdates, so
    /// updates through them are not rejected for a missing form digest. If the path names no
    /// existing web, the site's parameterless OpenWeb is tried, and SPException is thrown when that
    /// web does not exist either. Neither object is disposed here; the site stays reachable through
    /// the returned web's Site for DisposeWebAndSite.
    /// </summary>
    internal static SPWeb OpenWebAs(string url, SPUser user)
    {
        SPWeb web = null;
        SPSecurity.RunWithElevatedPrivileges(() =>
        {
            SPSite site = (user != null && user.UserToken != null) ? new SPSite(url, user.UserToken) : new SPSite(url);
            site.AllowUnsafeUpdates = true;
            // Only the path handed to OpenWeb is URL-decoded; the SPSite constructor gets the raw
            // url. GetServerRelativePath throws ArgumentException for a url without its marker,
            // and that exception leaves this method.
            web = site.OpenWeb(SharePointHelper.GetServerRelativePath(HttpUtility.UrlDecode(url)));
            // OpenWeb returns an object even for a path with no web behind it, so the Exists
            // checks below are what detect a missing web.
            if (web == null)
            {
                throw new NullReferenceException(string.Format(StringTable.zm(14143), url));
            }
            if (!web.Exists)
            {
                web = site.OpenWeb();
            }
            if (web == null)
            {
                throw new NullReferenceException(string.Format(StringTable.zm(14143), url));
            }
            if (!web.Exists)
            {
                throw new SPException(string.Format(StringTable.zm(3893), url));
            }
            web.AllowUnsafeUpdates = true;
        });
        // Returned after the elevated block ends; the web keeps the elevated or impersonated
        // identity it was opened with.
        return web;
    }

    /// <summary>
    /// Opens a web by id. The caller owns the returned web and its site, and should release them
    /// through DisposeWebAndSite. Falls back to the root web when the id does not exist.
    /// </summary>
    internal static SPWeb OpenWebById(string url, Guid webId)
    {
        SPWeb web = null;
        SPSecurity.RunWithElevatedPrivileges(() =>
        {
            SPSite site = new SPSite(url);
            {
                site.AllowUnsafeUpdates = true;
                // An ID that names no web in this site collection yields a web whose Exists is
                // false, which sends the call to the parameterless OpenWeb below.
                web = site.OpenWeb(webId);
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.zm(14143), url));
                }
                if (!web.Exists)
                {
                    web = site.OpenWeb();
                }
                if (web == null)
                {
                    throw new NullReferenceException(string.Format(StringTable.zm(14143), url));
                }
                if (!web.Exists)
                {
                    // The error carries both the URL and the requested web ID.
                    throw new SPException(string.Format(StringTable.zm(3861), url, webId));
                }
                web.AllowUnsafeUpdates = true;
            }
        });
        return web;
    }

    /// <summary>
    /// Passes no user, so the site is always created as the elevated account.
    /// </summary>
    internal static SPSite OpenSite(string url)
    {
        return SharePointHelper.OpenSiteAs(url, null);
    }

    /// <summary>
    /// Creates an SPSite inside RunWithElevatedPrivileges; with a user token the site acts as that
    /// user, otherwise as the elevated account. The returned site is owned by the caller and is not
    /// disposed here.
    /// </summary>
    internal static SPSite OpenSiteAs(string url, SPUser user)
    {
        SPSite site = null;
        SPSecurity.RunWithElevatedPrivileges(() =>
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
    /// When mustExist is true the URL is checked with SPSite.Exists first, and a missing site
    /// raises SPException with a localized resource message formatted with the URL; new Uri throws
    /// UriFormatException for a relative URL. With mustExist false the SPSiteAdministration is
    /// created directly and any error comes from its constructor.
    /// </summary>
    internal static SPSiteAdministration GetSiteAdministration(string url, bool mustExist)
    {
        if (mustExist && !SPSite.Exists(new Uri(url)))
        {
            throw new SPException(SPResource.GetString(StringTable.zm(9309), new object[]
            {
                url
            }));
        }
        return new SPSiteAdministration(url);
    }

    /// <summary>
    /// Disposes the web and then the site it belongs to, so one call releases the pair opened by
    /// OpenWebAs or OpenWebById. Every exception is swallowed, so this cleanup never throws, and a
    /// null web does nothing.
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
    /// Replaces item, list and web tokens in text from the widest scope down: ReplaceListTokens
    /// runs first and itself calls ReplaceWebTokens. A null item returns text untouched, so list
    /// and web tokens stay unreplaced too. Each Replace is ordinal and case-sensitive.
    /// </summary>
    internal static string ReplaceItemTokens(string text, SPListItem item)
    {
        if (item == null)
        {
            return text;
        }
        text = SharePointHelper.ReplaceListTokens(text, item.ParentList);
        // An item not yet saved has ID 0, and its ID token is left in the text rather than
        // replaced with 0.
        if (item.ID != 0)
        {
            text = text.Replace(StringTable.zm(9641), item.ID.ToString());
        }
        return text;
    }

    /// <summary>
    /// Applies the web tokens through ReplaceWebTokens, then replaces the list token with the
    /// absolute URL of the list's root folder, built with MakeFullUrl from its server-relative URL.
    /// A null list returns text unchanged.
    /// </summary>
    internal static string ReplaceListTokens(string text, SPList list)
    {
        if (list == null)
        {
            return text;
        }
        text = SharePointHelper.ReplaceWebTokens(text, list.ParentWeb);
        text = text.Replace(StringTable.zm(9636), list.ParentWeb.Site.MakeFullUrl(list.RootFolder.ServerRelativeUrl));
        return text;
    }

    /// <summary>
    /// Replaces the web token with web.Url; a null web returns text unchanged.
    /// </summary>
    internal static string ReplaceWebTokens(string text, SPWeb web)
    {
        if (web == null)
        {
            return text;
        }
        return text.Replace(StringTable.zm(9648), web.Url);
    }

    /// <summary>
    /// Wraps url between two configured strings only when the item's web has a configured property
    /// whose store type, read by GetSourceInfoStoreType, matches a configured value ignoring case,
    /// and the local farm's build major version is 14. In every other case, including a missing or
    /// empty property, url comes back unchanged.
    /// </summary>
    internal static string ResolveSharePoint14Url(string url, SPListItem item)
    {
        SPWeb parentWeb = item.ParentList.ParentWeb;
        string sourceXml = string.Empty;
        // ContainsKey guards the read; a missing key leaves sourceXml empty, and the first check
        // below then returns url.
        if (parentWeb.Properties.ContainsKey(StringTable.zm(9612)))
        {
            sourceXml = parentWeb.Properties[StringTable.zm(9612)];
        }
        if (string.IsNullOrEmpty(sourceXml) || string.Compare(SharePointHelper.GetSourceInfoStoreType(sourceXml), StringTable.zm(9699), StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return url;
        }
        Version buildVersion = SPFarm.Local.BuildVersion;
        if (buildVersion != null && buildVersion.Major == 14)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(StringTable.zm(9723));
            stringBuilder.Append(url);
            stringBuilder.Append(StringTable.zm(9515));
            return stringBuilder.ToString();
        }
        return url;
    }

    /// <summary>
    /// Creates a role definition with FullMask permissions, binds it to the user on the web and
    /// returns it. Its name is a configured prefix plus a new GUID, so repeated calls never produce
    /// the same name. Nothing here removes the definition or the assignment; that is left to the
    /// caller.
    /// </summary>
    internal static SPRoleDefinition CreateTemporaryRole(SPWeb web, SPUser user)
    {
        LogHelper.LogInfo(StringTable.zm(9506), new object[]
        {
            user.ToString(),
            web.Url
        });
        SPRoleDefinition roleDefinition = new SPRoleDefinition();
        roleDefinition.Name = StringTable.zm(9489) + Guid.NewGuid().ToString();
        roleDefinition.Description = StringTable.zm(9582);
        roleDefinition.BasePermissions = SPBasePermissions.FullMask;
        // The definition is added to the web's collection before the assignment binds to it, and
        // web.Update then saves the changes.
        SPSecurity.RunWithElevatedPrivileges(() =>
        {
            web.RoleDefinitions.Add(roleDefinition);
            SPRoleAssignment roleAssignment = new SPRoleAssignment(user);
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
            web.RoleAssignments.Add(roleAssignment);
            web.Update();
            LogHelper.LogInfo(StringTable.zm(3905), new object[]
            {
                roleDefinition.Name
            });
        });
        return roleDefinition;
    }

    /// <summary>
    /// Rewrites a lookup value carrying a source item ID into one carrying the target item's ID.
    /// The value must contain the configured separator and split into exactly two non-empty parts,
    /// otherwise it comes back unchanged. The first part is matched against stored source IDs in
    /// the list with GUID listId: for src-7 with text Title and a matching target item 15, the
    /// result is 15, the separator and Title. When no item matches the result is empty, which
    /// clears the lookup.
    /// </summary>
    internal static string ResolveLookupValue(SPWeb web, string listId, string value)
    {
        if (!value.Contains(StringTable.zm(12534)))
        {
            return value;
        }
        string[] array = value.Split(Talnelio.Common.StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length != 2)
        {
            return value;
        }
        string sourceId = array[0];
        string fieldValue = array[1];
        SPListItem splistItem = SharePointHelper.FindItemBySourceId(web, listId, sourceId);
        if (splistItem != null)
        {
            return splistItem.ID.ToString() + StringTable.zm(12534) + fieldValue;
        }
        return string.Empty;
    }

    /// <summary>
    /// Same rewrite as ResolveLookupValue, but searches the given list directly instead of finding
    /// it by GUID in a web.
    /// </summary>
    internal static string ResolveLookupValueByList(SPWeb web, SPList list, string value)
    {
        if (!value.Contains(StringTable.zm(12534)))
        {
            return value;
        }
        string[] array = value.Split(Talnelio.Common.StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length != 2)
        {
            return value;
        }
        string sourceId = array[0];
        string fieldValue = array[1];
        SPListItem splistItem = SharePointHelper.FindListItemBySourceId(list, sourceId);
        if (splistItem != null)
        {
            return splistItem.ID.ToString() + StringTable.zm(12534) + fieldValue;
        }
        return string.Empty;
    }

    /// <summary>
    /// Recognizes a lookup that points at the item itself and rebuilds it with the item's own ID.
    /// It applies only to saved items with an ID above zero whose field targets either a configured
    /// self-reference token or the item's own list by GUID. The value must split into at least two
    /// parts whose first equals a configured marker, ignoring case; the result is the item ID, the
    /// separator and the second part. Every other case returns false with an empty result.
    /// </summary>
    private static bool TryGetSelfLookupValue(SPListItem item, SPFieldLookup field, string value, out string result)
    {
        result = string.Empty;
        if (item.ID <= 0)
        {
            return false;
        }
        if (string.Compare(field.LookupList, StringTable.zm(8044), true) != 0)
        {
            // Utils.IsGuid is tested first so new Guid never receives text that is not a GUID.
            if (!Utils.IsGuid(field.LookupList) || !object.Equals(new Guid(field.LookupList), item.ParentList.ID))
            {
                return false;
            }
        }
        string[] array = value.Split(Talnelio.Common.StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length > 1 && string.Compare(array[0], StringTable.zm(8033), true) == 0)
        {
            result = string.Concat(item.ID, StringTable.zm(12534), array[1]);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Turns a value of the form label|guid into a lookup value headed by the ID that
    /// GetWssIdByTermId returns for that term on this item. A value that does not split into
    /// exactly two non-empty parts returns empty; a second part that is not a GUID throws
    /// FormatException. The whole original value, label and GUID both, follows the ID and the
    /// separator.
    /// </summary>
    private static string ResolveTermValue(SPListItem item, string value)
    {
        string[] array = value.Split(Talnelio.Common.StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
        if (array.Length != 2)
        {
            return string.Empty;
        }
        Guid termId = new Guid(array[1]);
        return string.Concat(DataUtils.GetIOC<IUtilities>().GetWssIdByTermId(item, termId), StringTable.zm(12534), value);
    }

    /// <summary>
    /// Reads a collection from a configured web property, deserialized with WCFUtils, and returns
    /// the generator stored under GUID id, serialized back to XML and prefixed by id and a
    /// configured separator. The two callers here cut this text at its first '#'. A missing
    /// property or key returns empty. Any failure, including an id that is not a GUID, is logged
    /// with the web URL and rethrown.
    /// </summary>
    public static string GetSourceXml(SPWeb web, string id)
    {
        string result;
        try
        {
            LogHelper.LogInfo(StringTable.zm(8035), new object[]
            {
                web.Url,
                id
            });
            LogHelper.LogInfo(StringTable.zm(7353), new object[]
            {
                web.Url,
                web.Properties.Count
            });
            if (web.Properties.ContainsKey(StringTable.zm(6791)))
            {
                SourceXmlGeneratorCollection sourceXmlGeneratorCollection = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[StringTable.zm(6791)]);
                Guid key = new Guid(id);
                SourceXmlGenerator sourceXmlGenerator;
                if (sourceXmlGeneratorCollection.TryGetValue(key, out sourceXmlGenerator))
                {
                    return id + StringTable.zm(7371) + Utils.SerializeToXml(sourceXmlGenerator);
                }
            }
            result = string.Empty;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.zm(7373), new object[]
            {
                web.Url,
                ex
            });
            throw;
        }
        return result;
    }

    /// <summary>
    /// Deserializes the list's stored generator from GetSourceXml as
    /// SPS2003BaseListSourceXmlGenerator; empty source text returns null.
    /// </summary>
    public static SPS2003BaseListSourceXmlGenerator GetBaseListGenerator(SPWeb web, SPList list)
    {
        string text = SharePointHelper.GetSourceXml(web, list.ID.ToString());
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        // Everything up to and including the first '#' is dropped; with no '#', IndexOf gives -1
        // and the whole text is kept.
        text = text.Substring(text.IndexOf('#') + 1);
        return Utils.DeserializeFromXml<SPS2003BaseListSourceXmlGenerator>(text);
    }

    /// <summary>
    /// Returns the inner text of a configured node under the root of the list's stored generator
    /// XML. Empty source or a missing node returns empty, and malformed XML throws XmlException
    /// from LoadXml.
    /// </summary>
    private static string GetListSourceNodeText(SPWeb web, SPList list)
    {
        string text = SharePointHelper.GetSourceXml(web, list.ID.ToString());
        if (!string.IsNullOrEmpty(text))
        {
            text = text.Substring(text.IndexOf('#') + 1);
        }
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(text);
        XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(7223));
        if (xmlNode == null)
        {
            return string.Empty;
        }
        return xmlNode.InnerText;
    }

    /// <summary>
    /// Returns the inner text of a configured node under the root of xml, or empty for empty input,
    /// no root or no node. Malformed XML throws from LoadXml rather than returning empty.
    /// </summary>
    public static string ExtractXmlNodeText(string xml)
    {
        string result;
        if (string.IsNullOrEmpty(xml))
        {
            result = string.Empty;
        }
        else
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            if (xmlDocument.DocumentElement == null)
            {
                result = string.Empty;
            }
            else
            {
                XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(7223));
                result = ((xmlNode == null) ? string.Empty : xmlNode.InnerText);
            }
        }
        return result;
    }

    /// <summary>
    /// Same as ExtractXmlNodeText with a different configured XPath.
    /// </summary>
    public static string ExtractXmlNodeTextAlt(string xml)
    {
        string result;
        if (string.IsNullOrEmpty(xml))
        {
            result = string.Empty;
        }
        else
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            if (xmlDocument.DocumentElement == null)
            {
                result = string.Empty;
            }
            else
            {
                XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(7195));
                result = ((xmlNode == null) ? string.Empty : xmlNode.InnerText);
            }
        }
        return result;
    }

    /// <summary>
    /// Finds the list by GUID in web and hands the search to FindListItemBySourceId. Any exception,
    /// such as an id that is not a GUID or a list that cannot be opened, is logged and turned into
    /// null, so callers see it the same as a missing item.
    /// </summary>
    private static SPListItem FindItemBySourceId(SPWeb web, string listId, string sourceId)
    {
        SPListItem result;
        try
        {
            SPList splist = web.Lists[new Guid(listId)];
            if (splist == null)
            {
                LogHelper.LogInfo(StringTable.zm(7199), new object[0]);
                result = null;
            }
            else
            {
                result = SharePointHelper.FindListItemBySourceId(splist, sourceId);
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.zm(7283), new object[]
            {
                ex
            });
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Scans a list for the first item whose stored XML, kept under a configured property-bag key,
    /// holds a node whose text equals sourceId ignoring case. Discussion boards are read through an
    /// SPQuery with extra view attributes and a configured query, other lists through list.Items.
    /// Items without the key are skipped and items without the node are logged. Malformed XML in
    /// any one item throws, and the catch then returns null for the whole search.
    /// </summary>
    private static SPListItem FindListItemBySourceId(SPList list, string sourceId)
    {
        try
        {
            SPListItemCollection items;
            if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
            {
                SPQuery spquery = new SPQuery();
                spquery.ViewAttributes = spquery.ViewAttributes + StringTable.zm(7255);
                spquery.Query = StringTable.zm(7613);
                items = list.GetItems(spquery);
            }
            else
            {
                items = list.Items;
            }
            LogHelper.LogInfo(StringTable.zm(7575), new object[]
            {
                list.Items.Count
            });
            // The scan is linear and stops at the first match, so with duplicate source IDs the
            // earliest returned item wins.
            foreach (SPListItem splistItem in items)
            {
                if (!splistItem.Properties.ContainsKey(StringTable.zm(6791)))
                {
                    continue;
                }
                object obj = splistItem.Properties[StringTable.zm(6791)];
                LogHelper.LogInfo(StringTable.zm(7622), new object[]
                {
                    splistItem.Url,
                    obj
                });
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(obj.ToString());
                XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(7616));
                if (xmlNode != null)
                {
                    if (string.Compare(sourceId, xmlNode.InnerText, true) == 0)
                    {
                        LogHelper.LogInfo(StringTable.zm(7452), new object[]
                        {
                            splistItem.Url
                        });
                        return splistItem;
                    }
                }
                else
                {
                    LogHelper.LogInfo(StringTable.zm(7493), new object[]
                    {
                        splistItem.Url
                    });
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.zm(7283), new object[]
            {
                ex
            });
            return null;
        }
        return null;
    }

    /// <summary>
    /// Saves the item with the version check active; the mode is chosen in PublishIfNeeded.
    /// </summary>
    internal static void UpdateItem(SPListItem item)
    {
        SharePointHelper.PublishIfNeeded(item, false);
    }

    /// <summary>
    /// Saves an item in a mode that keeps its versioning state. In a versioned list that is not a
    /// document library, a published item, or a draft whose moderation status is not Draft, is
    /// saved with SystemUpdate(false), which writes without a new version. Otherwise lists with
    /// ForceCheckout go through UpdateInternal by reflection, and all others call
    /// UpdateOverwriteVersion inside a using scope of t. skipVersionCheck true goes straight to
    /// those last two paths.
    /// </summary>
    internal static void PublishIfNeeded(SPListItem item, bool skipVersionCheck)
    {
        bool systemUpdate = false;
        if (item.ParentList.BaseType != SPBaseType.DocumentLibrary && item.ParentList.EnableVersioning && !skipVersionCheck)
        {
            SPFileLevel level = item.Level;
            if (level == SPFileLevel.Published)
            {
                systemUpdate = true;
            }
            else if (level == SPFileLevel.Draft)
            {
                if (item.ModerationInformation == null)
                {
                    // Without moderation information, the field GetModerationStatus also reads is
                    // compared as text with 3, the value of SPModerationStatusType.Draft. A status
                    // of 2 differs, so SystemUpdate is chosen; a null field value throws
                    // NullReferenceException from ToString.
                    systemUpdate = string.Compare(item[StringTable.zm(4760)].ToString(), 3.ToString(), true, CultureInfo.InvariantCulture) != 0;
                }
                else
                {
                    systemUpdate = item.ModerationInformation.Status != SPModerationStatusType.Draft;
                }
            }
        }
        if (systemUpdate)
        {
            item.SystemUpdate(false);
            return;
        }
        if (item.ParentList.ForceCheckout)
        {
            // Arguments in order: bSystem false, bPreserveItemVersion true, Guid.Empty, bMigration
            // true, bPublish false, bNoVersion true, then bCheckOut, bCheckin, suppressAfterEvents
            // and bPreserveItemUIVersion all false.
            SharePointHelper.UpdateInternal(item, false, true, Guid.Empty, true, false, true, false, false, false, false);
            return;
        }
        using (new t())
        {
            item.UpdateOverwriteVersion();
        }
    }

    /// <summary>
    /// True when the item has a file and either the list uses moderation and the item is Approved,
    /// or the list uses minor versions and the file is at the Published level. Items without a
    /// file, as in lists that are not libraries, always return false.
    /// </summary>
    internal static bool RequiresVersionPublish(SPListItem item)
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
        if (parentList.EnableMinorVersions && item.File.Level == SPFileLevel.Published)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads a user and a date from values under two configured keys. The user may be an SPUser, a
    /// login string resolved through EnsureSiteUser, or an integer site user ID; failures in the
    /// last two are logged and leave user null, and any other type is ignored. The date may be a
    /// DateTime or a string; a string that does not parse throws FormatException to the caller.
    /// </summary>
    internal static void ExtractUserAndDate(SPWeb web, Dictionary<string, object> values, out SPUser user, out DateTime? date)
    {
        user = null;
        object value;
        if (values.TryGetValue(StringTable.zm(7027), out value))
        {
            if (value is SPUser)
            {
                user = (value as SPUser);
            }
            else if (value is string)
            {
                try
                {
                    user = SharePointHelper.EnsureSiteUser(web, value as string);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.zm(4842), new object[]
                    {
                        value,
                        web.Url,
                        ex
                    });
                }
            }
            else if (value is int)
            {
                try
                {
                    user = web.SiteUsers.GetByID((int)value);
                }
                catch (Exception ex2)
                {
                    LogHelper.LogInfo(StringTable.zm(4655), new object[]
                    {
                        value,
                        web.Url,
                        ex2
                    });
                }
            }
        }
        date = null;
        object dateValue;
        if (values.TryGetValue(StringTable.zm(6310), out dateValue))
        {
            if (dateValue is DateTime)
            {
                date = new DateTime?((DateTime)dateValue);
                return;
            }
            if (dateValue is string)
            {
                // web.Language is an LCID, so the same text can read as day-first or month-first
                // depending on the web; useUserOverride true lets the server's user settings for
                // that culture apply.
                date = new DateTime?(DateTime.Parse(dateValue as string, new CultureInfo((int)web.Language, true)));
            }
        }
    }

    /// <summary>
    /// Returns true when the item is not in a draft state. In a moderated list that means
    /// moderation information exists with any status but Draft, and null information gives false.
    /// Without moderation, a list with minor versions returns true unless the file level is Draft,
    /// while a list without minor versions, or an item without a file, returns false.
    /// </summary>
    internal static bool IsDraftVersion(SPListItem item)
    {
        SPList parentList = item.ParentList;
        if (parentList.EnableModeration)
        {
            SPModerationInformation moderationInformation = item.ModerationInformation;
            if (moderationInformation == null)
            {
                return false;
            }
            return moderationInformation.Status != SPModerationStatusType.Draft;
        }
        if (!parentList.EnableMinorVersions)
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
    /// Reads a boolean field, named by a configured string, from an item or item version, but only
    /// for lists built from the Events template; every other template returns false at once. Text
    /// that is not a boolean gives false through TryParse. T is compared exactly with SPListItem
    /// and SPListItemVersion, so any other T also returns false.
    /// </summary>
    internal static bool ReadCheckoutFlag<T>(SPListTemplateType templateType, T source)
    {
        bool result = false;
        if (templateType != SPListTemplateType.Events)
        {
            return result;
        }
        string value = string.Empty;
        int value2 = -1;
        try
        {
            if (typeof(T) == typeof(SPListItem))
            {
                SPListItem splistItem = source as SPListItem;
                value2 = splistItem.ID;
                value = splistItem.Url;
                // ToString on a missing or null field value throws; the catch logs the item ID and
                // URL and the result stays false.
                bool.TryParse(splistItem[StringTable.zm(6313)].ToString(), out result);
            }
            else if (typeof(T) == typeof(SPListItemVersion))
            {
                SPListItemVersion splistItemVersion = source as SPListItemVersion;
                value2 = splistItemVersion.ListItem.ID;
                value = splistItemVersion.Url;
                bool.TryParse(splistItemVersion[StringTable.zm(6313)].ToString(), out result);
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.zm(4626), new object[]
            {
                value2,
                value,
                ex
            });
        }
        return result;
    }

    /// <summary>
    /// Builds a field-to-value map for an item and passes it to ic with the ReadCheckoutFlag result
    /// for both flags. Page separators are skipped. A field that throws while read is logged and
    /// left out of the map, so the result can hold fewer entries than item.Fields.
    /// </summary>
    internal static Dictionary<string, object> GetItemFieldValues(SPListItem item)
    {
        bool flag = SharePointHelper.ReadCheckoutFlag<SPListItem>(item.ParentList.BaseTemplate, item);
        Dictionary<SPField, object> values = new Dictionary<SPField, object>();
        foreach (SPField spfield in item.Fields)
        {
            try
            {
                if (spfield.Type == SPFieldType.PageSeparator)
                {
                    continue;
                }
                object value = item[spfield.Id];
                SPFieldType type = spfield.Type;
                if (type.Equals(SPFieldType.Lookup))
                {
                    // A lookup goes to GetTaxonomyFieldValuesForDeployer when its TypeAsString
                    // matches either of two configured names ignoring case, or its FieldValueType
                    // name matches either of two others with a case-sensitive compare; a null
                    // result keeps the raw value.
                    if (string.Compare(spfield.TypeAsString, StringTable.zm(14081), true) == 0
                        || string.Compare(spfield.TypeAsString, StringTable.zm(14099), true) == 0
                        || string.Compare(spfield.FieldValueType.ToString(), StringTable.zm(6327)) == 0
                        || string.Compare(spfield.FieldValueType.ToString(), StringTable.zm(6386)) == 0)
                    {
                        object taxonomyValue = DataUtils.GetIOC<IUtilities>().GetTaxonomyFieldValuesForDeployer(item, spfield);
                        value = taxonomyValue ?? value;
                    }
                    else
                    {
                        SPFieldLookup lookupField = (SPFieldLookup)spfield;
                        string lookupList = lookupField.LookupList;
                        // Only string values containing the lookup separator, on fields that name
                        // a target list, are candidates for the date conversion.
                        if (!string.IsNullOrEmpty(lookupList) && value is string && value.ToString().Contains(StringTable.zm(12534)))
                        {
                            try
                            {
                                SPList lookupTarget = null;
                                // A configured token as LookupList means the field looks up into
                                // its own list.
                                if (string.Compare(lookupList, StringTable.zm(5034), StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    lookupTarget = item.ParentList;
                                }
                                else
                                {
                                    // A lookup into another web opens it through OpenWebById under
                                    // elevation; a same-web lookup reuses item.Web.
                                    SPWeb lookupWeb = (item.Web.ID != lookupField.LookupWebId) ? SharePointHelper.OpenWebById(item.Web.Site.Url, lookupField.LookupWebId) : item.Web;
                                    if (lookupWeb != null)
                                    {
                                        lookupTarget = lookupWeb.Lists[new Guid(lookupList)];
                                    }
                                }
                                if (lookupTarget != null)
                                {
                                    SPField targetField = lookupTarget.Fields.GetFieldByInternalName(lookupField.LookupField);
                                    object converted;
                                    // The conversion runs only when the target column is a
                                    // DateTime; any failure in this block is swallowed and the raw
                                    // value is kept.
                                    if (targetField != null && targetField.Type == SPFieldType.DateTime && SharePointHelper.TryConvertLookupDateToUtc(item, value, lookupField, out converted))
                                    {
                                        value = converted;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                // Add throws for a field already in the map; the catch below logs it and the first
                // value stays.
                values.Add(spfield, value);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(5039), new object[]
                {
                    spfield.Title,
                    spfield.InternalName,
                    item.ID,
                    item.ParentList.RootFolder.ServerRelativeUrl,
                    ex
                });
            }
        }
        // ic receives the checkout flag for both booleans here, while GetVersionFieldValues passes
        // true for the first.
        return SharePointHelper.ic(values, flag, flag);
    }

    /// <summary>
    /// Re-expresses a lookup value whose display text is a date as the lookup ID, the separator and
    /// that date converted from the web's regional time zone to UTC. result starts as the original
    /// value and is replaced only on success. Null or non-date display text returns false, and any
    /// exception from parsing or conversion also returns false.
    /// </summary>
    private static bool TryConvertLookupDateToUtc(SPListItem item, object value, SPFieldLookup field, out object result)
    {
        result = value;
        bool converted;
        try
        {
            SPFieldLookupValue spfieldLookupValue = (SPFieldLookupValue)field.GetFieldValue(value.ToString());
            if (spfieldLookupValue.LookupValue == null)
            {
                converted = false;
            }
            else if (Utils.IsDate(spfieldLookupValue.LookupValue, true))
            {
                // Convert.ToDateTime reads the text in the current thread culture, and
                // DateTime.ToString writes the UTC value back in that culture too.
                DateTime t = Convert.ToDateTime(spfieldLookupValue.LookupValue);
                result = spfieldLookupValue.LookupId.ToString() + StringTable.zm(12534) + item.Web.RegionalSettings.TimeZone.LocalTimeToUTC(t).ToString();
                converted = true;
            }
            else
            {
                converted = false;
            }
        }
        catch
        {
            converted = false;
        }
        return converted;
    }

    /// <summary>
    /// Builds the field-to-value map for an item version, reading each value by internal name and
    /// skipping page separators. When ReadCheckoutFlag is true the built-in start and end dates are
    /// converted from the web's regional time zone to UTC. Fields that throw are logged and left
    /// out. The map goes to ic with true as the first flag and the checkout flag as the second.
    /// </summary>
    internal static Dictionary<string, object> GetVersionFieldValues(SPListItemVersion version)
    {
        bool flag = SharePointHelper.ReadCheckoutFlag<SPListItemVersion>(version.ListItem.ParentList.BaseTemplate, version);
        Dictionary<SPField, object> values = new Dictionary<SPField, object>();
        foreach (SPField spfield in version.Fields)
        {
            try
            {
                if (spfield.Type == SPFieldType.PageSeparator)
                {
                    continue;
                }
                object value = version[spfield.InternalName];
                if (flag && (spfield.Id == SPBuiltInFieldId.StartDate || spfield.Id == SPBuiltInFieldId.EndDate))
                {
                    // The (DateTime) cast throws for a null value; the field is then logged and
                    // left out of the map.
                    value = version.ListItem.Web.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)value);
                }
                values.Add(spfield, value);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(5039), new object[]
                {
                    spfield.Title,
                    spfield.InternalName,
                    version.ListItem.ID,
                    version.ListItem.ParentList.RootFolder.ServerRelativeUrl,
                    ex
                });
            }
        }
        return SharePointHelper.ic(values, true, flag);
    }

    /// <summary>
    /// Parses value as a member of enum T, case-sensitively, and sets result only on success. Null
    /// or an unknown name returns false with result untouched. Enum.Parse also accepts numeric
    /// text, so 7 succeeds even when no member has that value; a T that is not an enum throws
    /// ArgumentException, caught as false.
    /// </summary>
    internal static bool TryParseEnum<T>(string value, ref T result)
    {
        try
        {
            if (value == null)
            {
                return false;
            }
            result = (T)((object)Enum.Parse(typeof(T), value));
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Walks a name and lower-cases the four characters after each _x, so _x00C4_ becomes _x00c4_;
    /// the escape is not turned into a character. When fewer than six characters remain from the x,
    /// the x itself is written as '_': a_x1 becomes a__1. Characters outside these runs are copied
    /// unchanged.
    /// </summary>
    internal static string DecodeXmlEscapedName(string name)
    {
        int length = name.Length;
        StringBuilder output = new StringBuilder(length);
        int index = 0;
        while (index < length)
        {
            // The length test guards name[index + 1], so a '_' in the last position is copied as
            // an ordinary character.
            if (name[index] == '_' && index < length - 1 && name[index + 1] == 'x')
            {
                output.Append(name[index++]);
                // index now points at the x; fewer than six characters from here cannot hold x,
                // four digits and a closing character.
                if (index > length - 6)
                {
                    output.Append('_');
                    index++;
                }
                else
                {
                    output.Append(name[index++]);
                }
                if (index < length)
                {
                    output.Append(char.ToLower(name[index++], CultureInfo.InvariantCulture));
                }
                if (index < length)
                {
                    output.Append(char.ToLower(name[index++], CultureInfo.InvariantCulture));
                }
                if (index < length)
                {
                    output.Append(char.ToLower(name[index++], CultureInfo.InvariantCulture));
                }
                if (index < length)
                {
                    output.Append(char.ToLower(name[index++], CultureInfo.InvariantCulture));
                }
            }
            // For an ordinary character this copies it; after a run it copies the character
            // following the four lower-cased ones, normally the closing '_', and the shared
            // index++ then steps past it.
            if (index < length)
            {
                output.Append(name[index]);
            }
            index++;
        }
        return output.ToString();
    }

    /// <summary>
    /// Cleans a content type name: trims whitespace and trailing periods, replaces a configured
    /// substring, turns each character in Constants.SPContentTypeInvalidCharacters into '_', and
    /// cuts names longer than 128 characters. With makeUnique a formatted counter is added until
    /// AvailableContentTypes has no match. On any exception the error is logged and the name as
    /// cleaned so far is returned.
    /// </summary>
    internal static string SanitizeContentTypeName(SPWeb web, string name, bool makeUnique)
    {
        try
        {
            name = name.Trim();
            name = name.TrimEnd(Talnelio.Common.StringSplits.Period);
            name = name.Replace(StringTable.zm(5861), StringTable.zm(6755));
            if (name.IndexOfAny(Constants.SPContentTypeInvalidCharacters) > -1)
            {
                char[] invalidContentTypeCharacters = Constants.SPContentTypeInvalidCharacters;
                foreach (char oldChar in invalidContentTypeCharacters)
                {
                    name = name.Replace(oldChar, '_');
                }
            }
            if (name.Length > 128)
            {
                // Substring(0, 127) leaves one character under the 128 limit, so a 130-character
                // name ends with 127.
                name = name.Substring(0, 127);
            }
            if (makeUnique)
            {
                string text = name;
                int counter = 1;
                // AvailableContentTypes also holds types inherited from parent webs, so those
                // names are avoided too. The counter starts at 1 and rises per clash, and the
                // formatted name is not measured again against the length limit.
                while (web.AvailableContentTypes[text] != null)
                {
                    text = string.Format(StringTable.zm(5880), name, counter++);
                }
                name = text;
            }
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Routine, StringTable.zm(5887), new object[]
            {
                ex
            });
        }
        return name;
    }

    /// <summary>
    /// Turns a name into a file leaf name: URL-decodes it, replaces each illegal leaf-name
    /// character with '_', replaces a configured substring, handles a configured marker at either
    /// end, and shortens names above 128 characters while keeping the extension where it can.
    /// message stays null when only illegal characters were replaced; otherwise it holds configured
    /// notes about what changed.
    /// </summary>
    internal static string MakeSafeFileName(string name, out string message, params char[] extraChars)
    {
        message = null;
        string text2 = Utils.UrlDecode(name);
        int num = Microsoft.SharePoint.Utilities.SPUrlUtility.IndexOfIllegalCharInUrlLeafName(text2);
        while (num > -1)
        {
            // Replace swaps every occurrence of the offending character at once and the search
            // restarts from the start, so the loop runs once per distinct illegal character.
            text2 = text2.Replace(text2[num], '_');
            num = Microsoft.SharePoint.Utilities.SPUrlUtility.IndexOfIllegalCharInUrlLeafName(text2);
        }
        name = text2;
        // message is set to a configured notice whenever the substring is present, and the loop
        // repeats until none is left.
        while (name.IndexOf(StringTable.zm(5861)) != -1)
        {
            message = StringTable.zm(5683);
            name = name.Replace(StringTable.zm(5861), StringTable.zm(5737));
        }
        string text3 = name.Trim();
        // A name starting with the configured marker loses its leading periods and gets another
        // configured string in front; the end is handled the same way below, and both cases set
        // the notice in message.
        if (text3.StartsWith(StringTable.zm(5737)))
        {
            message = StringTable.zm(5683);
            text3 = StringTable.zm(6755) + text3.TrimStart(Talnelio.Common.StringSplits.Period);
        }
        if (text3.EndsWith(StringTable.zm(5737)))
        {
            message = StringTable.zm(5683);
            text3 = text3.TrimEnd(Talnelio.Common.StringSplits.Period) + StringTable.zm(6755);
        }
        if (text3.Length <= 128)
        {
            return text3;
        }
        Log.WriteLine(LogLevel.Routine, StringTable.zm(5739), text3, new object[0]);
        // Shortening keeps the total at 128: for a 140-character name with a 5-character
        // extension, the base of 135 is cut to 123 and rejoined to 128. An extension above 128
        // cuts the whole name to 128, and an extension at least as long as the base rejoins both
        // and cuts at 128, which can shorten the extension itself.
        string extension = Path.GetExtension(text3);
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text3);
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
        // The length note is appended when earlier steps already set message, and stands alone
        // otherwise.
        if (message != null)
        {
            message += StringTable.zm(5699);
        }
        else
        {
            message = StringTable.zm(6073);
        }
        Log.WriteLine(LogLevel.Routine, StringTable.zm(6045), fileNameWithoutExtension, new object[0]);
        return text3;
    }

    /// <summary>
    /// Reads the moderation status field as text and casts the parsed integer to
    /// TSPModerationStatusType. A value that is missing, not a string, or not an integer becomes -1
    /// before the cast.
    /// </summary>
    internal static TSPModerationStatusType GetModerationStatus(SPListItem item)
    {
        int value;
        if (!int.TryParse(item[StringTable.zm(4760)] as string, out value))
        {
            value = -1;
        }
        return (TSPModerationStatusType)value;
    }

    /// <summary>
    /// Version counterpart of GetModerationStatus, with the same -1 for a missing or non-numeric
    /// value.
    /// </summary>
    internal static TSPModerationStatusType GetModerationStatusVersion(SPListItemVersion version)
    {
        int value;
        if (!int.TryParse(version[StringTable.zm(4760)] as string, out value))
        {
            value = -1;
        }
        return (TSPModerationStatusType)value;
    }

    /// <summary>
    /// True for discussion boards, detected either by base type or by list template.
    /// </summary>
    internal static bool IsDocumentLibraryType(SPList list)
    {
        return list.BaseType == SPBaseType.DiscussionBoard || list.BaseTemplate == SPListTemplateType.DiscussionBoard;
    }

    /// <summary>
    /// For a non-empty url, true when it starts with either of two configured prefixes, using
    /// culture-sensitive StartsWith. For an empty url the answer comes from the list's stored
    /// source XML: true when the node read by GetListSourceNodeText equals a configured value,
    /// ignoring case.
    /// </summary>
    internal static bool IsExcludedUrl(string url, SPWeb web, SPList list)
    {
        if (!url.Equals(string.Empty))
        {
            return url.StartsWith(StringTable.zm(6141)) || url.StartsWith(StringTable.zm(6134));
        }
        return string.Compare(SharePointHelper.GetListSourceNodeText(web, list), StringTable.zm(6093), true) == 0;
    }

    /// <summary>
    /// Builds a navigation node for web pointing at its root folder's welcome page, or a configured
    /// default page when none is set, under the web's server-relative URL. An empty title falls
    /// back to the web title and a null web returns null. The node is only built here, not added to
    /// any collection.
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
        string text = web.RootFolder.WelcomePage;
        if (string.IsNullOrEmpty(text))
        {
            text = StringTable.zm(6085);
        }
        // The final false marks the node as not external.
        return new SPNavigationNode(title, web.ServerRelativeUrl + StringTable.zm(10127) + text, false);
    }

    /// <summary>
    /// Adds a quick launch link for web to its parent through IUtilities, unless web has no parent,
    /// the parent uses shared navigation, or any check finds publishing on the root web, the
    /// parent, the site collection or web itself. SPException is logged and ignored. A
    /// FileNotFoundException thrown anywhere in the try makes the method add the link without the
    /// publishing checks.
    /// </summary>
    internal static void AddToQuickLaunch(SPWeb web)
    {
        SPWeb parentWeb = web.ParentWeb;
        if (parentWeb == null)
        {
            return;
        }
        LogHelper.LogInfo(StringTable.zm(6098), new object[]
        {
            web.Title,
            web.ParentWeb.Title
        });
        IUtilities instance = DataUtils.GetIOC<IUtilities>();
        // Shared navigation on the parent ends the method before any change.
        if (parentWeb.Navigation.UseShared)
        {
            return;
        }
        try
        {
            if (!RemoteDeployerService.IsPublishingWeb(web.Site.RootWeb) && !RemoteDeployerService.IsPublishingWeb(web.ParentWeb))
            {
                if (!SharePointHelper.HasPublishingInfrastructure(web.Site) && !SharePointHelper.HasPublishingFeature(web))
                {
                    SPNavigationNode spnavigationNode = SharePointHelper.CreateNavigationNode(web, web.Title);
                    instance.AddtoQuickLaunch(web, spnavigationNode);
                    LogHelper.LogInfo(StringTable.zm(5906), new object[]
                    {
                        web.Title,
                        web.ParentWeb.Title
                    });
                }
            }
        }
        catch (SPException ex)
        {
            LogHelper.LogInfo(StringTable.zm(5307), new object[]
            {
                web.Title,
                web.ParentWeb.Title,
                ex
            });
        }
        catch (FileNotFoundException)
        {
            // This path repeats the add with no publishing checks; an SPException from it is
            // logged like the one above.
            try
            {
                SPNavigationNode spnavigationNode2 = SharePointHelper.CreateNavigationNode(web, web.Title);
                instance.AddtoQuickLaunch(web, spnavigationNode2);
                LogHelper.LogInfo(StringTable.zm(5906), new object[]
                {
                    web.Title,
                    web.ParentWeb.Title
                });
            }
            catch (SPException ex2)
            {
                LogHelper.LogInfo(StringTable.zm(5307), new object[]
                {
                    web.Title,
                    web.ParentWeb.Title,
                    ex2
                });
            }
        }
    }

    /// <summary>
    /// Decides whether a type counts as simple: primitives, decimal, DateTime, string, byte[], Uri,
    /// XmlQualifiedName, TimeSpan, Guid, the Enum and ValueType base types, XmlElement and
    /// XmlNode[] do; object, Array, concrete enums and every other type do not. A nullable such as
    /// int? ends at false because its type code is Object.
    /// </summary>
    internal static bool IsSimpleType(Type type)
    {
        // Enums are ruled out first because Type.GetTypeCode returns an enum's underlying integer
        // code, which the switch would otherwise accept.
        if (type.IsEnum)
        {
            return false;
        }
        TypeCode typeCode = Type.GetTypeCode(type);
        switch (typeCode)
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
                // Here the type code is Object or another code outside the list, such as DBNull,
                // and the result is false unless one of the checks below matches.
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

    /// <summary>
    /// Asks IUtilities whether exception is a list data validation failure and, when it is, logs it
    /// and throws FaultException&lt;ExceptionDetail&gt; with the message IUtilities supplied. When
    /// it is not, the method returns normally, so the caller must still handle or rethrow the
    /// original exception.
    /// </summary>
    internal static void ThrowListValidationFault(Guid listId, string listTitle, Exception exception)
    {
        string text;
        if (DataUtils.GetIOC<IUtilities>().HandleListDataValidationException(exception, out text))
        {
            LogHelper.LogInfo(StringTable.zm(5325), new object[]
            {
                listTitle,
                listId,
                text,
                exception
            });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), text);
        }
    }

    /// <summary>
    /// Deletes each web part on the page whose runtime type full name equals a configured name,
    /// ignoring case. Each delete is tried on its own: a failure is logged with the title, or the
    /// ID when the title is null, and the others continue. A null manager does nothing, and an
    /// outer failure is only logged.
    /// </summary>
    internal static void RemoveCopiedWebParts(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager manager)
    {
        if (manager != null)
        {
            try
            {
                List<Microsoft.SharePoint.WebPartPages.WebPart> value = new List<Microsoft.SharePoint.WebPartPages.WebPart>(manager.WebParts.Count);
                // Matches are collected first and deleted in a second loop so WebParts is not
                // changed while it is being enumerated.
                foreach (Microsoft.SharePoint.WebPartPages.WebPart webPart in manager.WebParts)
                {
                    string fullName = webPart.GetType().FullName;
                    if (string.Compare(fullName, StringTable.zm(5131), true) == 0)
                    {
                        value.Add(webPart);
                    }
                }
                foreach (Microsoft.SharePoint.WebPartPages.WebPart webPart2 in value)
                {
                    try
                    {
                        manager.DeleteWebPart(webPart2);
                        LogHelper.LogInfo(StringTable.zm(5242), new object[]
                        {
                            webPart2.Title
                        });
                    }
                    catch (Exception ex)
                    {
                        string title = webPart2.Title;
                        if (title == null)
                        {
                            title = webPart2.ID;
                        }
                        LogHelper.LogInfo(StringTable.zm(5213), new object[]
                        {
                            title,
                            ex
                        });
                    }
                }
            }
            catch (Exception ex2)
            {
                LogHelper.LogInfo(StringTable.zm(5565), new object[]
                {
                    ex2
                });
            }
        }
    }

    /// <summary>
    /// Rewrites link and image URLs in an HTML fragment through the ILinkResolver for resolverType,
    /// returning the new HTML and whether every attribute resolution succeeded. HTML with any parse
    /// error comes back unchanged with false. Nodes marked by IsExcludedNode are left alone, and a
    /// failure on one node is swallowed so the rest still run. Any other exception returns the
    /// original HTML with false.
    /// </summary>
    public static bool ResolveLinksInHtml(string html, string resolverType, string sourceUrl, string targetUrl, out string resultHtml)
    {
        bool result = true;
        string targetItemUrl = null;
        string innerTargetUrl = null;
        string imageTargetUrl = null;
        bool result2;
        try
        {
            ILinkResolver linkResolver = LinkResolverFactory.GetLinkResolver(resolverType);
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            // OptionOutputOriginalCase keeps tag and attribute names in their source case when
            // Save writes the document.
            htmlDocument.OptionOutputOriginalCase = true;
            // The loop body returns on the first parse error, so the loop works as a test for any
            // error at all.
            foreach (HtmlParseError htmlParseError in htmlDocument.ParseErrors)
            {
                resultHtml = html;
                return false;
            }
            HtmlNodeCollection htmlNodeCollection = htmlDocument.DocumentNode.SelectNodes(StringTable.zm(5602));
            if (htmlNodeCollection != null)
            {
                foreach (HtmlNode htmlNode in ((IEnumerable<HtmlNode>)htmlNodeCollection))
                {
                    try
                    {
                        if (SharePointHelper.IsExcludedNode(htmlNode))
                        {
                            continue;
                        }
                        HtmlAttribute htmlAttribute = htmlNode.Attributes[StringTable.zm(5629)];
                        string value = htmlAttribute.Value;
                        // Values starting with a configured prefix are left as they are and do not
                        // affect the result flag.
                        if (value.StartsWith(StringTable.zm(7371)))
                        {
                            continue;
                        }
                        // The resolver sees the whole value, fragment included; only when it holds
                        // exactly one '#' is the part after it appended to the resolved URL.
                        string[] array = htmlAttribute.Value.Split(new char[]
                        {
                            '#'
                        });
                        // result is ANDed with each call, so one failed link makes the method
                        // return false while later links are still rewritten. targetItemUrl is
                        // declared once outside the loop and passed by ref, so each call starts
                        // from the value the previous link left.
                        result &= linkResolver.TryGetMatchingTargetItemUrl(htmlAttribute.Value, sourceUrl, targetUrl, ref targetItemUrl);
                        if (array.Length == 2)
                        {
                            targetItemUrl = string.Concat(targetItemUrl, StringTable.zm(7371), array[1]);
                        }
                        htmlAttribute.Value = targetItemUrl;
                        // The attribute was just set to targetItemUrl, so the equality inside
                        // IsMatchingPageUrl holds and the choice rests on the resolver type and
                        // the URL's fifth segment.
                        if (resolverType == StringTable.zm(5618) && SharePointHelper.IsMatchingPageUrl(htmlAttribute.Value, targetItemUrl))
                        {
                            htmlAttribute.Value = SharePointHelper.RebuildTargetUrl(htmlAttribute.Value, targetItemUrl, sourceUrl, targetUrl);
                        }
                        else
                        {
                            htmlAttribute.Value = targetItemUrl;
                        }
                        if (htmlNode.FirstChild != null)
                        {
                            string innerHtml = Utils.UrlDecode(htmlNode.FirstChild.InnerHtml);
                            string innerText = Utils.UrlDecode(htmlNode.FirstChild.InnerText);
                            value = Utils.UrlDecode(value);
                            // When the link's first child shows the original URL as text, that
                            // text is rewritten too, comparing URL-decoded forms. The replaced
                            // span runs from a configured marker in the inner text to the end of
                            // the URL: with the marker at 4 and the URL at 10 with length 20,
                            // count is 10 + 20 - 4 = 26 and Substring(4, 26) is resolved. Without
                            // the marker the decoded URL alone is used.
                            if (!string.IsNullOrEmpty(targetItemUrl) && innerHtml.Contains(value))
                            {
                                string linkText = value;
                                int start = innerText.IndexOf(StringTable.zm(7766));
                                int count = innerText.IndexOf(value) + value.Length - start;
                                if (start >= 0 && count > 0)
                                {
                                    linkText = innerText.Substring(start, count);
                                }
                                // This call does not change result, and innerTargetUrl carries
                                // over between nodes like targetItemUrl.
                                linkResolver.TryGetMatchingTargetItemUrl(linkText, ref innerTargetUrl);
                                // The decoded inner HTML is written back with the link text
                                // swapped, so any other encoded text in the child is stored
                                // decoded.
                                htmlNode.FirstChild.InnerHtml = innerHtml.Replace(linkText, innerTargetUrl);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Image nodes come from a second configured XPath; their configured attribute is
            // resolved with the two-argument resolver form and the outcome also joins result.
            HtmlNodeCollection htmlNodeCollection2 = htmlDocument.DocumentNode.SelectNodes(StringTable.zm(5581));
            if (htmlNodeCollection2 != null)
            {
                foreach (HtmlNode htmlNode2 in ((IEnumerable<HtmlNode>)htmlNodeCollection2))
                {
                    try
                    {
                        if (SharePointHelper.IsExcludedNode(htmlNode2))
                        {
                            continue;
                        }
                        HtmlAttribute htmlAttribute2 = htmlNode2.Attributes[StringTable.zm(5593)];
                        // A node without the attribute throws NullReferenceException here and is
                        // skipped by the empty catch.
                        result &= linkResolver.TryGetMatchingTargetItemUrl(htmlAttribute2.Value, ref imageTargetUrl);
                        htmlAttribute2.Value = imageTargetUrl;
                    }
                    catch
                    {
                    }
                }
            }
            StringBuilder stringBuilder = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(stringBuilder))
            {
                htmlDocument.Save(stringWriter);
            }
            resultHtml = stringBuilder.ToString();
            result2 = result;
        }
        catch
        {
            resultHtml = html;
            result2 = false;
        }
        return result2;
    }

    /// <summary>
    /// True when the node has a configured attribute whose value equals a configured string
    /// exactly, case included; a missing attribute means the node is not excluded.
    /// </summary>
    private static bool IsExcludedNode(HtmlNode node)
    {
        HtmlAttribute htmlAttribute = node.Attributes[StringTable.zm(5597)];
        if (htmlAttribute != null && htmlAttribute.Value == StringTable.zm(5413))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only when url equals targetItemUrl and the segment at index 4 of url split on '/',
    /// lower-cased, equals a configured string; for a/b/c/d/e/f that segment is e. A URL with fewer
    /// than five segments throws IndexOutOfRangeException, which the catch turns into false. Only
    /// the URL is lower-cased, so only a lower-case configured string can match.
    /// </summary>
    private static bool IsMatchingPageUrl(string url, string targetItemUrl)
    {
        bool result = false;
        if (url == targetItemUrl)
        {
            try
            {
                if (url.Split(new char[]
                {
                    '/'
                })[4].ToLower() == StringTable.zm(5434))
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
    /// Keeps the last segment of url, from its final '/', and places it after the folder of
    /// targetUrl; for a url ending in /x.aspx the kept part is /x.aspx. The folder ends where a
    /// configured suffix starts when targetUrl ends with it, else at the last occurrence of another
    /// configured string, both ignoring case. When that string is absent LastIndexOf gives -1,
    /// Substring throws, and the catch logs and returns targetItemUrl. Empty sourceUrl or targetUrl
    /// logs an error and returns url unchanged.
    /// </summary>
    private static string RebuildTargetUrl(string url, string targetItemUrl, string sourceUrl, string targetUrl)
    {
        if (!string.IsNullOrEmpty(sourceUrl) && !string.IsNullOrEmpty(targetUrl))
        {
            try
            {
                string text = url.Substring(url.LastIndexOf('/'));
                if (targetUrl.EndsWith(StringTable.zm(5429), StringComparison.InvariantCultureIgnoreCase))
                {
                    url = targetUrl.Substring(0, targetUrl.LastIndexOf(StringTable.zm(5429), StringComparison.InvariantCultureIgnoreCase)) + text;
                }
                else
                {
                    url = targetUrl.Substring(0, targetUrl.LastIndexOf(StringTable.zm(5401), StringComparison.InvariantCultureIgnoreCase)) + text;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, StringTable.zm(5486), StringTable.zm(5488), new object[]
                {
                    targetItemUrl,
                    ex
                });
                url = targetItemUrl;
            }
        }
        else
        {
            Log.WriteLine(LogLevel.Error, StringTable.zm(5459), StringTable.zm(2724), new object[]
            {
                url
            });
        }
        return url;
    }

    /// <summary>
    /// True when the wiki home page feature is active on the web; a null web or any lookup error is
    /// logged through the catch and gives false.
    /// </summary>
    internal static bool HasWikiHomeFeature(SPWeb web)
    {
        try
        {
            return web.Features[Constants.WikiPageHomePageFeatureId] != null;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo(StringTable.zm(2695), new object[]
            {
                ex
            });
        }
        return false;
    }

    /// <summary>
    /// True when the publishing feature is active on the web; a null web returns false without a
    /// lookup, and errors are logged and give false.
    /// </summary>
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
            LogHelper.LogInfo(StringTable.zm(2771), new object[]
            {
                ex
            });
        }
        return false;
    }

    /// <summary>
    /// Site collection counterpart of HasPublishingFeature for the publishing infrastructure
    /// feature, with the same null and error handling.
    /// </summary>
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
            LogHelper.LogInfo(StringTable.zm(2680), new object[]
            {
                ex
            });
        }
        return false;
    }

    /// <summary>
    /// Activates a web-scoped feature with force set to true when it is not yet active. Returns
    /// true both after activation and when it was already active, the latter also setting
    /// alreadyActive. Any failure is logged with the web title and returns false with alreadyActive
    /// left false.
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
            LogHelper.LogInfo(StringTable.zm(2972), new object[]
            {
                web.Title,
                ex
            });
        }
        return false;
    }

    /// <summary>
    /// Site collection counterpart of TryActivateWebFeature, logging the site URL on failure.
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
            LogHelper.LogInfo(StringTable.zm(3027), new object[]
            {
                site.Url,
                ex
            });
        }
        return false;
    }

    /// <summary>
    /// Same as EnsureHttpContextFor without browser capabilities.
    /// </summary>
    public static void EnsureHttpContext(SPWeb web)
    {
        SharePointHelper.EnsureHttpContextFor(web, false);
    }

    /// <summary>
    /// Makes sure HttpContext.Current exists and holds web under a configured Items key, for
    /// SharePoint calls that read the current HTTP context outside a web request. A missing context
    /// is replaced by one built from a request for web.Url with an empty file name and query, whose
    /// response writes to TextWriter.Null; an existing context is kept. Every exception is
    /// swallowed, so the caller cannot tell whether the context was set.
    /// </summary>
    public static void EnsureHttpContextFor(SPWeb web, bool withBrowser)
    {
        try
        {
            HttpContext current = HttpContext.Current;
            if (current == null)
            {
                HttpRequest httpRequest = new HttpRequest(string.Empty, web.Url, string.Empty);
                // With withBrowser an empty HttpBrowserCapabilities is attached; a failure there
                // is logged and the context is still created without it.
                if (withBrowser)
                {
                    try
                    {
                        httpRequest.Browser = new HttpBrowserCapabilities();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(StringTable.zm(2931), new object[]
                        {
                            ex
                        });
                    }
                }
                HttpContext.Current = new HttpContext(httpRequest, new HttpResponse(TextWriter.Null));
            }
            // The Items entry is only set when empty, so the first web stored in a context stays
            // even when later calls pass a different web.
            if (HttpContext.Current.Items[StringTable.zm(2285)] == null)
            {
                HttpContext.Current.Items[StringTable.zm(2285)] = web;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clears HttpContext.Current for the thread whoever created it, including the context of a
    /// real request.
    /// </summary>
    public static void ClearHttpContext()
    {
        HttpContext.Current = null;
    }

    /// <summary>
    /// Copies each nullable regional setting from metaData onto web.RegionalSettings when it has a
    /// value that differs from the current one; null entries leave the current setting in place.
    /// Nothing here calls web.Update, so saving the changes is up to the caller.
    /// </summary>
    internal static void ApplyRegionalSettings(SPWeb web, SourceSiteCustomMetaData metaData)
    {
        uint? num = metaData.Locale;
        if (num != null)
        {
            uint localeId = web.RegionalSettings.LocaleId;
            num = metaData.Locale;
            if (localeId != num.Value)
            {
                SPRegionalSettings regionalSettings = web.RegionalSettings;
                num = metaData.Locale;
                regionalSettings.LocaleId = num.Value;
            }
        }
        short? num4 = metaData.Collation;
        if (num4 != null)
        {
            short collation = web.RegionalSettings.Collation;
            num4 = metaData.Collation;
            if (collation != num4.Value)
            {
                SPRegionalSettings regionalSettings2 = web.RegionalSettings;
                num4 = metaData.Collation;
                regionalSettings2.Collation = num4.Value;
            }
        }
        ushort? num5 = metaData.TimeZone;
        if (num5 != null)
        {
            ushort id = web.RegionalSettings.TimeZone.ID;
            num5 = metaData.TimeZone;
            if (id != num5.Value)
            {
                SPTimeZone timeZone = web.RegionalSettings.TimeZone;
                num5 = metaData.TimeZone;
                // The time zone is changed by setting ID on the existing SPTimeZone object rather
                // than replacing the object.
                timeZone.ID = num5.Value;
            }
        }
        num4 = metaData.CalendarType;
        if (num4 != null)
        {
            short calendarType = web.RegionalSettings.CalendarType;
            num4 = metaData.CalendarType;
            if (calendarType != num4.Value)
            {
                SPRegionalSettings regionalSettings3 = web.RegionalSettings;
                num4 = metaData.CalendarType;
                regionalSettings3.CalendarType = num4.Value;
            }
        }
        num4 = metaData.AdjustHijriDays;
        if (num4 != null)
        {
            short adjustHijriDays = web.RegionalSettings.AdjustHijriDays;
            num4 = metaData.AdjustHijriDays;
            if (adjustHijriDays != num4.Value)
            {
                SPRegionalSettings regionalSettings4 = web.RegionalSettings;
                num4 = metaData.AdjustHijriDays;
                regionalSettings4.AdjustHijriDays = num4.Value;
            }
        }
        // ShowWeeks and Time24 are not nullable in metaData and are assigned on every call, even
        // when unchanged.
        web.RegionalSettings.ShowWeeks = metaData.ShowWeeks;
        num4 = metaData.AlternateCalendarType;
        if (num4 != null)
        {
            short alternateCalendarType = web.RegionalSettings.AlternateCalendarType;
            num4 = metaData.AlternateCalendarType;
            if (alternateCalendarType != num4.Value)
            {
                SPRegionalSettings regionalSettings5 = web.RegionalSettings;
                num4 = metaData.AlternateCalendarType;
                regionalSettings5.AlternateCalendarType = num4.Value;
            }
        }
        num4 = metaData.WorkDays;
        if (num4 != null)
        {
            short workDays = web.RegionalSettings.WorkDays;
            num4 = metaData.WorkDays;
            if (workDays != num4.Value)
            {
                SPRegionalSettings regionalSettings6 = web.RegionalSettings;
                num4 = metaData.WorkDays;
                regionalSettings6.WorkDays = num4.Value;
            }
        }
        num = metaData.FirstDayOfWeek;
        if (num != null)
        {
            uint firstDayOfWeek = web.RegionalSettings.FirstDayOfWeek;
            num = metaData.FirstDayOfWeek;
            if (firstDayOfWeek != num.Value)
            {
                SPRegionalSettings regionalSettings7 = web.RegionalSettings;
                num = metaData.FirstDayOfWeek;
                regionalSettings7.FirstDayOfWeek = num.Value;
            }
        }
        num4 = metaData.FirstWeekOfYear;
        if (num4 != null)
        {
            short firstWeekOfYear = web.RegionalSettings.FirstWeekOfYear;
            num4 = metaData.FirstWeekOfYear;
            if (firstWeekOfYear != num4.Value)
            {
                SPRegionalSettings regionalSettings8 = web.RegionalSettings;
                num4 = metaData.FirstWeekOfYear;
                regionalSettings8.FirstWeekOfYear = num4.Value;
            }
        }
        num4 = metaData.WorkDayStartHour;
        if (num4 != null)
        {
            short workDayStartHour = web.RegionalSettings.WorkDayStartHour;
            num4 = metaData.WorkDayStartHour;
            if (workDayStartHour != num4.Value)
            {
                SPRegionalSettings regionalSettings9 = web.RegionalSettings;
                num4 = metaData.WorkDayStartHour;
                regionalSettings9.WorkDayStartHour = num4.Value;
            }
        }
        num4 = metaData.WorkDayEndHour;
        if (num4 != null)
        {
            short workDayEndHour = web.RegionalSettings.WorkDayEndHour;
            num4 = metaData.WorkDayEndHour;
            if (workDayEndHour != num4.Value)
            {
                SPRegionalSettings regionalSettings10 = web.RegionalSettings;
                num4 = metaData.WorkDayEndHour;
                regionalSettings10.WorkDayEndHour = num4.Value;
            }
        }
        web.RegionalSettings.Time24 = metaData.Time24;
    }

    /// <summary>
    /// Builds a map from one attribute of each field node, read into staticName, to another, read
    /// into name, keeping only pairs whose texts differ case-sensitively and the first pair seen
    /// for a key. A second map with every pair, later ones overwriting, goes to
    /// FieldsWithDiffInternalAndStaticName, whose results overwrite or add to the first map. Nodes
    /// with fewer than two attributes are skipped; a node lacking either named attribute throws
    /// NullReferenceException.
    /// </summary>
    public static Dictionary<string, string> GetFieldNameMappings(string webUrl, Guid listId, string fieldsXml)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(fieldsXml);
        XmlNodeList xmlNodeList = xmlDocument.SelectNodes(StringTable.zm(2302));
        IUtilities utilities = DataUtils.GetIOC<IUtilities>();
        Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
        foreach (XmlNode xmlNode in xmlNodeList)
        {
            if (xmlNode.Attributes.Count < 2)
            {
                continue;
            }
            string staticName = xmlNode.Attributes[StringTable.zm(2267)].Value;
            string name = xmlNode.Attributes[StringTable.zm(2244)].Value;
            if (string.Compare(staticName, name, false) != 0 && !dictionary.ContainsKey(staticName))
            {
                dictionary.Add(staticName, name);
            }
            dictionary2[staticName] = name;
        }
        foreach (KeyValuePair<string, string> keyValuePair in utilities.FieldsWithDiffInternalAndStaticName(webUrl, listId, dictionary2))
        {
            dictionary[keyValuePair.Key] = keyValuePair.Value;
        }
        return dictionary;
    }

    /// <summary>
    /// Deserializes sourceXml as SiteSourceXmlGenerator and returns its SourceInfoStoreType, or
    /// empty when deserialization yields null.
    /// </summary>
    internal static string GetSourceInfoStoreType(string sourceXml)
    {
        SiteSourceXmlGenerator siteSourceXmlGenerator = Utils.DeserializeFromXml<SiteSourceXmlGenerator>(sourceXml);
        if (siteSourceXmlGenerator != null)
        {
            return siteSourceXmlGenerator.SourceInfoStoreType;
        }
        return string.Empty;
    }

    /// <summary>
    /// Looks for a role definition by running an XPath, built from name between two configured
    /// strings, over the collection's Xml. A match gives true; no match or any exception gives
    /// false.
    /// </summary>
    public static bool RoleDefinitionExists(SPWeb web, string name)
    {
        bool result;
        try
        {
            XPathDocument xpathDocument = new XPathDocument(new StringReader(web.RoleDefinitions.Xml));
            result = ((xpathDocument.CreateNavigator().SelectSingleNode(StringTable.zm(2258) + name + StringTable.zm(2081)) != null));
        }
        catch
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Same check as RoleDefinitionExists, over the site groups' Xml.
    /// </summary>
    public static bool SiteGroupExists(SPWeb web, string name)
    {
        bool result;
        try
        {
            XPathDocument xpathDocument = new XPathDocument(new StringReader(web.SiteGroups.Xml));
            result = ((xpathDocument.CreateNavigator().SelectSingleNode(StringTable.zm(2084) + name + StringTable.zm(2081)) != null));
        }
        catch
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Replaces the value under a second configured key (held in parentId) with the ID of a
    /// matching item in list. It needs three configured keys present, the first holding 3, 4 or a
    /// non-integer, a fourth key absent or empty, and non-empty source XML with its configured node
    /// and a non-empty parentId. parentId and the node text, joined by a configured separator, form
    /// the key for FindItemBySourceKey. A match stores that item's ID and copies its fourth field
    /// into values; no match clears the second and third keys.
    /// </summary>
    private static void ResolveParentItemReference(IDictionary<string, object> values, SPList list)
    {
        if (!values.ContainsKey(StringTable.zm(2100)) || !values.ContainsKey(StringTable.zm(2062)) || !values.ContainsKey(StringTable.zm(2065)))
        {
            return;
        }
        int num;
        // A failed TryParse does not return, so a non-numeric first value carries on like 3 or 4.
        if (int.TryParse(Convert.ToString(values[StringTable.zm(2100)]), out num) && num != 4 && num != 3)
        {
            return;
        }
        // A non-empty value under the fourth key stops the method before any lookup.
        if (values.ContainsKey(StringTable.zm(2158)) && !string.IsNullOrEmpty(Convert.ToString(values[StringTable.zm(2158)])))
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[StringTable.zm(6791)])))
        {
            return;
        }
        object sourceXml = values[StringTable.zm(6791)];
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(sourceXml.ToString());
        if (xmlDocument.DocumentElement == null)
        {
            return;
        }
        XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(2146));
        if (xmlNode == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(Convert.ToString(values[StringTable.zm(2062)])))
        {
            return;
        }
        object parentId = values[StringTable.zm(2062)];
        // For parentId 12 and node text t, the key is 12, the separator and t, matched
        // case-insensitively by FindItemBySourceKey.
        string key = parentId.ToString() + StringTable.zm(15031) + xmlNode.InnerText;
        SPListItem splistItem = SharePointHelper.FindItemBySourceKey(list, key);
        if (splistItem == null)
        {
            values[StringTable.zm(2062)] = string.Empty;
            values[StringTable.zm(2065)] = string.Empty;
            return;
        }
        values[StringTable.zm(2062)] = splistItem.ID;
        if (values.ContainsKey(StringTable.zm(2158)))
        {
            values[StringTable.zm(2158)] = splistItem[StringTable.zm(2158)];
            return;
        }
        values.Add(StringTable.zm(2158), splistItem[StringTable.zm(2158)]);
    }

    /// <summary>
    /// Returns the first item in list whose stored XML gives two configured node texts that, joined
    /// by the configured separator, equal key ignoring case. Items without the property, a root
    /// element or either node are skipped. Malformed XML in any item throws XmlException to the
    /// caller, and the scan may read every item in list.Items.
    /// </summary>
    private static SPListItem FindItemBySourceKey(SPList list, string key)
    {
        foreach (SPListItem item in list.Items)
        {
            if (!item.Properties.ContainsKey(StringTable.zm(6791)))
            {
                continue;
            }
            object obj = item.Properties[StringTable.zm(6791)];
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(obj.ToString());
            if (xmlDocument.DocumentElement == null)
            {
                continue;
            }
            XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(7616));
            XmlNode xmlNode2 = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(2146));
            if (xmlNode == null || xmlNode2 == null)
            {
                continue;
            }
            if (string.Compare(xmlNode.InnerText + StringTable.zm(15031) + xmlNode2.InnerText, key, true) == 0)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets time zone values in values. Two configured keys must be present and empty and three
    /// others present and non-null; otherwise nothing changes. If the first flag parses true, the
    /// first empty key gets the time zone ID. If the integer key equals 1, the second empty key
    /// gets a configured constant when the other flag is true, or the formatted time zone
    /// information when it is not. Flags that do not parse count as false.
    /// </summary>
    private static void ApplyEventTimeZone(IDictionary<string, object> values, SPTimeZone timeZone)
    {
        object obj;
        if (!values.TryGetValue(StringTable.zm(2160), out obj) || !string.IsNullOrEmpty(Convert.ToString(obj)))
        {
            return;
        }
        if (!values.TryGetValue(StringTable.zm(2121), out obj) || !string.IsNullOrEmpty(Convert.ToString(obj)))
        {
            return;
        }
        object obj2;
        if (!values.TryGetValue(StringTable.zm(2114), out obj2) || obj2 == null)
        {
            return;
        }
        object obj3;
        if (!values.TryGetValue(StringTable.zm(6313), out obj3) || obj3 == null)
        {
            return;
        }
        object obj4;
        if (!values.TryGetValue(StringTable.zm(2100), out obj4) || obj4 == null)
        {
            return;
        }
        bool flag;
        bool.TryParse(Convert.ToString(obj2), out flag);
        if (flag)
        {
            values[StringTable.zm(2160)] = timeZone.ID;
        }
        int num;
        int.TryParse(Convert.ToString(obj4), out num);
        if (num == 1)
        {
            bool flag2;
            bool.TryParse(Convert.ToString(obj3), out flag2);
            if (flag2)
            {
                values[StringTable.zm(2121)] = StringTable.zm(2142);
            }
            else
            {
                values[StringTable.zm(2121)] = SharePointHelper.FormatTimeZoneInformation(timeZone.Information);
            }
        }
    }

    /// <summary>
    /// Builds text from the time zone's bias, daylight bias and, when present, the standard and
    /// daylight transition dates, then closes it with a configured string. On an exception the
    /// error is logged and the partly built text is returned.
    /// </summary>
    private static string FormatTimeZoneInformation(SPTimeZoneInformation information)
    {
        StringBuilder stringBuilder = new StringBuilder();
        try
        {
            stringBuilder.AppendFormat(StringTable.zm(2508), information.Bias);
            stringBuilder.AppendFormat(StringTable.zm(2363), information.DaylightBias);
            SPSystemTime spsystemTime = information.StandardDate;
            // A Month of 0 in these Windows-style time structures means there is no such
            // transition, so that part is left out.
            if (spsystemTime.Month != 0)
            {
                stringBuilder.AppendFormat(StringTable.zm(2400), SharePointHelper.FormatSystemTime(information.StandardDate));
            }
            spsystemTime = information.DaylightDate;
            if (spsystemTime.Month != 0)
            {
                stringBuilder.AppendFormat(StringTable.zm(2369), SharePointHelper.FormatSystemTime(information.DaylightDate));
            }
            stringBuilder.Append(StringTable.zm(3746));
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Error, StringTable.zm(8638), StringTable.zm(3762), new object[]
            {
                ex
            });
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Formats a transition time as month, day-of-week name and week-of-month name, then as a
    /// DateTime built from its parts. Day serves both as the week number and as the day of the
    /// month, and a Year of 0 takes the current year. For Month 3, DayOfWeek 0, Day 2 and Hour 2,
    /// the names for 0 and 2 are written and DateTime(current year, 3, 2, 2, 0, 0) is formatted
    /// with a configured pattern. A Day of 0 makes the constructor throw, caught by
    /// FormatTimeZoneInformation.
    /// </summary>
    private static string FormatSystemTime(SPSystemTime time)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendFormat(StringTable.zm(3823), time.Month, SharePointHelper.GetDayOfWeekName(time.DayOfWeek), SharePointHelper.GetWeekOfMonthName(time.Day));
        int year;
        if (time.Year == 0)
            year = DateTime.Now.Year;
        else
            year = time.Year;
        DateTime dateTime = new DateTime(year, (int)time.Month, (int)time.Day, (int)time.Hour, (int)time.Minute, (int)time.Second);
        stringBuilder.AppendFormat(StringTable.zm(3629), dateTime.ToString(StringTable.zm(3586)));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Maps 0 to 6 to configured day names in order; any other number gives empty text.
    /// </summary>
    private static string GetDayOfWeekName(ushort dayOfWeek)
    {
        switch (dayOfWeek)
        {
            case 0:
                return StringTable.zm(3608);
            case 1:
                return StringTable.zm(3611);
            case 2:
                return StringTable.zm(3614);
            case 3:
                return StringTable.zm(3601);
            case 4:
                return StringTable.zm(3604);
            case 5:
                return StringTable.zm(3607);
            case 6:
                return StringTable.zm(3690);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Maps 1 to 5 to configured week names; 0 and any number above 5 give empty text.
    /// </summary>
    private static string GetWeekOfMonthName(ushort week)
    {
        switch (week)
        {
            case 1:
                return StringTable.zm(3693);
            case 2:
                return StringTable.zm(3683);
            case 3:
                return StringTable.zm(3706);
            case 4:
                return StringTable.zm(3696);
            case 5:
                return StringTable.zm(3703);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Rewrites a JSON list of related-item references so each points at its target counterpart
    /// and, for a saved item, adds a reference back to the item on each target. An entry without
    /// web and list IDs is keyed by a configured node of sourceXml plus its item ID, and is skipped
    /// when sourceXml is empty; other entries are keyed by list ID plus item ID. Entries the
    /// resolver cannot map are dropped, and any exception empties the whole result.
    /// </summary>
    private static string ResolveRelatedItems(SPListItem item, string value, string resolverType, string sourceXml)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        string result = string.Empty;
        string targetItemUrl = null;
        try
        {
            ILinkResolver linkResolver = LinkResolverFactory.GetLinkResolver(resolverType);
            RelatedItemValueList relatedItemValueList = JsonConvert.DeserializeObject<RelatedItemValueList>(value);
            RelatedItemValueList relatedItemValueList2 = new RelatedItemValueList();
            foreach (RelatedItemsValue relatedItemsValue in relatedItemValueList)
            {
                string lookupItemColumnIdentifier;
                if (string.IsNullOrEmpty(relatedItemsValue.WebId) && string.IsNullOrEmpty(relatedItemsValue.ListId))
                {
                    if (string.IsNullOrEmpty(sourceXml))
                    {
                        continue;
                    }
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(sourceXml);
                    lookupItemColumnIdentifier = xmlDocument.DocumentElement.SelectSingleNode(StringTable.zm(2146)).InnerText + StringTable.zm(3660) + relatedItemsValue.ItemId;
                }
                else
                {
                    lookupItemColumnIdentifier = relatedItemsValue.ListId + StringTable.zm(3660) + relatedItemsValue.ItemId;
                }
                if (linkResolver.TryGetMatchingTargetItemUrl(lookupItemColumnIdentifier, ref targetItemUrl))
                {
                    RelatedItemsValue relatedItemsValue2 = new RelatedItemsValue();
                    // The resolved URL must split on DoubleHash into web ID, list ID and item ID;
                    // with fewer than three parts the index throws and the whole result is lost.
                    // The IDs are lower-cased, as CreateRelatedItemValue also writes them.
                    string[] array = targetItemUrl.Split(Talnelio.Common.StringSplits.DoubleHash, 3, StringSplitOptions.None);
                    relatedItemsValue2.WebId = array[0].ToLower();
                    relatedItemsValue2.ListId = array[1].ToLower();
                    relatedItemsValue2.ItemId = array[2].ToLower();
                    relatedItemValueList2.Add(relatedItemsValue2);
                    // Back-links are written only for saved items; an ID of 0 has nothing to point
                    // back to.
                    if (item.ID != 0)
                    {
                        try
                        {
                            SPListItem targetItem = SharePointHelper.GetRelatedTargetItem(item.Web, relatedItemsValue2);
                            if (targetItem != null)
                            {
                                try
                                {
                                    RelatedItemsValue backLink = SharePointHelper.CreateRelatedItemValue(item);
                                    SharePointHelper.AddRelatedItem(targetItem, backLink);
                                }
                                finally
                                {
                                    // The target's web came from AllWebs in GetRelatedTargetItem
                                    // and is disposed here after the write, whether it succeeded
                                    // or not.
                                    targetItem.Web.Dispose();
                                }
                            }
                        }
                        catch (Exception linkException)
                        {
                            Log.WriteLine(LogLevel.Error, StringTable.zm(8638), StringTable.zm(3663), new object[]
                            {
                                value,
                                linkException
                            });
                            // Rethrowing sends the failure to the outer catch, so one failed
                            // back-link empties the result for every entry.
                            throw;
                        }
                    }
                }
            }
            result = JsonConvert.SerializeObject(relatedItemValueList2);
        }
        catch (Exception ex)
        {
            Log.WriteLine(LogLevel.Error, StringTable.zm(8638), StringTable.zm(3975), new object[]
            {
                value,
                ex
            });
        }
        return result;
    }

    /// <summary>
    /// Opens the target item named by a related-item reference. Empty web or list GUIDs return
    /// null, and IDs that are not GUIDs throw FormatException. A missing list, or one without the
    /// configured related-items field, returns null after disposing the web opened here.
    /// </summary>
    private static SPListItem GetRelatedTargetItem(SPWeb web, RelatedItemsValue value)
    {
        Guid guid = new Guid(value.WebId);
        if (guid == Guid.Empty)
        {
            return null;
        }
        Guid guid2 = new Guid(value.ListId);
        if (guid2 == Guid.Empty)
        {
            return null;
        }
        // AllWebs returns a new web. It stays open for the returned item; the caller disposes it
        // through the item's Web.
        SPWeb spweb = web.Site.AllWebs[guid];
        if (spweb == null)
        {
            return null;
        }
        SPList splist = spweb.Lists[guid2];
        if (splist == null)
        {
            spweb.Dispose();
            return null;
        }
        if (!splist.Fields.ContainsField(StringTable.zm(6947)))
        {
            spweb.Dispose();
            return null;
        }
        // ItemId goes through Convert.ToInt32, so a non-numeric value throws FormatException.
        return splist.GetItemById(Convert.ToInt32(value.ItemId));
    }

    /// <summary>
    /// Builds a reference to item with its web and list GUIDs formatted by a configured specifier
    /// and lower-cased, and its ID in decimal; a null item gives null.
    /// </summary>
    private static RelatedItemsValue CreateRelatedItemValue(SPListItem item)
    {
        if (item == null)
        {
            return null;
        }
        RelatedItemsValue result = new RelatedItemsValue();
        result.WebId = item.Web.ID.ToString(StringTable.zm(4056)).ToLower();
        result.ListId = item.ParentList.ID.ToString(StringTable.zm(4056)).ToLower();
        result.ItemId = item.ID.ToString();
        return result;
    }

    /// <summary>
    /// Appends value to the item's configured JSON related-items field and saves with
    /// SystemUpdate(false), which writes without a new version. An empty field starts a new list.
    /// No check is made for an equal entry already present, so two calls add two. Without the field
    /// nothing changes.
    /// </summary>
    private static void AddRelatedItem(SPListItem item, RelatedItemsValue value)
    {
        SPField field = item.Fields.GetFieldByInternalName(StringTable.zm(6947));
        if (field == null)
        {
            return;
        }
        string text = Convert.ToString(item[StringTable.zm(6947)]);
        RelatedItemValueList relatedItemValueList;
        if (string.IsNullOrEmpty(text))
        {
            relatedItemValueList = new RelatedItemValueList();
        }
        else
        {
            relatedItemValueList = JsonConvert.DeserializeObject<RelatedItemValueList>(text);
        }
        relatedItemValueList.Add(value);
        item[StringTable.zm(6947)] = JsonConvert.SerializeObject(relatedItemValueList);
        item.SystemUpdate(false);
    }

    /// <summary>
    /// Hands the view to the IUtilities instance from DataUtils.GetIOC; no work happens here.
    /// </summary>
    internal static void FixCalendarRecurrence(SPView view)
    {
        DataUtils.GetIOC<IUtilities>().FixRecurrenceOnCalenderView(view);
    }
}
