/*
 * Applies stored metadata to a SharePoint list item: creation and modification dates, author and
 * editor, content type and moderation state. It also exposes WCF operations that update an item
 * found by site URL, list and item id, list the farm's installed languages, and create a site
 * collection on a worker thread. SetListItemProperties first loosens the item's state by taking it
 * offline, turning an approved item into a draft and checking it in. It then resolves the target
 * users and writes the fields over several update rounds, reloading the item between rounds, and
 * finally reapplies moderation through UpdateListItem. Each operation logs its failures and
 * rethrows them to the caller as FaultException<ExceptionDetail>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Newtonsoft.Json;
using System.Threading;
using System.DirectoryServices;
using System.Security.Principal;
using Microsoft.Office.InfoPath.Server.Administration;
using Talnelio.Common.Threading;
using Talnelio.Common;
using System.IO;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		/// <summary>
		/// Values passed in as arguments take priority over values from
		/// DeployerHelpers.RetrieveAuthor, which take priority over the item's current Author,
		/// Editor, Created and Modified. A null or empty login name, or a null date, falls through
		/// to the next source.
		/// </summary>
		public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties, bool accessPropertyBag, bool optionUseLinkResolverService)
		{
			SPWeb spWeb = null;
			SPList parentList = null;
			// Set when the item's moderation state was changed on the way in (taken offline or set
			// to draft). It forces moderation to be reapplied at the end even if the status
			// otherwise looks unchanged.
			bool flag = false;
			SPContentType sPContentType = null;
			// Defaults to Approved, so an item without ModerationInformation is treated as
			// approved unless RetrieveAuthor supplies another status.
			var moderationStatus = SPModerationStatusType.Approved;
			string moderationComment = null;
			SPPrincipal spPrincipal = null;
			SPPrincipal spPrincipal2 = null;
			// Captured before spItem is reassigned, so log messages keep the URL the call started
			// with.
			string serverRelativeUrl = spItem.Url;

			try
			{
				LogHelper.LogInfo("Updating source item properties. Url: [{0}], List: [{1}], Item: [{2}]", new object[] { spItem.Web.Url, spItem.ParentList.ID, spItem.ID });
				spWeb = spItem.Web;
				parentList = spItem.ParentList;
				sPContentType = spItem.ContentType;
				// The status and comment are read before any state change, so the original
				// moderation state can be restored later.
				if (spItem.ModerationInformation != null)
				{
					moderationStatus = spItem.ModerationInformation.Status;
					moderationComment = spItem.ModerationInformation.Comment;
					LogHelper.LogInfo("Moderation status for item zero version: [{0}]", new object[] { moderationStatus });
				}
				if (DeployerHelpers.IsPublishPending(spItem))
				{
					try
					{
						LogHelper.LogInfo("Taking item offline", new object[0]);
						// After TakeOffline the item is re-read from its file. Any failure is
						// logged and rethrown to the outer handler.
						spItem.File.TakeOffline();
						spItem = spItem.File.Item;
						flag = true;
					}
					catch (Exception ex)
					{
						LogHelper.LogInfo("Failed to take item offline, reason: [{0}]", new object[] { ex });
						flag = false;
						throw;
					}
				}
				// Compares the stored moderation status as text against "0", the numeric value of
				// SPModerationStatusType.Approved. A match means the item is approved and is moved
				// to Draft before it is edited.
				if (string.Compare(spItem[SPBuiltInFieldId._ModerationStatus].ToString(), 0.ToString(), true, CultureInfo.InvariantCulture) == 0)
				{
					if (spItem.ModerationInformation != null)
					{
						spItem.ModerationInformation.Status = SPModerationStatusType.Draft;
						DeployerHelpers.UpdateInternal(spItem, false, true, Guid.Empty, true, false, true, false, false, false, false);
						// Both branches reload the item by id so later writes start from the saved
						// draft state.
						spItem = parentList.GetItemById(spItem.ID);
					}
					else if (parentList.EnableModeration)
					{
						spItem[SPBuiltInFieldId._ModerationStatus] = (int)SPModerationStatusType.Draft;
						spItem.SystemUpdate(false);
						spItem = parentList.GetItemById(spItem.ID);
					}
					flag = true;
				}
				// A checked-out file is checked in as a minor version, keeping its existing
				// comment or using an empty one.
				if (spItem.File != null && spItem.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
				{
					LogHelper.LogInfo("Checing in source item.", new object[0]);
					try
					{
						DeployerHelpers.CheckinFile(spItem.File, spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn, true, spWeb.CurrentUser);
					}
					catch (Exception ex2)
					{
						// Only this exact message triggers a direct SPFile.CheckIn as a fallback.
						// Any other error propagates to the outer handler.
						if (ex2.Message == "File does not exist.")
						{
							spItem.File.CheckIn(spItem.File.CheckInComment ?? "", SPCheckinType.MinorCheckIn);
						}
						else
						{
							throw;
						}
					}
					spItem = spItem.File.Item;
				}
				// The ref arguments let the helper replace the content type, moderation status and
				// comment, both principals and both dates. That is why the explicit login names
				// are resolved afterwards: they override whatever it found.
				DeployerHelpers.RetrieveAuthor(spItem, accessPropertyBag, properties, ref sPContentType, ref moderationStatus, ref moderationComment, ref spPrincipal, ref spPrincipal2, ref lastModified, ref createdDate, optionUseLinkResolverService);
				if (!string.IsNullOrEmpty(authorUserLoginName))
				{
					spPrincipal = DeployerHelpers.EnsureSiteUser(spWeb, authorUserLoginName);
				}
				if (!string.IsNullOrEmpty(editorUserLoginName))
				{
					spPrincipal2 = DeployerHelpers.EnsureSiteUser(spWeb, editorUserLoginName);
				}
				if (spPrincipal2 == null && spItem[SPBuiltInFieldId.Editor] != null)
				{
					spPrincipal2 = DeployerHelpers.ResolveUserFromLookup(spWeb, spItem[SPBuiltInFieldId.Editor]);
				}
				if (spPrincipal == null && spItem[SPBuiltInFieldId.Author] != null)
				{
					spPrincipal = DeployerHelpers.ResolveUserFromLookup(spWeb, spItem[SPBuiltInFieldId.Author]);
				}
				// Missing dates default to the item's current values, so the later rounds write
				// back the same dates instead of the time of the save.
				if (!createdDate.HasValue)
				{
					createdDate = (DateTime)spItem["Created"];
				}
				if (!lastModified.HasValue)
				{
					lastModified = (DateTime)spItem["Modified"];
				}
				string text = string.Empty;
				string text2 = string.Empty;
				// The display text is the login name for a user, the name for a group, and stays
				// empty for any other principal type.
				if (spPrincipal != null)
				{
					if (spPrincipal as SPUser != null)
					{
						text = ((SPUser)spPrincipal).LoginName;
					}
					else if (spPrincipal as SPGroup != null)
					{
						text = spPrincipal.Name;
					}
				}
				if (spPrincipal2 != null)
				{
					if (spPrincipal2 as SPUser != null)
					{
						text2 = ((SPUser)spPrincipal2).LoginName;
					}
					else if (spPrincipal2 as SPGroup != null)
					{
						text2 = spPrincipal2.Name;
					}
				}
				// A null value here means that user field is left untouched in every later round.
				SPFieldUserValue fieldValueAuthor = ((spPrincipal != null) ? new SPFieldUserValue(spItem.Web, spPrincipal.ID, text) : null);
				SPFieldUserValue fieldValueEditor = ((spPrincipal2 != null) ? new SPFieldUserValue(spItem.Web, spPrincipal2.ID, text2) : null);

				spItem[SPBuiltInFieldId.Created] = createdDate.HasValue ? (object)createdDate.Value : spItem[SPBuiltInFieldId.Created];
				if (fieldValueEditor != null)
				{
					// The first round writes the editor as a bare id. Later rounds write the full
					// SPFieldUserValue.
					spItem[SPBuiltInFieldId.Editor] = spPrincipal2.ID;
					if (spItem.Fields.ContainsField("Modified By"))
					{
						spItem["Modified By"] = text2;
					}
				}

				spItem[SPBuiltInFieldId.Modified] = lastModified;
				DeployerHelpers.ApplyItemUpdate(spItem);
				// pauseMilliseconds is read on each round. When it is zero or negative, no pause
				// is made between saves.
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				// Each round reloads the item through GetItemElevated, so the next write applies
				// to the saved state rather than the previous object.
				spItem = DeployerHelpers.GetItemElevated(spItem.ParentList, spItem.ID);
				if (fieldValueAuthor != null)
				{
					spItem[SPBuiltInFieldId.Author] = fieldValueAuthor;
					if (spItem.Fields.ContainsField("Created By"))
					{
						spItem["Created By"] = text;
					}
				}
				if (fieldValueEditor != null)
				{
					spItem[SPBuiltInFieldId.Editor] = fieldValueEditor;
					if (spItem.Fields.ContainsField("Modified By"))
					{
						spItem["Modified By"] = text2;
					}
				}
				DeployerHelpers.ApplyItemUpdate(spItem);
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				spItem = DeployerHelpers.GetItemElevated(spItem.ParentList, spItem.ID);
				// Created is written again in its own round, and Modified together with Editor in
				// the round after.
				spItem[SPBuiltInFieldId.Created] = createdDate;
				DeployerHelpers.ApplyItemUpdate(spItem);
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				spItem = DeployerHelpers.GetItemElevated(spItem.ParentList, spItem.ID);
				spItem[SPBuiltInFieldId.Modified] = lastModified;
				if (fieldValueEditor != null)
				{
					spItem[SPBuiltInFieldId.Editor] = fieldValueEditor;
					if (spItem.Fields.ContainsField("Modified By"))
					{
						spItem["Modified By"] = text2;
					}
				}
				DeployerHelpers.ApplyItemUpdate(spItem);
				if (pauseMilliseconds > 0)
				{
					Thread.Sleep(pauseMilliseconds);
				}
				spItem = DeployerHelpers.GetItemElevated(spItem.ParentList, spItem.ID);
				// The original content type is restored only when both content types are known and
				// their ids differ. Editor and Modified are set in the same save so that save
				// keeps them.
				if (sPContentType != null && spItem.ContentType != null && sPContentType.Id != spItem.ContentType.Id)
				{
					spItem[SPBuiltInFieldId.ContentType] = sPContentType;
					spItem[SPBuiltInFieldId.ContentTypeId] = sPContentType.Id;
					if (fieldValueEditor != null)
					{
						spItem[SPBuiltInFieldId.Editor] = fieldValueEditor;
					}
					spItem[SPBuiltInFieldId.Modified] = lastModified;
					DeployerHelpers.ApplyItemUpdate(spItem);
					if (pauseMilliseconds > 0)
					{
						Thread.Sleep(pauseMilliseconds);
					}
				}
				// Moderation is reapplied when the flag is set. It is also reapplied when
				// moderation is on and the status or comment (compared case-insensitively)
				// differs, or when moderation is off but minor versions are on and the target
				// status is not Draft. Example: an approved item demoted to Draft sets the flag,
				// so UpdateListItem runs with approve true and status Approved.
				if (flag || (parentList.EnableModeration ? (spItem.ModerationInformation.Status != moderationStatus || string.Compare(moderationComment, spItem.ModerationInformation.Comment ?? string.Empty, true, CultureInfo.InvariantCulture) != 0) : (parentList.EnableMinorVersions && moderationStatus != SPModerationStatusType.Draft)))
				{
					try
					{
						spItem = DeployerHelpers.GetItemElevated(spItem.ParentList, spItem.ID);
						LogHelper.LogInfo("Applying moderation information: [{0}], status: [{1}].", new object[] { (spItem.File != null) ? spItem.File.ServerRelativeUrl : serverRelativeUrl, moderationStatus });
						UpdateListItem(spItem, moderationStatus == SPModerationStatusType.Approved, moderationStatus, moderationComment, lastModified, spPrincipal2);
					}
					catch (Exception ex3)
					{
						LogHelper.LogInfo("Failed to apply moderation info, reason: [{0}]", new object[] { ex3 });
						throw;
					}
				}
				LogLevel severity = LogLevel.Detailed;
				string msg = "Finished updating source item: [{0}].";
				object[] array = new object[1];
				array[0] = serverRelativeUrl;
				LogHelper.LogWithLevel(severity, msg, array);
			}
			catch (Exception ex4)
			{
				// The validation handler and the log see the item as last reassigned, not
				// necessarily the original object.
				DeployerHelpers.HandleValidationError(spItem.ParentList.ID, spItem.Name, ex4);
				LogHelper.LogInfo("Failed to update source item: [{0}], List ID: [{1}], Web: [{2}], reason: [{3}].", new object[] { serverRelativeUrl, spItem.ParentList.ID, spItem.Web.Url, ex4 });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex4), ex4.Message);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateItemProperties(string siteUrl, Guid listId, int itemId, Dictionary<string, object> properties)
		{
			SPListItem spListItem = null;
			SPWeb sPWeb = null;
			try
			{
				LogHelper.LogInfo("Updating item. Id: [{0}], Parent List: [{1}], Url: [{2}].", new object[] { itemId, listId, siteUrl });
				sPWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
				spListItem = DeployerHelpers.GetItemElevated(sPWeb.Lists[listId], itemId);
				LogHelper.LogWithLevel(LogLevel.Verbose, "Url is locked. Url: [{0}]", new object[0]);
				// No dates or login names are passed, so they come from the properties through
				// RetrieveAuthor or from the item's current values.
				SetListItemProperties(spListItem, null, null, null, null, properties);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to update source item. Url: [{0}], List: [{1}]. Item: [{2}], reason: [{3}].", new object[] { siteUrl, listId, itemId, ex });
				// Serializing the properties is best effort. A serialization failure is swallowed
				// so the original exception is still the one returned as a fault.
				try
				{
					LogHelper.LogInfo("Item properties: [{0}]", new object[] { Talnelio.Common.WCFUtils.Serialize(properties) });
				}
				catch
				{
				}
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(sPWeb);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<TSPLanguage> GetLanguages()
		{
			// Holds one entry per farm-installed language with its display name and LCID. It is
			// empty if none are enumerated.
			List<TSPLanguage> list = new List<TSPLanguage>();
			try
			{
				LogHelper.LogInfo("", new object[0]);
				foreach (SPLanguage installedLanguage in SPRegionalSettings.GlobalInstalledLanguages)
				{
					list.Add(new TSPLanguage(installedLanguage.DisplayName, installedLanguage.LCID));
				}
				LogHelper.LogInfo("Returned [{0}] site languages", new object[] { list.Count });
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get languages, reason: [{0}]", new object[] { ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			return list;
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Required)]
		public string CreateSiteCollection(LicenseActionDetails actionDetails, string url, string title, string description, int lcid, SourceSiteCustomMetaData regionalSettings, string webTemplate, string baseTemplateName, string webTemplateFeatureId, string ownerLogin, string ownerName, string ownerEmail, string portalUrl, string portalName, Dictionary<string, string> propertyBag, bool isPublishingInfrastructureActivated, bool isPublishingActivated, bool includeSubSitesInNavigation, bool includePagesInNavigation)
		{
			try
			{
				// Arguments are packed in the order DeploySite receives them through the
				// CreateSiteCollectionWorker delegate.
				ThreadHelper threadHelper = new ThreadHelper(new CreateSiteCollectionWorker(DeploySite), new object[] { actionDetails, url, title, description, lcid, regionalSettings, webTemplate, baseTemplateName, webTemplateFeatureId, ownerLogin, ownerName, ownerEmail, portalUrl, portalName, propertyBag, isPublishingInfrastructureActivated, isPublishingActivated, includeSubSitesInNavigation, includePagesInNavigation });
				// The thread is started, waited on, and then asked to throw its captured
				// exception, in that order, before the output is read.
				threadHelper.Start();
				threadHelper.WaitForThread();
				threadHelper.ThrowException();
				// The output is cast with "as", so a result that is not a string is returned as
				// null.
				return threadHelper.Output as string;
			}
			catch (Exception ex)
			{
				// A null URL, title, description or template is logged as the text "null".
				LogHelper.LogInfo("Error creating site collection", new object[] { (url == null) ? "null" : url, ex });
				LogHelper.LogInfo("Error creating site collection, title: [{0}], description: [{1}], LCID: [{2}], WebTemplate: [{3}], ownerLogin: [{4}], ownerName: [{5}], ownerEmail: [{6}]", new object[] { (title == null) ? "null" : title, (description == null) ? "null" : description, lcid, (webTemplate == null) ? "null" : webTemplate, ownerLogin, ownerName, ownerEmail });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}
	}
}
