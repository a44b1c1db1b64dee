/*
 * Prepares raw page storage markup for HTML parsing and starts the handler chain. The constructor
 * shifts heading levels down. ProcessContent renames prefixed Confluence tags to hyphenated names,
 * escapes angle brackets inside CDATA sections, and parses the text into a new HtmlDocument before
 * passing control to the successor. GetProcessedPageContent turns a finished document back into
 * text in the same buffer.
 */
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Formats the content retrieved from the Wiki
    /// </summary>
    public class ContentFormatHandler : HandlerBase
    {
        /// <summary>
        /// Single working buffer: it holds the source text until ProcessContent parses it, and
        /// later holds the serialized result.
        /// </summary>
        private readonly StringBuilder _pageContent;

        /// <summary>
        /// Constructor initializes the <see cref="pageContent"/>
        /// </summary>
        /// <param name="pageContent">String content of the page</param>
        public ContentFormatHandler(string pageContent)
        {
            _pageContent = new StringBuilder(pageContent);
            var headings = _pageContent.ToString();
            // The replacements run from the deepest level upward so each heading moves only once.
            // For example, <h1> becomes <h2> in the last step and is not caught again by the h2
            // rule, which already ran. h3, h5 and h6 all become h4, h4 is untouched, and the
            // lookahead keeps names such as h10 from matching.
            headings = Regex.Replace(headings, @"<(/?)h[356](?=[\s/>])", "<${1}h4");
            headings = Regex.Replace(headings, @"<(/?)h2(?=[\s/>])", "<${1}h3");
            headings = Regex.Replace(headings, @"<(/?)h1(?=[\s/>])", "<${1}h2");
            _pageContent.Length = 0;
            _pageContent.Append(headings);
        }

        public override void ProcessContent()
        {
            ReplaceConfluenceTag();
            ProcessCDataContents();

            var doc = new HtmlDocument();
            doc.LoadHtml(_pageContent.ToString());
            Document = doc;
            base.ProcessContent();
        }

        /// <summary>
        /// Returns the string content after processing
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>Content after execution as StringBuilder</returns>
        public StringBuilder GetProcessedPageContent(HtmlDocument doc)
        {
            // Overwrites the buffer and returns that same instance, so a later call changes text
            // that a caller may still hold.
            _pageContent.Length = 0;
            _pageContent.Append(doc.DocumentNode.OuterHtml);
            return _pageContent;
        }

        private void ReplaceConfluenceTag()
        {
            // Colon-prefixed names become hyphenated names that later handlers query as plain
            // element names, such as ac-plain-text-body. Each call replaces every occurrence, so a
            // shorter name also rewrites longer names that start with it; ac:task already turns
            // ac:task-status into ac-task-status.
            _pageContent.Replace(@"ac:macro", @"ac-macro");
            _pageContent.Replace(@"ac:name", @"ac-name");
            _pageContent.Replace(@"ac:parameter", @"ac-parameter");
            _pageContent.Replace(@"ac:rich-text-body", @"ac-rich-text-body");
            _pageContent.Replace(@"ac:image", @"ac-image");
            _pageContent.Replace(@"ri:attachment", @"ri-attachment");
            _pageContent.Replace(@"ri:filename", @"ri-filename");
            _pageContent.Replace(@"ri:blog-post", @"ri-blog-post");
            _pageContent.Replace(@"ac:layout-section", @"ac-layout-section");
            _pageContent.Replace(@"ac:structured-macro", @"ac-structured-macro");
            _pageContent.Replace(@"ri:space", @"ri-space");
            _pageContent.Replace(@"ri:space-key", @"ri-space-key");
            _pageContent.Replace(@"ri:user", @"ri-user");
            _pageContent.Replace(@"ri:userkey", @"ri-userkey");
            _pageContent.Replace(@"ac:link", @"ac-link");
            _pageContent.Replace(@"ri:page", @"ri-page");
            _pageContent.Replace(@"ri:content-title", @"ri-content-title");
            _pageContent.Replace(@"ri:posting-day", @"ri-posting-day");
            // The plain-text link body is folded into the same name as the plain-text body, so
            // queries for ac-plain-text-body match both.
            _pageContent.Replace(@"ac:plain-text-link-body", @"ac-plain-text-body");
            _pageContent.Replace(@"ac:link-body", @"ac-link-body");
            _pageContent.Replace(@"ri:url", @"ri-url");
            _pageContent.Replace(@"ac:anchor", @"ac-anchor");
            _pageContent.Replace(@"ac:link-body", @"ac-link-body");
            _pageContent.Replace(@"ri:value", @"ri-value");
            _pageContent.Replace(@"ac:width", @"ac-width");
            _pageContent.Replace(@"ac:thumbnail", @"ac-thumbnail");
            _pageContent.Replace(@"bookmark:url", @"bookmark-url");
            _pageContent.Replace(@"ac:default-parameter", @"ac-default-parameter");
            _pageContent.Replace(@"ac:plain-text-body", @"ac-plain-text-body");
            _pageContent.Replace(@"ac:emoticon", @"ac-emoticon");
            _pageContent.Replace(@"ac:height", @"ac-height");
            _pageContent.Replace(@"ac:type", @"ac-type");
            _pageContent.Replace(@"ac:layout-cell", @"ac-layout-cell");
            _pageContent.Replace(@"ac:task-list", @"ac-task-list");
            _pageContent.Replace(@"ac:task", @"ac-task");
            _pageContent.Replace(@"ac:task-status",@"ac-task-status");
            _pageContent.Replace(@"ac:task-body",@"ac-task-body");
            _pageContent.Replace(@"ac:border", @"ac-border");
            _pageContent.Replace(@"ac:layout", @"ac-layout");

        }

        private void ProcessCDataContents()
        {
            var options = RegexOptions.None;
            // Only CDATA sections whose text contains no ] character are matched and escaped.
            var regex = new Regex(@"\<\!\[CDATA\[(?<text>[^\]]*)\]\]\>", options);
            var content = _pageContent.ToString();
            var matches = regex.Matches(content);
            var counter = 0;
            var offset = 0;
            foreach (Match match in matches)
            {
                var group = match.Groups["text"];
                var oldValue = group.Value;

                var newValue = oldValue.ToString().Replace(@"<", "&lt;").Replace(">", "&gt;");
                // Matches were found in a snapshot string, so each index is moved by offset, the
                // total growth from earlier edits. Example: text a<b becomes a&lt;b, three
                // characters longer, so the next match is edited three positions further on.
                _pageContent.Remove(group.Index + offset, group.Length).Insert(group.Index + offset, newValue);
                offset += newValue.Length - oldValue.Length;
                counter++;
            }
        }
    }
}
