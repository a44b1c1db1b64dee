/*
 * Copies metadata onto SharePoint list items and exposes a few related service operations.
 * SetListItemProperties does the main work. It first changes the item's publishing state as
 * needed: it takes drafts offline, moves level-zero items toward draft and checks in checked-out
 * files. It then applies the caller's properties through SharePointUtils.SetProperties. Next it
 * writes dates, author and editor in several save-and-reload passes, and last it restores the
 * moderation status it recorded at entry. UpdateItemProperties, GetLanguages and
 * CreateSiteCollection log each failure and return it to the WCF caller as a
 * FaultException<ExceptionDetail>.
 */
namespace Talnelio.Common.SPS2007Handler
{
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.Administration.Claims;
	using Microsoft.SharePoint.Publishing;
	using System;
	using System.Collections.Generic;
	using System.DirectoryServices;
	using System.Globalization;
	using System.Linq;
	using System.Security.AccessControl;
	using System.ServiceModel;
	using System.ServiceModel.Description;
	using System.IO;
	using System.Threading;
	using Talnelio.Common.Interfaces;
	using Talnelio.Common.Net3;
    using Talnelio.Common.ServiceClientManager;
	using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
	using Talnelio.Common.Threading;
	using Talnelio.Common.TimeDiagnostic;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using Talnelio.Common.Net3.Interop;
    using Talnelio.Common.Interop.WinApi;

    using Microsoft.Office.DocumentManagement.DocumentSets;
    using Microsoft.Office.DocumentManagement;
    using Microsoft.Office.InfoPath.Server.Administration;

