/*
 * Deploys a set of exported web parts onto a SharePoint wiki page over a WCF operation, or falls
 * back to the regular-page routine when the target is not treated as a wiki page. For an
 * enterprise wiki site the target is first redirected to the site's welcome page. If the library
 * requires it, the page is checked out. The moderation state is recorded, and an approved or draft
 * page is moved to draft while it is edited. Every input part is first created and fixed through
 * FixerRegistry and WebPartFixer, and only then added to the page. Two maps link each input part
 * to its created part in both directions. Depending on the file's properties, the parts are either
 * added through the limited web part manager with a rewritten content field, or laid out into the
 * Body field by TextLayoutGenerator; FixWebParts, moderation restore, check-in and disposal
 * follow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        #region AddWebPartsToWikiPage
        
        /// <summary>
        /// Per-part failures are recorded on the TzSPWebPart through Committed and CommitError
        /// rather than thrown. Whole-call failures reach the caller as
        /// FaultException&lt;ExceptionDetail&gt;. The non-wiki path returns AddWebPartsToPage's
        /// result, and the wiki path returns true once it completes.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out string warning)
        {
            bool ret = false;
            SPWeb spWeb = null;
            SPLimitedWebPartManager spWManager = null;

            // Both out parameters are assigned before the try so they are definitely set on every
            // return path; the fallback path overwrites them.
            newWebParts = new TzSPWebPartCollection();
            warning = string.Empty;

            WebParts.PageContext pageContext = null;
            SPFile spFile = null;
            // Declared outside the try so the finally block can clear it whichever path exits.
            System.Collections.Generic.Dictionary<TzSPWebPart, System.Web.UI.WebControls.WebParts.WebPart> tzToSPWebPart = null;
            // Set only from this call's own CheckOutFile result, so the finally block checks in
            // only a checkout this call made.
            bool fileCheckedOut = false;

            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                spFile = spWeb.GetFile(pageUrl);

                // The missing-page exception carries an error code that the catch block below
                // tests for, to log it separately; it still leaves as a FaultException.
                if (spFile.Exists == false)
                {
                    var ex = new TalnelioException("Page {0} does not exist on the site {1}.", pageUrl, siteUrl);
                    ex.ErrorInfo = new ErrorInfo(19851016);
                    throw ex;
                }

                SPListItem spItem = null;
                SPList list = null;
                // spItem and list stay null for files outside a document library; every later
                // moderation step is guarded by spItem != null.
                if (spFile.InDocumentLibrary)
                {
                     spItem = spFile.Item;
                     list = spItem.ParentList;
                }

                // On an enterprise wiki, any page other than the root folder's welcome page
                // (compared case-insensitively) is swapped for the welcome page. pageUrl becomes
                // the web URL plus "/" plus the welcome page, so every later call that takes
                // pageUrl works on that page.
                if (isEnterpriseWikiSite)
                {
                    if (String.Compare(spFile.Url, spWeb.RootFolder.WelcomePage, true) != 0)
                    {
                        pageUrl = spWeb.Url + "/" + spWeb.RootFolder.WelcomePage;
                        spFile = spWeb.GetFile(spWeb.RootFolder.WelcomePage);
                        spItem = spFile.InDocumentLibrary ? spFile.Item : null;
                        list = spItem != null ? spItem.ParentList : null;
                    }
                }

                LogHelper.LogInfo("Adding web parts to the page {0}.", pageUrl);

                bool mapWiki = SharePointUtils.HasWikiHomePage(spWeb);

                // This path is taken when the site has neither a wiki home page nor the enterprise
                // flag, when the file lies outside a document library, or when its ProgID matches
                // the custom page editor (case-insensitively). Existing parts are removed first.
                // The return still runs the finally block, which disposes the web; no checkout has
                // happened yet.
                if ((mapWiki == false && isEnterpriseWikiSite == false) || spFile.InDocumentLibrary == false || String.Compare(spFile.ProgID, SPS2007Constants.CustomPageEditorProgId, true) == 0)
                {
                    this.RemoveExistingWebParts(siteUrl, pageUrl);
                    LogHelper.LogInfo("Page is not a wiki page (wiki home page: {0}, in document library: {1}, site: {2}). Web parts are added as to a regular page.", mapWiki, spFile.InDocumentLibrary, spWeb.Url);
                    ret = this.AddWebPartsToPage(siteUrl, pageUrl, webParts, out newWebParts, out warning);
                    return ret;
                }

                // Reads RequireCheckout from the containing library's PropertiesXml; a missing or
                // unparsable attribute means no checkout. The file is fetched again after checkout
                // so later steps see the checked-out file.
                if (spFile.ParentFolder != null && spFile.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                {
                    var list2 = spWeb.Lists[spFile.ParentFolder.ContainingDocumentLibrary] as SPList;
                    var docLibraryPropertiesXml = new XmlDocument();
                    docLibraryPropertiesXml.LoadXml(list2.PropertiesXml);

                    XmlAttribute attribute = null;
                    if (docLibraryPropertiesXml.DocumentElement != null)
                    {
                        attribute = docLibraryPropertiesXml.DocumentElement.Attributes["RequireCheckout"];
                    }

                    if (attribute != null)
                    {
                        bool isCheckOutRequired;
                        if (Boolean.TryParse(attribute.Value, out isCheckOutRequired))
                        {
                            if (isCheckOutRequired == true)
                            {
                                LogHelper.LogInfo("Checkout check-out document {0}.", pageUrl);
                                fileCheckedOut = this.CheckOutFile(siteUrl, pageUrl, "Online", String.Empty);
                                spFile = spWeb.GetFile(pageUrl);
                            }
                        }
                    }
                }

                // Snapshot of the item's moderation status, comment, Modified date and Modified By
                // user, taken before any edit so the final block can restore them.
                bool wasTakenOffline = false;
                DateTime? moderationDate = null;
                SPUser moderator = null;
                SPModerationStatusType moderationStatus = SPModerationStatusType.Approved;
                string moderationComments = null;
                if (spItem != null && spItem.ModerationInformation != null)
                {
                    moderationDate = (DateTime)spItem[SPBuiltInFieldId.Modified];
                    moderator = SharePointUtils.ResolveUserFromValue(spWeb, spItem[SPBuiltInFieldId.Modified_x0020_By]);
                    moderationStatus = spItem.ModerationInformation.Status;
                    moderationComments = spItem.ModerationInformation.Comment;
                    LogHelper.LogInfo("Detected web part moderation status is {0}.", moderationStatus);
                }

                // A draft item is taken offline and re-read from its file. If TakeOffline throws,
                // the error is only logged and the page is treated as not taken offline.
                if (spItem != null && SharePointUtils.IsDraftItem(spItem))
                {
                    try
                    {
                        LogHelper.LogInfo("Take offline.");
                        spItem.File.TakeOffline();

                        spItem = spItem.File.Item;
                        wasTakenOffline = true;
                    }

                    catch (Exception t)
                    {
                        LogHelper.LogInfo("Publishing page has unpublished version already. Taking offline fails: {0}", t);
                        wasTakenOffline = false;
                    }
                }

                // The stored _ModerationStatus is compared as text with the integer value of
                // Approved. On a moderated list, the item is set to Draft through SystemUpdate,
                // and wasTakenOffline is set so the final restore runs.
                if (spItem != null)
                {
                    String ModStat = spItem["_ModerationStatus"].ToString();
                    if (String.Compare(ModStat, ((int)SPModerationStatusType.Approved).ToString(), true, CultureInfo.InvariantCulture) == 0)
                    {
                        if (list.EnableModeration)
                        {
                            spItem["_ModerationStatus"] = (int)SPModerationStatusType.Draft;
                            spItem.SystemUpdate();
                            wasTakenOffline = true;
                        }
                    }
                }

                // Shared scope means the added parts apply to all users, not to one user's
                // personalization. A page without zones only produces a warning and a log line,
                // and processing continues.
                spWManager = spWeb.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);
                pageContext = new WebParts.PageContext(spFile, spWeb);
                if (pageContext.Zones == null || pageContext.Zones.Count == 0)
                {
                    LogHelper.LogInfo("Page {0} has no zones. There might be no web part zones on the destination page or final page might have no web part zones on it.", pageUrl);
                    
                    warning = "This wiki page does not have an web editor zone. The export tool tried to that for the wiki page but it failed.";
                }

                var fixer = new WebParts.WebPartFixer(pageContext);

                // dependencyMap flags created parts whose mapped fixer requires an HttpContext and
                // is handed to TextLayoutGenerator. createdWebPartToTzSPWebPart is the reverse of
                // tzToSPWebPart and is used by the layout step.
                var dependencyMap = new System.Collections.Generic.Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool>();
                tzToSPWebPart = new System.Collections.Generic.Dictionary<TzSPWebPart, System.Web.UI.WebControls.WebParts.WebPart>();
                var createdWebPartToTzSPWebPart = new System.Collections.Generic.Dictionary<System.Web.UI.WebControls.WebParts.WebPart, TzSPWebPart>();
                
                // Each sorted part is appended to newWebParts before it is attempted, so parts
                // that fail still appear in the output with their CommitError.
                System.Collections.Generic.IList<TzSPWebPart> sortedWebparts = webParts.Sort();
                
                for (int i = 0; i < sortedWebparts.Count; ++i)
                {
                    var tzWebPart = sortedWebparts[i];
                    ((System.Collections.Generic.List<TzSPWebPart>)newWebParts).Add(tzWebPart);

                    try
                    {
                        LogHelper.LogInfo("Import web part {0} {1} {2} into page {3}", tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);

                        // Getting original zone ID
                        bool success;
                        // The returned zone ID replaces ZoneId whether or not the lookup
                        // succeeded. When success is false, the log names SourceZoneId as the
                        // default in use.
                        tzWebPart.ZoneId = FixerRegistry.GetTargetZoneId(pageContext, tzWebPart, out success);

                        if (success)
                        {
                            LogHelper.LogInfo("Found original zoneId for web part {0}: zoneid={1} is source zoneid={2}", tzWebPart.Title, tzWebPart.ZoneId, tzWebPart.SourceZoneId);
                        }
                        else
                        {
                            LogHelper.LogInfo("Couldn't detect original zoneId for web part {0} default zone {1} will be used.", tzWebPart.Title, tzWebPart.SourceZoneId);
                        }

                        System.Web.UI.WebControls.WebParts.WebPart spWebPart = null;

                        try
                        {
                            // If creation fails, CommitError is the formatted prefix plus the
                            // exception message, and continue skips the part. It is then absent
                            // from all three maps and is never added to the page.
                            spWebPart = FixerRegistry.CreateWebPart(pageContext, tzWebPart);
                        }
                        catch (Exception ex)
                        {
                            var commitError = String.Format("Failed to create web part {0} of type {1} (assembly: {2}) for page {3}: ",
                                tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);

                            LogHelper.LogInfo(commitError, ex);
                            tzWebPart.Committed = false;
                            tzWebPart.CommitError = commitError + ex.Message;
                            continue;
                        }

                        try
                        {

                            // Fixer errors are only logged. Because the assignment does not happen
                            // when FixWebPart throws, the unfixed created part is used from here
                            // on.
                            spWebPart = fixer.FixWebPart(pageContext, tzWebPart, spWebPart);
                        }
                        catch (Exception ex_fixes)
                        {
                            LogHelper.LogInfo("Failed to fix web part {0} : {1}", tzWebPart.Title, ex_fixes);
                        }

                        // Dictionary.Add throws on a repeated key. That lands in the outer catch,
                        // which only logs, so the part is left out of the remaining maps.
                        tzToSPWebPart.Add(tzWebPart, spWebPart);

                        var hasToBeAddedBeforeFix = false;
                        if(tzWebPart.Mapping != null)
                        {
                            hasToBeAddedBeforeFix = this.RequiresHttpContext(tzWebPart.Mapping.Fixer);
                        }
                        dependencyMap.Add(spWebPart, hasToBeAddedBeforeFix);

                        createdWebPartToTzSPWebPart.Add(spWebPart, tzWebPart);

                        LogHelper.LogInfo("Web part {0} {1} {2} successfully added to page {3}.", tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);
                        // Committed here means only that the part was created; the add phase below
                        // can set it back to false.
                        tzWebPart.Committed = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("Error occurred during the import of the web part {0} to the page {1}. {2}", tzWebPart.Title, pageUrl, ex);
                    }
                }

                // Adding the web parts
                if (spFile.Properties.ContainsKey(TzPropertySchema.WebPartSettingList.ContentFieldName)
                    ||   spFile.Properties.ContainsKey(TzPropertySchema.WebPartSettingList.HasNonPictureWebPartFieldName))
                {
                    // Taken when the file carries either the content field or the non-picture
                    // field property. Each created part is added and saved individually, its
                    // source UniqueId is mapped to the new UniqueID, and the content XML is
                    // rewritten with that mapping.
                    var uniqueIdMapping = new System.Collections.Generic.Dictionary<string, string>();
                    foreach (TzSPWebPart tzWebPart in newWebParts)
                    {
                        System.Web.UI.WebControls.WebParts.WebPart spWebPart;
                        if (tzToSPWebPart.TryGetValue(tzWebPart, out spWebPart))
                        {
                            try
                            {
                                // An HttpContext, with browser information if the fixer asks for
                                // it, exists only around AddWebPart and SaveChanges for that part.
                                // The finally block clears it so it never carries over to the next
                                // part.
                                bool requiresHttpContext = false;
                                bool requiresBrowserInformation = false;
                                if (tzWebPart.Mapping != null)
                                {
                                    requiresHttpContext = this.RequiresHttpContext(tzWebPart.Mapping.Fixer);
                                    requiresBrowserInformation = this.RequiresBrowserInformation(tzWebPart.Mapping.Fixer);
                                }
                                if (requiresHttpContext)
                                {
                                    SharePointUtils.EnsureHttpContextForWeb(spWeb, requiresBrowserInformation);
                                }

                                try
                                {
                                    // The zone index comes from the created part itself, as set
                                    // during creation or fixing.
                                    spWManager.AddWebPart(spWebPart, tzWebPart.ZoneId, spWebPart.ZoneIndex);
                                    spWManager.SaveChanges(spWebPart);
                                }
                                finally
                                {
                                    if (requiresHttpContext)
                                    {
                                        SharePointUtils.ClearHttpContext();
                                    }
                                }

                                // A repeated source UniqueId makes this Add throw after the part
                                // is already saved; that lands in the catch below and marks the
                                // part as not committed.
                                uniqueIdMapping.Add(tzWebPart.UniqueId , spWebPart.UniqueID);
                            }
                            catch (Exception ex)
                            {
                                var commitError = String.Format("Failed to add web part {0} of type {1} (assembly: {2}) for page {3}: ",
                                                tzWebPart.Title, tzWebPart.Type, tzWebPart.Assembly, pageUrl);
                                var spWPProblemFixError = ex;

                                // A TargetInvocationException is unwrapped one level for the log
                                // only; CommitError still uses the outer exception's message.
                                if (spWPProblemFixError is System.Reflection.TargetInvocationException)
                                {
                                    spWPProblemFixError = spWPProblemFixError.InnerException;
                                }
                                LogHelper.LogInfo(commitError, spWPProblemFixError);
                                tzWebPart.Committed = false;
                                tzWebPart.CommitError = commitError + ex.Message;
                            }
                        }
                    }

                    // update web part markup xml
                    var builder = new Talnelio.Common.SPS2007Handler.WebParts.WebPartContentBuilder();
                    // A missing content value is passed to ModifyContent as null rather than as an
                    // empty string.
                    string contentXml =  spFile.Item[TzPropertySchema.WebPartSettingList.ContentFieldName] != null ? spFile.Item[TzPropertySchema.WebPartSettingList.ContentFieldName].ToString() : null;
                    spFile.Item[TzPropertySchema.WebPartSettingList.ContentFieldName] = builder.ModifyContent(contentXml, uniqueIdMapping);

                    SharePointUtils.SaveItem(spFile.Item);

                    // When maxDeployments is positive, the thread pauses for that many
                    // milliseconds after the save.
                    if (this.maxDeployments > 0) Thread.Sleep(this.maxDeployments);
                }
                else
                {
                    // update layout:
                    var layoutGenerator = new WebParts.TextLayoutGenerator(dependencyMap);

                    try
                    {
                        // The current Body is passed in to be kept unless
                        // replaceExistingPageContent is true, in which case null is passed.
                        var layout = layoutGenerator.GetTextLayout(spWManager, createdWebPartToTzSPWebPart, pageUrl, replaceExistingPageContent ? null : Convert.ToString(spFile.Item[SPBuiltInFieldId.Body]));
                        System.Text.StringBuilder builder = new System.Text.StringBuilder();
                        // The runtime type name of the layout chooses the arguments. For example,
                        // TwoColumnsHeader gives (true, false, 2) and ThreeColumnsHeaderAndFooter
                        // gives (true, true, 3). One-column and any unrecognised layout fall back
                        // to (false, false, 1).
                        if (layout.GetType().Name == SPS2007Constants.OneColumnPageLayoutClassName)
                        {
                            builder = layoutGenerator.GenerateLayoutContent(false, false, 1);
                        }
                        else if(layout.GetType().Name == SPS2007Constants.TwoColumnsPageLayoutClassName
                            || layout.GetType().Name == SPS2007Constants.TwoColumnsVariantPageLayoutClassName)
                        {
                            builder = layoutGenerator.GenerateLayoutContent(false, false, 2);
                        }
                        else if(layout.GetType().Name == SPS2007Constants.TwoColumnsHeaderPageLayoutClassName)
                        {
                            builder = layoutGenerator.GenerateLayoutContent(true, false, 2);
                        }
                        else if(layout.GetType().Name == SPS2007Constants.TwoColumnsHeaderFooterPageLayoutClassName)
                        {
                            builder = layoutGenerator.GenerateLayoutContent(true, true, 2);
                        }
                        else if(layout.GetType().Name == SPS2007Constants.ThreeColumnPageLayoutClassName)
                        {
                            builder = layoutGenerator.GenerateLayoutContent(false, false, 3);
                        }
                        else if(layout.GetType().Name == SPS2007Constants.ThreeColumnsHeaderPageLayoutClassName)
                        {
                            builder = layoutGenerator.GenerateLayoutContent(true, false, 3);
                        }
                        else if(layout.GetType().Name == SPS2007Constants.ThreeColumnsHeaderAndFooterPageLayoutClassName)
                        {
                            builder = layoutGenerator.GenerateLayoutContent(true, true, 3);
                        }
                        else
                        {
                            builder = layoutGenerator.GenerateLayoutContent(false, false, 1);
                        }
                            
                        spFile.Item[SPBuiltInFieldId.Body] = builder.ToString();
                        SharePointUtils.SaveItem(spFile.Item);

                        if (maxDeployments > 0)
                        {
                            System.Threading.Thread.Sleep(maxDeployments);
                        }
                    }
                    finally
                    {
                        // The generator is disposed even when layout or save throws; the exception
                        // still propagates to the outer catch.
                        if (layoutGenerator != null)
                        {
                            layoutGenerator.Dispose();
                        }
                    }
                }

                // Runs after the parts are on the page and the content is saved. It receives the
                // same input-to-created map built above.
                this.FixWebParts(newWebParts, pageContext, spFile, tzToSPWebPart);

                if (spItem != null)
                {
                    // Restore runs if the page was taken offline or set to draft. It also runs on
                    // a moderated list whose status or comment changed; the comparison ignores
                    // case and treats a null current comment as empty. A null original comment
                    // against an empty current one still counts as changed, because null compares
                    // lower than empty. Finally, it runs when moderation is off, minor versions
                    // are on, and the original status was not Draft.
                    if (wasTakenOffline ||
                        (list.EnableModeration &&
                            (moderationStatus != spItem.ModerationInformation.Status ||
                             String.Compare(moderationComments, spItem.ModerationInformation.Comment ?? String.Empty, true, CultureInfo.InvariantCulture) != 0)) ||
                        (list.EnableModeration == false && list.EnableMinorVersions == true && moderationStatus != SPModerationStatusType.Draft))
                    {
                        try
                        {
                            // The item is reloaded elevated by ID. The approve flag passed to
                            // UpdateItemWithModeration is true only when the original status was
                            // Approved, and a failed restore is only logged.
                            spItem = SharePointUtils.GetItemElevated(list, spItem.ID);
                            this.UpdateItemWithModeration(spItem, moderationStatus == SPModerationStatusType.Approved, moderationStatus, moderationComments, moderationDate, moderator);
                            spFile = spWeb.GetFile(pageUrl);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogInfo("Failed to restore modification info: {0}", ex);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Every exception leaves as FaultException<ExceptionDetail> so the WCF client
                // receives its details. Only the missing-page code gets a distinct log message;
                // all other branches log the same one.
                if (ex is TalnelioException)
                {
                    if (((TalnelioException)ex).ErrorInfo.ErrorCode == 19851016)
                    {
                        LogHelper.LogInfo("AddWebPartsToWikiPage: The page {0} does not exist, aborting the expor.", pageUrl, ex);

                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
                    }
                    else
                    {
                        LogHelper.LogInfo("Adding web parts to wiki page {0} failed. Unexpected error occurred", pageUrl, ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
                    }
                }
                else
                {
                    LogHelper.LogInfo("Adding web parts to wiki page {0} failed. Unexpected error occurred", pageUrl, ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
                }
            }
            finally
            {
                // Checks in only when this call checked the file out and it is still checked out.
                // The check-in is major and reuses the file's existing CheckInComment; on the
                // regular-page path fileCheckedOut is false, so nothing is checked in.
                if (spFile != null && fileCheckedOut && spFile.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                {
                    LogHelper.LogInfo("Check-in document {0}", pageUrl);
                    // File was checked out, should be checked in
                    spFile.CheckIn(spFile.CheckInComment, SPCheckinType.MajorCheckIn);
                }
                if (pageContext != null)
                {
                    pageContext.Dispose();
                }
                
                // The manager's own Web is disposed before the manager itself, separately from
                // spWeb below.
                if (spWManager != null)
                {
                    spWManager.Web.Dispose();
                    spWManager.Dispose();
                }
                if (tzToSPWebPart != null)
                {
                    tzToSPWebPart.Clear();
                }
                if (spWeb != null)
                {
                    spWeb.Dispose();
                }
            }
            // Reached only after the wiki path completes without a fault; the regular-page path
            // returned earlier.
            return true;
        }
        #endregion
    }
}
