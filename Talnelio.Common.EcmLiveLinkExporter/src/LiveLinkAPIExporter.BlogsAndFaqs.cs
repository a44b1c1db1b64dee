/*
 * Builds flat arrays of export items for blog and FAQ containers in a LiveLink repository, and
 * finds the base email inside an email container. The blog and FAQ builders follow one pattern.
 * Each seeds a queue with the container's children from a query and walks it breadth-first. Every
 * non-document node has its children queued, gets its object info fetched, becomes a DataItem
 * under the top folder and is remembered by object id. Document nodes are never exported on their
 * own; they become attachments of the already-built entry whose id equals their parent id.
 * Per-item failures are reported and logged without stopping the walk, except a
 * StopExportException outside error-pause mode, which propagates.
 */
using com.opentext.api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pri.LongPath;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmLiveLinkExporter.Filtering;
using System.Data;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Returns one entry per non-document node reachable below the blog folder; documents only
        /// add attachments to those entries. The filters and OR flag are passed unchanged to every
        /// GetSubItems call, so the same query and filtering apply at every depth.
        /// </summary>
        private Item[] CreateBlogItems(Folder parent, IEnumerable<PropertyValuePair> filters, bool useORCondition)
        {
            // block execution if paused by user
            if (_psi.PausedSignaled)
                WaitOne();

            List<Item> items = new List<Item>();
            int parentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);

            // The root query passes the negated folder id as the object id and the folder id as
            // the volume id, unlike the per-node call below, which passes the node's own id and
            // volume id.
            Queue<LLValue> pool = new Queue<LLValue>(GetSubItems(-parentId, parentId, parent.Name, _getBlogQuery, filters, useORCondition));
            // Maps object id to its created entry so later document nodes can find their parent.
            // Because the queue is breadth-first, a node's children are dequeued only after the
            // node itself has been processed and stored here.
            Dictionary<int, Item> refByObjectId = new Dictionary<int, Item>();

            while (pool.Count > 0)
            {
                LLValue val = pool.Dequeue();

                int id = val.toInteger("Id");
                int parentObjId = val.toInteger("ParentId");
                int volumeId = val.toInteger("VolumeId");
                string name = LLValueUtil.GetValue(val, "Name");
                LiveLinkType subtype = (LiveLinkType)val.toInteger("SubType");

                try
                {

                    if (subtype == LiveLinkType.Document || subtype == LiveLinkType.TextDocument)
                    {
                        Item entry;
                        // The lookup misses when the parent is the top folder itself, a node the
                        // query did not return, or a node whose processing threw. Such a document
                        // is then skipped without any report entry.
                        refByObjectId.TryGetValue(parentObjId, out entry);

                        if (_customOptions.ExportAttachments && entry != null)
                        {
                            // The attachment name is made file-system safe, and the download URL
                            // targets the version returned by GetObjectVersion.
                            entry.AddAttachment(GetValidFileSystemName(name), "", GetObjectDownloadUrl(id, GetObjectVersion(id, volumeId)));
                        }
                        // The parent is marked as having attachments even when attachment export
                        // is off. The value passed is true here because entry is already known to
                        // be non-null.
                        if (entry != null)
                            SetItemPropertyValue(entry, LiveLinkProperties.AttachmentsProperty, entry != null);
                    }
                    else
                    {
                        // add all items that belong to this node
                        foreach (LLValue item in GetSubItems(id, volumeId, parent.Name, _getBlogQuery, filters, useORCondition))
                        {
                            // Children go to the back of the queue, so the walk covers all depths.
                            // Every resulting entry is still created with the top folder as its
                            // parent, which gives a flat list.
                            pool.Enqueue(item);
                        }

                        LLValue objInfo = new LLValue();
                        // A failed info call is only logged. The entry is still built, and the
                        // Major and ExtendedData reads below work on whatever objInfo then holds.
                        int ires = _llsessionImpers.GetObjectInfo(volumeId, id, objInfo);
                        if (ires != LAPIERROR.LLE_OK)
                            Log.WriteLine(LogLevel.ERROR, LogName, "Failed getting object {0} info: {1}", id, GetErrorMessage(ires));

                        int contentSpaceVersion = 0;
                        // Any error while reading the major version is swallowed and leaves 0,
                        // which becomes an empty version string. For example, Major = 3 gives
                        // version "3", and an undefined Major gives "".
                        try
                        {
                            if (objInfo.toValue("Major").isDefined())
                            {
                                contentSpaceVersion = objInfo.toInteger("Major");
                            }
                        }
                        catch { }

                        // The object id is used both as the entry's name argument and as its last
                        // string argument. Properties come from the customized blog entry property
                        // set.
                        DataItem entry = new DataItem(parent, id.ToString(), GetObjectUrl(val), GetItemPropertySet(volumeId, id, 0, LiveLinkPropertySets.CustomizedBlogEntryPropertySet, -1), id.ToString(), contentSpaceVersion != 0 ? contentSpaceVersion.ToString() : "");
                        entry.InheritSecurity = true;
                        // Starts as false; a later document child of this node sets it to true
                        // through the branch above.
                        SetItemPropertyValue(entry, LiveLinkProperties.AttachmentsProperty, false);
                        SetItemPropertyValue(entry, LiveLinkProperties.TitleProperty, name);
                        SetItemPropertyValue(entry, LiveLinkProperties.ItemTypeProperty, (int)subtype);
                        SetItemPropertyValue(entry, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)subtype));
                        SetItemPropertyValue(entry, LiveLinkProperties.IdProperty, id);
                        SetItemPropertyValue(entry, LiveLinkProperties.VolIdProperty, volumeId);
                        SetItemPropertyValue(entry, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volumeId, id));
                        SetItemPropertyValue(entry, LiveLinkProperties.CategoryProperty, GetCategoriesName(volumeId, id, entry.Name));

                        // These four values come from the listing row, not from objInfo.
                        AssignItemPropertyValue(entry, LiveLinkProperties.ModifiedProperty, val, "ModifyDate");
                        AssignItemPropertyValue(entry, LiveLinkProperties.CreatedProperty, val, "CreateDate");
                        AssignItemPropertyValue(entry, LiveLinkProperties.CreatedByProperty, val, "CreatedBy");
                        AssignItemPropertyValue(entry, LiveLinkProperties.OwnedByProperty, val, "UserId");

                        LLValue extendedData = objInfo.toValue("ExtendedData");
                        // Blog content and the publish flag are copied only when the object info
                        // carries extended data.
                        if (extendedData.isDefined())
                        {
                            AssignItemPropertyValue(entry, LiveLinkProperties.ContentProperty, extendedData, "blogContent");
                            AssignItemPropertyValue(entry, LiveLinkProperties.BlogPublishedProperty, extendedData, "blogPublish");
                        }

                        // Every entry gets the top folder's name and path, whatever its depth in
                        // the walk.
                        SetItemPropertyValue(entry, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
                        SetItemPropertyValue(entry, LiveLinkProperties.FolderPathProperty, parent.Path);

                        SetItemPropertyValues(val, entry);

                        // Stored before later queue items are processed, so this node's document
                        // children can attach to it.
                        refByObjectId[id] = entry;

                        items.Add(entry);
                    }
                }
                catch (StopExportException)
                {
                    // only catch an exception thrown if this is error mode pause otherwise treat as a normal item that failed
                    if (IsPauseFromError == true)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");

                        // After the error pause, the loop moves on to the next queued item. This
                        // node's children are in the queue only if the failure came after
                        // GetSubItems.
                        PauseWhileError();
                    }
                    else
                    {
                        // rethrow so proper behavior is performed
                        throw;
                    }
                }
                catch (Exception e)
                {
                    // check if export paused
                    if (_psi.PausedSignaled)
                        WaitOne();

                    // if there are more than one Item to export - report it via LiveLink IExecutionReport interface                        
                    // Entry that is interesting for end user. 
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading item '" + name + "'. See logs for details.");

                    // and the exception 
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed reading item: " + name, e);
                }
            }

            // Entries whose processing threw are absent because the walk continues past them. The
            // array is empty when the query returns no non-document nodes.
            return items.ToArray();
        }

        /// <summary>
        /// Same breadth-first walk as the blog builder, but it uses the FAQ query and the
        /// customized FAQ entry property set, and stores the extended "answer" field instead of
        /// blog content and the publish flag.
        /// </summary>
        private Item[] CreateFAQItems(Folder parent, IEnumerable<PropertyValuePair> filters, bool useORCondition)
        {
            // block execution if paused by user
            if (_psi.PausedSignaled)
                WaitOne();

            List<Item> items = new List<Item>();
            int parentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);

            FilteringUtilCollection filteringUtilCollection = FilteringUtilCollection.Create(filters);
            Queue<LLValue> pool = new Queue<LLValue>(GetSubItems(-parentId, parentId, parent.Name, _getFAQQuery, filters, useORCondition));
            Dictionary<int, Item> refByObjectId = new Dictionary<int, Item>();

            while (pool.Count > 0)
            {
                LLValue val = pool.Dequeue();

                int id = val.toInteger("Id");
                int parentObjId = val.toInteger("ParentId");
                int volumeId = val.toInteger("VolumeId");
                // Trailing dots are removed from every name before it is used as title or
                // attachment name; for example, "Setup.." becomes "Setup". Failures are reported
                // under the trimmed name.
                string name = LLValueUtil.GetValue(val, "Name").TrimEnd('.'); // FAQ : Issues with file ext vs object. Object cannot contain file extension char in the name
                LiveLinkType subtype = (LiveLinkType)val.toInteger("SubType");

                try
                {

                    if (subtype == LiveLinkType.Document || subtype == LiveLinkType.TextDocument)
                    {
                        Item entry;
                        // Hits only when the parent non-document node was already built and stored
                        // below; otherwise the document is skipped silently.
                        refByObjectId.TryGetValue(parentObjId, out entry);

                        if (_customOptions.ExportAttachments && entry != null)
                        {
                            entry.AddAttachment(GetValidFileSystemName(name), "", GetObjectDownloadUrl(id, GetObjectVersion(id, volumeId)));
                        }
                        // Marks the parent entry as having attachments regardless of the
                        // attachment export option.
                        if (entry != null)
                            SetItemPropertyValue(entry, LiveLinkProperties.AttachmentsProperty, entry != null);
                    }
                    else
                    {
                        // add all items that belong to this node
                        foreach (LLValue item in GetSubItems(id, volumeId, parent.Name, _getFAQQuery, filters, useORCondition))
                        {
                            // Queued children are processed after every node already waiting,
                            // which keeps parents ahead of their documents.
                            pool.Enqueue(item);
                        }

                        LLValue objInfo = new LLValue();
                        int ires = _llsessionImpers.GetObjectInfo(volumeId, id, objInfo);
                        if (ires != LAPIERROR.LLE_OK)
                            Log.WriteLine(LogLevel.ERROR, LogName, "Failed getting object {0} info: {1}", id, GetErrorMessage(ires));

                        int contentSpaceVersion = 0;
                        try
                        {
                            if (objInfo.toValue("Major").isDefined())
                            {
                                contentSpaceVersion = objInfo.toInteger("Major");
                            }
                        }
                        catch { }

                        // Version string follows the same rule as for blogs: a non-zero Major
                        // becomes the version, otherwise it is "".
                        DataItem entry = new DataItem(parent, id.ToString(), GetObjectUrl(val), GetItemPropertySet(volumeId, id, 0, LiveLinkPropertySets.CustomizedFAQEntryPropertySet, -1), id.ToString(), contentSpaceVersion != 0 ? contentSpaceVersion.ToString() : "");

                        entry.InheritSecurity = true;
                        SetItemPropertyValue(entry, LiveLinkProperties.AttachmentsProperty, false);
                        SetItemPropertyValue(entry, LiveLinkProperties.TitleProperty, name);
                        SetItemPropertyValue(entry, LiveLinkProperties.ItemTypeProperty, (int)subtype);
                        SetItemPropertyValue(entry, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)subtype));
                        SetItemPropertyValue(entry, LiveLinkProperties.IdProperty, id);
                        SetItemPropertyValue(entry, LiveLinkProperties.VolIdProperty, volumeId);
                        SetItemPropertyValue(entry, LiveLinkProperties.CategoryProperty, GetCategoriesName(volumeId, id, entry.Name));
                        SetItemPropertyValue(entry, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volumeId, id));

                        AssignItemPropertyValue(entry, LiveLinkProperties.ModifiedProperty, val, "ModifyDate");
                        AssignItemPropertyValue(entry, LiveLinkProperties.CreatedProperty, val, "CreateDate");
                        AssignItemPropertyValue(entry, LiveLinkProperties.CreatedByProperty, val, "CreatedBy");
                        AssignItemPropertyValue(entry, LiveLinkProperties.OwnedByProperty, val, "UserId");
                        LLValue extendedData = objInfo.toValue("ExtendedData");
                        if (extendedData.isDefined())
                        {
                            // Only the answer is taken from extended data; when it is undefined
                            // the entry keeps no answer value.
                            AssignItemPropertyValue(entry, LiveLinkProperties.AnswerProperty, extendedData, "answer");
                        }

                        SetItemPropertyValue(entry, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
                        SetItemPropertyValue(entry, LiveLinkProperties.FolderPathProperty, parent.Path);

                        SetItemPropertyValues(val, entry);

                        // Lets document children later in the queue find this entry by its object
                        // id.
                        refByObjectId[id] = entry;

                        items.Add(entry);
                    }
                }
                catch (StopExportException)
                {
                    // only catch an exception thrown if this is error mode pause otherwise treat as a normal item that failed
                    if (IsPauseFromError == true)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");

                        PauseWhileError();
                    }
                    else
                    {
                        // rethrow so proper behavior is performed
                        throw;
                    }
                }
                catch (Exception e)
                {
                    // check if export paused
                    if (_psi.PausedSignaled)
                        WaitOne();

                    // if there are more than one Item to export - report it via LiveLink IExecutionReport interface                        
                    // Entry that is interesting for end user. 
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading item '" + name + "'. See logs for details.");

                    // and the exception 
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed reading item: " + name, e);
                }
            }

            // Holds only entries built without exceptions, in breadth-first order.
            return items.ToArray();
        }

        /// <summary>
        /// Provides the child object that holds the base email of the given Email Container.
        /// </summary>
        /// <param name="volumeId">The Volume id of the Email Container.</param>
        /// <param name="objectId">The object id of the Email Container.</param>
        /// <returns>The base email object, or null if none was found.</returns>
        private LLValue GetEmailItem(int volumeId, int objectId)
        {
            int ordering;
            int catalog;
            // Set by whichever pass matches first; each later pass runs only while it is still
            // false.
            bool foundEmail = false;

            Log.WriteLine(LogLevel.TRACE, LogName, "Retrieving children of Email Container (object Id {0})", objectId);

            // ListObjects fills this with the container's children, restricted by a filter of the
            // form "SubType = N" built from the Document enum value in decimal. If nothing is
            // listed, all three passes find nothing and null is returned.
            LLValue results = new LLValue();

            //// Get all the child objects for the container.
            _llsessionImpers.ListObjects(volumeId, objectId, null, "SubType = " + ((int)LiveLinkType.Document).ToString("d"), 2, results);

            // Use Ordering and Catalog and match both
            LLValueEnumeration enu = results.enumerateValues();
            // Stays null unless some pass finds a match.
            LLValue emailItem = null;
            // Pass one takes the first child, in listing order, whose Ordering and Catalog are
            // both 1.
            while (enu.hasMoreElements())
            {
                // A child whose fields cannot be read is logged at trace level and skipped, so one
                // bad row does not end the search.
                try
                {
                    LLValue currVal = (LLValue)enu.nextElement();
                    int id = currVal.toInteger("ID");
                    // Missing fields default to -1, so a child lacking Ordering or Catalog can
                    // never satisfy a test for 1.
                    ordering = LLValueUtil.GetLLValueInt(currVal, "Ordering", -1);
                    catalog = LLValueUtil.GetLLValueInt(currVal, "CATALOG", -1);
                    Log.WriteLine(LogLevel.TRACE, LogName, "Found child (object Id '{0}') of Email Container (object Id '{1}' with Catalog = '{2}' and Ordering = '{3}')", id, objectId, catalog, ordering);
                    if (ordering == 1 && catalog == 1)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Found base email using both ordering and catalog");
                        foundEmail = true;
                        emailItem = currVal;
                        break;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.TRACE, LogName, "Problem retrieving email information using: Match both cases. Exception: {0}", e.ToString());
                }
            }

            // If the above didn't work try match Catalog only
            if (!foundEmail)
            {
                // Pass two restarts the enumeration and accepts Catalog 1 with any Ordering. For
                // example, children (Ordering 2, Catalog 1) and (Ordering 1, Catalog 0) both fail
                // pass one, and this pass picks the first of them.
                enu = results.enumerateValues();
                while (enu.hasMoreElements())
                {
                    try
                    {
                        LLValue currVal = (LLValue)enu.nextElement();
                        int id = currVal.toInteger("ID");
                        ordering = LLValueUtil.GetLLValueInt(currVal, "Ordering", -1);
                        catalog = LLValueUtil.GetLLValueInt(currVal, "CATALOG", -1);
                        Log.WriteLine(LogLevel.TRACE, LogName, "Found child (object Id '{0}') of Email Container (object Id '{1}' with Catalog = '{2}' and Ordering = '{3}')", id, objectId, catalog, ordering);
                        if (catalog == 1)
                        {
                            Log.WriteLine(LogLevel.ERROR, LogName, "Found base email using catalog only");
                            foundEmail = true;
                            emailItem = currVal;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.TRACE, LogName, "Problem retriving email information using: Match Catalog case. Exception: {0}", e.ToString());
                    }
                }
            }

            // If all the above isn't good enough then match Ordering only
            if (!foundEmail)
            {
                // Pass three is the last resort and accepts Ordering 1 with any Catalog, so in the
                // example above it would pick the second child.
                enu = results.enumerateValues();
                while (enu.hasMoreElements())
                {
                    try
                    {
                        LLValue currVal = (LLValue)enu.nextElement();
                        int id = currVal.toInteger("ID");
                        ordering = LLValueUtil.GetLLValueInt(currVal, "Ordering", -1);
                        catalog = LLValueUtil.GetLLValueInt(currVal, "CATALOG", -1);
                        Log.WriteLine(LogLevel.TRACE, LogName, "Found child (object Id '{0}') of Email Container (object Id '{1}' with Catalog = '{2}' and Ordering = '{3}')", id, objectId, catalog, ordering);
                        if (ordering == 1)
                        {
                            Log.WriteLine(LogLevel.ERROR, LogName, "Found base email using ordering only");
                            foundEmail = true;
                            emailItem = currVal;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.TRACE, LogName, "Problem retrieving email information using: Match Ordering cases. Exception: {0}", e.ToString());
                    }
                }
            }

            // Only the complete miss is logged here; the caller receives null and must handle it.
            if (!foundEmail)
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Couldn't find base email in the Email Container (object Id '{0}')", objectId);
            }

            // Return the object marked as the base email if it exists
            return emailItem;
        }
    }
}
