using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Talnelio.Common.EcmConfluenceExporter.Macro.PageTree
{
    /// <summary>
    /// Tree node that can hold child links; rendering nests each child's list item inside this
    /// node's item.
    /// </summary>
    public class CompositeUrl : UrlBase
    {
        private readonly List<UrlBase> _children = new List<UrlBase>();

        public CompositeUrl(string title, string link)
            : base(title, link)
        {
        }

        /// <summary>
        /// Children render in the order they were added.
        /// </summary>
        public override void Add(UrlBase component)
        {
            _children.Add(component);
        }

        /// <summary>
        /// Returns a copy, so changing the array does not change the node's children.
        /// </summary>
        public UrlBase[] Children()
        {
            return _children.ToArray();
        }

        /// <summary>
        /// Children are written between the anchor and the closing li inside a ul of their own; the
        /// caller supplies the wrapper for this node's item. Link and title are HTML-encoded, so a
        /// quote in a link cannot end the href.
        /// </summary>
        public override void Display(StringBuilder builder)
        {
            builder.AppendFormat("<li><a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(Link), WebUtility.HtmlEncode(Title));
            if (_children.Count > 0)
            {
                builder.Append("<ul>");
                foreach (UrlBase c in _children) c.Display(builder);
                builder.Append("</ul>");
            }
            builder.Append("</li>");
        }
    }

    /// <summary>
    /// Leaf node of the page tree; it cannot take children.
    /// </summary>
    public class SingleUrl : UrlBase
    {
        public SingleUrl(string title, string link)
            : base(title, link)
        {
        }

        /// <summary>
        /// Always throws, so build a node as CompositeUrl if it may ever need children.
        /// </summary>
        public override void Add(UrlBase c)
        {
            throw new Exception("Cannot add to a single Url");
        }

        public override void Display(StringBuilder builder)
        {
            builder.AppendFormat("<li><a href=\"{0}\">{1}</a></li>", WebUtility.HtmlEncode(Link), WebUtility.HtmlEncode(Title));
        }
    }
}
