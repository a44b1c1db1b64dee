/*
 * Builds the exported item list for one LiveLink folder. It fetches the folder's children, plus a
 * second volume-level query when the parent's type calls for it. It swaps each email container for
 * the email it holds, settles each child's name and file extension, and drops subtypes the export
 * options exclude. It then lists the child's versions and creates Document, mail, link or alias
 * items, either for every version or for only the first one handled. If versions cannot be listed,
 * it falls back to a single unversioned document, link, alias or generation item. It can also add
 * rendition documents read from the database. Along the way it fills the shared
 * _itemVersionToProviderId map that database downloads use, and it honours the pause signal at the
 * start, for each child and in error handlers.
 */
#define NO_THREADING
#define FOLDER_ENDING_FIX
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using com.opentext.api;
using Pri.LongPath;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
using Directory = Pri.LongPath.Directory;
using System.Data.SqlServerCe;
using System.Data.OleDb;
using System.Data;
using System.Web.UI;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using System.Collections.Concurrent;
using Exce = System.Data.OleDb.OleDbException;
using WsO = System.Data.OleDb.OleDbConnectionStringBuilder;
using System.Xml.Serialization;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// numberOfItems of -1 means no limit. Otherwise the limit is checked only before each
        /// child, so one child with several versions or renditions can push the returned array past
        /// it. For example, with a limit of 2 and a first child that has three exported versions,
        /// three items are returned.
        /// </summary>
        Item[] CreateItems(Folder parent, int numberOfItems, IEnumerable<PropertyValuePair> filters, bool useORCondition)
        {
            // Waits before the first server call so a pause requested between folders takes effect
            // before any new requests are sent.
            if (_psi.PausedSignaled)
                WaitOne();

            // Parent id, volume id and type are read as boxed ints; these casts throw if the
            // parent folder was built without those properties.
            int pid = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);
            int vid = (int)parent.GetPropertyValue(LiveLinkProperties.VolIdProperty);
            LiveLinkType ptype = (LiveLinkType)parent.GetPropertyValue(LiveLinkProperties.ItemTypeProperty);
            // Starts empty so that the volume query below is optional and the normal child query
            // always appends to the same list.
            List<LLValue> subitems = new List<LLValue>();
            // For parent types that LLUtils flags, GetSubItems is first called with the negated
            // parent id as the first argument and the parent id as the second; these results come
            // before the ordinary children in processing order.
            if (LLUtils.RetrieveVolumeSubItems(ptype))
            {
                // Copied into a new list so the following AddRange can append the ordinary child
                // query to it.
                subitems = new List<LLValue>(GetSubItems(-pid, pid, parent.Name, _getItemsQuery, filters, useORCondition));
            }
            // The ordinary query uses the parent id with the parent's own volume id, and is always
            // run whatever the parent type.
            subitems.AddRange(new List<LLValue>(GetSubItems(pid, vid, parent.Name, _getItemsQuery, filters, useORCondition)));
            // Initial capacity is only the child count; versions and renditions can add more items
            // than there are children.
            List<Item> items = new List<Item>(subitems.Count);

            // Logs the child count at warning level, including the volume results, before any
            // child is skipped by filters or the limit.
            Log.WriteLine(LogLevel.WARN, LogName, "Number of subitems inside parent folder '{0}' is {1}", parent.Name, subitems.Count);

            // Each child is handled inside its own try block, so a failure on one child is
            // reported and the loop moves on to the next.
            foreach (LLValue node in subitems)
            {
                try
                {
                    // Checked per child so a long folder can be paused between children rather
                    // than only between folders.
                    if (_psi.PausedSignaled)
                        WaitOne();

                    // Undefined values carry no id or subtype, so they are reported and skipped.
                    // This happens before the limit check, so they never count toward
                    // numberOfItems.
                    if (node.isUndefined())
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.ERROR, "An undefined subitem encountered inside parent '{0}'. Could not process further information regarding the item. See logs for details.", parent.Name);
                        Log.WriteLine(LogLevel.WARN, LogName, "An undefined subitem encountered inside parent '{0}'. Could not process further information regarding the item.", parent.Name, new Exception("Undefined item found"));
                        continue;
                    }

                    // Stops once the collected items reach the requested count; items already
                    // built for earlier children are kept.
                    if (numberOfItems != -1 && items.Count >= numberOfItems)
                        break;

                    LLValue llobject = null;
                    // This subtype comes from the listed child itself and decides only whether it
                    // is an email container; it is read again later from the resolved object.
                    LiveLinkType llsubtype = (LiveLinkType)node.toInteger("SubType");
                    int parentCompoundDocumentId = -1;
                    // With _exportCompoundEmailContainer set, email container children are skipped
                    // here entirely. Otherwise each container is replaced by the email returned by
                    // GetEmailItem, and the container id is kept as parentCompoundDocumentId.
                    if (llsubtype == LiveLinkType.EmailContainer)
                    {
                        if (_exportCompoundEmailContainer) continue;

                        // The container name is only used in the log message below when no email
                        // is found.
                        string containerName = LLValueUtil.GetNameTruncatedWithSpaceAndPeriod(LLValueUtil.GetValue(node, "Name"));
                        parentCompoundDocumentId = node.toInteger("Id");
                        llobject = GetEmailItem(node.toInteger("VolumeId"), node.toInteger("Id"));
                        // A container with no email produces only a log line, with no execution
                        // report entry, and the child is skipped.
                        if (llobject == null) { Log.WriteLine(LogLevel.ERROR, LogName, "Couldn't find any email(s) in Email Container '{0}' Id: '{1}')", containerName, parentCompoundDocumentId); continue; }
                    }
                    else
                    {
                        // When compound containers are exported and the folder being listed is
                        // itself an email container, every child records that container's id as
                        // its compound parent; in all other cases the value stays -1.
                        if (_exportCompoundEmailContainer && (LiveLinkType)parent.GetPropertyValue(LiveLinkProperties.ItemTypeProperty) == LiveLinkType.EmailContainer)
                            parentCompoundDocumentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);
                        llobject = node;
                    }
                    // Stays true until the first version has been turned into an item. It decides
                    // both when the newest-only loop stops and whether the modify date comes from
                    // the node or from the version.
                    bool isNeedSetItem = true;
                    // finalExtension is the extension chosen for the item name; lastExtension is
                    // the one found on each version's file name and is compared against it.
                    string finalExtension = "", lastExtension = "";
                    int volumeId = llobject.toInteger("VolumeId");
                    int dataId = llobject.toInteger("Id");
                    // The raw FileName is kept unchanged and is used as the Filename property only
                    // in the unversioned fallback.
                    string nameWithExtension = LLValueUtil.GetValue(llobject, "FileName");
                    string nameWithoutExtension = LLValueUtil.GetNameTruncatedWithSpaceAndPeriod(LLValueUtil.GetValue(llobject, "Name"));
                    string subTypeText = LLValueUtil.GetValue(llobject, "FileType");
                    string mimeType = LLValueUtil.GetValue(llobject, "MimeType");
                    // The audit trail is fetched only when ExportAuditTrail is on; otherwise null
                    // is stored as the AuditTrail property of each item.
                    string docAuditTrail = _customOptions.ExportAuditTrail ? _llsessionImpers.GetObjectAuditTrail(volumeId, dataId) : null;
                    // The object info request is given llobject. CreateDate, UserId, CreatedBy,
                    // Comment and Ordering are read only after this call, while the name,
                    // FileName, FileType and MimeType above were read before it.
                    _llsessionImpers.GetObjectInfo(volumeId, dataId, llobject);
                    DateTime createDate = LLUtils.GetDateTime(LLValueUtil.GetValue(llobject, "CreateDate"));
                    int owner = llobject.toInteger("UserId");
                    int creator = llobject.toInteger("CreatedBy");
                    LLValue comment = llobject.toValue("Comment");
                    // Ordering stays null when the server value is undefined, so the Ordering
                    // property is set to null rather than to 0.
                    int? ordering = null;
                    LLValue orderingVal = llobject.toValue("Ordering");
                    if (orderingVal.isDefined())
                        ordering = orderingVal.toInteger();

                    // Re-read from the resolved object, so an email container child now carries
                    // the subtype of its email rather than of the container.
                    llsubtype = (LiveLinkType)llobject.toInteger("SubType");
                    // A FileType of "txt" in any letter case forces TextDocument, whatever subtype
                    // the server reported.
                    if (String.Compare(subTypeText, "txt", true, CultureInfo.InvariantCulture) == 0)//handling case where textdocument pdf is attached to parent document(which is itself a textdocument)
                        llsubtype = LiveLinkType.TextDocument;
                    //only append extension if file doesn't have the extension, fixed issue with 'a.old.pdf' producing 'a.old.pdf.pdf'
                    try
                    {
                        // Empty or "?" FileType falls back to the MIME type. Items without a
                        // FileName, and links, aliases and generations, keep their name without
                        // any extension.
                        if (string.IsNullOrEmpty(subTypeText) || subTypeText == "?")
                        {
                            if (String.IsNullOrEmpty(nameWithExtension) == false && llsubtype != LiveLinkType.Link && llsubtype != LiveLinkType.Alias && llsubtype != LiveLinkType.Generation)
                            {
                                // The first extension listed for the MIME type wins. When none is
                                // known, an empty FileType gives an empty extension and "?" gives
                                // ".?".
                                List<string> extensions = GetFileExtensions(mimeType);
                                if (extensions == null || extensions.Count == 0)
                                    finalExtension = (string.IsNullOrEmpty(subTypeText)) ? subTypeText : "." + subTypeText;
                                else
                                    finalExtension = extensions[0];
                                // A missing extension is only logged and reported; the item is
                                // still exported under its bare name.
                                if (string.IsNullOrEmpty(finalExtension))
                                {
                                    Log.WriteLine(LogLevel.ERROR, LogName, "Unable to find extension for Mime Type '{0}' of item '{1}' and SubType '{2}'", mimeType, llobject, llsubtype);
                                    ExecutionReport.AddEntry(ExecutionReportEntryType.DEVWARNING, "Unable to find extension for Mime Type '{0}' of item '{1}'", mimeType, llobject);
                                }
                                //if the document name already has the extension, it should be overwritten by the metadata 'fileName', fix for bug where importing displays the FileType with the
                                //document name appended. For ex: 'xyz.txt.pdf'
                                if (nameWithoutExtension.Contains("."))
                                {
                                    // The name's suffix from its last period must equal one of the
                                    // MIME extensions exactly, letter case included. For example,
                                    // "report.pdf" with [".pdf"] keeps its name and ".pdf" becomes
                                    // the final extension, while "a.old" gets ".pdf" appended. A
                                    // null extensions list throws here and the surrounding empty
                                    // catch leaves the name without an extension.
                                    bool found = false;
                                    foreach (string extension in extensions)
                                    {
                                        if (extension.Equals(nameWithoutExtension.Substring(nameWithoutExtension.LastIndexOf("."))))
                                        {
                                            found = true;
                                            finalExtension = extension;
                                            break;
                                        }
                                    }
                                    // Only appended when the existing suffix is not one of the
                                    // known extensions, so names such as "xyz.txt" are not doubled
                                    // up.
                                    if (!found)
                                        nameWithoutExtension = nameWithoutExtension + finalExtension;
                                }
                                else
                                    nameWithoutExtension = nameWithoutExtension + finalExtension;
                            }
                        }
                        else
                        {
                            // With a real FileType the extension is "." plus FileType, appended
                            // only when the name does not already end with it, ignoring case. For
                            // example, "a.old.PDF" with "pdf" stays unchanged, and "a.old" becomes
                            // "a.old.pdf".
                            finalExtension = "." + subTypeText;
                            if (!nameWithoutExtension.ToLower().EndsWith(finalExtension.ToLower()))
                                nameWithoutExtension += finalExtension;
                        }
                    }
                    catch { } //in case characters after last period is not a valid extension, exception would be thrown, so catch and do nothing
                    // Emails that got no extension by any route above are named and typed as
                    // ".msg".
                    if (llsubtype == LiveLinkType.Email && String.IsNullOrEmpty(finalExtension))
                    {
                        finalExtension = ".msg";
                        nameWithoutExtension += finalExtension;
                    }

                    // Filtering by subtype happens after name work but before any version or
                    // property call, so skipped subtypes cost no further server requests. Subtypes
                    // not listed here, such as Mail or XMLDTD, are never filtered out.
                    if (llsubtype == LiveLinkType.Document && !_customOptions.ExportDocuments) continue;
                    else if (llsubtype == LiveLinkType.TextDocument && !_customOptions.ExportTextDocuments) continue;
                    else if (llsubtype == LiveLinkType.Alias && !_customOptions.ExportAliases) continue;
                    else if (llsubtype == LiveLinkType.Generation && !_customOptions.ExportGeneration) continue;
                    else if (llsubtype == LiveLinkType.Link && !_customOptions.ExportURLs) continue;
                    else if (llsubtype == LiveLinkType.EmailContainer && !_customOptions.ExportCompoundEmails) continue;

                    // Document types get a name made unique within the parent, using the final
                    // extension; every other subtype only has its name encoded.
                    string docFinalName;
                    if (LLUtils.IsDocumentType(llsubtype))
                        docFinalName = GetUniqueDocumentName(parent, nameWithoutExtension, finalExtension);
                    else
                        docFinalName = GetEncodedItemName(nameWithoutExtension);

                    // An empty value for ListVersions to fill. A status of 0 together with a
                    // defined result selects the versioned branch; anything else selects the
                    // unversioned fallback.
                    LLValue versions = new LLValue();
                    int statusVersionList = 0;
                    try
                    {
                        statusVersionList = _llsessionImpers.ListVersions(volumeId, dataId, versions);
                    }
                    catch (StopExportException)
                    {
                        // A server stop either pauses until the error is cleared or, when not
                        // paused for an error, is rethrown and aborts this whole method, including
                        // items already built for earlier children.
                        if (IsPauseFromError)
                        {
                            Log.WriteLine(LogLevel.ERROR, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                            PauseWhileError();
                        }
                        else
                            throw;
                    }
                    catch (Exception ex)
                    {
                        // Other failures mark the versions as undefined, which sends this child
                        // down the unversioned fallback instead of skipping it.
                        if (_psi.PausedSignaled)
                            WaitOne();

                        _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed getting versions of item '{0}'. See log for details.", nameWithoutExtension);
                        Log.WriteLine(LogLevel.ERROR, LogName, "Failed getting versions of item '{0}'  (Id: '{1})", nameWithoutExtension, dataId, ex);
                        versions.setUndefined();
                    }

                    // Versioned path: every Document, mail, link or alias built for this child
                    // takes its values from a version record.
                    if (statusVersionList == 0 && versions.isDefined())
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Getting ready to create item '{0}' of livelink type '{1}' with defined versions", docFinalName, llsubtype);
                        // Versions are pushed onto a stack so they are handled in reverse
                        // enumeration order. The last version enumerated is handled first and is
                        // the one treated as the item itself.
                        var verEnum = versions.enumerateValues();
                        var versionStack = new Stack<LLValue>();
                        // The object's comment, stripped of characters invalid in XML, becomes the
                        // Description of every version document of this child.
                        string comm = string.Empty;
                        if (comment.isDefined())
                        {
                            comm = XmlUtils.RemoveInvalidXmlCharacters(LLValueUtil.GetValue(comment));
                        }
                        while (verEnum.hasMoreElements())
                        {
                            var version = verEnum.nextValue();
                            versionStack.Push(version);
                        }

                        // Set from the first handled version's create date and then reused as
                        // LastVersionDate for every later version of the same child.
                        DateTime? lastVersionDate = null;

                        // With ExportVersions off, the loop runs until one version has produced an
                        // item, and a failed version leaves isNeedSetItem true so the next popped
                        // version is tried. With it on, every version on the stack is popped.
                        while ((_customOptions.ExportVersions == false && isNeedSetItem) || (_customOptions.ExportVersions && versionStack.Count > 0))
                        {
                            LLValue version = versionStack.Pop();
                            int versionId;
                            string docName;

                            versionId = version.toInteger("Id");
                            docName = LLValueUtil.GetNameTruncatedWithSpaceAndPeriod(LLValueUtil.GetValue(version, "Name"));
                            string urlFilename = LLValueUtil.GetValue(version, "FileName");
                            int versionNum;
                            string versionNumStr;
                            // The helper returns both the version label used in names, logs and
                            // map keys and the number used in URLs and property sets.
                            LLValueUtil.GetVersionNumber(version, out versionNumStr, out versionNum);

                            Log.WriteLine(LogLevel.DEBUG, LogName, "Creating item. Id: {0} Name: {1}", versionId, docName);

                            try
                            {
                                // Links are excluded because their FileName is not a file name.
                                // When the version's FileName has no extension, one is derived
                                // from the version's MIME type or FileType and appended to the
                                // file name used for the Filename property.
                                if (!String.IsNullOrEmpty(urlFilename) && !llsubtype.Equals(LiveLinkType.Link))
                                {
                                    lastExtension = Path.GetExtension(urlFilename);
                                    if (string.IsNullOrEmpty(lastExtension))
                                    {
                                        string verMimeType = LLValueUtil.GetValue(version, "MimeType");
                                        List<string> extensions = GetFileExtensions(verMimeType);
                                        if (extensions == null || extensions.Count == 0)
                                        {
                                            string verSubTypeText = LLValueUtil.GetValue(version, "FileType");
                                            // An empty FileType leaves lastExtension empty, which
                                            // triggers the warning just below.
                                            lastExtension = (string.IsNullOrEmpty(LLValueUtil.GetValue(version, "FileType"))) ? verSubTypeText : "." + verSubTypeText;
                                        }
                                        else
                                            lastExtension = extensions[0];
                                        if (string.IsNullOrEmpty(lastExtension))
                                        {
                                            Log.WriteLine(LogLevel.ERROR, LogName, "Unable to find extension for Mime Type {0} of Version {1} of item '{2}'", verMimeType, versionNumStr, nameWithoutExtension);
                                            ExecutionReport.AddEntry(ExecutionReportEntryType.DEVWARNING, "Unable to find extension for Mime Type {0} of Version {1} of item '{2}'", verMimeType, versionNumStr, nameWithoutExtension);
                                        }
                                        // The derived extension, possibly empty, is appended to
                                        // the version's file name, not to the item name.
                                        urlFilename += lastExtension;
                                    }
                                }
                                //perform check for each version
                                if (string.Compare(finalExtension, lastExtension, true) != 0)
                                {
                                    // The case-insensitive comparison only logs and reports a
                                    // mismatch; the item keeps finalExtension. lastExtension
                                    // carries over from the previous version when a version has no
                                    // FileName.
                                    Log.WriteLine(LogLevel.ERROR, LogName, "Version {0} of item '{1}' has a different extension than the last version", versionNumStr, nameWithoutExtension);
                                    ExecutionReport.AddEntry(ExecutionReportEntryType.DEVWARNING, "Version '{0}' of item '{1}' has a different extension than the last version", versionNumStr, nameWithoutExtension);
                                }
                            }
                            catch { }

                            try
                            {
                                // Document-like subtypes each become one Document per handled
                                // version, built from the version record.
                                if (llsubtype == LiveLinkType.Document || llsubtype == LiveLinkType.TextDocument || llsubtype == LiveLinkType.XMLDTD || llsubtype == LiveLinkType.Email)
                                {
                                    // For database downloads the version's provider id is stored
                                    // under "dataId:version", for example "1234:3" for version 3
                                    // of node 1234, so the download step can find the stored file.
                                    if (llsubtype == LiveLinkType.Document && _dBDownloader != null && _customOptions.UseDbToExportDocument)
                                    {
                                        int providerId = version.toInteger("ProviderId");
                                        _itemVersionToProviderId[dataId + ":" + versionNumStr] = providerId;
                                    }

                                    string verComment = string.Empty;
                                    LLValue verCommentValue = version.toValue("Comment");
                                    if (verCommentValue.isDefined())
                                    {
                                        verComment = LLValueUtil.GetValue(verCommentValue);
                                    }
                                    // Applied even when the version has no comment, which leaves
                                    // the empty string unchanged.
                                    verComment = XmlUtils.RemoveInvalidXmlCharacters(verComment);
                                    // The Document is given the object URL and a property set for
                                    // this exact version number, together with the version label
                                    // and the cleaned version comment.
                                    Document document = new Document(parent, docFinalName, GetObjectUrl(Convert.ToString(dataId), versionNum, llsubtype, LiveLinkScope.None),
                                        GetItemPropertySet(volumeId, dataId, versionNum, LiveLinkPropertySets.CustomizedDocumentPropertySet, parentCompoundDocumentId),
                                        null, versionNumStr, verComment, false, false);
                                    SetItemPropertyValue(document, LiveLinkProperties.CategoryProperty, GetCategoriesName(volumeId, dataId, nameWithoutExtension, versionNum));
                                    SetItemPropertyValue(document, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volumeId, dataId, versionNum));
                                    SetItemPropertyValue(document, LiveLinkProperties.AttachmentsProperty, false);
                                    SetItemPropertyValue(document, LiveLinkProperties.DownloadUrlProperty, GetObjectDownloadUrl(dataId, versionNum));
                                    SetItemPropertyValue(document, LiveLinkProperties.ItemTypeProperty, (int)llsubtype);
                                    SetItemPropertyValue(document, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)llsubtype));
                                    // The first handled version takes ModifyDate from the node;
                                    // later versions take it from their own version record.
                                    if (!isNeedSetItem)
                                    {
                                        AssignItemPropertyValue(document, LiveLinkProperties.ModifiedProperty, version, "ModifyDate");
                                    }
                                    else
                                    {
                                        AssignItemPropertyValue(document, LiveLinkProperties.ModifiedProperty, llobject, "ModifyDate");
                                    }
                                    SetItemPropertyValue(document, LiveLinkProperties.CreatedProperty, createDate);
                                    LLValue verCreateDate = version.toValue("CreateDate");
                                    // Only the first handled version sets lastVersionDate, and
                                    // only when its CreateDate is defined.
                                    if (isNeedSetItem && verCreateDate != null && verCreateDate.isDefined())
                                    {
                                        lastVersionDate = new DateTime?(LLUtils.GetDateTime(verCreateDate.ToString()));
                                    }

                                    // Each document also carries its own version's create date,
                                    // separate from the shared last version date.
                                    DateTime date = LLUtils.GetDateTime(verCreateDate.ToString());
                                    SetItemPropertyValue(document, LiveLinkProperties.VersionCreatedDateProperty, date);
                                    SetItemPropertyValue(document, LiveLinkProperties.LastVersionDate, lastVersionDate);
                                    // The year is taken from lastVersionDate, so every version of
                                    // this child gets the same LastVersionYear.
                                    SetItemPropertyValue(document, LiveLinkProperties.LastVersionYear, lastVersionDate.Value.Year);
                                    // A creator of -1 is left unset in this branch.
                                    if (creator != -1)
                                        SetItemPropertyValue(document, LiveLinkProperties.CreatedByProperty, creator);
                                    // ModifiedBy comes from the version's Owner field rather than
                                    // from the node.
                                    AssignItemPropertyValue(document, LiveLinkProperties.ModifiedByProperty, version, "Owner");
                                    SetItemPropertyValue(document, LiveLinkProperties.OwnedByProperty, owner);
                                    SetItemPropertyValue(document, LiveLinkProperties.OrderingProperty, ordering);
                                    SetItemPropertyValue(document, LiveLinkProperties.DescriptionProperty, comm, false, false);
                                    SetItemPropertyValue(document, LiveLinkProperties.TitleProperty, docFinalName);
                                    SetItemPropertyValue(document, LiveLinkProperties.FilenameProperty, urlFilename);
                                    SetItemPropertyValue(document, LiveLinkProperties.IdProperty, dataId);
                                    SetItemPropertyValue(document, LiveLinkProperties.VersionIdProperty, versionId);
                                    SetItemPropertyValue(document, LiveLinkProperties.VersionNumberProperty, versionNum);
                                    SetItemPropertyValue(document, LiveLinkProperties.VolIdProperty, volumeId);
                                    AssignItemPropertyValue(document, LiveLinkProperties.FileSizeProperty, version, "FileDataSize");
                                    // Further property values are filled from the version's
                                    // NodeId, volume, version number and compound parent id.
                                    SetItemPropertyValues(version.toInteger("NodeId"), volumeId, versionNum, document, parentCompoundDocumentId);
                                    SetItemPropertyValue(document, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
                                    SetItemPropertyValue(document, LiveLinkProperties.FolderPathProperty, parent.Path);
                                    SetItemPropertyValue(document, LiveLinkProperties.AuditTrailProperty, docAuditTrail);
                                    // The document is added before the database properties are
                                    // read, so a database failure cannot drop it from the result.
                                    items.Add(document);
                                    Log.WriteLine(LogLevel.ERROR, LogName, "Successfully created item '{0}' of livelink type '{1}' and at '{2}'", docFinalName, llsubtype, document.Path);

                                    #region Import DB Properties for Documents and TextDocuments
                                    if (_dBDownloader != null)
                                    {
                                        // Only database properties declared for the Document type
                                        // are applied. Each query has "{}" replaced by the node
                                        // id, for example "... where id={}" with node 1234 becomes
                                        // "... where id=1234".
                                        var dBPropertiesList = PropertiesToBeExtractedFromDB.FindAll(s => s.ItemType == typeof(Talnelio.Common.EcmExporter.Document));
                                        Log.WriteLine(LogLevel.DEV, LogName, "#Diagnostic: PropertiesToBeExtractedFromDB.Count: '{0}'", PropertiesToBeExtractedFromDB.Count);
                                        foreach (PropertyToBeExtractedFromDB dbProperty in dBPropertiesList)
                                        {
                                            string queryString = dbProperty.Query.Replace("{}", Convert.ToString(dataId));
                                            try
                                            {
                                                var dbValue = _dBDownloader.GetCustomPropertyFromDB(queryString, dbProperty.DataType, LogName);

                                                // The property is looked up in the document's own
                                                // property set by the configured id, then set to the
                                                // value returned from the database.
                                                SetItemPropertyValue(document, document.PropertySet.GetPropertyById(dbProperty.Id), dbValue);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(LogLevel.ERROR, LogName, "Error occured while getting property \"" + dbProperty.DisplayName + "\" from DB. Query:\"" + queryString + "\".", ex);
                                                // A failed query is logged and skipped, so the
                                                // remaining database properties are still read for
                                                // this document.
                                                continue;
                                            }
                                        }
                                        Log.WriteLine(LogLevel.DEV, LogName, "#Diagnostic: Finished processing DBProperties");
                                    }
                                    #endregion
                                }
                                else if (llsubtype == LiveLinkType.Mail)
                                {
                                    // Mail items are built from the version record; the audit
                                    // trail is set on the returned item before it is checked for
                                    // null.
                                    Talnelio.Common.EcmExporter.Item emailItem = CreateMailItem(parent, version);
                                    SetItemPropertyValue(emailItem, LiveLinkProperties.AuditTrailProperty, docAuditTrail);
                                    if (emailItem != null)
                                        items.Add(emailItem);
                                }
                                else if (llsubtype == LiveLinkType.Link)
                                {
                                    // Link items are built from the version record. Ordering is
                                    // set only when the listing parent is a compound document, so
                                    // items can keep their position inside it.
                                    Talnelio.Common.EcmExporter.Item linkItem = CreateLinkItem(parent, version);
                                    SetItemPropertyValue(linkItem, LiveLinkProperties.AuditTrailProperty, docAuditTrail);
                                    if (linkItem != null)
                                    {
                                        //handling case where composition of link inside compound document
                                        if (ptype == LiveLinkType.CompoundDocument)
                                            SetItemPropertyValue(linkItem, LiveLinkProperties.OrderingProperty, ordering);
                                        items.Add(linkItem);
                                        Log.WriteLine(LogLevel.ERROR, LogName, "Successfully created Link item '{0}' and at '{1}'", linkItem.Name, linkItem.Path);
                                    }
                                }
                                else if (llsubtype == LiveLinkType.Alias)
                                {
                                    // Aliases follow the same pattern as links, with ordering kept
                                    // only under a compound document parent.
                                    Talnelio.Common.EcmExporter.Item linkItem = CreateAliasItem(parent, version);
                                    SetItemPropertyValue(linkItem, LiveLinkProperties.AuditTrailProperty, docAuditTrail);
                                    if (linkItem != null)
                                    {
                                        //handling case where composition of link inside compound document
                                        if (ptype == LiveLinkType.CompoundDocument)
                                            SetItemPropertyValue(linkItem, LiveLinkProperties.OrderingProperty, ordering);
                                        items.Add(linkItem);
                                        Log.WriteLine(LogLevel.ERROR, LogName, "Successfully created Alias item '{0}' and at '{1}'", linkItem.Name, linkItem.Path);
                                    }
                                }
                                // Reached only when no exception was thrown, so in newest-only
                                // mode a failed version lets the loop try the next one.
                                isNeedSetItem = false;
                            }
                            catch (StopExportException)
                            {
                                // After a pause the loop goes on to the next version with
                                // isNeedSetItem unchanged; without a pause-from-error state the
                                // stop propagates out of this method.
                                if (IsPauseFromError)
                                {
                                    Log.WriteLine(LogLevel.ERROR, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                                    PauseWhileError();
                                }
                                else
                                    throw;
                            }
                            catch (Exception ex)
                            {
                                // Any other failure is reported and logged with the version label,
                                // and the loop continues with the next version.
                                if (_psi.PausedSignaled)
                                    WaitOne();

                                _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed reading item '{0}'. See log for details.", version != null ? docName : "Unknown");
                                Log.WriteLine(LogLevel.ERROR, LogName, "Failed reading item '{0}' (Id: {1}, Version: {2})", (version != null) ? docName : "Unknown", dataId, versionNumStr, ex);
                                continue;
                            }
                        } //versions enumerator
                    } //good versions
                    else
                    {
                        // if the statusVersionList from "ListVersions" is not 0 means it fails, we should recognize the node as old version. 
                        Log.WriteLine(LogLevel.ERROR, LogName, "Getting ready to create item '{0}' of livelink type '{1}' without defined versions", docFinalName, llsubtype);
                        // Unversioned fallback: one document with version number 0 in the URL and
                        // property set, version label "1" and an empty version comment.
                        if (llsubtype == LiveLinkType.Document || llsubtype == LiveLinkType.TextDocument || llsubtype == LiveLinkType.XMLDTD || llsubtype == LiveLinkType.Email)
                        {
                            try
                            {
                                // The provider key uses ":1" to match the label given to the
                                // fallback document; a missing ProviderId is ignored.
                                if (llsubtype == LiveLinkType.Document && _dBDownloader != null && _customOptions.UseDbToExportDocument)
                                {
                                    try
                                    {
                                        int providerId = llobject.toInteger("ProviderId");
                                        _itemVersionToProviderId[dataId + ":1"] = providerId;
                                    }
                                    catch { }
                                }
                                Document document = new Document(parent, docFinalName, GetObjectUrl(Convert.ToString(dataId), 0, llsubtype, LiveLinkScope.None),
                                    GetItemPropertySet(volumeId, dataId, 0, LiveLinkPropertySets.CustomizedDocumentPropertySet, parentCompoundDocumentId),
                                    null, "1", "", false, false);

                                // The download URL and property set both use version number 0 for
                                // the fallback document.
                                SetItemPropertyValue(document, LiveLinkProperties.DownloadUrlProperty, GetObjectDownloadUrl(dataId, 0));
                                SetItemPropertyValue(document, LiveLinkProperties.ItemTypeProperty, (int)llsubtype);
                                SetItemPropertyValue(document, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)llsubtype));
                                AssignItemPropertyValue(document, LiveLinkProperties.ModifiedProperty, llobject, "ModifyDate");
                                AssignItemPropertyValue(document, LiveLinkProperties.CreatedProperty, llobject, "CreateDate");
                                // Created, LastVersionDate and VersionCreatedDate all come from
                                // the node's CreateDate, since no version record is available.
                                AssignItemPropertyValue(document, LiveLinkProperties.LastVersionDate, llobject, "CreateDate");
                                AssignItemPropertyValue(document, LiveLinkProperties.VersionCreatedDateProperty, llobject, "CreateDate");
                                // LastVersionYear is set only when the copied value turned out to
                                // be a DateTime, so an unparsed date leaves it unset.
                                var lastVerDate = document.GetPropertyValue(LiveLinkProperties.LastVersionDate);
                                if (lastVerDate != null && lastVerDate is DateTime)
                                {
                                    SetItemPropertyValue(document, LiveLinkProperties.LastVersionYear, ((DateTime)lastVerDate).Year);
                                }

                                // Emails are given neither ModifiedBy nor Size in this branch.
                                if (llsubtype != LiveLinkType.Email)
                                {
                                    AssignItemPropertyValue(document, LiveLinkProperties.ModifiedByProperty, llobject, "ModifyBy");
                                    AssignItemPropertyValue(document, LiveLinkProperties.SizeProperty, llobject, "DataSize");
                                }
                                // Unlike the versioned branch, CreatedBy is set here even when the
                                // creator is -1.
                                SetItemPropertyValue(document, LiveLinkProperties.CreatedByProperty, creator);
                                SetItemPropertyValue(document, LiveLinkProperties.OwnedByProperty, owner);
                                SetItemPropertyValue(document, LiveLinkProperties.TitleProperty, docFinalName);
                                SetItemPropertyValue(document, LiveLinkProperties.FilenameProperty, nameWithExtension);
                                SetItemPropertyValue(document, LiveLinkProperties.IdProperty, dataId);
                                SetItemPropertyValue(document, LiveLinkProperties.VolIdProperty, volumeId);
                                // Further properties are filled from the node id with version
                                // number 0.
                                SetItemPropertyValues(dataId, volumeId, 0, document, parentCompoundDocumentId);
                                SetItemPropertyValue(document, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
                                SetItemPropertyValue(document, LiveLinkProperties.FolderPathProperty, parent.Path);
                                SetItemPropertyValue(document, LiveLinkProperties.AuditTrailProperty, docAuditTrail);

                                // VersionNumber is added as an empty string rather than a number.
                                document.AddPropertyValue(LiveLinkProperties.VersionNumberProperty, "");
                                items.Add(document);
                                Log.WriteLine(LogLevel.ERROR, LogName, "Created item '{0}' of livelink type '{1}' and at '{2}'", docFinalName, llsubtype, document.Path);
                            }
                            catch (StopExportException)
                            {
                                if (IsPauseFromError)
                                {
                                    Log.WriteLine(LogLevel.ERROR, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                                    PauseWhileError();
                                }
                                else
                                    throw;
                            }
                            catch (Exception ex)
                            {
                                // Failures here are only logged; no execution report entry is
                                // added and the child produces no document.
                                Log.WriteLine(LogLevel.ERROR, LogName, "Failed creating document {0}", docFinalName, ex);
                            }
                        } //Document or TextDocument
                        else if (llsubtype == LiveLinkType.Link)
                        {
                            // Links, aliases and generations are built from the node itself, with
                            // the same ordering rule as the versioned branch. Generations are
                            // created only in this fallback branch.
                            Talnelio.Common.EcmExporter.Item linkItem = CreateLinkItem(parent, llobject);
                            if (linkItem != null)
                            {
                                //handling case where composition of link inside compound document
                                if (ptype == LiveLinkType.CompoundDocument)
                                    SetItemPropertyValue(linkItem, LiveLinkProperties.OrderingProperty, ordering);
                                SetItemPropertyValue(linkItem, LiveLinkProperties.AuditTrailProperty, docAuditTrail);
                                items.Add(linkItem);
                                Log.WriteLine(LogLevel.ERROR, LogName, "Created Link Item '{0}' and at '{1}'", linkItem.Name, linkItem.Path);
                            }
                        }
                        else if (llsubtype == LiveLinkType.Alias)
                        {
                            Talnelio.Common.EcmExporter.Item linkItem = CreateAliasItem(parent, llobject);
                            if (linkItem != null)
                            {
                                //handling case where composition of link inside compound document
                                if (ptype == LiveLinkType.CompoundDocument)
                                    SetItemPropertyValue(linkItem, LiveLinkProperties.OrderingProperty, ordering);
                                SetItemPropertyValue(linkItem, LiveLinkProperties.AuditTrailProperty, docAuditTrail);
                                items.Add(linkItem);
                                Log.WriteLine(LogLevel.ERROR, LogName, "Created Alias Item '{0}' and at '{1}'", linkItem.Name, linkItem.Path);
                            }
                        }
                        else if (llsubtype == LiveLinkType.Generation)
                        {
                            // Generation items follow the same pattern as links and aliases, with
                            // ordering kept only under a compound document parent.
                            Talnelio.Common.EcmExporter.Item linkItem = CreateGenerationItem(parent, llobject);
                            if (linkItem != null)
                            {
                                //handling case where composition of link inside compound document
                                if (ptype == LiveLinkType.CompoundDocument)
                                    SetItemPropertyValue(linkItem, LiveLinkProperties.OrderingProperty, ordering);
                                SetItemPropertyValue(linkItem, LiveLinkProperties.AuditTrailProperty, docAuditTrail);
                                items.Add(linkItem);
                                Log.WriteLine(LogLevel.ERROR, LogName, "Created Generation Item '{0}' and at '{1}'", linkItem.Name, linkItem.Path);
                            }
                        }
                    } //bad versions

                    // Renditions are checked for every child that reaches this point, whatever its
                    // subtype, and only when a database downloader exists.
                    if (_customOptions.ExportRenditions)
                    {
                        // Rows are read by position below: 0 as version id, 1 as version number, 3
                        // as owner, 4 and 5 as dates, 6 as file name, 7 as size and 10 as provider
                        // id, matching where those names sit in this list.
                        string[] requiredData = { "VersionID", "Version", "VersionName", "Owner", "VerCDate", "VerMDate",
                            "FileName", "DataSize", "FileCDate", "FileMDate", "ProviderId", "VerComment" };
                        if (_dBDownloader != null)
                        {
                            Log.WriteLine(LogLevel.DEV, LogName, "#Diagnostic: Checking for renditions");
                            var lastRenditionVersions = _dBDownloader.GetRenditionVersions(dataId, requiredData);
                            Log.WriteLine(LogLevel.DEV, LogName, "#Diagnostic: Got '{0}' rendition versions for '{1}'", lastRenditionVersions.Count, dataId);
                            if (lastRenditionVersions.Count > 0)
                            {
                                // The renditions folder is found or created under the parent, with
                                // the item list passed in.
                                var renditionsFolder = GetOrCreateRenditionFolder(parent, items);
                                // One ".pdf" name, made unique in the renditions folder, is
                                // computed once and given to every rendition row of this node.
                                string renditionName = GetUniqueDocumentName(renditionsFolder, docFinalName, ".pdf");
                                foreach (object[] lastRenditionVersion in lastRenditionVersions)
                                {
                                    // The content URL uses the row's version number, while the
                                    // download URL below uses the value at position 2.
                                    Document renditionDoc = new Document(renditionsFolder, renditionName, _basicUrl + "?func=pl.FetchLastApprovedVersion&nodeId=" + dataId + "&vernum=" + lastRenditionVersion[1], GetItemPropertySet(volumeId, dataId, 0, LiveLinkPropertySets.CustomizedDocumentPropertySet, -1), (string)null, lastRenditionVersion[1].ToString(),
                                        "", false, false);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.FilenameProperty, lastRenditionVersion[6].ToString());
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.TitleProperty, renditionName);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.DownloadUrlProperty, _basicUrl + "?func=pl.FetchLastApprovedVersion&nodeId=" + dataId + "&vernum=" + lastRenditionVersion[2]);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.ParentFolderNameProperty, renditionsFolder.Name);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.FolderPathProperty, renditionsFolder.Path);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.ItemTypeTextProperty, "RenditionDocument");
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.IdProperty, dataId);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.VersionIdProperty, lastRenditionVersion[0].ToString());
                                    // The version number is parsed as an int, so a non-numeric
                                    // value throws and is handled by the child-level catch.
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.VersionNumberProperty, int.Parse(lastRenditionVersion[1].ToString()));
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.VolIdProperty, volumeId);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.ItemTypeProperty, (int)llsubtype);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.FileSizeProperty, lastRenditionVersion[7].ToString());
                                    // Created date, owner and creator come from the first row of
                                    // the result for every rendition; the modified date and
                                    // modifier come from the current row.
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.CreatedProperty, lastRenditionVersions[0][4]);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.VersionCreatedDateProperty, lastRenditionVersions[0][4]);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.ModifiedProperty, lastRenditionVersion[5]);
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.OwnedByProperty, int.Parse(lastRenditionVersions[0][3].ToString()));
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.CreatedByProperty, int.Parse(lastRenditionVersions[0][3].ToString()));
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.ModifiedByProperty, int.Parse(lastRenditionVersion[3].ToString()));
                                    SetItemPropertyValue(renditionDoc, LiveLinkProperties.RenditionOf, dataId);
                                    items.Add(renditionDoc);
                                    // The provider id is stored under "dataId:version:r", for
                                    // example "1234:2:r", which keeps rendition entries apart from
                                    // the version entries of the same node.
                                    _itemVersionToProviderId[dataId + ":" + lastRenditionVersion[1] + ":r"] = int.Parse(lastRenditionVersion[10].ToString());
                                }
                            }
                        }
                        else
                            Log.WriteLine(LogLevel.DEV, LogName, "#Diagnostic: DBDownloader not initialized.");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure not handled above, including failed parses of rendition rows, is
                    // reported with the raw node and the loop continues; items already added for
                    // this child stay in the list.
                    if (_psi.PausedSignaled)
                        WaitOne();

                    _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed reading LiveLink Value item '{0}' in folder: '{1}'. See log for details.", node, parent.Name);
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed reading LiveLink Value item: '{0}' in folder: '{1}'.", node, parent.Name, ex);
                    continue;
                }
            }

            // Items are returned in the order they were added: children in query order, each
            // child's versions in stack order, then its renditions.
            return items.ToArray();
        }

    }
}
