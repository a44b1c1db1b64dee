/*
 * Rewrites a SharePoint list item's metadata (creation and modification dates, author, editor,
 * content type and moderation state) and exposes related service operations: updating an item by
 * site URL, listing installed languages and provisioning a site collection. SetListItemProperties
 * does the metadata work as a chain of update, optional pause and elevated re-fetch steps, each
 * working on a freshly loaded item. UpdateItemProperties opens the web, loads the item elevated
 * and passes the dictionary on to SetListItemProperties. CreateSiteCollection hands its arguments
 * to ProvisionWeb on a worker thread. Every operation turns a failure into a
 * FaultException<ExceptionDetail> after logging it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using Microsoft.SharePoint;
using Talnelio.Common;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties, bool accessPropertyBag, bool optionUseLinkResolverService)
		{
			// The URL is captured before spItem is replaced by re-fetched copies, so logs and the
			// final debug message always refer to the item as it was passed in.
			string url = spItem.Url;
			try
			{
				LogHelper.LogInfo("SetListItemProperties web url: {0} list id: {1} item id: {2}", new object[3]
				{
					spItem.Web.Url,
					spItem.ParentList.ID,
					spItem.ID
				});
				SPWeb web = spItem.Web;
				SPList parentList = spItem.ParentList;
				bool isNewVersion = false;
				SPContentType contentType = spItem.ContentType;
				// Approved is the default when the item carries no moderation information;
				// SetPropertiesFromSourceXml may still overwrite it.
				SPModerationStatusType moderationStatus = SPModerationStatusType.Approved;
				string moderationComment = null;
				if (spItem.ModerationInformation != null)
				{
					moderationStatus = spItem.ModerationInformation.Status;
					moderationComment = spItem.ModerationInformation.Comment;
					LogHelper.LogInfo("ModerationInformation: {0}", new object[1] { moderationStatus });
				}
				if (SharePointHelper.RequiresVersionPublish(spItem))
				{
					try
					{
						LogHelper.LogInfo("Updating creation date using Take-Offline (Checkout).", new object[0]);
						spItem.File.TakeOffline();
						// After TakeOffline the item is reloaded through its file so later writes
						// act on the checked-out version.
						spItem = spItem.File.Item;
						isNewVersion = true;
					}
					catch (Exception ex)
					{
						LogHelper.LogInfo("Unable to create new version. {0}", new object[1] { ex });
						isNewVersion = false;
						// The exception is rethrown and reaches the outer catch, which wraps it as
						// a fault.
						throw;
					}
				}
				// _ModerationStatus 0 is the Approved value, so this branch runs only for
				// already-approved items. It moves them back to Draft, so that editing and
				// re-moderating can proceed.
				if (string.Compare(spItem["_ModerationStatus"].ToString(), 0.ToString(), true, CultureInfo.InvariantCulture) == 0)
				{
					if (spItem.ModerationInformation != null)
					{
						spItem.ModerationInformation.Status = SPModerationStatusType.Draft;
						SharePointHelper.UpdateInternal(spItem, false, true, Guid.Empty, true, false, true, false, false, false, false);
						spItem = parentList.GetItemById(spItem.ID);
					}
					else if (parentList.EnableModeration)
					{
						// When ModerationInformation is null but the list moderates, the raw field
						// is set to 3 (Draft) and saved without creating a version.
						spItem["_ModerationStatus"] = 3;
						spItem.SystemUpdate(false);
						spItem = parentList.GetItemById(spItem.ID);
					}
					// Forces the moderation step near the end to run, so the original status is
					// restored.
					isNewVersion = true;
				}
				if (spItem.File != null && spItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
				{
					LogHelper.LogInfo("File was Checked Out. CheckIn to set properies.", new object[0]);
					try
					{
						SPFile file = spItem.File;
						string checkInComment = spItem.File.CheckInComment;
						if (checkInComment == null)
						{
							checkInComment = "";
						}
						// A checked-out file is checked in as a minor version before any
						// properties are written.
						SharePointHelper.CheckInFile(file, checkInComment, SPCheckinType.MinorCheckIn, true, web.CurrentUser);
					}
					catch (Exception ex2)
					{
						// Only a "Version conflict." message is retried with a plain CheckIn. Any
						// other failure propagates.
						if (ex2.Message == "Version conflict.")
						{
							SPFile conflictFile = spItem.File;
							string conflictComment = spItem.File.CheckInComment;
							if (conflictComment == null)
							{
								conflictComment = "";
							}
							conflictFile.CheckIn(conflictComment, SPCheckinType.MinorCheckIn);
						}
						else
						{
							throw;
						}
					}
					spItem = spItem.File.Item;
				}
				SPPrincipal author = null;
				SPPrincipal editor = null;
				// Values from the properties dictionary can replace the content type, moderation
				// status and comment, author, editor and both dates through the ref parameters.
				SharePointHelper.SetPropertiesFromSourceXml(spItem, accessPropertyBag, properties, ref contentType, ref moderationStatus, ref moderationComment, ref author, ref editor, ref lastModified, ref createdDate, optionUseLinkResolverService);
				// Explicit login names take precedence over anything SetPropertiesFromSourceXml
				// supplied.
				if (!string.IsNullOrEmpty(authorUserLoginName))
				{
					author = SharePointHelper.EnsureSiteUser(web, authorUserLoginName);
				}
				if (!string.IsNullOrEmpty(editorUserLoginName))
				{
					editor = SharePointHelper.EnsureSiteUser(web, editorUserLoginName);
				}
				// Falls back to the item's current Editor and Author when neither source gave one,
				// so the rewrite keeps them.
				if (editor == null && spItem["Editor"] != null)
				{
					editor = SharePointHelper.GetUserByLookupValue(web, spItem["Editor"]);
				}
				if (author == null && spItem["Author"] != null)
				{
					author = SharePointHelper.GetUserByLookupValue(web, spItem["Author"]);
				}
				// Missing dates default to the item's current Created and Modified values.
				if (!createdDate.HasValue)
				{
					createdDate = new DateTime?((DateTime)spItem["Created"]);
				}
				if (!lastModified.HasValue)
				{
					lastModified = new DateTime?((DateTime)spItem["Modified"]);
				}
				string authorLogin = string.Empty;
				string editorLogin = string.Empty;
				// A user contributes its LoginName and a group its Name. Any other principal, or
				// none, leaves an empty string.
				if (author != null)
				{
					if (author is SPUser)
					{
						authorLogin = ((SPUser)author).LoginName;
					}
					else if (author is SPGroup)
					{
						authorLogin = author.Name;
					}
				}
				if (editor != null)
				{
					if (editor is SPUser)
					{
						editorLogin = ((SPUser)editor).LoginName;
					}
					else if (editor is SPGroup)
					{
						editorLogin = editor.Name;
					}
				}
				SPFieldUserValue authorValue = author != null ? new SPFieldUserValue(spItem.Web, author.ID, authorLogin) : null;
				SPFieldUserValue editorValue = editor != null ? new SPFieldUserValue(spItem.Web, editor.ID, editorLogin) : null;
				spItem["Created"] = createdDate ?? spItem["Created"];
				if (editorValue != null)
				{
					// This first pass writes the editor as a bare ID. Later passes write the full
					// SPFieldUserValue.
					spItem["Editor"] = editor.ID;
					if (spItem.Fields.ContainsField("EditorName"))
					{
						spItem["EditorName"] = editorLogin;
					}
				}
				spItem["Modified"] = lastModified;
				SharePointHelper.UpdateItem(spItem);
				// The optional pause separates consecutive saves; zero or a negative value skips
				// it.
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				// Each save is followed by an elevated reload, so the next pass sets fields on the
				// stored state rather than on a stale copy.
				spItem = SharePointHelper.GetItemElevated(spItem.ParentList, spItem.ID);
				if (authorValue != null)
				{
					spItem["Author"] = authorValue;
					if (spItem.Fields.ContainsField("AuthorName"))
					{
						spItem["AuthorName"] = authorLogin;
					}
				}
				if (editorValue != null)
				{
					spItem["Editor"] = editorValue;
					if (spItem.Fields.ContainsField("EditorName"))
					{
						spItem["EditorName"] = editorLogin;
					}
				}
				SharePointHelper.UpdateItem(spItem);
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				spItem = SharePointHelper.GetItemElevated(spItem.ParentList, spItem.ID);
				// Created is written again on its own pass after the author update.
				spItem["Created"] = createdDate;
				SharePointHelper.UpdateItem(spItem);
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				spItem = SharePointHelper.GetItemElevated(spItem.ParentList, spItem.ID);
				// Modified and Editor are set again in a later pass, so the values stored last are
				// the requested ones.
				spItem["Modified"] = lastModified;
				if (editorValue != null)
				{
					spItem["Editor"] = editorValue;
					if (spItem.Fields.ContainsField("EditorName"))
					{
						spItem["EditorName"] = editorLogin;
					}
				}
				SharePointHelper.UpdateItem(spItem);
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				spItem = SharePointHelper.GetItemElevated(spItem.ParentList, spItem.ID);
				// The content type changes only when a target is known, the item has one, and the
				// IDs differ. Modified and Editor are repeated in the same save.
				if (contentType != null && spItem.ContentType != null && contentType.Id != spItem.ContentType.Id)
				{
					spItem["Content Type"] = contentType;
					spItem["ContentTypeId"] = contentType.Id;
					if (editorValue != null)
					{
						spItem["Editor"] = editorValue;
					}
					spItem["Modified"] = lastModified;
					SharePointHelper.UpdateItem(spItem);
					if (pauseMilliseconds > 0)
					{
						Thread.Sleep(pauseMilliseconds);
					}
				}
				// Moderation is reapplied in three cases: the item became a new version, or its
				// status or comment differs from the requested one, or the list uses both
				// moderation and minor versions and the target status is not Draft. The comment
				// comparison ignores case.
				if (isNewVersion
					|| (parentList.EnableModeration && (spItem.ModerationInformation.Status != moderationStatus || string.Compare(moderationComment, spItem.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) != 0))
					|| (parentList.EnableModeration && parentList.EnableMinorVersions && moderationStatus != SPModerationStatusType.Draft))
				{
					try
					{
						spItem = SharePointHelper.GetItemElevated(spItem.ParentList, spItem.ID);
						LogHelper.LogInfo("Moderation - Updating file {0} to status {1}", new object[2]
						{
							(spItem.File != null) ? spItem.File.ServerRelativeUrl : url,
							moderationStatus
						});
						// The boolean flag is true only when the target status is Approved.
						ApplyItemModeration(spItem, moderationStatus == SPModerationStatusType.Approved, moderationStatus, moderationComment, lastModified, editor);
					}
					catch (Exception ex4)
					{
						LogHelper.LogInfo("Error while updating moderation status {0}", new object[1] { ex4 });
						throw;
					}
				}
				LogHelper.LogWithLevel(LogLevel.Debug, StringTable.GetString(25611), new object[1] { url });
			}
			catch (Exception ex3)
			{
				// The list and item name are passed for a validation fault. If that call returns,
				// the error is logged and rethrown as a generic fault.
				SharePointHelper.ThrowListValidationFault(spItem.ParentList.ID, spItem.Name, ex3);
				LogHelper.LogInfo("Error while SetListItemProperties file {0} ListId: {1}, WebUrl: {2}. Error: {3}", new object[4] { url, spItem.ParentList.ID, spItem.Web.Url, ex3 });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex3), ex3.Message);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateItemProperties(string siteUrl, Guid listId, int itemId, Dictionary<string, object> properties)
		{
			// Declared outside the try so the finally block can dispose the web whatever happened.
			SPListItem spItem = null;
			SPWeb webLocal = null;
			try
			{
				LogHelper.LogInfo("UpdateItemProperties start. ItemID: {0}, ListId: {1}, SiteUrl: {2}", new object[3] { itemId, listId, siteUrl });
				webLocal = SharePointHelper.OpenWeb(siteUrl);
				// The item is loaded elevated from the list with the given ID.
				spItem = SharePointHelper.GetItemElevated(webLocal.Lists[listId], itemId);
				LogHelper.LogWithLevel(LogLevel.Verbose, "UpdateItemProperties FaultException. ", new object[0]);
				SetListItemProperties(spItem, null, null, null, null, properties);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Error while updating item properties: {0} {1} {2}. {3}", new object[4] { siteUrl, listId, itemId, ex });
				// Serializing the dictionary can itself fail. The empty catch keeps that from
				// hiding the original exception, which is rethrown below.
				try
				{
					LogHelper.LogInfo("Dictionary details:\n{0}", new object[1] { WCFUtils.Serialize(properties) });
				}
				catch
				{
				}
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				// Disposes the opened web and its site after success or failure.
				SharePointHelper.DisposeWebAndSite(webLocal);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<TSPLanguage> GetLanguages()
		{
			List<TSPLanguage> list = new List<TSPLanguage>();
			try
			{
				LogHelper.LogInfo("Getting languages from GlobalInstalledLanguages.", new object[0]);
				// Each installed language becomes one display-name and LCID pair; with none
				// installed an empty list is returned.
				foreach (SPLanguage item in SPRegionalSettings.GlobalInstalledLanguages)
				{
					list.Add(new TSPLanguage(item.DisplayName, item.LCID));
				}
				LogHelper.LogInfo("Returning {0} languages. ", new object[1] { list.Count });
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get Languages: {0}", new object[1] { ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			return list;
		}

		/// <summary>
		/// Unlike the other operations, this one requires caller impersonation rather than merely
		/// allowing it.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Required)]
		public string CreateSiteCollection(LicenseActionDetails actionDetails, string url, string title, string description, int lcid, SourceSiteCustomMetaData regionalSettings, string webTemplate, string baseTemplateName, string webTemplateFeatureId, string ownerLogin, string ownerName, string ownerEmail, string portalUrl, string portalName, Dictionary<string, string> propertyBag, bool isPublishingInfrastructureActivated, bool isPublishingActivated, bool includeSubSitesInNavigation, bool includePagesInNavigation)
		{
			try
			{
				// The 19 arguments travel positionally in an object array, so their order must
				// match the parameters ProvisionWeb reads.
				ThreadHelper val = new ThreadHelper(new LicenseActionHandler(ProvisionWeb), new object[19]
				{
					actionDetails, url, title, description, lcid, regionalSettings, webTemplate, baseTemplateName, webTemplateFeatureId, ownerLogin,
					ownerName, ownerEmail, portalUrl, portalName, propertyBag, isPublishingInfrastructureActivated, isPublishingActivated, includeSubSitesInNavigation, includePagesInNavigation
				});
				// Start, wait, then ThrowException keeps the call blocking until the worker ends,
				// and surfaces a worker failure before Output is read.
				val.Start();
				val.WaitForThread();
				val.ThrowException();
				// Output is returned as a string, or null if it is not a string.
				return val.Output as string;
			}
			catch (Exception ex)
			{
				// Null text arguments are logged as "null" so the format call receives a value for
				// every placeholder.
				LogHelper.LogInfo("Error while CreateSiteCollection url {0}. {1}", new object[2]
				{
					url ?? "null",
					ex
				});
				LogHelper.LogInfo("Error while CreateSiteCollection webTitle: {0}, webDesc: {1}, lcid: {2}, webTemplate: {3}, ownerLogin: {4}, ownerName: {5}, ownerEmail: {6}", new object[7]
				{
					title ?? "null",
					description ?? "null",
					lcid,
					webTemplate ?? "null",
					ownerLogin,
					ownerName,
					ownerEmail
				});
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}
	}
}
