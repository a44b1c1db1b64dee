using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    internal static class MacroNodes
    {
        public static IEnumerable<HtmlNode> Select(HtmlDocument document, string macroName)
        {
            return (IEnumerable<HtmlNode>)document.DocumentNode.SelectNodes(XPathConstants.GetXPath(macroName)) ?? Enumerable.Empty<HtmlNode>();
        }

        public static string Parameter(HtmlNode macro, string name)
        {
            return macro.SelectSingleNode(XPathConstants.GetXPathForParameter(name))?.InnerText;
        }

        public static string Body(HtmlNode macro)
        {
            return macro.SelectSingleNode(".//ac-rich-text-body")?.InnerHtml ?? string.Empty;
        }

        public static long PageId(Item item)
        {
            long id;
            return long.TryParse(Convert.ToString(item?.GetPropertyValue(ConfluenceProperties.IdProperty)), out id) ? id : 0;
        }

        public static void Replace(HtmlNode node, string html)
        {
            node.ParentNode.ReplaceChild(HtmlNode.CreateNode("<div>" + html + "</div>"), node);
        }
    }

    /// <summary>
    /// Runs after the specific handlers: a macro none of them took keeps its body (or goes when it
    /// has none); drawings stored as SVG in a macro are collected in SvgItems.
    /// </summary>
    public class GenericMacroHandler : HandlerBase
    {
        private readonly ConfluenceService _service;

        public GenericMacroHandler(ConfluenceService service)
        {
            _service = service;
        }

        public List<ISvgItem> SvgItems { get; } = new List<ISvgItem>();

        /// <summary>
        /// XPaths of the macros a configuration key (appSettings, macro names separated by commas)
        /// names.
        /// </summary>
        public static IEnumerable<string> GetMacroXPathFromConfig(string key)
        {
            var names = ConfigurationManager.AppSettings[key] ?? string.Empty;
            return names.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(name => XPathConstants.GetXPath(name.Trim()));
        }

        /// <summary>
        /// Adds one attachment item per drawing to the folder.
        /// </summary>
        public static void AddSvgItemToFolder(Folder folder, IEnumerable<ISvgItem> svgItems, Action<Item> setProperties)
        {
            foreach (var svg in svgItems ?? Enumerable.Empty<ISvgItem>())
            {
                var document = new Document(folder, svg.FileName, svg.URL, ConfluencePropertySets.AttachmentPropertySet, null, "1");
                setProperties?.Invoke(document);
            }
        }

        public override void ProcessContent()
        {
            try
            {
                var macros = (IEnumerable<HtmlNode>)Document.DocumentNode.SelectNodes("//ac-structured-macro") ?? Enumerable.Empty<HtmlNode>();
                foreach (var macro in macros.Reverse().ToList())
                {
                    var svg = macro.SelectSingleNode(".//svg");
                    if (svg != null)
                    {
                        var name = (MacroNodes.Parameter(macro, "name") ?? "drawing" + (SvgItems.Count + 1)).GetValidSPSFileName() + ".svg";
                        SvgItems.Add(new Models.SvgItem(Item.Spacekey(), Item.Title(), svg.OuterHtml, false, name, _service.BaseUrl + "/" + name, MacroNodes.PageId(Item)));
                    }

                    var body = MacroNodes.Body(macro);
                    if (string.IsNullOrEmpty(body))
                    {
                        macro.Remove();
                    }
                    else
                    {
                        MacroNodes.Replace(macro, body);
                    }
                }
            }
            finally
            {
                base.ProcessContent();
            }
        }
    }

    /// <summary>
    /// Status-like lozenge macros (a coloured label with a title) become styled spans.
    /// </summary>
    public class GenericLozengeMacroHandler : HandlerBase
    {
        private readonly ConfluenceService _service;

        public GenericLozengeMacroHandler(ConfluenceService service)
        {
            _service = service;
        }

        public override void ProcessContent()
        {
            try
            {
                foreach (var macro in MacroNodes.Select(Document, "lozenge").ToList())
                {
                    var title = WebUtility.HtmlEncode(MacroNodes.Parameter(macro, "title") ?? string.Empty);
                    var colour = MacroNodes.Parameter(macro, "color") ?? "silver";
                    MacroNodes.Replace(macro, string.Format("<span class=\"lozenge-wrap\" style=\"border-left:8px solid {0};padding:2px 6px\">{1}{2}</span>",
                        WebUtility.HtmlEncode(colour), title, MacroNodes.Body(macro)));
                }
            }
            finally
            {
                base.ProcessContent();
            }
        }
    }

    /// <summary>
    /// The popular-labels macro becomes the list of the labels of the page.
    /// </summary>
    public class PopularLabelsMacroHandler : HandlerBase
    {
        private readonly ConfluenceService _service;

        public PopularLabelsMacroHandler(ConfluenceService service)
        {
            _service = service;
        }

        public override void ProcessContent()
        {
            try
            {
                var macros = MacroNodes.Select(Document, "popular-labels").ToList();
                if (macros.Count > 0)
                {
                    var labels = _service.GetLabelsById(MacroNodes.PageId(Item));
                    var list = "<ul>" + string.Concat(labels.Select(label => "<li>" + WebUtility.HtmlEncode(label.name) + "</li>")) + "</ul>";
                    foreach (var macro in macros)
                    {
                        MacroNodes.Replace(macro, list);
                    }
                }
            }
            finally
            {
                base.ProcessContent();
            }
        }
    }

    /// <summary>
    /// The expand macro shows its body under its title, always expanded.
    /// </summary>
    public class ExpandMacroHandler : HandlerBase
    {
        public override void ProcessContent()
        {
            try
            {
                foreach (var macro in MacroNodes.Select(Document, "expand").ToList())
                {
                    var title = MacroNodes.Parameter(macro, "title") ?? "Click here to expand...";
                    MacroNodes.Replace(macro, "<p><b>" + WebUtility.HtmlEncode(title) + "</b></p>" + MacroNodes.Body(macro));
                }
            }
            finally
            {
                base.ProcessContent();
            }
        }
    }

    /// <summary>
    /// The include macro brings in the named page: its content, or a link to it, as the custom
    /// options ask.
    /// </summary>
    public class IncludeMacroHandler : HandlerBase
    {
        private readonly ConfluenceService _service;
        private readonly CustomOptions _options;

        public IncludeMacroHandler(ConfluenceService service, CustomOptions options)
        {
            _service = service;
            _options = options;
        }

        public override void ProcessContent()
        {
            try
            {
                foreach (var macro in MacroNodes.Select(Document, "include").ToList())
                {
                    var pageNode = macro.SelectSingleNode(".//ri-page");
                    var title = pageNode?.GetAttributeValue("ri-content-title", null);
                    if (string.IsNullOrEmpty(title))
                    {
                        continue;
                    }

                    var spaceKey = pageNode.GetAttributeValue("ri-space-key", Item.Spacekey());
                    if (_options != null && _options.ExportIncludeMacroContentType == IncludeMacroContentType.Link)
                    {
                        MacroNodes.Replace(macro, "<a href=\"" + ConfluenceUtils.ConvertTitleToWikiLink(spaceKey, title) + "\">" + WebUtility.HtmlEncode(title) + "</a>");
                        continue;
                    }

                    var page = _service.GetPageBySpacekeyAndPageTitle(spaceKey, title);
                    MacroNodes.Replace(macro, page == null ? string.Empty : ConfluenceUtils.FixTagNames(page.content));
                }
            }
            finally
            {
                base.ProcessContent();
            }
        }
    }

    /// <summary>
    /// The page-tree macro becomes a nested list of links to the child pages of the page.
    /// </summary>
    public class PageTreeMacroHandler : HandlerBase
    {
        private readonly ConfluenceService _service;

        public PageTreeMacroHandler(string serverUrl, string userName, string password, ConfluenceService service)
        {
            _service = service;
        }

        public override void ProcessContent()
        {
            try
            {
                var macros = MacroNodes.Select(Document, "pagetree").ToList();
                if (macros.Count > 0)
                {
                    var tree = new StringBuilder();
                    AppendChildren(MacroNodes.PageId(Item), tree, 0);
                    foreach (var macro in macros)
                    {
                        MacroNodes.Replace(macro, tree.ToString());
                    }
                }
            }
            finally
            {
                base.ProcessContent();
            }
        }

        private void AppendChildren(long pageId, StringBuilder tree, int depth)
        {
            var children = depth < 10 ? _service.GetChildren(pageId) : new ConfluenceAPIWebsServiceVersion2.RemotePageSummary[0];
            if (children.Length == 0)
            {
                return;
            }

            tree.Append("<ul>");
            foreach (var child in children)
            {
                tree.Append("<li><a href=\"").Append(ConfluenceUtils.ConvertTitleToWikiLink(child.space ?? Item.Spacekey(), child.title)).Append("\">")
                    .Append(WebUtility.HtmlEncode(child.title)).Append("</a>");
                AppendChildren(child.id, tree, depth + 1);
                tree.Append("</li>");
            }

            tree.Append("</ul>");
        }
    }
}
