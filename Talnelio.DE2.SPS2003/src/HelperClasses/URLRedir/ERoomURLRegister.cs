/*
 * Registers a redirect from an eRoom source item to its migrated SharePoint target, and can
 * unregister such redirects. Unlike the other registrars, it checks the source store first. Its
 * source and target IDs come from GetSourceItemId and GetTargetItemId, which skip empty strings as
 * well as nulls. A source marked as a link file registers its stored URL property instead of its
 * own location. Registration failures go to the debug log and return false; unregistration
 * failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.SPS2003;
using Talnelio.Common.SPS2007LinkResolverService;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
	public class ERoomURLRegister : IURLRedirRegister, IURLRedirUnRegister
	{
		/// <summary>
		/// Returns RegisterItem's result, or false for a null or non-eRoom source or when an
		/// exception is caught.
		/// </summary>
		public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
		{
			if (sourceItem == null || sourceItem.InfoStore.InfoStoreType != InfoStoreType.eRoom)
			{
				return false;
			}

			var registerRequest = new RegisterUrlRequest();

			var parentGuid = string.Empty;
			if (targetItem is SPS2003File file)
			{
				parentGuid = file.GetParentList().Guid.ToString();
				registerRequest.CommittedItemID = file.SpsId;
				registerRequest.IsLeafItem = true;
			}
			else if (targetItem is SPS2003Folder folder)
			{
				parentGuid = folder.GetParentList().Guid.ToString();
				registerRequest.CommittedItemID = folder.SpsId;
			}
			else if (targetItem is SPS2003Site site)
			{
				// A site target uses its own GUID here, not its parent site's as in the other
				// registrars.
				parentGuid = site.Guid.ToString();
			}

			try
			{
				registerRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();

				// Overrides the branch values above, so only files are leaf items.
				registerRequest.IsLeafItem = targetItem is SPS2003File;

				registerRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;

				// A leaf counts as a link file when any property value's text equals LinkFile,
				// ignoring case and whatever its key. For example, a value linkfile under any key
				// qualifies.
				bool isLinkFile = registerRequest.IsLeafItem && sourceItem.Properties.Any(item => string.Equals(item.Value?.ToString(), "LinkFile", StringComparison.OrdinalIgnoreCase));

				registerRequest.SourceItemId = GetSourceItemId(sourceItem, isLinkFile);

				registerRequest.TargetItemId = GetTargetItemId(targetItem);

				// A missing parent gives an empty parent ID.
				registerRequest.TargetParentId = targetItem.Parent?.Url ?? string.Empty;

				registerRequest.ParentGuid = parentGuid;

				registerRequest.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

				registerRequest.ItemName = targetItem.Name;

				if (targetItem is SPS2003Wss)
				{
					registerRequest.ItemName = targetItem.DisplayName;
				}

				registerRequest.IsURLMapRegisterRequired = true;

				// One request is sent, keyed by the source's raw Url.
				return contentManager.RegisterItem(new[] { registerRequest }, sourceItem.Url);
			}
			catch (Exception ex)
			{
				// Failures go to the debug log only, and the method falls through to return false.
				Log.DebugWrite(this, "Failed to register the item '{0}' to the Link Resolver Service.", targetItem.Url, ex);

				var tempEx = ex;
				if (ex.InnerException != null)
				{
					tempEx = ex.InnerException;
				}
				Log.DebugWrite(this, tempEx, tempEx.Message);
			}

			return false;
		}

		/// <summary>
		/// For link files the URL property comes first. Then come href, the report URL,
		/// open-command URL and Url, then URL again for other items, and finally itemUrl. Empty
		/// strings count as missing, so an empty href falls through. Returns an empty string when
		/// no candidate has text.
		/// </summary>
		private static string GetSourceItemId(InfoItem item, bool isLinkFile)
		{
			if (isLinkFile)
			{
				var url = item.Properties["URL"]?.ToString();

				if (!string.IsNullOrEmpty(url))
				{
					return url;
				}
			}

			var href = item.Properties["href"]?.ToString();
			if (!string.IsNullOrEmpty(href))
			{
				return href;
			}
			if (!string.IsNullOrEmpty(item.UrlForReports))
			{
				return item.UrlForReports;
			}
			if (!string.IsNullOrEmpty(item.UrlForOpenCommand))
			{
				return item.UrlForOpenCommand;
			}
			if (!string.IsNullOrEmpty(item.Url))
			{
				return item.Url;
			}

			var url0 = item.Properties["URL"]?.ToString();
			if (!string.IsNullOrEmpty(url0))
			{
				return url0;
			}

			var direct = item.Properties["itemUrl"]?.ToString();
			if (!string.IsNullOrEmpty(direct))
			{
				return direct;
			}

			return string.Empty;
		}

		/// <summary>
		/// Prefers the plain Url, then the report and open-command URLs, then the href, URL,
		/// itemUrl and EncodedAbsUrl properties. Returns the first non-empty one, or an empty
		/// string.
		/// </summary>
		private static string GetTargetItemId(InfoItem item)
		{
			if (!string.IsNullOrEmpty(item.Url))
			{
				return item.Url;
			}

			if (!string.IsNullOrEmpty(item.UrlForReports))
			{
				return item.UrlForReports;
			}

			if (!string.IsNullOrEmpty(item.UrlForOpenCommand))
			{
				return item.UrlForOpenCommand;
			}

			var href = item.Properties["href"]?.ToString();
			if (!string.IsNullOrEmpty(href))
			{
				return href;
			}

			var url = item.Properties["URL"]?.ToString();
			if (!string.IsNullOrEmpty(url))
			{
				return url;
			}

			var direct = item.Properties["itemUrl"]?.ToString();
			if (!string.IsNullOrEmpty(direct))
			{
				return direct;
			}

			var encodedAbsUrl = item.Properties["EncodedAbsUrl"]?.ToString();
			if (!string.IsNullOrEmpty(encodedAbsUrl))
			{
				return encodedAbsUrl;
			}

			return string.Empty;
		}

		/// <summary>
		/// Sends all the requests in one call keyed by the source Url. Returns true on success; on
		/// failure it logs and rethrows.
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

				var tempEx = ex;
				if (ex.InnerException != null)
				{
					tempEx = ex.InnerException;
				}
				Log.WriteLine(LogLevel.FatalError, this, tempEx.Message, tempEx);
				throw;
			}

			return true;
		}

		public List<RegisterUrlRequest> GetAllAssociatedUrlsOfItem(InfoItem sourceItem)
		{
			throw new NotImplementedException();
		}
	}
}
