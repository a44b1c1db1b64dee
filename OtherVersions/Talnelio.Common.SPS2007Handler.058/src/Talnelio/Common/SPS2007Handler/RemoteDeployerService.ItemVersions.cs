/*
 * Exposes remote service operations that open a site web by URL and read or change its content: an
 * item's version history, localized strings for each installed language, a URL check, item
 * deletion, group updates and web property bag entries. Each method that opens a web keeps it in a
 * local declared before the try, so the finally block can pass it to DeployerHelpers.DisposeWeb on
 * every path. Most failures are logged and rethrown as FaultException<ExceptionDetail> carrying
 * the original message, so clients receive a typed fault. UrlExists is the exception: it turns
 * every failure into false, and DeleteListItemById relies on it to find an unused backup name.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.ServiceModel;
    using Microsoft.SharePoint;
    using Talnelio.Common.LinkResolver;
    using Talnelio.Common.RuntimeExceptions;
    using Talnelio.Common.Serialized;
    using Talnelio.Common.Threading;
    using CalneNia;
    using Talnelio.Common.SPSDataClasses;

    public partial class RemoteDeployerService : IRemoteDeployer
    {
        /// <summary>
        /// Returns the item's current state as the first entry, followed by one entry per earlier
        /// version. Bad arguments and a missing item become faults. Any failure after the current
        /// entry has been built is only logged, and the partial response is returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ItemVersionsResponse GetItemVersions(ListItemRequest itemRequest)
        {
            // Declared outside the try so the inner catch can read listItem.Url and the finally
            // block can dispose the web.
            SPListItem listItem = null;
            Dictionary<string, SPFileVersion> fileVersionsMap = null;
            SPWeb web = null;
            try
            {
                var webUrl = itemRequest.WebUrl;
                var listId = itemRequest.ListId;
                var itemId = itemRequest.ItemId;

                // These checks throw ArgumentException, which the outer catch turns into a fault.
                // An itemId of zero or below counts as unspecified.
                if (string.IsNullOrEmpty(webUrl))
                {
                    throw new ArgumentException("Web URL isn't specified.");
                }

                if (listId.Equals(Guid.Empty))
                {
                    throw new ArgumentException("List ID isn't specified.");
                }

                if (itemId <= 0)
                {
                    throw new ArgumentException("List item ID isn't specified.");
                }

                LogHelper.LogInfo("Requested versions for list item {0} from list {1} in web '{2}'", itemId, listId, webUrl);

                web = DeployerHelpers.OpenWebByUrl(webUrl);
                listItem = DeployerHelpers.GetItemElevated(web.Lists[listId], itemId);

                // A null result from GetItemElevated is reported as a missing item. The outer
                // catch then turns it into a fault.
                if (listItem == null)
                {
                    throw new FormattedException("The specified list item doesn't exist.");
                }

                // The capacity is only a size hint. The loop below skips the current version, so
                // the list usually ends up one entry short of this number.
                var response = new ItemVersionsResponse
                {
                    ItemVersionsMetadata = new List<ItemMetadata>(listItem.Versions.Count + 1)
                };

                // Only items that have a file report a file size and check-in comment. Plain list
                // items get 0 and an empty string.
                var isDocumentVersion = listItem.File != null;

                var currentFileUrl = listItem.Web.Site.MakeFullUrl(listItem[SPBuiltInFieldId.EncodedAbsUrl].ToString());

                // Here the third constructor argument is the File_x0020_Type field value, or null
                // if that value isn't a string. Version entries built below pass their version
                // label in this position.
                var currentMetadata = new ItemMetadata(listItem.ID, currentFileUrl, listItem[SPBuiltInFieldId.File_x0020_Type] as string, isDocumentVersion? listItem.File.Length : 0)
                {
                    ModerationStatus = DeployerHelpers.GetModerationStatus(listItem),
                    CheckInComment = isDocumentVersion ? listItem.File.CheckInComment : string.Empty,
                    Properties = DeployerHelpers.GetItemFieldValues(listItem)
                };

                response.ItemVersionsMetadata.Add(currentMetadata);

                // From here on, failures don't fault the call. The inner catch returns whatever
                // has been collected so far, which always includes the current entry.
                try
                {
                    // With one version or none, the only version is the current state, which has
                    // already been added.
                    if (listItem.Versions.Count <= 1)
                    {
                        // Display only requested list item
                        return response;
                    }

                    var versions = listItem.Versions;

                    LogHelper.LogInfo("List item has {0} versions. Copy them all except latest.", versions.Count);

                    // Maps each file version by its label so every list-item version can find its
                    // matching file version. Dictionary.Add throws on a duplicate label; that ends
                    // in the inner catch, and only the current entry is returned.
                    fileVersionsMap = new Dictionary<string, SPFileVersion>();
                    if (listItem.File != null)
                    {
                        foreach (SPFileVersion fileVersion in listItem.File.Versions)
                        {
                            fileVersionsMap.Add(fileVersion.VersionLabel, fileVersion);
                        }
                    }

                    foreach (SPListItemVersion version in versions)
                    {
                        // Skips the version whose VersionId equals the item's Version field,
                        // because that state is already the first entry.
                        if ((int)listItem[SPBuiltInFieldId.Version] == version.VersionId)
                        {
                            continue;
                        }

                        var dataProperties = DeployerHelpers.GetVersionFieldValues(version);
                        // Each of these four blocks works the same way: if a version has both
                        // keys, the first key takes the second key's value. If the second key is
                        // absent, the first keeps its own value. For example, when
                        // "_vti_listbackuprefid" and "vti_listbackuprefid" are both present, the
                        // first is overwritten with the second's value.
                        if (dataProperties.ContainsKey("vti_listversionvti_id"))
                        {
                            object value;
                            if (dataProperties.TryGetValue("vti_id", out value))
                            {
                                dataProperties["vti_listversionvti_id"] = value;
                            }
                        }

                        if (dataProperties.ContainsKey("vti_listitemvti_listversion"))
                        {
                            object value;
                            if (dataProperties.TryGetValue("vti_listversion", out value))
                            {
                                dataProperties["vti_listitemvti_listversion"] = value;
                            }
                        }

                        if (dataProperties.ContainsKey("_vti_listbackuprefid"))
                        {
                            object value;
                            if (dataProperties.TryGetValue("vti_listbackuprefid", out value))
                            {
                                dataProperties["_vti_listbackuprefid"] = value;
                            }
                        }

                        if (dataProperties.ContainsKey("_vti_listversionvti_listversion"))
                        {
                            object value;
                            if (dataProperties.TryGetValue("vti_listversionvti_listversion", out value))
                            {
                                dataProperties["_vti_listversionvti_listversion"] = value;
                            }
                        }

                        // Default URL for the version, built from its EncodedAbsUrl. For documents
                        // it is replaced below by the file version's URL when a matching label is
                        // found.
                        var currentVersionUrl = listItem.Web.Site.MakeFullUrl(version["EncodedAbsUrl"].ToString());
                        var fileSize = 0L;
                        var checkInComment = string.Empty;

                        if (listItem.File != null)
                        {
                            try
                            {
                                SPFileVersion fileVersion;
                                // When no file version has this label, the entry keeps size 0, an
                                // empty comment and the default URL. This is only logged; the
                                // version is still added.
                                if (!fileVersionsMap.TryGetValue(version.VersionLabel, out fileVersion))
                                {
                                    LogHelper.LogInfo("Failed to retrieve version with label '{0}' from '{1}'.", version.VersionLabel, new FormattedException("File doesn't exist."));
                                }
                                else
                                {
                                    fileSize = fileVersion.Size;
                                    checkInComment = fileVersion.CheckInComment;
                                    // The file version's Url is joined to the web URL with exactly
                                    // one slash, because the trailing slash is trimmed first. For
                                    // example, a web URL ending in "site/" and a relative "v/f"
                                    // give a URL ending in "site/v/f".
                                    currentVersionUrl = listItem.Web.Url.TrimEnd(StringSplits.Slash) + "/" + fileVersion.Url;
                                    // These three properties are overwritten only if the key
                                    // already exists, so no new keys are added. The values come
                                    // from the matched file version.
                                    if (dataProperties.ContainsKey("vti_versionshistorycomment"))
                                    {
                                        dataProperties["vti_versionshistorycomment"] = checkInComment;
                                    }
                                    if (dataProperties.ContainsKey("vti_listsize"))
                                    {
                                        dataProperties["vti_listsize"] = fileSize;
                                    }
                                    if (dataProperties.ContainsKey("vti_versionhistorysize"))
                                    {
                                        dataProperties["vti_versionhistorysize"] = fileSize;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogInfo("Failed to retrieve version with label '{0}' from '{1}'.", version.VersionLabel, ex);
                            }
                        }

                        var item = new ItemMetadata(listItem.ID, currentVersionUrl, version.VersionLabel, fileSize)
                        {
                            ModerationStatus = DeployerHelpers.GetVersionModerationStatus(version),
                            CheckInComment = checkInComment, 
                            Properties = dataProperties
                        };

                        response.ItemVersionsMetadata.Add(item);
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    // Reached when reading the history fails as a whole, for example on a
                    // duplicate label in the map. The entries gathered so far are returned.
                    LogHelper.LogInfo("Failed to retrieve version metadata for item at '{0}'.", listItem.Url, ex);

                    return response;
                }
            }
            catch (Exception ex)
            {
                // Wraps validation errors, the missing-item error and any failure before the inner
                // try into a fault that keeps the original message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on every path, including when web is still null because validation failed
                // before the web was opened.
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Builds a table of a fixed set of resource ids for every language returned by
        /// this.GetLanguages. The response is sized languages.Count by resourceIds.Length. Any
        /// single failure faults the whole call, and no partial table is returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPStringResource GetStringResources()
        {
            string[] resourceIds =
                new[]
                    {
                        StringResourceConst.RuleLauncherConditionsFailedListUpdateItem,
                        StringResourceConst.RuleLauncherConditionsFailedListCreateItem,
                        StringResourceConst.ExportProgressMessageFieldElementSaved,
                        StringResourceConst.ExportProgressMessageFieldElementRemoved,
                        StringResourceConst.ExportProgressMessageFieldElementContentTypeSaved,
                        StringResourceConst.WorkflowErrorSuggestedFlowFilesNotFound,
                        StringResourceConst.WorkflowErrorSuggestedFlowFilesNotSpecified,
                        StringResourceConst.WorkflowErrorUploadingWorkflowFiles,
                        StringResourceConst.ServicesAndInformationManagementService,
                        StringResourceConst.InformationManagementPolicyFeature,
                        StringResourceConst.ExportProgressMessageFieldElementWebUpdated,
                        StringResourceConst.ExportProgressMessageFieldElementWebSaved,
                        StringResourceConst.ExportProgressMessageFieldElementUpdated,
                        StringResourceConst.ExportProgressMessageFieldElementProcessing,
                        StringResourceConst.ExportProgressMessageFieldElementNotSupportedFeature,
                        StringResourceConst.ExportProgressMessageFieldElementFeatureSaved
                    };

            try
            {
                LogHelper.LogInfo("Get string resources from SharePoint instance.");

                var languages = this.GetLanguages();

                var response = new SPStringResource(languages.Count, resourceIds.Length);

                foreach (var language in languages)
                {
                    // CultureInfo.GetCultureInfo throws for an LCID the runtime doesn't know,
                    // which faults the whole call.
                    var culture = CultureInfo.GetCultureInfo(language.LCID);

                    var resources = resourceIds;
                    var index = 0;
                    // Looks up every resource id in this language's culture and stores it under
                    // the id and the LCID.
                    while (index < resources.Length)
                    {
                        var id = resources[index];
                        var resource = SPResource.GetString(culture, id);
                        response.Add(id, resource, language.LCID);
                        index++;
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to get string resources from SharePoint instance: '{0}'", ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Opens the web for the URL itself and asks it for the object at that URL. Every exception
        /// is caught and turned into false, so callers never see a fault from this method.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UrlExists(string url)
        {
            SPWeb web = null;

            try
            {
                // An empty url also ends as false: the ArgumentNullException thrown here is caught
                // and logged by the general catch below.
                if (string.IsNullOrEmpty(url))
                {
                    LogHelper.LogInfo("Failed to check file existence. File Url is null.");
                    throw new ArgumentNullException("url");
                }

                web = DeployerHelpers.OpenWebByUrl(url);

                return web.GetObject(url) != null;
            }
            catch (FileNotFoundException)
            {
                LogHelper.LogInfo(Resources.LogMsg_FileNotFound, url);
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Resources.LogMsg_FileCheckFailed, (url ?? "<null>"), ex);
                return false;
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Undoes any checkout and then deletes the item. If the item is the web's welcome page, it
        /// is instead moved to a free backup name and stays the welcome page. Only some errors are
        /// turned into faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteListItemById(string webUrl, Guid listId, int itemId, bool isWelcomePage)
        {
            SPListItem listItem = null;
            SPList list = null;
            SPWeb web = null;
            try
            {
                // Arguments are logged in the order itemId, listId, webUrl.
                LogHelper.LogWithLevel(LogLevel.Debug, "Called RemoteDeployerService.DeleteListItemById( '{0}', '{1}', '{2}' ).", itemId, listId, webUrl ?? "<null>");
                if (string.IsNullOrEmpty(webUrl))
                {
                    throw new ArgumentNullException("webUrl");
                }

                web = DeployerHelpers.OpenWebByUrl(webUrl);
                list = web.Lists[listId];
                listItem = DeployerHelpers.GetItemElevated(list, itemId);

                // A checkout is undone before the item is deleted or moved. Any failure of the
                // undo is ignored, and the deletion or move still goes ahead.
                if (listItem.File != null
                    && listItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                {
                    try
                    {
                        listItem.File.UndoCheckOut();
                    }
                    catch
                    {
                    }
                }

                // Either the flag or a case-insensitive match between the root folder's
                // WelcomePage and the item's URL sends the item here. Welcome pages are moved
                // rather than deleted, so the web always keeps a page to point to.
                if (isWelcomePage || (web.RootFolder != null && string.Compare(web.RootFolder.WelcomePage, listItem.Url, true) == 0))
                {
                    var file = web.GetFile(listItem.Url);
                    var physUrlPath = (web.Url + "/" + listItem.Url);

                    // The path is cut at the first ".aspx". For example, "site" plus
                    // "Pages/Home.aspx" becomes "site/Pages/Home". The candidates are then
                    // "site/Pages/Home_bu_1.aspx", "_bu_2" and so on.
                    var indOfSubString = physUrlPath.IndexOf(".aspx");
                    if (indOfSubString != -1) physUrlPath = physUrlPath.Substring(0, indOfSubString);

                    var attempt = 1;
                    var tmpFileUrl = physUrlPath + "_bu_" + attempt++ + ".aspx";
                    // UrlExists returns false for a URL that is missing and also for one it failed
                    // to check. Either way, the loop takes that candidate as free.
                    while (this.UrlExists(tmpFileUrl))
                    {
                        tmpFileUrl = physUrlPath + "_bu_" + attempt++ + ".aspx";
                    }
                    LogHelper.LogWithLevel(LogLevel.Debug, "Moving welcome page '{0}' to '{1}'.", physUrlPath, tmpFileUrl);

                    file.MoveTo(tmpFileUrl);

                    // WelcomePage is set from file.Url, read after the move.
                    var rootFolder = web.RootFolder;
                    rootFolder.WelcomePage = file.Url;
                    rootFolder.Update();
                }
                else
                {
                    listItem.Delete();
                }
            }
            catch (SPException ex)
            {
                // If the web couldn't be opened or the list couldn't be found, list is still null.
                // That case always faults, using the LogMsg_FailToDelL message.
                if (list == null)
                {
                    var message1 = string.Format(Resources.LogMsg_FailToDelL, listId, webUrl, ex.Message);
                    LogHelper.LogInfo(message1, ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), message1);
                }

                var message = string.Format("Failed to delete list item with ID = {0} from the list located at '{1}'. '{2}'", itemId, (list.RootFolder != null) ? list.RootFolder.ServerRelativeUrl : listId.ToString(), ex.Message);
                LogHelper.LogInfo(message, ex);
                // SPException messages starting with "File:" or "Cannot find the specified file."
                // are matched case-insensitively. They are only logged, so a file that is already
                // missing counts as deleted.
                if (ex.Message.StartsWith("File:", true, CultureInfo.InvariantCulture)
                    || ex.Message.StartsWith("Cannot find the specified file.", true, CultureInfo.InvariantCulture))
                {
                    LogHelper.LogInfo("Ignore error when deleting list item '{0}': '{1}'", ex.Message, ex);
                }
                else
                {
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), message);
                }
            }
            catch (Exception ex)
            {
                // An empty webUrl lands here with list still null, so it is reported as a fault.
                if (list == null)
                {
                    var message1 = string.Format(Resources.LogMsg_FailToDelL, listId, webUrl, ex.Message);
                    LogHelper.LogInfo(message1, ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), message1);
                }

                // Once the list is known, an ArgumentException is only logged and the method
                // returns normally.
                if (ex is ArgumentException)
                {
                    LogHelper.LogInfo("Ignore exception.");
                    return;
                }

                var message = string.Format("Failed to delete item with ID = {0} from the list located at '{1}'. '{2}'", itemId, (list.RootFolder != null) ? list.RootFolder.ServerRelativeUrl : listId.ToString(), ex.Message);
                LogHelper.LogInfo(message, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), message);
            }
            finally {
                DeployerHelpers.DisposeWeb(web);
            }
        }


        /// <summary>
        /// Renames the group, stores its description with HTML tags stripped and tries to set a new
        /// owner. It then writes the unstripped description into the Notes field of the site user
        /// info list item whose ID equals groupId. group.Update runs first, so a later failure
        /// still leaves the group changes saved.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateGroupData(string siteUrl, int groupId, string newName, string newDescription, int newOwnerId)
        {
            SPGroupCollection groups = null;
            SPUserCollection users = null;
            SPGroup group = null;
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("Called RemoteDeployerService.UpdateGroupData( siteUrl = '{0}', groupId = '{1}' ).", siteUrl, groupId);
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                users = web.AllUsers;
                groups = web.SiteGroups;

                group = groups.GetByID(groupId);
                if (group == null)
                {
                    throw new FormattedException(
                        "Group with ID '{0}' doesn't exist.",
                        new object[] { groupId });
                }

                LogHelper.LogInfo("Updating group '{0}' ...", group.Name);
                group.Name = newName;

                group.Description = TextUtils.StripHtmlTags(newDescription);

                SPMember owner = null;
                // The owner ID is tried as a user first. Only if that lookup throws is it tried as
                // a site group. If both fail, owner stays null and the existing owner is kept.
                try
                {
                    owner = users.GetByID(newOwnerId);
                    if (owner != null)
                    {
                        LogHelper.LogInfo("Failed to retrieve user with id '{0}'.", newOwnerId);
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        owner = groups.GetByID(newOwnerId);
                        if (owner != null)
                        {
                            LogHelper.LogInfo("Failed to retrieve group with id '{0}'.", newOwnerId);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (owner == null)
                {
                    LogHelper.LogInfo("Couldn't assign group owner.");
                }
                else
                {
                    group.Owner = owner;
                }

                group.Update();

                // A missing user info list entry is only logged; the group update already made
                // stands.
                var userInfoListItem = DeployerHelpers.GetItemElevated(web.SiteUserInfoList, groupId);

                if (userInfoListItem == null)
                {
                    LogHelper.LogInfo("Display name wasn't properly set since group with specified id doesn't exist in site user information list.");
                }
                else
                {
                    userInfoListItem[SPBuiltInFieldId.Notes] = newDescription;
                    userInfoListItem.Update();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to update group with ID '{0}'.", groupId, ex);

                // For SharePoint errors, the ID and name of every site group are written to the
                // log so the requested groupId can be checked against them. All failures are then
                // rethrown as a fault.
                if (ex is SPException)
                {
                    if (web != null)
                    {
                        LogHelper.LogInfo("Dump groups defined on '{0}' web site.", siteUrl);

                        foreach (SPGroup grp in web.SiteGroups)
                        {
                            LogHelper.LogInfo("GROUP: ID = '{0}', DN = '{1}'", grp.ID, grp.Name);
                        }
                    }
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Logs the number of entries and each key and value pair of the web's property bag. The
        /// web is only read, never changed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DumpPropertyBagToLog(string webUrl)
        {
            SPWeb spWeb = null;

            try
            {
                spWeb = DeployerHelpers.OpenWebByUrl(webUrl);

                LogHelper.LogInfo("Property bag of web '{0}' contains {1} entries.", webUrl, spWeb.Properties.Count);

                foreach (DictionaryEntry pair in spWeb.Properties)
                {
                    LogHelper.LogInfo("'{0}' = '{1}'", pair.Key, pair.Value);
                }

                LogHelper.LogInfo(Resources.WebPbag_DumpSucceeded, webUrl);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Resources.WebPbag_DumpFailed, webUrl, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }

        /// <summary>
        /// Runs AddValueToWebPropertyBagForUrl on a ThreadHelper thread. The arguments are packed
        /// in this exact order: webUrl, keyToRemove, keyToAdd, subKey, value. Start, WaitForThread
        /// and ThrowException run in that order, so the call blocks until the worker finishes
        /// before ThrowException is called. Any exception raised here is logged and becomes a
        /// fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ReplaceSubkeyInWebPropertyBag(string webUrl, string keyToRemove, string keyToAdd, Guid subKey, SourceXmlGenerator value)
        {
            try
            {
                var thread = new ThreadHelper(new ReplaceSubkeyWorker(this.AddValueToWebPropertyBagForUrl), new object[] { webUrl, keyToRemove, keyToAdd, subKey, value });
                thread.Start();
                thread.WaitForThread();
                thread.ThrowException();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Resources.BadReplaceProp, keyToRemove, webUrl, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
    }
}
