/*
 * Adds a batch of migrated web parts to a SharePoint wiki page and returns them with a per-part
 * commit result. The page is resolved first; enterprise wiki sites are redirected to their welcome
 * page. Pages that don't qualify as wiki pages go to the plain web part page routine. Otherwise
 * the method checks the file out if its library needs approval and records its moderation state.
 * It converts each TzSPWebPart into a WebPart through FixerFactory and WebPartFixer, then writes
 * the page content field that places the parts. Finally it restores the moderation state, checks
 * the file back in and disposes the page context, the manager and the web in a finally block.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Talnelio.Common.Net3;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.Authentication;
using Talnelio.Common.SPS2007Handler.WebParts;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using Talnelio.Common.SPS2007RH.SDC;
using Talnelio.Common.ServiceClientManager;
using SPServiceContext = Microsoft.SharePoint.SPServiceContext;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using WebPartFixer = Talnelio.Common.SPS2007Handler.WebParts.WebPartFixer;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
        : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {


        /// <summary>
        /// Per-part failures don't stop the call; they are written to Committed and CommitError on
        /// the parts returned in newWebParts. Page-level failures reach the caller as a
        /// FaultException&lt;ExceptionDetail&gt;.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, 
            TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, 
            bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out string warning)
        {
            bool result = false;
            newWebParts = new TzSPWebPartCollection();
            warning = string.Empty;
            // These are declared outside the try so the finally block can check the file in and
            // dispose whatever was actually opened, even when an early step throws.
            SPWeb web = null;
            SPLimitedWebPartManager wpm = null;
            PageContext context = null;
            SPFile file = null;
            Dictionary<TzSPWebPart, WebPart> webPartMap = null;
            bool bCheckedOut = false;
            
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                file = web.GetFile(pageUrl);
                // The error code set here is matched in the outer catch, so a missing page gets
                // its own log message there.
                if (!file.Exists)
                {
                    var tx = new TalnelioException("Page '{0}' not exist in site {1}", pageUrl, siteUrl)
                             { ErrorInfo = new ErrorInfo(19851016) };
                    throw tx;
                }
                #region Check if we work on a publishing page library
                SPListItem item = null;
                SPList list = null;
                // Files outside a document library leave item and list null; every later step that
                // touches the item checks item for null first.
                if (file.InDocumentLibrary)
                {
                    item = file.Item;
                    list = item.ParentList;
                }
                #endregion
                if (isEnterpriseWikiSite)
                {
                    // The comparison ignores case. If the page is not the welcome page, the call
                    // works on the welcome page instead: for a welcome page "Pages/Home.aspx",
                    // pageUrl becomes web.Url + "/Pages/Home.aspx". The item and list are then
                    // taken again from that file.
                    if (String.Compare(file.Url, web.RootFolder.WelcomePage, true) != 0)
                    {
                        pageUrl = web.Url + "/" + web.RootFolder.WelcomePage;
                        file = web.GetFile(web.RootFolder.WelcomePage);
                        item = file.InDocumentLibrary ? file.Item : null;
                        list = item != null ? item.ParentList : null;
                    }
                }
                LogHelper.LogInfo("Getting wikipage with URL: '{0}'", pageUrl);
                bool hasWikiHomeFeature = SharePointHelper.HasWikiHomeFeature(web);
                // The web part page path is taken when neither a wiki home feature nor an
                // enterprise wiki site applies, when the file is outside a library, or when its
                // ProgID equals "Word.DocumentWiki.3" (case-insensitive). Existing parts are
                // removed first, and that routine's result is returned directly; the finally block
                // still runs.
                if ((!hasWikiHomeFeature && !isEnterpriseWikiSite) || !file.InDocumentLibrary || String.Compare(file.ProgID, "Word.DocumentWiki.3", true) == 0)
                {
                    RemoveExistingWebParts(siteUrl, pageUrl);
                    LogHelper.LogInfo("Page is handled as a web part page (wiki feature: {0}, in document library: {1}, site: '{2}')",
                        hasWikiHomeFeature, file.InDocumentLibrary, web.Url);
                    result = AddWebPartsToPage(siteUrl, pageUrl, webParts, out newWebParts, out warning);
                    return result;
                }
                else
                {
                    #region Check content approvals state
                    if ( file.InDocumentLibrary && file.ParentFolder != null && file.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                    {
                        #region Get a content approval state for document library
                        SPList libList = web.Lists[file.ParentFolder.ContainingDocumentLibrary];
                        XmlDocument xdEnableApproval = new XmlDocument();
                        // Approval is read from the "_ModerationEnabled" attribute of the list's
                        // PropertiesXml. A missing attribute, or a value Boolean.TryParse rejects,
                        // leaves the file not checked out.
                        xdEnableApproval.LoadXml(libList.PropertiesXml);
                        XmlAttribute xaEnableApproval = null;
                        if (xdEnableApproval.DocumentElement != null)
                            xaEnableApproval =
                                xdEnableApproval.DocumentElement.Attributes["_ModerationEnabled"];
                        if (xaEnableApproval != null)
                        {
                            Boolean enableApprovals;
                            if (Boolean.TryParse(xaEnableApproval.Value, out enableApprovals))
                            {
                                if (enableApprovals)
                                {
                                    LogHelper.LogInfo("Document library of page '{0}' is under approval process. Need to checkout it.", pageUrl);
                                    
                                    // bCheckedOut decides whether the finally block checks the
                                    // file in. The file is fetched again so later steps see it in
                                    // its checked-out state.
                                    bCheckedOut = CheckOutFile( siteUrl, pageUrl, "true", string.Empty);
                                    file = web.GetFile(pageUrl);
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion
                    // These values snapshot the item's moderation state so the restore step can
                    // compare against it. If there is no moderation information, status stays
                    // Approved and comment stays null.
                    bool offline = false;
                    DateTime? modifiedDate = null;
                    SPUser lastModifier = null;
                    SPModerationStatusType status = SPModerationStatusType.Approved;
                    string comment = null;
                    
                    if (item != null)
                    {
                        if (item.ModerationInformation != null)
                        {
                            modifiedDate = (DateTime) item["Modified"];
                            lastModifier = SharePointHelper.GetUserByLookupValue(web, item["Editor"]);
                            status = item.ModerationInformation.Status;
                            comment = item.ModerationInformation.Comment;
                            LogHelper.LogInfo("An overwritten file has the following status: '{0}'", status);
                        }
                    }
                    if (item != null)
                    {
                        // On success, offline is set to true, which skips the restore step at the
                        // end. A failing TakeOffline is only logged, and the page is then handled
                        // as a normal item.
                        if (SharePointHelper.RequiresVersionPublish(item))
                        {
                            try
                            {
                                LogHelper.LogInfo("Get page content from backup file");
                                item.File.TakeOffline();
                                item = item.File.Item;
                                offline = true;
                            }
                            catch (Exception exc)
                            {
                                LogHelper.LogInfo( "Unable to TakeOffline the file: {0}", exc);
                                offline = false;
                            }
                        }
                    }
                    #region If the file has enabled content approval delete publishing page from the approval
                    // The stored field is compared with the numeric ("d") form of Approved. An
                    // approved item in a moderated list is switched to Draft with SystemUpdate.
                    // Setting offline here also turns off the later restore.
                    if (item != null && item["_ModerationStatus"].ToString() == SPModerationStatusType.Approved.ToString("d")
                        && list.EnableModeration)
                    {
                        item["_ModerationStatus"] = (int)SPModerationStatusType.Draft;
                        item.SystemUpdate();
                        offline = true;
                    }
                    #endregion
                    // The shared scope makes the added parts apply to every user rather than to
                    // one user's personalization.
                    wpm = web.GetLimitedWebPartManager(pageUrl,
                                                       PersonalizationScope.Shared);

                    // Zone lookup and fixing both read this context. A page without zones only
                    // produces a warning, and processing continues.
                    context = new PageContext(file, web);

                    if (context.Zones == null || context.Zones.Count == 0)
                    {
                        LogHelper.LogInfo("Web part page `{0}` does not have any web part zones!", pageUrl);
                        warning = "This page does not have any Web Part zones.";
                    }

                    WebPartFixer wpf = new WebPartFixer(context);

                    // webPartMap links each source part to its WebPart for the commit loop and
                    // PostFixWebParts. webPartsFixerDictionaty tells the layout generator which
                    // parts need an HTTP context, and partToWebPartMap is the reverse lookup it
                    // also uses.
                    Dictionary<WebPart, bool> webPartsFixerDictionaty = new Dictionary<WebPart, bool>();

                    webPartMap = new Dictionary<TzSPWebPart, WebPart>();

                    Dictionary<WebPart, TzSPWebPart> partToWebPartMap = new Dictionary<WebPart, TzSPWebPart>();

                    // The sorted order sets both the order of newWebParts and the order in which
                    // the parts are committed.
                    var sortedCollection = webParts.Sort();

                    for (int i = 0; i < sortedCollection.Count; i++)
                    {
                        var ws = sortedCollection[i];
                        // Each part is added to the output before conversion, so parts that fail
                        // still come back to the caller with their error.
                        newWebParts.Add(ws);
                        try
                        {

                            #region Log WebParts Details
                            LogHelper.LogInfo("Title: {0}, Type: {1}, Assembly: {2}, Page: {3}",
                                ws.Title, ws.Type, ws.Assembly, pageUrl);
                            #endregion
                            // An invalid zone is only logged; the returned ZoneId is still
                            // assigned and used.
                            ws.ZoneId = FixerFactory.GetTargetZoneId(context, ws,
                                                                   out bool isValidZone);
                            #region Log WebParts zoneId
                            if(isValidZone)
                                LogHelper.LogInfo("Title        : {0}, ZoneId: {1}, Original zoneId: {2} ", ws.Title, ws.ZoneId, ws.SourceZoneId);
                            else
                                LogHelper.LogInfo("Title        : {0}, Original Zone Id: {1} cant not be migrated to this template. Please fix this problem manually", ws.Title, ws.SourceZoneId);
                            #endregion
                            
                            WebPart part;
                            try
                            {
                                // If properties can't be read, the part is marked as not committed
                                // and no WebPart is prepared for it.
                                part = FixerFactory.GetPart(context, ws);
                            }
                            catch(Exception exc)
                            {
                                var logMsg = string.Format("Getting properties of web part '{0}' of type '{1}' in assembly '{2}' on page '{3}' was failed. ",
                                    ws.Title, ws.Type, ws.Assembly, pageUrl);
                                LogHelper.LogInfo(logMsg, exc);
                                ws.Committed = false;
                                ws.CommitError = logMsg + exc.Message;
                                continue;
                            }
                            try
                            {
                                // A failure while fixing is logged, and the unfixed part from
                                // GetPart is used instead.
                                part = wpf.FixWebPart(context, ws, part);
                            }
                            catch (Exception exc)
                            {
                                LogHelper.LogInfo("Fixing web part `{0}` was failed: {1}", ws.Title, exc);
                            }
                            
                            // Dictionary.Add throws on a duplicate key. Such an exception ends up
                            // in the catch below, which only logs it and leaves Committed as it
                            // was.
                            webPartMap.Add(ws, part);
                            bool isSafeMode = false;
                            if (ws.Mapping != null)
                                isSafeMode = FixerNeedsHttpContext(ws.Mapping.Fixer);
                            webPartsFixerDictionaty.Add(part, isSafeMode);
                            partToWebPartMap.Add(part, ws);
                            LogHelper.LogInfo("Web part '{0}' of type '{1}' in assembly '{2}' is prepared for page '{3}'",
                                ws.Title, ws.Type, ws.Assembly, pageUrl);
                            // At this point Committed means the part was prepared; the commit loop
                            // below can set it back to false.
                            ws.Committed = true;
                        }
                        catch (Exception exc)
                        {
                            LogHelper.LogInfo("Parsing of web part has been failed! Webpart Title = '{0}', Page Url = '{1}': {2}", ws.Title, pageUrl, exc);
                        }

                    }
                    // Either of these file properties selects the path where parts are added
                    // through the manager and referenced from the content field. Otherwise the
                    // layout generator builds the page content.
                    if (file.Properties.ContainsKey("vti_publishingcontenttypesetting") ||
                        file.Properties.ContainsKey("vti_publishingcontenttypedefaultlabel"))
                    {
                        #region WebParts are not in the table, only in the field!
                        Dictionary<string, string> webPartIdMap = new Dictionary<string, string>();

                        // Parts whose preparation failed have no map entry and are skipped.
                        foreach (var ws in newWebParts)
                        {
                            if (!webPartMap.TryGetValue(ws, out WebPart part)) {
                                continue;
                            }
                            try
                            {
                                bool isSafeMode = false;
                                bool isDwp = false;
                                if (ws.Mapping != null)
                                {
                                    isSafeMode = FixerNeedsHttpContext(ws.Mapping.Fixer);
                                    isDwp = FixerNeedsBrowserInfo(ws.Mapping.Fixer);
                                }

                                // The finally block clears the HTTP context after each part, so a
                                // context made for one part never carries over to the next.
                                if (isSafeMode)
                                    SharePointHelper.EnsureHttpContextFor(web, isDwp);

                                try
                                {
                                    wpm.AddWebPart(part, ws.ZoneId, part.ZoneIndex);
                                    wpm.SaveChanges(part);
                                }
                                finally
                                {
                                    if (isSafeMode)
                                    {
                                        SharePointHelper.ClearHttpContext();
                                    }
                                }

                                // Only parts that were added successfully get an entry here.
                                // ModifyContent uses it to swap each source id for the id of the
                                // new part.
                                webPartIdMap.Add(ws.UniqueId, part.UniqueID);
                            }
                            catch (Exception exc)
                            {
                                var logMsg = string.Format("Committing web part '{0}' of type '{1}' in assembly '{2}' on page '{3}' was failed. ",
                                    ws.Title, ws.Type, ws.Assembly, pageUrl);
                                Exception loggedException = exc;
                                // The log shows the inner exception of a
                                // TargetInvocationException, but CommitError keeps the outer
                                // exception's message.
                                if (loggedException is TargetInvocationException)
                                    loggedException = loggedException.InnerException;
                                LogHelper.LogInfo(logMsg, loggedException);

                                ws.Committed = false;
                                ws.CommitError = logMsg + exc.Message;
                            }
                        }

                        WebPartContentBuilder wpContentBuilder = new WebPartContentBuilder();
                        // A missing field is passed to ModifyContent as null rather than as an
                        // empty string.
                        string originalContent =
                            file.Item["vti_publishingcontenttypesetting"] == null
                            ? null
                            : file.Item["vti_publishingcontenttypesetting"].ToString();
                        file.Item["vti_publishingcontenttypesetting"] = wpContentBuilder.ModifyContent(originalContent, webPartIdMap);
                        SharePointHelper.UpdateItem(file.Item);

                        // The pause only happens for positive values; zero or negative values skip
                        // it.
                        if (pauseMilliseconds > 0)
                            Thread.Sleep(pauseMilliseconds);

                        #endregion
                    }
                    #region WebParts are not in the field, only in the PageLayoutTable!
                    else
                    {
                        // The using block disposes the generator. Existing page content is passed
                        // in only when replaceExistingPageContent is false; otherwise null is
                        // passed.
                        using (TextLayoutGenerator tg = new TextLayoutGenerator(webPartsFixerDictionaty))
                        {
                            TextLayoutBase ti = tg.GetTextLayout(wpm, partToWebPartMap,
                                                                 pageUrl,
                                                                 !replaceExistingPageContent
                                                                     ? file.Item["vti_publishingpagecontent"]
                                                                         ?.ToString()
                                                                     : null);
                            StringBuilder content = new StringBuilder();

                            // The layout is chosen by the simple name of the runtime type. The
                            // first flag is set for the TwoColumns variants, and the second is set
                            // only for the TwoColumnsWithHeader variants. The number is 1 for
                            // LayoutType1, 2 for LayoutType2, 2A and their column variants, and 3
                            // for the Header variants. Any other name gets the same arguments as
                            // LayoutType1.
                            if (ti.GetType().Name == "LayoutType1")
                                content = tg.GenerateLayoutContent(false, false, 1);
                            else if (ti.GetType().Name == "LayoutType2" || ti.GetType().Name == "LayoutType2A")
                                content = tg.GenerateLayoutContent(false, false, 2);
                            else if (ti.GetType().Name == "LayoutType2_TwoColumns")
                                content = tg.GenerateLayoutContent(true, false, 2);
                            else if (ti.GetType().Name == "LayoutType2_TwoColumnsWithHeader")
                                content = tg.GenerateLayoutContent(true, true, 2);
                            else if (ti.GetType().Name == "LayoutType2_Header")
                                content = tg.GenerateLayoutContent(false, false, 3);
                            else if (ti.GetType().Name == "LayoutType2_Header_TwoColumns")
                                content = tg.GenerateLayoutContent(true, false, 3);
                            else if (ti.GetType().Name == "LayoutType2_Header_TwoColumnsWithHeader")
                                content = tg.GenerateLayoutContent(true, true, 3);
                            else
                                content = tg.GenerateLayoutContent(false, false, 1);

                            file.Item["vti_publishingpagecontent"] = content.ToString();
                            SharePointHelper.UpdateItem(file.Item);

                            if (pauseMilliseconds > 0)
                                Thread.Sleep(pauseMilliseconds);
                        }
                    }
                    #endregion
                    // This runs on both content paths, after the page content has been saved.
                    PostFixWebParts(newWebParts, context, file, webPartMap);

                    #region Restore the approval state of the item
                    // The restore is skipped when the item was taken offline or reset to Draft
                    // above.
                    if (item != null && !offline)
                    {
                        // && binds tighter than ||. The restore runs when a moderated list's
                        // status or comment changed (comment compared case-insensitively, a null
                        // current comment counting as empty), or when an unmoderated list with
                        // minor versions had a non-Draft status. Example: moderated, captured
                        // Approved, now Pending gives a restore.
                        if (list.EnableModeration &&
                            (item.ModerationInformation.Status != status ||
                             String.Compare(comment, item.ModerationInformation.Comment ??
                                                     String.Empty, true, CultureInfo.InvariantCulture) != 0) ||
                            !list.EnableModeration &&
                            list.EnableMinorVersions &&
                            status != SPModerationStatusType.Draft)
                        {
                            try
                            {
                                // must update all item from reference, because of cache
                                item = SharePointHelper.GetItemElevated(list, item.ID);
                                
                                // Approval is requested only when the captured status was
                                // Approved. The file is fetched again so the finally block checks
                                // in its current state. A failure here is only logged.
                                ApplyItemModeration(item, status == SPModerationStatusType.Approved,
                                        status, comment, modifiedDate, lastModifier);
                                file = web.GetFile(pageUrl);
                            }
                            catch (Exception exc)
                            {
                                LogHelper.LogInfo("Updating of item after a wiki page update was failed: {0}", exc);
                            }
                        }
                    }

                    #endregion
                }
            }
            catch (Exception exc)
            {
                // Both cases are rethrown as the same fault type; only the log message differs.
                if (exc is TalnelioException
                    && ((TalnelioException)exc).ErrorInfo.ErrorCode == 19851016)
                {
                    // This is an expected exception.
                    LogHelper.LogInfo("Page '{0}' does not exist. Exception: {1}", pageUrl, exc);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc));
                }
                else
                {
                    LogHelper.LogInfo("Error occured adding web parts to page '{0}': {1}", pageUrl, exc);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc));
                }

            }
            finally
            {
                // Only a checkout made by this call is undone, and only if the file is still
                // checked out. It becomes a major check-in that keeps the existing check-in
                // comment.
                if (file != null && bCheckedOut)
                {
                    if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.LogInfo("Checkin approvall file `{0}`", pageUrl);
                        file.CheckIn(file.CheckInComment, SPCheckinType.MajorCheckIn);
                    }
                }

                if (context != null)
                    context.Dispose();

                if (wpm != null)
                {
                    // The manager's own web is disposed separately from the web opened at the
                    // start, which is disposed last.
                    wpm.Web.Dispose();
                    wpm.Dispose();
                }

                if (webPartMap != null)
                    webPartMap.Clear();

                if (web != null)
                    web.Dispose();
            }

            // The wiki path returns true whenever no exception escapes; the result for each part
            // is carried in newWebParts.
            return true;
        }
    }
}
