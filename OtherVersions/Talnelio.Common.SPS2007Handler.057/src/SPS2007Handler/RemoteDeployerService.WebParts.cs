/*
 * Two service operations that copy web parts between SharePoint pages: one exports the web parts
 * on a source page as XML wrapped in TzSPWebPart objects, the other recreates such a collection on
 * a target page. Export opens the web, sets up an HTTP context, walks the shared-scope parts of
 * the page's limited web part manager, skips closed, missing-assembly and InfoPath form parts, and
 * reports parts whose export throws as TzWebPartInfo entries instead of failing the whole call.
 * Import first checks the page out if its library requires checkout and moves approved or draft
 * pages into an editable state. It then builds, fixes, adds and saves each part through
 * FixerRegistry and WebPartFixer, rewrites rich-text page content that refers to old web part IDs,
 * and restores the saved moderation status and modification metadata. Unexpected failures in
 * either method are rethrown as FaultException<ExceptionDetail>, and finally blocks dispose the
 * manager, the manager's web and the opened web.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPOMigration.ServiceAndDataContract.Data;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.SDC;
using Talnelio.Common.SPS2007;
using Talnelio.Common.SPS2007.Diagnostics;
using Talnelio.Common.SPS2007Handler.Properties;
using Talnelio.Common.SPS2007Handler.SDC;
using Talnelio.Common.SPS2007Handler.WebParts;
using Field = Talnelio.Common.SPS2007Handler.SDC.Field;
using SPFolder = Microsoft.SharePoint.SPFolder;
using SPWeb = Microsoft.SharePoint.SPWeb;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns null when pageUrl is empty or the page has no web parts. Parts that fail to
        /// export are left out of the result and described in failedWebParts, which stays null when
        /// none failed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public TzSPWebPartCollection GetPageWebPartCollection(string siteUrl, string pageUrl, out string[] errors, out TzWebPartInfo[] failedWebParts)
        {
            SPFile page = null;
            // The out parameters are set before the early return below, so a caller that gets null
            // also gets null arrays.
            errors = null;
            failedWebParts = null;
            if (string.IsNullOrEmpty(pageUrl))
            {
                LogHelper.LogInfo(Resources.ApiMethodNotImplementedForNullPageUrl, new object[] { pageUrl });
                return null;
            }
            SPWeb web = null;
            TzSPWebPartCollection webParts = null;
            SPLimitedWebPartManager manager = null;
            SPLimitedWebPartCollection spWebParts = null;
            List<TzWebPartInfo> list = null;
            List<string> sErrors = new List<string>();
            try
            {
                // Opened outside any using block; it is released by DisposeWebAndSite in the
                // finally block, which also runs after the early returns.
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                page = web.GetFile(pageUrl);
                // The HTTP context is set up before the manager is created and is paired with
                // ClearHttpContext in the finally block.
                SharePointUtils.EnsureHttpContext(web);
                // Shared scope means the exported XML carries the page's shared settings, not any
                // user's personalization.
                manager = page.GetLimitedWebPartManager(PersonalizationScope.Shared);
                spWebParts = manager.WebParts;
                // A page without web parts returns null rather than an empty collection, and the
                // finally block still disposes everything.
                if (spWebParts == null || spWebParts.Count <= 0)
                {
                    LogHelper.LogInfo(Resources.PageDoesNotContainWebParts, new object[] { pageUrl });
                    return null;
                }
                // The capacity counts the parts that are skipped below as well, so the final
                // collection can hold fewer items than this.
                webParts = new TzSPWebPartCollection(spWebParts.Count);
                foreach (WebPart webPart in spWebParts)
                {
                    // The using block disposes every enumerated part, including skipped ones,
                    // because continue leaves the block through its Dispose.
                    using (webPart)
                    {
                        // Closed parts are skipped without logging.
                        if (webPart.IsClosed)
                        {
                            continue;
                        }
                        // Placeholder parts whose assembly could not be loaded are matched by full
                        // type name, ignoring case, and are never exported.
                        if (string.Compare(webPart.GetType().FullName, "Microsoft.SharePoint.WebPartPages.MissingAssemblyWebPart", true) == 0)
                        {
                            LogHelper.LogInfo(Resources.IgnoringMissingAssemblyWebParts, new object[] { webPart.Title, pageUrl });
                            continue;
                        }
                        if (FixerRegistry.IsInfoPathFormWebPart(webPart.Title, manager.GetZoneID(webPart)))
                        {
                            LogHelper.LogInfo(Resources.IgnoringInfoPathWebParts, new object[] { webPart.Title, pageUrl });
                            continue;
                        }
                        // Title, type and assembly are captured before the export so the catch
                        // block can report them. Assembly is the manifest module's file name, for
                        // example "MyParts.dll".
                        string title = webPart.Title;
                        string type = webPart.GetType().FullName;
                        string assembly = webPart.GetType().Assembly.ManifestModule.Name;
                        try
                        {
                            LogHelper.LogInfo(Resources.ExportingWebPart, new object[] { title, type, assembly, pageUrl });
                            StringBuilder sb = new StringBuilder();
                            // Export is forced to All so that parts whose mode is None or
                            // NonSensitiveData still export every property. The finally block puts
                            // the part's own mode back even when ExportWebPart throws.
                            WebPartExportMode exportMode = webPart.ExportMode;
                            try
                            {
                                webPart.ExportMode = WebPartExportMode.All;
                                using (StringWriter writer = new StringWriter(sb))
                                {
                                    using (XmlWriter w = new XmlTextWriter(writer))
                                    {
                                        manager.ExportWebPart(webPart, w);
                                    }
                                }
                            }
                            finally
                            {
                                webPart.ExportMode = exportMode;
                            }
                            // The live part, its zone and the exported XML together produce the
                            // transport object returned to the caller.
                            TzSPWebPart tsp = FixerRegistry.GetTzWebPart(webPart, manager.GetZoneID(webPart), sb.ToString());
                            LogHelper.LogInfo(Resources.ExportedWebPart, new object[] { title, type, assembly, pageUrl });
                            webParts.Add(tsp);
                        }
                        catch (Exception ex)
                        {
                            // Only this part is marked as failed; its storage key, zone, zone
                            // index as a string, UniqueID, title, type and assembly are recorded
                            // and the loop goes on with the next part.
                            string storageKey = manager.GetStorageKey(webPart).ToString();
                            string zoneId = manager.GetZoneID(webPart);
                            int zoneIndex = webPart.ZoneIndex;
                            TzWebPartInfo info = new TzWebPartInfo(storageKey, zoneId, zoneIndex.ToString(), webPart.UniqueID, title, type, assembly);
                            // Created only on the first failure, so failedWebParts stays null when
                            // all parts export.
                            if (list == null)
                                list = new List<TzWebPartInfo>(1);
                            list.Add(info);
                            LogHelper.LogInfo(Resources.FailedToExportWebPart, new object[] { title, type, assembly, pageUrl, ex });
                        }
                    }
                }
                errors = sErrors.ToArray();
                if (list != null)
                    failedWebParts = list.ToArray();
                return webParts;
            }
            catch (Exception x)
            {
                // Anything thrown outside the per-part handler, such as failing to open the web or
                // page, ends the call with a fault carrying the exception details.
                LogHelper.LogInfo(Resources.UnhandledException_General_So_, new object[] { pageUrl, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x));
            }
            finally
            {
                // The manager's Web is disposed along with the manager itself, and separately from
                // the web opened above.
                if (manager != null)
                {
                    manager.Web.Dispose();
                    manager.Dispose();
                }
                SharePointUtils.DisposeWebAndSite(web);
                SharePointUtils.ClearHttpContext();
                webParts = null;
                spWebParts = null;
            }
        }

        /// <summary>
        /// Returns true once the loop has run, even if individual parts failed. Each incoming part
        /// is also placed in newWebParts, and its Committed and CommitError values tell the caller
        /// whether that part was added.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, out TzSPWebPartCollection newWebParts, out string warning)
        {

            SPWeb web = null;
            SPLimitedWebPartManager manager = null;

            newWebParts = new TzSPWebPartCollection();
            warning = string.Empty;
            PageContext pageContext = null;
            SPFile page = null;

            // Records whether this call performed the checkout, so the finally block checks the
            // page back in only in that case.
            bool bCheckedOutByUs = false;


            try
            {
                LogHelper.LogInfo(Resources.AddingWebPartsToPage, new object[] { pageUrl });
                web = SharePointUtils.OpenWebByUrl(siteUrl);

                page = web.GetFile(pageUrl);

                SPListItem item = null;
                SPList parentList = null;
                // Only files in a document library have a list item; for other files item stays
                // null and all moderation handling below is skipped.
                if (page.InDocumentLibrary)
                {
                    item = page.Item;
                    parentList = item.ParentList;
                }
                if (page.ParentFolder != null)
                {
                    // The RequireCheckout attribute on the root element of the library's
                    // PropertiesXml decides whether to check out. A missing or unparsable value
                    // means no checkout.
                    if (page.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                    {
                        SPList parentLibraryList = web.Lists[page.ParentFolder.ContainingDocumentLibrary];

                        XmlDocument parentListPropertyXml = new XmlDocument();
                        parentListPropertyXml.LoadXml(parentLibraryList.PropertiesXml);
                        XmlAttribute requireCheckoutProperty = null;
                        if (parentListPropertyXml.DocumentElement != null)
                            requireCheckoutProperty = parentListPropertyXml.DocumentElement.Attributes["RequireCheckout"];
                        if (requireCheckoutProperty != null)
                        {
                            // if this is a page library and the page requires checkout
                            bool requireCheckout;
                            if (bool.TryParse(requireCheckoutProperty.Value, out requireCheckout))
                            {
                                if (requireCheckout)
                                {
                                    LogHelper.LogInfo("The target page is in a library that requires checkout. checking out {0}", new object[] { pageUrl });
                                    bCheckedOutByUs = CheckOutFile(siteUrl, pageUrl, "page checkout when adding web parts to page", String.Empty);
                                }
                            }
                        }
                    }
                }

                // A snapshot of the item's moderation state taken before any change. The status
                // defaults to Approved when the item has no moderation information.
                bool fApproveItem = false;
                DateTime? modifiedDate = null;
                SPUser modifiedBy = null;
                string modifiedComment = null;
                SPModerationStatusType modificationStatus = SPModerationStatusType.Approved;
                if (item != null)
                {
                    if (item.ModerationInformation != null)
                    {
                        // The cast assumes the Modified field holds a date.
                        modifiedDate = (DateTime)item[InternalNames.InternalProperty_Modified];
                        modifiedComment = item.ModerationInformation.Comment;
                        modificationStatus = item.ModerationInformation.Status;
                        modifiedBy = SharePointUtils.ResolveUserFromValue(web, item[InternalNames.InternalProperty_ModifiedBy]);

                        LogHelper.LogInfo("page original modification status is {0}", new object[] { modificationStatus });
                    }
                }


                // For a draft item, TakeOffline is called and the item is reloaded because the
                // current version changes. fApproveItem asks for approval at the end; if the call
                // throws, no approval is requested and the import continues.
                if (item != null && SharePointUtils.IsDraftItem(item))
                {
                    try
                    {
                        LogHelper.LogInfo("taking draft page online for document ...", new object[0]);
                        item.File.TakeOffline();
                        item = item.File.Item;    // make sure the item is the current after the version change
                        fApproveItem = true;
                    }
                    catch (Exception exDraftVer)
                    {
                        LogHelper.LogInfo("The page draft could not be made current. page may be approved with draft version current on the server {0}", new object[] { exDraftVer });
                        fApproveItem = false;
                    }
                }

                if (item != null)
                {
                    string strStatus = item[SPBuiltInFieldId.ModerationStatus].ToString();
                    // The status is compared as a string with the integer of Approved, for example
                    // "0". An approved page in a moderated list is set to Draft with SystemUpdate
                    // so the edits can be made, and approval is requested afterwards.
                    if (string.Compare(strStatus, ((int)SPModerationStatusType.Approved).ToString(), true, CultureInfo.InvariantCulture) == 0 && parentList.EnableModeration)
                    {
                        item[SPBuiltInFieldId.ModerationStatus] = (int)SPModerationStatusType.Draft;
                        item.SystemUpdate();
                        fApproveItem = true;
                    }
                }

                // The manager is created only after the checkout and moderation changes above.
                manager = web.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);
                pageContext = new PageContext(page, web);
                // A page without zones only produces a warning; each part's zone is still chosen
                // by DetermineZoneId below.
                if (pageContext.Zones == null || pageContext.Zones.Count == 0)
                {
                    LogHelper.LogInfo(Resources.TargetPageContainsNoWebPartZones, new object[] { pageUrl });
                    warning = Resources.TargetPageContainsNoWebPartZone;
                }
                WebPartFixer fixer = new WebPartFixer(pageContext);
                Dictionary<string, string> toFix = new Dictionary<string, string>();
                // Parts are imported in the order Sort returns, not the order they arrive in.
                IList<TzSPWebPart> sortList = webParts.Sort();
                for (int i = 0; i < sortList.Count; ++i)
                {
                    TzSPWebPart webPart = sortList[i];
                    // Added before the import is attempted, so failed parts are returned too, with
                    // Committed set to false.
                    newWebParts.Add(webPart);
                    try
                    {
                        LogHelper.LogInfo(Resources.ImportingWebPart__0___1___2__to_Page__3_, new object[] { webPart.Title, webPart.Type, webPart.Assembly, pageUrl });

                        // Determine the zone
                        webPart.ZoneId = FixerRegistry.DetermineZoneId(pageContext, webPart, out bool singleWPZone);
                        if (!singleWPZone)
                            LogHelper.LogInfo("web part {0} would be added in the same zone that was originaly located - {1}", new object[] { webPart.Title, webPart.SourceZoneId });
                        else
                            LogHelper.LogInfo("web part {0} would be added in the first zone, because other zone doesn't exist - {1} ({2})", new object[] { webPart.Title, webPart.ZoneId, webPart.SourceZoneId });

                        // Get actual web part and set all properties
                        System.Web.UI.WebControls.WebParts.WebPart wp;
                        try
                        {
                            // If the part cannot be created it is marked as not committed and
                            // skipped; nothing is added to the page for it.
                            wp = FixerRegistry.GetWebPart(pageContext, webPart);
                        }
                        catch (Exception exGet)
                        {
                            string exWP = string.Format("Failed to create web part \"{0}\" of type \"{1}\" from assembly \"{2}\" on page \"{3}\"",
                                 webPart.Title,
                                 webPart.Type,
                                 webPart.Assembly,
                                 pageUrl);
                            LogHelper.LogInfo(exWP, new object[] { exGet });

                            webPart.Committed = false;          // indicates the "add" failure to the client
                            webPart.CommitError = exWP + exGet.Message;
                            continue;       // continue to the next web part
                        }

                        // Fix the web part
                        try
                        {
                            // A failure while fixing is only logged; wp then keeps the instance
                            // returned by GetWebPart and is still added.
                            wp = fixer.FixWebPart(pageContext, webPart, wp);
                        }
                        catch (Exception fix)
                        {
                            LogHelper.LogInfo(Resources.ExceptionWhileFixingWebPart__0__1_, new object[] { webPart.Title, fix });
                        }


                        // For a single web part zone, every existing part in the target zone is
                        // deleted before the new one is added, and each enumerated part is
                        // disposed in a finally block.
                        if (webPart.IsSingleWebPartZone)
                        {
                            LogHelper.LogInfo("Going to delete web parts in the destination web part zone. [ZoneId: \"{0}\"]", new object[] { webPart.ZoneId });
                            SPLimitedWebPartCollection spLimitedWebPartCollection = manager.WebParts;
                            if (spLimitedWebPartCollection != null)
                            {
                                //Clear all web parts in target zone. If the target has page-layout based web parts in a zone they will be deleted.
                                for (int j = 0; j < spLimitedWebPartCollection.Count; j++)
                                {
                                    WebPart currWebPart = spLimitedWebPartCollection[j];
                                    try
                                    {
                                        if (manager.GetZoneID(currWebPart) == webPart.ZoneId)
                                        {
                                            manager.DeleteWebPart(currWebPart);
                                        }
                                    }
                                    finally
                                    {
                                        currWebPart.Dispose();
                                        currWebPart = null;
                                    }
                                }
                            }
                        }

                        bool bFixedSite = false;
                        bool requiresBrowserInformation = false;
                        // The mapping's fixer decides whether an HTTP context, with or without
                        // browser information, is needed. It exists only around AddWebPart and
                        // SaveChanges and is cleared in the finally block.
                        if (webPart.Mapping != null)
                        {
                            bFixedSite = RequiresHttpContext(webPart.Mapping.Fixer);
                            requiresBrowserInformation = RequiresBrowserInformation(webPart.Mapping.Fixer);

                            if (bFixedSite)
                            {
                                SharePointUtils.EnsureHttpContextForWeb(web, requiresBrowserInformation);
                            }
                        }

                        try
                        {
                            // ZoneIndex arrives as a string; a non-numeric value makes int.Parse
                            // throw, and the outer catch marks the part as not committed.
                            manager.AddWebPart(wp, webPart.ZoneId, int.Parse(webPart.ZoneIndex));
                            manager.SaveChanges(wp);
                        }
                        finally
                        {
                            if (bFixedSite)
                            {
                                SharePointUtils.ClearHttpContext();
                            }
                        }

                        // Fix the web part post import
                        toFix.Add(webPart.UniqueId, wp.UniqueID);
                        fixer.PostFixWebPart(webPart, wp);

                        webPart.Committed = true;
                        LogHelper.LogInfo(Resources.ImportedWebPart__0___1___2__to_Page__3_, new object[] { webPart.Title, webPart.Type, webPart.Assembly, pageUrl });
                    }
                    catch (Exception x)
                    {
                        // The TargetInvocationException is unwrapped only for the log; CommitError
                        // uses the outer exception's message.
                        string err = string.Format(Resources.ExceptionWhileImportingWebPart__0___1___2__to_Page__3_, webPart.Title, webPart.Type, webPart.Assembly, pageUrl);
                        var ex = x;
                        if (ex is TargetInvocationException)
                            ex = ex.InnerException;
                        LogHelper.LogInfo(err, new object[] { ex });
                        webPart.Committed = false;
                        webPart.CommitError = err + x.Message;
                    }

                }

                // Rich-text page content can refer to web parts by ID, so ModifyContent rewrites
                // it using toFix. When both fields exist, PublishingPageContent is used.
                if (page.Properties.ContainsKey(InternalNames.PublishingPageContent) || page.Properties.ContainsKey(InternalNames.MultipleLineRichText))
                {
                    WebPartContentBuilder builder = new WebPartContentBuilder();
                    string contentField = page.Properties.ContainsKey(InternalNames.PublishingPageContent) ? InternalNames.PublishingPageContent : InternalNames.MultipleLineRichText;
                    string content = page.Item[contentField] != null ?
                                           page.Item[contentField].ToString() : null;
                    page.Item[contentField] = builder.ModifyContent(content, toFix);
                    SharePointUtils.SaveItem(page.Item);
                    // When positive, maxDeployments is used as a pause in milliseconds after the
                    // content is saved.
                    if (this.maxDeployments > 0)
                    {
                        Thread.Sleep(this.maxDeployments);
                    }
                }

                if (item != null)
                {
                    // Metadata is restored when approval was requested, when a moderated list's
                    // status or comment differs from the snapshot, or when a list without
                    // moderation but with minor versions had a non-draft status before.
                    if (fApproveItem ||
                        (parentList.EnableModeration && (item.ModerationInformation.Status != modificationStatus ||
                            string.Compare(modifiedComment, item.ModerationInformation.Comment ?? string.Empty, true, System.Globalization.CultureInfo.InvariantCulture) != 0)) ||
                        (!parentList.EnableModeration && parentList.EnableMinorVersions && modificationStatus != SPModerationStatusType.Draft))
                    {
                        // change approval status and restore modification metadata
                        try
                        {
                            // The item is fetched again with elevated rights by its ID. It is
                            // approved only if the page was approved before, and the saved status,
                            // comment, modified date and editor are written back.
                            item = SharePointUtils.GetItemElevated(parentList, item.ID);
                            UpdateItemWithModeration(item, modificationStatus == SPModerationStatusType.Approved, modificationStatus, modifiedComment, modifiedDate, modifiedBy);
                            page = web.GetFile(pageUrl);
                        }
                        catch (Exception exMod)
                        {
                            // A failure here is only logged, so the import still returns true.
                            LogHelper.LogInfo("Failed restoring the page modification data - metadata was not restored. {0}", new object[] { exMod });
                        }
                    }
                }

                return true;
            }
            catch (Exception x)
            {
                LogHelper.LogInfo(Resources.ExceptionWhileAddingWebPartsToPage__0__1_, new object[] { pageUrl, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x));
            }
            finally
            {
                if (page != null)
                {
                    // When this call did the checkout, the file is fetched again so its current
                    // checkout status is read before the check-in.
                    if (bCheckedOutByUs) page = web.GetFile(pageUrl);
                    if (page.CheckOutStatus != SPFile.SPCheckOutStatus.None && bCheckedOutByUs)
                    {
                        LogHelper.LogInfo("page was checked out when adding WebParts - checkin page {0}", new object[] { pageUrl });
                        // The page is checked in as a major version and keeps its existing
                        // check-in comment.
                        page.CheckIn(page.CheckInComment, SPCheckinType.MajorCheckIn);
                    }
                }
                // PageContext is disposed before the manager and the web it was created from.
                if (pageContext != null)
                    pageContext.Dispose();
                if (manager != null)
                {
                    manager.Web.Dispose();
                    manager.Dispose();
                }
                if (web != null)
                    web.Dispose();
            }
        }

    }
}
