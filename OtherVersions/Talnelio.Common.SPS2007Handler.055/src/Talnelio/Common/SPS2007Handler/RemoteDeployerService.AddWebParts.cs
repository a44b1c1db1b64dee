/*
 * Adds a batch of web part descriptions to an existing SharePoint page through a WCF operation and
 * reports, part by part, whether each was saved. AddWebPartsToPage opens the web and file and
 * checks the page out when its library's properties ask for it. It captures the item's moderation
 * state and may take the file offline, then creates, fixes and adds each part through a
 * PageContext, a WebPartFixer and the shared-scope web part manager. Source part ids are mapped to
 * the new control ids so the page's stored content can be rewritten afterwards. The captured
 * moderation state is then reapplied, and the finally block checks the page back in and disposes
 * the manager, the page context and the web.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Threading;
    using System.Web;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Publishing;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler.WebParts;
    using Talnelio.SourceXmlGenerators;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns true whenever the page-level work finishes. A failure on one part doesn't throw;
        /// it sets Committed false and CommitError on that part instead, and newWebParts holds
        /// every input part in sorted order, failed ones included. Any other exception is logged
        /// and rethrown as a fault. Impersonation is allowed, so the call may run under the
        /// caller's identity when the client permits it.
        /// </summary>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, out TzSPWebPartCollection newWebParts, out string warning)
        {
            SPWeb spWeb = null;
            SPLimitedWebPartManager limitedWebPartManager = null;
            newWebParts = new TzSPWebPartCollection();
            warning = string.Empty;
            PageContext pageContext = null;
            SPFile file = null;
            // Set only from CheckOutFile's result, and the finally block checks the page in only
            // when this is true, so pages this call did not check out are not checked in here.
            bool isLocked = false;
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(35320), new object[] { pageUrl });
                spWeb = SharePointUtils.OpenWeb(siteUrl);
                file = spWeb.GetFile(pageUrl);
                SPListItem item = null;
                SPList parentList = null;
                // For files outside a document library, item and parentList stay null, and every
                // moderation step below is skipped; whenever item is set, parentList is set too.
                if (file.InDocumentLibrary)
                {
                    item = file.Item;
                    parentList = item.ParentList;
                }
                if (file.ParentFolder != null)
                {
                    if (file.ParentFolder.ContainingDocumentLibrary != Guid.Empty)
                    {
                        SPList containingDocumentLibrary = spWeb.Lists[file.ParentFolder.ContainingDocumentLibrary];
                        XmlDocument document = new XmlDocument();
                        // A null resolver keeps the parser from fetching external DTDs or entities
                        // while it loads the library's PropertiesXml.
                        document.XmlResolver = null;
                        document.LoadXml(containingDocumentLibrary.PropertiesXml);
                        XmlAttribute attribute = null;
                        if (document.DocumentElement != null)
                        {
                            attribute = document.DocumentElement.Attributes[StringResolver.GetString(35290)];
                        }
                        if (attribute != null)
                        {
                            bool result = false;
                            // Only an attribute that parses as boolean true triggers the
                            // check-out; a missing attribute or an unparsable value leaves the
                            // page as it is.
                            if (bool.TryParse(attribute.Value, out result))
                            {
                                if (result)
                                {
                                    LogHelper.WriteInfoLog(StringResolver.GetString(36394), new object[] { pageUrl });
                                    isLocked = this.CheckOutFile(siteUrl, pageUrl, StringResolver.GetString(1099), string.Empty);
                                }
                            }
                        }
                    }
                }
                // The moderation state is captured before any edit so it can be reapplied at the
                // end; statusType stays Approved when the item has no moderation information.
                bool wasInModeration = false;
                DateTime? editTime = null;
                SPUser editUser = null;
                string comment = null;
                SPModerationStatusType statusType = SPModerationStatusType.Approved;
                if (item != null)
                {
                    if (item.ModerationInformation != null)
                    {
                        editTime = (DateTime) item[StringResolver.GetString(15050)];
                        editUser = SharePointUtils.GetUserFromLookupValue(spWeb, item[StringResolver.GetString(15005)]);
                        statusType = item.ModerationInformation.Status;
                        comment = item.ModerationInformation.Comment;
                        LogHelper.WriteInfoLog(StringResolver.GetString(30271), new object[] { statusType });
                    }
                }
                if (item != null && SharePointUtils.NeedsModerationApproval(item))
                {
                    try
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(36454), new object[0]);
                        // Taking the file offline changes the item, so the item is read again from
                        // the file. If this throws, the error is only logged and wasInModeration
                        // stays false.
                        item.File.TakeOffline();
                        item = item.File.Item;
                        wasInModeration = true;
                    }
                    catch (Exception exception)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(36483), new object[] { exception });
                        wasInModeration = false;
                    }
                }
                // The field is compared to "0" as text, ignoring case. On a moderated list a match
                // sets it to 3 through SystemUpdate, which saves without touching the editor and
                // modified fields, and marks the state for reapplying.
                if (item != null && string.Compare(item[StringResolver.GetString(15656)].ToString(), 0.ToString(), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (parentList.EnableModeration)
                    {
                        item[StringResolver.GetString(15656)] = 3;
                        item.SystemUpdate();
                        wasInModeration = true;
                    }
                }
                // Shared scope adds the parts to the page for all users rather than to one user's
                // personal view.
                limitedWebPartManager = spWeb.GetLimitedWebPartManager(pageUrl, PersonalizationScope.Shared);
                pageContext = new PageContext(file, spWeb);
                // A page without zones is not treated as an error: the warning is returned and
                // each part is still tried.
                if ((pageContext.Zones == null) || (pageContext.Zones.Count == 0))
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(36649), new object[] { pageUrl });
                    warning = StringResolver.GetString(36729);
                }
                WebPartFixer fixer = new WebPartFixer(pageContext);
                Dictionary<string, string> idTranslates = new Dictionary<string, string>();
                // Each part is put into newWebParts before its attempt, so the output keeps Sort's
                // order whether or not the part is saved.
                IList<TzSPWebPart> list = webParts.Sort();
                for (int i = 0; i < list.Count; i++)
                {
                    TzSPWebPart part = list[i];
                    newWebParts.Add(part);
                    try
                    {
                        bool resetZone;
                        LogHelper.WriteInfoLog(StringResolver.GetString(36753), new object[] { part.Title, part.Type, part.Assembly, pageUrl });
                        // ResolveZoneName picks the zone on this page and sets resetZone when it
                        // differs from the source zone; only the log message depends on the flag.
                        part.ZoneId = WebPartUtilities.ResolveZoneName(pageContext, part, out resetZone);
                        if (resetZone)
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(36826), new object[] { part.Title, part.ZoneId, part.SourceZoneId });
                        }
                        else
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(35864), new object[] { part.Title, part.SourceZoneId });
                        }
                        System.Web.UI.WebControls.WebParts.WebPart webpart = null;
                        try
                        {
                            webpart = WebPartUtilities.CreateWebPartFromMapping(pageContext, part);
                        }
                        catch (Exception exception4)
                        {
                            string message = string.Format(StringResolver.GetString(36074), part.Title, part.Type, part.Assembly, pageUrl);
                            LogHelper.WriteInfoLog(message, new object[] { exception4 });
                            part.Committed = false;
                            part.CommitError = message + exception4.Message;
                            // A part that can't be created is skipped entirely: no fixer, no add
                            // and no id mapping.
                            continue;
                        }
                        try
                        {
                            // A failing fixer is only logged; the unfixed web part from the
                            // mapping is still added.
                            webpart = fixer.FixWebPart(pageContext, part, webpart);
                        }
                        catch (Exception exception2)
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(36194), new object[] { part.Title, exception2 });
                        }
                        // For a single-web-part zone, existing parts whose zone id matches the
                        // target are deleted first. Each enumerated part is disposed in the
                        // finally, which also runs on continue.
                        if (part.IsSingleWebPartZone)
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(36188), new object[] { part.ZoneId });
                            SPLimitedWebPartCollection existingWebParts = limitedWebPartManager.WebParts;
                            if (existingWebParts != null)
                            {
                                for (int j = 0; j < existingWebParts.Count; j++)
                                {
                                    System.Web.UI.WebControls.WebParts.WebPart webPart = existingWebParts[j];
                                    try
                                    {
                                        if (limitedWebPartManager.GetZoneID(webPart) == part.ZoneId)
                                        {
                                            limitedWebPartManager.DeleteWebPart(webPart);
                                        }
                                        continue;
                                    }
                                    finally
                                    {
                                        webPart.Dispose();
                                    }
                                }
                            }
                        }
                        bool doneOnFixingContext = false;
                        if (part.Mapping != null)
                        {
                            doneOnFixingContext = this.FixerRequiresHttpContext(part.Mapping.Fixer);
                            // The browser flag is only passed to SetHttpContext, so it matters
                            // only when the fixer also needs an HttpContext.
                            bool publishingPage = this.FixerRequiresBrowserInformation(part.Mapping.Fixer);
                            // Some fixers need an HttpContext, which is set up here and cleared
                            // after saving, also when AddWebPart or SaveChanges throws.
                            if (doneOnFixingContext)
                            {
                                SharePointUtils.SetHttpContext(spWeb, publishingPage);
                            }
                        }
                        try
                        {
                            // ZoneIndex goes through int.Parse, so a non-numeric index throws into
                            // the per-part catch.
                            limitedWebPartManager.AddWebPart(webpart, part.ZoneId, int.Parse(part.ZoneIndex));
                            limitedWebPartManager.SaveChanges(webpart);
                        }
                        finally
                        {
                            if (doneOnFixingContext)
                            {
                                SharePointUtils.ClearHttpContext();
                            }
                        }
                        // This map from source id to the new control's UniqueID drives the content
                        // rewrite after the loop. Dictionary.Add throws on a repeated source id,
                        // and the per-part catch then records that part as failed.
                        idTranslates.Add(part.UniqueId, webpart.UniqueID);
                        fixer.PostFixWebPart(part, webpart);
                        LogHelper.WriteInfoLog(StringResolver.GetString(36240), new object[] { part.Title, part.Type, part.Assembly, pageUrl });
                        part.Committed = true;
                    }
                    catch (Exception exception3)
                    {
                        string str3 = string.Format(StringResolver.GetString(37421), part.Title, part.Type, part.Assembly, pageUrl);
                        Exception exceptionToThrow = exception3;
                        // An exception thrown by code invoked via reflection is unwrapped one
                        // level so the log shows the inner cause; CommitError still uses the outer
                        // message.
                        if (exceptionToThrow is TargetInvocationException)
                        {
                            exceptionToThrow = exceptionToThrow.InnerException;
                        }
                        LogHelper.WriteInfoLog(str3, new object[] { exceptionToThrow });
                        part.Committed = false;
                        part.CommitError = str3 + exception3.Message;
                    }
                }
                // The rewrite runs when the file's properties hold either key, but it always reads
                // and writes the item field named by the first key. An empty field passes null to
                // ModifyContent together with the id map.
                if (file.Properties.ContainsKey(StringResolver.GetString(37490)) || file.Properties.ContainsKey(StringResolver.GetString(37452)))
                {
                    WebPartContentBuilder builder = new WebPartContentBuilder();
                    string fileContent = (file.Item[StringResolver.GetString(37490)] != null) ? file.Item[StringResolver.GetString(37490)].ToString() : null;
                    file.Item[StringResolver.GetString(37490)] = builder.ModifyContent(fileContent, idTranslates);
                    SharePointUtils.SystemUpdateItem(file.Item);
                    // The pause happens only when the class field sleepMilliseconds is positive.
                    if (sleepMilliseconds > 0)
                    {
                        Thread.Sleep(sleepMilliseconds);
                    }
                }
                if (item != null)
                {
                    // Moderation is reapplied when the item was changed above. Otherwise, on a
                    // moderated list it is reapplied only if the status or comment differs from
                    // the captured ones, with the comment compared ignoring case. On an
                    // unmoderated list it is reapplied only if minor versions are on and the
                    // captured status isn't Draft. For example, an item without moderation
                    // information keeps the default Approved, so there it is reapplied.
                    bool applyModeration = wasInModeration;
                    if (!wasInModeration)
                    {
                        if (parentList.EnableModeration)
                        {
                            applyModeration = (item.ModerationInformation.Status != statusType)
                                || (string.Compare(comment, item.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) != 0);
                        }
                        else
                        {
                            applyModeration = parentList.EnableMinorVersions && (statusType != SPModerationStatusType.Draft);
                        }
                    }
                    if (applyModeration)
                    {
                        try
                        {
                            // The item is reread with elevated rights, and the captured status,
                            // comment, edit time and editor are passed on. The file is fetched
                            // again so the finally block sees its current state, and any failure
                            // here is only logged.
                            item = SharePointUtils.GetItemElevated(parentList, item.ID);
                            this.ApplyModerationStatus(item, statusType == SPModerationStatusType.Approved, statusType, comment, editTime, editUser);
                            file = spWeb.GetFile(pageUrl);
                        }
                        catch (Exception exception)
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(37543), new object[] { exception });
                        }
                    }
                }
            }
            catch (Exception exception5)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(37535), new object[] { pageUrl, exception5 });
                // Page-level failures are logged with the page URL and sent to the WCF client as a
                // fault that carries the exception's details.
                throw new System.ServiceModel.FaultException<ExceptionDetail>(new ExceptionDetail(exception5));
            }
            finally
            {
                // When this call checked the page out, the file is fetched again so its check-out
                // status is current. The check-in then happens only if the page is still checked
                // out, as a major version with the file's existing comment.
                if ((file != null) && isLocked)
                    file = spWeb.GetFile(pageUrl);
                if ((file != null) && isLocked && (file.CheckOutStatus != SPFile.SPCheckOutStatus.None))
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(37626), new object[] { pageUrl });
                    file.CheckIn(file.CheckInComment, SPCheckinType.MajorCheckIn);
                }
                if (pageContext != null)
                {
                    pageContext.Dispose();
                }
                if (limitedWebPartManager != null)
                {
                    // The manager holds its own SPWeb, which is disposed here separately from
                    // spWeb.
                    limitedWebPartManager.Web.Dispose();
                    limitedWebPartManager.Dispose();
                }
                if (spWeb != null)
                {
                    spWeb.Dispose();
                }
            }
            return true;
        }
    }
}
