/*
 * Builds link-resolver registrations for a migrated SPS2003 source item and its SharePoint target,
 * and builds and sends the matching unregistrations, all through ISPSContentsManager.
 * RegisterToRedirectorService first reads the parent list GUID and committed id from the target's
 * concrete type. It then picks one target URL with GetItemUrl and collects several source-side ids
 * into a single batch: a topic-style report URL, the API host plus itemId, the bare itemId, and
 * version-qualified ids. GetAllAssociatedUrlsOfItem turns itemId and downloadUrl into requests of
 * the type UnRegisterFromRedirectorService sends. Exceptions raised inside each method's try block
 * are logged and rethrown rather than turned into false.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;
using System.Linq;
using Talnelio.Common.SPS2007LinkResolverService;
using System.Configuration;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    //Register to Link Resolver service for ContentServer source
    public class ContentServerURLRegister : IURLRedirRegister, IURLRedirUnRegister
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
            // spsID stays empty unless the target is a file or folder, and parentGuid stays empty
            // for target types not matched below.
            string spsID = string.Empty;
            string parentGuid = string.Empty;
            if (targetItem is SPS2003File)
            {
                // Files and folders supply the GUID of the list that holds them, and their
                // SharePoint id becomes the committed item id of every request in the batch.
                parentGuid = (targetItem as SPS2003File).GetParentList().Guid.ToString();
                spsID = (targetItem as SPS2003File).SpsId;
            }
            else if (targetItem is SPS2003Folder)
            {
                parentGuid = (targetItem as SPS2003Folder).GetParentList().Guid.ToString();
                spsID = (targetItem as SPS2003Folder).SpsId;
            }
            else if (targetItem is SPS2003Site)
            {
                // A site whose parent is not an SPS2003Site keeps an empty parent GUID.
                parentGuid = (targetItem.Parent as SPS2003Site)?.Guid.ToString() ?? string.Empty;
            }

            // A null source, or one from another store type, gives false instead of an exception;
            // the target-type inspection above has already run by this point.
            if (sourceItem == null || sourceItem.InfoStore.InfoStoreType != InfoStoreType.SPS2003)
            {
                return false;
            }

            //register the urls for folders, libraries, sites and web files....
            try
            {
                //get Target URL
                string itemTargetUrl = GetItemUrl(targetItem);

                //Add Source Url registration
                List<RegisterUrlRequest> urlbulkRequest = new List<RegisterUrlRequest>();
                
                // A UrlForReports that already embeds the item id as objId=topic#<itemId># is
                // registered itself as a mapped source id, and the API-based ids in the else
                // branch are skipped. For itemId 42 the text searched for is objId=topic#42#; a
                // missing itemId concatenates as empty, giving objId=topic##.
                if (sourceItem.UrlForReports.Contains("objId=topic#" + sourceItem.Properties["itemId"] + "#"))
                {
                    RegisterUrlRequest urlMapItemRequestTemp = new RegisterUrlRequest
                    {
                        EcmType = InfoStoreType.SPS2003.ToString(),
                        SourceItemId = sourceItem.UrlForReports,
                        TargetItemId = itemTargetUrl,
                        TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                        IsLeafItem = targetItem is SPS2003File,
                        ParentGuid = parentGuid,
                        ItemName = (targetItem is SPS2003Wss) ? targetItem.DisplayName : targetItem.Name,
                        CommittedItemID = spsID,
                        CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                        CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm"),
                        IsURLMapRegisterRequired = true
                    };

                    urlbulkRequest.Add(urlMapItemRequestTemp);
                }
                else
                {
                    #region SourceAPIRegistration

                    // Stays empty unless href is an absolute URI; then it becomes that URI's host
                    // followed by ##, a prefix put in front of the ids built below.
                    string sourceAPIDomain = string.Empty;

                    //if it is not document return 
                    object itemTypeObj = sourceItem.Properties["itemType"];

                    // An itemType of 1 returns false from inside the try, before RegisterItem is
                    // called, so nothing is registered for that item, not even the UrlForReports
                    // entry added at the end. A non-numeric itemType makes Convert.ToInt32 throw,
                    // and the catch logs and rethrows that.
                    if (itemTypeObj != null && Convert.ToInt32(itemTypeObj) == 1)
                    {
                        return false;
                    }

                    object versionNo = sourceItem.Properties["versionNumber"];
                    string sourceAPIPath = Convert.ToString(sourceItem.Properties["href"]);

                    if (!string.IsNullOrEmpty(sourceAPIPath))
                    {
                        // RelativeOrAbsolute accepts a relative path without throwing, but only an
                        // absolute URI contributes its DnsSafeHost. Malformed text still throws
                        // UriFormatException, which the catch rethrows.
                        Uri sourceApiUri = new Uri(sourceAPIPath, UriKind.RelativeOrAbsolute);
                        if (sourceApiUri.IsAbsoluteUri)
                        {
                            sourceAPIDomain = sourceApiUri.DnsSafeHost + "##";
                        }
                    }

                    object itemId = sourceItem.Properties["itemId"];

                    //register URLs when current version is null or item is folder
                    if (itemId != null)
                    {
                        // With a non-null itemId, exactly one of this branch and the versioned
                        // branch below runs. This one needs no version number or a data item; the
                        // other needs both a version and a non-data item. Example with prefix H##
                        // and itemId 42: ids H##42 and 42 are added. With a relative or missing
                        // href the prefix is empty, and both requests carry the same id 42.
                        if (versionNo == null || sourceItem.IsDataItem == true)
                        {
                            // Unlike the topic entry and the final entry, these API-based requests
                            // leave CreatedDate unset and use Name even for SPS2003Wss targets.
                            RegisterUrlRequest urlMapItemRequest = new RegisterUrlRequest
                            {
                                EcmType = InfoStoreType.SPS2003.ToString(),
                                SourceItemId = sourceAPIDomain + itemId.ToString(),
                                TargetItemId = itemTargetUrl,
                                TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                                IsLeafItem = targetItem is SPS2003File,
                                ParentGuid = parentGuid,
                                ItemName = targetItem.Name,
                                CommittedItemID = spsID,
                                CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                                IsURLMapRegisterRequired = true
                            };

                            urlbulkRequest.Add(urlMapItemRequest);

                            RegisterUrlRequest urlMapItemRequestInnner = new RegisterUrlRequest
                            {
                                EcmType = InfoStoreType.SPS2003.ToString(),
                                SourceItemId = itemId.ToString(),
                                TargetItemId = itemTargetUrl,
                                TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                                IsLeafItem = targetItem is SPS2003File,
                                ParentGuid = parentGuid,
                                ItemName = targetItem.Name,
                                CommittedItemID = spsID,
                                CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                                IsURLMapRegisterRequired = true
                            };

                            urlbulkRequest.Add(urlMapItemRequestInnner);
                        }
                    }

                    //register urls for versioned documents
                    if (itemId != null && versionNo != null && !sourceItem.IsDataItem)
                    {
                        // Each version gets its own id made of prefix, itemId, ## and version
                        // number. With prefix H##, itemId 42 and version 3, the id is H##42##3,
                        // mapped to this target.
                        RegisterUrlRequest urlMapItemRequestInnner = new RegisterUrlRequest
                        {
                            EcmType = InfoStoreType.SPS2003.ToString(),
                            SourceItemId = sourceAPIDomain + itemId.ToString() + "##" + versionNo.ToString(),
                            TargetItemId = itemTargetUrl,
                            TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                            IsLeafItem = targetItem is SPS2003File,
                            ParentGuid = parentGuid,
                            ItemName = targetItem.Name,
                            CommittedItemID = spsID,
                            CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                            IsURLMapRegisterRequired = true
                        };

                        urlbulkRequest.Add(urlMapItemRequestInnner);

                        // Only the last version also registers the unversioned ids (H##42 and 42
                        // in the example above). For a versioned item, those ids are therefore
                        // mapped only together with the latest version's target.
                        if (sourceItem.IsLastVersion)
                        {
                            RegisterUrlRequest urlMapItemRequestInnnerVer = new RegisterUrlRequest
                            {
                                EcmType = InfoStoreType.SPS2003.ToString(),
                                SourceItemId = sourceAPIDomain + itemId.ToString(),
                                TargetItemId = itemTargetUrl,
                                TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                                IsLeafItem = targetItem is SPS2003File,
                                ParentGuid = parentGuid,
                                ItemName = targetItem.Name,
                                CommittedItemID = spsID,
                                CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                                IsURLMapRegisterRequired = true
                            };
                            urlbulkRequest.Add(urlMapItemRequestInnnerVer);


                            RegisterUrlRequest urlMapItemRequestInnnerPointer = new RegisterUrlRequest
                            {
                                EcmType = InfoStoreType.SPS2003.ToString(),
                                SourceItemId = itemId.ToString(),
                                TargetItemId = itemTargetUrl,
                                TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                                IsLeafItem = targetItem is SPS2003File,
                                ParentGuid = parentGuid,
                                ItemName = targetItem.Name,
                                CommittedItemID = spsID,
                                CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                                IsURLMapRegisterRequired = true
                            };
                            urlbulkRequest.Add(urlMapItemRequestInnnerPointer);
                        }
                    }
                    #endregion
                }
                //Only register source API in URL registration table
                RegisterUrlRequest urlMapItemRequestSourceApi = new RegisterUrlRequest
                {
                    EcmType = InfoStoreType.SPS2003.ToString(),
                    SourceItemId = sourceItem.UrlForReports,
                    TargetItemId = itemTargetUrl,
                    TargetParentId = targetItem.Parent == null ? string.Empty : targetItem.Parent.Url,
                    IsLeafItem = targetItem is SPS2003File,
                    ParentGuid = parentGuid,
                    ItemName = (targetItem is SPS2003Wss) ? targetItem.DisplayName : targetItem.Name,
                    CommittedItemID = spsID,
                    CommittedItemUniqueID = targetItem.InfoItemUniqueId,
                    CreatedDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm"),
                    IsURLMapRegisterRequired = false
                };

                // This entry is added on every path that reaches this point, including the topic
                // case. There UrlForReports appears twice in the batch, once with
                // IsURLMapRegisterRequired true and once with false.
                urlbulkRequest.Add(urlMapItemRequestSourceApi);

                // All requests go to the service in one call, together with the source item's Url.
                // The bool that RegisterItem returns is ignored, so the method reports true
                // whenever no exception occurred.
                contentManager.RegisterItem(urlbulkRequest.ToArray(), sourceItem.Url);
            }
            catch (Exception exception)//all exception that comes needs to thrown. these will be catched in OLF!! (ThreadStart method)
            {
                // Logs the source URL at Error, then at Trace the immediate inner exception, or
                // the exception itself when there is none. The bare throw rethrows the original
                // exception with its stack trace intact.
                Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to register the item '{0}' to the Link Resolver Service.", sourceItem.Url, exception);
                Exception innerEx = exception;
                if (exception.InnerException != null)
                {
                    innerEx = exception.InnerException;
                }
                Log.WriteLine(LogLevel.Trace, this, innerEx.Message, innerEx);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Get item URL
        /// </summary>
        /// <param name="item">FileSystemItem object</param>
        /// <returns>Returns url path</returns>
        protected static string GetItemUrl(InfoItem item)
        {
            // The value starts as true, but bool.TryParse sets the out value to false when the
            // setting is missing or not a valid boolean. Only an explicit true in appSettings
            // therefore enables this mode.
            bool registerAsOpenCommand = true;
            bool.TryParse(ConfigurationManager.AppSettings["RegisterDocumentOpenLinkOnLRS"], out registerAsOpenCommand);

            string itemTargetUrl = String.Empty;

            //If migration API is used or item's open link should be registered then use item Url as Target URL if available
            if (Options.OptionMigrationApi_IsUsing || registerAsOpenCommand)
            {
                // In migration-API or open-link mode only Url is considered; a null Url yields an
                // empty string rather than falling back to the other properties.
                if (item.Url != null)
                {
                    itemTargetUrl = item.Url;
                }
            }
            else if (item.UrlForReports != null)
            {
                // Otherwise the first non-null of UrlForReports, UrlForOpenCommand, href and Url
                // wins, and the result is empty if all are null.
                itemTargetUrl = item.UrlForReports;
            }
            else if (item.UrlForOpenCommand != null)
            {
                itemTargetUrl = item.UrlForOpenCommand;
            }
            else if (item.Properties["href"] != null)
            {
                itemTargetUrl = item.Properties["href"].ToString();
            }
            else if (item.Url != null)
            {
                itemTargetUrl = item.Url;
            }
            return itemTargetUrl;
        }

        #endregion

        #region IURLRedirUnRegister Members

        /// <summary>
        /// Unregister 
        /// </summary>
        /// <param name="contentManager"></param>
        /// <param name="sourceItem"></param>
        /// <param name="itemUrls"></param>
        /// <returns></returns>
        public bool UnRegisterFromRedirectorService(ISPSContentsManager contentManager, InfoItem sourceItem, List<RegisterUrlRequest> itemUrls)
        {
            //unregister the urls for folders, libraries, sites and web files....
            try
            {
                // The given requests are sent as one array with the source item's Url. A null list
                // fails here inside the try, and it is logged and rethrown like any other error.
                contentManager.UnRegisterItem(itemUrls.ToArray(), sourceItem.Url);
            }
            catch  (Exception exception)//all exception that comes needs to thrown. these will be catched in OLF!! (ThreadStart method)
            {
                Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, exception);
                Exception innerEx = exception;
                if (exception.InnerException != null)
                {
                    innerEx = exception.InnerException;
                }
                Log.WriteLine(LogLevel.Trace, this, innerEx.Message, innerEx);
                throw;                            
            }

            // True here means only that UnRegisterItem did not throw.
            return true;
        }

        /// <summary>
        /// Get associated Urls
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <returns></returns>
        public List<RegisterUrlRequest> GetAllAssociatedUrlsOfItem(InfoItem sourceItem)
        {
           // A null source yields null, not an empty list, so passing the result straight to
           // UnRegisterFromRedirectorService would fail when it calls ToArray.
           if(sourceItem == null) return null;
           try
            {

                List<RegisterUrlRequest> registerUrlsRequest;
                List<object> associatedUrls;

                //source item properties
                object itemId = sourceItem.Properties["itemId"];
                object downloadUrl = sourceItem.Properties["downloadUrl"];

                // Null properties are dropped, so the result has zero, one or two entries. For
                // example, itemId 42 with no downloadUrl yields a single request for 42.
                associatedUrls = new object[2] { itemId, downloadUrl }.Where(sourceInfo => sourceInfo != null).ToList();

                // Only EcmType, SourceItemId and TargetParentId are set, and EcmType comes from
                // the source's own store type rather than a fixed SPS2003 value. A source with no
                // Parent throws a NullReferenceException here, which the catch logs and rethrows.
                registerUrlsRequest = associatedUrls.Select(sourceInfo =>new RegisterUrlRequest
                    {
                        EcmType = sourceItem.InfoStore.InfoStoreType.ToString(),
                        SourceItemId = sourceInfo.ToString(),
                        TargetParentId = sourceItem.Parent.Url
                    }).ToList();

                return registerUrlsRequest;
            }
            catch (Exception exception)//all exception that comes needs to thrown. these will be catched in OLF!! (ThreadStart method)
            {
                Log.WriteLine(LogLevel.Error, "RedirectorService", "Failed to unregister the item '{0}' at the Link Resolver Service.", sourceItem.Url, exception);
                Exception innerEx = exception;
                if (exception.InnerException != null)
                {
                    innerEx = exception.InnerException;
                }
                Log.WriteLine(LogLevel.Trace, this, innerEx.Message, innerEx);
                throw;
            }
        }

        #endregion
    }
}
