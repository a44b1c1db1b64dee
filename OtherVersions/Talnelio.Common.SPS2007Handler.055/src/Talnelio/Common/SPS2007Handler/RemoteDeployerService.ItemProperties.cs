/*
 * Updates the metadata of existing SharePoint list items for remote callers, lists the installed
 * SharePoint languages, and creates site collections on a worker thread. SetListItemProperties
 * does most of the work. It records the item's moderation state, clears any offline or checked-out
 * state, and applies the property dictionary through SharePointUtils. It then writes dates, users
 * and content type in a series of separate system updates, re-reading the item elevated after each
 * one. UpdateItemProperties opens the web and item from a URL, a list ID and an item ID, and
 * delegates to it. Every public operation turns failures into FaultException<ExceptionDetail> so
 * WCF callers receive the exception details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.ServiceModel;
using System.Text;
using System.Linq;
using System.IO;
using System.DirectoryServices;
using System.Threading;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration;

using Talnelio.Common;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Writes dates, users, properties and content type onto an existing item and then restores
        /// its moderation state. A null date or empty login name means the value comes from the
        /// dictionary or from the item's current field. Because the item is re-read after almost
        /// every write, spItem is reassigned many times and always points at the latest stored
        /// copy.
        /// </summary>
        public void SetListItemProperties(
            SPListItem spItem,
            DateTime? createdDate,
            DateTime? lastModified,
            string authorUserLoginName,
            string editorUserLoginName,
            Dictionary<string, object> properties,
            bool accessPropertyBag,
            bool optionUseLinkResolverService)
        {
            // The URL is captured once, so the log lines at the end and in the catch report the
            // original path even after spItem has been replaced.
            string fileRef = spItem.Url;

            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(29175), (object)spItem.Web.Url, (object)spItem.ParentList.ID, spItem.ID);

                SPWeb web = spItem.Web;
                SPList list = spItem.ParentList;
                bool isCheckOutRequired = false;
                SPContentType contentType = spItem.ContentType;
                // Without moderation information the item is treated as Approved with a null
                // comment; these captured values are what the final moderation step compares
                // against and reapplies.
                var status = SPModerationStatusType.Approved;
                string comment = null;

                if (spItem.ModerationInformation != null)
                {
                    status = spItem.ModerationInformation.Status;
                    comment = spItem.ModerationInformation.Comment;
                    LogHelper.WriteInfoLog(StringResolver.GetString(30271), status);
                }

                // Items that SharePointUtils says need approval are taken offline and re-read, and
                // isCheckOutRequired forces the final moderation step. If that fails, the error is
                // logged and rethrown to the outer catch.
                if (SharePointUtils.NeedsModerationApproval(spItem))
                {
                    try
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(30232));
                        //take the item offline - dont want to generate an update event when setting other properties
                        spItem.File.TakeOffline();
                        spItem = spItem.File.Item;
                        isCheckOutRequired = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(30349), ex);
                        isCheckOutRequired = false;
                        throw;
                    }
                }

                // The field named by resource 15656 is compared as text, case-insensitively, with
                // "0". On a match the item is moved to draft, either through ModerationInformation
                // or, on a moderated list without it, by writing 3 into that field. Either way it
                // is re-read by ID and the final moderation step is forced.
                if (string.Compare(spItem[StringResolver.GetString(15656)].ToString(), 0.ToString(), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (spItem.ModerationInformation != null)
                    {
                        spItem.ModerationInformation.Status = SPModerationStatusType.Draft;
                        SharePointUtils.UpdateInternal(spItem, false, true, Guid.Empty, true, false, true, false, false, false, false);
                        spItem = list.GetItemById(spItem.ID);
                    }
                    else if (list.EnableModeration)
                    {
                        spItem[StringResolver.GetString(15656)] = 3;
                        spItem.SystemUpdate(false);
                        spItem = list.GetItemById(spItem.ID);
                    }

                    isCheckOutRequired = true;
                }

                // Any checkout is ended with a minor check-in that keeps the existing check-in
                // comment, or uses an empty one. This lets the later system updates act on a
                // checked-in file.
                if (spItem.File != null && spItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(25978));
                    try
                    {
                        SharePointUtils.CheckInFile(spItem.File, spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn, true, web.CurrentUser);
                    }
                    catch (Exception ex)
                    {
                        // Only an exception whose message equals resource 30502 falls back to a
                        // plain SPFile.CheckIn; any other exception is rethrown.
                        if (ex.Message == StringResolver.GetString(30502))
                        {
                            spItem.File.CheckIn(spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn);
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // The item is re-read after the check-in so later writes use the file's
                    // current state.
                    spItem = spItem.File.Item;
                }

                SPPrincipal authorPrincipal = null;
                SPPrincipal editor = null;
                // The dictionary is applied here, and the helper can change, through ref, the
                // content type, status, comment, author, editor and both dates that the rest of
                // the method writes.
                SharePointUtils.SetListItemProperties(spItem, accessPropertyBag, properties, ref contentType, ref status, ref comment, ref authorPrincipal, ref editor, ref lastModified, ref createdDate, optionUseLinkResolverService);

                // An explicit login name overrides any author or editor taken from the dictionary
                // and is resolved in this web.
                if (!string.IsNullOrEmpty(authorUserLoginName))
                {
                    authorPrincipal = SharePointUtils.GetOrEnsureUser(web, authorUserLoginName);
                }

                if (!string.IsNullOrEmpty(editorUserLoginName))
                {
                    editor = SharePointUtils.GetOrEnsureUser(web, editorUserLoginName);
                }

                // If no source gave an editor, it is read from the item's current field; the
                // author gets the same fallback below. A principal stays null only when neither
                // the field nor any earlier source supplies one.
                if (editor == null && spItem[StringResolver.GetString(15005)] != null)
                {
                    editor = SharePointUtils.GetUserFromLookupValue(web, spItem[StringResolver.GetString(15005)]);
                }

                if (authorPrincipal == null && spItem[StringResolver.GetString(15078)] != null)
                {
                    authorPrincipal = SharePointUtils.GetUserFromLookupValue(web, spItem[StringResolver.GetString(15078)]);
                }

                // The dates fall back to the item's stored values, and the casts expect those
                // fields to hold a DateTime.
                if (!createdDate.HasValue)
                {
                    createdDate = (DateTime)spItem[StringResolver.GetString(15057)];
                }

                if (!lastModified.HasValue)
                {
                    lastModified = (DateTime)spItem[StringResolver.GetString(15050)];
                }

                // An SPUser contributes its LoginName and an SPGroup its Name; any other principal
                // type leaves an empty string.
                string authorLoginName = string.Empty;
                string editorLoginName = string.Empty;
                if (authorPrincipal != null)
                {
                    if (authorPrincipal is SPUser)
                    {
                        authorLoginName = ((SPUser)authorPrincipal).LoginName;
                    }
                    else if (authorPrincipal is SPGroup)
                    {
                        authorLoginName = authorPrincipal.Name;
                    }
                }

                if (editor != null)
                {
                    if (editor is SPUser)
                    {
                        editorLoginName = ((SPUser)editor).LoginName;
                    }
                    else if (editor is SPGroup)
                    {
                        editorLoginName = editor.Name;
                    }
                }

                // Lookup values are built once from the principal's ID and name and reused in
                // every later pass. A null lookup value skips all user writes.
                SPFieldUserValue authorLookupValue = (authorPrincipal == null) ? null : new SPFieldUserValue(spItem.Web, ((SPMember)authorPrincipal).ID, authorLoginName);
                SPFieldUserValue editorLookupValue = (editor == null) ? null : new SPFieldUserValue(spItem.Web, ((SPMember)editor).ID, editorLoginName);

                // First pass: created date, then the editor as a bare member ID, the editor text
                // field if the list has it, and the modified date.
                spItem[StringResolver.GetString(15057)] = (object)createdDate ?? spItem[StringResolver.GetString(15057)];

                if (editorLookupValue != null)
                {
                    spItem[StringResolver.GetString(15005)] = ((SPMember)editor).ID;
                    if (spItem.Fields.ContainsField(StringResolver.GetString(26088)))
                    {
                        spItem[StringResolver.GetString(26088)] = editorLoginName;
                    }
                }
                spItem[StringResolver.GetString(15050)] = lastModified;

                // After each update the thread pauses for sleepMilliseconds when that field is
                // positive. The item is then re-fetched elevated, so the next pass starts from
                // stored values rather than the stale object.
                SharePointUtils.SystemUpdateItem(spItem);
                if (sleepMilliseconds > 0)
                {
                    Thread.Sleep(sleepMilliseconds);
                }

                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);

                // Second pass: author and editor are written as user lookup values, each with its
                // text field when the list defines one.
                if (authorLookupValue != null)
                {
                    spItem[StringResolver.GetString(15078)] = authorLookupValue;
                    if (spItem.Fields.ContainsField(StringResolver.GetString(26009)))
                    {
                        spItem[StringResolver.GetString(26009)] = authorLoginName;
                    }
                }

                if (editorLookupValue != null)
                {
                    spItem[StringResolver.GetString(15005)] = editorLookupValue;
                    if (spItem.Fields.ContainsField(StringResolver.GetString(26088)))
                    {
                        spItem[StringResolver.GetString(26088)] = editorLoginName;
                    }
                }

                SharePointUtils.SystemUpdateItem(spItem);
                if (sleepMilliseconds > 0)
                {
                    Thread.Sleep(sleepMilliseconds);
                }

                // Third pass re-writes only the created date. The fourth pass below re-writes the
                // modified date and editor. Reordering these passes changes which value is stored
                // last.
                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);

                spItem[StringResolver.GetString(15057)] = createdDate;

                SharePointUtils.SystemUpdateItem(spItem);
                if (sleepMilliseconds > 0)
                {
                    Thread.Sleep(sleepMilliseconds);
                }

                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);

                spItem[StringResolver.GetString(15050)] = lastModified;
                if (editorLookupValue != null)
                {
                    spItem[StringResolver.GetString(15005)] = editorLookupValue;
                    if (spItem.Fields.ContainsField(StringResolver.GetString(26088)))
                    {
                        spItem[StringResolver.GetString(26088)] = editorLoginName;
                    }
                }

                SharePointUtils.SystemUpdateItem(spItem);
                if (sleepMilliseconds > 0)
                {
                    Thread.Sleep(sleepMilliseconds);
                }

                spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);

                // The content type is reapplied only when the captured one differs by ID from the
                // item's current one. For example, a dictionary that gave type A on an item now of
                // type B writes A and its ID. The editor and modified date are re-asserted in the
                // same update.
                SPContentType source = contentType;
                if ((source != null) &&
                    (spItem.ContentType != null) && (source.Id != spItem.ContentType.Id))
                {
                    spItem[StringResolver.GetString(13788)] = source;
                    spItem[StringResolver.GetString(14880)] = source.Id;
                    if (editorLookupValue != null)
                    {
                        spItem[StringResolver.GetString(15005)] = editorLookupValue;
                    }
                    spItem[StringResolver.GetString(15050)] = lastModified;
                    SharePointUtils.SystemUpdateItem(spItem);
                    if (sleepMilliseconds > 0)
                    {
                        Thread.Sleep(sleepMilliseconds);
                    }
                }

                // The final step runs in three cases. The first is when the item was taken offline
                // or moved to draft above. The second is a moderated list whose stored status or
                // comment differs from the captured one, compared case-insensitively with a null
                // stored comment read as empty. The third is an unmoderated list with minor
                // versions whose captured status is not Draft. Example: captured Approved, stored
                // Pending on a moderated list, so it runs.
                if (isCheckOutRequired ||
                    (list.EnableModeration &&
                    ((spItem.ModerationInformation.Status != status) ||
                    (string.Compare(comment, spItem.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) != 0))) ||
                    (!list.EnableModeration && list.EnableMinorVersions && (status != SPModerationStatusType.Draft)))
                {
                    try
                    {
                        spItem = SharePointUtils.GetItemElevated(spItem.ParentList, spItem.ID);
                        LogHelper.WriteInfoLog(StringResolver.GetString(30494), (spItem.File == null) ? fileRef : spItem.File.ServerRelativeUrl, status);
                        // The approve flag is true only for an Approved status, and the status is
                        // cast to TSPModerationStatusType.
                        ApplyModerationStatus(spItem, status == SPModerationStatusType.Approved, (TSPModerationStatusType)status, comment, lastModified, editor);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(30540), ex);
                        throw;
                    }
                }

                // Success is logged at Info level with the URL captured at the start.
                LogLevel logLevel = LogLevel.Info;

                var message = StringResolver.GetString(30644);
                object[] objArray = new object[] { fileRef };
                LogHelper.WriteLevelLog(logLevel, message, objArray);
            }
            catch (Exception ex)
            {
                // Every failure in the method goes through ThrowValidationFault with the list ID
                // and item name. It is then logged and wrapped as a WCF fault.
                SharePointUtils.ThrowValidationFault(spItem.ParentList.ID, spItem.Name, ex);
                LogHelper.WriteInfoLog(StringResolver.GetString(30694), fileRef, (object)spItem.ParentList.ID, spItem.Web.Url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Loads one item by site URL, list ID and item ID, fetched elevated, and applies a
        /// property dictionary to it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateItemProperties(string siteUrl, Guid listId, int itemId, Dictionary<string, object> properties)
        {
            SPListItem spItem = null;
            SPWeb web = null;

            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(29743), itemId, listId, siteUrl);

                // The web opened here is disposed in the finally block on both success and
                // failure; it is still null if OpenWeb threw.
                web = SharePointUtils.OpenWeb(siteUrl);
                spItem = SharePointUtils.GetItemElevated(web.Lists[listId], itemId);
                LogHelper.WriteLevelLog(LogLevel.Verbose, StringResolver.GetString(29767));

                // Only the dictionary is supplied; no dates or login names are passed.
                SetListItemProperties(spItem, null, null, null, null, properties);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(29875), siteUrl, listId, itemId, ex);

                // Serializing the dictionary for the log is wrapped in an empty catch, so a
                // serialization failure cannot replace the original exception.
                try
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(29902), WCFUtils.Serialize(properties));
                }
                catch
                {
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Builds one TSPLanguage (display name and LCID) for each globally installed language;
        /// with none installed the list is empty.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<TSPLanguage> GetLanguages()
        {
            List<TSPLanguage> result = new List<TSPLanguage>();

            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(29985));

                foreach (SPLanguage lang in SPRegionalSettings.GlobalInstalledLanguages)
                {
                    result.Add(new TSPLanguage(lang.DisplayName, lang.LCID));
                }
                LogHelper.WriteInfoLog(StringResolver.GetString(29966), (object)result.Count);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(29978), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }

            return result;
        }

        //method to wrap creating a new site collection in another thread
        [OperationBehavior(Impersonation = ImpersonationOption.Required)]
        public string CreateSiteCollection(
            LicenseActionDetails actionDetails,
            string url,
            string title,
            string description,
            int lcid,
            SourceSiteCustomMetaData regionalSettings,
            string webTemplate,
            string baseTemplateName,
            string webTemplateFeatureId,
            string ownerLogin,
            string ownerName,
            string ownerEmail,
            string portalUrl,
            string portalName,
            Dictionary<string, string> propertyBag,
            bool isPublishingInfrastructureActivated,
            bool isPublishingActivated,
            bool includeSubSitesInNavigation,
            bool includePagesInNavigation)
        {
            try
            {
                // ProvisionSite runs on a ThreadHelper that receives every argument in declaration
                // order, under required impersonation.
                ThreadHelper thread = new ThreadHelper(new CreateSiteCollectionWorker(ProvisionSite),
                                            actionDetails,
                                            url,
                                            title,
                                            description,
                                            lcid,
                                            regionalSettings,
                                            webTemplate,
                                            baseTemplateName,
                                            webTemplateFeatureId,
                                            ownerLogin,
                                            ownerName,
                                            ownerEmail,
                                            portalUrl,
                                            portalName,
                                            propertyBag,
                                            isPublishingInfrastructureActivated,
                                            isPublishingActivated,
                                            includeSubSitesInNavigation,
                                            includePagesInNavigation
                                        );

                // Waiting right after starting blocks the caller, so the operation completes
                // synchronously.
                thread.Start();
                thread.WaitForThread();

                // ThrowException is called after the wait and before Output is read, so anything
                // it raises is handled by the catch below instead of returning a result.
                thread.ThrowException();

                // The 'as' cast returns null when the worker's output is not a string.
                return thread.Output as string;
            }
            catch (Exception ex)
            {
                // A null url, title, description or template is logged as resource 14718; the
                // owner values are logged as given. The exception is then rethrown as a fault.
                LogHelper.WriteInfoLog(StringResolver.GetString(30017),
                    (url ?? StringResolver.GetString(14718)), ex);

                LogHelper.WriteInfoLog(StringResolver.GetString(30118),
                    (title ?? StringResolver.GetString(14718)), (description ?? StringResolver.GetString(14718)),
                    lcid, (webTemplate ?? StringResolver.GetString(14718)),
                    ownerLogin, ownerName, ownerEmail
                    );

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
    }
}
