/*
 * Exports the web parts of a SharePoint page into a serializable collection, and recreates such a
 * collection on another page; each job is a separate service operation. Export opens the web and
 * gets the page's shared-scope limited web part manager. It skips closed, missing and hero web
 * parts, and serializes each remaining one to XML with its export mode forced to All for the
 * duration. Import checks the page out when its library requires checkout, makes a published or
 * approved page editable, adds each sorted web part to its mapped zone, then rewrites article
 * content with the new ids and restores the original moderation state. Both methods turn
 * unexpected errors into a FaultException and dispose the manager's web, the manager and the
 * opened web in finally blocks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.WebParts;

#endregion // Using Directives

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        /// <summary>
        /// Returns null, with both out arrays null, when pageUrl is empty or the page has no web
        /// parts. Otherwise errors is an array, empty unless filled, and failedWebParts stays null
        /// unless at least one export threw.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public TzSPWebPartCollection GetPageWebPartCollection(string siteUrl, string pageUrl, out String[] errors, out Talnelio.Common.SPS2003Handler.TzWebPartInfo[] failedWebParts)
        {
            SPFile webPartPage = null;
            // Out parameters must be assigned before any return, including the early null returns
            // below.
            errors = null;
            failedWebParts = null;

            // This check runs before any web is opened, so the early return leaves nothing to
            // dispose.
            if (String.IsNullOrEmpty(pageUrl) == true)
            {
                LogHelper.LogInfo("Set default web part page for source is not specified page URL", new object[] { pageUrl });
                return null;
            }

            SPWeb rootWeb = null;
            SPLimitedWebPartCollection webPartCollection = null;
            TzSPWebPartCollection collection = null;
            SPLimitedWebPartManager wpm = null;
            List<String> errorsList = new List<string>();
            // Created lazily on the first failure, so failedWebParts remains null when every
            // export succeeds.
            List<TzWebPartInfo> failedWebPartsList = null;

            try
            {
                rootWeb = SharePointHelper.OpenWeb(siteUrl);

                webPartPage = rootWeb.GetFile(pageUrl);
                // The context set here is cleared by ClearHttpContext in the finally block, on
                // both the success and the fault path.
                SharePointHelper.EnsureHttpContext(rootWeb);
                // Shared scope reads the shared page layout rather than any user's personalized
                // view.
                wpm = webPartPage.GetLimitedWebPartManager(PersonalizationScope.Shared);

                webPartCollection = wpm.WebParts;

                // An empty page yields null rather than an empty collection; the finally block
                // still disposes everything.
                if (webPartCollection == null || webPartCollection.Count == 0)
                {
                    LogHelper.LogInfo("Default web part page {0} has no web parts.", new object[] { pageUrl });
                    collection = null;
                    return collection;
                }

                // Capacity equals the total part count, including parts the loop later skips.
                collection = new TzSPWebPartCollection(webPartCollection.Count);

                foreach (System.Web.UI.WebControls.WebParts.WebPart webPart in webPartCollection)
                {
                    // Each web part is disposed at the end of its iteration, including on the
                    // continue paths.
                    using (webPart)
                    {
                        if (webPart.IsClosed == true)
                        { continue; }

                        // Parts whose runtime type name matches MissingWebPart (case-insensitive)
                        // are logged and skipped; they appear neither in the collection nor in
                        // failedWebParts.
                        if (String.Compare(webPart.GetType().FullName, "Microsoft.SharePoint.WebPartPages.MissingWebPart", true) == 0)
                        {
                            LogHelper.LogInfo("Web part {0} on page {1} is missing, skipping it.", new object[] { webPart.Title, pageUrl });
                            continue;
                        }

                        // Hero parts, decided from title and zone id, are likewise skipped without
                        // being reported as failures.
                        if (FixerFactory.IsHeroWebPart(webPart.Title, wpm.GetZoneID(webPart)))
                        {
                            LogHelper.LogInfo("Web part {0} of page {1} is hero web part and cannot be migrated, skipping it.", new object[] { webPart.Title, pageUrl });
                            continue;
                        }

                        string title = webPart.Title;
                        string type = webPart.GetType().FullName;
                        string assembly = webPart.GetType().Assembly.ManifestModule.Name;

                        try
                        {
                            LogHelper.LogInfo("Exporting web part \"{0}\" (class {1}, {2}) from default page {3}.", new object[] { title, type, assembly, pageUrl });

                            StringBuilder sb = new StringBuilder();
                            // The previous export mode is saved so the finally block restores it
                            // even when ExportWebPart throws. All makes the export include
                            // properties that a None or NonSensitiveData setting would block or
                            // omit.
                            WebPartExportMode oldMode = webPart.ExportMode;

                            try
                            {
                                webPart.ExportMode = WebPartExportMode.All;
                                using (StringWriter strWriter = new StringWriter(sb))
                                {
                                    // Disposing the XML writer flushes it, so sb holds the
                                    // complete export before ToString is called below.
                                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(strWriter))
                                    {
                                        wpm.ExportWebPart(webPart, xmlTextWriter);
                                    }
                                }
                            }
                            finally
                            {
                                webPart.ExportMode = oldMode;
                            }
                            // The zone id is read again here and passed with the exported XML to
                            // build the transport object.
                            TzSPWebPart webPartStr = FixerFactory.CreateTzSPWebPart(webPart, wpm.GetZoneID(webPart), sb.ToString());

                            LogHelper.LogInfo("Finished exporting web part \"{0}\".", new object[] { title, type, assembly, pageUrl });

                            collection.Add(webPartStr);
                        }
                        catch (Exception ex)
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            TzWebPartInfo filedWP = new TzWebPartInfo(wpm.GetStorageKey(webPart).ToString(), wpm.GetZoneID(webPart), webPart.ZoneIndex.ToString(), webPart.UniqueID, title, type, assembly);
#pragma warning restore CS0618 // Type or member is obsolete
                            if (failedWebPartsList == null)
                            { failedWebPartsList = new List<TzWebPartInfo>(1); }

                            failedWebPartsList.Add(filedWP);

                            LogHelper.LogInfo("Error occurred exporting \"{0}\" (type {1}, assembly {2}) from default page {3}, skipping this web part.", new object[] { title, type, assembly, pageUrl, ex });
                        }
                    }
                }

                errors = errorsList.ToArray();
                if (failedWebPartsList != null)
                { failedWebParts = failedWebPartsList.ToArray(); }

                return collection;
            }
            catch (Exception ex)
            {
                // Errors outside the per-part try, such as opening the web, the file or the
                // manager, reach the WCF client as a FaultException carrying the exception detail.
                LogHelper.LogInfo("Error occurred querying web parts from default web part page {0}.", new object[] { pageUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
            }

            finally
            {
                // The manager's Web is disposed explicitly before the manager itself; rootWeb is
                // released separately below.
                if (wpm != null)
                {
                    wpm.Web.Dispose();
                    wpm.Dispose();
                }

                SharePointHelper.DisposeWebAndSite(rootWeb);
                SharePointHelper.ClearHttpContext();

                collection = null;
                webPartCollection = null;
            }
        }

        /// <summary>
        /// Returns true whenever it completes without throwing. Per-part success is reported
        /// through Committed and CommitError on the entries of newWebParts, which holds the input
        /// parts in sorted order, failed ones included. warning is non-empty only when the target
        /// page has no zones.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Boolean AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, out TzSPWebPartCollection newWebParts, out String warning)
        {
            SPWeb rootWeb = null;

            newWebParts = new TzSPWebPartCollection();
            warning = String.Empty;
            SPLimitedWebPartManager wpm = null;
            PageContext pageContext = null;
            SPFile page = null;
            // Set only when this call checked the page out, so the finally block checks in only
            // what it checked out.
            bool checkedOutAfter = false;
            try
            {
                LogHelper.LogInfo("Migrating web parts on page {0}.", new object[] { pageUrl });

                rootWeb = SharePointHelper.OpenWeb(siteUrl);

                page = rootWeb.GetFile(pageUrl);
                SPListItem item = null;
                SPList spList = null;
                // item and spList are set together and only for files in a document library; every
                // moderation step below is guarded by item != null.
                if (page.InDocumentLibrary == true)
                {
                    item = page.Item;
                    spList = item.ParentList;
                }

                // Reads RequireCheckout from the root attribute of the list's PropertiesXml. A
                // missing attribute, a value TryParse rejects, or false all skip checkout; "True"
                // parses case-insensitively to true.
                if (page.ParentFolder != null && page.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                {
                    SPList parentList = rootWeb.Lists[page.ParentFolder.ContainingDocumentLibrary];
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(parentList.PropertiesXml);
                    XmlAttribute boolAtrib = null;
                    if (doc.DocumentElement != null)
                    {
                        boolAtrib = doc.DocumentElement.Attributes["RequireCheckout"];
                    }


                    if (boolAtrib != null)
                    {
                        bool boolValue;
                        if (Boolean.TryParse(boolAtrib.Value, out boolValue))
                        {
                            if (boolValue == true)
                            {
                                LogHelper.LogInfo("Checking out page {0}.", new object[] { pageUrl });
                                checkedOutAfter = CheckOutFile(siteUrl, pageUrl, "Web parts migration", string.Empty);
                            }
                        }
                    }
                }

                bool isPulishedOrApproved = false;
                DateTime? webPartModerationTime = null;
                SPUser webPartModerationUser = null;
                string webPartModerationComment = null;
                // Approved is the default used when the item has no moderation information.
                SPModerationStatusType webPartModerationStatus = SPModerationStatusType.Approved;

                if (item != null)
                {
                    if (item.ModerationInformation != null)
                    {
                        // Modified, Editor, status and comment are captured before any change, so
                        // ApplyItemModeration can reapply them at the end.
                        webPartModerationTime = (DateTime)item["Modified"];
                        webPartModerationUser = SharePointHelper.GetUserByLookupValue(rootWeb, item["Editor"]);
                        webPartModerationStatus = item.ModerationInformation.Status;
                        webPartModerationComment = item.ModerationInformation.Comment;

                        LogHelper.LogInfo("Page {0} is {1}.", new object[] { webPartModerationStatus });
                    }
                }


                if (item != null)
                {
                    // When a version publish is required, the file is taken offline and the item
                    // reread from it. If that throws, the error is logged and migration continues
                    // on the current state.
                    if (SharePointHelper.RequiresVersionPublish(item))
                    {
                        try
                        {
                            LogHelper.LogInfo("Unpublishing page to modify it", new object[0]);
                            item.File.TakeOffline();
                            item = item.File.Item;
                            isPulishedOrApproved = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo("Unpublishing page to modify it failed. {0}", new object[] { ex });
                            isPulishedOrApproved = false;
                        }
                    }
                }
                if (item != null)
                {
                    // The stored status is compared as text with Approved's invariant-culture
                    // number. Approved is 0, so a stored "0" matches, and the item is set to Draft
                    // with SystemUpdate, which writes without changing Modified or Editor.
                    string moderationStatus = item["_ModerationStatus"].ToString();
                    Int32 approvedLevel = (int)SPModerationStatusType.Approved;
                    if (String.Compare(moderationStatus, approvedLevel.ToString(CultureInfo.InvariantCulture), true, CultureInfo.InvariantCulture) == 0)
                    {
                        if (spList.EnableModeration)
                        {
                            item["_ModerationStatus"] = (int)SPModerationStatusType.Draft;
                            item.SystemUpdate();
                            isPulishedOrApproved = true;
                        }
                    }
                }

                // The manager is opened by URL only after the page has been made editable.
                wpm = rootWeb.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);
                pageContext = new PageContext(page, rootWeb);

                // A page without zones only produces a warning; adding still proceeds.
                if (pageContext.Zones == null || pageContext.Zones.Count == 0)
                {
                    LogHelper.LogInfo("Target web part page {0} has no web part zones. Using default zone to add web parts.", new object[] { pageUrl });
                    warning = "Target web part page has no web part zones";
                }

                WebPartFixer wpf = new WebPartFixer(pageContext);

                // Keyed by source UniqueId. A repeated source id makes Add throw, which the
                // per-part catch handles.
                Dictionary<String, string> oldToNewIdMap = new Dictionary<string, string>();

                IList<TzSPWebPart> sortedWebParts = webParts.Sort();

                for (int j = 0; j < sortedWebParts.Count; j++)
                {
                    TzSPWebPart spWebPart = sortedWebParts[j];
                    // Added before the try, so parts that fail are still returned with their error
                    // fields set.
                    newWebParts.Add(spWebPart);

                    try
                    {
                        LogHelper.LogInfo("Copying web part \"{0}\" (class {1}, {2}) to target web part page {3}.", new object[] { spWebPart.Title, spWebPart.Type, spWebPart.Assembly, pageUrl });


                        bool zoneExists = false;
                        // ZoneId is replaced by the mapped target zone; when the mapping finds no
                        // zone, the log reports that the source zone name is used.
                        spWebPart.ZoneId = FixerFactory.GetWebPartZoneIdByMapping(pageContext, spWebPart, out zoneExists);
                        if (zoneExists == true)
                        {
                            LogHelper.LogInfo("Source zone name of web part \"{0}\": \"{1}\", target zone name: \"{2}\".", new object[] { spWebPart.Title, spWebPart.ZoneId, spWebPart.SourceZoneId });
                        }
                        else
                        {
                            LogHelper.LogInfo("Web part \"{0}\" doesn't have target zone name. Using source zone name \"{1}\".", new object[] { spWebPart.Title, spWebPart.SourceZoneId });
                        }


                        System.Web.UI.WebControls.WebParts.WebPart newWebPart;

                        // A creation failure marks the part uncommitted and skips it. A failure in
                        // FixWebPart below is only logged, and the unfixed part is still added.
                        try
                        {
                            newWebPart = FixerFactory.CreateWebPart(pageContext, spWebPart);
                        }
                        catch (Exception ex)
                        {
                            String str = String.Format("Error occurred migrating \"{0}\" (type {1}, assembly {2}) to {3} page", spWebPart.Title, spWebPart.Type, spWebPart.Assembly, pageUrl);
                            LogHelper.LogInfo(str, new object[] { ex });
                            spWebPart.Committed = false;
                            spWebPart.CommitError = str + ex.Message;

                            continue;
                        }

                        try
                        {
                            newWebPart = wpf.FixWebPart(pageContext, spWebPart, newWebPart);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo("Error occurred fixing web part \"{0}\": {1}.", new object[] { spWebPart.Title, ex });
                        }

                        // Single-zone parts first delete every existing part whose zone id equals
                        // the target zone. Each part read from the collection is disposed in its
                        // finally block.
                        if (spWebPart.IsSingleWebPartZone == true)
                        {
                            LogHelper.LogInfo("Clearing target zone \"{0}\".", new object[] { spWebPart.ZoneId });
                            SPLimitedWebPartCollection existingWPCol = wpm.WebParts;
                            if (existingWPCol != null)
                            {
                                for (int i = 0; i < existingWPCol.Count; i++)
                                {
                                    System.Web.UI.WebControls.WebParts.WebPart existingWP = existingWPCol[i];
                                    try
                                    {
                                        if (wpm.GetZoneID(existingWP) == spWebPart.ZoneId)
                                        {
                                            wpm.DeleteWebPart(existingWP);
                                        }
                                    }
                                    finally
                                    {
                                        existingWP.Dispose();
                                        existingWP = null;
                                    }
                                }
                            }
                        }
                        // HTTP context is set only when the mapping's fixer needs it, and it is
                        // cleared right after the add and save, even if they throw.
                        bool needsHttpContext = false;
                        if (spWebPart.Mapping != null)
                        {
                            needsHttpContext = FixerNeedsHttpContext(spWebPart.Mapping.Fixer);
                            bool needsBrowserInfo = FixerNeedsBrowserInfo(spWebPart.Mapping.Fixer);

                            if (needsHttpContext)
                            {
                                SharePointHelper.EnsureHttpContextFor(rootWeb, needsBrowserInfo);
                            }
                        }

                        try
                        {
                            // ZoneIndex is a string parsed with Int32.Parse, so "2" inserts at
                            // position 2. A non-numeric value throws FormatException, which the
                            // per-part catch handles.
                            wpm.AddWebPart(newWebPart, spWebPart.ZoneId, Int32.Parse(spWebPart.ZoneIndex));
                            wpm.SaveChanges(newWebPart);
                        }
                        finally
                        {
                            if (needsHttpContext)
                            {
                                SharePointHelper.ClearHttpContext();
                            }
                        }

                        // The id map and PostFixWebPart run only after the part is saved.
                        oldToNewIdMap.Add(spWebPart.UniqueId, newWebPart.UniqueID);
                        wpf.PostFixWebPart(spWebPart, newWebPart);

                        LogHelper.LogInfo("Web part \"{0}\" (class {1}, {2}) was migrated to target web part page {3}.", new object[] { spWebPart.Title, spWebPart.Type, spWebPart.Assembly, pageUrl });

                        spWebPart.Committed = true;
                    }
                    catch (Exception ex)
                    {
                        String str = String.Format("Unknown error occurred migrating to target web part page \"{0}\"(type {1}, assembly {2}) to {3}", spWebPart.Title, spWebPart.Type, spWebPart.Assembly, pageUrl);

                        // A TargetInvocationException is unwrapped one level for the log, while
                        // CommitError keeps the outer exception's message.
                        Exception tEx = ex;
                        if (tEx is System.Reflection.TargetInvocationException)
                        {
                            tEx = tEx.InnerException;
                        }

                        LogHelper.LogInfo(str, new object[] { tEx });
                        spWebPart.Committed = false;
                        spWebPart.CommitError = str + ex.Message;
                    }
                }

                // When the page has article content or a content corpus property, old web part ids
                // in the article content are rewritten to the new ids; null content is passed
                // through as null. The class-level pause runs only when pauseMilliseconds is
                // positive.
                if (page.Properties.ContainsKey(SharePointHelper.ArticleContentFieldName) == true || page.Properties.ContainsKey(SharePointHelper.WPContentCorpusKey) == true)
                {
                    WebPartContentBuilder cb = new WebPartContentBuilder();

                    string wpContent = page.Item[SharePointHelper.ArticleContentFieldName] != null ? page.Item[SharePointHelper.ArticleContentFieldName].ToString() : null;
                    page.Item[SharePointHelper.ArticleContentFieldName] = cb.ModifyContent(wpContent, oldToNewIdMap);

                    SharePointHelper.UpdateItem(page.Item);

                    if (pauseMilliseconds > 0)
                    {
                        Thread.Sleep(pauseMilliseconds);
                    }
                }

                // Moderation is restored when this call changed it. Otherwise, on a moderated
                // list, it is restored when status or comment (case-insensitive) now differ, e.g.
                // Approved before and Pending now. On an unmoderated list, it is restored when
                // minor versions are enabled and the original status was not Draft.
                if (item != null)
                {
                    bool restoreModeration = isPulishedOrApproved;
                    if (restoreModeration == false)
                    {
                        if (spList.EnableModeration)
                        {
                            string currentComment = item.ModerationInformation.Comment ?? String.Empty;
                            restoreModeration = item.ModerationInformation.Status != webPartModerationStatus ||
                                String.Compare(webPartModerationComment, currentComment, true, CultureInfo.InvariantCulture) != 0;
                        }
                        else
                        {
                            restoreModeration = spList.EnableMinorVersions && webPartModerationStatus != SPModerationStatusType.Draft;
                        }
                    }

                    if (restoreModeration == true)
                    {
                        try
                        {
                            // The item is reloaded elevated before the captured state is
                            // reapplied, with the approve flag true only when the original status
                            // was Approved. A failure here is logged and does not fail the call.
                            item = SharePointHelper.GetItemElevated(spList, item.ID);
                            ApplyItemModeration(item, webPartModerationStatus == SPModerationStatusType.Approved, webPartModerationStatus, webPartModerationComment, webPartModerationTime, webPartModerationUser);

                            page = rootWeb.GetFile(pageUrl);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo("Error occurred modifying publishing page. {0}", new object[] { ex });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error occurred migrating web parts to target web part page {0}.", new object[] { pageUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
            }

            finally
            {
                // The file is reread and checked in as a major version with its current comment,
                // only if this call checked it out and it is still checked out.
                if (page != null && checkedOutAfter == true)
                {
                    page = rootWeb.GetFile(pageUrl);
                    if (page.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.LogInfo("Checking in page {0}.", new object[] { pageUrl });
                        page.CheckIn(page.CheckInComment, SPCheckinType.MajorCheckIn);
                    }
                }

                // Disposal order is page context first, then the manager's web and the manager,
                // then the opened web.
                if (pageContext != null)
                {
                    pageContext.Dispose();
                }
                if (wpm != null)
                {
                    wpm.Web.Dispose();
                    wpm.Dispose();
                }
                if (rootWeb != null)
                {
                    rootWeb.Dispose();
                }
            }

            // Reached only on the non-throwing path; every caught top-level error has already been
            // rethrown as a fault.
            return true;
        }
    }
}
