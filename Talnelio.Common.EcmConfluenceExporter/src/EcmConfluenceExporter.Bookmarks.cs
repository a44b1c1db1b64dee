/*
 * Turns the bookmark pages of a Confluence page listing into exporter items placed under a parent
 * folder. The single method walks the page summaries in order and finds the entry titled
 * ".bookmarks". It then fetches each later page whose parent is that entry and builds one DataItem
 * for it, plus optional DataItems for older versions. Link placeholders in the content are
 * resolved to titles through a shared id-to-title cache and remote page or blog lookups before the
 * URL and description are extracted. Attachment and comment folders are shared by all bookmarks
 * through by-reference variables and appended once after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter
    {
        /// <summary>
        /// Returns version items and bookmark items in the order they are built, followed by at
        /// most one attachment folder and one comment folder; an empty input yields an empty array.
        /// </summary>
        private IEnumerable<Item> CreateBookmark(IEnumerable<RemotePageSummary> pageList, Folder parent)
        {
            // Collects every produced item, so version items of a bookmark always come before the
            // bookmark's own item.
            List<Item> items = new List<Item>();

            // -1 means no ".bookmarks" entry has been seen yet; until one is found, only summaries
            // whose parentId is itself -1 pass the filter below.
            long bkParentId = -1;
            // Keyed by linked page id; a page is stored only when it lives in the same space as
            // the bookmark, and a repeated id overwrites the earlier entry.
            Dictionary<long, RemotePage> ids = new Dictionary<long, RemotePage>();
            // Both folders start null and are handed by reference to the folder helpers, so one
            // instance can carry over between bookmarks and be added only once at the end.
            Folder attachmentFolder = null;
            Folder commentFolder = null;
            foreach (RemotePageSummary remoteChildPage in pageList)
            {
                // The ".bookmarks" entry itself is never exported; it only sets the parent id that
                // the following summaries are matched against.
                if (remoteChildPage.title == ".bookmarks")
                {
                    bkParentId = remoteChildPage.id;
                }
                else
                {
                    // Because the filter depends on what has been seen so far, a bookmark summary
                    // listed before its ".bookmarks" entry is skipped.
                    if (remoteChildPage.parentId != bkParentId)
                        continue;

                    // This fetch is outside the try below, so a failure here is not turned into a
                    // log entry and leaves the method.
                    RemotePage page = GetPage(remoteChildPage.id);

                    try
                    {
                        // Version items are built before the current bookmark item, so they stay
                        // in the result even if later steps for this page fail.
                        if (_customOptions.ExportVersions)
                        {
                            RemotePageHistory[] pageHistory = GetPageHistory(page.id);
                            Log.WriteLine(LogLevel.WARNING, LogName, "The total number of versions {0} in Bookmarks {1}", pageHistory.Length, page.title);

                            //finding last max number of version nos
                            if (_customOptions.MaxNosOfVersions > 1)
                            {
                                // Walks version numbers downward from the history length, taking
                                // MaxNosOfVersions - 1 numbers. For example, length 5 and max 3
                                // give iCtrVer 5 and then 4, and the loop stops at 3.
                                for (int iCtrVer = pageHistory.Length; iCtrVer > pageHistory.Length - _customOptions.MaxNosOfVersions + 1; iCtrVer--)
                                {
                                    foreach (RemotePageHistory remotePageVersion in pageHistory)
                                    {
                                        // The history is matched by its version field rather than
                                        // by array position, so each counter value scans the whole
                                        // history and may match zero or several entries.
                                        if (iCtrVer == remotePageVersion.version)
                                        {
                                            RemotePage versionPage = GetPage(remotePageVersion.id);
                                            Log.WriteLine(LogLevel.INFORMATION, LogName, "Creating Bookmark page history of page title :{0}", versionPage.title);
                                            _executionReport.AddEntry(Common.ExecutionReport.ExecutionReportEntryType.Success, "Processing version ({0}/{1}) of Bookmark page: {2}",
                                                versionPage.version, pageHistory.Length, versionPage.title);

                                            // Each version becomes a separate DataItem under the
                                            // same parent, with the version number as its Versions
                                            // string.
                                            DataItem pageVersion = new DataItem(parent, versionPage.title, versionPage.url,
                                                ConfluencePropertySets.BookmarkPropertySet) { Versions = versionPage.version.ToString() };
                                            pageVersion.AddPropertyValue(ConfluenceProperties.IdProperty, versionPage.id);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.TitleProperty, versionPage.title);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, versionPage.url);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, versionPage.space);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.VersionProperty, versionPage.version);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.CreatorProperty, versionPage.creator);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.CreatedProperty, versionPage.created);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.ModifierProperty, versionPage.modifier);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.ModifiedProperty, versionPage.modified);
                                            string url;
                                            string description;
                                            ConfluenceUtils.GetValidUrlAndDescription(page.content, out url, out description);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.UrlProperty, url);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.DescriptionProperty, description);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.BookMark);
                                            pageVersion.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, versionPage.parentId);
                                            items.Add(pageVersion);
                                        } //end that version
                                    }
                                } //end fetch all history
                            }
                            else if (pageHistory.Length != 0)
                            {
                                // With MaxNosOfVersions equal to 0, every history entry is
                                // exported. A value of 1 or any negative value falls through both
                                // branches, so no version items are added.
                                if (_customOptions.MaxNosOfVersions == 0)
                                {
                                    foreach (RemotePageHistory remotePageVersion in pageHistory)
                                    {
                                        RemotePage versionPage = GetPage(remotePageVersion.id);
                                        Log.WriteLine(LogLevel.INFORMATION, LogName, "Creating Bookmark page history of page title :{0}", versionPage.title);
                                        _executionReport.AddEntry(Common.ExecutionReport.ExecutionReportEntryType.Success, "Processing version ({0}/{1}) of Bookmark page: {2}",
                                                versionPage.version, pageHistory.Length, versionPage.title);

                                        DataItem pageVersion = new DataItem(parent, versionPage.title, versionPage.url, ConfluencePropertySets.BookmarkPropertySet) { Versions = versionPage.version.ToString() };
                                        pageVersion.AddPropertyValue(ConfluenceProperties.IdProperty, versionPage.id);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.TitleProperty, versionPage.title);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, versionPage.url);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, versionPage.space);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.VersionProperty, versionPage.version);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.CreatorProperty, versionPage.creator);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.CreatedProperty, versionPage.created);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.ModifierProperty, versionPage.modifier);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.ModifiedProperty, versionPage.modified);
                                        string url;
                                        string description;
                                        ConfluenceUtils.GetValidUrlAndDescription(page.content, out url, out description);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.UrlProperty, url);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.DescriptionProperty, description);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.BookMark);
                                        pageVersion.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, versionPage.parentId);
                                        items.Add(pageVersion);
                                    } //end all page history
                                }
                            } //end pageHistory exists
                        } //end fetch pageHistory

                        // The current revision is always exported as its own item, whether or not
                        // versions were exported above.
                        DataItem bookmark = new DataItem(parent, page.title, page.url, ConfluencePropertySets.BookmarkPropertySet);
                        bookmark.Versions = page.version.ToString();

                        // Label names are joined with single spaces; the trailing space is trimmed
                        // when the keywords are stored.
                        RemoteLabel[] labels = GetLabelsById(page.id);
                        System.Text.StringBuilder keywords = new System.Text.StringBuilder();
                        foreach (RemoteLabel label in labels)
                        {
                            keywords.Append(label.name + " ");
                        }

                        System.Text.StringBuilder content = new System.Text.StringBuilder();
                        content.Append(page.content);
                        // Returns ids found in the content; each one is expected to appear as a
                        // "{#ITEMID:id}" placeholder that the loop replaces with a title.
                        List<long> linkedIds = ConfluenceUtils.ResolveLinkUrl(parent.Name, content, page.space);
                        if ((linkedIds != null) && linkedIds.Count > 0)
                        {
                            foreach (long linkid in linkedIds)
                            {
                                string linkedTitle = GetFromItemIdToItemTitle(linkid);
                                // A cached title is used without any remote call. On this path,
                                // the parent-name substitution done on the remote paths is not
                                // applied.
                                if (!string.IsNullOrEmpty(linkedTitle))
                                {
                                    content.Replace("{#ITEMID:" + linkid + "}", linkedTitle);
                                    continue;
                                }
                                // Id 0 is never looked up remotely; its placeholder stays in the
                                // content.
                                if (linkid == 0)
                                    continue;

                                try
                                {
                                    // A SoapException from the page lookup is taken to mean the id
                                    // is not a page, so it is retried as a blog entry below.
                                    RemotePage p = GetPage(linkid);
                                    // Linked pages from other spaces are still given a title, but
                                    // they are not recorded in ids.
                                    if (p.space == page.space)
                                    {
                                        ids[linkid] = p;
                                    }

                                    AddToItemIdToItemTitle(linkid, p.title);
                                    content = content.Replace("{#ITEMID:" + linkid + "}", p.title);
                                    // After a page link is resolved, every occurrence of the
                                    // parent folder's name in the content becomes "Wiki Pages";
                                    // the blog path uses "Blog Pages" instead.
                                    content = content.Replace(parent.Name, "Wiki Pages");
                                }
                                catch (System.Web.Services.Protocols.SoapException)
                                {
                                    // Any failure of the blog lookup only logs a warning, so the
                                    // placeholder for that id is left unresolved.
                                    try
                                    {
                                        RemoteBlogEntry rbe = GetBlogEntry(linkid);
                                        AddToItemIdToItemTitle(linkid, rbe.title);
                                        content = content.Replace("{#ITEMID:" + linkid + "}", rbe.title);
                                        content = content.Replace(parent.Name, "Blog Pages");
                                    }
                                    catch (Exception)
                                    {
                                        Log.WriteLine(LogLevel.WARNING, LogName, "Skipping the Bookmark link having id : {0}", linkid);
                                    }
                                }
                            }
                        }
                        bookmark.AddPropertyValue(ConfluenceProperties.IdProperty, page.id);
                        bookmark.AddPropertyValue(ConfluenceProperties.TitleProperty, page.title);
                        bookmark.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, page.url);
                        bookmark.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, page.space);
                        bookmark.AddPropertyValue(ConfluenceProperties.VersionProperty, page.version);
                        bookmark.AddPropertyValue(ConfluenceProperties.CreatorProperty, page.creator);
                        bookmark.AddPropertyValue(ConfluenceProperties.CreatedProperty, page.created);
                        bookmark.AddPropertyValue(ConfluenceProperties.ModifierProperty, page.modifier);
                        bookmark.AddPropertyValue(ConfluenceProperties.ModifiedProperty, page.modified);
                        string bookmarkUrl;
                        string bookmarkDescription;
                        // Uses the content after placeholder replacement, so the stored URL and
                        // description carry link titles rather than raw ids.
                        ConfluenceUtils.GetValidUrlAndDescription(content.ToString(), out bookmarkUrl, out bookmarkDescription);
                        bookmark.AddPropertyValue(ConfluenceProperties.UrlProperty, bookmarkUrl);
                        bookmark.AddPropertyValue(ConfluenceProperties.DescriptionProperty, bookmarkDescription);
                        bookmark.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.BookMark);
                        bookmark.AddPropertyValue(ConfluenceProperties.ParentPageIdProperty, page.parentId);
                        // For example, labels "a" and "b" build "a b " and are stored as "a b".
                        bookmark.AddPropertyValue(ConfluenceProperties.KeywordsProperty, keywords.ToString().Trim());
                        if (_customOptions.ExportAttachments)
                        {
                            // Now get the attachments
                            RemoteAttachment[] attachments = GetAttachments(page.id);
                            // A null or empty attachment array adds nothing and creates no folder.
                            if (attachments != null && attachments.Length > 0)
                            {
                                if (!_customOptions.ExportAttachmentsAsItems)
                                {
                                    foreach (RemoteAttachment attachment in attachments)
                                    {
                                        // The version count is derived from the attachment URL and
                                        // bounds the per-version fetches below.
                                        int versionCount = ConfluenceUtils.GetVersionCountFromUrl(attachment.url);
                                        if (_customOptions.ExportVersions)
                                        {
                                            // Fetches versions 1 to versionCount - 1. For example,
                                            // a count of 3 fetches versions 1 and 2, and the
                                            // current attachment is added after the loop; a null
                                            // result is skipped.
                                            for (int i = 1; i < versionCount; i++)
                                            {
                                                RemoteAttachment att = GetAttachment(page.id, attachment.fileName, i);
                                                if (att != null)
                                                {
                                                    Attachment atchment = new Attachment(att.title, i.ToString(),
                                                        att.id.ToString());
                                                    bookmark.Attachments.Add(atchment);
                                                }

                                            }
                                        }
                                        // The current attachment is tagged with an empty version
                                        // string to tell it apart from the numbered older
                                        // versions.
                                        Attachment currentAttachment = new Attachment(attachment.title, string.Empty,
                                            attachment.id.ToString());
                                        bookmark.Attachments.Add(currentAttachment);
                                    } //end first attachment fetching after fetching version history
                                }
                                else
                                {
                                    // In items mode, no attachments are added to the bookmark; the
                                    // shared folder variable is passed by reference so the helper
                                    // can set or reuse it.
                                    GetOrCreateGetAttachmentFolder(parent, page.title, page.id, ref attachmentFolder);
                                }
                            }

                        }
                        if (_customOptions.ExportComments)
                        {
                            RemoteComment[] comments = GetComments(page.id);
                            if (comments != null && comments.Length > 0)
                            {
                                // Only the existence of comments matters here; the comments
                                // themselves are not added to the bookmark.
                                GetOrCreateCommentFolder(parent, ItemType.Folder, ref commentFolder);
                            }
                        }
                        // Added last, so any exception above leaves this bookmark out while its
                        // version items stay in the result.
                        items.Add(bookmark);
                    }
                    catch (Exception ex)
                    {
                        // A failed bookmark is logged and the loop moves on to the next summary.
                        Log.WriteLine(LogLevel.INFORMATION, LogName, "Failed to create link item {0}", page.title, ex);
                        continue;
                    }
                }
            }
            // Folders are appended only if a helper set them, which puts them after all bookmark
            // items.
            if (attachmentFolder != null)
                items.Add(attachmentFolder);
            if (commentFolder != null)
                items.Add(commentFolder);

            // Returns an array copy of the collected list.
            return items.ToArray();
        }
    }
}
