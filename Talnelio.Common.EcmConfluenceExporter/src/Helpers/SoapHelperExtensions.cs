using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.Helpers
{
    public static class SoapHelperExtensions
    {
        private static readonly object m_LockForMap = new object();

        #region Public Methods

        /// <summary>
        /// Cached per includePersonal flag, so at most two space lists are held at once.
        /// </summary>
        private static Dictionary<bool, IEnumerable<RemoteSpaceSummary>> m_SpaceMap = new Dictionary<bool, IEnumerable<RemoteSpaceSummary>>();

        private static Dictionary<string, IEnumerable<RemotePageSummary>> m_PageMap = new Dictionary<string, IEnumerable<RemotePageSummary>>();

        private static Dictionary<string, IEnumerable<RemoteBlogEntrySummary>> m_BlogMap = new Dictionary<string, IEnumerable<RemoteBlogEntrySummary>>();

        private static Dictionary<long, IEnumerable<RemoteAttachment>> m_AttachmentMap = new Dictionary<long, IEnumerable<RemoteAttachment>>();

        private static Dictionary<long, IEnumerable<RemoteComment>> m_CommentMap = new Dictionary<long, IEnumerable<RemoteComment>>();

        /// <summary>
        /// Clears every cache without taking the map lock, so it should not run while another
        /// thread is fetching.
        /// </summary>
        public static void ClearMaps()
        {
            m_PageMap.Clear();
            m_BlogMap.Clear();
            m_AttachmentMap.Clear();
            m_CommentMap.Clear();
            m_SpaceMap.Clear();
        }

        /// <summary>
        /// Helper for the fetching of spaces
        /// </summary>
        /// <param name="service">Soap service</param>
        /// <param name="includePersonal">Whether to include personal spaces</param>
        /// <returns>List of spaces</returns>
        public static IEnumerable<RemoteSpaceSummary> GetAllSpaces(this IConfluenceSoapapiService service, bool includePersonal = true)
        {
            // The remote call runs inside the lock, so concurrent callers wait for the first fetch
            // instead of fetching twice.
            lock (m_LockForMap)
            {
                if (m_SpaceMap.ContainsKey(includePersonal))
                    return m_SpaceMap[includePersonal];
                // Filtering is a deferred LINQ query over this result; the cache stores the query,
                // and it is evaluated again each time it is enumerated.
                IEnumerable<RemoteSpaceSummary> spaces = service.GetSpaces();
                if (!includePersonal)
                {
                    //filter personal spaces.
                    spaces = from item in spaces where !item.type.Equals("personal", StringComparison.OrdinalIgnoreCase) select item;
                }

                m_SpaceMap.Add(includePersonal, spaces);
                return spaces;
            }
        }

        /// <summary>
        /// Helper for the fetching of blogs
        /// </summary>
        /// <param name="service">Soap service</param>
        /// <param name="spaceKey">Space key</param>
        /// <returns>List of blog entry summaries</returns>
        public static IEnumerable<RemoteBlogEntrySummary> GetBlogPages(
            this IConfluenceSoapapiService service, string spaceKey)
        {
            lock (m_LockForMap)
            {
                // A null spaceKey makes ContainsKey throw ArgumentNullException.
                if (m_BlogMap.ContainsKey(spaceKey))
                    return m_BlogMap[spaceKey];
                // A null server result is cached as an empty sequence, so an empty space is not
                // fetched again.
                IEnumerable<RemoteBlogEntrySummary> remoteBlogEntrySummaries = service.GetBlogEntries(spaceKey) ?? Enumerable.Empty<RemoteBlogEntrySummary>();
                m_BlogMap.Add(spaceKey, remoteBlogEntrySummaries);
                return remoteBlogEntrySummaries;
            }
        }

        /// <summary>
        /// Helper for the fetching of all blogs in all spaces.
        /// </summary>
        /// <param name="service">Soap Service.</param>
        /// <returns>List of blog entry summaries</returns>
        public static IEnumerable<RemoteBlogEntrySummary> GetBlogPages(this IConfluenceSoapapiService service)
        {
            // Uses the cache that includes personal spaces.
            var allBlogPages = new List<RemoteBlogEntrySummary>();
            var spaces = GetAllSpaces(service);
            foreach (var spaceItem in spaces)
            {
                // A failing space is skipped and nothing is cached for it, so the next call asks
                // the server again.
                try
                {
                    var spaceKey = spaceItem.key;
                    var pages = GetBlogPages(service, spaceKey);
                    allBlogPages.AddRange(pages);
                }
                catch (Exception ex)
                {
                    // Ignore this exception - some Confluence 3 versions cannot handle the getBlogEntries well.
                }
            }
            return allBlogPages;
        }

        /// <summary>
        /// Helper for the fetching of pages
        /// </summary>
        /// <param name="service">Soap service</param>
        /// <param name="spaceKey">Space key</param>
        /// <returns>List of remote page summaries</returns>
        public static IEnumerable<RemotePageSummary> GetWikiPages(
            this IConfluenceSoapapiService service, string spaceKey)
        {
            lock (m_LockForMap)
            {
                if (m_PageMap.ContainsKey(spaceKey))
                    return m_PageMap[spaceKey];
                // Same null-to-empty and cache-once rule as the blog lookup; a failed call throws
                // before Add, so nothing is cached.
                IEnumerable<RemotePageSummary> remotePageSummaries = service.GetPages(spaceKey) ?? Enumerable.Empty<RemotePageSummary>();
                m_PageMap.Add(spaceKey, remotePageSummaries);
                return remotePageSummaries;
            }
        }

        /// <summary>
        /// Helper for the fetching of all wiki pages.
        /// </summary>
        /// <param name="service">Soap service</param>
        /// <returns>Remote page summaries.</returns>
        public static IEnumerable<RemotePageSummary> GetWikiPages(this IConfluenceSoapapiService service)
        {
            // Collects pages across all spaces including personal ones; a space whose fetch throws
            // is left out with no error reported.
            var allPages = new List<RemotePageSummary>();
            var spaces = GetAllSpaces(service);
            foreach (var spaceItem in spaces)
            {
                try
                {
                    var spaceKey = spaceItem.key;
                    var pages = GetWikiPages(service, spaceKey);
                    allPages.AddRange(pages);
                }
                catch (Exception ex)
                {
                }
            }
            return allPages;
        }

        /// <summary>
        /// Gets all attachments.
        /// </summary>
        /// <param name="service">Soap service</param>
        /// <param name="pageId">Page Id</param>
        /// <returns>Page all attachments.</returns>
        public static IEnumerable<RemoteAttachment> GetAllAttachments(this IConfluenceSoapapiService service, long pageId)
        {
            // Keyed by page id; the first successful result, empty included, is reused until
            // ClearMaps.
            lock (m_LockForMap)
            {
                if (m_AttachmentMap.ContainsKey(pageId))
                    return m_AttachmentMap[pageId];
                IEnumerable<RemoteAttachment> attachments = service.GetAttachments(pageId) ?? Enumerable.Empty<RemoteAttachment>();
                m_AttachmentMap.Add(pageId, attachments);
                return attachments;
            }
        }

        /// <summary>
        /// Helper for the fetching of all the attachments of all the pages in a space.
        /// </summary>
        /// <param name="service">Soap Service</param>
        /// <param name="pageIds">Page Ids</param>
        /// <returns>List of attachments</returns>
        public static IEnumerable<RemoteAttachment> GetAttachments(this IConfluenceSoapapiService service, IEnumerable<long> pageIds)
        {
            // Each page id goes through the cached lookup; repeated ids add their attachments
            // again, and a failing page is skipped.
            var attachments = new List<RemoteAttachment>();
            foreach (var pageId in pageIds)
            {
                try
                {
                    var attachmentsOnAPage = service.GetAllAttachments(pageId);
                    attachments.AddRange(attachmentsOnAPage);
                }
                catch (Exception ex)
                {
                }
            }
            return attachments;
        }

        /// <summary>
        /// Helper for the fetching of comments
        /// </summary>
        /// <param name="service">Soap service</param>
        /// <param name="pageId">Page Id</param>
        /// <returns>List of comments</returns>
        public static IEnumerable<RemoteComment> GetAllComments(this IConfluenceSoapapiService service, long pageId)
        {
            // Same caching rule as attachments, keyed by page id.
            lock (m_LockForMap)
            {
                if (m_CommentMap.ContainsKey(pageId))
                    return m_CommentMap[pageId];
                IEnumerable<RemoteComment> remoteComments = service.GetComments(pageId) ?? Enumerable.Empty<RemoteComment>();
                m_CommentMap.Add(pageId, remoteComments);
                return remoteComments;
            }
        }

        /// <summary>
        /// Helper for the fetching of comments with a list of page Ids.
        /// </summary>
        /// <param name="service">Soap Service</param>
        /// <param name="pageIds">List of page Ids</param>
        /// <returns>List of comments</returns>
        public static IEnumerable<RemoteComment> GetComments(this IConfluenceSoapapiService service, IEnumerable<long> pageIds)
        {
            // Duplicate page ids add the same comments twice; a page whose fetch throws is
            // skipped.
            var remoteComments = new List<RemoteComment>();
            foreach (var pageId in pageIds)
            {
                try
                {
                    var commentsOnAPage = service.GetAllComments(pageId);
                    remoteComments.AddRange(commentsOnAPage);
                }
                catch (Exception ex)
                {
                }
            }
            return remoteComments;
        }

        #endregion
    }
}
