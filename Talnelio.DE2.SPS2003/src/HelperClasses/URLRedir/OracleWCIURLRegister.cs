/*
 * Registers a single OracleWCI source item with the link resolver by sending one
 * RegisterUrlRequest that maps it to its SharePoint target. The target's concrete type supplies
 * the parent GUID and committed id. The source id and target URL each come from a fallback order
 * of URL properties, and RegisterItem's bool is returned. A failure inside the try is logged and
 * ends in false.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LinkResolverService;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    //Register to Link Resolver service for OracleWCI source
    class OracleWCIURLRegister : IURLRedirRegister
    {
        #region IURLRedirRegister Members

        /// <summary>
        /// Register to Redirector service
        /// </summary>
        /// <param name="contentManager"></param>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <returns></returns>
        public bool RegisterToRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, InfoItem targetItem)
        {
            // The request object exists before the source is validated so the type branches can
            // fill CommittedItemID and IsLeafItem directly.
            RegisterUrlRequest urlMapItemRequest = new RegisterUrlRequest();

            string parentGuid = string.Empty;
            if (targetItem is SPS2003File)
            {
                parentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                urlMapItemRequest.CommittedItemID = (targetItem as SPS2003File).SpsId;
                // The final IsLeafItem value is set again later by the same type test; sites and
                // unmatched types get no CommittedItemID.
                urlMapItemRequest.IsLeafItem = true;
            }
            else if (targetItem is SPS2003Folder)
            {
                parentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                urlMapItemRequest.CommittedItemID = (targetItem as SPS2003Folder).SpsId;
            }
            else if (targetItem is SPS2003Site)
            {
                // Only a parent that is an SPS2003Site gives its GUID; any other or null parent
                // leaves the empty string.
                parentGuid = targetItem.Parent is SPS2003Site ? (targetItem.Parent as SPS2003Site).Guid.ToString() : string.Empty;
            }

            // A null source or a store type other than OracleWCI returns false and sends nothing.
            if (sourceItem == null || sourceItem.InfoStore.InfoStoreType != InfoStoreType.OracleWCI)
            {
                return false;
            }

            // Stays false if the try throws, so errors surface only through the return value.
            bool isURLRegistered = false;

            //register the urls for folders, libraries, sites and web files....
            try
            {
                // The source id and the target URL both take the first non-null of UrlForReports,
                // UrlForOpenCommand, href and Url, with no IsValidUrl check. If all are null, the
                // field is left unassigned.
                urlMapItemRequest.EcmType = sourceItem.InfoStore.InfoStoreType.ToString();

                //Add source url
                if (sourceItem.UrlForReports != null)
                    urlMapItemRequest.SourceItemId = sourceItem.UrlForReports;
                else if (sourceItem.UrlForOpenCommand != null)
                    urlMapItemRequest.SourceItemId = sourceItem.UrlForOpenCommand;
                else if (sourceItem.Properties["href"] != null)
                    urlMapItemRequest.SourceItemId = sourceItem.Properties["href"].ToString();
                else if (sourceItem.Url != null)
                    urlMapItemRequest.SourceItemId = sourceItem.Url;

                //Add target url
                if (targetItem.UrlForReports != null)
                    urlMapItemRequest.TargetItemId = targetItem.UrlForReports;
                else if (targetItem.UrlForOpenCommand != null)
                    urlMapItemRequest.TargetItemId = targetItem.UrlForOpenCommand;
                else if (targetItem.Properties["href"] != null)
                    urlMapItemRequest.TargetItemId = targetItem.Properties["href"].ToString();
                else if (targetItem.Url != null)
                    urlMapItemRequest.TargetItemId = targetItem.Url;

                //Add target details
                urlMapItemRequest.TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url;
                urlMapItemRequest.IsLeafItem = targetItem is SPS2003File;
                urlMapItemRequest.CommittedItemUniqueID = targetItem.InfoItemUniqueId;
                // This store type's request is sent with IsURLMapRegisterRequired false.
                urlMapItemRequest.IsURLMapRegisterRequired = false;
                List<RegisterUrlRequest> urlMapItemRequestArray = new List<RegisterUrlRequest>(1);
                urlMapItemRequest.ParentGuid = parentGuid;
                // Local time, printed with the current culture's date separator in place of each
                // /.
                urlMapItemRequest.CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                urlMapItemRequest.ItemName = (targetItem.Name);
                // SPS2003Wss targets are named by DisplayName rather than Name.
                if (targetItem is SPS2003Wss)
                {
                    urlMapItemRequest.ItemName = targetItem.DisplayName;
                }
                urlMapItemRequestArray.Add(urlMapItemRequest);

                
                // The single request is sent with the source item's Url, and RegisterItem's result
                // becomes the return value.
                isURLRegistered = contentManager.RegisterItem(urlMapItemRequestArray.ToArray(), sourceItem.Url);
            }
            catch (Exception exception)
            {
                // Logs the target URL at Error and the immediate inner exception (or the exception
                // itself) at Trace, and then returns false without rethrowing.
                Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to register the item '{0}' to the Link Resolver Service.", targetItem.Url, exception);
                Exception innerEx = exception;
                if (exception.InnerException != null)
                {
                    innerEx = exception.InnerException;
                }
                Log.WriteLine(LogLevel.Trace, this, innerEx.Message, innerEx);                
            }
            return isURLRegistered;

        }
       #endregion
    }
}
