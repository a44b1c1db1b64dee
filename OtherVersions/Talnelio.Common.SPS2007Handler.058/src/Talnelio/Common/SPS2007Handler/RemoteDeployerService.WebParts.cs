/*
 * Exports and imports the web parts of a SharePoint page for a remote deployment service exposed
 * over WCF. GetPageWebPartCollection opens the web and walks the shared-scope web parts of a page.
 * It skips closed parts, parts of an excluded type and parts with reserved titles, exports each
 * remaining part to XML and packages it, and records a failing part instead of aborting.
 * AddWebPartsToPage does the reverse: it checks the page out when its library requires it, may
 * take the item offline or move it to draft, imports each packaged part in sorted order into a
 * resolved zone, rewrites stored layout links to the new part IDs, then restores the earlier
 * publishing state and checks the file in. Both methods wrap unexpected errors in a
 * FaultException<ExceptionDetail> and release the SPWeb and web part manager in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.WebParts;

using SPBasePermissions = Microsoft.SharePoint.SPBasePermissions;
using SPLimitedWebPartManager = Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager;
using SPLimitedWebPartCollection = Microsoft.SharePoint.WebPartPages.SPLimitedWebPartCollection;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    ///   Handles the action of migration.
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        ///   Remotes Get webpart page collection.
        /// </summary>
        /// <param name = "siteUrl">The site URL.</param>
        /// <param name = "pageUrl">The page URL.</param>
        /// <param name = "errors">The errors.</param>
        /// <param name = "failedWebParts">The failed packaging web parts.</param>
        /// <returns>A colleciton of web-parts.</returns>
        /// <exception cref = "FaultException">
        ///   {0} -- Get webpart page collection
        /// </exception>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public TzSPWebPartCollection GetPageWebPartCollection(string siteUrl, string pageUrl,
                                                              out string[] errors,
                                                              out TzWebPartInfo[] failedWebParts)
        {
            // Both outputs start as null, so the history-URL return and the empty-page return
            // leave them null; after a full pass errors becomes an array, and failedWebParts stays
            // null unless at least one part failed.
            errors = null;
            failedWebParts = null;

            // A page under a version-history URL is logged and skipped with a null result rather
            // than an empty collection, so callers must handle null.
            if (global::WebPartHelper.IsVtiHistoryUrl(pageUrl))
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(36479), new object[] { pageUrl });
                
                return null;
            }

            // Declared outside the try so the finally block can dispose whatever was opened before
            // a failure.
            SPWeb web = null;
            TzSPWebPartCollection webPartCollection = null;
            SPLimitedWebPartManager webPartManager = null;
            SPFile file = null;
            SPLimitedWebPartCollection swebParts = null;
            List<TzWebPartInfo> failedWebPartsList = null;
            var errorsSbMainMessages = new List<string>();
            
            try
            {
                web = global::DeployerHelpers.OpenWebByUrl(siteUrl);
                file = web.GetFile(pageUrl);
                // Registers the opened web as the current web before the manager is created; the
                // finally block clears this context on every exit path, including the empty-page
                // return.
                global::DeployerHelpers.SetCurrentWeb(web);
                // Shared scope reads the page as all users see it, without any one user's
                // personalization.
                webPartManager = file.GetLimitedWebPartManager(PersonalizationScope.Shared);
                swebParts = webPartManager.WebParts;

                // No parts gives a null result, the same as the history case, not an empty
                // collection.
                if (swebParts == null || swebParts.Count == 0)
                {
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(36395), new object[] { pageUrl });

                    return null;
                }

                // Capacity is the raw count; because of the skipped parts the final collection may
                // hold fewer items.
                webPartCollection = new TzSPWebPartCollection(swebParts.Count);

                foreach (System.Web.UI.WebControls.WebParts.WebPart webPart in swebParts)
                {
                    // The using block disposes each enumerated part at the end of its iteration,
                    // including when a continue skips it.
                    using (System.Web.UI.WebControls.WebParts.WebPart sharedWebPart = webPart)
                    {
                        if (webPart.IsClosed)
                        {
                            continue;
                        }
                        // A part whose full type name equals this resource string, compared
                        // case-insensitively, is left out of the export.
                        if (string.Compare(webPart.GetType().FullName, global::ResourceStrings.zm(4656), true) == 0)
                        {                            
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(36836), new object[] { webPart.Title, pageUrl });
                            
                            continue;
                        }
                        // Reserved titles are checked together with the zone the part sits in.
                        if (global::WebPartHelper.IsReservedName(webPart.Title, webPartManager.GetZoneID(webPart)))
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(36794), new object[] { webPart.Title, pageUrl });
                            
                            continue;
                        }
                        // Title, type name and assembly module name are captured before the inner
                        // try so the failure branch can still report them.
                        string m = webPart.Title;
                        string m0 = webPart.GetType().FullName;
                        string m1 = webPart.GetType().Assembly.ManifestModule.Name;
                        try
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(36750), new object[] { m, m0, m1, pageUrl });
                            var stringBuilder = new StringBuilder();
                            // The part's own export mode is saved because it is forced to All
                            // below; the finally block puts it back even if the export throws, so
                            // the live part keeps its setting.
                            System.Web.UI.WebControls.WebParts.WebPartExportMode exportMode = webPart.ExportMode;
                            try
                            {
                                // With mode All, ExportWebPart writes every property of the part
                                // instead of only the non-sensitive ones or none.
                                webPart.ExportMode = System.Web.UI.WebControls.WebParts.WebPartExportMode.All;

                                using (StringWriter stringWriter = new StringWriter(stringBuilder))
                                {
                                    using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                                    {
                                        // The XML lands in stringBuilder; both writers are closed
                                        // before it is read below.
                                        webPartManager.ExportWebPart(webPart, writer);
                                    }
                                }
                            }
                            finally
                            {
                                webPart.ExportMode = exportMode;
                            }
                            // The packaged part combines the live part, its current zone ID and
                            // the exported XML.
                            TzSPWebPart packagedWebPart = global::WebPartHelper.ConvertWebPart(webPart, webPartManager.GetZoneID(webPart), stringBuilder.ToString());

                            global::LogHelper.LogInfo(global::ResourceStrings.zm(36656), new object[] { m, m0, m1, pageUrl });
                            webPartCollection.Add(packagedWebPart);
                        }
                        catch (Exception exc)
                        {
                            // A failed part is recorded by storage key, zone, zone index and
                            // unique ID along with the captured names, so one bad part does not
                            // stop the rest of the page.
                            Guid key = webPartManager.GetStorageKey(webPart);
                            TzWebPartInfo failedWebPart = new TzWebPartInfo(key.ToString(), webPartManager.GetZoneID(webPart),
                                                                            webPart.ZoneIndex.ToString(), webPart.UniqueID,
                                                                            m, m0, m1);
                            // The list is created only on the first failure, which keeps
                            // failedWebParts null when every part succeeds.
                            if (failedWebPartsList == null)
                            {
                                failedWebPartsList = new List<TzWebPartInfo>(1);
                            }
                            failedWebPartsList.Add(failedWebPart);

                            global::LogHelper.LogInfo(global::ResourceStrings.zm(35050), new object[] { m, m0, m1, pageUrl, exc });
                        }
                    }
                }

                errors = errorsSbMainMessages.ToArray();
                if (failedWebPartsList != null)
                {
                    failedWebParts = failedWebPartsList.ToArray();
                }

                return webPartCollection;
            }
            catch (Exception e)
            {
                // A failure outside one part's export, such as opening the web or the file, is
                // logged and returned to the WCF client as a fault carrying the exception detail.
                global::LogHelper.LogInfo(global::ResourceStrings.zm(34851), new object[] { pageUrl, e });
                
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e));
            }
            finally
            {
                // The manager's own web is disposed with the manager; the web from OpenWebByUrl is
                // released separately next.
                if (webPartManager != null)
                {
                    webPartManager.Web.Dispose();
                    webPartManager.Dispose();
                }
                global::DeployerHelpers.DisposeWeb(web);
                global::DeployerHelpers.ClearCurrentWebContext();
            }
        }

        /// <summary>
        ///   Remotes Add webparts to page.
        /// </summary>
        /// <param name = "siteUrl">The site URL.</param>
        /// <param name = "pageUrl">The page URL.</param>
        /// <param name = "webParts">The total webpart collection to add.</param>
        /// <param name = "newWebParts">The new web parts output param containing only new web parts to add.</param>
        /// <returns>True if succeeded.</returns>
        /// <exception cref = "FaultException">
        ///   {0} -- Add webparts to page
        /// </exception>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddWebPartsToPage(string siteUrl, string pageUrl,
                                      TzSPWebPartCollection webParts,
                                      out TzSPWebPartCollection newWebParts, out string warning)
        {
            SPWeb web = null;
            SPLimitedWebPartManager webPartManager = null;
            // Every input part is appended to newWebParts, whether or not its import works; each
            // part carries its own Committed flag and CommitError.
            newWebParts = new TzSPWebPartCollection();
            // Stays empty unless the page turns out to have no web part zones.
            warning = string.Empty;
            PageContext pageContext = null;
            SPFile file = null;
            // Records whether this call did the check-out, so the finally block checks the file in
            // only in that case and leaves a check-out it did not make alone.
            bool checked_out_during_this_session = false;

            try
            {
                global::LogHelper.LogInfo(global::ResourceStrings.zm(34828), new object[] { pageUrl });
                web = global::DeployerHelpers.OpenWebByUrl(siteUrl);
                file = web.GetFile(pageUrl);

                SPListItem item = null;
                SPList list = null;
                // Item and list are known only for a file in a document library; every publishing
                // step below is skipped while item stays null.
                if (file.InDocumentLibrary)
                {
                    item = file.Item;
                    list = item.ParentList;
                }

                // The library's PropertiesXml is parsed to read one attribute of its root element;
                // a check-out happens only when that value parses as true.
                if (file.ParentFolder != null &&
                    file.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                {
                    SPList library = web.Lists[file.ParentFolder.ContainingDocumentLibrary];
                    XmlDocument libraryProperties = new XmlDocument();
                    // A null resolver stops LoadXml from fetching external DTDs or entities.
                    libraryProperties.XmlResolver = null;
                    libraryProperties.LoadXml(library.PropertiesXml);
                    XmlAttribute checkOutAttribute = null;
                    if (libraryProperties.DocumentElement != null)
                    {
                        checkOutAttribute = libraryProperties.DocumentElement.Attributes[global::ResourceStrings.zm(35310)];
                    }

                    bool requiresCheckOut;
                    if (checkOutAttribute != null &&
                        bool.TryParse(checkOutAttribute.Value, out requiresCheckOut) &&
                        requiresCheckOut)
                    {
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(35294), new object[] { pageUrl });
                        // The result of CheckOutFile becomes the check-in flag used by the finally
                        // block.
                        checked_out_during_this_session = CheckOutFile(siteUrl, pageUrl, global::ResourceStrings.zm(4958), string.Empty);
                    }
                }

                // Set whenever this call alters the item's publishing state, which later forces
                // that state to be restored.
                bool publishingChanged = false;
                DateTime? lastFilePublishingDate = null;
                SPUser lastPublisher = null;
                string lastPublishingComment = null;
                // Holds the status from before the import; it stays Approved when the item has no
                // moderation information.
                SPModerationStatusType lastPublishingStatus = SPModerationStatusType.Approved;
                if (item != null)
                {
                    if (item.ModerationInformation != null)
                    {
                        // The date value is cast straight to DateTime and the publisher is
                        // resolved from a user lookup value; both are read only when moderation
                        // information exists.
                        lastFilePublishingDate = (DateTime) item[global::ResourceStrings.zm(7903)];
                        lastPublisher = global::DeployerHelpers.ResolveUserFromLookup(web, item[global::ResourceStrings.zm(7432)]);
                        lastPublishingStatus = item.ModerationInformation.Status;
                        lastPublishingComment = item.ModerationInformation.Comment;
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(25013), new object[] { lastPublishingStatus });
                    }
                }
                if (item != null)
                {
                    // A pending item is taken offline so it can be changed; if that throws, the
                    // error is logged and import continues with publishingChanged false.
                    if (global::DeployerHelpers.IsPublishPending(item))
                    {
                        try
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(35218), new object[0]);
                            item.File.TakeOffline();
                            // The item is fetched again through its file so later reads see the
                            // state after TakeOffline.
                            item = item.File.Item;
                            publishingChanged = true;
                        }
                        catch (Exception exc)
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(35121), new object[] { exc });
                            publishingChanged = false;
                        }
                    }
                }

                if (item != null)
                {
                    // The stored value is compared as text with the number of Approved; Approved
                    // is 0, so a stored "0" matches.
                    string status = item[global::ResourceStrings.zm(5309)].ToString();
                    int statusApproved = (int) SPModerationStatusType.Approved;
                    if (String.Compare(status, statusApproved.ToString(),
                                       true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        // Only with content approval on is an approved item set to Draft;
                        // SystemUpdate saves this without creating a new version or changing the
                        // modified-by data.
                        if (list.EnableModeration)
                        {
                            item[global::ResourceStrings.zm(5309)] = (int) SPModerationStatusType.Draft;
                            item.SystemUpdate();
                            publishingChanged = true;
                        }
                    }
                }

                // A second manager is opened by URL for adding parts; PageContext wraps the file
                // and web for zone lookups and for the fixer.
                webPartManager = web.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);
                pageContext = new PageContext(file, web);

                // A page with no zones only produces a warning; the import still runs, and each
                // part's zone is resolved separately.
                if (pageContext.Zones == null || pageContext.Zones.Count == 0)
                {
                    global::LogHelper.LogInfo(global::ResourceStrings.zm(35551), new object[] { pageUrl });
                    warning = global::ResourceStrings.zm(35471);
                }
                WebPartFixer webPartFixer = new WebPartFixer(pageContext);

                // Dictionary for fixing internal links to webparts
                Dictionary<string, string> dictWebPart = new Dictionary<string, string>();

                // Parts are added in the order Sort returns, and each is put into newWebParts
                // before its try, so failed parts still appear in the output.
                IList<TzSPWebPart> webpartSorted = webParts.Sort();
                for (int index = 0; index < webpartSorted.Count; ++index)
                {
                    TzSPWebPart webPart = webpartSorted[index];
                    newWebParts.Add(webPart);
                    try
                    {
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(35367), new object[] { webPart.Title, webPart.Type, webPart.Assembly, pageUrl });
                        bool isZoneChanged;
                        // Maps the source zone to a zone on this page and reports whether a
                        // different one had to be used.
                        webPart.ZoneId = global::WebPartHelper.ResolveZoneId(pageContext, webPart, out isZoneChanged);

                        if (isZoneChanged)
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(35822), new object[] { webPart.Title, webPart.ZoneId, webPart.SourceZoneId });
                        }
                        else
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(35756), new object[] { webPart.Title, webPart.SourceZoneId });
                        }

                        System.Web.UI.WebControls.WebParts.WebPart importedWebPart;
                        try
                        {
                            // A part that cannot be built from its mapping is marked uncommitted
                            // with the message plus the exception text, and the loop moves on
                            // without touching the page.
                            importedWebPart = global::WebPartHelper.CreateWebPartFromMapping(pageContext, webPart);
                        }
                        catch (Exception ex)
                        {
                            string sbMainMessage = string.Format(global::ResourceStrings.zm(35614), webPart.Title, webPart.Type, webPart.Assembly, pageUrl);

                            global::LogHelper.LogInfo(sbMainMessage, new object[] { ex });
                            
                            webPart.Committed = false;
                            webPart.CommitError = sbMainMessage + ex.Message;
                            
                            continue;
                        }

                        try
                        {
                            // A failure in fixing is only logged, and the unfixed part is still
                            // added.
                            importedWebPart = webPartFixer.FixWebPart(pageContext, webPart, importedWebPart);
                        }
                        catch (Exception ex)
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(33942), new object[] { webPart.Title, ex });
                            // we are trying to continue....
                        }

                        //Do not allow two web parts in a single web part zone
                        if (webPart.IsSingleWebPartZone)
                        {
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(33896), new object[] { webPart.ZoneId });
                            // For a single-part zone, each existing part whose zone ID equals the
                            // target zone is deleted before the new one is added, and each part
                            // read here is disposed after the check.
                            SPLimitedWebPartCollection tempSpLimitedWebParts = webPartManager.WebParts;
                            if (tempSpLimitedWebParts != null)
                            {
                                for (int webPartCounter = 0; webPartCounter < tempSpLimitedWebParts.Count; webPartCounter++)
                                {
                                    System.Web.UI.WebControls.WebParts.WebPart currentWebPart = tempSpLimitedWebParts[webPartCounter];
                                    using (System.Web.UI.WebControls.WebParts.WebPart c = currentWebPart)
                                    {
                                        if (webPartManager.GetZoneID(currentWebPart) == webPart.ZoneId)
                                        {
                                            webPartManager.DeleteWebPart(currentWebPart);
                                        }
                                    }
                                }
                            }
                        }

                        bool needsContext = false;

                        if (webPart.Mapping != null)
                        {
                            // The mapping's fixer decides whether an HTTP context, with or without
                            // browser info, must exist during the add; the finally below clears it
                            // only when it was set.
                            needsContext = NeedsHttpContext(webPart.Mapping.Fixer);
                            bool needsBrowserInfo = NeedsBrowserInfo(webPart.Mapping.Fixer);

                            if (needsContext)
                            {                                
                                global::DeployerHelpers.SetCurrentWebContext(web, needsBrowserInfo);
                            }
                        }

                        try
                        {
                            // ZoneIndex is kept as a string and parsed here, so a non-numeric
                            // value throws and the outer catch marks the part uncommitted;
                            // SaveChanges then persists the added part.
                            webPartManager.AddWebPart(importedWebPart, webPart.ZoneId, Int32.Parse(webPart.ZoneIndex));
                            webPartManager.SaveChanges(importedWebPart);
                        }
                        finally
                        {
                            if (needsContext)
                            {
                                global::DeployerHelpers.ClearCurrentWebContext();
                            }
                        }

                        // Maps the source unique ID to the new one for the link rewrite after the
                        // loop; a repeated source ID makes Add throw, and the catch below reports
                        // that part as failed.
                        dictWebPart.Add(webPart.UniqueId, importedWebPart.UniqueID);

                        // Post-fixing runs only after the part is saved and receives both the
                        // packaged and the imported part.
                        webPartFixer.PostFixWebPart(webPart, importedWebPart);
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(33828), new object[] { webPart.Title, webPart.Type, webPart.Assembly, pageUrl });
                        webPart.Committed = true;
                    }
                    catch (Exception exc)
                    {
                        var sbMainMessage = string.Format(global::ResourceStrings.zm(34267), webPart.Title, webPart.Type, webPart.Assembly, pageUrl);

                        var causeException = exc;

                        // One level of reflection wrapping is removed for the log, while
                        // CommitError keeps the outer exception's message.
                        if (causeException is TargetInvocationException)
                        {
                            causeException = causeException.InnerException;
                        }

                        global::LogHelper.LogInfo(sbMainMessage, new object[] { causeException });
                        
                        webPart.Committed = false;
                        webPart.CommitError = sbMainMessage + exc.Message;
                    }
                }

                // Fix web part links
                if (file.Properties.ContainsKey(global::ResourceStrings.zm(34182)) ||
                    file.Properties.ContainsKey(global::ResourceStrings.zm(34168)))
                {
                    // When the file has either property, its layout content is rewritten through
                    // WebPartContentBuilder with the old-to-new ID map and the item is updated.
                    WebPartContentBuilder bldPartContent = new WebPartContentBuilder();
                    // A missing field value reaches ModifyContent as null.
                    string fldLayoutContents = (file.Item[global::ResourceStrings.zm(34182)] != null)
                                                   ? file.Item[global::ResourceStrings.zm(34182)].ToString()
                                                   : null;
                    file.Item[global::ResourceStrings.zm(34182)] = bldPartContent.ModifyContent(fldLayoutContents,
                                                                                                dictWebPart);

                    global::DeployerHelpers.ApplyItemUpdate(file.Item);

                    // When the class's pause setting is positive, the thread waits that many
                    // milliseconds after the item update.
                    if (pauseMilliseconds > 0)
                    {
                        Thread.Sleep(pauseMilliseconds);
                    }
                }

                // restore original moderation status, comment and publishing date of the item
                if (item != null)
                {
                    // Restoration is forced when this call changed publishing; otherwise, under
                    // moderation it runs when the status or comment differs from the saved one,
                    // and without moderation when minor versions are on and the old status was not
                    // Draft.
                    bool restorePublishing = publishingChanged;
                    if (!restorePublishing)
                    {
                        if (list.EnableModeration)
                        {
                            // The comment is compared case-insensitively, and a null current
                            // comment counts as empty.
                            restorePublishing = item.ModerationInformation.Status != lastPublishingStatus ||
                                                String.Compare(lastPublishingComment,
                                                               item.ModerationInformation.Comment ?? string.Empty,
                                                               true, System.Globalization.CultureInfo.InvariantCulture) != 0;
                        }
                        else
                        {
                            restorePublishing = list.EnableMinorVersions &&
                                                lastPublishingStatus != SPModerationStatusType.Draft;
                        }
                    }

                    if (restorePublishing)
                    {
                        try
                        {
                            // The item is reloaded with elevated rights before UpdateListItem
                            // restores status, comment, date and publisher, asking for approval
                            // only when the earlier status was Approved; the file is read again so
                            // the finally block sees its current state.
                            item = global::DeployerHelpers.GetItemElevated(list, item.ID);
                            UpdateListItem(item, lastPublishingStatus == SPModerationStatusType.Approved, lastPublishingStatus,
                                           lastPublishingComment, lastFilePublishingDate, lastPublisher);
                            file = web.GetFile(pageUrl);
                        }
                        catch (Exception exc)
                        {
                            // A failure while restoring is logged and does not fail the call.
                            global::LogHelper.LogInfo(global::ResourceStrings.zm(34157), new object[] { exc });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // An error outside one part's import, such as opening the web or reading library
                // properties, faults the whole call.
                global::LogHelper.LogInfo(global::ResourceStrings.zm(34085), new object[] { pageUrl, exc });
                
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc));
            }
            finally
            {
                // Check in the document if this session checked it out.
                if (file != null && checked_out_during_this_session)
                {
                    // The file is fetched again so its current check-out status is read; if still
                    // checked out it is checked in as a major version with its existing check-in
                    // comment.
                    file = web.GetFile(pageUrl);
                    if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        global::LogHelper.LogInfo(global::ResourceStrings.zm(34062), new object[] { pageUrl });
                        file.CheckIn(file.CheckInComment, SPCheckinType.MajorCheckIn);
                    }
                }
                
                // Release order: page context, then the manager together with its own web, then
                // the web opened by URL.
                if (pageContext != null)
                {
                    pageContext.Dispose();
                }
                if (webPartManager != null)
                {
                    webPartManager.Web.Dispose();
                    webPartManager.Dispose();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }

            // Reached only when no exception escaped; per-part failures still return true and are
            // reported through newWebParts.
            return true;
        }
    } // RemoteDeployerService class
} // Talnelio.Common.SPS2007Handler namespace
