using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public static class SharepointListUtils
    {
        /// <summary>
        /// Used to run multiple chunks of items.
        /// The same context can't be used to run with 2 queries in parallel
        /// </summary>
        public static IEnumerable<ListItemCollection> GetListItems(ClientContext context, List list, IExecutionReport report, int chunkSize)
        {
            var query = new CamlQuery();

            query.ViewXml =
               $@"<View> 
                            <Query> 
                                <OrderBy Override='TRUE'><FieldRef Name='ID'  Ascending='TRUE'/></OrderBy> 
                            </Query>
                          <RowLimit Paged='TRUE'>{chunkSize}</RowLimit>
                         </View>";

            while (true)
            {
                var listItems = list.GetItems(query);
                bool failed = false;

                try
                {
                    context.Load(listItems);
                    context.ExecuteQuery();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{e}");
                    // A failed page is written to the console and passed on to the caller, so
                    // a partial list is never taken as complete.
                    failed = true;
                    throw;
                }

                if (failed)
                    break;

                yield return listItems;

                // A null position means the last page has been returned.
                if (listItems.ListItemCollectionPosition == null)
                    break;

                query.ListItemCollectionPosition = listItems.ListItemCollectionPosition;
            }
        }

    }
}
