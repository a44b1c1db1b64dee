/*
 * Registers redirects in the link resolver service from a Confluence source item to the SharePoint
 * item it was migrated to. RegisterToRedirectorService uses the target's type to get a parent GUID
 * and item ID. It then picks a source URL and a target URL from fallback chains and sends up to
 * three RegisterUrlRequest records in one ISPSContentsManager.RegisterItem call.
 * GetValidTargetItemUrlForFile supplies viewer-style target URLs for some file types.
 * UnRegisterFromRedirectorService removes records, and GetAllAssociatedUrlsOfItem builds requests,
 * in the shape that method takes, from the source's liveLinkId and downloadUrl properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.SPS2003;
using Talnelio.Common.SPS2007LinkResolverService;
using System.Security.Cryptography;
using System.Web;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
	public class ConfluenceURLRegister : IURLRedirRegister, IURLRedirUnRegister
	{
		/// <summary>
		/// Returns false when the source is null or not from a Confluence store. Otherwise it
		/// returns true once RegisterItem has been called, whatever that call reports. Any
		/// exception is logged and rethrown.
		/// </summary>
		public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
		{
			// isPage makes registration depend on the target being the last version, and
			// isCalendarFolder adds an extra calendar-view record further down.
			bool isPage			= false;
			bool isCalendarFolder = false;
			var registerRequest = new RegisterUrlRequest();

			var parentGuid = string.Empty;

			// Only files are leaf items; folders and sites register as containers. A target of any
			// other type leaves parentGuid empty and CommittedItemID unset.
			if (targetItem is SPS2003File)
			{
				parentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
				registerRequest.CommittedItemID = (targetItem as SPS2003File).SpsId;
				registerRequest.IsLeafItem = true;
				isPage = (targetItem as SPS2003File).IsPage;
			}
			else if (targetItem is SPS2003Folder)
			{
				parentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
				registerRequest.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
				registerRequest.IsLeafItem = false;
				// The calendar check reads the source item's itemType, not the target's, and
				// ignores case.
				object itemType = sourceItem.Properties.GetPropertyValueByName("itemType");
				if (itemType != null)
				{
					isCalendarFolder = itemType.ToString().Equals("CalendarFolder", StringComparison.OrdinalIgnoreCase);
				}
				
			}
			else if (targetItem is SPS2003Site)
			{
				// A site takes its parent site's GUID, or an empty string when Parent is not an
				// SPS2003Site.
				parentGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
				registerRequest.IsLeafItem = false;
			}

			// This check comes after the target-type branches, so GetParentList still runs for
			// sources that are then rejected.
			if (sourceItem == null || sourceItem.InfoStore.InfoStoreType != InfoStoreType.Confluence)
			{
				return false;
			}

			try
			{
				registerRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();

				registerRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;

				string srcItemUrl = string.Empty;
				// A non-null itemUrl property wins, then the report URL, open-command URL, href
				// property and plain Url in that order. If all are null, srcItemUrl stays empty.
				var firstOrDefaults = sourceItem.Properties.FirstOrDefault(x => x.Key.Name == "itemUrl");
				if (firstOrDefaults.Value != null)
				{
					srcItemUrl = sourceItem.Properties.GetPropertyValueByName("itemUrl").ToString();
				}
				else if (sourceItem.UrlForReports != null)
				{
					srcItemUrl = sourceItem.UrlForReports;
				}
				else if (sourceItem.UrlForOpenCommand != null)
				{
					srcItemUrl = sourceItem.UrlForOpenCommand;
				}
				else if (sourceItem.Properties["href"] != null)
				{
					srcItemUrl = sourceItem.Properties["href"].ToString();
				}
				else if (sourceItem.Url != null)
				{
					srcItemUrl = sourceItem.Url;
				}

				// Drops the fragment, so a/b#c becomes a/b.
				if (srcItemUrl.Contains("#"))
				{
					srcItemUrl = srcItemUrl.Split('#').First();
				}

				// The value kept is the one from Uri.UnescapeDataString, which decodes percent
				// escapes but leaves '+' as it is.
				registerRequest.SourceItemId = System.Web.HttpUtility.UrlDecode(srcItemUrl);
				registerRequest.SourceItemId = Uri.UnescapeDataString(srcItemUrl);

				var targetUrl = string.Empty;

				// With the migration API option on, an Office, pdf or yaml file gets its viewer
				// URL. Anything else falls back to the target's Url, or stays empty if that is
				// null.
				if (Options.OptionMigrationApi_IsUsing)
				{
					var validUrl = GetValidTargetItemUrlForFile(targetItem);
					if (string.IsNullOrEmpty(validUrl))
					{
						if (targetItem.Url != null)
						{
							targetUrl = targetItem.Url;
						}
					}
					else
					{
						targetUrl = validUrl;
					}
				}
				else
				{
					// Without the migration API, a source name containing a dot is treated as a
					// file. Its EncodedAbsUrl is preferred, then the viewer URL, then Url.
					if (sourceItem.Name.Contains("."))
					{
						var encodedAbsUrlObj = targetItem.Properties["EncodedAbsUrl"];
						if (encodedAbsUrlObj != null)
						{
							targetUrl = encodedAbsUrlObj.ToString();
						}
						else
						{
							var validUrl = GetValidTargetItemUrlForFile(targetItem);
							if (string.IsNullOrEmpty(validUrl))
							{
								targetUrl = targetItem.Url;
							}
							else
							{
								targetUrl = validUrl;
							}
						}
					}
					else if (targetItem.UrlForOpenCommand != null)
					{
						targetUrl = targetItem.UrlForOpenCommand;
					}
					else if (targetItem.UrlForReports != null)
					{
						targetUrl = targetItem.UrlForReports;
					}
					else if (targetItem.UrlForOpenCommand != null)
					{
						targetUrl = targetItem.UrlForOpenCommand;
					}
					else if (targetItem.Properties["href"] != null)
					{
						targetUrl = targetItem.Properties["href"].ToString();
					}
					else if (targetItem.Url != null)
					{
						targetUrl = targetItem.Url;
					}

					// Items in a discussion-board list use their plain Url, replacing whatever the
					// chain above chose.
					var parentItem = targetItem.Parent as SPS2003BaseList;
					if (parentItem != null && parentItem.BaseType == (int)SPBaseType.DiscussionBoard)
					{
						targetUrl = targetItem.Url;
					}
				}

				// Both target URLs are stored unescaped. A null Parent throws here and takes the
				// logging-and-rethrow path.
				registerRequest.TargetItemId = System.Uri.UnescapeDataString(targetUrl);
				registerRequest.TargetParentId = System.Uri.UnescapeDataString(targetItem.Parent.Url);

				registerRequest.ParentGuid = parentGuid;
				// Local time to the minute, in the fixed yyyy/MM/dd HH:mm form.
				registerRequest.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

				registerRequest.ItemName = targetItem.Name;

				// Wss targets use their display name instead of Name.
				if (targetItem is SPS2003Wss)
				{
					registerRequest.ItemName = targetItem.DisplayName;
				}

				registerRequest.IsURLMapRegisterRequired = true;

				var resultList = new System.Collections.Generic.List<RegisterUrlRequest>(1);

				// 如果是页面，必须是最后一个版本
				if (!isPage || (isPage && targetItem.IsLastVersion))
				{
					resultList.Add(registerRequest);
				}

				// A calendar folder gets a second record that copies the main request's fields and
				// appends /calendar.aspx to both IDs, so the calendar view URL redirects too.
				if (isCalendarFolder)
				{
					// 日历视图
					var r = new RegisterUrlRequest();
					r.ParentGuid = parentGuid;
					r.IsLeafItem = registerRequest.IsLeafItem;
					r.IsURLMapRegisterRequired = registerRequest.IsURLMapRegisterRequired;
					r.CommittedItemID = registerRequest.CommittedItemID;
					r.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
					r.ItemName = targetItem.Name;
					r.EcmType = registerRequest.EcmType;
					r.SourceItemId = registerRequest.SourceItemId + "/calendar.aspx";
					r.TargetItemId = registerRequest.TargetItemId + "/calendar.aspx";
					r.TargetParentId = registerRequest.TargetParentId;
					r.CommittedItemUniqueID = registerRequest.CommittedItemUniqueID;
					resultList.Add(r);
				}

				// A leaf that passes the same last-version rule gets a clone whose source ID is
				// the URL-decoded sourceitemUrl property when present. Without that property the
				// clone repeats the main request. A file therefore yields two records, and a page
				// that is not the last version yields none.
				if (registerRequest.IsLeafItem && (!isPage || targetItem.IsLastVersion))
				{
					RegisterUrlRequest clone = (RegisterUrlRequest)registerRequest.Clone();
					var sourcItemUrlObj = sourceItem.Properties.GetPropertyValueByName("sourceitemUrl");
					if (sourcItemUrlObj != null)
					{
						clone.SourceItemId = System.Web.HttpUtility.UrlDecode(sourcItemUrlObj.ToString());
					}
					resultList.Add(clone);
				}

				// The whole list goes in one call keyed by the unescaped source Url, even when the
				// list is empty.
				contentManager.RegisterItem(resultList.ToArray(), Uri.UnescapeDataString(sourceItem.Url));
			}
			catch (Exception ex)
			{
				// Logs the failure, then the inner exception's message when there is one
				// (otherwise the outer one), and rethrows the original exception.
				Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to register the item '{0}' to the Link Resolver Service.", sourceItem.Url, ex);

				Exception tempEx = ex;
				if (ex.InnerException != null)
				{
					tempEx = ex.InnerException;
				}
				Log.WriteLine(LogLevel.FatalError, this, tempEx.Message, tempEx);
				throw;
			}

			return true;
		}

		private static string DecodeURL(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return String.Empty;
			}

			return url.Replace("+", " ").Replace("%20", " ");
		}

		/// <summary>
		/// Returns an empty string unless File Type matches one of the listed extensions exactly
		/// and UniqueId is present. Office types map to the Doc.aspx page under the first
		/// SPS2003Site in Ancestors, with the ID wrapped in percent-encoded braces: uniqueId abc
		/// gives site.Url + /_layouts/15/Doc.aspx?sourcedoc=%7Babc%7D. pdf and yaml files append
		/// ?uniqueid=abc to the item's own Url.
		/// </summary>
		private static string GetValidTargetItemUrlForFile(InfoItem targetItem)
		{
			var fileType = String.Empty;
			object fileTypeObj = targetItem.Properties.GetPropertyValueByName("File Type");
			if (fileTypeObj != null)
			{
				fileType = fileTypeObj.ToString();
			}

			if (!String.IsNullOrEmpty(fileType))
			{
				if (fileType == "xls" || fileType == "doc" || fileType == "ppt" || fileType == "xlsx" || fileType == "docx" || fileType == "pptx" || fileType == "pdf" || fileType == "yaml")
				{
					var uniqueId = string.Empty;
					var uniqueIdObj = targetItem.Properties.GetPropertyValueByName("UniqueId");
					if (uniqueIdObj != null)
					{
						uniqueId = uniqueIdObj.ToString();
					}

					if (!string.IsNullOrEmpty(uniqueId))
					{
						SPS2003Site site = null;
						foreach (InfoItem infoItem in targetItem.Ancestors)
						{
							if (infoItem is SPS2003Site)
							{
								site = infoItem as SPS2003Site;
								break;
							}
						}

						if (fileType == "xls" || fileType == "doc" || fileType == "ppt" || fileType == "xlsx" || fileType == "docx" || fileType == "pptx")
						{
							return (site.Url + "/_layouts/15/Doc.aspx?sourcedoc=%7B" + uniqueId + "%7D");
						}
						else if (fileType == "pdf" || fileType == "yaml")
						{
							return (targetItem.Url + "?uniqueid=" + uniqueId);
						}
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Uses the same report, open-command, href and Url chain as the source lookup above,
		/// without the itemUrl step. Returns an empty string when every candidate is null.
		/// </summary>
		protected static string GetItemUrl(InfoItem item)
		{
			var itemUrl = String.Empty;

			if (item.UrlForReports != null)
			{
				itemUrl = item.UrlForReports;
			}
			else if (item.UrlForOpenCommand != null)
			{
				itemUrl = item.UrlForOpenCommand;
			}
			else if (item.Properties["href"] != null)
			{
				itemUrl = item.Properties["href"].ToString();
			}
			else if (item.Url != null)
			{
				itemUrl = item.Url;
			}

			return itemUrl;
		}

		/// <summary>
		/// Sends all the requests in one call keyed by the source Url. Returns true when no
		/// exception occurs; on failure it logs and rethrows.
		/// </summary>
		public bool UnRegisterFromRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, System.Collections.Generic.List<RegisterUrlRequest> itemUrls)
		{
			try
			{
				contentManager.UnRegisterItem(itemUrls.ToArray(), sourceItem.Url);
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, ex);

				Exception tempEx = ex;
				if (ex.InnerException != null)
				{
					tempEx = ex.InnerException;
				}
				Log.WriteLine(LogLevel.FatalError, this, tempEx.Message, tempEx);
				throw;
			}

			return true;
		}

		/// <summary>
		/// Returns null for a null source. Otherwise it builds one request for each non-null
		/// liveLinkId and downloadUrl property, holding the store type, that value as source ID and
		/// the parent's Url. For example, a source with only downloadUrl set gives a one-element
		/// list.
		/// </summary>
		public List<RegisterUrlRequest> GetAllAssociatedUrlsOfItem(InfoItem sourceItem)
		{
			if (sourceItem == null)
				return null;
			try
			{
				object objSourceInfo = sourceItem.Properties["liveLinkId"];
				object objSourceInfoDownLoadUrl = sourceItem.Properties["downloadUrl"];
				return new[] { objSourceInfo, objSourceInfoDownLoadUrl }.Where(sourceInfo => sourceInfo != null).Select(sourceInfo =>
						new RegisterUrlRequest { EcmType = sourceItem.InfoStore.InfoStoreType.ToString(), SourceItemId = sourceInfo.ToString(), TargetParentId = ((InfoItem)sourceItem.Parent).Url }).ToList();
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, ex);

				Exception tempEx = ex;
				if (ex.InnerException != null)
				{
					tempEx = ex.InnerException;
				}
				Log.WriteLine(LogLevel.FatalError, this, tempEx.Message, tempEx);
				throw;
			}
		}
	}
}
