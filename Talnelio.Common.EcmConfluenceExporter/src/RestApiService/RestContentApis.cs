/*
 * Collects all labels for a content item, following each response's next link until none remains,
 * and returns them as one flat list. A blank id, a null first response or any exception yields
 * whatever was gathered so far, possibly nothing; exceptions are logged as warnings, while a null
 * page during pagination just stops the loop.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService
{
    public static class RestContentApis
    {
        public static IEnumerable<string> GetLabelsForContent(string contentId, bool isLatestPage, long versionNumber)
        {
            var returnItems = new List<string>();
            if (string.IsNullOrEmpty(contentId))
            {
                return returnItems;
            }
            try
            {
                string url = string.Empty;
                // The latest version uses the plain label URL, and any other version adds a
                // version query parameter, e.g. id 123 with version 3 gives
                // /rest/api/content/123/label?version=3.
                if (isLatestPage)
                {
                    url = $"/rest/api/content/{contentId}/label";
                }
                else
                {
                    url = $"/rest/api/content/{contentId}/label?version={versionNumber}";
                }

                //Get First Result
                var labels = ApiHelper.Connect<GetContentLabelsResponseModel>(url, true);
                if (labels == null)
                {
                    return returnItems;
                }
                returnItems.AddRange(labels.Labels);

                //Check for pagination
                string nxtUrl = labels._links.GetNextLink();
                // Each page's next link becomes the following request URL, and a null or empty
                // link ends the loop.
                while (!string.IsNullOrEmpty(nxtUrl))
                {
                    var nextRequest = ApiHelper.Connect<GetContentLabelsResponseModel>(nxtUrl, true);
                    if (nextRequest == null)
                    {
                        break;
                    }
                    returnItems.AddRange(nextRequest.Labels);
                    nxtUrl = nextRequest._links.GetNextLink();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "Confluence Exporter", "Labels for {0} was not found (Note: Label for older version are N/A). Message: {1}", new object[] { contentId, ex.Message });
            }
            return returnItems;
        }        
    }
}
