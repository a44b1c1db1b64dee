/*
 * Adds a set of migrated web parts to a SharePoint wiki page and rebuilds the page's wiki content
 * so the parts appear in it. The method opens the web and resolves the target file, redirecting
 * enterprise wiki requests to the root folder's welcome page. Pages that are not wiki pages in a
 * library are handed to RemoveExistingWebParts and AddWebPartsToPage instead. Otherwise it checks
 * the file out if the library requires it, records and loosens moderation state, and deserializes
 * and fixes each part through WebPartUtils and WebPartFixer. It then writes either a layout
 * property or the content field, applies fixes, restores moderation, and in the finally block
 * checks the file back in and disposes the shared SharePoint objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.WebParts;
using SPLimitedWebPartManager = Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager;

namespace Talnelio.Common.SPS2007Handler
{
    #region RemoteDeployerService
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Impersonation is allowed but not required for this WCF operation, so the call can run
        /// under the caller's identity when the service is configured for it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out string warning)
        {
            // These locals are declared outside the try so the finally block can check the file
            // back in and dispose the web, manager and page context whichever path was taken.
            SPWeb w = null;
            SPLimitedWebPartManager manager = null;
            // Every incoming part is appended to this collection later, whether or not it
            // succeeds, so the caller reads each part's outcome from its Committed and CommitError
            // values.
            newWebParts = new TzSPWebPartCollection();
            warning = string.Empty;
            PageContext pageContext = null;
            SPFile file = null;
            Dictionary<TzSPWebPart, WebPart> committedWebParts = null;
            var isFileCheckedOut = false;
            try
            {
                // The opened web is disposed in the finally block; the early-return path below
                // relies on that as well.
                w = SharePointHelper.OpenWeb(siteUrl);

                // Try to add web parts to the page.
                file = w.GetFile(pageUrl);
                // A missing file raises a TalnelioException carrying a specific error code, which
                // the outer catch recognizes to log a distinct message before wrapping it in a
                // FaultException.
                if (!file.Exists)
                {
                    var message = ResourceStrings.GetString(52423);
                    throw new TalnelioException(message, pageUrl, siteUrl) { ErrorInfo = new ErrorInfo(19851016) };
                }

                SPListItem listItem = null;
                SPList list = null;
                // The item and its list are only available for files stored in a document library;
                // both stay null otherwise, and every later moderation step is skipped on a null
                // item.
                if (file.InDocumentLibrary)
                {
                    listItem = file.Item;
                    list = listItem.ParentList;
                }

                if (isEnterpriseWikiSite)
                {
                    // The comparison ignores case. After the redirect, the item and list are
                    // recomputed so that moderation handling refers to the welcome page rather
                    // than the file first requested.
                    if (String.Compare(file.Url, w.RootFolder.WelcomePage, true) != 0)
                    {
                        // The Wiki is home page has a special requirement. The pageUrl that we supplied from the source server, contains 'Fixed.aspx',
                        // so rather than change all the code, I change the page url here before doing anything else.
                        pageUrl = w.Url + ResourceStrings.GetString(28519) + w.RootFolder.WelcomePage;
                        file = w.GetFile(w.RootFolder.WelcomePage);
                        listItem = file.InDocumentLibrary ? file.Item : null;
                        list = listItem != null ? listItem.ParentList : null;
                    }
                }

                LogHelper.LogMessage(ResourceStrings.GetString(62999), pageUrl);

                // This path is taken when the site has neither the wiki home page feature nor the
                // enterprise flag, when the file is outside a library, or when its ProgID matches
                // the resource value (ignoring case). Existing parts are removed first, and
                // AddWebPartsToPage fills both out parameters and supplies the result. The finally
                // block still runs, but with no checkout, manager or page context, so only the web
                // is disposed.
                var hasWikiHomePage = SharePointHelper.HasWikiHomePageFeature(w);
                if ((!hasWikiHomePage && !isEnterpriseWikiSite) || !file.InDocumentLibrary
                    || string.Compare(file.ProgID, ResourceStrings.GetString(52402), true) == 0)
                {
                    RemoveExistingWebParts(siteUrl, pageUrl);
                    LogHelper.LogMessage(ResourceStrings.GetString(52370), hasWikiHomePage, file.InDocumentLibrary, w.Url);
                    return AddWebPartsToPage(siteUrl, pageUrl, webParts, out newWebParts, out warning);
                }

                // Guid.Empty means the folder is not inside a document library, so no checkout
                // requirement is read.
                if (file.ParentFolder != null && file.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                {
                    var library = w.Lists[file.ParentFolder.ContainingDocumentLibrary];
                    var xml = new XmlDocument();
                    // A null resolver keeps the properties XML from resolving any external
                    // resources while loading.
                    xml.XmlResolver = null;
                    xml.LoadXml(library.PropertiesXml);

                    XmlAttribute requiredCheckoutAttribute = null;
                    if (xml.DocumentElement != null)
                        requiredCheckoutAttribute = xml.DocumentElement.Attributes[ResourceStrings.GetString(63477)];
                    if (requiredCheckoutAttribute != null)
                    {
                        bool requiredCheckOut;
                        // Only a value that parses as true triggers the checkout; a missing or
                        // unparsable attribute leaves the file as it is.
                        if (bool.TryParse(requiredCheckoutAttribute.Value, out requiredCheckOut))
                        {
                            if (requiredCheckOut)
                            {
                                LogHelper.LogMessage(ResourceStrings.GetString(63429), pageUrl);
                                //if the document library demands checkout - check out file explicetly
                                isFileCheckedOut = CheckOutFile(siteUrl, pageUrl,
                                                               ResourceStrings.GetString(29435),
                                                               String.Empty);
                                // The file is fetched again after checkout so later writes and the
                                // final check-in test see its current state.
                                file = w.GetFile(pageUrl);
                            }
                        }
                    }
                }

                // Defaults used when the item has no moderation information: status Approved and
                // no comment. These are the values restored at the end.
                var isOffline = false;
                DateTime? creationDate = null;
                SPUser createUser = null;
                var newModerationStatus = SPModerationStatusType.Approved;
                string newModerationComment = null;

                if (listItem != null)
                {
                    if (listItem.ModerationInformation != null)
                    {
                        // Creation date and author are captured here so SetItemModeration can
                        // reapply them when moderation is restored.
                        creationDate = (DateTime)listItem[ResourceStrings.GetString(25745)];
                        createUser = SharePointHelper.GetUserFromIdString(w, listItem[ResourceStrings.GetString(25766)]);
                        newModerationStatus = listItem.ModerationInformation.Status;
                        newModerationComment = listItem.ModerationInformation.Comment;
                        LogHelper.LogMessage(ResourceStrings.GetString(11823), newModerationStatus);
                    }
                }

                // Pending items are taken offline before editing. If that fails, the error is only
                // logged, isOffline stays false and processing continues.
                if (listItem != null && SharePointHelper.IsPendingModeration(listItem))
                {
                    try
                    {
                        LogHelper.LogMessage(ResourceStrings.GetString(63409));
                        listItem.File.TakeOffline();
                        listItem = listItem.File.Item;
                        isOffline = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage(ResourceStrings.GetString(52228), ex);
                        isOffline = false;
                    }
                }

                // The status column's text is compared with the numeric value of Approved. When it
                // matches on a moderated list, the column is set to 3 with SystemUpdate, and
                // isOffline forces the restore at the end. The list is non-null here because it is
                // always assigned together with the item.
                if (listItem != null && string.Compare(listItem[ResourceStrings.GetString(31270)].ToString(), ((int)SPModerationStatusType.Approved).ToString(), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (list.EnableModeration)
                    {
                        listItem[ResourceStrings.GetString(31270)] = 3;
                        listItem.SystemUpdate();
                        isOffline = true;
                    }
                }

                // The manager works in Shared scope; both it and its Web are disposed in the
                // finally block.
                manager = w.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);
                pageContext = new PageContext(file, w);
                // A page without zones only produces a warning; parts are still processed and
                // ResolveZoneId decides their zones.
                if (pageContext.Zones == null || pageContext.Zones.Count == 0)
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(51398), pageUrl);
                    warning = ResourceStrings.GetString(51350);
                }

                var fixer = new WebPartFixer(pageContext);

                // webPartFixerStatus maps each deserialized part to whether its fixer needs an
                // HttpContext, committedWebParts maps source part to deserialized part, and
                // tzWebParts is the reverse map used by the text layout generator.
                var webPartFixerStatus = new Dictionary<WebPart, bool>();
                committedWebParts =
                    new Dictionary<TzSPWebPart, WebPart>();

                var tzWebParts =
                    new Dictionary<WebPart, TzSPWebPart>();

                // Parts are handled in the order Sort returns. Each one is added to newWebParts
                // before its try, so failures still reach the caller.
                var sortedWebParts = webParts.Sort();
                for (var index = 0; index < sortedWebParts.Count; index++)
                {
                    var webPart = sortedWebParts[index];
                    newWebParts.Add(webPart);
                    try
                    {
                        LogHelper.LogMessage(ResourceStrings.GetString(52653), webPart.Title, webPart.Type, webPart.Assembly, pageUrl);

                        bool zoneIdChanged;
                        webPart.ZoneId = WebPartUtils.ResolveZoneId(pageContext, webPart, out zoneIdChanged);

                        if (zoneIdChanged)
                        {
                            LogHelper.LogMessage(ResourceStrings.GetString(51701), webPart.Title, webPart.ZoneId, webPart.SourceZoneId);
                        }
                        else
                        {
                            LogHelper.LogMessage(ResourceStrings.GetString(51639), webPart.Title, webPart.SourceZoneId);
                        }

                        WebPart wp;
                        //Deserialize WebPart
                        try
                        {
                            wp = WebPartUtils.LoadWebPartFromMapping(pageContext, webPart);
                        }
                        catch (Exception de)
                        {
                            var error = string.Format(ResourceStrings.GetString(51461), webPart.Title, webPart.Type, webPart.Assembly, pageUrl);
                            LogHelper.LogMessage(error, de);
                            webPart.Committed = false;
                            webPart.CommitError = error + de.Message;
                            continue; // continue processing other web parts.  
                        }

                        // Run any custom manipulations
                        try
                        {
                            wp = fixer.FixWebPart(pageContext, webPart, wp);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogMessage(ResourceStrings.GetString(51901), webPart.Title, ex);
                        }

                        // Adding a source part that is already present throws, and the per-part
                        // catch below only logs it.
                        committedWebParts.Add(webPart, wp);

                        var runAfterCommit = false;
                        if (webPart.Mapping != null)
                        {
                            runAfterCommit = FixerRequiresHttpContext(webPart.Mapping.Fixer);
                        }

                        webPartFixerStatus.Add(wp, runAfterCommit);

                        tzWebParts.Add(wp, webPart);
                        LogHelper.LogMessage(ResourceStrings.GetString(52596), webPart.Title, webPart.Type, webPart.Assembly, pageUrl);
                        // At this point Committed means deserialized and queued. In the
                        // layout-property branch it is reset to false if adding to the page fails.
                        webPart.Committed = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage(ResourceStrings.GetString(52487), webPart.Title, pageUrl, ex);
                    }
                }

                // The branch is chosen by whether the file has either of two properties. In that
                // branch each part is added through the manager and the layout property is
                // rewritten; otherwise a text layout is generated into the content field.
                if (file.Properties.ContainsKey(ResourceStrings.GetString(52109)) ||
                    file.Properties.ContainsKey(ResourceStrings.GetString(52123)))
                {
                    // post process page content
                    var newLayouts = new Dictionary<string, string>();
                    foreach (var webPart in newWebParts)
                    {
                        WebPart newWp;
                        if (committedWebParts.TryGetValue(webPart, out newWp))
                        {
                            try
                            {
                                var runAfterCommit = false;
                                var runWebPartAtEndOfMigration = false;
                                if (webPart.Mapping != null)
                                {
                                    runAfterCommit = FixerRequiresHttpContext(webPart.Mapping.Fixer);
                                    runWebPartAtEndOfMigration = FixerRequiresBrowserInformation(webPart.Mapping.Fixer);
                                }

                                // An HttpContext is prepared only for fixers that need it, and the
                                // inner finally clears it even when AddWebPart or SaveChanges
                                // throws.
                                if (runAfterCommit)
                                {
                                    SharePointHelper.InitializeHttpContextForWeb(w, runWebPartAtEndOfMigration);
                                }
                                try
                                {
                                    manager.AddWebPart(newWp, webPart.ZoneId, newWp.ZoneIndex);
                                    manager.SaveChanges(newWp);
                                }
                                finally
                                {
                                    if (runAfterCommit)
                                    {
                                        SharePointHelper.ClearHttpContext();
                                    }
                                }
                                // Only parts that were added successfully are mapped from their
                                // source UniqueId to the UniqueID the manager assigned, so
                                // ModifyContent sees just those.
                                newLayouts.Add(webPart.UniqueId, newWp.UniqueID);
                            }
                            catch (Exception ex)
                            {
                                var error = String.Format(ResourceStrings.GetString(52218), webPart.Title, webPart.Type, webPart.Assembly, pageUrl);

                                // unwrap exceptions wrapped by a reflection invocation
                                var typedEx = ex;
                                // Only one level of wrapping is removed, and only for logging;
                                // CommitError still uses the outer exception's message.
                                if (typedEx is TargetInvocationException)
                                {
                                    typedEx = typedEx.InnerException;
                                }

                                LogHelper.LogMessage(error, typedEx);

                                webPart.Committed = false;
                                webPart.CommitError = error + ex.Message;
                            }
                        }
                    }

                    // Generate the text content.

                    string currentLayout;
                    var contentBuilder = new WebPartContentBuilder();
                    // The current layout value, or null when the field is empty, is rewritten
                    // through ModifyContent with the id map and saved through SystemUpdateItem.
                    var file1 = file.Item[ResourceStrings.GetString(52109)] != null ? file.Item[ResourceStrings.GetString(52109)].ToString() : null;
                    currentLayout = file1;
                    file.Item[ResourceStrings.GetString(52109)] = contentBuilder.ModifyContent(currentLayout, newLayouts);
                    SharePointHelper.SystemUpdateItem(file.Item);
                    //end modify file properties
                    if (ConfiguredLimit > 0)
                        Thread.Sleep(ConfiguredLimit);
                }
                else
                {
                    // The generator receives the fixer-status map and is disposed by the using
                    // block.
                    using (var builder = new TextLayoutGenerator(webPartFixerStatus))
                    //get parsed web part page content and add web parts
                    {
                        // Null is passed when replaceExistingPageContent is true or the content
                        // field is empty; otherwise the field's current text is given to the
                        // generator.
                        string existingContent = replaceExistingPageContent || file.Item[ResourceStrings.GetString(25394)] == null ? null : file.Item[ResourceStrings.GetString(25394)].ToString();
                        var layout = builder.GetTextLayout(manager, tzWebParts, pageUrl, existingContent);
                        // The runtime type name of the returned layout selects two flags and a
                        // third argument of 1, 2 or 3 for GenerateLayoutContent. For example, a
                        // name equal to resource 52868 gives (true, true, 2). Unmatched names fall
                        // back to (false, false, 1), the same as the first case.
                        var type = layout.GetType().Name;
                        StringBuilder content;
                        if (type == ResourceStrings.GetString(52935))
                        {
                            content = builder.GenerateLayoutContent(false, false, 1);
                        }
                        else
                        {
                            if (type == ResourceStrings.GetString(52937) || type == ResourceStrings.GetString(52947))
                            {
                                content = builder.GenerateLayoutContent(false, false, 2);
                            }
                            else
                            {
                                if (type == ResourceStrings.GetString(52904))
                                {
                                    content = builder.GenerateLayoutContent(true, false, 2);
                                }
                                else
                                {
                                    if (type == ResourceStrings.GetString(52868))
                                    {
                                        content = builder.GenerateLayoutContent(true, true, 2);
                                    }
                                    else
                                    {
                                        if (type == ResourceStrings.GetString(52888))
                                        {
                                            content = builder.GenerateLayoutContent(false, false, 3);
                                        }
                                        else
                                        {
                                            if (type == ResourceStrings.GetString(52844))
                                            {
                                                content = builder.GenerateLayoutContent(true, false, 3);
                                            }
                                            else
                                            {
                                                if (type == ResourceStrings.GetString(52858))
                                                {
                                                    content = builder.GenerateLayoutContent(true, true, 3);
                                                }
                                                else
                                                {
                                                    content = builder.GenerateLayoutContent(false, false, 1);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The generated content replaces the content field and is saved without
                        // creating a user-visible edit.
                        file.Item[ResourceStrings.GetString(25394)] = content.ToString();
                        SharePointHelper.SystemUpdateItem(file.Item);
                        if (ConfiguredLimit > 0)
                        {
                            Thread.Sleep(ConfiguredLimit);
                        }
                    }
                }

                // Fixes run after the page content has been written in either branch, using the
                // map of deserialized parts.
                ApplyWebPartFixes(newWebParts, pageContext, file, committedWebParts);

                if (listItem != null)
                {
                    // Moderation is restored when the item was taken offline or set to 3, when a
                    // moderated list's status or comment (compared ignoring case) differs from the
                    // captured values, or when an unmoderated list with minor versions had a
                    // captured status other than Draft. For example, on an unmoderated list with
                    // minor versions and the default Approved status, SetItemModeration is called
                    // with approve set to true.
                    if (isOffline
                        || (list.EnableModeration
                            && (listItem.ModerationInformation.Status != newModerationStatus
                                || string.Compare(newModerationComment, listItem.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) != 0))
                        || (!list.EnableModeration && list.EnableMinorVersions && newModerationStatus != SPModerationStatusType.Draft))
                    {
                        try
                        {
                            // The item is reloaded by ID through an elevated call, and the file is
                            // reloaded afterwards so the check-in below sees its latest state. A
                            // failure here is only logged.
                            listItem = SharePointHelper.GetListItemElevated(list, listItem.ID);
                            SetItemModeration(listItem, newModerationStatus == SPModerationStatusType.Approved, (TSPModerationStatusType)newModerationStatus, newModerationComment, creationDate, createUser);
                            file = w.GetFile(pageUrl);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogMessage(ResourceStrings.GetString(52080), ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both branches wrap the error in a FaultException<ExceptionDetail>; the
                // missing-file code only changes the logged message.
                if (ex is TalnelioException && ((TalnelioException)ex).ErrorInfo.ErrorCode == 19851016)
                {
                    LogHelper.LogMessage(ResourceStrings.GetString(52831), pageUrl, ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
                }
                LogHelper.LogMessage(ResourceStrings.GetString(52008), pageUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
            }
            finally
            {
                // Check in if the page was checked out
                if (file != null && isFileCheckedOut)
                {
                    // Check-in happens only when this method did the checkout and the file is
                    // still checked out. It reuses the file's existing check-in comment as a major
                    // version.
                    if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.LogMessage(ResourceStrings.GetString(51989), pageUrl);
                        file.CheckIn(file.CheckInComment, SPCheckinType.MajorCheckIn);
                    }
                }
                // Disposal runs in order: page context, the manager's web, the manager, the map is
                // cleared, and the opened web last.
                if (pageContext != null) pageContext.Dispose();
                if (manager != null)
                {
                    manager.Web.Dispose();
                    manager.Dispose();
                }

                if (committedWebParts != null) committedWebParts.Clear();
                if (w != null) w.Dispose();
            }

            // True is returned whenever no exception escapes. Per-part failures are reported
            // through Committed and CommitError, and a page without zones through warning.
            return true;
        }
    }
    #endregion
}
