/*
 * Registers one redirect from a Google source item to its migrated SharePoint target. The target's
 * type supplies the parent GUID and item ID. Source and target IDs come from the first non-null of
 * the report URL, open-command URL, href property and Url, and one request is passed to
 * ISPSContentsManager.RegisterItem. No URL map entry is requested, and any error is logged and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
	class GoogleURLRegister : IURLRedirRegister
	{
		/// <summary>
		/// Returns false for a null or non-Google source. Otherwise it returns RegisterItem's
		/// result, or false when an exception was caught.
		/// </summary>
		public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
		{
			var itemUrl = new RegisterUrlRequest();

			var parentGuid = string.Empty;

			// The target type is examined before the source-store check; a Site whose Parent is
			// not an SPS2003Site keeps an empty parent GUID.
			if (targetItem is SPS2003File)
			{
				parentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
				itemUrl.CommittedItemID = (targetItem as SPS2003File).SpsId;
				itemUrl.IsLeafItem = true;
			}
			else if (targetItem is SPS2003Folder)
			{
				parentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
				itemUrl.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
			}
			else if (targetItem is SPS2003Site)
			{
				parentGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
			}

			if (sourceItem == null || sourceItem.InfoStore.InfoStoreType != InfoStoreType.Google)
			{
				return false;
			}

			bool registerItem = false;

			try
			{
				itemUrl.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();

				// If all source candidates are null, SourceItemId is left unset.
				if (sourceItem.UrlForReports != null)
				{
					itemUrl.SourceItemId = sourceItem.UrlForReports;
				}
				else if (sourceItem.UrlForOpenCommand != null)
				{
					itemUrl.SourceItemId = sourceItem.UrlForOpenCommand;
				}
				else if (sourceItem.Properties["href"] != null)
				{
					itemUrl.SourceItemId = sourceItem.Properties["href"].ToString();
				}
				else if (sourceItem.Url != null)
				{
					itemUrl.SourceItemId = sourceItem.Url;
				}

				// Target candidates are used without URL validation; the first non-null one wins.
				if (targetItem.UrlForReports != null)
				{
					itemUrl.TargetItemId = targetItem.UrlForReports;
				}
				else if (targetItem.UrlForOpenCommand != null)
				{
					itemUrl.TargetItemId = targetItem.UrlForOpenCommand;
				}
				else if (targetItem.Properties["href"] != null)
				{
					itemUrl.TargetItemId = targetItem.Properties["href"].ToString();
				}
				else if (targetItem.Url != null)
				{
					itemUrl.TargetItemId = targetItem.Url;
				}

				// A target without a parent gets an empty parent ID.
				itemUrl.TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url;

				// Recomputed from the type: only files are leaf items.
				itemUrl.IsLeafItem = targetItem is SPS2003File;

				itemUrl.CommittedItemUniqueID = targetItem.InfoItemUniqueId;

				// Google items register without a URL map entry.
				itemUrl.IsURLMapRegisterRequired = false;

				System.Collections.Generic.List<RegisterUrlRequest> itemUrlList = new System.Collections.Generic.List<RegisterUrlRequest>(1);

				itemUrl.ParentGuid = parentGuid;
				itemUrl.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

				itemUrl.ItemName = targetItem.Name;

				if (targetItem is SPS2003Wss)
				{
					itemUrl.ItemName = targetItem.DisplayName;
				}

				itemUrlList.Add(itemUrl);

				registerItem = contentManager.RegisterItem(itemUrlList.ToArray(), sourceItem.Url);
			}
			catch (Exception ex)
			{
				// Logs with the target Url and swallows the exception, leaving registerItem false.
				Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to register the item '{0}' to the Link Resolver Service.", targetItem.Url, ex);

				Exception tempEx = ex;
				if (ex.InnerException != null)
				{
					tempEx = ex.InnerException;
				}
				Log.WriteLine(LogLevel.FatalError, this, tempEx.Message, tempEx);
			}

			return registerItem;
		}
	}
}
