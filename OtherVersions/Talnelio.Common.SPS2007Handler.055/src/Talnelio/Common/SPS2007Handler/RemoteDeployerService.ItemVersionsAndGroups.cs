/*
 * Exposes WCF operations that read and change SharePoint data for a remote caller. They list an
 * item's current state and its earlier versions with per-version field values, rename a site group
 * and change its description and owner, collect localized resource strings for each language,
 * check whether a URL resolves to an object, delete a list item or move a welcome page aside
 * instead, and log a web's property bag. Each operation opens its own SPWeb through
 * SharePointUtils.OpenWeb and releases it in a finally block, so no web is shared between calls.
 * Most failures are logged and rethrown as FaultException<ExceptionDetail>, but some paths log and
 * return a default instead. DeleteListItemById calls UrlExists in a loop to pick a free
 * destination path.
 */
using System;

using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using System.Security.Principal;
using Microsoft.Win32;

using System.ServiceModel;

using System.Collections;
using System.Collections.Generic;

using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

using Talnelio;
using Talnelio.Common;

using System.DirectoryServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration;

using System.Globalization;
using System.Reflection.Emit;

#pragma warning disable 618

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Rel 3.2 features


        /// <summary>
        /// Impersonation is allowed, not required: the call runs as the client only when the
        /// binding or client asks for it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ItemVersionsResponse GetItemVersions(ListItemRequest itemRequest)
        {
            // These checks run before the try block, so bad arguments reach the caller as plain
            // ArgumentExceptions rather than FaultExceptions, and no web is opened.
            if (string.IsNullOrEmpty(itemRequest.WebUrl))
                throw new ArgumentException("Source Web Url should be provided.");

            if (itemRequest.ListId.Equals(Guid.Empty))
                throw new ArgumentException("The source list ID is empty.");

            if (itemRequest.ItemId <= 0)
                throw new ArgumentException("The source item ID is less or equal to 0.");

            LogHelper.WriteInfoLog("Rel32:--GetItemVersions:ItemId={0}, List={1}, Web={2}", itemRequest.ItemId, itemRequest.ListId, itemRequest.WebUrl);

            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWeb(itemRequest.WebUrl);

                // An unknown list ID makes the indexer throw, which the outer catch turns into a
                // fault.
                SPListItem item = web.Lists[itemRequest.ListId].GetItemElevated(itemRequest.ItemId);


                if (item == null)
                    throw new FormattedException("SPListItem not found.");

                var rv = new ItemVersionsResponse();

                // Capacity is the version count plus one, to hold the current-state entry followed
                // by every non-current version.
                rv.ItemVersionsMetadata = new List<ItemMetadata>(item.Versions.Count + 1);

                bool isFile = item.File != null;

                string itemUrl = item.Web.Site.MakeFullUrl(item["FileRef"].ToString());

                // The first entry describes the item as it is now. It passes UniqueId where
                // version entries pass a version label, and uses a size of 0 for items that are
                // not files.
                var im = new ItemMetadata(item.ID, itemUrl,
                                            item["UniqueId"] as string,
                                            isFile ? item.File.Length : 0)
                {
                    ModerationStatus = item.GetModerationStatus(),
                    CheckInComment = isFile ? item.File.CheckInComment : string.Empty,
                    Properties = item.GetItemFieldValues()
                };

                rv.ItemVersionsMetadata.Add(im);

                // Any failure inside this block is logged and the response built so far is
                // returned, so callers can get fewer entries than there are versions without
                // seeing an error.
                try
                {
                    // With one version or none, the current-state entry is the whole history, so
                    // the response holds a single element.
                    if (item.Versions.Count <= 1)
                    {
                        return rv;
                    }

                    var spListItemVersions = item.Versions;

                    LogHelper.WriteInfoLog("Rel32:--Item has {0} versions", spListItemVersions.Count);

                    // Maps each file version label (e.g. "2.0") to its SPFileVersion so list item
                    // versions can be matched to file versions by label. A duplicate label makes
                    // Add throw, which the surrounding catch turns into a response with only the
                    // current entry.
                    var dicVersions = new Dictionary<string, SPFileVersion>();

                    if (item.File != null)
                    {
                        foreach (SPFileVersion fv in item.File.Versions)
                        {
                            dicVersions.Add(fv.VersionLabel, fv);
                        }
                    }

                    foreach (SPListItemVersion version in spListItemVersions)
                    {

                        // Skips the version whose ID equals the item's current _UIVersion, because
                        // that state was already added as the first entry.
                        if ((int)item["_UIVersion"] != version.VersionId)
                        {
                            var propDict = version.GetVersionFieldValues();

                            // Version field values carry a _UIVersionString entry, which is
                            // replaced by the owshiddenversion value when that key is present.
                            if (propDict.ContainsKey("_UIVersionString"))
                            {
                                object value;
                                if (propDict.TryGetValue("owshiddenversion", out value))
                                {
                                    propDict["_UIVersionString"] = value;
                                }
                            }

                            if (propDict.ContainsKey("_ModerationStatus"))
                            {
                                object value;
                                if (propDict.TryGetValue("_ModerationStatus", out value))
                                {
                                    propDict["_ModerationStatus"] = value;
                                }
                            }

                            if (propDict.ContainsKey("ows_CheckoutUser"))
                            {
                                object value;
                                if (propDict.TryGetValue("ows_CheckoutUser", out value))
                                {
                                    propDict["ows_CheckoutUser"] = value;
                                }
                            }

                            if (propDict.ContainsKey("ows_Editor"))
                            {
                                object value;
                                if (propDict.TryGetValue("ows_Editor", out value))
                                {
                                    propDict["ows_Editor"] = value;
                                }
                            }

                            // By default a version's URL is the full URL of its FileRef. For files
                            // with a matching file version, it is replaced below by a URL built
                            // from the web URL and the file version's URL.
                            var url = item.Web.Site.MakeFullUrl(version["FileRef"].ToString());

                            // Size stays 0 and the comment stays empty for non-file items and for
                            // file versions with no matching label.
                            long fly = 0L;

                            string checkInFileComment = string.Empty;

                            if (!(item.File == null))
                            {
                                try
                                {
                                    SPFileVersion fileVersion;

                                    if (!dicVersions.TryGetValue(version.VersionLabel, out fileVersion))
                                    {
                                        // A list item version with no matching file version is
                                        // only logged. Its entry is still added, with the FileRef
                                        // URL and size 0.
                                        LogHelper.WriteInfoLog("SPS: {0}", version.VersionLabel, new FormattedException("No file version"));
                                    }
                                    else
                                    {
                                        fly = fileVersion.Size;

                                        // The trailing slash is trimmed from the web URL so that
                                        // joining it with REL_32_INTERNALVERSION and the relative
                                        // file version URL does not double the separator.
                                        url = item.Web.Url.TrimEnd(StringSplits.Slash) + REL_32_INTERNALVERSION + fileVersion.Url;

                                        checkInFileComment = fileVersion.CheckInComment;

                                        // These property overrides apply only when the key already
                                        // exists, so no field is added that the version did not
                                        // carry.
                                        if (propDict.ContainsKey("nf_fileCheckInComment"))
                                        {
                                            propDict["nf_fileCheckInComment"] = checkInFileComment;
                                        }

                                        if (propDict.ContainsKey("ows_File_x0020_Size"))
                                        {
                                            propDict["ows_File_x0020_Size"] = fly;
                                        }

                                        if (propDict.ContainsKey("ows_File_x0020_Size.x0020"))
                                        {
                                            propDict["ows_File_x0020_Size.x0020"] = fly;
                                        }
                                    }

                                }
                                catch (Exception fe)
                                {
                                    // A failure while reading one file version is logged, and that
                                    // version still gets an entry with the values gathered up to
                                    // the failure.
                                    LogHelper.WriteInfoLog("File version data: {0}; ex: {1}", version.VersionLabel, fe);
                                }
                            }
                            // Reuses im for each version entry. The entry carries the version's
                            // own label, moderation status and field values.
                            im = new ItemMetadata(item.ID,
                                                    url,
                                                    version.VersionLabel,
                                                    fly)
                            {
                                ModerationStatus = version.GetVersionModerationStatus(),
                                CheckInComment = checkInFileComment,
                                Properties = propDict
                            };

                            rv.ItemVersionsMetadata.Add(im);
                        }
                    }

                    return rv;
                }
                catch (Exception exy)
                {
                    LogHelper.WriteInfoLog("Unable to get versions for item='{0}'; ex={1}", item.Url, exy);
                    return rv;
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner version block, such as opening the web or a missing
                // item, reach the client as a fault carrying the original message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                web.DisposeWeb();
            }
        }

        #endregion Rel 3.2 features


        #region Rel 3.3

        /// <summary>
        /// Renames a site group and sets its description and owner. It then writes the unstripped
        /// description to the group's entry in the site user information list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateGroupData(string siteUrl, int groupId, string newName, string newDescription, int newOwnerId)
        {
            SPWeb web = null;

            SPGroupCollection groups = null;

            SPGroup group = null;

            SPUserCollection allUsers = null;

            try
            {
                LogHelper.WriteInfoLog("Rel33:--UpdateGroupData:siteUrl={0}, groupId={1}", siteUrl, groupId);

                web = SharePointUtils.OpenWeb(siteUrl);

                groups = web.SiteGroups;

                allUsers = web.AllUsers;

                // If GetByID throws for an unknown ID, the catch below logs it and returns a
                // fault.
                group = groups.GetByID(groupId);

                if (group == null)
                    throw new FormattedException("Rel33:--UpdateGroupData:Group Id '{0}' not found", new object[] { groupId });

                LogHelper.WriteInfoLog("Rel33:--UpdateGroupData:group '{0}' found", group.Name);

                #region Group fields 

                // The group's own description gets HTML tags removed. The Notes field written
                // later keeps the description as passed in.
                group.Description = newDescription.StripHtmlTags();

                group.Name = newName;

                // The owner ID is looked up among all users first. Only if that lookup throws is
                // it tried as a site group, because a group owner can be a user or a group.
                SPMember existingOwner = null;

                try
                {
                    existingOwner = allUsers.GetByID(newOwnerId);

                    if (existingOwner != null)
                        LogHelper.WriteInfoLog("Rel33:--UpdateGroupData:The new owner with Id={0} is allUsers", newOwnerId);
                }
                catch (Exception)
                {
                    try
                    {
                        existingOwner = groups.GetByID(newOwnerId);

                        if (existingOwner != null)
                            LogHelper.WriteInfoLog("ex:UpdateGroupData:The new owner with Id={0} is allGroups", newOwnerId);
                    }
                    catch (Exception)
                    {

                    }
                }

                // When neither lookup finds the owner, the current owner is kept and only name and
                // description change.
                if (existingOwner == null)
                    LogHelper.WriteInfoLog("ex:UpdateGroupData:The new owner was not found");
                else
                    group.Owner = existingOwner;

                // The group is saved before the user information list is touched, so a failure
                // there still leaves the new name, description and owner in place while the client
                // receives a fault.
                group.Update();

                #endregion Group fields

                #region Group Information

                // The item is read from the site user information list using the group's ID as the
                // item ID.
                SPListItem item = web.SiteUserInfoList.GetItemElevated(groupId);

                if (item == null)
                    LogHelper.WriteInfoLog("ex:UpdateGroupData:Group User List item not found");
                else
                {
                    item[SPBuiltInFieldId.Notes] = newDescription;
                    item.Update();
                }
                #endregion Group Information
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("ex:UpdateGroupData:groupId={0};ex={1}", groupId, ex);

                // For SharePoint errors, every site group's ID and name is logged to help match
                // the requested ID against what exists before the fault is thrown.
                if (ex is SPException)
                {
                    if (web != null)
                    {
                        LogHelper.WriteInfoLog("0:Groups for web={0}", siteUrl);

                        foreach (SPGroup gp in web.SiteGroups)
                        {
                            LogHelper.WriteInfoLog("1:::GroupId={0}, Name='{1}'", gp.ID, gp.Name);
                        }
                    }
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                web.DisposeWeb();
            }

        }

        /// <summary>
        /// Builds a table of SharePoint resource strings, one value per key per language. For
        /// example, 3 languages and the 16 keys below give 48 Add calls.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPStringResource GetStringResources()
        {
            try
            {
                LogHelper.WriteInfoLog("Rel33:--GetSPStringResources");

                var languagesPack = GetLanguages();

                // The trailing numbers mark each key's index in the array.
                string[] keys = new String[]  {
                                                    "SecondarySPFarmMetadataCreated",                           //  0
                                                    "SecondarySPFarmServiceApplicationCreated",                 //  1
                                                    "SecondarySPFarmServiceApplicationProxyCreated",            //  2
                                                    "SearchResults_DuplicateApplicationCreated",                //  3
                                                    "SearchResults_DuplicateApplicationProxyCreated",           //  4
                                                    "SecondarySPFarmMetadataTermsAdded",                        //  5 
                                                    "MigrationSkipedPath",                                      //  6
                                                    "MigrationSkipedPath_RollOver",                             //  7
                                                    "SecondarySPFarmServiceApplicationNotInUse",                //  8
                                                    "WebPartExceptionCreated",                                  //  9
                                                    "WebPartUnhandledExceptionCreated",                         //  10 
                                                    "SPWebMigratorText",                                        //  11
                                                    "IdMapRestoreLogAction_IncomingSkipped",                    //  12
                                                    "Microsoft_SharePoint_Navigation_Node_DisplayName_Recent", //               13
                                                    "Microsoft_SharePoint_WebPartPages_DataFormWebPart_errormessage_definition3",// 14 
                                                    "MinimalInstanceMaintPageTitle", //                                           15
                                                  };

                int langCount = languagesPack.Count;

                // Sized up front from the language count and the key count.
                var srsp = new SPStringResource(langCount, keys.Length);

                foreach (var lang in languagesPack)
                {
                    CultureInfo ci = null;

                    for (int i = 0; i < keys.Length; i++)
                    {
                        // The culture is created lazily, once per language, at the first key of
                        // that language, and is then reused for the remaining keys.
                        if (null == ci)
                        {
                            ci = System.Globalization.CultureInfo.GetCultureInfo(lang.LCID);
                        }

                        var localization = keys[i];
                        // SPResource.GetString looks the key up in SharePoint's resources for the
                        // given culture.
                        var strres = SPResource.GetString(ci, localization);

                        srsp.Add(localization, strres, lang.LCID);
                    }
                }

                return srsp;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Rel33: GetSPStringResources ex: {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Opens a web from the URL and asks it for the object at that URL. Any failure, including
        /// a null or empty URL, ends in a logged false rather than an exception.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UrlExists(string url)
        {
            SPWeb spWeb = null;

            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    LogHelper.WriteInfoLog("ex:Rel 3.3: UrlExists: the url was not defined");
                    // This is thrown inside the try block, so it is caught by the general handler
                    // below and turns into a false result.
                    throw new ArgumentNullException("The parameter url was not defined.");
                }

                spWeb = SharePointUtils.OpenWeb(url);

                // GetObject returns the file, folder, item or list found at the URL, so true means
                // some object resolves there, not only a file.
                var file = spWeb.GetObject(url);

                return null != file;

            }
            catch (FileNotFoundException)
            {
                // A missing file is the expected "not found" case and is logged separately from
                // other errors.
                LogHelper.WriteInfoLog("2:Url does not exists: {0}", url);
                return false;
            }
            catch (Exception exc)
            {
                LogHelper.WriteInfoLog("ex:Rel 3.3: url: {0} does not exist; ex: {1}", url ?? "(null)", exc);
                return false;
            }
            finally
            {
                spWeb.DisposeWeb();
            }
        }

        //Delete a list item by its ID    
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteListItemById(string webUrl, Guid listId, int itemId, bool isWelcomePage)
        {
            SPWeb web = null;

            SPList list = null;

            SPListItem item = null;

            try
            {
                // webUrl is replaced with a placeholder in the log only. The check below still
                // rejects it.
                LogHelper.WriteLevelLog(LogLevel.Verbose, "3:--Deleting Item ID {0} from the list id '{1}', web '{2}'...", new object[] { itemId, listId, webUrl ?? "(webUrl NULL)" });

                try
                {
                    //open the site and the list
                    if (string.IsNullOrEmpty(webUrl))
                        throw new ArgumentNullException("webUrl is null");

                    web = SharePointUtils.OpenWeb(webUrl);

                    list = web.Lists[listId];

                    //get the item that we want to delete    
                    item = list.GetItemElevated(itemId);

                    // A checked-out file has its checkout undone first. A failure there is ignored
                    // and deletion continues.
                    if (item.File != null)
                    {
                        if (item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                        {
                            try
                            {
                                item.File.UndoCheckOut();
                            }
                            catch
                            {
                            }
                        }
                    }

                    // A welcome page is never deleted. It is either flagged by the caller or
                    // matched case-insensitively against the root folder's welcome page, and is
                    // instead moved to a new numbered path.
                    if (isWelcomePage
                        || (web.RootFolder != null
                            && string.Compare(web.RootFolder.WelcomePage, item.Url, true) == 0))
                    {
                        //we need move those pages out first before we delete them
                        var file = web.GetFile(item.Url);

                        string path = web.Url + REL_32_INTERNALVERSION + item.Url;

                        // Anything from REL_32_INTERNALVERSION_SUFFIX onward is cut off, so a page
                        // that was already moved gets a fresh number instead of a stacked suffix.
                        int index = path.IndexOf(REL_32_INTERNALVERSION_SUFFIX);

                        if (index != -1)
                            path = path.Substring(0, index);

                        // The first candidate uses 1, and each loop pass tries the next number (2,
                        // 3, ...) until UrlExists reports no object at that path.
                        int counter = 1;

                        string newPath = path + REL_32_INTERNALVERSION_SUFFIX + (counter++) + REL_32_INTERNALVERSION;

                        while (UrlExists(newPath))
                        {
                            newPath = path + REL_32_INTERNALVERSION_SUFFIX + (counter++) + REL_32_INTERNALVERSION;
                        }

                        LogHelper.WriteLevelLog(LogLevel.Verbose, "Rel 3.2: path: {0}; newPath: {1}", new object[] { path, newPath });

                        // Moves the file and then points the root folder's welcome page at the
                        // file's new URL, so the web keeps working. The method returns without
                        // deleting anything.
                        file.MoveTo(newPath);

                        var folder = web.RootFolder;

                        folder.WelcomePage = file.Url;

                        folder.Update();

                        return;
                    }
                    item.Delete();
                }

                catch (SPException sex)
                {
                    // When the list was never resolved, the fault names the list as missing,
                    // whatever else caused the error.
                    if (list == null)
                    {
                        var err = String.Format("The List with Id: {0} does not exist in {1}; ex={2}", listId, webUrl, sex.Message);

                        LogHelper.WriteInfoLog(err, sex);

                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(sex), err);
                    }

                    var errMeth = String.Format("Exception Item:{0}, List: {1}; ex={2}", itemId, list.RootFolder == null ? listId.ToString() : list.RootFolder.ServerRelativeUrl, sex.Message);

                    LogHelper.WriteInfoLog(errMeth, sex);


                    // SharePoint errors saying source and destination are the same are logged and
                    // ignored, so the call ends without a fault.
                    if (sex.Message.StartsWith("Both the source and destination files are the same",
                                                StringComparison.InvariantCultureIgnoreCase)
                                    ||
                        sex.Message.StartsWith("Source and destination filenames must be different",
                                StringComparison.InvariantCultureIgnoreCase)
                         )
                    {
                        LogHelper.WriteInfoLog("8:Ignoring Exception='{0}'; details: {1}", sex.Message, sex);
                        return;
                    }
                    
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(sex), errMeth);
                }
                catch (Exception ex)
                {
                    // A null or empty webUrl also ends here, because list is still null when its
                    // ArgumentNullException is caught.
                    if (list == null)
                    {
                        var err = String.Format("The List with Id: {0} does not exist in {1}; ex={2}", listId, webUrl, ex.Message);

                        LogHelper.WriteInfoLog(err, ex);

                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), err);
                    }

                    // Once the list is resolved, argument errors are logged and swallowed, and the
                    // method returns normally.
                    if (ex is ArgumentException)
                    {
                        LogHelper.WriteInfoLog("FOLDER/FILE: Exception Item");
                        return;
                    }

                    var errMeth = String.Format("Exception Item:{0}, List: {1}; ex={2}", itemId, list.RootFolder == null ? listId.ToString() : list.RootFolder.ServerRelativeUrl, ex.Message);

                    LogHelper.WriteInfoLog(errMeth, ex);

                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), errMeth);
                }
            }
            finally
            {
                web.DisposeWeb();
            }
        }

        /// <summary>
        /// Writes the web's property count and then each key and value to the log. Nothing is
        /// returned or changed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DumpPropertyBagToLog(string webUrl)
        {
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWeb(webUrl);

                LogHelper.WriteInfoLog("Rel 3.3: --dump property sacks for web: {0} list={1}", webUrl, web.Properties.Count);

                foreach (DictionaryEntry item in web.Properties)
                {
                    LogHelper.WriteInfoLog("Rel 3.3: ----Key='{0}', Value='{1}'", item.Key, item.Value);
                }

                LogHelper.WriteInfoLog("Rel 3.3: --dump property bag for web {0} is done", webUrl);
                return;
            }
            catch (Exception exc)
            {
                LogHelper.WriteInfoLog("ex:Rel 3.3: DumpPropertyBagToLog: url: {0} does not exist; ex: {1}", webUrl, exc);

                // An unreachable URL or any other failure is logged and reported to the client as
                // a fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                web.DisposeWeb();
            }
        }

        #endregion//Rel 3.3
    }
}
