/*
 * Marks pages that contain Jira macros and turns each macro into a div whose inner markup is kept
 * as encoded text. The constructor flag chooses the tag that is queried: the structured-macro tag
 * when it is true, the older macro tag otherwise. HasJiraMacro is set only when at least one macro
 * is found, and base.ProcessContent runs in a finally block even if conversion throws.
 */
using System.Linq;
using HtmlAgilityPack;
using System.Web;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class JiraMacroHandler : HandlerBase
    {
        public const string LogName = "JiraMacroHandler";
        private const string PlaceHolderPrefix = "Tz_";
        readonly bool _serverVersion53OrAbove;
        public JiraMacroHandler(bool serverVersion53OrAbove)
        {
            _serverVersion53OrAbove = serverVersion53OrAbove;
        }

        public override void ProcessContent()
        {
            try
            {
                ProcessTabMacro();
            }
            finally
            {
                base.ProcessContent();
            }
        }

        private void ProcessTabMacro()
        {
            var xpath = string.Format("//{0}[@{1}=\"jira\"]", _serverVersion53OrAbove? ConfluenceConstants.StructuredMacroTagName: ConfluenceConstants.MacroTagName, ConfluenceConstants.MacroNameAttribute);
            var nodes = Document.DocumentNode.SelectNodes(xpath);
            if (nodes == null)
            {
                return;
            }

            // The flag is set once per page, before any node is changed, and never when no macro
            // is found.
            Item.AddPropertyValue(ConfluenceProperties.HasJiraMacro, true);

            foreach (var node in nodes)
            {
                ChangeMacroToDiv(node);
            }
        }

        private void ChangeMacroToDiv(HtmlNode node)
        {
            node.Name = "div";
            // Renames ac-name to class and ac-macro-id to id, so ac-name="jira" becomes
            // class="jira".
            var nameAttr = node.Attributes.AttributesWithName("ac-name").FirstOrDefault();
            if (nameAttr != null)
            {
                nameAttr.Name = "class";
            }

            var idAttr = node.Attributes.AttributesWithName("ac-macro-id").FirstOrDefault();
            if (idAttr != null)
            {
                idAttr.Name = "id";
            }
            // Encoding turns the macro's child markup into visible text, for example "<" becomes
            // "&lt;", so its parameters are shown rather than parsed.
            node.InnerHtml=HttpUtility.HtmlEncode(node.InnerHtml);
        }
    }
}
