/*
 * Registers one redirect from a FileNet source item to its migrated SharePoint target. The
 * target's type gives the parent GUID and item ID. Source and target IDs each take the first
 * non-null of the report URL, open-command URL, href property and Url, and the single request goes
 * to ISPSContentsManager.RegisterItem. The request asks for no URL map entry, and errors are
 * logged and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;

using Talnelio.DE2.SPS2003;
using Talnelio.Common.SPS2007LinkResolverService;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
	class FileNetURLRegister : IURLRedirRegister
	{
		/// <summary>
		/// Returns false for a null or non-FileNet source. Otherwise it returns RegisterItem's
		/// result, or false if an exception was caught.
		/// </summary>
		public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
		{
			var urlItem = new RegisterUrlRequest();

			var parentGuid = string.Empty;

			// The target branch runs before the source check. A Site target whose Parent is not an
			// SPS2003Site keeps an empty parent GUID.
			if (targetItem is SPS2003File)
			{
				parentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
				urlItem.CommittedItemID = (targetItem as SPS2003File).SpsId;
				urlItem.IsLeafItem = true;
			}
			else if (targetItem is SPS2003Folder)
			{
				parentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
				urlItem.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
			}
			else if (targetItem is SPS2003Site)
			{
				var parentSite = targetItem.Parent as SPS2003Site;
				parentGuid = parentSite == null ? string.Empty : parentSite.Guid.ToString();
			}

			if (sourceItem == null || sourceItem.InfoStore.InfoStoreType != InfoStoreType.FileNet)
			{
				return false;
			}

			bool registerItem = false;

			try
			{
				urlItem.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();

				// If every source candidate is null, SourceItemId is left unset.
				if (sourceItem.UrlForReports != null)
				{
					urlItem.SourceItemId = sourceItem.UrlForReports;
				}
				else if (sourceItem.UrlForOpenCommand != null)
				{
					urlItem.SourceItemId = sourceItem.UrlForOpenCommand;
				}
				else if (sourceItem.Properties["href"] != null)
				{
					urlItem.SourceItemId = sourceItem.Properties["href"].ToString();
				}
				else if (sourceItem.Url != null)
				{
					urlItem.SourceItemId = sourceItem.Url;
				}

				// Target candidates are taken without the IsValidUrl checks that the Documentum
				// registrar applies.
				if (targetItem.UrlForReports != null)
				{
					urlItem.TargetItemId = targetItem.UrlForReports;
				}
				else if (targetItem.UrlForOpenCommand != null)
				{
					urlItem.TargetItemId = targetItem.UrlForOpenCommand;
				}
				else if (targetItem.Properties["href"] != null)
				{
					urlItem.TargetItemId = targetItem.Properties["href"].ToString();
				}
				else if (targetItem.Url != null)
				{
					urlItem.TargetItemId = targetItem.Url;
				}

				// A target without a parent gets an empty parent ID.
				urlItem.TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url;

				// Recomputed from the type, so files stay leaf items and every other target
				// registers as a container.
				urlItem.IsLeafItem = targetItem is SPS2003File;

				urlItem.CommittedItemUniqueID = targetItem.InfoItemUniqueId;

				// No URL map entry is requested for FileNet items.
				urlItem.IsURLMapRegisterRequired = false;

				System.Collections.Generic.List<RegisterUrlRequest> itemUrlList = new System.Collections.Generic.List<RegisterUrlRequest>(1);

				urlItem.ParentGuid = parentGuid;
				urlItem.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

				urlItem.ItemName = targetItem.Name;

				if (targetItem is SPS2003Wss)
				{
					urlItem.ItemName = targetItem.DisplayName;
				}

				itemUrlList.Add(urlItem);

				registerItem = contentManager.RegisterItem(itemUrlList.ToArray(), sourceItem.Url);
			}
			catch (Exception ex)
			{
				// Logs with the target Url and swallows the exception, so the method returns
				// false.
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
