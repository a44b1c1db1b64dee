/*
 * Caches the remote service's space, page, blog, attachment and comment lists in static
 * dictionaries that share one lock. The first request for a key calls the service and stores the
 * result, and later requests return the stored sequence until ClearMaps empties everything. The
 * keys do not include the service, so all service instances read the same cached entries. The
 * aggregating overloads loop over spaces or page ids and call the cached per-key methods. Any
 * exception for one item is swallowed, so that item adds nothing to the combined list.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Talnelio.Common.EcmConfluenceExporter.APIService;
    using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

    public static class RestHelperExtensions
    {
        /// <summary>
        /// This single lock guards the check-then-add on every map, so two threads can't both fetch
        /// and add the same key.
        /// </summary>
        private static readonly object m_LockForMap = new object();
        /// <summary>
        /// Keyed by the includePersonal flag, so the filtered and unfiltered space lists are cached
        /// as two separate entries.
        /// </summary>
        private static Dictionary<bool, IEnumerable<RemoteSpaceSummary>> m_SpaceMap = new Dictionary<bool, IEnumerable<RemoteSpaceSummary>>();
        private static Dictionary<string, IEnumerable<RemotePageSummary>> m_PageMap = new Dictionary<string, IEnumerable<RemotePageSummary>>();
        private static Dictionary<string, IEnumerable<RemoteBlogEntrySummary>> m_BlogMap = new Dictionary<string, IEnumerable<RemoteBlogEntrySummary>>();
        private static Dictionary<long, IEnumerable<RemoteAttachment>> m_AttachmentMap = new Dictionary<long, IEnumerable<RemoteAttachment>>();
        private static Dictionary<long, IEnumerable<RemoteComment>> m_CommentMap = new Dictionary<long, IEnumerable<RemoteComment>>();

        /// <summary>
        /// Empties all five caches, so the next call for any key goes back to the service.
        /// </summary>
        public static void ClearMaps()
        {
            m_PageMap.Clear();
            m_BlogMap.Clear();
            m_AttachmentMap.Clear();
            m_CommentMap.Clear();
            m_SpaceMap.Clear();
        }

        public static IEnumerable<RemoteSpaceSummary> GetAllSpaces(this IConfluencRestApiService service, bool includePersonal = true)
        {
            IEnumerable<RemoteSpaceSummary> res;

            lock (m_LockForMap)
            {
                if (m_SpaceMap.ContainsKey(includePersonal))
                {
                    // Returning from inside the lock block still releases the lock.
                    return m_SpaceMap[includePersonal];
                }
                
                IEnumerable<RemoteSpaceSummary> spaces = service.GetSpaces();

                if (!includePersonal)
                {
                    // Where is deferred, so the cache stores the query. The type filter runs again
                    // each time the cached sequence is enumerated.
                    spaces = spaces.Where(item => !item.type.Equals("personal", StringComparison.OrdinalIgnoreCase));
                }
                
                m_SpaceMap.Add(includePersonal, spaces);
                res = spaces;
            }
        
            return res;
        }
        
        public static IEnumerable<RemoteBlogEntrySummary> GetBlogPages(this IConfluencRestApiService service, string spaceKey)
        {
            IEnumerable<RemoteBlogEntrySummary> res;
        
            lock (m_LockForMap)
            {
                // A null spaceKey makes the dictionary lookup throw ArgumentNullException.
                if (m_BlogMap.ContainsKey(spaceKey))
                {
                    return m_BlogMap[spaceKey];
                }
        
                // If the service call throws, nothing is added, so a later call for the same key
                // tries again.
                IEnumerable<RemoteBlogEntrySummary> blogEntries = service.GetBlogEntries( spaceKey );
                // A null from the service is replaced by an empty sequence so callers can AddRange
                // it. That empty result is cached too, so the key is not fetched again until
                // ClearMaps.
                blogEntries = blogEntries ?? Enumerable.Empty<RemoteBlogEntrySummary>();
                m_BlogMap.Add(spaceKey, blogEntries);
                res = blogEntries;
            }
        
            return res;
        }
        
        /// <summary>
        /// Gathers blog entries from every space, personal ones included by the default flag, into
        /// a new list on each call. Entries come from the per-space cache.
        /// </summary>
        public static IEnumerable<RemoteBlogEntrySummary> GetBlogPages(this IConfluencRestApiService service)
        {
            var blogEntries = new List<RemoteBlogEntrySummary>();
        
            // GetAllSpaces is outside the try, so a failure to list spaces reaches the caller. A
            // failure for one space only skips that space.
            foreach (var s in service.GetAllSpaces())
            {
                try
                {
                    var key = s.key;
        
                    var pages = service.GetBlogPages( key );
        
                    blogEntries.AddRange(pages);
                }
                catch (Exception)
                {
        
                }
            }
        
            return blogEntries;
        }
        
        public static IEnumerable<RemotePageSummary> GetWikiPages(this IConfluencRestApiService service, string spaceKey)
        {
            IEnumerable<RemotePageSummary> res;
        
            lock (m_LockForMap)
            {
                if (m_PageMap.ContainsKey(spaceKey))
                {
                    return m_PageMap[spaceKey];
                }
        
                IEnumerable<RemotePageSummary> pages = service.GetPages( spaceKey );
                pages = pages ?? Enumerable.Empty<RemotePageSummary>();
                m_PageMap.Add(spaceKey, pages);
                res = pages;
            }
        
            return res;
        }
        
        /// <summary>
        /// Gathers pages from every space, personal included, into a new list. A space whose fetch
        /// throws contributes no pages.
        /// </summary>
        public static IEnumerable<RemotePageSummary> GetWikiPages(this IConfluencRestApiService service)
        {
            var pages = new List<RemotePageSummary>();
        
            foreach (var s in service.GetAllSpaces())
            {
                try
                {
                    var key = s.key;
        
                    var spacePages = service.GetWikiPages(key);
                    pages.AddRange(spacePages);
                }
                catch (Exception)
                {
                    
                }
            }
        
            return pages;
        }
        
        /// <summary>
        /// Caches the attachments per page id. As with the other per-key methods, a thrown call
        /// caches nothing and a null result is cached as empty.
        /// </summary>
        public static IEnumerable<RemoteAttachment> GetAllAttachments(this IConfluencRestApiService service, long pageId)
        {
            IEnumerable<RemoteAttachment> res;
        
            lock (m_LockForMap)
            {
                if (m_AttachmentMap.ContainsKey(pageId))
                {
                    return m_AttachmentMap[pageId];
                }
                
                IEnumerable<RemoteAttachment> attachments = service.GetAttachments( pageId );
                attachments = attachments ?? Enumerable.Empty<RemoteAttachment>();
                m_AttachmentMap.Add(pageId, attachments);
                res = attachments;
            }
        
            return res;
        }
        
        /// <summary>
        /// Duplicate ids are not removed. Ids {5, 5} with two attachments on page 5 yield four
        /// entries, the same cached pair added twice.
        /// </summary>
        public static IEnumerable<RemoteAttachment> GetAttachments(this IConfluencRestApiService service, IEnumerable<long> pageIds)
        {
            var attachments = new List<RemoteAttachment>();
        
            foreach (var p in pageIds)
            {
                try
                {
                    var a = service.GetAllAttachments( p );
                    attachments.AddRange(a);
                }
                catch (Exception)
                {
        
                }
            }
        
            return attachments;
        }
        
        /// <summary>
        /// Same caching as GetAllAttachments, keyed by page id in the comment map.
        /// </summary>
        public static IEnumerable<RemoteComment> GetAllComments(this IConfluencRestApiService service, long pageId)
        {
            IEnumerable<RemoteComment> res;
        
            lock (m_LockForMap)
            {
                if (m_CommentMap.ContainsKey(pageId))
                {
                    return m_CommentMap[pageId];
                }
                
                IEnumerable<RemoteComment> comments = service.GetComments( pageId );
                comments = comments ?? Enumerable.Empty<RemoteComment>();
                m_CommentMap.Add(pageId, comments);
                res = comments;
            }
        
            return res;
        }
        
        /// <summary>
        /// A page whose comment fetch throws is skipped. The others are still collected in input
        /// order.
        /// </summary>
        public static IEnumerable<RemoteComment> GetComments(this IConfluencRestApiService service, IEnumerable<long> pageIds)
        {
            var comments = new List<RemoteComment>();
        
            foreach (var p in pageIds)
            {
                try
                {
                    var c = service.GetAllComments( p );
                    comments.AddRange(c);
                }
                catch (Exception)
                {
        
                }
            }
        
            return comments;
        }
    }
}
