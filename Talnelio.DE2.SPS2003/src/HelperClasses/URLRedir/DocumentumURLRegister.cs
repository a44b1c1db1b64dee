/*
 * Registers one redirect from a Documentum source item to its migrated SharePoint target through
 * ISPSContentsManager.RegisterItem. The target's type fills in the parent GUID and SharePoint item
 * ID, and the source URL comes from a fixed fallback chain. Each target URL candidate except the
 * last must also pass contentManager.IsValidUrl. Failures are logged and reported as false rather
 * than thrown.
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
	class DocumentumURLRegister : IURLRedirRegister
	{
		/// <summary>
		/// Returns false for a null or non-Documentum source, and otherwise RegisterItem's result.
		/// Any exception is logged and turned into false.
		/// </summary>
		public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
		{
			var registerRequest = new RegisterUrlRequest();

			var parentGuid = string.Empty;

			// This runs before the store check. A Site target whose Parent is not an SPS2003Site
			// keeps an empty parent GUID.
			if (targetItem is SPS2003File)
			{
				parentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
				registerRequest.CommittedItemID = (targetItem as SPS2003File).SpsId;
				registerRequest.IsLeafItem = true;
			}
			else if (targetItem is SPS2003Folder)
			{
				parentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
				// Folders leave IsLeafItem at its default here; it is recomputed from the target
				// type further down.
				registerRequest.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
			}
			else if (targetItem is SPS2003Site)
			{
				var parentSite = targetItem.Parent as SPS2003Site;
				parentGuid = parentSite == null ? string.Empty : parentSite.Guid.ToString();
			}

			if (sourceItem == null || sourceItem.InfoStore.InfoStoreType != InfoStoreType.Documentum)
			{
				return false;
			}

			bool registerItem = false;

			try
			{
				registerRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();

				// Takes the first non-null of the report URL, open-command URL, href property and
				// Url. If all are null, SourceItemId is left unset.
				if (sourceItem.UrlForReports != null)
				{
					registerRequest.SourceItemId = sourceItem.UrlForReports;
				}
				else if (sourceItem.UrlForOpenCommand != null)
				{
					registerRequest.SourceItemId = sourceItem.UrlForOpenCommand;
				}
				else if (sourceItem.Properties["href"] != null)
				{
					registerRequest.SourceItemId = sourceItem.Properties["href"].ToString();
				}
				else if (sourceItem.Url != null)
				{
					registerRequest.SourceItemId = sourceItem.Url;
				}

				// Each earlier candidate must be non-null and accepted by IsValidUrl. Url is taken
				// without validation as the last resort, so TargetItemId stays unset only when
				// every candidate fails.
				if (targetItem.UrlForReports != null && contentManager.IsValidUrl(targetItem.UrlForReports))
				{
					registerRequest.TargetItemId = targetItem.UrlForReports;
				}
				else if (targetItem.UrlForOpenCommand != null && contentManager.IsValidUrl(targetItem.UrlForOpenCommand))
				{
					registerRequest.TargetItemId = targetItem.UrlForOpenCommand;
				}
				else if (targetItem.Properties["href"] != null && contentManager.IsValidUrl(targetItem.Properties["href"].ToString()))
				{
					registerRequest.TargetItemId = targetItem.Properties["href"].ToString();
				}
				else if (targetItem.Url != null)
				{
					registerRequest.TargetItemId = targetItem.Url;
				}

				// A target without a parent registers an empty parent ID instead of throwing.
				registerRequest.TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url;

				registerRequest.IsLeafItem = targetItem is SPS2003File;

				registerRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;

				// Asks for a URL map entry, as the Confluence and eRoom registrars do; the FileNet
				// and Google ones set this to false.
				registerRequest.IsURLMapRegisterRequired = true;

				registerRequest.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

				System.Collections.Generic.List<RegisterUrlRequest> itemUrlList = new System.Collections.Generic.List<RegisterUrlRequest>(1);

				registerRequest.ParentGuid = parentGuid;

				registerRequest.ItemName = targetItem.Name;
				if (targetItem is SPS2003Wss)
				{
					registerRequest.ItemName = targetItem.DisplayName;
				}

				itemUrlList.Add(registerRequest);

				registerItem = contentManager.RegisterItem(itemUrlList.ToArray(), sourceItem.Url);
			}
			catch (Exception ex)
			{
				// Logs with the target Url and swallows the exception, so registerItem stays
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
