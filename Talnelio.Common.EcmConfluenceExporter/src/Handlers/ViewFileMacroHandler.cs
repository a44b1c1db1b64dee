/*
 * Renames the parameter element of file-viewing macros to ac-link before base.ProcessContent runs.
 * Nodes are selected with the XPath that XPathConstants.GetXPath builds from 'ac-parameter' and
 * 'name'. A node is renamed only when its parent's ac-name is in the fixed list of view-file macro
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class ViewFileMacroHandler : HandlerBase
    {
        private const string LogName = "ViewFileMacroHandler";


        /// <summary>
        /// Names are compared with string.Equals, so matching is exact and case-sensitive; a parent
        /// without ac-name gives null and matches nothing.
        /// </summary>
        private static readonly IList<string> mViewFileMacroList = new List<string>
                                                                   {
                                                                       "view-file",
                                                                       "viewxls",
                                                                       "viewpdf",
                                                                       "viewppt",
                                                                       "viewdoc",
                                                                       "multimedia",
                                                                   };

        public override void ProcessContent()
        {
            var parameterNodes = Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("ac-parameter",
                                                                                      "name"));
            // A null selection becomes an empty sequence, so a page without matches goes straight
            // to base processing.
            foreach (var parameterNode in parameterNodes ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>())
            {
                try
                {
                    var parentMacroName = parameterNode.ParentNode?.Attributes["ac-name"]?.Value;
                    if(!mViewFileMacroList.Any(macroName => macroName.Equals(parentMacroName)))
                    {
                        continue;
                    }
                    // Only the tag name changes; attributes and children stay.
                    parameterNode.Name = "ac-link";
                }
                catch(Exception e)
                {
                    // An error on one node is logged, and the remaining nodes are still processed.
                    Log.WriteLine(LogLevel.Warn, LogName, "Failed to process view file macro.\r\n{0}", e);
                }
            }
            base.ProcessContent();
        }
    }
}
