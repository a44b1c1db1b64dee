/*
 * Builds XPath strings that select Confluence macro elements by name, and parameter elements
 * relative to a node.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public static class XPathConstants
    {
        /// <summary>
        /// Matches either the ac-macro tag or the structured macro tag anywhere in the document, so
        /// both markup forms are found by one query.
        /// </summary>
        public static string GetXPath(string macroName)
        {
            return string.Format("//{0}[@{2}=\"{3}\"] | //{1}[@{2}=\"{3}\"]"
                , "ac-macro"
                , ConfluenceConstants.AcStructuredMacroTag
                , ConfluenceConstants.AcName
                , macroName);
        }

        public static string GetXPath(string tagName, string macroName)
        {
            return string.Format("//{0}[@{1}=\"{2}\"]", tagName, ConfluenceConstants.AcName, macroName);
        }

        /// <summary>
        /// The leading ".//" searches the current node's descendants at any depth, not the whole
        /// document.
        /// </summary>
        public static string GetXPathForParameter(string parameterName)
        {
            return string.Format(".//{0}[@{1}=\"{2}\"]", ConfluenceConstants.AcParameterTag, ConfluenceConstants.AcName,
                parameterName);
        }
    }
}