    using IRedirectorProxy = Talnelio.Common.Interfaces.IRedirectorServiceProxy;

    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorProxy, IDisposable
    {
        /// <summary>
        /// Sets the list item properties.
        /// </summary>
        /// <param name="spItem">The sp item.</param>
        /// <param name="createdDate">The created date.</param>
        /// <param name="lastModified">The last modified.</param>
        /// <param name="authorUserLoginName">Name of the author user login.</param>
        /// <param name="editorUserLoginName">Name of the editor user login.</param>
        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties, bool accessPropertyBag, bool optionUseLinkResolverService)
        {
            // These locals are set before any item reload. spWeb and spList keep the original web
            // and list, while spItem is replaced many times by freshly read instances below.
            SPWeb spWeb;
            SPList spList;
            // taken records that this method changed the item's publishing state, by taking it
            // offline or moving it from level zero. When it is set, the moderation status is
            // always rewritten at the end.
            bool taken;
            SPContentType spContentType;
            SPModerationStatusType status;
            string comment;
            SPPrincipal spPrincipalEditor;
            // The URL is read before the try, so both the success log and the failure log report
            // the item as it was passed in.
            string url = spItem.Url;
            try
            {
                LogHelper.LogInfo(@"Updating list item properties, URL: {0}, List ID: {1}, List Item ID: {2}",
                    spItem.Web.Url,
                    spItem.ParentList.ID,
                    spItem.ID);
                spWeb = spItem.Web;
                spList = spItem.ParentList;
                spContentType = spItem.ContentType;
                // Approved is the default when the item has no moderation information, so such
                // items end as Approved if moderation is applied later.
                status = SPModerationStatusType.Approved;
                comment = null;
                spPrincipalEditor = null;

                // This keeps a snapshot of the original status and comment. Both are passed by ref
                // to SetProperties, which may replace them, and they then drive the final
                // moderation update.
                if (spItem.ModerationInformation != null)
                {
                    status = spItem.ModerationInformation.Status;
                    comment = spItem.ModerationInformation.Comment;
                    LogHelper.LogInfo(@"The original SPModerationStatusType is {0}", status);
                }

                taken = false;
                // Draft items have their file taken offline first, and spItem is re-read from the
                // file so later reads see the new state. A failure is logged and rethrown to the
                // outer handler.
                if (SharePointUtils.IsDraftItem(spItem))
                {
                    try
                    {
                        LogHelper.LogInfo(@"taking off line the file of the item...");
                        spItem.File.TakeOffline();
                        spItem = spItem.File.Item;
                        taken = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(@"Error taking item off line: {0}", ex);
                        taken = false;
                        throw;
                    }
                }
                // Compares the _Level field as text with "0", ignoring case. On a match, an item
                // with moderation information is saved with Draft status. Otherwise, a list with
                // moderation enabled gets _Level 3 through SystemUpdate without a new version.
                // Either way the item is reloaded from the list, and taken is set even when
                // neither branch writes anything.
                if (String.Compare(spItem["_Level"].ToString(), (0).ToString(CultureInfo.InvariantCulture), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (spItem.ModerationInformation != null)
                    {
                        spItem.ModerationInformation.Status = SPModerationStatusType.Draft;
                        SharePointUtils.UpdateInternal(spItem, false, true, Guid.Empty, true, false, true, false, false, false, false);
                        spItem = spList.GetItemById(spItem.ID);
                    }
                    else
                    {
                        if (spList.EnableModeration)
                        {
                            spItem["_Level"] = 3;
                            spItem.SystemUpdate(false);
                            spItem = spList.GetItemById(spItem.ID);
                        }
                    }
                    taken = true;
                }

                // A checked-out file is checked in as a minor version so that later property saves
                // are not blocked. Its existing check-in comment is kept, or an empty one is used.
                if (spItem.File != null)
                {
                    if (spItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.LogInfo(@"Trying to check in...");
                        try
                        {
                            SharePointUtils.CheckInFile(spItem.File, spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn, true, spWeb.CurrentUser);
                        }
                        catch (Exception ex)
                        {
                            // Only this exact error message leads to the plain SPFile.CheckIn
                            // fallback; any other failure is rethrown.
                            if (ex.Message == "The file must be checked out by the current user to update its properties in the document library.")
                            {
                                spItem.File.CheckIn(spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn);
                            }
                            else
                            {
                                throw;
                            }
                        }
                        // The item is reloaded from the file because check-in changes the
                        // underlying item.
                        spItem = spItem.File.Item;
                    }
                }
                
                // Both principals start as null so SetProperties can fill them from the
                // dictionary. Explicit login names, applied just below, override whatever it
                // finds.
                SPPrincipal spPrincipalAuthor = null;
                spPrincipalEditor = null;
                SharePointUtils.SetProperties(spItem, accessPropertyBag, properties, ref spContentType, ref status, ref comment, ref spPrincipalAuthor, ref spPrincipalEditor, ref lastModified, ref createdDate, optionUseLinkResolverService);

                if (!string.IsNullOrEmpty(authorUserLoginName))
                {
                    spPrincipalAuthor = SharePointUtils.EnsureSiteUser(spWeb, authorUserLoginName);
                }
                if (!string.IsNullOrEmpty(editorUserLoginName))
                {
                    spPrincipalEditor = SharePointUtils.EnsureSiteUser(spWeb, editorUserLoginName);
                }
                // Each principal is chosen in this order: explicit login name, then the value from
                // the properties, then the item's current Editor or Author field. If all are
                // empty, the principal stays null and that field is never rewritten.
                if (spPrincipalEditor == null)
                {
                    if (spItem["Editor"] != null)
                    {
                        spPrincipalEditor = SharePointUtils.ResolveUserFromValue(spWeb, spItem["Editor"]);
                    }
                }

                if (spPrincipalAuthor == null)
                {
                    if (spItem["Author"] != null)
                    {
                        spPrincipalAuthor = SharePointUtils.ResolveUserFromValue(spWeb, spItem["Author"]);
                    }
                }

                //handle setting dates and the created and modified by field
                if (!createdDate.HasValue)
                {
                    // A missing date falls back to the item's current value, so later writes store
                    // the same date again rather than the save time.
                    createdDate = (DateTime)spItem["Created"];
                }

                if (!lastModified.HasValue)
                {
                    lastModified = (DateTime)spItem["Modified"];
                }

                //create SPFieldUserValue from the author and editors login names if we were able to find them else use what the item has
                string authorLoginName = String.Empty;
                string editorLoginName = String.Empty;
                // A user contributes its login name and a group its name. Any other principal type
                // leaves the string empty, so the field value carries only the ID.
                if (spPrincipalAuthor != null)
                {
                    if (spPrincipalAuthor is SPUser)
                    {
                        authorLoginName = ((SPUser)spPrincipalAuthor).LoginName;
                    }
                    else if (spPrincipalAuthor is SPGroup)
                    {
                        authorLoginName = spPrincipalAuthor.Name;
                    }
                }
                if (spPrincipalEditor != null)
                {
                    if (spPrincipalEditor is SPUser)
                    {
                        editorLoginName = ((SPUser)spPrincipalEditor).LoginName;
                    }
                    else if (spPrincipalEditor is SPGroup)
                    {
                        editorLoginName = spPrincipalEditor.Name;
                    }
                }
                // Example: a user with ID 12 and login name L becomes the field value "12;#L". A
                // null principal yields a null value, and that field is skipped in every pass.
                SPFieldUserValue authorUserValue = (spPrincipalAuthor == null) ? null : new SPFieldUserValue(spItem.Web, ((SPMember)spPrincipalAuthor).ID, authorLoginName);
                SPFieldUserValue editorUserValue = (spPrincipalEditor == null) ? null : new SPFieldUserValue(spItem.Web, ((SPMember)spPrincipalEditor).ID, editorLoginName);

                /* --------------------------------------------------------------------------------------------------
                 * When the author and editor is the same then we have to set the editor first, 
                 * then the author and then the editor again 
                 *
                 * The SPItem instance maintains the modified and created date that we set, in memory, instead 
                 * of reloading them from the database. So this might create inconsistency between the real 
                 * values and the values in memory. The trick that we are using here is to set the same
                 * value to other fields after we set this values. So when SPItem will update them, 
                 * it will read them from the database.
                 * 
                 * Source: http://stackoverflow.com/questions/4080738/weird-versioning-behaviour-with-spmodificationinformation
                 * --------------------------------------------------------------------------------------------------
                 */

                spItem["Created"] = (createdDate == null) ? spItem["Created"] : (DateTime)createdDate;
                // First pass: Created, Editor as a bare member ID and Modified are saved together,
                // before Author is touched, as the block comment above requires.
                if (editorUserValue != null)
                {
                    // Editor0 is written only on lists that define such a field; the Author0
                    // checks below follow the same pattern.
                    spItem["Editor"] = ((SPMember)spPrincipalEditor).ID;
                    if (spItem.Fields.ContainsField("Editor0"))
                    {
                        spItem["Editor0"] = editorLoginName;
                    }
                }

                spItem["Modified"] = lastModified;
                // After every SaveItem the code sleeps maxDeployments milliseconds when that value
                // is positive. It then re-reads the item elevated, so each pass starts from stored
                // values rather than the in-memory copy.
                SharePointUtils.SaveItem(spItem);
                if (maxDeployments > 0)
                {
                    Thread.Sleep(maxDeployments);
                }
                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);

                // Second pass: sets Author and sets Editor again, this time as full user values.
                // This save moves the modified stamp, which the later passes put back.
                if (authorUserValue != null)
                {
                    spItem["Author"] = authorUserValue;
                    if (spItem.Fields.ContainsField("Author0"))
                    {
                        spItem["Author0"] = authorLoginName;
                    }
                }
                if (editorUserValue != null)
                {
                    spItem["Editor"] = editorUserValue;
                    if (spItem.Fields.ContainsField("Editor0"))
                    {
                        spItem["Editor0"] = editorLoginName;
                    }
                }
                SharePointUtils.SaveItem(spItem);
                if (maxDeployments > 0)
                {
                    Thread.Sleep(maxDeployments);
                }
                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);
                
                //second update of the creation date
                spItem["Created"] = createdDate;
                // Third pass: rewrites Created on its own, after the author change, and saves it.
                SharePointUtils.SaveItem(spItem);
                if (maxDeployments > 0)
                {
                    Thread.Sleep(maxDeployments);
                }
                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);

