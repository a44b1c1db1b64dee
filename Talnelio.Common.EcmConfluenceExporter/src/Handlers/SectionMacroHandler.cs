/*
 * Turns every section macro, in both ac-macro and ac-structured-macro form, into a one-cell table
 * in the handler's Document, then hands on to base processing. HandleSectionMacroToHtml finds the
 * first match. FixSectionMacro reads its parameter and body, and SectionMacroContentToHtml wraps
 * the body in table markup. This repeats until no match remains, and failures are logged.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    using System.Collections.Generic;
    using System.Text;
    using HtmlAgilityPack;
    using System.Linq;
    public class SectionMacroHandler : HandlerBase
    {
        public override void ProcessContent()
        {
            try
            {
                HandleSectionMacroToHtml();
            }
            catch (System.Exception e)
            {
                Log.WriteLine(LogLevel.Error, "SectionMacroHandler", "Failed to handle the Section macro", e);
            }
            base.ProcessContent();
        }
        private void HandleSectionMacroToHtml()
        {
            string xPath;

            var xPathBuilder = new StringBuilder();
            // The two paths are joined with | into one XPath union, so a single query finds either
            // form.
            xPathBuilder
                .Append(string.Format("//{0}[@{1}=\"section\"]|", "ac-macro", "ac-name"))
                .Append(string.Format("//{0}[@{1}=\"section\"]", "ac-structured-macro", "ac-name"));

            xPath = xPathBuilder.ToString();

            var section = Document.DocumentNode.SelectSingleNode(xPath);
            while (section != null)
            {
                var htmlNode = FixSectionMacro(section);
                section.ParentNode.ReplaceChild(htmlNode, section);

                // The document is queried again on each pass rather than once up front. The body
                // is copied as a string and parsed again, so a nested section becomes a fresh node
                // that an up-front list would not hold.
                section = Document.DocumentNode.SelectSingleNode(xPath);
            }
        }
        private HtmlNode FixSectionMacro(HtmlNode section)
        {
            try
            {
                var tableAttributes = new Dictionary<string, string>();
                // Only the first ac-parameter is read. Its ac-name becomes an attribute name on
                // the output and its inner HTML the value, so the dictionary holds at most one
                // entry.
                var parameter = section.SelectSingleNode("ac-parameter");
                if (parameter != null)
                {
                    var paramName = parameter.Attributes["ac-name"].Value;
                    tableAttributes.Add(paramName, parameter.InnerHtml);

                }
                // With neither body element present, InnerHtml throws on null; the catch logs this
                // and the method returns null.
                var content = section.SelectSingleNode("ac-plain-text-body|ac-rich-text-body").InnerHtml;

                return SectionMacroContentToHtml(tableAttributes, content);

            }
            catch (System.Exception e)
            {
                Log.WriteLine(LogLevel.Error, "SectionMacroHandler", "Failed to handle the section macro", e);
            }
            return null;
        }
        private HtmlNode SectionMacroContentToHtml(Dictionary<string, string> tableAttributes, string content)
        {
            try
            {
                var html = "<div class=\"canvasRteResponsiveTable Section\"><div class=\"tableWrapper\"><table width=\"100%\" cellpadding=\"5\" cellspacing=\"0\"><tr><td>"+content+"</td></tr></table></div></div>";
                var returnNode = HtmlNode.CreateNode(html);
                foreach (var tableAttribute in tableAttributes)
                {
                    // The attributes land on the outer div, not on the table.
                    returnNode.Attributes.Add(tableAttribute.Key, tableAttribute.Value);
                }
                return returnNode;
            }
            catch (System.Exception e)
            {
                Log.WriteLine(LogLevel.Error, "SectionMacroHandler", "Failed to handle the Section macro of {0}", Item.Name, e);
            }
            return null;
        }
    }
}
