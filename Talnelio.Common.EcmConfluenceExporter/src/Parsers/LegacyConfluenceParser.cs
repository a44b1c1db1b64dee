using System.Text;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.Parsers
{
    /// <summary>
    /// Holds a page body as an HTML document while the macro steps of ParserExtensions rewrite it;
    /// GetBuilder gives the result. The body is the page's stored content (tag names already
    /// fixed, "ac:image" as "ac-image"), or the builder of an earlier pass.
    /// </summary>
    public class LegacyConfluenceParser
    {
        private const string LozengeStyles =
            "<style type=\"text/css\">" +
            ".lozenge-wrap{display:inline-block;margin:4px;border:1px solid #ccc;border-radius:3px;}" +
            ".lozenge-left{float:left;width:8px;height:100%;}" +
            ".lozenge-left.silver{background:silver}.lozenge-left.green{background:#14892c}.lozenge-left.red{background:#d04437}" +
            ".lozenge-left.blue{background:#3b73af}.lozenge-left.yellow{background:#f6c342}.lozenge-left.grey{background:#707070}" +
            ".lozenge-icon{float:left;padding:4px;}.lozenge-right{overflow:hidden;padding:4px 8px;}" +
            ".lozenge-heading{font-weight:bold;}.lozenge-body{font-size:smaller;}" +
            "</style>";

        public LegacyConfluenceParser(RemotePage page, ConfluenceService service)
            : this(page, service, new StringBuilder(page.content ?? string.Empty))
        {
        }

        public LegacyConfluenceParser(RemotePage page, ConfluenceService service, StringBuilder builder)
        {
            Page = page;
            Service = service;
            Document = new HtmlDocument();
            Document.LoadHtml(builder.ToString());
        }

        public HtmlDocument Document { get; }
        public RemotePage Page { get; }
        public ConfluenceService Service { get; }

        /// <summary>
        /// Set by ParseLogzengeMacro when the page holds at least one lozenge.
        /// </summary>
        public bool HasLozengeMacro { get; set; }

        /// <summary>
        /// Puts the styles the lozenge markup needs in front of the body, when asked to.
        /// </summary>
        public LegacyConfluenceParser AddLozengeStyles(bool hasLozengeMacro)
        {
            if (hasLozengeMacro)
            {
                Document.DocumentNode.PrependChild(HtmlNode.CreateNode(LozengeStyles));
            }

            return this;
        }

        public StringBuilder GetBuilder()
        {
            return new StringBuilder(Document.DocumentNode.OuterHtml);
        }
    }
}
