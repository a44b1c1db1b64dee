/*
 * Reads group data from the Confluence REST API, following each response's next link until the
 * listing is exhausted. Both methods collect results into a list and return it instead of
 * throwing. A null response stops paging, and an exception is logged and ends collection, so the
 * list holds whatever pages were gathered before it.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.GroupApis
{
    public static class ConfluenceGroupApi
    {
        static private string _logName = "ConfluenceGroupApi";

        public static IEnumerable<User> GetGroupMembers(string groupName)
        {
            var output = new List<User>();
            try
            {
                // The group name is appended to the path as given. The same flag is passed for the
                // first page and for every following page.
                var response = ApiHelper.Connect<ConfluenceGroupMembers>("rest/api/group/" + groupName + "/member", true);

                if (response == null)
                {
                    return output;
                }

                output.AddRange(response.Users);

                // Paging ends when the next link is null or empty. A null response partway through
                // keeps the users already collected.
                var nextLink = response._links.GetNextLink();
                while (!string.IsNullOrEmpty(nextLink))
                {
                    response = ApiHelper.Connect<ConfluenceGroupMembers>(nextLink, true);
                    if (response == null)
                    {
                        break;
                    }
                    output.AddRange(response.Users);
                    nextLink = response._links.GetNextLink();
                }

            }
            catch (System.Exception ex)
            {
                Log.WriteLine(_logName, "Error occured while getting groups members for group '{0}'", groupName, ex);
            }
            return output;
        }

        public static IEnumerable<string> GetAllGroups()
        {
            var output = new List<string>();
            try
            {
                // Lists group names, paging the same way as GetGroupMembers.
                var response = ApiHelper.Connect<GetGroupResponseModel>("rest/api/group", true);

                if (response == null)
                {
                    return output;
                }

                output.AddRange(response.Groups);

                var nextLink = response._links.GetNextLink();

                while (!string.IsNullOrEmpty(nextLink))
                {                    
                    response = ApiHelper.Connect<GetGroupResponseModel>(nextLink, true);
                    if (response == null)
                    {
                        break;
                    }
                    output.AddRange(response.Groups);
                    nextLink = response._links.GetNextLink();
                }

            }
            catch (System.Exception ex)
            {
                Log.WriteLine(_logName, "Error occured while getting confluecne groups.", ex);
            }
            return output;
        }


    }
}
