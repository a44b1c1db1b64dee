/*
 * Estimates what exporting a Confluence folder would produce: how many subfolders it creates, and
 * an AnalysisReport of item counts, byte sizes and data items. There are two paths. The REST path
 * reads prebuilt summaries from HelperExtensions.GetSummary and counts spaces with
 * HelperExtensions.GetSpaceCount. The SOAP path fetches pages, blog posts, attachments and
 * comments from an IConfluenceSoapapiService and adds them up itself. When no type is passed, each
 * Folder method reads the folder's "itemType" property, and it returns zero or an empty report if
 * that is missing or the type is not handled. Each summary method fills FolderCount by calling the
 * matching GetSubFolderCount overload.
 */
using System.Linq;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.Helpers;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmExporter;
using ItemType = Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions
{
    public static class FolderExtensions
    {
        /// <summary>
        /// Counts the folders an export of this folder creates. For a Space, that is one folder per
        /// enabled content kind. For the Confluence root, each space adds itself plus those kinds.
        /// Example: pages and blogs on, bookmarks on with version 4, three spaces and no personal
        /// spaces gives i = 2, so 3 * 3 = 9.
        /// </summary>
        public static int GetSubFolderCount(this Folder folder, ItemType? type = null, CustomOptions options = null,
            int version = 0)
        {
            if (type == null)
            {
                // The "as ItemType?" cast yields null when the property is absent or its value is
                // not a boxed ItemType, and that case returns 0.
                type =
                    folder.Properties.FirstOrDefault(item => item.Property.Id == "itemType")?.Value as
                        ItemType?;
                if (type == null)
                {
                    return 0;
                }
            }
            // Every other type, including WikiPagesFolder and BlogPagesFolder, falls through to 0.
            if (type == ItemType.Confluence || type == ItemType.Space)
            {
                // Without options no content kind can be counted, so even a Space reports 0.
                if (options == null)
                {
                    return 0;
                }
                var i = 0;
                if (options.ExportPage)
                {
                    i++;
                }
                if (options.ExportEmails)
                {
                    i++;
                }
                if (options.ExportBlog)
                {
                    i++;
                }
                // The bookmarks folder counts only while version is below 4.
                if (options.ExportBookMarks && version < 4)
                {
                    i++;
                }
                if (type == ItemType.Space)
                {
                    return i;
                }
                // The + 1 counts the space folder itself alongside its i content folders.
                var count = HelperExtensions.GetSpaceCount(options.ExportPersonalSpaces) * (i + 1);
                // Including personal spaces adds one more folder on top of the per-space total.
                if (options.ExportPersonalSpaces)
                {
                    count++;
                }
                return count;
            }
            return 0;
        }
        /// <summary>
        /// Follows the same rules as the overload above, except that the number of spaces comes
        /// from the service rather than from HelperExtensions.
        /// </summary>
        public static int GetSubFolderCount(this Folder folder, IConfluenceSoapapiService service, ItemType? type = null,
            CustomOptions options = null,
            int version = 0)
        {
            if (type == null)
            {
                type =
                    folder.Properties.FirstOrDefault(item => item.Property.Id == "itemType")?.Value as
                        ItemType?;
                if (type == null)
                {
                    return 0;
                }
            }
            if (type == ItemType.Confluence || type == ItemType.Space)
            {
                if (options == null)
                {
                    return 0;
                }
                var i = 0;
                if (options.ExportPage)
                {
                    i++;
                }
                if (options.ExportEmails)
                {
                    i++;
                }
                if (options.ExportBlog)
                {
                    i++;
                }
                if (options.ExportBookMarks && version < 4)
                {
                    i++;
                }
                if (type == ItemType.Space)
                {
                    return i;
                }
                // Count() enumerates the whole space list returned by the service on each call.
                var count = service.GetAllSpaces(options.ExportPersonalSpaces).Count() * (i + 1);
                if (options.ExportPersonalSpaces)
                {
                    count++;
                }
                return count;
            }
            return 0;
        }
        /// <summary>
        /// Builds the report from REST summaries. Pages and all attachments count as items. Blog
        /// posts and comments count as data items instead. The "with version" figures swap in
        /// all-version page counts and page attachment sizes. A type that is not handled returns a
        /// zeroed report.
        /// </summary>
        public static AnalysisReport GetFolderSummaryRest(this Folder folder, ItemType? type = null, CustomOptions options = null, int version = 0)
        {
            var result = new AnalysisReport();
            if (type == null)
            {
                type =
                    folder.Properties.FirstOrDefault(item => item.Property.Id == "itemType")?.Value as
                        ItemType?;
                if (type == null)
                {
                    return result;
                }
            }
            // A null space key asks for totals across the whole instance, not one space.
            if (type == ItemType.Confluence)
            {
                var page = HelperExtensions.GetSummary("page", null, true, true, true);
                var blogpost = HelperExtensions.GetSummary("blogpost", null, false, true, true);
                result.ItemCountWithoutVersion = page.PageCount + page.AttachmentCount + blogpost.AttachmentCount;
                result.ItemCountWithVersion = page.PageCountAllVersion + page.AttachmentCount +
                                              blogpost.AttachmentCount;
                result.SizeWithOutVersion = page.AttachmentSize + blogpost.AttachmentSize;
                result.FolderCount = folder.GetSubFolderCount(type, options, version);
                // SizeWithVersion takes page attachments across all versions plus blog
                // attachments, which carry no versions here.
                result.SizeWithVersion = page.AllVersionAttachmentSize + blogpost.AttachmentSize;
                result.DataItemCount = blogpost.PageCount + blogpost.CommentCount + page.CommentCount;
                return result;
            }
            if (type == ItemType.Space)
            {
                // If the folder has no "spaceKey" property, the key is null and the call matches
                // the root-level one.
                var spaceKey = folder.Properties.FirstOrDefault(item => item.Property.Id == "spaceKey")?.Value as string;
                var page = HelperExtensions.GetSummary("page", spaceKey, true, true, true);
                var blogpost = HelperExtensions.GetSummary("blogpost", spaceKey, false, true, true);
                result.ItemCountWithoutVersion = page.PageCount + page.AttachmentCount + blogpost.AttachmentCount;
                result.ItemCountWithVersion = page.PageCountAllVersion + page.AttachmentCount +
                                              blogpost.AttachmentCount;
                result.SizeWithOutVersion = page.AttachmentSize + blogpost.AttachmentSize;
                result.FolderCount = folder.GetSubFolderCount(type, options, version);
                result.SizeWithVersion = page.AllVersionAttachmentSize + blogpost.AttachmentSize;
                result.DataItemCount = blogpost.PageCount + blogpost.CommentCount + page.CommentCount;
                return result;
            }
            if (type == ItemType.WikiPagesFolder)
            {
                var spaceKey = folder.Properties.FirstOrDefault(item => item.Property.Id == "spaceKey")?.Value as string;
                var page = HelperExtensions.GetSummary("page", spaceKey, true, true, true);
                // Only pages and their attachments count here, with no blog content.
                result.ItemCountWithoutVersion = page.PageCount + page.AttachmentCount;
                result.ItemCountWithVersion = page.PageCountAllVersion + page.AttachmentCount;
                result.SizeWithOutVersion = page.AttachmentSize;
                // No options are passed, and this type is not Confluence or Space, so FolderCount
                // ends up 0.
                result.FolderCount = folder.GetSubFolderCount(type);
                result.SizeWithVersion = page.AllVersionAttachmentSize;
                result.DataItemCount = page.CommentCount;
                return result;
            }
            if (type == ItemType.BlogPagesFolder)
            {
                var spaceKey = folder.Properties.FirstOrDefault(item => item.Property.Id == "spaceKey")?.Value as
                    string;
                var blogpost = HelperExtensions.GetSummary("blogpost", spaceKey, false, true, true);
                result.ItemCountWithoutVersion = blogpost.AttachmentCount;
                // Blog attachment figures have no versioned variant on this path, so the
                // with-version values copy the plain ones.
                result.ItemCountWithVersion = result.ItemCountWithoutVersion;
                result.SizeWithOutVersion = blogpost.AttachmentSize;
                result.FolderCount = folder.GetSubFolderCount(type);
                result.SizeWithVersion = result.SizeWithOutVersion;
                // Blog posts themselves are data items, not items, so they appear only here.
                result.DataItemCount = blogpost.PageCount + blogpost.CommentCount;
                return result;
            }
            return result;
        }
        /// <summary>
        /// Builds the same report shape as the REST method from raw SOAP data. A null service
        /// returns an empty report right after the type is resolved, so no service call is made.
        /// </summary>
        public static AnalysisReport GetFolderSummarySoap(this Folder folder, IConfluenceSoapapiService service, ItemType? type = null,
            CustomOptions options = null, int version = 0)
        {
            var result = new AnalysisReport();
            if (type == null)
            {
                type =
                    folder.Properties.FirstOrDefault(item => item.Property.Id == "itemType")?.Value as
                        ItemType?;
                if (type == null)
                {
                    return result;
                }
            }
            if (service == null)
            {
                return result;
            }
            if (type == ItemType.Confluence)
            {
                var wikiPages = service.GetWikiPages();
                var blogPages = service.GetBlogPages();
                // One id sequence covering wiki and blog pages feeds both the attachment and the
                // comment lookups.
                var pageIds = wikiPages.Select(item => item.id).Concat(blogPages.Select(item => item.id));
                var attachments = service.GetAttachments(pageIds);
                var comments = service.GetComments(pageIds);
                result.ItemCountWithoutVersion = wikiPages.Count() + attachments.Count();
                // A page whose version is below 1 still counts once. Example: versions 3, 0 and 1
                // sum to 3 + 1 + 1 = 5.
                result.ItemCountWithVersion = wikiPages.Sum(page => page.version < 1 ? 1 : page.version) +
                                              attachments.Count();
                result.SizeWithOutVersion = attachments.Sum(item => item.fileSize);
                result.FolderCount = folder.GetSubFolderCount(service, type, options, version);
                // Attachment versions are not fetched here, so the size with versions equals the
                // size without.
                result.SizeWithVersion = result.SizeWithOutVersion;
                // Wiki pages are already counted as items, so only blog posts and comments count
                // as data items.
                result.DataItemCount = blogPages.Count() + comments.Count();
                return result;
            }
            if (type == ItemType.Space)
            {
                var spaceKey = folder.Properties.FirstOrDefault(item => item.Property.Id == "spaceKey")?.Value as
                    string;
                // A missing "spaceKey" property passes null to these calls.
                var wikiPages = service.GetWikiPages(spaceKey);
                var blogPages = service.GetBlogPages(spaceKey);
                var pageIds = wikiPages.Select(item => item.id).Concat(blogPages.Select(item => item.id));
                var attachments = service.GetAttachments(pageIds);
                var comments = service.GetComments(pageIds);
                result.ItemCountWithoutVersion = wikiPages.Count() + attachments.Count();
                result.ItemCountWithVersion = wikiPages.Sum(page => page.version < 1 ? 1 : page.version) +
                                              attachments.Count();
                result.SizeWithOutVersion = attachments.Sum(item => item.fileSize);
                result.FolderCount = folder.GetSubFolderCount(service, type, options, version);
                result.SizeWithVersion = result.SizeWithOutVersion;
                result.DataItemCount = blogPages.Count() + comments.Count();
                return result;
            }
            if (type == ItemType.WikiPagesFolder)
            {
                var spaceKey = folder.Properties.FirstOrDefault(item => item.Property.Id == "spaceKey")?.Value as
                    string;
                var wikiPages = service.GetPages(spaceKey);
                var pageIds = wikiPages.Select(item => item.id);
                var attachments = service.GetAttachments(pageIds);
                var comments = service.GetComments(pageIds);
                // Both wiki pages and their attachments count as items. DataItemCount below holds
                // only the comments on these pages.
                result.ItemCountWithoutVersion = wikiPages.Count() + attachments.Count();
                result.ItemCountWithVersion = wikiPages.Sum(page => page.version < 1 ? 1 : page.version) +
                                              attachments.Count();
                result.SizeWithOutVersion = attachments.Sum(item => item.fileSize);
                // This overload returns 0 for WikiPagesFolder, because the type is not Confluence
                // or Space.
                result.FolderCount = folder.GetSubFolderCount(service, type);
                result.SizeWithVersion = result.SizeWithOutVersion;
                result.DataItemCount = comments.Count();
                return result;
            }
            if (type == ItemType.BlogPagesFolder)
            {
                var spaceKey = folder.Properties.FirstOrDefault(item => item.Property.Id == "spaceKey")?.Value as
                    string;
                var blogPages = service.GetBlogPages(spaceKey);
                var pageIds = blogPages.Select(item => item.id);
                var attachments = service.GetAttachments(pageIds);
                var comments = service.GetComments(pageIds);
                // Blog posts are not items, so both item counts are just the attachments.
                result.ItemCountWithoutVersion = attachments.Count();
                result.ItemCountWithVersion = attachments.Count();
                result.SizeWithOutVersion = attachments.Sum(item => item.fileSize);
                result.FolderCount = folder.GetSubFolderCount(service, type);
                result.SizeWithVersion = result.SizeWithOutVersion;
                // Blog posts and their comments make up the data items.
                result.DataItemCount = blogPages.Count() + comments.Count();
                return result;
            }
            return result;
        }
        /// <summary>
        /// Reports whether any folder below this one, at any depth, is marked for export. The
        /// folder's own ExportItems flag is never checked.
        /// </summary>
        public static bool IsChildSelected(this Folder folder)
        {
            if (folder.HasChildFolders)
            {
                // The direct children are checked first, so a marked child returns at once without
                // any deeper walk.
                if (folder.ChildFolders.Any(item => item.ExportItems))
                {
                    return true;
                }
                // Recurses depth-first, and Any stops at the first subtree that holds a marked
                // folder. A child without child folders yields false.
                return folder.ChildFolders.Any(childFolder => IsChildSelected(childFolder));
            }
            return false;
        }
    }
}
