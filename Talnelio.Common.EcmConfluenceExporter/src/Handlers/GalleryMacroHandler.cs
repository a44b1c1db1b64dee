/*
 * Rewrites every Confluence gallery macro in the item's HTML into a table of image tags that point
 * at exported attachment paths. ProcessContent records the item's space key, and
 * HandleGalleryMacroToHtml then replaces the macros one at a time. For each macro, FixGalleryMacro
 * reads its parameters, and GetRemoteAttachments fetches the listed pages and their filtered,
 * sorted image attachments through the service. GetLinksFromAttachments turns those attachments
 * into img markup, and SetLinksToHtmlTable lays the tags out in rows. _pageIdNamePair is filled by
 * GetRemoteAttachments and read by GetLinksFromAttachments, so that order must hold, and images
 * from pages in other spaces are also collected in CrossSpaceAttachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class GalleryMacroHandler : HandlerBase
    {
        /// <summary>
        /// Used for every page and attachment lookup and supplies the BaseUrl of each generated
        /// image link.
        /// </summary>
        public ConfluenceService service;
        /// <summary>
        /// Maps a page id to "space#title", with the title passed through GetValidSPSFileName; it
        /// is filled on first sight of each page and kept for the handler's lifetime, so it spans
        /// every gallery this instance converts.
        /// </summary>
        private Dictionary<long, string> _pageIdNamePair = new Dictionary<long, string>();
        private string _currentSpaceKey = string.Empty;

        /// <summary>
        /// Grows across galleries and is never cleared here; it gets one entry per gallery page
        /// reference outside the current space that has at least one image attachment.
        /// </summary>
        private readonly List<CrossSpaceItem> _attachments = new List<CrossSpaceItem>();
        public List<CrossSpaceItem> CrossSpaceAttachments
        {
            get { return _attachments; }
        }

        public override void ProcessContent()
        {
            try
            {
                // Set before conversion because relative page references and every same-space test
                // compare against it.
                _currentSpaceKey = ItemExtension.Spacekey(Item);
                HandleGalleryMacroToHtml();
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, "GalleryMacroHandler", "Failed to handle the Gallery macro", e);
            }
            // Runs even when conversion failed, so later processing sees the document with any
            // galleries already replaced.
            base.ProcessContent();
        }

        private void HandleGalleryMacroToHtml()
        {
            var galleryNodePath = string.Format("//{0}[@{1}=\"gallery\"]", "ac-macro", "ac-name");
            var galleryStructuredNodePath = string.Format("//{0}[@{1}=\"gallery\"]", "ac-structured-macro", "ac-name");

            // The plain ac-macro form is preferred; the structured form is searched only when no
            // plain gallery exists.
            var galleryNodes = Document.DocumentNode.SelectNodes(galleryNodePath);
            if (galleryNodes == null)
                galleryNodes = Document.DocumentNode.SelectNodes(galleryStructuredNodePath);
            if (galleryNodes == null)
                return;

            int i = 0;
            int max = galleryNodes.Count;
            // Each pass re-queries the document and converts the first remaining macro, since a
            // replacement changes the tree. The loop ends when no gallery macro is left, and the i
            // > max check caps it at Count + 1 passes if a macro keeps matching.
            while (galleryNodes != null)
            {
                if (i > max)
                    break;
                var galleryNode = Document.DocumentNode.SelectSingleNode(galleryNodePath);
                if(galleryNode==null)
                    galleryNode = Document.DocumentNode.SelectSingleNode(galleryStructuredNodePath);
                var galleryReplacement = FixGalleryMacro(galleryNode);
                // ReplaceChild returns the inserted table, so extraNode is the element that now
                // holds it.
                var extraNode =galleryNode.ParentNode.ReplaceChild(galleryReplacement, galleryNode).ParentNode;
                if (extraNode.Name.Equals("p"))
                {
                    // Passing true keeps the paragraph's children, so the table is lifted out of
                    // the p into its place instead of being deleted.
                    extraNode.ParentNode.RemoveChild(extraNode, true);
                }
                galleryNodes = Document.DocumentNode.SelectNodes(galleryNodePath);
                if(galleryNodes==null)
                    galleryNodes = Document.DocumentNode.SelectNodes(galleryStructuredNodePath);
                i++;
            }
        }

        /// <summary>
        /// Returns null if an exception is thrown before the table is created, and the partly
        /// filled table if one is thrown after.
        /// </summary>
        private HtmlNode FixGalleryMacro(HtmlNode section)
        {
            HtmlNode galleryHtml = null;
            int columns = 3; // Default 3 Columns
            try
            {
                var parameterNodes = section.SelectNodes("ac-parameter");
                if (parameterNodes != null)
                {
                    // Keyed by each parameter's first attribute value, its ac-name. A repeated
                    // name makes ToDictionary throw, and the exception lands in the catch below.
                    Dictionary<string, string> properties = parameterNodes.ToDictionary(
                        parameterNode => parameterNode.Attributes.FirstOrDefault().Value,
                        parameterNode => parameterNode.InnerHtml);

                    // A non-numeric columns value makes Int32.Parse throw before any table exists,
                    // so the method returns null.
                    if (properties.ContainsKey("columns"))
                        columns = Int32.Parse(properties["columns"]);

                    if (properties.ContainsKey("title"))
                    {
                        var title = properties["title"];
                        // The title cell spans every column, so columns=4 gives colspan='4'; the
                        // title goes in as raw inner HTML.
                        galleryHtml = HtmlNode.CreateNode(string.Format("<table><tr><td colspan='{0}'>{1}</td></tr></table>",
                            columns, title));
                    }
                    else
                    {
                        galleryHtml = HtmlNode.CreateNode("<table></table>");
                    }

                    var remoteAttachments = GetRemoteAttachments(parameterNodes, properties);
                    var redefinedPages = GetLinksFromAttachments(remoteAttachments);
                    SetLinksToHtmlTable(redefinedPages, columns, galleryHtml);
                }
                else
                {
                    // A macro without parameters shows the images of the current page in the
                    // default three columns.
                    galleryHtml = HtmlNode.CreateNode("<table></table>");
                    var remoteAttachments = GetRemoteAttachments(parameterNodes, null);
                    var redefinedPages = GetLinksFromAttachments(remoteAttachments);
                    SetLinksToHtmlTable(redefinedPages, columns, galleryHtml);
                }

                return galleryHtml;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, "GalleryMacroHandler",
                    "Failed to process the gallery macro on Node{0}", section.OuterHtml, e);
            }
            return galleryHtml;
        }

        /// <summary>
        /// Appends rows of Math.Max(columns, 1) cells to the table. i advances once per slot even
        /// past the end of the list, so the last row is shorter instead of padded. For example, 7
        /// links with 3 columns give rows of 3, 3 and 1 cells, and a columns value of 0 or less
        /// gives one link per row.
        /// </summary>
        private void SetLinksToHtmlTable(List<string> remoteAttachments, int columns, HtmlNode node)
        {
            var tableNode = node.SelectSingleNode("//table");
            for (int i = 0; i < remoteAttachments.Count;)
            {
                var rowNode = HtmlNode.CreateNode("<tr></tr>");
                int rowStart = i;
                for (int k = rowStart; k < rowStart + Math.Max(columns, 1); k++)
                {
                    if (k < remoteAttachments.Count)
                    {
                        rowNode.InnerHtml = rowNode.InnerHtml + "<td>" + remoteAttachments[k] + "</td>";
                    }
                    i++;
                }
                // Each row is appended as markup, so the table's inner HTML is re-parsed for every
                // row.
                tableNode.InnerHtml += rowNode.OuterHtml;
            }
        }

        private List<string> GetLinksFromAttachments(List<RemoteAttachment> remoteAttachments)
        {
            var redefinedFiles = new List<string>();
            foreach (var remoteAttachment in remoteAttachments)
            {
                string pageProperties = null;
                _pageIdNamePair.TryGetValue(remoteAttachment.pageId, out pageProperties);
                // pageProps[0] is the space key and pageProps[1] is the text between the first and
                // second '#'.
                string[] pageProps = pageProperties.Split('#');
                // Both branches produce the same path, because the else branch is reached only
                // when the page's space equals _currentSpaceKey.
                if (!pageProps[0].Equals(_currentSpaceKey))
                {
                    redefinedFiles.Add(string.Format("<img src=\"{0}/{1}/{2} Attachments/{3}/{4}\" width=\"300\" height = \"300\"/>",
                        service.BaseUrl, WebUtility.HtmlEncode(pageProps[0]), ItemExtension.ItemType(Item).ToString().GetItemTypeForPath(), WebUtility.HtmlEncode(pageProps[1].GetValidSPSFileName()), WebUtility.HtmlEncode(remoteAttachment.fileName)));
                }
                else
                {
                    redefinedFiles.Add(string.Format("<img src=\"{0}/{1}/{2} Attachments/{3}/{4}\" width=\"300\" height = \"300\"/>",
                        service.BaseUrl, WebUtility.HtmlEncode(_currentSpaceKey), ItemExtension.ItemType(Item).ToString().GetItemTypeForPath(), WebUtility.HtmlEncode(pageProps[1].GetValidSPSFileName()), WebUtility.HtmlEncode(remoteAttachment.fileName)));
                }
            }
            return redefinedFiles;
        }

        /// <summary>
        /// Resolves the gallery's source pages and returns their image attachments, filtered and
        /// sorted by the macro parameters, in page order. As FixGalleryMacro calls it,
        /// parameterKVPairs is null exactly when parameterNodes is null.
        /// </summary>
        private List<RemoteAttachment> GetRemoteAttachments(HtmlNodeCollection parameterNodes, Dictionary<string, string> parameterKVPairs)
        {
            var remoteAttachments = new List<RemoteAttachment>();
            var keyValuePairs = new List<KeyValuePair<string, string>>();
            if (parameterNodes != null)
            {
                if (parameterKVPairs.ContainsKey("page"))
                {
                    // The page list is comma separated: an entry "SPACE:Title" targets another
                    // space and a bare "Title" targets the current one. For example, "DOC:Intro,
                    // Setup" yields (DOC, Intro) and (current space, Setup). Only the text between
                    // the first and second ':' is kept as the title.
                    foreach (var page in parameterKVPairs["page"].Split(','))
                    {
                        var splitedPage = page.Split(':');
                        if (splitedPage.Count() > 1)
                        {
                            var pageValuePair = new KeyValuePair<string, string>(splitedPage[0].Trim(), splitedPage[1].Trim());
                            keyValuePairs.Add(pageValuePair);
                        }
                        else
                        {
                            var pageValuePair = new KeyValuePair<string, string>(_currentSpaceKey, splitedPage[0].Trim());
                            keyValuePairs.Add(pageValuePair);
                        }
                    }
                }
                else
                {
                    // With parameters but no page entry, the gallery shows the current item's own
                    // page.
                    var pageValuePair = new KeyValuePair<string, string>(_currentSpaceKey, ItemExtension.Title(Item));
                    keyValuePairs.Add(pageValuePair);
                }
            }
            else
            {
                var pageValuePair = new KeyValuePair<string, string>(_currentSpaceKey, ItemExtension.Title(Item));
                keyValuePairs.Add(pageValuePair);
            }

            foreach (var keyValuePair in keyValuePairs)
            {
                var remotePage = service.GetPage(keyValuePair.Key, keyValuePair.Value);
                // Only the first sighting of a page id is stored, and later galleries reuse that
                // entry.
                if (!_pageIdNamePair.ContainsKey(remotePage.id))
                {
                    _pageIdNamePair.Add(remotePage.id, remotePage.space + "#" + remotePage.title.GetValidSPSFileName());
                }
                IEnumerable<RemoteAttachment> remoteAttachmentIterator = service.GetAttachments(remotePage.id)
                    .AsEnumerable();
                // From here on, only attachments whose content type contains "image"
                // (case-sensitive) are kept.
                remoteAttachmentIterator = remoteAttachmentIterator.Where(s => s.contentType.Contains("image"));
                // For a page outside the current space, the first image attachment is recorded as
                // a cross-space item; it is taken before any include or exclude filter applies.
                if (!keyValuePair.Key.Equals(_currentSpaceKey))
                {
                    var firstAttachment = remoteAttachmentIterator.FirstOrDefault();
                    if (firstAttachment != null)
                    {
                        CrossSpaceAttachments.Add(new CrossSpacePageAttachment(remotePage.space, remotePage.title, firstAttachment.fileName));
                    }
                }

                if (parameterKVPairs!= null)
                {
                    // includeLabel and excludeLabel, like include and exclude, test whether the
                    // file name occurs anywhere inside the raw parameter text. For example,
                    // include "a.png,b.png" keeps a.png and b.png. The include form wins when both
                    // forms are given.
                    if (parameterKVPairs.ContainsKey("includeLabel"))
                    {
                        remoteAttachmentIterator = remoteAttachmentIterator.Where(s => parameterKVPairs["includeLabel"].Contains(s.fileName));
                    }
                    else if (parameterKVPairs.ContainsKey("excludeLabel"))
                    {
                        remoteAttachmentIterator = remoteAttachmentIterator.Where(s => !parameterKVPairs["excludeLabel"].Contains(s.fileName));
                    }

                    if (parameterKVPairs.ContainsKey("include"))
                    {
                        remoteAttachmentIterator = remoteAttachmentIterator.Where(s => parameterKVPairs["include"].Contains(s.fileName));
                    }
                    else if (parameterKVPairs.ContainsKey("exclude"))
                    {
                        remoteAttachmentIterator = remoteAttachmentIterator = remoteAttachmentIterator.Where(s => !parameterKVPairs["exclude"].Contains(s.fileName));
                    }

                    if (parameterKVPairs.ContainsKey("sort"))
                    {
                        var sorter = parameterKVPairs["sort"];
                        // reverse must parse as true or false. Any other value makes Boolean.Parse
                        // throw, which FixGalleryMacro logs, leaving only the table built so far.
                        var reverse = parameterKVPairs.ContainsKey("reverse") && Boolean.Parse(parameterKVPairs["reverse"]);
                        // An unknown sort value leaves the attachments in the order the service
                        // returned them.
                        switch (sorter)
                        {
                            case "name":
                                if (!reverse)
                                    remoteAttachmentIterator = remoteAttachmentIterator.OrderBy(d => d.fileName);
                                else
                                    remoteAttachmentIterator = remoteAttachmentIterator.OrderByDescending(d => d.fileName);
                                break;
                            case "size":
                                if (!reverse)
                                    remoteAttachmentIterator = remoteAttachmentIterator.OrderBy(d => d.fileSize);
                                else
                                    remoteAttachmentIterator = remoteAttachmentIterator.OrderByDescending(d => d.fileSize);
                                break;
                            case "date":
                                if (!reverse)
                                    remoteAttachmentIterator = remoteAttachmentIterator.OrderBy(d => d.created);
                                else
                                    remoteAttachmentIterator = remoteAttachmentIterator.OrderByDescending(d => d.created);
                                break;
                            case "comment":
                                if (!reverse)
                                    remoteAttachmentIterator = remoteAttachmentIterator.OrderBy(d => d.comment);
                                else
                                    remoteAttachmentIterator =
                                        remoteAttachmentIterator.OrderByDescending(d => d.comment);
                                break;
                        }
                    }
                }
                // The filters and sorts are deferred LINQ and only run here, when the attachments
                // are copied into the result.
                remoteAttachments.AddRange(remoteAttachmentIterator);
            }
            return remoteAttachments;
        }
    }
}
