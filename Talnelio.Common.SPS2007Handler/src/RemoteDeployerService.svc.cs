/*
 * Exposes SharePoint operations as WCF service methods: reading an item's version history as
 * metadata, updating a site group, collecting localized resource strings, checking whether a URL
 * resolves, deleting or moving aside list items, and logging a web's property bag. Most operations
 * open a web through SharePointHelper.OpenWeb, do their work, and release it in a finally block
 * through SharePointHelper.DisposeWebAndSite. Failures are usually logged and rethrown as
 * FaultException<ExceptionDetail> so that the client receives the error, though UrlExists reports
 * every failure as false. DeleteListItemById calls UrlExists repeatedly to find a free name before
 * it moves a welcome page aside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml.XPath;
using System.Globalization;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Microsoft.SharePoint.Utilities;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>Getting the versions metadata of an item</summary>
        /// <param name="itemRequest">the request identicates the item in question</param>
        /// <returns>a list of items versions metadata</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ItemVersionsResponse GetItemVersions(ListItemRequest itemRequest)
        {
            // location vars
            SPWeb web = null;
            // Declared outside the try so the finally block can dispose the web, and so the
            // version loop's catch can still log the item's URL.
            SPListItem item = null;
            try
            {
                // local vars - passed by itemRequest
                string webUrl = itemRequest.WebUrl;
                // All three checks throw ArgumentException, which the outer catch turns into a
                // fault carrying the message.
                Guid listID = itemRequest.ListId;
                int itemID = itemRequest.ItemId;
                if (string.IsNullOrEmpty(webUrl))
                    throw new ArgumentException("Web Url is null or empty");
                if (listID.Equals(Guid.Empty))
                    throw new ArgumentException("List Id is empty");
                if (itemID <= 0)
                    throw new ArgumentException("Item Id must be above 0");
                LogHelper.LogMessage("Getting versions data of item Id: '{0}', List Id: '{1}', Web Url: '{2}'", itemID, listID, webUrl);

                // get the item
                web = SharePointHelper.OpenWeb(webUrl);
                // The list is resolved by its Guid, and the item is read through the helper's
                // elevated lookup; a null result is turned into a DeployerException.
                item = SharePointHelper.GetListItemElevated(web.Lists[listID], itemID);
                if (item == null)
                    throw new DeployerException("List item is null");

                // initialize response, will return collection with 1 item as min length.
                ItemVersionsResponse response = new ItemVersionsResponse()
                {
                    ItemVersionsMetadata = new List<ItemMetadata>(item.Versions.Count + 1)
                };

                // adding current metadata
                bool isFile = (item.File != null);
                // FileRef holds a server-relative path, so MakeFullUrl prefixes it with the site's
                // scheme and host to give an absolute URL.
                string current_url = item.Web.Site.MakeFullUrl(item["FileRef"].ToString());
                string current_name = item["FileLeafRef"] as string;
                // Items that are not files report a length of 0 and an empty check-in comment.
                ItemMetadata cur_metadata = new ItemMetadata(item.ID, current_url, current_name, isFile ? item.File.Length : 0)
                {
                    ModerationStatus = SharePointHelper.GetModerationStatus(item),
                    CheckInComment = isFile ? item.File.CheckInComment : string.Empty,
                    Properties = SharePointHelper.GetItemFieldValues(item)
                };
                // The current state is always the first entry in the response; older versions
                // follow in the collection's enumeration order.
                response.ItemVersionsMetadata.Add(cur_metadata);

                // check if item has previous versions
                try
                {
                    // One version always stands for the current state, which is already added, so
                    // the loop runs only when at least one older version exists.
                    if (item.Versions.Count > 1)
                    {
                        SPListItemVersionCollection versions = item.Versions;
                        LogHelper.LogMessage("Item has {0} versions", versions.Count);
                        Dictionary<string, SPFileVersion> versionsFiles = new Dictionary<string, SPFileVersion>();
                        // File versions are indexed by label so each list version can find its
                        // file version. A duplicate label makes Add throw, and the catch below
                        // then returns only what was added so far.
                        if (isFile) foreach (SPFileVersion ver in item.File.Versions) versionsFiles.Add(ver.VersionLabel, ver);
                        foreach (SPListItemVersion version in versions)
                        {
                            // Skips the version whose id equals the item's _UIVersion, because
                            // that is the current state added above. The unboxing cast throws if
                            // the field does not hold an int.
                            if ((int)item["_UIVersion"] != version.VersionId)
                            {
                                // Each block below overwrites a key only when both that key and
                                // the source key exist; no key is added. For example, vti_author
                                // takes the value of ows_Author.
                                Dictionary<string, object> props = SharePointHelper.GetVersionFieldValues(version);
                                // append author info
                                if (props.ContainsKey("vti_author"))
                                {
                                    object modifiedBy;
                                    if (props.TryGetValue("ows_Author", out modifiedBy))
                                        props["vti_author"] = modifiedBy;
                                }
                                // append modifiedby info
                                if (props.ContainsKey("vti_modifiedby"))
                                {
                                    object modifiedBy;
                                    if (props.TryGetValue("ows_Editor", out modifiedBy))
                                        props["vti_modifiedby"] = modifiedBy;
                                }
                                // append createdby info
                                if (props.ContainsKey("ows_createdby"))
                                {
                                    object modifiedBy;
                                    if (props.TryGetValue("ows_Author", out modifiedBy))
                                        props["ows_createdby"] = modifiedBy;
                                }
                                // append created info
                                if (props.ContainsKey("ows_created"))
                                {
                                    object modifiedBy;
                                    if (props.TryGetValue("ows_Created", out modifiedBy))
                                        props["ows_created"] = modifiedBy;
                                }

                                // Default URL for the version; for files it is replaced below by
                                // the file version's own URL.
                                string fileRef = item.Web.Site.MakeFullUrl(version["FileRef"].ToString());
                                long length = 0;
                                string comment = string.Empty;
                                if (isFile)
                                {
                                    try
                                    {
                                        // A list version with no matching file version is only
                                        // logged, and its entry keeps length 0, the FileRef URL
                                        // and an empty comment.
                                        if (!versionsFiles.TryGetValue(version.VersionLabel, out SPFileVersion versionFile))
                                        {
                                            LogHelper.LogMessage("Version {0} found in list version but not file version: Exception:{1}",
                                                version.VersionLabel, new DeployerException("versionFile is null"));
                                        }
                                        else
                                        {
                                            length = versionFile.Size;
                                            // The file version URL is relative to the web, so it
                                            // is joined to the web URL after trimming any trailing
                                            // slash to avoid a double slash.
                                            fileRef = item.Web.Url.TrimEnd(StringSplits.Slash) + "/" + versionFile.Url;
                                            comment = versionFile.CheckInComment;

                                            // Copies the file version's values into the
                                            // properties, but only where the key already exists.
                                            if (props.ContainsKey("ows_checkincomment"))
                                                props["ows_checkincomment"] = comment;

                                            if (props.ContainsKey("vti_lastsetfiletime"))
                                                props["vti_lastsetfiletime"] = versionFile.Created;

                                            if (props.ContainsKey("vti_filesize"))
                                                props["vti_filesize"] = length;
                                        }
                                    }
                                    catch (Exception exx)
                                    {
                                        // A failure for one version is logged and the loop goes
                                        // on; that version is still added with the default values.
                                        LogHelper.LogMessage("Failed to get version: {0} of file. Error:\n{1}", version.VersionLabel, exx);
                                    }
                                }

                                // The version label takes the name slot that holds the file name
                                // for the current entry.
                                ItemMetadata metadata = new ItemMetadata(item.ID, fileRef, version.VersionLabel, length)
                                {
                                    ModerationStatus = SharePointHelper.GetVersionModerationStatus(version),
                                    CheckInComment = comment,
                                    Properties = props
                                };
                                response.ItemVersionsMetadata.Add(metadata);
                            }
                        }
                    }
                    return response;
                }
                catch (Exception ex)
                {
                    // A failure while walking versions is logged and not rethrown; the response
                    // returns with the current entry and any versions collected before the
                    // failure.
                    LogHelper.LogMessage("Failed to get versions info for item: {0}.\nException: {1}", item.Url, ex);
                }
                return response;
            }
            catch (Exception generalException)
            {
                // Validation, lookup and other failures outside the version loop reach the client
                // as a fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(generalException), generalException.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Renames a site group, sets its description and owner, then writes the description into
        /// the Notes field of the group's entry in the site user info list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateGroupData(string siteUrl, int groupId, string newName, string newDescription, int newOwnerId)
        {
            SPGroupCollection _groupCollection = null;
            SPUserCollection _allUsers = null;
            SPGroup thisGroup = null; SPWeb web = null;
            try
            {
                LogHelper.LogMessage("Groups.UpdateGroup(GetByID): siteUrl:{0}; groupId:{1}", siteUrl, groupId);

                web = SharePointHelper.OpenWeb(siteUrl);
                _groupCollection = web.SiteGroups;
                _allUsers = web.AllUsers;
                // The group is searched among the site-collection groups, not only the groups of
                // this web.
                thisGroup = _groupCollection.GetByID(groupId);
                if (thisGroup == null)
                {
                    throw new DeployerException("Group id {0} not found.", new object[] { groupId });
                }

                LogHelper.LogMessage("Groups.UpdateGroup(:UpdateGroup); oldGroupName:{0}", thisGroup.Name);

                thisGroup.Name = newName;
                // The group itself gets the description with HTML tags stripped, while the user
                // info list entry below receives newDescription unchanged.
                thisGroup.Description = TextUtils.StripHtmlTags(newDescription);
                SPMember ownerRef = null;

                try
                {
                    // The owner id is tried first as a user. If that lookup throws, it is tried as
                    // a group, and if that also throws, ownerRef stays null.
                    ownerRef = _allUsers.GetByID(newOwnerId);
                    if (ownerRef != null) LogHelper.LogMessage("Groups.UpdateGroup(:_allUsers.GetByID); Error: _allUsers.GetByID returned null for id {0}", newOwnerId);
                }
                catch (Exception)
                {
                    try
                    {
                        ownerRef = _groupCollection.GetByID(newOwnerId);
                        if (ownerRef != null) LogHelper.LogMessage("Groups.UpdateGroup(:_groupCollection.GetByID); Error: _allUsers.GetByID and _groupCollection.GetByID returned null for id {0}", newOwnerId);
                    }
                    catch (Exception) { }
                }
                // With no owner found, the group is still saved with its new name and description
                // and keeps its previous owner.
                if (ownerRef == null)
                {
                    LogHelper.LogMessage("Groups.UpdateGroup; FAILED: potential bug: not creating the group because owner was not found. First user might be a system account.");
                }
                else
                {
                    thisGroup.Owner = ownerRef;
                }
                thisGroup.Update();
                // The group id is used as the item id within the site user info list.
                SPListItem spItem = SharePointHelper.GetListItemElevated(web.SiteUserInfoList, groupId);
                if (spItem == null)
                {
                    LogHelper.LogMessage("Groups.UpdateGroup; FAILED: potential bug: user info list item not found for group");
                }
                else
                {
                    spItem[SPBuiltInFieldId.Notes] = newDescription;
                    spItem.Update();
                }
            }
            catch (Exception gerneralException)
            {
                LogHelper.LogMessage("Groups.UpdateGroup: GeneralError:{0}; Exception:{1}", groupId, gerneralException);
                // For SharePoint errors with an opened web, every site group's id and name is
                // logged to help diagnose a wrong group id before the fault is thrown.
                if ((gerneralException is SPException) && web != null)
                {
                    LogHelper.LogMessage("UpdateGroup Groups in {0}", siteUrl);
                    foreach (SPGroup group in web.SiteGroups)
                    {
                        LogHelper.LogMessage("===> Group Id: {0}; Group Name: {1}", group.ID, group.Name);
                    }
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(gerneralException), gerneralException.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPStringResource GetStringResources()
        {
            try
            {
                LogHelper.LogMessage("GetStringResources: Fetching string resources...");

                // Resource keys looked up for every language; the 16 entries are passed to
                // SPResource.GetString unchanged.
                String[] resources = new String[]
                {
                    "wss",
                    "custompagedisclaimer",
                    "ctedefaultwebpart",
                    "custompagetitle",
                    "custompagedesc",
                    "custompageandmore",
                    "custompageandmore",
                    "custompageandmoretext",
                    "custompageandmoretext2",
                    "listwebpart",
                    "portalwidewebparts",
                    "conflictcopyright",
                    "creativecommonscc",
                    "conflicterrors",
                    "conflicterror_alreadyexist",
                    "conflicterror_itemhaschildren"
                };
                List<TSPLanguage> spLanguages = GetLanguages();
                // The result object is sized by the number of languages and the number of keys.
                SPStringResource resourceObject = new SPStringResource(spLanguages.Count, resources.Length);

                foreach (TSPLanguage sl in spLanguages)
                {
                    // GetCultureInfo throws for an LCID it does not know, which turns the whole
                    // call into a fault.
                    CultureInfo culture = CultureInfo.GetCultureInfo(sl.LCID);
                    for (Int32 i = 0; i < resources.Length; i++)
                    {
                        String resourceString = resources[i];
                        // Every key is read for every language; for example, 2 languages with 16
                        // keys make 32 Add calls.
                        resourceObject.Add(resourceString, SPResource.GetString(culture, resourceString), sl.LCID);
                    }
                }
                return resourceObject;
            }
            catch (Exception generalException)
            {
                LogHelper.LogMessage("GetStringResources: An error occured while fetching string resources: Exception:{0}", generalException);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(generalException), generalException.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UrlExists(string url)
        {
            SPWeb web = null;
            try
            {
                // The exception thrown here is caught by the general catch below, so a null or
                // empty URL gives false rather than a fault.
                if (string.IsNullOrEmpty(url))
                {
                    LogHelper.LogMessage("UrlExists/SPSiteAndWebsOperatorsDeploy; Exception: The source url is null");
                    throw new ArgumentNullException("Source Url");
                }

                // The web is opened from the same URL, and GetObject then resolves that URL inside
                // the opened web.
                web = SharePointHelper.OpenWeb(url); // at target system
                return (web.GetObject(url) != null);
            }
            catch (FileNotFoundException)
            {
                // A URL that cannot be found is an expected outcome and gives false.
                LogHelper.LogMessage("Url {0} not found", url);
                return false;
            }
            catch (Exception ex)
            {
                // Every other failure also gives false, so callers cannot tell an error from a
                // missing URL.
                LogHelper.LogMessage("UrlExists/SPSiteAndWebsOperatorsDeploy; Url: {0}; Exception: {1}", url ?? "<NULL>", ex);
                return false;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteListItemById(string webUrl, Guid listId, int itemId, bool isWelcomePage)
        {
            SPListItem item;
            SPList list = null;
            SPWeb web = null;
            try
            {
                LogHelper.LogLevelMessage(LogLevel.Debug, "Deleting list item by Id: '{0}' from list with Id : '{1}' in Web with URL '{2}'", itemId, listId, webUrl ?? "<NULL>");

                // ArgumentNullException derives from ArgumentException, but because list is still
                // null here it takes the fault path below instead of being treated as a missing
                // item.
                if (string.IsNullOrEmpty(webUrl)) throw new ArgumentNullException("Web URL");
                web = SharePointHelper.OpenWeb(webUrl);
                list = web.Lists[listId];
                item = SharePointHelper.GetListItemElevated(list, itemId);

                // A file that is checked out has its checkout undone first; any failure in doing
                // so is ignored and the delete or move still goes ahead.
                if (item.File != null)
                {
                    if (item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        try
                        {
                            item.File.UndoCheckOut();
                        }
                        catch { }
                    }
                }

                // A welcome page, whether flagged by the caller or matched case-insensitively
                // against the root folder's welcome page, is renamed instead of deleted.
                if (isWelcomePage || (web.RootFolder != null && 0 == string.Compare(web.RootFolder.WelcomePage, item.Url, true)))
                {
                    SPFile file = web.GetFile(item.Url);
                    String itemUrlWithoutExt = web.Url + "/" + item.Url;
                    // IndexOf returns the first ".aspx". For an item URL of Pages/home.aspx the
                    // base ends in Pages/home, and the first candidate ends in
                    // Pages/home-copy1.aspx.
                    int iLastIndexOfDot = itemUrlWithoutExt.IndexOf(".aspx");
                    if (iLastIndexOfDot != -1)
                    {
                        itemUrlWithoutExt = itemUrlWithoutExt.Substring(0, iLastIndexOfDot);
                    }

                    int iRunningNo = 1;
                    // The post-increment uses 1 for the first candidate and leaves the counter at
                    // 2 for the next one.
                    String itemUrlWithoutExtCopy = itemUrlWithoutExt + "-copy" + (iRunningNo++) + ".aspx";

                    // Tries -copy2, -copy3 and so on until UrlExists returns false, which it also
                    // does on any lookup error.
                    while (UrlExists(itemUrlWithoutExtCopy))
                    {
                        itemUrlWithoutExtCopy = itemUrlWithoutExt + "-copy" + (iRunningNo++) + ".aspx";
                    }

                    LogHelper.LogLevelMessage(LogLevel.Debug, "Renaming item to move it out of the way:{0} => {1}", itemUrlWithoutExt, itemUrlWithoutExtCopy);
                    file.MoveTo(itemUrlWithoutExtCopy);
                    SPFolder rootFolder = web.RootFolder;
                    // The root folder's welcome page is set to file.Url, so the web is not left
                    // pointing at the renamed address.
                    rootFolder.WelcomePage = file.Url;
                    rootFolder.Update();
                }
                else
                {
                    // Items that are not welcome pages are deleted outright.
                    item.Delete();
                }
            }
            catch (SPException spException)
            {
                // A null list means the failure came before the list was resolved, so the message
                // names the list id and web URL instead.
                if (list == null)
                {
                    string errorMessage = string.Format("Failed to delete item from library with id: '{0}' in Web: '{1}' - error: {2}", listId, webUrl, spException.Message);
                    LogHelper.LogMessage(errorMessage, spException);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(spException), errorMessage);
                }

                string message = string.Format("List item with Id '{0}' from list '{1}' cannot be deleted. Details: Error={2}.", itemId, (list.RootFolder == null) ? listId.ToString() : list.RootFolder.ServerRelativeUrl, spException.Message);
                LogHelper.LogMessage(message, spException);
                // SharePoint errors whose message begins with either prefix, compared
                // case-insensitively, are logged and swallowed, and the method returns normally.
                if (!spException.Message.StartsWith("Cannot complete this action.", true, CultureInfo.InvariantCulture) &&
                    !spException.Message.StartsWith("This item cannot be deleted because .", true, CultureInfo.InvariantCulture))
                {
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(spException), message);
                }
                LogHelper.LogMessage("Handled: {0} Exception: {1}", spException.Message, spException);
                return;
            }
            catch (Exception generalException)
            {
                if (list == null)
                {
                    string errorMessage = string.Format("Failed to delete item from library with id: '{0}' in Web: '{1}' - error: {2}", listId, webUrl, generalException.Message);
                    LogHelper.LogMessage(errorMessage, generalException);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(generalException), errorMessage);
                }
                // Once the list is resolved, an ArgumentException is taken to mean the item no
                // longer exists, and it is not reported to the client.
                if (generalException is ArgumentException)
                {
                    LogHelper.LogMessage("Handled: Specified item no longer exists");
                    return;
                }

                // The message names the list by its root folder's server-relative URL when
                // available, falling back to the list id.
                string message = string.Format("List item with Id '{0}' from list '{1}' cannot be deleted. Details: Error={2}.", itemId, (list.RootFolder == null) ? listId.ToString() : list.RootFolder.ServerRelativeUrl, generalException.Message);
                LogHelper.LogMessage(message, generalException);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(generalException), message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Writes every key and value in the web's property bag to the log; failures reach the
        /// client as faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DumpPropertyBagToLog(string webUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);

                LogHelper.LogMessage("Property bag of web({0}) has {1} properties", webUrl, web.Properties.Count);
                foreach (DictionaryEntry de in web.Properties)
                {
                    LogHelper.LogMessage("Key[{0}]==Value[{1}]", de.Key, de.Value);
                }
                // The completion line logs the web URL that was passed in, not the web's id.
                LogHelper.LogMessage("Complete. (Web.Id.ToString()=={0})", webUrl);
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogMessage("Error when DumpPropertyBagToLog for {0}.\n{1}", webUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
    }
}
