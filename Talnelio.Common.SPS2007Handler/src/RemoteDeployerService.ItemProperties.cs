/*
 * Restores a SharePoint list item's metadata after it is copied: created and modified dates,
 * author and editor, content type and approval status. It first lifts any pending moderation, copy
 * marker or check-out, so the item can be written. It then saves the fields over several system
 * updates. Before each write it re-reads the item with elevated rights, and it can pause between
 * writes. Last, it reapplies the captured moderation state. The public service operations wrap
 * every failure in a WCF FaultException<ExceptionDetail>. Site collection creation runs DeploySite
 * on a worker thread and blocks until that thread finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common.SPS2007LicenseService;
using System.Security.Principal;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.Threading;
using System.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        #region Handle SPS2013/2010 PageLayouts

        /// <summary>
        /// Works out each value in order of precedence: explicit arguments first, then values the
        /// helper pulls from the property dictionary, then the item's current field values. It
        /// writes them through many separate system updates and reloads the item after each one.
        /// The spItem variable is reassigned throughout, so any later step uses the latest fetched
        /// instance, not the argument.
        /// </summary>
        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName,
    Dictionary<string, object> properties, bool accessPropertyBag, bool optionUseLinkResolverService)
        {
            var web = spItem.Web;
            var list = spItem.ParentList;
            var checkedOut = false;
            var type = spItem.ContentType;
            // Approved is the fallback when the item has no moderation information; the later
            // comparison uses it unchanged in that case.
            var approvalStatus = SPModerationStatusType.Approved;
            string approvalComment = null;
            // The URL is captured before spItem is replaced, so the log lines and error messages
            // keep the original item's address.
            var url = spItem.Url;

            try
            {
                LogHelper.LogMessage("Mgr.SetListItemProperties - Start Fixing ListItem - Site Url {0} List {1} itemId {2}", spItem.Web.Url, spItem.ParentList.ID, spItem.ID);

                // The original status and comment are saved here so the final step can restore
                // them after all the field writes.
                if (spItem.ModerationInformation != null)
                {
                    approvalStatus = spItem.ModerationInformation.Status;
                    approvalComment = spItem.ModerationInformation.Comment;
                    LogHelper.LogMessage("***#*** Mgr.SetListItemProperties - got Approve Status {0}", approvalStatus);
                }

                // A pending item is taken offline and reloaded from its file. Setting checkedOut
                // to true skips the moderation reset at the end. Any failure is logged and
                // rethrown to the outer handler.
                if (SharePointHelper.IsPendingModeration(spItem))
                {
                    try
                    {
                        LogHelper.LogMessage("***#*** Mgr.SetListItemProperties - Taking File Offline");
                        spItem.File.TakeOffline();
                        spItem = spItem.File.Item;
                        checkedOut = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage("Mgr.SetListItemProperties - Error checking out file: {0}", ex);
                        checkedOut = false;
                        throw;
                    }
                }

                // Matches when the _HasCopyDestinations value reads "0", compared
                // case-insensitively in the invariant culture. With moderation info present, the
                // item is saved as Draft through the helper. On a moderated list without that
                // info, the field is set to 3 and saved with no new version. Either way the item
                // is re-read by ID. checkedOut becomes true even if neither inner branch ran.
                if (String.Compare(spItem["_HasCopyDestinations"].ToString(), 0.ToString(), true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    if (spItem.ModerationInformation != null)
                    {
                        spItem.ModerationInformation.Status = SPModerationStatusType.Draft;
                        SharePointHelper.UpdateInternal(spItem, false, true, Guid.Empty, true, false, true, false, false, false, false);
                        spItem = list.GetItemById(spItem.ID);
                    }
                    else if (list.EnableModeration)
                    {
                        spItem["_HasCopyDestinations"] = 3;
                        spItem.SystemUpdate(false);
                        spItem = list.GetItemById(spItem.ID);
                    }
                    checkedOut = true;
                }


                if (spItem.File != null)
                {
                    // A checked-out file gets a minor check-in as the web's current user. The
                    // existing check-in comment is kept, or an empty string is used when it is
                    // null.
                    if (spItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    {
                        LogHelper.LogMessage("***#*** Mgr.SetListItemProperties - File was checked out, CheckIn");
                        try
                        {
                            SharePointHelper.CheckInFile(spItem.File, spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn, true, web.CurrentUser);
                        }
                        catch (Exception ex)
                        {
                            // Only this exact message text triggers the fallback to a plain
                            // SPFile.CheckIn. Any other error, including a localized version of
                            // the same message, is rethrown.
                            if (ex.Message == "User cannot check in the file or folder.")
                            {
                                spItem.File.CheckIn(spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn);
                            }
                            else
                            {
                                throw;
                            }
                        }

                        // The item is reloaded from the file, so later writes do not act on the
                        // instance that was current before the check-in.
                        spItem = spItem.File.Item;
                    }
                }

                // Read author and editor
                SPPrincipal editorGroup = null;
                SPPrincipal authorGroup = null;
                // The helper applies the property dictionary and may replace type, approval status
                // and comment, author, editor and both dates by ref. The explicit login arguments
                // below override the principals it returns.
                SharePointHelper.SetListItemProperties(spItem, accessPropertyBag, properties, ref type, ref approvalStatus, ref approvalComment, ref authorGroup, ref editorGroup, ref lastModified, ref createdDate, optionUseLinkResolverService);

                if (!string.IsNullOrEmpty(authorUserLoginName))
                    authorGroup = SharePointHelper.GetOrEnsureUser(web, authorUserLoginName);

                if (!string.IsNullOrEmpty(editorUserLoginName))
                    editorGroup = SharePointHelper.GetOrEnsureUser(web, editorUserLoginName);

                // If no principal was supplied or resolved, the item's current Editor and Author
                // values are kept, so those fields are rewritten with their present owners.
                if (editorGroup == null)
                {
                    if (spItem["Editor"] != null)
                    {
                        editorGroup = SharePointHelper.GetUserFromIdString(web, spItem["Editor"]);
                    }
                }

                if (authorGroup == null)
                {
                    if (spItem["Author"] != null)
                    {
                        authorGroup = SharePointHelper.GetUserFromIdString(web, spItem["Author"]);
                    }
                }

                // The casts need the Created and Modified fields to hold DateTime values; a
                // missing value makes the unboxing throw into the outer catch.
                if (createdDate == null)
                {
                    createdDate = (DateTime)spItem["Created"];
                }

                if (lastModified == null)
                {
                    lastModified = (DateTime)spItem["Modified"];
                }

                var authorUserLogin = string.Empty;

                // The display text is the LoginName for a user and the Name for a group. Any other
                // principal type leaves it empty while its ID is still used.
                if (authorGroup != null)
                {
                    if (authorGroup is SPUser)
                    {
                        authorUserLogin = ((SPUser)authorGroup).LoginName;
                    }
                    else if (authorGroup is SPGroup)
                    {
                        authorUserLogin = authorGroup.Name;
                    }
                }

                var editorUserLogin = string.Empty;
                if (editorGroup != null)
                {
                    if (editorGroup is SPUser)
                    {
                        editorUserLogin = ((SPUser)editorGroup).LoginName;
                    }
                    else if (editorGroup is SPGroup)
                    {
                        editorUserLogin = editorGroup.Name;
                    }

                }
                // The user values pair the principal's ID with the login text. They stay null when
                // no principal was found, and every author or editor write is then skipped.
                SPFieldUserValue createdBy = authorGroup == null ? null : new SPFieldUserValue(spItem.Web, authorGroup.ID, authorUserLogin);
                SPFieldUserValue modifiedBy = editorGroup == null ? null : new SPFieldUserValue(spItem.Web, editorGroup.ID, editorUserLogin);

                //fix the created date
                spItem["Created"] = (object)createdDate ?? spItem["Created"];
                if (modifiedBy != null)
                {
                    // The first pass writes Editor as a bare numeric ID together with Created and
                    // Modified. The later passes write the full SPFieldUserValue.
                    spItem["Editor"] = editorGroup.ID;
                    if (spItem.Fields.ContainsField("Editor-_x002d_Id"))
                        spItem["Editor-_x002d_Id"] = editorUserLogin;
                }
                spItem["Modified"] = lastModified;

                SharePointHelper.SystemUpdateItem(spItem);

                // ConfiguredLimit is passed to Thread.Sleep as milliseconds; zero or a negative
                // value skips the pause. The same pattern follows every save below.
                if (ConfiguredLimit > 0)
                {
                    System.Threading.Thread.Sleep(ConfiguredLimit);
                }

                // Reloading with elevated rights before each pass means each write starts from the
                // saved state of the previous one.
                spItem = SharePointHelper.GetListItemElevated(spItem.ParentList, spItem.ID);
                if (createdBy != null)
                {
                    spItem["Author"] = createdBy;
                    if (spItem.Fields.ContainsField("Author_x002d_Id"))
                        spItem["Author_x002d_Id"] = authorUserLogin;
                }

                if (modifiedBy != null)
                {
                    spItem["Editor"] = modifiedBy;
                    if (spItem.Fields.ContainsField("Editor-_x002d_Id"))
                        spItem["Editor-_x002d_Id"] = editorUserLogin;
                }
                SharePointHelper.SystemUpdateItem(spItem);

                if (ConfiguredLimit > 0)
                {
                    System.Threading.Thread.Sleep(ConfiguredLimit);
                }

                // Created is written again alone in its own update, after the author and editor
                // pass.
                spItem = SharePointHelper.GetListItemElevated(spItem.ParentList, spItem.ID);
                spItem["Created"] = createdDate;
                SharePointHelper.SystemUpdateItem(spItem);
                if (ConfiguredLimit > 0)
                {
                    System.Threading.Thread.Sleep(ConfiguredLimit);
                }

                // The last field pass writes Modified and Editor again, so they are among the
                // final values saved before the content type check.
                spItem = SharePointHelper.GetListItemElevated(spItem.ParentList, spItem.ID);
                spItem["Modified"] = lastModified;

                if (modifiedBy != null)
                {
                    spItem["Editor"] = modifiedBy;
                    if (spItem.Fields.ContainsField("Editor-_x002d_Id"))
                        spItem["Editor-_x002d_Id"] = editorUserLogin;
                }
                SharePointHelper.SystemUpdateItem(spItem);

                if (ConfiguredLimit > 0)
                {
                    System.Threading.Thread.Sleep(ConfiguredLimit);
                }

                spItem = SharePointHelper.GetListItemElevated(spItem.ParentList, spItem.ID);
                // The content type is switched only when both the requested and the current type
                // are known and their IDs differ. Editor and Modified go into the same update.
                if (type != null)
                {
                    if (spItem.ContentType != null)
                    {
                        if (type.Id != spItem.ContentType.Id)
                        {
                            spItem["ContentType"] = type;
                            spItem["ContentTypeId"] = type.Id;
                            if (modifiedBy != null)
                                spItem["Editor"] = modifiedBy;
                            spItem["Modified"] = lastModified;
                            SharePointHelper.SystemUpdateItem(spItem);
                            if (ConfiguredLimit > 0)
                            {
                                System.Threading.Thread.Sleep(ConfiguredLimit);
                            }
                        }
                    }
                }

                // Moderation is reapplied only when no earlier step set checkedOut. For example:
                // approvalStatus is Approved and the current status is Pending, so the reset runs.
                var setApproveStatus = false;
                if (!checkedOut)
                {
                    if (list.EnableModeration)
                    {
                        // if no change was made to the moderation status or to the moderation comment, 
                        // then we do not need to reSet the item moderation status.
                        setApproveStatus = spItem.ModerationInformation.Status != approvalStatus || (string.Compare(approvalComment, spItem.ModerationInformation.Comment ?? string.Empty, true, System.Globalization.CultureInfo.InvariantCulture) != 0);
                    }
                    else
                    {
                        // On a list without moderation, the reset runs only when minor versions
                        // are enabled and the target status is anything other than Draft.
                        setApproveStatus = list.EnableMinorVersions && approvalStatus != SPModerationStatusType.Draft;
                    }
                }

                if (setApproveStatus)
                {
                    try
                    {
                        spItem = SharePointHelper.GetListItemElevated(spItem.ParentList, spItem.ID);
                        LogHelper.LogMessage("***#*** Mgr.SetListItemProperties - trying to set approve status {1} for item url {0}", spItem.File != null ? spItem.File.ServerRelativeUrl : url, approvalStatus);
                        // The boolean tells SetItemModeration whether to approve. The status is
                        // cast straight to TSPModerationStatusType, so the two enums' numeric
                        // values are assumed to match. lastModified and the editor are passed
                        // along.
                        SetItemModeration(spItem, approvalStatus == SPModerationStatusType.Approved, (TSPModerationStatusType)approvalStatus, approvalComment, lastModified, editorGroup);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogMessage("***#*** Mgr.SetListItemProperties - setting approve status failed {0}", ex);
                        throw;
                    }
                }

                LogHelper.LogLevelMessage(LogLevel.Normal, "Mgr.SetListItemProperties - Complete successfully - url is: {0}", url);
            }
            catch (Exception ex)
            {
                // spItem here may be a reloaded instance, not the argument. Whatever the helper
                // call does, the exception is logged and then wrapped in a
                // FaultException<ExceptionDetail> carrying its message.
                SharePointHelper.ThrowListValidationFault(spItem.ParentList.ID, spItem.Name, ex);
                LogHelper.LogMessage("Mgr.SetListItemProperties - Fixing ListItem failed - itemID {0} listGuid {1} siteUrl {2} ex {3}", url, spItem.ParentList.ID, spItem.Web.Url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Opens the web from the URL, finds the list by ID and fetches the item with elevated
        /// rights. It then delegates, passing null for both dates and both logins, so the item's
        /// current values are kept unless the dictionary supplies others.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateItemProperties(string siteUrl, Guid listId, int itemId, Dictionary<string, object> properties)
        {
            var item = default(SPListItem);
            var web = default(SPWeb);
            try
            {
                LogHelper.LogMessage("Mgr.UpdateItemProperties - Start Fixing ListItem - itemID {0} listGuid {1} siteUrl {2}", itemId, listId, siteUrl);
                web = SharePointHelper.OpenWeb(siteUrl);
                item = SharePointHelper.GetListItemElevated(web.Lists[listId], itemId);
                LogHelper.LogLevelMessage(LogLevel.Debug, "Mgr.UpdateItemProperties - ListItem found, setting properties");
                SetListItemProperties(item, null, null, null, null, properties);
                return;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Mgr.UpdateItemProperties - ListItem fix failed - itemID {2} listGuid {1} siteUrl {0} ex {3}", siteUrl, listId, itemId, ex);
                try
                {
                    // Serializing the properties for the log is best-effort. A serialization error
                    // is swallowed, so it cannot replace the original exception in the fault.
                    LogHelper.LogMessage("Mgr.UpdateItemProperties - properties {0}", WCFUtils.Serialize(properties));
                }
                catch { }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The web and its site are disposed in finally, so they are released on success
                // and on every failure path.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        #endregion Handle SPS2010 PageLayouts

        #region SourceWebLanguages
        /// <summary>
        /// Returns the list of available languages for cloning source web
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<TSPLanguage> GetLanguages()
        {
            // Each globally installed language becomes one entry with its display name and LCID;
            // the list is empty if none are installed.
            List<TSPLanguage> langs = new List<TSPLanguage>();
            try
            {
                LogHelper.LogMessage("Mgr.GetLanguages - Start reading installed site languages for source web");
                foreach (SPLanguage l in SPRegionalSettings.GlobalInstalledLanguages)
                {
                    langs.Add(new TSPLanguage(l.DisplayName, l.LCID));
                }

                LogHelper.LogMessage("Mgr.GetLanguages - Complete Complete successfully LCID numborder {0}", langs.Count);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Mgr.GetLanguages - Complete failed - Ex {0}", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            return langs;
        }

        #endregion SourceWebLanguages

        #region SiteCollection cloning

        /// <summary>
        /// Creating a Site Collection
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Required)]
        public string CreateSiteCollection(LicenseActionDetails actionDetails, string url, string title, string description,
            int lcid, SourceSiteCustomMetaData regionalSettings, string webTemplate, string baseTemplateName, string webTemplateFeatureId, string ownerLogin, string ownerName, string ownerEmail, string portalUrl,
           string portalName, Dictionary<string, string> propertyBag, bool isPublishingInfrastructureActivated, bool isPublishingActivated,
           bool includeSubSitesInNavigation, bool includePagesInNavigation)
        {
            try
            {
                // The argument array must follow the same order as the parameters the delegate
                // expects; a mismatch would fail only at runtime on the worker thread.
                ThreadHelper th = new ThreadHelper(new CreateSiteCollectionCallback(DeploySite), new object[] { actionDetails, url, title, description,
           lcid, regionalSettings, webTemplate, baseTemplateName, webTemplateFeatureId, ownerLogin, ownerName, ownerEmail, portalUrl,
          portalName, propertyBag, isPublishingInfrastructureActivated, isPublishingActivated,
          includeSubSitesInNavigation, includePagesInNavigation });
                th.Start();
                // WaitForThread must come before ThrowException and Output. ThrowException
                // rethrows an error captured on the worker into this catch, and Output is cast
                // with as, so a non-string result returns null.
                th.WaitForThread();
                th.ThrowException();
                return th.Output as string;
            }
            catch (Exception ex)
            {
                // Null strings are logged as "NULL" so the failure entry stays readable before the
                // exception is wrapped as a fault.
                LogHelper.LogMessage("Mgr.CreateSiteCollection - Complete failed. Url {0} ex {1}", url ?? "NULL", ex);
                LogHelper.LogMessage("Mgr.CreateSiteCollection - Title {0} description {1} lcid {2} webTemplate {3} ownerLogin {4} ownerName {5} ownerEmail {6}",
                    title ?? "NULL", description ?? "NULL", lcid, webTemplate ?? "NULL", ownerLogin, ownerName, ownerEmail);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }

        }
        #endregion
    }
}
