/*
 * Helpers that query the Confluence REST API through ApiHelper and total the results: content,
 * space and attachment counts, attachment byte sizes (optionally over every stored version) and
 * comment counts. Paged endpoints are walked by following each response's next link until none is
 * left. Small string, date and sequence helpers sit beside these. GetSummary collects its totals
 * into a ConfluenceSummary, and Add merges two such summaries. All requests go through ApiHelper's
 * static state, so ApiHelper.Initialize must have succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Text;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;
using HtmlAgilityPack;
using System.Web;
using System.Text.RegularExpressions;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions
{
    public static class HelperExtensions
     {
         /// <summary>
         /// A null collection gives an empty sequence, so callers can enumerate without checking.
         /// The selection is lazy and runs on each enumeration.
         /// </summary>
         public static IEnumerable<string> GetInnerText(this HtmlNodeCollection nodes)
         {
             if(nodes is null)
             {
                 return Enumerable.Empty<string>();
             }
             return nodes.Select(node => node.InnerText);
         }
        /// <summary>
        /// Reads one value from a "key=value;key=value" rule string. For example
        /// "FREQ=WEEKLY;INTERVAL=2" with key "INTERVAL" gives "2". The key match is ordinal and
        /// case-sensitive, and the first matching part wins.
        /// </summary>
        public static string GetValueFromRuleString(this string rule, string key)
         {
             if(string.IsNullOrWhiteSpace(rule) || string.IsNullOrWhiteSpace(key))
             {
                 return string.Empty;
             }
             var parts = rule.Split(';');
             foreach(var part in parts)
             {
                  var items = part.Split('=');
                  if(key.Equals(items.ElementAtOrDefault(0)))
                  {
                      // If the matching part has no '=', the split leaves one item and this
                      // returns null rather than an empty string.
                      return items.ElementAtOrDefault(1);
                  }
             }
             return string.Empty;
         }

         public static string ToUniversalDateString(this DateTime dateTime)
         {
             // The value is formatted exactly as held and is not converted to UTC first. 'T' and
             // 'Z' appear only as literal characters, so the caller must pass a time that is
             // already universal.
             return dateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
         }

        /// <summary>
        /// Keeps the first element seen for each key and drops later ones with an equal key,
        /// preserving source order. Because this is an iterator, the argument checks below run only
        /// when enumeration starts, not at the call.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>
         (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            } 
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static int GetContentCount(string cql)
        {
            // limit=0 asks only for the total, so no results are transferred. A null response, as
            // on a failed request, counts as zero.
            CqlResponseModel data = ApiHelper.Connect<CqlResponseModel>($"rest/api/search?limit=0&cql={HttpUtility.UrlEncode(cql)}");
            return data?.totalSize ?? 0;
        }

        public static RemotePageSummary[] GetContent(string cql)
        {
            // Only this single response page of up to 200 results is read. The CQL is inserted in
            // parentheses without URL encoding, unlike the other search calls. Each content id
            // must parse as a long.
            var data = ApiHelper.Connect<GetCqlContentResponseModel>($"rest/api/search?cql=({cql})&limit=200");
            return data.results.Select(responseResult => new RemotePageSummary { id = long.Parse(responseResult.content.id), title = responseResult.title, space = responseResult.content._expandable.space, url = responseResult.content._links.webui }).ToList().ToArray();
        }

        /// <summary>
        /// Sums fileSize over all search hits, page by page. When pageType is given, only
        /// attachments whose container type, lowercased, equals pageType are counted, so pageType
        /// must be passed in lower case to match.
        /// </summary>
        public static long GetAttachmentSize(string cql, string pageType = null, int limit = 200)
        {
            int start = 0;
            long total = 0;
            CqlResponseModel responseModel;
            string endpoint;
            do
            {
                endpoint = $"rest/api/search?cql={HttpUtility.UrlEncode(cql)}&start={start}&limit={limit}&expand=content.extensions";
                if (!string.IsNullOrWhiteSpace(pageType))
                {
                    // The container expansion is needed only for the pageType filter below.
                    endpoint += ",content.container";
                }
                responseModel = ApiHelper.Connect<CqlResponseModel>(endpoint);
                long size = 0;
                if (!string.IsNullOrWhiteSpace(pageType))
                {
                    size = responseModel.results.Where(item => item.content.container.type.ToLower().Equals(pageType)).Sum(item => item.content.extensions.fileSize);
                }
                else
                {
                    size = responseModel.results.Sum(item => item.content.extensions.fileSize);
                }
                total += size;
                // Advances by the limit the server reports, not the requested one, so a
                // server-capped page size is still followed correctly.
                start += responseModel.limit;
            } while (responseModel.size >= 1);
            return total;
        }

        /// <summary>
        /// Walks every page of content of the given type, optionally within one space. For each
        /// item it adds attachment and comment counts by following their own paged child links. The
        /// expand list must request exactly the children that the loops below read.
        /// </summary>
        public static IConfluenceSummary GetSummary(string type, string spaceKey = null, bool allVersion = false, bool loadComment = true, bool loadAttachment = true)
        {
            if(string.IsNullOrWhiteSpace(type))
            {
                throw new ArgumentNullException(nameof (type));
            }
            var summary = new ConfluenceSummary();
            var endpoint = new StringBuilder();
            endpoint.Append("rest/api/content?");
            endpoint.Append("type=" + type);
            if(!string.IsNullOrWhiteSpace(spaceKey))
            {
                endpoint.Append("&spaceKey=" + spaceKey);
            }
            List<string> expands = new List<string>();
            if (loadAttachment)
            {
                expands.Add("children.attachment");
            }
            if (loadComment)
            {
                expands.Add("children.comment");
            }
            if (allVersion)
            {
                expands.Add("version");
            }
            if (expands.Count > 0)
            {
                endpoint.Append("&expand=");
                endpoint.Append(string.Join(",", expands));
            }
            var query = endpoint.ToString();
            while (!string.IsNullOrWhiteSpace(query))
            {
                var data = ApiHelper.Connect<GetContentResponseModel>(query);
                foreach(var result in data.results)
                {
                    if (loadAttachment)
                    {
                        var attachment = result.children.attachment;
                        // size is the number of attachments in this child page only, so later
                        // pages are added in the loop below.
                        summary.AttachmentCount += attachment.size;
                        summary.AttachmentSize += attachment.results.Sum(item => item.extensions.fileSize);
                        if (allVersion)
                        {
                            foreach (var attResults in attachment.results)
                            {
                                summary.AllVersionAttachmentSize += GetAttachmentSizeWithVersions(attResults._links.download, attResults);
                            }
                        }
                        // Child next links are combined with the response's _base before the
                        // request is sent.
                        var nextAttachment = attachment._links.GetNextLink(data._links._base);
                        while (!string.IsNullOrWhiteSpace(nextAttachment))
                        {
                            var attachmentResult = ApiHelper.Connect<Attachment>(nextAttachment);
                            summary.AttachmentCount += attachmentResult.size;
                            summary.AttachmentSize += attachmentResult.results.Sum(item => item.extensions.fileSize);
                            if (allVersion)
                            {
                                foreach (var attResults in attachmentResult.results)
                                {
                                    summary.AllVersionAttachmentSize += GetAttachmentSizeWithVersions(attResults._links.download, attResults);
                                }
                            }
                            nextAttachment = attachmentResult._links.GetNextLink(data._links._base);
                        }
                    }
                    if (loadComment)
                    {
                        var comment = result.children.comment;
                        summary.CommentCount += comment.size;
                        var nextComment = comment._links.GetNextLink(data._links._base);
                        while (!string.IsNullOrWhiteSpace(nextComment))
                        {
                            var commentResult = ApiHelper.Connect<Comment>(nextComment);
                            summary.CommentCount += commentResult.size;
                            nextComment = commentResult._links.GetNextLink(data._links._base);
                        }
                    }
                }
                if (allVersion)
                {
                    // Each item adds its current version number, so a page at version 3 counts as
                    // 3 versions.
                    summary.PageCountAllVersion += data.results.Sum(item => item.version.number);
                }
                summary.PageCount += data.size;
                // The top-level next link is used as returned, without the base prefix;
                // ApiHelper.Connect resolves it against its base address.
                query = data._links.GetNextLink();
            }
            return summary;
        }
        /// <summary>
        /// Reads the latest version number from the download URL, for example "...?version=3...",
        /// and then fetches versions 3, 2 and 1 one at a time, summing their sizes. This makes one
        /// request per version. A URL without a version number gives 0.
        /// </summary>
        public static long GetAttachmentSizeWithVersions(string downloadurl, ContentResult attachment)
        {
            long totalSize = 0;
            if (!string.IsNullOrEmpty(downloadurl))
            {
                int lastVersion = 0;
                Regex reg = new Regex("version=(\\d+)");
                Match matcherattach = reg.Match(downloadurl);
                if (matcherattach.Success && int.TryParse(matcherattach.Groups[1].Value, out lastVersion))
                {
                    for (int version = lastVersion; version >= 1; version--)
                    {
                        var attchment = GetAttachmentHistory(version, attachment.id);
                        if (attchment != null)
                        {
                            // Versions that could not be fetched come back null and are skipped,
                            // so the total can be partial.
                            totalSize += attchment.extensions.fileSize;
                        }
                    }
                }
            }
            return totalSize;
        }

        /// <summary>
        /// Fetches one historical version of a content item, for example id "123" and version 2
        /// giving "rest/api/content/123?status=historical&amp;version=2".
        /// </summary>
        public static ContentResult GetAttachmentHistory(int version, string id)
        {
            var endpoint = new StringBuilder();
            endpoint.Append("rest/api/content/" + id + "?");
            endpoint.Append("status=historical");
            endpoint.Append(string.Format("&version={0}", version));
            return ApiHelper.Connect<ContentResult>(endpoint.ToString());
        }
        public static int GetSpaceCount(bool includePersonal = true)
        {
            int total = 0;
            var endpoint = $"rest/api/space";
            if (!includePersonal)
            {
                // type=global leaves personal spaces out of the count.
                endpoint += "?type=global";
            }
            var data = ApiHelper.Connect<GetSpacesResponseModel>(endpoint);
            // Each page adds its own result count, and the next links are followed until none is
            // returned.
            total += data.size;
            var next = data._links.GetNextLink();
            while(!string.IsNullOrWhiteSpace(next))
            {
                var nextData = ApiHelper.Connect<GetSpacesResponseModel>(next);
                total += nextData.size;
                next = nextData._links.GetNextLink();
            }
            return total;
        }

        /// <summary>
        /// Returns the next link unchanged, relative to the server. It also returns empty when
        /// _base is missing, even though _base is not used in the result.
        /// </summary>
        public static string GetNextLink(this _Links link)
        {
            if(link == null || string.IsNullOrWhiteSpace(link.next) || string.IsNullOrWhiteSpace(link._base))
            {
                return string.Empty;
            }
            return (link.next ?? "");
        }

        public static string GetNextLink(this _Links link, string baseLink)
        {
            if (link == null || string.IsNullOrWhiteSpace(link.next) || string.IsNullOrWhiteSpace(baseLink))
            {
                return string.Empty;
            }
            // Child next links are relative, so the base is put in front of them.
            return $"{baseLink}{link.next}";
        }


        /// <summary>
        /// Returns a new summary whose every field is the sum of both inputs; neither input is
        /// modified here. A null argument throws.
        /// </summary>
        public static IConfluenceSummary Add(this IConfluenceSummary summary1, IConfluenceSummary summary2)
        {
            return new ConfluenceSummary
            {
                AttachmentCount = summary1.AttachmentCount + summary2.AttachmentCount,
                AttachmentSize = summary1.AttachmentSize + summary2.AttachmentSize,
                CommentCount = summary1.CommentCount + summary2.CommentCount,
                AllVersionAttachmentSize = summary1.AllVersionAttachmentSize + summary2.AllVersionAttachmentSize,
                PageCountAllVersion = summary1.PageCountAllVersion + summary2.PageCountAllVersion,
                PageCount = summary1.PageCount + summary2.PageCount
            };
        }
    }
}
