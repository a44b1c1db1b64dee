/*
 * Builds the folder tree and property sets for a LiveLink export: it lists the personal workspaces
 * of all users, the email volume rows read from the database, and the container children of a
 * folder, and wraps each as a Folder under its parent. Each listing first reuses any child the
 * parent already holds with the same href, then skips items already exported as roots, and only
 * then creates a new Folder. The Folder's properties are filled through the SetItemPropertyValue
 * overloads. The property set comes from GetItemPropertySet, which layers category and RM
 * attributes on a base set and caches the result in _idToPropertySet under a lock. Server calls go
 * through _llsessionImpers; a StopExportException either pauses the export, when IsPauseFromError
 * is set, or is rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Diagnostics;
using com.opentext.api;
using HtmlAgilityPack;
using Pri.LongPath;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        #region (Code From LiveLinkExporter) Copied to here

        /// <summary>
        /// Lists every user and turns each user's personal workspace into a Folder under parent,
        /// returning those already present under parent and the newly built ones. A failure on one
        /// user is logged and the loop moves on, so one bad workspace never stops the rest. With
        /// getLite the workspace keeps the base folder property set and is flagged IsLite instead
        /// of having its full attribute values read.
        /// </summary>
        private IEnumerable<Folder> GetPersonalWS(Folder parent, bool getLite)
        {
            List<Folder> result = new List<Folder>();
            LLValue allUsers = new LLValue();
            // If the user list cannot be read, an empty list is returned after a warning, so
            // callers get no workspaces rather than an exception.
            int status = _llsessionImpers.ListUsers(allUsers);

            if (status != 0)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed getting personal workspaces: {0}", GetErrorMessage(status));
                return result;
            }

            LLValue llrMyInfo = new LLValue();
            _llsessionImpers.GetCurrentUserID(llrMyInfo);
            // The caller's own id is needed below because that user's workspace is opened through
            // AccessPersonalWS rather than through GetObjectInfo.
            int myUserId = llrMyInfo.toInteger();
            LLValueEnumeration v = allUsers.enumerateValues();
            while (v.hasMoreElements())
            {
                LLValue llUser = (LLValue)v.nextElement();
                try
                {
                    string userName = LLValueUtil.GetValue(llUser, "Name");
                    int userId = llUser.toInteger("ID");

                    // Users named exactly "eLink" (an ordinal, case-sensitive compare) get no
                    // workspace folder.
                    if (string.Compare(userName, "eLink") == 0)
                    {
                        continue;
                    }

                    //Get the Personal WS of another user
                    LLValue llrPWSFolder = new LLValue();
                    
                    if (userId == myUserId)
                    {
                        llrPWSFolder = GetPersonalWS();
                    }
                    else
                    {
                        // Other users' workspaces are fetched by passing the negated user id as
                        // the volume and the user id as the node, so user 42 is read with (-42,
                        // 42). User id 1000 is the one exception and is always read with the fixed
                        // pair shown here.
                        if (userId == 1000)
                        {
                            status = _llsessionImpers.GetObjectInfo(-2003, 2003, llrPWSFolder);
                        }
                        else
                        {
                            status = _llsessionImpers.GetObjectInfo(-userId, userId, llrPWSFolder);
                        }

                        // A status of 103101 is only logged, as a permission refusal. Any other
                        // nonzero status is also added to the execution report as a warning.
                        // Either way the user is skipped.
                        if (status == 103101)
                        {
                            Log.WriteLine(LogLevel.Warning, LogName,
                                          "User does not have permissions to access the Personal Workspace for user {0}: {1}",
                                          userName, GetErrorMessage(status));
                            continue;
                        }
                        else if (status != 0)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading personal workspace of user {0}. See logs for details.", userName);
                            Log.WriteLine(LogLevel.Warning, LogName,
                                          "Failed getting personal workspaces for user {0}: {1}",
                                          userName, GetErrorMessage(status));
                            continue;
                        }
                    }

                    string hrefPWS = GetObjectUrl(llrPWSFolder);
                    // The href is the identity of a folder: if the parent already holds a
                    // subfolder with this href, that instance is returned and no duplicate is
                    // built.
                    Folder pws = parent.GetSubfolderByHref(hrefPWS);
                    
                    if (pws != null)
                    {
                        result.Add(pws);
                        continue;
                    }

                    string title = FileUtil.GetValidFileSystemName(LLValueUtil.GetValue(llrPWSFolder, "Name"));
                    // The raw name is first made valid for the file system and then made unique
                    // among the parent's children, so two users with the same workspace name do
                    // not collide.
                    title = parent.GetUnusedName(title);

                    LiveLinkType llType_PWS = (LiveLinkType)llrPWSFolder.toInteger("SubType");
                    int volumeId = llrPWSFolder.toInteger("VolumeId");
                    int nodeId_PWS = llrPWSFolder.toInteger("ID");

                    // A workspace that was already exported as a root folder is dropped here, so
                    // it is not exported a second time under this parent.
                    if (_rootFolders.ContainsKey(hrefPWS))
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Ignoring personal workspace '{0}' - it was handled as a root", nodeId_PWS);
                        continue;
                    }

                    PropertySet personalFolderPropSet;

                    if (getLite)
                    {
                        personalFolderPropSet = LiveLinkPropertySets.CustomizedFolderPropertySet;
                    }
                    else
                    {
                        // The full path asks the server for category and RM attributes of the node
                        // with version 0, which may give a set other than the base folder set.
                        personalFolderPropSet = GetItemPropertySet(volumeId, nodeId_PWS, 0, LiveLinkPropertySets.CustomizedFolderPropertySet);
                    }

                    pws = new Folder(parent, title, hrefPWS, personalFolderPropSet);

                    // The workspace inherits the parent's UTC offset, not the server offset, so
                    // its dates are shifted the same way as its parent's.
                    pws.UtcOffset = parent.UtcOffset;
                    pws.Id = nodeId_PWS.ToString();

                    SetItemPropertyValue(pws, LiveLinkProperties.TitleProperty, title);
                    SetItemPropertyValue(pws, LiveLinkProperties.IdProperty, nodeId_PWS);
                    SetItemPropertyValue(pws, LiveLinkProperties.VolIdProperty, volumeId);
                    SetItemPropertyValue(pws, LiveLinkProperties.ItemTypeProperty, (int)llType_PWS);
                    SetItemPropertyValue(pws, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)llType_PWS));
                    AssignItemPropertyValue(pws, LiveLinkProperties.ModifiedProperty, llrPWSFolder, "ModifyDate");
                    AssignItemPropertyValue(pws, LiveLinkProperties.CreatedProperty, llrPWSFolder, "CreateDate");
                    // CreatedBy is set to the id of the user whose workspace this is, while
                    // OwnedBy is copied from the node's own UserId attribute.
                    SetItemPropertyValue(pws, LiveLinkProperties.CreatedByProperty, userId);
                    AssignItemPropertyValue(pws, LiveLinkProperties.DescriptionProperty, llrPWSFolder, "Comment");
                    AssignItemPropertyValue(pws, LiveLinkProperties.OwnedByProperty, llrPWSFolder, "UserId");
                    if (!getLite)
                    {
                        // Only non-lite folders have their remaining attribute values read from
                        // the server.
                        SetItemPropertyValues(nodeId_PWS, volumeId, 0, pws);
                    }
                    else
                    {
                        pws.IsLite = true;
                    }

                    result.Add(pws);
                }
                catch (StopExportException)
                {
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName 
                            , "Download has failed due to a server issue. It will be retried once the export process is completed.");
                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading personal workspace: " + ex.Message);
                    Log.WriteLine(LogLevel.Warning, LogName, "Failed reading personal workspace", ex);
                }
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Finished retrieving personal workspaces. Found {0} items", result.Count);

            return result;
        }

        /// <summary>
        /// Turns each active email volume row from the database into a Folder under parent, reusing
        /// a subfolder the parent already has with the same href. When the database query fails,
        /// the error is logged and the empty table makes the method return an empty list. A row
        /// that fails to convert is logged and skipped.
        /// </summary>
        private IEnumerable<Folder> GetEmailVolume(Folder parent, bool getLite)
        {
            DataTable emails = new DataTable();
            List<Folder> result = new List<Folder>();
            try
            {
                emails = _dBDownloader.GetAllActiveEmailVolume();
            }
            catch (Exception ex)
            {
                LogERError("Failed to get Email Volume from database", ex);
                Log.WriteLine(LogLevel.Warning,LogName, "Failed to get Email Volume from database.", ex);
            }
            foreach (DataRow email in emails.Rows)
            {
                try
                {
                    string title = email["Name"].ToString();
                    // SubType, DataId, OwnerId and VersionNum go through Convert.ToInt32, so a
                    // DBNull or non-numeric cell throws and only that row is skipped.
                    int subType = Convert.ToInt32(email["SubType"]);
                    int DataId = Convert.ToInt32(email["DataId"]);
                    int OwnerId = Convert.ToInt32(email["OwnerId"]);
                    int VersionNumber = Convert.ToInt32(email["VersionNum"]);
                    // The href is built from the data id, version and subtype with no scope, so
                    // the same row maps to the same href on every run and the lookup below finds
                    // it again.
                    string href = GetObjectUrl(DataId.ToString(), VersionNumber, (LiveLinkType)subType, LiveLinkScope.None);

                    Folder emailFolder = parent.GetSubfolderByHref(href);

                    if (emailFolder != null)
                    {
                        result.Add(emailFolder);
                        continue;
                    }

                    // The folder name carries the data id so that volumes sharing a title stay
                    // distinct: a row titled "Inbox" with DataId 42 becomes "Inbox(42)", while the
                    // Title property keeps the plain "Inbox".
                    emailFolder = new Folder(parent, title + "(" + DataId.ToString() + ")", href, LiveLinkPropertySets.CustomizedFolderPropertySet);

                    // Unlike the other listings, email folders take the server UTC offset rather
                    // than the parent's.
                    emailFolder.UtcOffset = _serverUtcOffset;

                    emailFolder.Id = DataId.ToString();

                    SetItemPropertyValue(emailFolder, LiveLinkProperties.TitleProperty, title);
                    SetItemPropertyValue(emailFolder, LiveLinkProperties.IdProperty, DataId);
                    // The row's OwnerId is stored as the volume id of the folder.
                    SetItemPropertyValue(emailFolder, LiveLinkProperties.VolIdProperty, OwnerId);
                    SetItemPropertyValue(emailFolder, LiveLinkProperties.ItemTypeProperty, subType);
                    SetItemPropertyValue(emailFolder, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText(subType));

                    result.Add(emailFolder);
                }
                catch (Exception ex)
                {
                    LogERError("Failed to get Email Volume Item with Id: {0}", email["DataId"],ex);
                    Log.WriteLine(LogName, "Failed to get Email Volume Item with Id: {0}", email["DataId"], ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the container children of one node and returns them as Folders under parent. Each
        /// child has to pass, in order: the ignored-subtype check, the container check, the
        /// direct-root name filter, the href reuse check and the root check. queryStr is passed
        /// through to ListObjects unchanged.
        /// </summary>
        private IEnumerable<Folder> GetSubFolders(Folder parent, int parentId, int parentVolId, string queryStr, bool getLite)
        {
            Log.WriteLine(LogLevel.Debug, LogName, "Retrieving sub folders of folder '{0}' Id: {1}", parent.Name, parentId);
            List<Folder> result = new List<Folder>();
            LLValue llSubItems = new LLValue();
            int status = _llsessionImpers.ListObjects(parentVolId, parentId, null, queryStr, 2, llSubItems);
            if (status != 0)
            {
                // For parent ids -7, -18 and the email volume root, a listing failure returns an
                // empty list with no report entry and no error raised.
                if (parentId == -7 || parentId == EmailVolumeRootId || parentId == -18)
                { /* We don't want to print user to see an error for personal workspace. Need to be in debug*/
                    return result;
                }

                // When a pause has been signalled, the thread waits here before reporting, so the
                // report entry and the status checks run only after the pause ends.
                if (_psi.PausedSignaled)
                {
                    base.WaitOne();
                }
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading sub folders of parent (ID: {0}) '{1}'. See logs for details.",
                    parentId,
                    parent.Name);
                Log.WriteLine(LogLevel.Warning, LogName, "Failed getting list of objects in parent (ID: {0}) '{1}': {2}",
                              parentId,
                              parent.Name,
                              GetErrorMessage(status));
                // CheckStatusResult and ThrowUserFriendlyError may throw for this status. The
                // empty list is returned only when neither of them does.
                CheckStatusResult(status);
                ThrowUserFriendlyError(status);
                // Ignore any errors and proceed with the remaining items.
                return result;
            }

            LLValueEnumeration childItemEnumerator = llSubItems.enumerateValues();

            while (childItemEnumerator.hasMoreElements())
            {
                LLValue llCurrentItem = (LLValue)childItemEnumerator.nextElement();
                // The placeholder name is kept in place until the real name is known, so failures
                // that happen before that point still name something in the report.
                string attrName = "<UNKNOWN>";
                try
                {
                    LiveLinkType subType_Child = (LiveLinkType)llCurrentItem.toInteger("SubType");
                    int volumeId_Child = llCurrentItem.toInteger("VolumeId");
                    int nodeId_Child = llCurrentItem.toInteger("ID");
                    LiveLinkType subType_Parent = (LiveLinkType)parent.GetPropertyValue(LiveLinkProperties.ItemTypeProperty);
                    // Ordering is read from the listed record before GetObjectInfo refreshes that
                    // record below. It is used only when the parent is a compound document.
                    string childOrdering_Parent = LLValueUtil.GetValue(llCurrentItem, "Ordering");

                    if (LLUtils.SubTypeToIgnore(subType_Child))
                    {
                        continue;
                    }

                    /* Check if item is container or not */
                    if (!IsContainer(nodeId_Child, parentId, parentVolId, subType_Child))
                    {
                        continue;
                    }
                    string originalFolderName = LLValueUtil.GetValue(llCurrentItem, "Name");
                    try
                    {
                        // Direct-root filter. When the parent id has an entry with a non-empty
                        // list, only children whose name matches a listed name (ignoring case) go
                        // on. Otherwise the grandparent's entry is searched for the parent's name,
                        // and when found, only children named in its subFolders set (lowercased)
                        // go on. Any exception here is swallowed and the child is kept, for
                        // example when the parent has no parent or no entry exists.
                        if (dictDirectRoots.ContainsKey(parentId.ToString()))
                        {
                            var lstSubfolders = dictDirectRoots[parentId.ToString()];
                            if ((lstSubfolders.Count > 0) && (lstSubfolders.Where(a => a.Name.ToLower() == originalFolderName.ToLower()).SingleOrDefault() == null))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            string pId = parent.Parent?.Id;
                            var subfolderByName = dictDirectRoots[pId.ToString()]
                                .Where(a => a.Name.ToLower() == parent.Name.ToLower()).SingleOrDefault();
                            if ((subfolderByName != null) && (!subfolderByName.subFolders.Contains(originalFolderName.ToLower())))
                            {
                                continue;
                            }
                        }
                    }
                    catch (Exception) { }

                    // This refreshes llCurrentItem in place with the node's full info, such as
                    // ChildCount, that is read further down. The returned status is not checked.
                    _llsessionImpers.GetObjectInfo(volumeId_Child, nodeId_Child, llCurrentItem);
                    attrName = FileUtil.GetValidFileSystemName(originalFolderName);
                    //http://msdn.microsoft.com/en-us/library/windows/desktop/aa365247(v=vs.85).aspx
                    attrName = parent.GetUnusedName(attrName, attrName + " {0}", true);

                    string href = GetObjectUrl(llCurrentItem);
                    Folder subFolder = parent.GetSubfolderByHref(href);

                    if (subFolder != null)
                    {
                        result.Add(subFolder);
                        continue;
                    }

                    // A child that is itself an export root is left out here, so it appears only
                    // once, as a root.
                    if (_rootFolders.ContainsKey(href))
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Ignoring folder '{0}' - it was handled as a root",
                                      nodeId_Child);
                        continue;
                    }

                    Log.WriteLine(LogLevel.Debug, LogName, "Creating sub folder. Id: {0} Name: {1} ", nodeId_Child, attrName);

                    PropertySet propertyset;

                    if (getLite)
                    {
                        propertyset = LiveLinkPropertySets.CustomizedFolderPropertySet;
                    }
                    else
                    {
                        propertyset = GetItemPropertySet(volumeId_Child, nodeId_Child, 0, LiveLinkPropertySets.CustomizedFolderPropertySet);
                    }

                    subFolder = CreateFolder(volumeId_Child, nodeId_Child, parent, attrName, href, (int)subType_Child, llCurrentItem, getLite);
                    subFolder.UtcOffset = parent.UtcOffset;
                    // Children of a compound document keep their server ordering as a property, so
                    // their order can be rebuilt.
                    if (subType_Parent == LiveLinkType.CompoundDocument)
                    {
                        SetItemPropertyValue(subFolder, LiveLinkProperties.OrderingProperty, childOrdering_Parent);
                    }
                    try
                    {
                        //We need the sub-folder children count, to check whether -folder to folder conversion is required
                        if ((subType_Child == LiveLinkType.Folder) && (llCurrentItem.toInteger("ChildCount") == 0))
                        {
                            // Only plain folders that report zero children are recorded as having
                            // no subitems. Folders with children, and other container types, leave
                            // _folderHasSubitems untouched, and a missing ChildCount is ignored.
                            _folderHasSubitems[nodeId_Child] = false;
                        }
                    }
                    catch { }

                    result.Add(subFolder);
                }
                catch (StopExportException)
                {
                    if (IsPauseFromError)
                    { Log.WriteLine(LogLevel.Warning, LogName
                         , "Download has failed due to a server issue. It will be retried once the export process is completed.");
                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading sub folder '" + attrName + "': " + ex.Message);
                    Log.WriteLine(LogLevel.Warning, LogName, "Failed reading sub folder: {0}", attrName, ex);
                }
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Finished retrieving sub folders of folder '{0}' Id: {1} Found {2} items", parent.Name, parentId, result.Count);

            return result;
        }

        /// <summary>
        /// Returns the property set for one item. It starts from basicPropSet, swaps in a
        /// category-derived set when categories are exported on a server of major version 9 or
        /// later (falling back to the base when that yields null), then lets GetRMPropertySet
        /// extend it. compoundEmailContainerId, -1 by default, is only passed on to the RM lookup.
        /// </summary>
        private PropertySet GetItemPropertySet(int itemVolId, int itemId, int itemVersion, PropertySet basicPropSet, int compoundEmailContainerId = -1)
        {
            try
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Requesting item's property set. Id: {0} BasePropertySet: {1}", itemId, basicPropSet != null ? basicPropSet.Id : "None");
                PropertySet fixedPropertySet = basicPropSet;
                PropertySet propSet;

                if (_customOptions.ExportCategories && _llVersionMajor >= 9)
                {
                    fixedPropertySet = GetItemCategoryPropertySet(itemVolId, itemId, itemVersion, basicPropSet);
                    if (fixedPropertySet == null)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Failed generating item id '{0}' property set. Using base property set '{1}' from GetItemPropertySet", itemId, basicPropSet != null ? basicPropSet.Id : "None");
                        fixedPropertySet = basicPropSet;
                    }
                }

                if (_customOptions.ExportRMAttributes)
                {
                    fixedPropertySet = GetRMPropertySet(itemId, fixedPropertySet, compoundEmailContainerId);
                }

                // The lock keeps concurrent callers from registering the same set twice. An entry
                // already cached under the same Id wins over the set just built, so every item
                // with that Id shares one instance.
                lock (_idToPropertySet)
                {
                    if (_idToPropertySet.TryGetValue(fixedPropertySet.Id, out propSet))
                    {
                        return propSet;
                    }
                    else
                    {
                        // Only derived sets are registered, both in the global customized list and
                        // in the cache. A base set returned unchanged is never added.
                        if (!object.ReferenceEquals(fixedPropertySet, basicPropSet))
                        {
                            LiveLinkPropertySets.CustomizedLiveLinkPropertySets.Add(fixedPropertySet);
                            _idToPropertySet[fixedPropertySet.Id] = fixedPropertySet;
                        }
                    }
                }
                return fixedPropertySet;
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Warning, LogName
                         , "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }

                // After a pause caused by a server error, the item falls back to the unmodified
                // base set rather than retrying.
                return basicPropSet;
            }
            catch (Exception ex)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed getting property set for item '{0}': {1}",
                                          itemId, ex.Message);
                Log.WriteLine(LogLevel.Warning, LogName, "Failed getting property set for item '{0}'", itemId, ex);
                // Failures other than a stop are reported as errors and then rethrown, so callers
                // such as the listings above catch them per item.
                throw;
            }
        }

        /// <summary>
        /// Adds the RM attributes to basePropertySet when the item turns out to be a classified
        /// record. For example, a base set with Id "Folder" yields "Folder RM Included", which
        /// holds the base properties and display-name property plus RMAttribute.RMProperties. A set
        /// that is already cached under that Id is reused. An item that is not a record, or that
        /// fails, is retried once with compoundEmailContainerId when one is given and differs from
        /// itemId. Because that retry passes the container as the item, the condition is false on
        /// the second call, so it recurses at most once. Otherwise the base set is returned.
        /// </summary>
        private PropertySet GetRMPropertySet(int itemId, PropertySet basePropertySet, int compoundEmailContainerId)
        {

            if (!_customOptions.ExportRMAttributes)
            {
                return basePropertySet;
            }

            LLValue llClassToEdit = new LLValue();

            Log.WriteLine(LogLevel.Debug, LogName, "Requesting item '{0}' RM field. Trying to add it to existing propertySet '{1}'", itemId, basePropertySet != null ? basePropertySet.Id : "None");

            try
            {
                _llsessionImpers.GetRMGetClassifyInfo(itemId, llClassToEdit);
                // Checking llClassToEdit to see if ItemID is a valid record.
                bool isValidClassToEdit = false;
                try
                {
                    // An empty classify result counts as "not a record". An error while
                    // enumerating it is logged at debug level and is treated the same way.
                    isValidClassToEdit = llClassToEdit.enumerateValues().hasMoreElements();
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "#Diagnostic: GetRMPropertySet(): classInfo.enumerateValues().hasMoreElements(): Item '{0}'", itemId, ex);
                }

                if (llClassToEdit != null && (llClassToEdit.isAssoc() || llClassToEdit.isRecord()) && isValidClassToEdit)
                {
                    PropertySet propset;

                    string newPropSetId = basePropertySet.Id + " RM Included";

                    lock (_idToPropertySet)
                    {
                        if (!_idToPropertySet.TryGetValue(newPropSetId, out propset))
                        {
                            propset = new PropertySet(newPropSetId, "", basePropertySet.ForFolder);
                            propset.AddProperties(basePropertySet.Properties);
                            propset.DisplayNameProperty = basePropertySet.DisplayNameProperty;

                            propset.AddProperties(RMAttribute.RMProperties);
                            // RM choice lists are filled in when the RM-extended set is first
                            // built here.
                            CreateRMPropertyChoices();
                        }
                    }

                    return propset;
                }
                else if (compoundEmailContainerId != -1 && itemId != compoundEmailContainerId)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "GetRMPropertySet(): Retrying for item id: '{0}' using compoundEmailContainerId: '{1}'", itemId, compoundEmailContainerId);
                    return GetRMPropertySet(compoundEmailContainerId, basePropertySet, compoundEmailContainerId);

                }
            }
            catch (Exception ex)
            {
                if (compoundEmailContainerId != -1 && itemId != compoundEmailContainerId)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Failed generating RM Propertyset for item id '{0}' property set. Using propertySet '{1}'. Retrying with compoundEmailContainerId '{2}'", itemId, basePropertySet.Id, compoundEmailContainerId, ex);
                    return GetRMPropertySet(compoundEmailContainerId, basePropertySet, compoundEmailContainerId);
                }
                else
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Failed generating RM Propertyset for item id '{0}' property set. Using propertySet '{1}'", itemId, basePropertySet.Id, ex);
                    return basePropertySet;
                }
            }
            return basePropertySet;
        }

        /// <summary>
        /// Fills the choice lists of the RM properties from the server's RM codes. It runs the
        /// query only while LLSessionImpersonator.RMCodes is null, and holds a lock on
        /// RMAttribute.RMProperties so concurrent callers do not fetch at the same time. The nine
        /// LLValue buffers are passed as outputs of GetRMCodes. Only the returned map is used,
        /// keyed by tag group id.
        /// </summary>
        private void CreateRMPropertyChoices()
        {

            lock (RMAttribute.RMProperties)
            {
                if (LLSessionImpersonator.RMCodes == null)
                {
                    LLValue tagGroupIDs = new LLValue();
                    LLValue tagGroupNames = new LLValue();
                    LLValue tagIDs = new LLValue();
                    LLValue tagNames = new LLValue();
                    LLValue tagValues = new LLValue();
                    LLValue descriptions = new LLValue();
                    LLValue autoIDs = new LLValue();
                    LLValue mandatories = new LLValue();
                    LLValue barcodes = new LLValue();

                    Dictionary<string, List<string>> mapTagGroups = _llsessionImpers.GetRMCodes(tagGroupIDs, tagGroupNames,
                                                                           tagIDs, tagNames, tagValues, descriptions,
                                                                           autoIDs, mandatories, barcodes);
                    if (mapTagGroups != null)
                    {
                        foreach (Property property in RMAttribute.RMProperties)
                        {
                            foreach (string tagGroupID in mapTagGroups.Keys)
                            {
                                // A property matches a tag group when its Id is "rims" followed by
                                // the group id. For example, tag group "7" supplies the choices of
                                // property "rims7". Choices are appended to what the property
                                // already holds.
                                if (property.Id == "rims" + tagGroupID)
                                {
                                    property.Choices.AddRange(mapTagGroups[tagGroupID]);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Opens the enterprise workspace and returns its node info. A nonzero status goes through
        /// CheckStatusResult. After a pause on a server error, the method calls itself to try
        /// again. Any other failure is logged, together with the status message when the server
        /// returned one, and rethrown.
        /// </summary>
        private LLValue GetEnterpriseWS()
        {
            int status = 0;
            try
            {
                LLValue llrEnterpriseWS = new LLValue();
                status = _llsessionImpers.AccessEnterpriseWS(llrEnterpriseWS);
                CheckStatusResult(status);
                return llrEnterpriseWS;
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Warning, LogName
                         , "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }

                return GetEnterpriseWS();
            }
            catch (Exception ex)
            {
                LogERError("Failed to get Enterprise Workspace", ex);
                if (status != 0)
                {
                    LogERError(GetErrorMessage(status));
                }
                throw;
            }
        }

        /// <summary>
        /// Opens the caller's own personal workspace. It differs from GetEnterpriseWS in that a
        /// stop is rethrown even after pausing, so the per-user catch in the workspace listing
        /// decides what happens next.
        /// </summary>
        private LLValue GetPersonalWS()
        {
            int status = 0;
            try
            {
                LLValue llrEnterpriseWS = new LLValue();
                status = _llsessionImpers.AccessPersonalWS(llrEnterpriseWS);
                CheckStatusResult(status);
                return llrEnterpriseWS;
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Warning, LogName
                         , "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                throw;
            }
            catch (Exception ex)
            {
                LogERError("Failed to get Personal Workspace", ex);
                if (status != 0)
                {
                    LogERError(GetErrorMessage(status));
                }
                throw;
            }
        }

        /// <summary>
        /// Copies one attribute of a server record into an item property, choosing the conversion
        /// from the attribute's runtime type. The checks run in the order boolean, date, double,
        /// integer, long, string, and the first match wins. Dates are parsed from the attribute's
        /// string form by LLUtils.GetDateTime. A missing or undefined attribute, an unknown type or
        /// any exception only logs a warning and leaves the property unset. The log messages show
        /// item.Name in the place of the item ID.
        /// </summary>
        private void AssignItemPropertyValue(Item item, Property property, LLValue llObject, string attributeName)
        {
            try
            {
                LLValue llAttribute = llObject.toValue(attributeName);
                if (llAttribute == null || !llAttribute.isDefined())
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Item ID: {0} doesn't have an attribute named '{1}'", item.Name, attributeName);
                    return;
                }

                if (llAttribute.isBoolean())
                {
                    SetItemPropertyValue(item, property, llAttribute.toBoolean());
                    return;
                }

                if (llAttribute.isDate())
                {
                    SetItemPropertyValue(item, property, LLUtils.GetDateTime(llAttribute.ToString()));
                    return;
                }
                if (llAttribute.isDouble())
                {
                    SetItemPropertyValue(item, property, llAttribute.toDouble());
                    return;
                }

                if (llAttribute.isInteger())
                {
                    SetItemPropertyValue(item, property, llAttribute.toInteger());
                    return;
                }

                if (llAttribute.isLong())
                {
                    SetItemPropertyValue(item, property, llAttribute.toLong());
                    return;
                }

                if (llAttribute.isString())
                {
                    SetItemPropertyValue(item, property, LLValueUtil.GetValue(llAttribute));
                    return;
                }

                Log.WriteLine(LogLevel.Warning, LogName, "Item ID: {0} has an attribute named '{1}' with an unknown type: {2}", item.Name, attributeName, llAttribute.type());
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed assigning attribute '{0}' with value for item ID: {1}", attributeName, item.Name, ex);
            }
        }

        /// <summary>
        /// This overload trims invalid XML characters from form values and does not shift dates by
        /// the server offset.
        /// </summary>
        private void SetItemPropertyValue(Item item, Property property, object value)
        {
            SetItemPropertyValue(item, property, value, false, true);
        }

        /// <summary>
        /// This overload lets the caller choose date shifting, but it never trims invalid XML
        /// characters.
        /// </summary>
        private void SetItemPropertyValue(Item item, Property property, object value, bool fixToUTC)
        {
            SetItemPropertyValue(item, property, value, fixToUTC, false);
        }

        /// <summary>
        /// Normalizes a value and then stores it on the item. Nulls, empty strings, empty lists and
        /// a user-type property given NoOwner.Id (compared with ==) store nothing. Any failure is
        /// logged and added to the report as an error instead of being thrown, so one bad property
        /// does not stop the item.
        /// </summary>
        private void SetItemPropertyValue(Item item, Property property, object value, bool fixToUTC, bool trimInvalidXmlChar)
        {
            try
            {
                if (value == null)
                {
                    return;
                }

                if (property.PropertyType == PropertyType.User && value == NoOwner.Id)
                {
                    return;
                }

                if (property is LiveLinkAttribute && value is ArrayList)
                {
                    if (((ArrayList)value).Count == 0)
                    {
                        return;
                    }

                    // A list for a multi-row choice attribute is joined with "; ", so
                    // {"A","B","C"} becomes "A; B; C".
                    if (((LiveLinkAttribute)property).NumOfRows > 1 &&
                        (property.PropertyType == PropertyType.Choice || property.PropertyType == PropertyType.MultipleChoice))
                    {
                        object[] values = ((ArrayList)value).ToArray();
                        string s = values[0].ToString();
                        for (int i = 1; i < values.Length; i++)
                        {
                            s += ("; " + values[i]);
                        }
                        value = s;
                    }
                    else if (property.PropertyType == PropertyType.Form)
                    {
                        string finalValue = string.Empty;
                        foreach (object curVal in value as ArrayList)
                        {
                            string temp = curVal.ToString();
                            if (trimInvalidXmlChar)
                            {
                                temp = XmlUtils.RemoveInvalidXmlCharacters(temp);
                            }
                            temp = XmlUtils.GetValidHTMLString(temp);

                            finalValue += "<br/>" + temp;
                        }

                        if (finalValue.StartsWith("<br/>"))
                        {
                            value = finalValue.Substring("<br/>".Length);
                        }
                        else
                        {
                            value = finalValue;
                        }
                    }
                }

                // A string produced by the joins above passes through the string rules too. A
                // single string form value gets the same cleaning as the list entries.
                if (value is string)
                {
                    if (string.IsNullOrEmpty((string)value))
                    {
                        return;
                    }

                    if (property.PropertyType == PropertyType.Form)
                    {
                        if (trimInvalidXmlChar)
                        {
                            value = XmlUtils.RemoveInvalidXmlCharacters(value.ToString());
                        }

                        value = XmlUtils.GetValidHTMLString(value.ToString());
                    }
                    // Choice values stored on folders have their HTML tags removed, while
                    // documents keep the raw text.
                    if (item is Folder && (property.PropertyType == PropertyType.Choice))
                    {
                        value = TextUtils.StripHtmlTags(value.ToString());
                    }
                }
                else if (value is DateTime)
                {
                    // Date-only properties become a short date string in the current culture.
                    // Otherwise the date is shifted by _serverUtcOffset when fixToUTC is set, and
                    // converted with ToUniversalTime when it is not.
                    if (property.PropertyType == PropertyType.DateOnly)
                    {
                        value = ((DateTime)value).ToShortDateString();
                    }
                    else if (fixToUTC)
                    {
                        value = ((DateTime)value) - _serverUtcOffset;
                    }
                    else
                    {
                        value = ((DateTime)value).ToUniversalTime();
                    }
                }

                // An integer size also sets the document's Size field, in addition to being stored
                // as a property value.
                if (property == LiveLinkProperties.SizeProperty && item is Document && value is int)
                {
                    ((Document)item).Size = (int)value;
                }
                item.AddPropertyValue(property, value);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "An error occurred at item {0} when setting property {1} to {2}", item.Href, property.Title, value ?? "(null)", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "An error occurred at item {0} when setting property {1} to {2}. See logs for details.",
                                          item.Href,
                                          property.Title, value ?? "(null)");
            }
        }

        /// <summary>
        /// Builds the identifying record for one node and returns its category ids. A version is
        /// added only when versionNumber is above 0, so 0 asks about the node without a version.
        /// When categories are not exported, or the server major version is below 9, an empty array
        /// is returned without a server call.
        /// </summary>
        private IEnumerable<LLValue> GetObjectCategoryIDs(int voluemId, int nodeId, int versionNumber)
        {
            if (!_customOptions.ExportCategories || _llVersionMajor < 9)
            {
                return new LLValue[0];
            }

            LLValue objInfo = new LLValue().setAssocNotSet();
            objInfo.add("ID", nodeId);
            objInfo.add("VolumeID", voluemId);
            if (versionNumber > 0)
            {
                objInfo.add("Version", versionNumber);
            }
            return GetObjectCategoryIDs(objInfo);
        }

        /// <summary>
        /// Queries the server for the category ids of the object described by objInfo, after
        /// waiting out any signalled pause. A result that is not a list gives an empty array. A
        /// stop is rethrown even after pausing. Other failures are logged, with the status message
        /// when the server returned one, and rethrown.
        /// </summary>
        private IEnumerable<LLValue> GetObjectCategoryIDs(LLValue objInfo)
        {
            if (!_customOptions.ExportCategories || _llVersionMajor < 9)
            {
                return new LLValue[0];
            }

            int status = 0;
            try
            {
                LLValue categoryIDs = new LLValue();
                if (_psi.PausedSignaled)
                {
                    base.WaitOne();
                }
                status = _llsessionImpers.ListObjectCategoryIDs(objInfo, categoryIDs);
                CheckStatusResult(status);

                List<LLValue> result = new List<LLValue>();
                if (categoryIDs.isList())
                {
                    LLValueEnumeration iter = categoryIDs.enumerateValues();
                    while (iter.hasMoreElements())
                    {
                        result.Add(iter.nextValue());
                    }
                }
                return result.ToArray();
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Warning, LogName
                         , "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                throw;
            }
            catch (Exception ex)
            {
                // The pause check is repeated here so that error handling waits for a pause to end
                // before logging and rethrowing.
                if (_psi.PausedSignaled)
                {
                    base.WaitOne();
                }
                LogERError("Error getting object category ID", ex);
                if (status != 0)
                {
                    LogERError(GetErrorMessage(status));
                }
                throw;
            }
        }

        #endregion
    }
}
