using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint;
using System.Collections;
using System.DirectoryServices;
using System.Xml;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.WebParts;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Navigation;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Security;
using System.Web.UI;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.Office.DocumentManagement.DocumentSets;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Encapsulates a remote deployment service.
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Adds/updates a web parts to/in an existing wiki page
        /// </summary>
        /// <param name="siteUrl">absolute URL of the wiki page site</param>
        /// <param name="pageUrl">absolute URL of the wiki page</param>
        /// <param name="webParts">a collection of web parts to add/update</param>
        /// <param name="isEnterpriseWikiSite">true if the wiki page site is an enterprise wiki site</param>
        /// <param name="replaceExistingPageContent">true if the existing content of the <paramref name="pageUrl"/> should be replaced</param>
        /// <param name="newWebParts">(out) web parts that were added/updated</param>
        /// <param name="warning">(out) a warning message or null</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, bool replaceExistingPageContent,
            out TzSPWebPartCollection newWebParts, out string warning)
        {
            SPWeb web = null;
            newWebParts = new TzSPWebPartCollection();
            warning = string.Empty;
            SPLimitedWebPartManager manager = null;
            PageContext pageContext = null;
            SPFile file = null;
            Dictionary<TzSPWebPart, System.Web.UI.WebControls.WebParts.WebPart> newParts = null;
            bool checkedOut = false;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                file = web.GetFile(pageUrl);
                if (!file.Exists)
                {
                    TalnelioException ex = new TalnelioException("The document {0} doesn't exist in the target site {1}", pageUrl, siteUrl);
                    // This error code lets the outer catch tell a missing page apart from other
                    // failures.
                    ex.ErrorInfo = new ErrorInfo(19851016);
                    throw ex;
                }
                SPListItem item = null;
                SPList list = null;
                if (file.InDocumentLibrary)
                {
                    item = file.Item;
                    list = item.ParentList;
                }

                if (isEnterpriseWikiSite)
                {
                    //Workaround for enterprise wiki:- update welcome page URL and file instance
                    if (string.Compare(file.Url, web.RootFolder.WelcomePage, true) != 0)
                    {
                        pageUrl = web.Url + "/" + web.RootFolder.WelcomePage;
                        file = web.GetFile(web.RootFolder.WelcomePage);
                        item = file.InDocumentLibrary ? file.Item : null;
                        list = item != null ? item.ParentList : null;
                    }
                }
                LogHelper.WriteInfoLog("Processing the document {0}...", pageUrl);
                bool hasWikiHomeFeature = SharePointUtils.HasWikiHomeFeature(web);
                // Wiki processing needs the wiki home feature or an enterprise wiki site, and a
                // page in a document library that is not a web part page document. In every other
                // case the existing web parts are removed and the parts are added as on an
                // ordinary web part page.
                if (!(hasWikiHomeFeature || isEnterpriseWikiSite) || (!file.InDocumentLibrary || string.Compare(file.ProgID, "SharePoint.WebPartPage.Document", true) == 0))
                {
                    RemoveExistingWebParts(siteUrl, pageUrl);
                    LogHelper.WriteInfoLog("Wiki home feature: {0}, in document library: {1}, site {2}; adding the web parts as to a web part page", hasWikiHomeFeature, file.InDocumentLibrary, web.Url);
                    // The early return still runs the finally block. checkedOut is false here, so
                    // no check-in happens.
                    return AddWebPartsToPage(siteUrl, pageUrl, webParts, out newWebParts, out warning);
                }
                else
                {
                    // The page is checked out only when the containing library's PropertiesXml has
                    // EnableAttachments parsed as true. A missing or unparsable attribute means no
                    // checkout, so no check-in in the finally block.
                    if (file.ParentFolder != null && file.ParentFolder.ContainingDocumentLibrary != null && file.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                    {
                        SPList parentList = web.Lists[file.ParentFolder.ContainingDocumentLibrary];
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(parentList.PropertiesXml);
                        XmlAttribute attr = null;
                        if (doc.DocumentElement != null)
                        {
                            attr = doc.DocumentElement.Attributes["EnableAttachments"];
                        }
                        bool enableAttachments;
                        if (attr != null && bool.TryParse(attr.Value, out enableAttachments) && enableAttachments)
                        {
                            LogHelper.WriteInfoLog("Checking out document {0}...", pageUrl);
                            checkedOut = this.CheckOutFile(siteUrl, pageUrl, string.Empty, string.Empty);
                            file = web.GetFile(pageUrl);
                        }
                    }
                }

                // The modified date, author, moderation status and comment are captured before any
                // change so they can be restored at the end. If there is no moderation
                // information, the status defaults to Approved.
                bool takeOffline = false;
                DateTime? version = null;
                SPUser createdBy = null;
                SPModerationStatusType moderationStatus = SPModerationStatusType.Approved;
                string moderationComments = null;
                if (item != null && item.ModerationInformation != null)
                {
                    version = (DateTime)item["Modified"];
                    createdBy = SharePointUtils.GetUserFromLookupValue(web, item["Author"]);
                    moderationStatus = item.ModerationInformation.Status;
                    moderationComments = item.ModerationInformation.Comment;

                    LogHelper.WriteInfoLog("Item moderation status = {0}", moderationStatus);
                }

                // A failure to take the item offline is logged and ignored. The flag stays false,
                // and the later restore decision falls back to comparing states.
                if (item != null && SharePointUtils.NeedsModerationApproval(item))
                {
                    try
                    {
                        LogHelper.WriteInfoLog("Taking item offline");
                        item.File.TakeOffline();
                        //Getting the item after taking it offline. Using 'file.Item" instead of 'item' may cause issues.
                        item = item.File.Item;
                        takeOffline = true;
                    }
                    catch (Exception ex)
                    {
                        //if the file cannot be taken offline, proceed
                        LogHelper.WriteInfoLog("Could not take the item offline: {0}", ex);
                        takeOffline = false;
                    }
                }

                // MODERATION: Only update the file level' moderation status from "Approved" to "Draft" before making the changes:
                if (item != null && string.Compare(((SPListItem)item)[SPBuiltInFieldId._ModerationStatus].ToString(), ((int)SPModerationStatusType.Approved).ToString(), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (list.EnableModeration)
                    {
                        ((SPListItem)item)[SPBuiltInFieldId._ModerationStatus] = (int)SPModerationStatusType.Draft;
                        item.SystemUpdate();
                        takeOffline = true;
                    }
                }

                manager = web.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);
                pageContext = new PageContext(file, web);
                // Missing zones produce only a warning. Processing continues and zones are still
                // resolved per part.
                if (pageContext.Zones == null || pageContext.Zones.Count == 0)
                {
                    LogHelper.WriteInfoLog("Could not get the zones of the document {0}", pageUrl);
                    warning = "Failed getting the document zones";
                }

                WebPartFixer fixer = new WebPartFixer(pageContext);
                Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> customWebPartDic = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool>();
                newParts = new Dictionary<TzSPWebPart, System.Web.UI.WebControls.WebParts.WebPart>();
                Dictionary<System.Web.UI.WebControls.WebParts.WebPart, TzSPWebPart> reverseMap = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, TzSPWebPart>();
                // Every sorted part goes into newWebParts, including ones that fail later. Callers
                // read the outcome from each part's Committed and CommitError.
                IList<TzSPWebPart> parts = webParts.Sort();
                for (int i = 0; i < parts.Count; i++)
                {
                    var oldPart = parts[i];
                    newWebParts.Add(oldPart);
                    try
                    {
                        LogHelper.WriteInfoLog("Processing {0}:{1}:{2} web part...", oldPart.Title, oldPart.Type, oldPart.Assembly, pageUrl);
                        bool correct;
                        // ZoneId is overwritten with the resolved zone. When correct is false, a
                        // different zone than the source one was chosen.
                        oldPart.ZoneId = WebPartUtilities.ResolveZoneName(pageContext, oldPart, out correct);
                        if (!correct)
                        {
                            LogHelper.WriteInfoLog("Could not match the zone id {1} of the web part {0}, using another zone instead", oldPart.Title, oldPart.SourceZoneId);
                        }
                        else
                        {
                            LogHelper.WriteInfoLog("Using zone id {1} for the web part {0} (source zone id {2})", oldPart.Title, oldPart.ZoneId, oldPart.SourceZoneId);
                        }

                        System.Web.UI.WebControls.WebParts.WebPart converted;
                        
                        try
                        {
                            // If creation fails, the part is marked uncommitted and skipped. A
                            // failure in FixWebPart is only logged, and the unfixed part is still
                            // used.
                            converted = WebPartUtilities.CreateWebPartFromMapping(pageContext, oldPart);
                        }
                        catch (Exception ex)
                        {
                            var errorEx = string.Format("Could not commit the web part {0}:{1}:{2} to the document {3} :",
                                oldPart.Title, oldPart.Type, oldPart.Assembly, pageUrl);
                            oldPart.Committed = false;
                            LogHelper.WriteInfoLog(errorEx, ex);
                            oldPart.CommitError = errorEx + ex.Message;
                            continue;
                        }

                        try
                        {
                            converted = fixer.FixWebPart(pageContext, oldPart, converted);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteInfoLog("Problem in fixer.FixWebPart for web part {0}.", oldPart.Title, ex);
                            // Exception occured in FixWebPart, but not fatal to continue
                        }
                        newParts.Add(oldPart, converted);

                        bool customWebPart = false;
                        if (oldPart.Mapping != null)
                        {
                            // This flag goes to the text layout generator and decides whether an
                            // HttpContext is set when the part is added.
                            customWebPart = FixerRequiresHttpContext(oldPart.Mapping.Fixer);
                        }

                        customWebPartDic.Add(converted, customWebPart);
                        reverseMap.Add(converted, oldPart);

                        //web part imported successfully
                        LogHelper.WriteInfoLog("Web part {0}:{1}:{2} was processed successfully and will be added to the document {3} ...",
                            oldPart.Title, oldPart.Type, oldPart.Assembly, pageUrl);
                        oldPart.Committed = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog("Could not update the web part {0} in the document {1}: {2}",
                            oldPart.Title, pageUrl, ex);
                    }
                }

                if (file.Properties.ContainsKey("WikiField"))
                {
                    Dictionary<string, string> idMapping = new Dictionary<string, string>();
                    //we can't do this operation before the layout is updated since the page will render itself
                    foreach (var oldPart in newWebParts)
                    {
                        System.Web.UI.WebControls.WebParts.WebPart webPart;
                        if (!newParts.TryGetValue(oldPart, out webPart))
                        {
                            continue;
                        }
                        try
                        {
                            bool customWebPart = false;
                            bool safe = false;
                            if (oldPart.Mapping != null)
                            {
                                customWebPart = FixerRequiresHttpContext(oldPart.Mapping.Fixer);
                                safe = FixerRequiresBrowserInformation(oldPart.Mapping.Fixer);
                            }
                            if (customWebPart)
                            {
                                // An HttpContext is set only around the add and save for parts
                                // whose fixer requires one. FixerRequiresBrowserInformation
                                // decides the flag passed along.
                                SharePointUtils.SetHttpContext(web, safe);
                            }
                            try
                            {
                                manager.AddWebPart(webPart, oldPart.ZoneId, webPart.ZoneIndex);
                                manager.SaveChanges(webPart);
                            }
                            finally
                            {
                                if (customWebPart)
                                {
                                    SharePointUtils.ClearHttpContext();
                                }
                            }
                            // Only parts that were actually added enter the mapping from source
                            // UniqueId to new UniqueID. ModifyContent receives only these pairs.
                            idMapping.Add(oldPart.UniqueId, webPart.UniqueID);
                        }
                        catch (Exception ex)
                        {
                            var warningEx = string.Format("Could not commit the web part {0}:{1}:{2} to the document {3} :",
                                oldPart.Title, oldPart.Type, oldPart.Assembly, pageUrl);
                            Exception baseEx = ex;
                            if (baseEx is System.Reflection.TargetInvocationException)
                            {
                                baseEx = baseEx.InnerException;
                            }

                            LogHelper.WriteInfoLog(warningEx, baseEx);
                            oldPart.Committed = false;
                            oldPart.CommitError = warningEx + ex.Message;
                        }
                    }

                    WebPartContentBuilder builder = new WebPartContentBuilder();
                    // An empty wiki field is passed to ModifyContent as null.
                    var wikiContentValue = (file.Item[SPBuiltInFieldId.WikiField] != null) ? file.Item[SPBuiltInFieldId.WikiField].ToString() : null;
                    file.Item[SPBuiltInFieldId.WikiField] = builder.ModifyContent(wikiContentValue, idMapping);

                    SharePointUtils.SystemUpdateItem(file.Item);
                    if (js > 0) System.Threading.Thread.Sleep(js);
                }
                else
                {
                    var textLayoutGen = new TextLayoutGenerator(customWebPartDic);
                    System.Text.StringBuilder sb;
                    try
                    {
                        // The publishing branch adds no parts itself. Converted parts reach the
                        // page through the generator, using the manager and reverseMap. When
                        // replaceExistingPageContent is true, null is passed so existing content
                        // is not carried over.
                        var textLayout = textLayoutGen.GetTextLayout(manager, reverseMap, pageUrl, replaceExistingPageContent ? null : Convert.ToString(file.Item[SPBuiltInFieldId.PublishingPageContent]));
                        
                        // The layout is matched by type name. The "wider" variants clean up the
                        // table, and only the left-wider ones use alternate rows. Unknown layouts
                        // fall back to one column.
                        if (textLayout.GetType().Name == "OneColumnTextLayout")
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: false, altRows: false, colNum: 1);
                        }
                        else if (textLayout.GetType().Name == "TwoColumns" || textLayout.GetType().Name == "TwoColumnsTextLayout")
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: false, altRows: false, colNum: 2);
                        }
                        else if (textLayout.GetType().Name == "TwoColumnsRightWider")
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: true, altRows: false, colNum: 2);
                        }
                        else if (textLayout.GetType().Name == "TwoColumnsLeftWider")
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: true, altRows: true, colNum: 2);
                        }
                        else if (textLayout.GetType().Name == "ThreeColumns")
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: false, altRows: false, colNum: 3);
                        }
                        else if (textLayout.GetType().Name == "ThreeColumnsRightWider")
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: true, altRows: false, colNum: 3);
                        }
                        else if (textLayout.GetType().Name == "ThreeColumnsLeftWider")
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: true, altRows: true, colNum: 3);
                        }
                        else
                        {
                            sb = textLayoutGen.GenerateLayoutContent(cleanupTable: false, altRows: false, colNum: 1);

                        }
                        file.Item[SPBuiltInFieldId.PublishingPageContent] = sb.ToString();

                        SharePointUtils.SystemUpdateItem(file.Item);
                        if (js > 0) System.Threading.Thread.Sleep(js);
                    }
                    finally
                    {
                        // The generator is disposed even when generation or the item update
                        // throws.
                        if (textLayoutGen != null)
                        {
                            ((IDisposable)textLayoutGen).Dispose();
                        }
                    }
                }

                // Part properties are fixed only after the page content has been saved.
                this.FixWebPartProperties(newWebParts, pageContext, file, newParts);

                if (item != null)
                {
                    // The restore is forced when the item was taken offline or set to Draft.
                    // Otherwise, with moderation, it happens only if the status or the comment
                    // (case-insensitive) changed. Without moderation, it happens only when minor
                    // versions are on and the original status was not Draft.
                    bool restoreModeration = takeOffline;
                    if (!restoreModeration)
                    {
                        if (list.EnableModeration)
                        {
                            restoreModeration = item.ModerationInformation.Status != moderationStatus
                                || string.Compare(moderationComments, item.ModerationInformation.Comment != null ? item.ModerationInformation.Comment : string.Empty, true, CultureInfo.InvariantCulture) != 0;
                        }
                        else
                        {
                            restoreModeration = list.EnableMinorVersions && moderationStatus != SPModerationStatusType.Draft;
                        }
                    }
                    if (restoreModeration)
                    {
                        try
                        {
                            // The item is re-read elevated by ID before the moderation state is
                            // written back. The file is then fetched again so the check-in in
                            // finally works on the current instance.
                            item = SharePointUtils.GetItemElevated(list, item.ID);
                            // Approval is requested only when the original status was Approved.
                            // The original modified date and author are passed so they can be
                            // reapplied.
                            ApplyModerationStatus(item, moderationStatus == SPModerationStatusType.Approved, moderationStatus, moderationComments, version, createdBy);
                            file = web.GetFile(pageUrl);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteInfoLog("Couldn't update the moderation and status properties of the item : {0}", ex);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Both the missing-page case and other errors surface to the WCF client as
                // FaultException<ExceptionDetail>. Only the log text differs.
                if (ex is TalnelioException && ((TalnelioException)ex).ErrorInfo.ErrorCode == 19851016)
                {
                    LogHelper.WriteInfoLog("The document '{0}' doesn't exist in the site '{1}'", pageUrl, ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
                }
                else
                {
                    LogHelper.WriteInfoLog("Could not update the web parts of the document '{0}' : {1}", pageUrl, ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
                }
            }
            finally
            {
                // The page is checked in only if this call checked it out and it is still checked
                // out. It is checked in as a major version with its current comment.
                if (file != null && checkedOut)
                {
                    if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.WriteInfoLog("Checking in document {0}...", pageUrl);
                        file.CheckIn(file.CheckInComment, SPCheckinType.MajorCheckIn);
                    }
                }
                if (pageContext != null)
                {
                    pageContext.Dispose();
                }
                if (manager != null)
                {
                    // The manager's web is disposed separately from the manager itself.
                    manager.Web.Dispose();
                    manager.Dispose();
                }
                if (newParts != null)
                {
                    newParts.Clear();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }
            // True is returned even when individual parts failed. Per-part results are carried in
            // newWebParts.
            return true;
        }
    }
}
