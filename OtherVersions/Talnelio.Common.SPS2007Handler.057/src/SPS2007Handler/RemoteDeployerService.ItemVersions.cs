/*
 * Implements service operations that read and change SharePoint content for a remote client: the
 * full version history of a list item, a site group's name, description and owner, localized
 * resource strings for every language that GetLanguages returns, URL existence checks, item
 * deletion, and reading or replacing web property bag entries. Most operations open an SPWeb
 * through SharePointUtils.OpenWebByUrl and release it in a finally block through
 * DisposeWebAndSite. Failures normally reach the client as FaultException<ExceptionDetail>, but
 * UrlExists reports every failure as false. DeleteListItemById calls UrlExists in a loop to find a
 * free temporary name, and ReplaceSubkeyInWebPropertyBag runs SetGeneratorForWebUrl on a helper
 * thread and waits for it.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using HtmlAgilityPack;
    using Ionic.Zip;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.CmsMigration.Common;
    using Microsoft.SharePoint.CmsMigration.Publishing;
    using Microsoft.SharePoint.Publishing;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.Office.DocumentManagement.DocumentSets;
    using Microsoft.SharePoint.WebPartPages;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.DirectoryServices;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.ApplicationServices;
    using System.Web.Services;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Talnelio.Common;
    using Talnelio.Common.CommonProductSharePoint;
    using Talnelio.Common.Crypto;
    using Talnelio.Common.HtmlTidy;
    using Talnelio.Common.LinkResolver;
    using Talnelio.Common.License;
    using Talnelio.Common.Net3;
    using Talnelio.Common.SPS2001;
    using Talnelio.Common.SPS2001.SDC;
    using Talnelio.Common.SPS2007;
    using Talnelio.Common.SPS2007.SDC;
    using Talnelio.Common.SPS2007LicenseService;
    using Talnelio.Common.SPS2007Handler;
    using Talnelio.Common.SPS2013LicenseService;
    using Talnelio.Common.Threading;
    using Talnelio.Common.ZipClass;
    using Url2BucketLib;
    using Talnelio.Common.FileSystem;
    using CalneNia;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using System.ServiceModel;
    using Microsoft.Office.InfoPath.Server.Administration;
    using Microsoft.Office.DocumentManagement.MetadataNavigation;
    using Microsoft.SharePoint.Client.Taxonomy;
    using Microsoft.Office.DocExpServer;
    using System.Web.Configuration;
    using AutoMappings;
    using Talnelio.Common.Reports;
    using Talnelio.Common.ServiceClientManager;
    using System.ServiceModel.Security;
    using Microsoft.Office.DocumentManagement.MetadataNavigation.Navigation;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Gets the item versions.
        /// </summary>
        /// <param name="itemRequest">The item request.</param>
        /// <returns></returns>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public ItemVersionsResponse GetItemVersions(ListItemRequest itemRequest)
        {
            // Declared before the try so the finally block can pass it to DisposeWebAndSite on
            // every exit path, including when validation throws before any web has been opened.
            SPWeb web = null;
            try
            {
                string webUrl = itemRequest.WebUrl;
                Guid listId = itemRequest.ListId;
                int itemId = itemRequest.ItemId;
                // Each failed check throws an ArgumentException whose message is the parameter
                // name, and the outer catch turns it into a fault carrying that same message.
                if (string.IsNullOrEmpty(webUrl))
                {
                    throw new ArgumentException("webUrl");
                }
                if (listId.Equals(Guid.Empty))
                {
                    throw new ArgumentException("listId");
                }
                if (itemId <= 0)
                {
                    throw new ArgumentException("itemId");
                }
                LogHelper.LogInfo("GetItemVersions: itemId {0}, listId {1}, webUrl {2}", itemId, listId, webUrl);

                SPListItem item = null;
                //
                // Get version objects
                //
                web = SharePointUtils.OpenWebByUrl(webUrl);
                // GetItemElevated returns null when the id is not in the list, and that case is
                // raised as a DeploymentException, which also reaches the client as a fault.
                item = SharePointUtils.GetItemElevated(web.Lists[listId], itemId);
                if (item == null)
                {
                    //
                    // Item not found
                    //
                    throw new DeploymentException("item");
                }

                // The capacity is Versions.Count + 1, for the live item plus one entry per history
                // version. Because the loop skips the version that matches the live item, 3
                // versions usually give 3 entries: the current one plus 2 older ones.
                ItemVersionsResponse response =
                    new ItemVersionsResponse()
                    {
                        ItemVersionsMetadata = new List<ItemMetadata>(item.Versions.Count + 1)
                    };
                //
                // Add current Version information
                //
                bool isDocument = (item.File != null);
                // FileRef holds a server-relative path, and MakeFullUrl prefixes it with the
                // site's scheme and host so the client gets an absolute URL.
                string itemUrl = item.Web.Site.MakeFullUrl(((string)item[SPBuiltInFieldId.FileRef]).ToString());
                // The live item uses its Title as the name, the file length as the size for
                // documents and 0 for plain list items, and the full current field values.
                ItemMetadata itemMetadata = new ItemMetadata(item.ID, itemUrl, item[SPBuiltInFieldId.Title] as string, isDocument ? item.File.Length : 0)
                {
                    ModerationStatus = SharePointUtils.GetModerationStatus(item),
                    CheckInComment = isDocument ? item.File.CheckInComment : string.Empty,
                    Properties = SharePointUtils.GetItemFieldValues(item)
                };
                // The current version is added first, so index 0 of ItemVersionsMetadata always
                // describes the live item, whatever happens to the history below.
                response.ItemVersionsMetadata.Add(itemMetadata);

                // With one or zero versions there is no history beyond the live item, so the
                // response holds only entry 0.
                if (item.Versions.Count > 1)
                {
                    SPListItemVersionCollection allVersions = item.Versions;

                    // A failure anywhere in this block is logged and the response is returned with
                    // the entries already collected, so a broken history never fails the whole
                    // call.
                    try
                    {
                        Dictionary<string, SPFileVersion> fileVersions = null;
                        // fileVersions exists only for documents and stays null for plain list
                        // items; every later use is guarded by the same item.File check.
                        if (item.File != null)
                        {
                            fileVersions = new Dictionary<string, SPFileVersion>();
                        }

                        LogHelper.LogInfo("Retrieved all item version objects", allVersions.Count);
                        //
                        // Create a mapping of SPFileVersions by VersionLabel
                        //
                        if (item.File != null)
                        {
                            // File versions are indexed by label, such as "1.0" or "2.1", so each
                            // list-item version can be matched to its file version. A duplicate
                            // label makes Dictionary.Add throw, and the inner catch then returns
                            // only the current entry.
                            foreach (SPFileVersion version in item.File.Versions)
                            {
                                fileVersions.Add(version.VersionLabel, version);
                            }
                        }

                        foreach (SPListItemVersion version in allVersions)
                        {
                            // This skips the history version whose VersionId equals the item's
                            // current Version value, because entry 0 already covers it. VersionId
                            // is major*512+minor, so version 2.1 is 1025.
                            if ((int)item[SPBuiltInFieldId.Version] != version.VersionId)
                            {
                                // The history values are rewritten so that a version reports its
                                // creator and creation time as its editor and modification time.
                                // Each overwrite happens only when both the target key and the
                                // source key are present, and a missing source leaves the target
                                // value unchanged.
                                var properties = SharePointUtils.GetVersionFieldValues(version);
                                if (properties.ContainsKey(SPBuiltInFieldId.Editor.ToString()))
                                {
                                    object tempValue;
                                    if (properties.TryGetValue(SPBuiltInFieldId.Author.ToString(), out tempValue))
                                    {
                                        properties[SPBuiltInFieldId.Editor.ToString()] = tempValue;
                                    }
                                }

                                // Same rule for dates: Modified takes the value stored under
                                // Created, keyed by the built-in field GUID in string form.
                                if (properties.ContainsKey(SPBuiltInFieldId.Modified.ToString()))
                                {
                                    object tempValue;
                                    if (properties.TryGetValue(SPBuiltInFieldId.Created.ToString(), out tempValue))
                                    {
                                        properties[SPBuiltInFieldId.Modified.ToString()] = tempValue;
                                    }
                                }

                                // Unlike the GUID-keyed replacements above, this key and the next
                                // one are internal field names, so they match only when
                                // GetVersionFieldValues produces entries under those names.
                                if (properties.ContainsKey("_Created"))
                                {
                                    object tempValue;
                                    if (properties.TryGetValue(SPBuiltInFieldId.Created.ToString(), out tempValue))
                                    {
                                        properties["_Created"] = tempValue;
                                    }
                                }

                                if (properties.ContainsKey("Modified_x0020_By"))
                                {
                                    object tempValue;
                                    if (properties.TryGetValue("Author", out tempValue))
                                    {
                                        properties["Modified_x0020_By"] = tempValue;
                                    }
                                }

                                // By default the version URL is the item's own FileRef made
                                // absolute, the size is 0 and the comment is empty. Plain list
                                // items and unmatched labels keep these defaults.
                                string itemVersionUrl = item.Web.Site.MakeFullUrl(((object)version["FileRef"]).ToString());
                                long versionSize = 0;
                                String checkInComment = string.Empty;

                                //
                                // Document items only
                                //
                                if (item.File != null)
                                {
                                    // A per-version try: if one file version cannot be read, it is
                                    // logged, that entry keeps its defaults and the loop goes on
                                    // to the remaining versions.
                                    try
                                    {
                                        SPFileVersion fileVersion = null;
                                        if (fileVersions.TryGetValue(version.VersionLabel, out fileVersion))
                                        {
                                            versionSize = fileVersion.Size;
                                            // SPFileVersion.Url is relative to the web and points
                                            // under _vti_history, so it is appended to the web URL
                                            // after any trailing slash is trimmed to avoid a
                                            // double separator.
                                            itemVersionUrl = item.Web.Url.TrimEnd(StringSplits.Slash) + "/" + fileVersion.Url;
                                            checkInComment = fileVersion.CheckInComment;
                                            // Only keys that are already present are overwritten,
                                            // so version properties never gain fields they did not
                                            // have. The history key receives the check-in comment,
                                            // and both size keys receive the file version's size.
                                            if (properties.ContainsKey("vti_versionhistory"))
                                            {
                                                properties["vti_versionhistory"] = checkInComment;
                                            }

                                            if (properties.ContainsKey("vti_filesize"))
                                            {
                                                properties["vti_filesize"] = versionSize;
                                            }

                                            if (properties.ContainsKey("_SourceFileSize"))
                                            {
                                                properties["_SourceFileSize"] = versionSize;
                                            }
                                        }
                                        else
                                        {
                                            // An unmatched label leaves the defaults in place. The
                                            // DeploymentException is created only to give the log
                                            // entry a message and is not thrown.
                                            LogHelper.LogInfo("Version label {0} not found at FileVersion collection | {1}", version.VersionLabel, new DeploymentException("versionNotFoundAt"));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.LogInfo("Failed to get FileVersion for version label {0} | {1}", version.VersionLabel, ex);
                                    }
                                }

                                // History entries use the version label as their name, where entry
                                // 0 uses the item Title, and they carry the rewritten properties.
                                var versionMetadata = new ItemMetadata(item.ID, itemVersionUrl, version.VersionLabel, versionSize)
                                {
                                    ModerationStatus = SharePointUtils.GetVersionModerationStatus(version),
                                    CheckInComment = checkInComment,
                                    Properties = properties
                                };
                                response.ItemVersionsMetadata.Add(versionMetadata);
                            }
                        }
                        return response;
                    }
                    catch (Exception ex)
                    {
                        // The partial response is returned: entry 0 plus any history entries added
                        // before the failure.
                        LogHelper.LogInfo("Failed to get Versions for object: {0} | {1}", item.Url, ex);
                        return response;
                    }
                }
                return response;
            }
            catch (Exception exc)
            {
                // Validation errors, a missing item and failures opening the web all end here and
                // reach the client as a fault with the original message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
        /// <summary>
        /// Update data of a group/user
        /// </summary>
        /// <param name="siteUrl">The site url.</param>
        /// <param name="groupId">The group id.</param>
        /// <param name="newName">The group new name.</param>
        /// <param name="newDescription">The group new description.</param>
        /// <param name="newOwnerId">The group new owner id (must be an existent user).</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateGroupData(string siteUrl, int groupId, string newName, string newDescription, int newOwnerId)
        {
            SPGroupCollection spGroups = null;
            SPUserCollection spUsers = null;
            SPGroup group = null;
            SPWeb web = null;

            try
            {
                LogHelper.LogInfo("UpdateGroupData: siteUrl {0}, groupId {1}", siteUrl, groupId);

                // Both the site groups and all users of the site collection are kept, because the
                // owner id is tried first as a user and then as a group.
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                spGroups = web.SiteGroups;
                spUsers = web.AllUsers;

                // If GetByID throws an SPException instead of returning null, the catch block
                // below also logs every site group's id and name to help diagnose the bad id.
                group = spGroups.GetByID(groupId);

                if (group == null)
                {
                    throw new DeploymentException("groupIdNoLongerExists", groupId);
                }

                LogHelper.LogInfo("Updating permissions for Group/User: {0}", group.Name);

                // update group|user name
                group.Name = newName;
                // update group|user description
                group.Description = TextUtils.StripHtmlTags(newDescription);

                // get owner
                SPMember owner = null;

                // Owner lookup: first as a user. If that throws, the same id is tried as a group,
                // since both are SPMember. If both throw, owner stays null and the group keeps its
                // existing owner.
                try
                {
                    owner = spUsers.GetByID(newOwnerId);
                    if (owner != null)
                    {
                        LogHelper.LogInfo("Site User not found by id: {0}", newOwnerId);
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        owner = spGroups.GetByID(newOwnerId);
                        if (owner != null)
                        {
                            LogHelper.LogInfo("Site User not found by id: {0}", newOwnerId);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // A null owner is only logged. Name and description are still updated, so the call
                // succeeds without changing the owner.
                if (owner == null)
                {
                    LogHelper.LogInfo("Owner no longer exists in target");
                }
                else
                {
                    // update group|user owner
                    group.Owner = owner;
                }

                // update
                group.Update();

                //
                // Update Description
                //
                SPListItem item = SharePointUtils.GetItemElevated(web.SiteUserInfoList, groupId);
                // group.Update() has already saved the name, description and owner, so a failure
                // from here on still leaves those changes in place. The user information list
                // entry shares the group id; its Notes field receives the description with its
                // HTML kept, while group.Description received the tag-stripped text. A missing
                // entry is only logged.
                if (item == null)
                {
                    LogHelper.LogInfo("Could not find info for role item");
                }
                else
                {
                    item[SPBuiltInFieldId.Notes] = newDescription;
                    item.Update();
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Exception at UpdateGroupData, groupId '{0}': {1}", groupId, ex);

                // For SPException failures with an open web, every site group is listed before the
                // fault is thrown. Every path through this catch ends in a FaultException.
                if ((ex is SPException) && (web != null))
                {
                    LogHelper.LogInfo("Did not find Site Group, printing all:", siteUrl);

                    foreach (SPGroup g in web.SiteGroups)
                    {
                        LogHelper.LogInfo("id: {0},  name: {1}", g.ID, g.Name);
                    }
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
        /// <summary>
        /// Gets the string resources.
        /// </summary>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPStringResource GetStringResources()
        {
            try
            {
                LogHelper.LogInfo("GetStringResources called");
                // A fixed set of 16 resource names, each looked up once for every language.
                string[] resourceList = new string[] {"PSURLCouldNotBeOpenedErrorMsg",
                    "ErrorPublishingUpdateNavigationOverride",
                    "ErrorPublishingUpdateCurrentNavRelativeUrl",
                    "PSUpdateNavigationTitleLog",
                    "PSUpdateNavigationDescriptionError",
                    "PSUpdateNavigationDescriptionLog",
                    "PSPageLayoutDoesNotExistErrorMsg",
                    "PSPageContentTypeDoesNotExistErrorMsg",
                    "ErrorPublishingPageMigrationFailed",
                    "ErrorPublishingPageMigrationComplete",
                    "ErrorPublishingApplyingContentTypeFailed",
                    "ErrorPublishingApplyingContentTypeSuccess",
                    "ErrorFailedToDeletePublishingPage",
                    "ErrorRedirectionPageForPublishingPage",
                    "ErrorFailedToDeletePublishingPageLayout",
                    "ErrorRedirectionPageForPublishingPageLayout"};

                List<TSPLanguage> languages = GetLanguages();
                // The constructor receives the language count and the name count. With 2 languages
                // the nested loops make 2 × 16 = 32 Add calls.
                SPStringResource returnResult = new SPStringResource(
                    languages.Count,
                    resourceList.Length);

                foreach (var currLanguage in languages)
                {
                    // CultureInfo.GetCultureInfo throws for an LCID that .NET does not know, and
                    // that failure becomes a fault for the whole call instead of skipping one
                    // language.
                    CultureInfo culture = CultureInfo.GetCultureInfo(currLanguage.LCID);

                    foreach (string resourceName in resourceList)
                    {
                        // Each string is resolved in that culture and stored under both the
                        // resource name and the LCID, so the client can look up any name in any
                        // returned language.
                        returnResult.Add(resourceName, SPResource.GetString(culture, resourceName), currLanguage.LCID);
                    }
                }

                return returnResult;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Exception in GetStringResources() | {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        /// <summary>
        /// Returns true if given URL is occupied by an object
        /// </summary>
        /// <param name="url">A url to check.</param>
        /// <returns>
        /// true or false if the url exists or not.
        /// </returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UrlExists(string url)
        {
            SPWeb web = null;
            try
            {
                // The ArgumentNullException thrown here is caught by the general catch below, so
                // an empty URL returns false rather than an error.
                if (string.IsNullOrEmpty(url))
                {
                    LogHelper.LogInfo("Supplied URL is empty, thus false");
                    throw new ArgumentNullException("url");
                }

                // The web is opened from the same URL being checked, and GetObject resolves that
                // URL inside it. A null result means nothing occupies the URL.
                web = SharePointUtils.OpenWebByUrl(url);
                if (web.GetObject(url) == null)
                {
                    return false;
                }

                return true;
            }
            catch (FileNotFoundException)
            {
                //Ignore it, it only means that there is no file there
                LogHelper.LogInfo("There is no file at url '{0}'", url);
                // A missing file is an expected outcome here and is reported as false.
                return false;
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo("Failed when trying to check url '{0}' status | {1}", url ?? "Null Url.", exc);
                // Any other failure, including a web that cannot be opened, also returns false.
                // false therefore means "not found or could not be checked", and callers such as
                // DeleteListItemById treat it as free.
                return false;
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
        /// <summary>
        /// Deletes a document by it's ListId and ItemId
        /// </summary>
        /// <param name="webUrl">The web URL.</param>
        /// <param name="listId">The list id to delete from</param>
        /// <param name="itemId">Id of item to be deleted.</param>
        /// <param name="isWelcomePage">is the item qualified as a root folder welcome page</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteListItemById(string webUrl, Guid listId, int itemId, bool isWelcomePage)
        {
            // list is declared outside the try so both catch blocks can tell a failure before the
            // list was resolved (list null, always rethrown) from one after it (sometimes
            // suppressed).
            SPList list = null;
            SPWeb web = null;
            try
            {
                LogHelper.LogAtLevel(Talnelio.Common.LogLevel.MediumPriority, "DeleteListItemById: itemId {0}, listId {1}, webUrl {2}", new object[]
                             {
                                 itemId,
                                 listId,
                                 webUrl ?? "Null Url."
                             });

                if (string.IsNullOrEmpty(webUrl))
                {
                    throw new ArgumentNullException("webUrl");
                }

                web = SharePointUtils.OpenWebByUrl(webUrl);
                list = web.Lists[listId];
                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);

                // A checked-out document has its checkout undone first. A failure there is ignored
                // so that the delete or rename is still attempted.
                if ((item.File != null) && (item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None))
                {
                    //item checked out, reset it
                    try
                    {
                        item.File.UndoCheckOut();
                    }
                    catch
                    {/*ignore*/}
                }

                int idx;
                // Welcome page case: either the caller says so, or the root folder's WelcomePage
                // matches item.Url ignoring case. Such a file is moved rather than deleted, and
                // the root folder is pointed at the moved file.
                if (isWelcomePage || ((web.RootFolder != null) && (string.Compare(web.RootFolder.WelcomePage, item.Url, true) == 0)))
                {
                    // handling a welcome page of a root folder
                    SPFile file = web.GetFile(item.Url);
                    // The URL is cut at the first ".aspx". For example, item.Url
                    // "Pages/default.aspx" gives "<web>/Pages/default", and the first candidate is
                    // "<web>/Pages/default/TemporaryRenameName1.aspx".
                    string documentUrl = web.Url + SPUrlUtility.UrlPathSeparatorString + item.Url;
                    if ((idx = documentUrl.IndexOf(".aspx")) != -1)
                    {
                        documentUrl = documentUrl.Substring(0, idx);
                    }

                    // The counter post-increments, so candidates end in 1, 2, 3 and so on. The
                    // loop stops at the first candidate for which UrlExists returns false, which
                    // includes any candidate that could not be checked.
                    int tempName = 1;
                    string manageDocUrl = (documentUrl + "/TemporaryRenameName" + (tempName++) + ".aspx");
                    while (UrlExists(manageDocUrl))
                    {
                        manageDocUrl = (documentUrl + "/TemporaryRenameName" + (tempName++) + ".aspx");
                    }

                    LogHelper.LogAtLevel(Talnelio.Common.LogLevel.MediumPriority, "Document At RootFolder Url {0}, aspxDoc temp name  : {1}", new object[]
                                 {
                                     documentUrl,
                                     manageDocUrl
                                 });

                    // After the move, the root folder's WelcomePage is set to file.Url, and Update
                    // persists the change.
                    file.MoveTo(manageDocUrl);
                    SPFolder rootFolder = web.RootFolder;
                    rootFolder.WelcomePage = file.Url;
                    rootFolder.Update();
                }
                else
                {
                    // Any other item is deleted outright.
                    item.Delete();
                }
            }

            catch (SPException exc)
            {
                // Before the list is resolved, the message names the list id and web URL. After
                // that, it names the item id and the library's server-relative URL, or the list id
                // when there is no root folder.
                string exceptionMessage = (list == null) ? "Exception at DeleteListItemById, ListID {0} on web {1}: {2}".FullFormat(listId, webUrl, exc.Message) : "Exception at DeleteListItemById, Item.Id {0} LibraryUrl {1}: {2}".FullFormat(itemId, list.RootFolder != null ? list.RootFolder.ServerRelativeUrl : listId.ToString(), exc.Message);
                LogHelper.LogInfo(exceptionMessage, exc);

                // A failure before the list was resolved is always returned as a fault.
                if (list == null)
                {
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exceptionMessage);
                }

                // An SPException whose message starts with "File not found", compared
                // case-insensitively, means the item is already gone. It is logged and the method
                // returns normally, while any other SPException becomes a fault.
                if (exc.Message.StartsWith("File not found", true, CultureInfo.InvariantCulture) || exc.Message.StartsWith("Microsoft.SharePoint.SPException: File not found", true, CultureInfo.InvariantCulture))
                {
                    //Seems to be a good sign to file not found cases (possibly versions, however this is ok)
                    LogHelper.LogInfo("Item/List not found on delete for AG optimization: {0} | {1}", exc.Message, exc);
                }
                else
                {
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exceptionMessage);
                }
            }
            catch (Exception exc)
            {
                string exceptionMessage = (list == null) ? "Exception at DeleteListItemById, ListID {0} on web {1}: {2}".FullFormat(listId, webUrl, exc.Message) : "Exception at DeleteListItemById, Item.Id {0} LibraryUrl {1}: {2}".FullFormat(itemId, list.RootFolder != null ? list.RootFolder.ServerRelativeUrl : listId.ToString(), exc.Message);

                if (list == null)
                {
                    LogHelper.LogInfo(exceptionMessage, exc);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exceptionMessage);
                }

                // An ArgumentException raised after the list was resolved is swallowed, and the
                // method returns as if the delete had succeeded. The ArgumentNullException for an
                // empty webUrl happens earlier, while list is still null, so it is rethrown above.
                if (exc is ArgumentException)
                {
                    LogHelper.LogInfo("DELETING ITEM, SUPPRESSING EXCEPTION");
                    return;
                }
                LogHelper.LogInfo(exceptionMessage, exc);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exceptionMessage);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
        /// <summary>
        /// Dumps the property bag to log for debugging purposes
        /// </summary>
        /// <param name="webUrl">The web URL.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DumpPropertyBagToLog(string webUrl)
        {
            SPWeb web = null;
            try
            {
                // The bag size is logged first, then one line per key and value in the
                // collection's enumeration order, then an end marker, so a dump can be picked out
                // in the log.
                web = SharePointUtils.OpenWebByUrl(webUrl);
                LogHelper.LogInfo("Web {0}  Property Bag, bag size : {1}", webUrl, web.Properties.Count);

                foreach (DictionaryEntry entry in web.Properties)
                {
                    LogHelper.LogInfo("Key {0}, value {1}", entry.Key, entry.Value);
                }
                LogHelper.LogInfo("END OF WEB {0} Property Bag", webUrl);
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("EXCEPTION OCUURED WHILE DUMPING PROIPERTY BAG ON WEB {0} exception {1}", webUrl, e);
                // A failure after part of the bag has been logged still becomes a fault, so the
                // log may hold an incomplete dump without the end marker.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
        /// <summary>
        /// Replace the subkey in the web's property bag.
        /// 1) nulls the key given in keyToRemove
        /// 2) does prop.bag.replace on the given key+subkey+value
        /// </summary>
        /// <param name="webUrl">The web URL.</param>
        /// <param name="keyToRemove">The key to remove.</param>
        /// <param name="keyToAdd">The key to add.</param>
        /// <param name="subKey">The sub key.</param>
        /// <param name="value">The value to be added.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ReplaceSubkeyInWebPropertyBag(string webUrl, string keyToRemove, string keyToAdd, Guid subKey, SourceXmlGenerator value)
        {
            try
            {
                // SetGeneratorForWebUrl does the work on a ThreadHelper thread. The array elements
                // are passed in order and must match the parameter order of ReplaceSubkeyCallback:
                // webUrl, keyToRemove, keyToAdd, subKey, value.
                ThreadHelper thread = new ThreadHelper(new ReplaceSubkeyCallback(SetGeneratorForWebUrl), new object[]
                         {
                             webUrl,
                             keyToRemove,
                             keyToAdd,
                             subKey,
                             value
                         });
                // The caller blocks on WaitForThread until the worker finishes, and ThrowException
                // is then called so that any exception it raises lands in the catch below.
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();
            }
            catch (Exception exc)
            {
                // The key being removed and the web URL are logged with the error before it is
                // returned to the client as a fault.
                LogHelper.LogInfo("Exception at ReplaceSubkeyInWebPropertyBag, keyToRemove: {0}, WebUrl: {1} | Error: {2}", keyToRemove, webUrl, exc);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
        }
    }
}
