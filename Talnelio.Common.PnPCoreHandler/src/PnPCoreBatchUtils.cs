/*
 * Creates a set of list items in one SharePoint list through PnP Core batching and returns
 * deployer metadata for each. The site, list and folder all come from the first request. Each
 * request's first-version properties are converted and queued in pages of ten, then the batch
 * runs. Values the converter deferred go in a second batch as overwrite-version updates. Then all
 * created items are read back by ID and turned into ItemMetadata responses, one per queued item.
 */
using PnP.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using PnP.Core.Model.SharePoint;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.ExecutionReport;
using PnP.Core.QueryModel;
using PnP.Core.Model;
using System.Linq.Expressions;

namespace Talnelio.Common.PnPCoreHandler
{
    public static class PnPCoreBatchUtils
    {

        /// <summary>
        /// Requires a non-empty list whose requests share one site, list and parent folder. First()
        /// throws on an empty list, and the exception is rethrown. Requests that fail to queue get
        /// no response entry, so the result can hold fewer entries than requests.
        /// </summary>
        public static List<AddListItemResponse> BatchCommitListItem(ExecutionReport.IExecutionReport ExecutionReport, List<AddListItemsRequest> requestLists, bool userLRS)
        {
            List<AddListItemResponse> responseLists = new List<AddListItemResponse>();
            try
            {
                Uri webUrl = new Uri(requestLists.First().SiteUrl);
                using (PnPContext clientContext = PnPCoreAuthentication.GetPnPCoreClientContext(webUrl.ToString()).Result)
                {
                    // Loads the list settings, fields and content types in one request. Both
                    // conversion directions below reuse them.
                    IList l = clientContext.Web.Lists.GetById(requestLists.First().ListId, 
                                                                    x => x.EnableModeration,
                                                                    x => x.TemplateType,
                                                                    x => x.EnableVersioning,
                                                                    x => x.Title,
                                                                    x => x.Fields,
                                                                    x => x.ContentTypes);
                    // The web's language and regional time zone are loaded up front, before the
                    // web object is passed into the value converters.
                    var web = clientContext.Web.GetAsync(s => s.Language).Result;
                    web.RegionalSettings.TimeZone.LoadAsync().Wait();
                    List<IField> Fields = l.Fields.AsRequested().ToList();
                    List<IContentType> contentTypes = l.ContentTypes.ToList();
                    // Takes the part after "/Lists/"; a URL without it throws here. Example:
                    // ".../Lists/Tasks/Archive/Old" gives "Tasks/Archive/Old", so folderPath is
                    // "Archive/Old". ".../Lists/Tasks" gives a null folderPath, the list root.
                    string internalPath = requestLists.First().ParentFolderUrl.Split(new string[] { "/Lists/" }, StringSplitOptions.None)[1];
                    string folderPath = internalPath.IndexOf('/') == -1 ? null : internalPath.Substring(internalPath.IndexOf('/') + 1);
                    List<DeployerAndSpItemRelation> relations = new List<DeployerAndSpItemRelation>();
                    // Holds the offset of the current page, not a page count. It steps 0, 10, 20
                    // and so on.
                    int remainingPages = 0;
                    const int fetchPerPage = 10;
                    // takeCount only feeds the progress message: the page size, or the total when
                    // fewer than ten.
                    int takeCount = fetchPerPage;
                    if (requestLists.Count < fetchPerPage)
                    {
                        takeCount = requestLists.Count;
                    }
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info, string.Format("Pre-Processing of items in a batch of '{0}'.", takeCount));
                    do
                    {
                        // With 23 requests the pages hold 10, 10 and 3 items, reported as 10, 20
                        // and 23 out of 23.
                        List<AddListItemsRequest> pageRequests = requestLists.Skip(remainingPages).Take(fetchPerPage).ToList();
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Info, string.Format("Pre-Processing '{0}' items out of '{1}'.", pageRequests.Count + remainingPages, requestLists.Count));
                        foreach (AddListItemsRequest requestList in pageRequests)
                        {
                            bool isReCommitPropFlag = false;
                            Dictionary<string, object> reCommitProperties = new Dictionary<string, object>();
                            // Only VersionsMetadata[0] is converted. The converter fills
                            // reCommitProperties and sets the flag for values to be written after
                            // the items exist.
                            Dictionary<string, object> convertedValues = PnPCoreCommonUtils.ConvertDeployerObjectDictionaryToPnPObjectDictionary(l, web, Fields, requestList.VersionsMetadata[0].Properties,
                                                                                                                                webUrl.ToString(), userLRS, reCommitProperties, ref isReCommitPropFlag);
                            try
                            {
                                // Only queues the add. The item gets an Id once the batch runs,
                                // and the later steps use that Id to tell created items apart.
                                IListItem item = l.Items.AddBatchAsync(convertedValues, folderPath, PnP.Core.Model.SharePoint.FileSystemObjectType.File).Result;
                                //No need to update item.Update() or item.UpdateAsync() because the object was already created and updated when adding it (`AddBatchAsync`) to the batch.
                                DeployerAndSpItemRelation relation = new DeployerAndSpItemRelation
                                {
                                    ListItemRequest = requestList,
                                    EquivaluentListItem = item,
                                    IsRecommitProperties = isReCommitPropFlag,
                                    RecommitProperties = reCommitProperties
                                };
                                relations.Add(relation);
                            }
                            catch (System.Exception exCreateDummyItem)
                            {
                                // A request that cannot be queued is reported and skipped, so no
                                // relation or response is made for it.
                                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Failed to add item on batchlist. Title: " + requestList.ItemName + ". Escaping this item under batch commit.");
                                Log.WriteLine(LogLevel.Error, "PnPCoreHandler", "Failed to add item on batchlist. Title: {0}.  Escaping this item under batch commit.", requestList.ItemName, exCreateDummyItem);
                            }
                        }
                        remainingPages += fetchPerPage;
                    } while (remainingPages < requestLists.Count);

                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Preparing for executing to SharePoint.");
                    // With throwOnError false, failed requests come back as BatchResult entries
                    // and are not thrown. Each entry here is taken as a failure.
                    List<BatchResult> batchResponse = clientContext.ExecuteAsync(false).Result;
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Executed batch commit on SharePoint Server.");
                    foreach (BatchResult response in batchResponse)
                    {
                        // Results whose response holds this message are not reported. All other
                        // results are logged as errors.
                        if (!response.ApiResponse.ToString().Contains("This operation can only be performed on a file"))
                        {
                            Log.WriteLine(LogLevel.Error, "PnPCoreHandler", "Failed on executing batch commit. " + response.ApiResponse);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed on executing batch commit. " + response.ApiResponse);
                        }
                    }
                    // Only items that were created (Id loaded) and have deferred values take part
                    // in the update batch.
                    List<DeployerAndSpItemRelation> dummyItemsWithReCommitProperties = relations.Where(d => d.RecommitProperties.Count > 0 && d.EquivaluentListItem.IsPropertyAvailable(x => x.Id)).ToList();
                    if (dummyItemsWithReCommitProperties.Any())
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Preparing for items that need to be updated.");
                        foreach (DeployerAndSpItemRelation dummyItem in dummyItemsWithReCommitProperties)
                        {
                            foreach (KeyValuePair<string, object> recommitProperty in dummyItem.RecommitProperties)
                            {
                                dummyItem.EquivaluentListItem[recommitProperty.Key] = recommitProperty.Value;
                                // An overwrite-version update is queued after each property
                                // assignment, not once per item.
                                dummyItem.EquivaluentListItem.UpdateOverwriteVersionBatchAsync();
                            }
                        }
                        // Entries from this second batch are all logged as update failures.
                        List<BatchResult> updatesbatchResponse = clientContext.ExecuteAsync(false).Result;
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Batch update of items executed.");
                        foreach (BatchResult updateResult in updatesbatchResponse)
                        {
                            Log.WriteLine(LogLevel.Error, "PnPCoreHandler", "Failed to update item on batchlist. " + updateResult.ApiResponse);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Failed to update item on batchlist. " + updateResult.ApiResponse);
                        }
                    }
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Reading back batch commited items.");
                    //read items from SharePoint to return to deployer.
                    List<IListItem> dummyItems = relations.Select(d => d.EquivaluentListItem).Where(d => d.IsPropertyAvailable(x => x.Id)).ToList();
                    // Clears the list's locally loaded item collection before the read-back fills
                    // it again.
                    l.Items.Clear();
                    // Builds one ID = n filter per created item, joined with OR. RecursiveAll also
                    // finds items inside folders.
                    IEnumerable<IListItem> spItems = PnPCoreCommonUtils.GetListItems(l, Fields.Select(d => d.InternalName).ToList(), null,
                                                                            dummyItems.Select(d => new OnlineCommonUtils.CAMLFilterParamter
                                                                            {
                                                                                Type = FieldDataType.Int,
                                                                                Condition = OnlineCommonUtils.Condition.Eq,
                                                                                Name = "ID",
                                                                                Value = d.Id.ToString()
                                                                            }).ToList(),
                                                                            OnlineCommonUtils.Condition.Or,
                                                                            OnlineCommonUtils.ViewScope.RecursiveAll);
                    // Paging restarts over relations for post-processing, using the same ten-item
                    // pages.
                    remainingPages = 0;
                    takeCount = fetchPerPage;
                    if (relations.Count < fetchPerPage)
                    {
                        takeCount = relations.Count;
                    }
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info, string.Format("Successfully read batch commited items. Post-Processing of items in a batch of '{0}'.", takeCount));
                    do
                    {
                        List<DeployerAndSpItemRelation> relationsPage = relations.Skip(remainingPages).Take(fetchPerPage).ToList();
                        // The total shown is the request count, which is larger than
                        // relations.Count when some requests failed to queue.
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Info, string.Format("Post-Processing '{0}' items out of '{1}' for loading on Deployer.", relationsPage.Count + remainingPages, requestLists.Count));
                        foreach (DeployerAndSpItemRelation requestItem in relationsPage)
                        {
                            AddListItemResponse response = new AddListItemResponse();
                            response.ItemVersionsMetadata = new List<ItemMetadata>();
                            response.ReCommitProperties = requestItem.IsRecommitProperties;
                            // Items without an Id were not created. They get a placeholder below
                            // so the deployer still gets a response for them.
                            if (requestItem.EquivaluentListItem.IsPropertyAvailable(x => x.Id))
                            {
                                // First throws if a created item is absent from the read-back
                                // results.
                                IListItem spItem = spItems.First(d => d.Id == requestItem.EquivaluentListItem.Id);
                                Dictionary<string, object> values = PnPCoreCommonUtils.ConvertPnPFieldValuesToDeployerDictionary(l, web, spItem, Fields, contentTypes);
                                string relativeUrl = "";
                                if (spItem.Values.ContainsKey("FileRef"))
                                {
                                    relativeUrl = new Uri(new Uri(webUrl.GetLeftPart(UriPartial.Authority)), spItem.Values["FileRef"] as string).ToString();
                                }
                                // Deferred values overwrite what was read back, so the response
                                // carries the values meant to be written.
                                if (requestItem.IsRecommitProperties && requestItem.RecommitProperties.Count > 0)
                                {
                                    foreach (KeyValuePair<string, object> reCommitProperty in requestItem.RecommitProperties)
                                    {
                                        values[reCommitProperty.Key] = reCommitProperty.Value;
                                    }
                                }
                                // EncodedAbsUrl falls back to the built URL only when the
                                // converted values lack it.
                                if (!values.ContainsKey("EncodedAbsUrl"))
                                    values.Add("EncodedAbsUrl", relativeUrl);
                                // "1.0" stays as the version when _UIVersionString is missing.
                                string uiVersion = "1.0";
                                if (values.ContainsKey("_UIVersionString"))
                                {
                                    uiVersion = spItem.Values["_UIVersionString"] as string;
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Error, "PnPCoreHandler", "Failed to read version number of item");
                                }

                                ItemMetadata itemVersion = new ItemMetadata(spItem.Id, relativeUrl, uiVersion, 0, values);
                                response.ItemVersionsMetadata.Add(itemVersion);
                                responseLists.Add(response);
                            }
                            else
                            {
                                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Item: '" + requestItem.ListItemRequest.ItemName + "' failed to be updated to SharePoint using Batch.");
                                // Placeholder with ID 0, no URL and no values marks the item as
                                // not created.
                                response.ItemVersionsMetadata.Add(new ItemMetadata(0, null, "", 0, new Dictionary<string, object>()));
                                responseLists.Add(response);
                            }
                        }
                        remainingPages += fetchPerPage;
                    } while (remainingPages < relations.Count);
                    return responseLists;
                }
            }
            catch (Exception) //we do not catch because if some item was added, we don't want to add the items one by one from the deployer.
            {
                throw;
            }
        }
    }
}