                //change the modification date back to it's original value
                spItem["Modified"] = lastModified;

                //change the editor's login name back to it's orignal value
                if (editorUserValue != null)
                {
                    spItem["Editor"] = editorUserValue;
                    if (spItem.Fields.ContainsField("Editor0"))
                    {
                        spItem["Editor0"] = editorLoginName;
                    }
                }

                //update item
                SharePointUtils.SaveItem(spItem);
                // The wait and reload after this fourth save give the content-type step a freshly
                // read item.
                if (maxDeployments > 0)
                {
                    Thread.Sleep(maxDeployments);
                }
                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);

                // The content type chosen by SetProperties is applied only when it differs from
                // the item's current one. Editor and Modified are written in the same save so the
                // change does not overwrite them.
                if (spContentType != null)
                {
                    if (spItem.ContentType != null)
                    {
                        if (spContentType.Id != spItem.ContentType.Id)
                        {
                            spItem["ContentType"] = spContentType;
                            spItem["ContentTypeId"] = spContentType.Id;
                            if (editorUserValue != null)
                            {
                                spItem["Editor"] = editorUserValue;
                            }
                            spItem["Modified"] = lastModified;
                            SharePointUtils.SaveItem(spItem);
                            if (maxDeployments > 0)
                            {
                                Thread.Sleep(maxDeployments);
                            }
                        }
                    }
                }

                // Moderation is rewritten by default. When taken is false on a moderated list, it
                // is skipped only if the status matches and the comment matches ignoring case. A
                // null recorded comment never matches, because string.Compare orders null before
                // the empty string. On an unmoderated list, it is skipped when minor versions are
                // off or the status is Draft.
                bool updateModeration = true;
                if (taken == false)
                {
                    if (spList.EnableModeration)
                    {
                        // Example: recorded Approved with "ok" and current Approved with "OK"
                        // skips the update. Recorded Pending with current Approved runs it.
                        if (spItem.ModerationInformation.Status == status)
                        {
                            if (string.Compare(comment, spItem.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) == 0)
                            {
                                updateModeration = false;
                            }
                        }
                    }
                    /* If not, the approve state of the node is always published, although the node
                     * in the source is in draft...
                     * */
                    else if (spList.EnableMinorVersions == false || status == SPModerationStatusType.Draft)
                    {
                        updateModeration = false;
                    }
                }
                if (updateModeration)
                {
                    try
                    {
                        spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);
                        LogHelper.LogInfo("Update the ModerationInformation.Status={1} the of the item, URL: {0}", spItem.File != null ? spItem.File.ServerRelativeUrl : url, status);
                        // approve is true only for Approved. The recorded comment, the restored
                        // modified date and the resolved editor are passed along with the status.
                        UpdateItemWithModeration(spItem, status == SPModerationStatusType.Approved, status, comment, lastModified, spPrincipalEditor);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(@"Error updating moderation status: {0}", ex);
                        throw;
                    }
                }
                LogHelper.LogAtLevel(LogLevel.Info, "Update listitem OK, URL: {0}", url);
            }
            catch (Exception ex)
            {
                // Failures first go to the list validation handler. They are then logged with the
                // URL captured at entry and the current item's list and web, and reach the WCF
                // client as a fault carrying the original message.
                SharePointUtils.HandleListValidationError(spItem.ParentList.ID, spItem.Name, ex);

                LogHelper.LogInfo("Error: Update listitem Document URL (failed): {0}\r\nDocument List ID (failed): {1}\r\nWeb (failed): {2}\r\nError message: {3}",
                    url,
                    spItem.ParentList.ID,
                    spItem.Web.Url,
                    ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
        
        /// <summary>
        /// Updates the properties of a list item.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="listId"></param>
        /// <param name="itemId"></param>
        /// <param name="properties"></param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateItemProperties(string siteUrl, Guid listId, int itemId, Dictionary<string, object> properties)
        {
            SPListItem item;
            // web starts as null so the finally block can always call DisposeWebAndSite, even when
            // opening the web fails.
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo(@"listId={1} siteUrl={2} itemId={0} ", itemId, listId, siteUrl);

                web = SharePointUtils.OpenWebByUrl(siteUrl);

                // The item is fetched elevated, using the list found by ID on the opened web.
                item = SharePointUtils.GetItemElevated(web.Lists[listId], itemId);

                LogHelper.LogAtLevel(LogLevel.Verbose, @"UpdateItemProperties()=OK");

                // No dates or user names are supplied; the given properties and the item's
                // existing values are the only inputs.
                this.SetListItemProperties(item, (DateTime?)null, (DateTime?)null, null, null, properties);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(@"Error UpdateItemProperties: siteUrl={0} listId={1} itemId={2}, exception={3}", siteUrl, listId, itemId, ex);

                // try to write the attempted properties to the log as well...
                try
                {
                    // Serializing the dictionary can fail too, and the empty catch keeps such a
                    // failure from replacing the original error.
                    LogHelper.LogInfo("Update Properies \r\n{0}", WCFUtils.Serialize(properties));
                }
                catch { }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The web is disposed on both the success and failure paths.
                SharePointUtils.DisposeWebAndSite(web);
            }

        }

        /// <summary>
        /// With Allowed, the call impersonates the client only when the service is set to
        /// impersonate callers for all operations.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<TSPLanguage> GetLanguages()
        {
            // The list gets one entry per globally installed language, holding its display name
            // and LCID. An empty list is returned when none are installed.
            List<TSPLanguage> languages = new List<TSPLanguage>();
            try
            {

                LogHelper.LogInfo(@"entered");

                foreach (SPLanguage language in SPRegionalSettings.GlobalInstalledLanguages)
                {
                    languages.Add(new TSPLanguage(language.DisplayName, language.LCID));
                }

                LogHelper.LogInfo(@"returned languages count={0}", languages.Count);

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(@"Error GetLanguages={0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            return languages;
        }

        /// <summary>
        /// Impersonation is Required here, so this operation always runs under the calling client's
        /// Windows identity.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Required)]
        public string CreateSiteCollection(LicenseActionDetails actionDetails, string url, string title, string description, int lcid, SourceSiteCustomMetaData regionalSettings, string webTemplate, string baseTemplateName, string webTemplateFeatureId, string ownerLogin, string ownerName, string ownerEmail, string portalUrl, string portalName, Dictionary<string, string> propertyBag, bool isPublishingInfrastructureActivated, bool isPublishingActivated, bool includeSubSitesInNavigation, bool includePagesInNavigation)
        {
            try
            {
                // ProvisionSite runs through the CreateSiteWorker delegate on a thread that
                // ThreadHelper starts, with every argument packed into one object array.
                ThreadHelper threadHelper = new ThreadHelper(new CreateSiteWorker(ProvisionSite), new object[] { actionDetails, url, title, description, lcid, regionalSettings, webTemplate, baseTemplateName, webTemplateFeatureId, ownerLogin, ownerName, ownerEmail, portalUrl, portalName, propertyBag, isPublishingInfrastructureActivated, isPublishingActivated, includeSubSitesInNavigation, includePagesInNavigation });
                threadHelper.Start();
                // WaitForThread blocks until the worker ends, so ThrowException and Output are
                // only read once it has finished. Output is cast with as, so a non-string result
                // returns null.
                threadHelper.WaitForThread();
                threadHelper.ThrowException();
                return threadHelper.Output as string;
            }
            catch (Exception ex)
            {
                // Logs the URL and core inputs, writing "null" for missing strings, before the
                // error is wrapped as a fault.
                LogHelper.LogInfo(@"RemoteDeployerService.CreateSiteCollection(). URL=""{0}""={1}", url ?? @"null", ex);
                LogHelper.LogInfo(@"Title={0};Description={1};lcid={2};webTemplate={3};ownerLogin={4};ownerName={5};ownerEmail={6}", title ?? @"null", description ?? @"null", lcid, webTemplate ?? @"null", ownerLogin, ownerName, ownerEmail);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
    }
}
