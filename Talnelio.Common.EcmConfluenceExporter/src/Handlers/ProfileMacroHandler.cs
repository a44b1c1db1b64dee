/*
 * Replaces each Confluence profile macro in the item's HTML with a small table showing the
 * referenced user's full name and email, looked up through Service. SetProfileMacroToHtml walks
 * the remaining macros, and FixProfileMacro resolves the user by key or by name. Macros it cannot
 * convert are left in the document untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class ProfileMacroHandler : HandlerBase
    {
        private const string LogName = "Profile Macro Handler";
        /// <summary>
        /// Must be assigned before ProcessContent; a null service makes every user lookup throw,
        /// which leaves each macro unconverted.
        /// </summary>
        public APIService.ConfluenceService Service { get; set; }

        public override void ProcessContent()
        {
            SetProfileMacroToHtml();
            base.ProcessContent();
        }
        private void SetProfileMacroToHtml()
        {
            try
            {
                var firstNodePath = string.Format("//{0}[@{1}=\"profile\"]", "ac-macro", "ac-name");
                var secondNodePath = string.Format("//{0}[@{1}=\"profile\"]", "ac-structured-macro", "ac-name");

                var sections = Document.DocumentNode.SelectNodes(firstNodePath) ??
                               Document.DocumentNode.SelectNodes(secondNodePath);
                if (sections != null)
                {
                    int i = 0;
                    int max = sections.Count;
                    // Holds the macros that could not be converted, so later passes pick the next
                    // macro instead of retrying the same node. This works because skipped nodes
                    // stay in the tree, and the re-query returns the same node objects.
                    var skipped = new HashSet<HtmlNode>();
                    while (sections != null)
                    {
                        if (i > max)
                            break;
                        // When every remaining macro has been skipped, nothing is left to convert
                        // and the loop stops.
                        var sectionNode = sections.FirstOrDefault(n => !skipped.Contains(n));
                        if (sectionNode == null)
                            break;
                        var sectionReplacement = FixProfileMacro(sectionNode);
                        if (sectionReplacement != null)
                        {
                            var ps = sectionNode.ParentNode.ReplaceChild(sectionReplacement, sectionNode);
                        }
                        else
                        {
                            skipped.Add(sectionNode);
                        }
                        sections = Document.DocumentNode.SelectNodes(firstNodePath) ??
                                   Document.DocumentNode.SelectNodes(secondNodePath);
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to set Profile macro to html", e);
            }
        }

        private HtmlNode FixProfileMacro(HtmlNode profileMacroNode)
        {
            try
            {
                // A ri-user element means the user is identified by key. A missing ri-userkey
                // attribute makes .Value throw, so the macro is logged and skipped.
                var userNode = profileMacroNode.SelectSingleNode(".//ac-parameter/ri-user");
                if (userNode != null)
                {
                    var userKey = userNode.Attributes["ri-userkey"].Value;
                    var user = Service.GetUserByKey(userKey);

                    // Name and email are HTML-encoded before they are inserted into the table.
                    return HtmlNode.CreateNode(string.Format("<table width=\"100%\" style=\"padding: 10px 10px 10px 20px;\"><tbody> <tr><th> User:</th><td> {0} </td></tr><tr><th> Email:</th><td> {1}</td></tr></tbody></table>", WebUtility.HtmlEncode(user.fullname), WebUtility.HtmlEncode(user.email)));
                }
                else
                {
                    // Otherwise the text of the first parameter found is taken as the user name.
                    userNode = profileMacroNode.SelectSingleNode(".//ac-parameter");
                    if (userNode != null)
                    {
                        var user = Service.GetUserByName(userNode.InnerText);

                        return HtmlNode.CreateNode(string.Format("<table width=\"100%\" style=\"padding: 10px 10px 10px 20px;\"><tbody> <tr><th> User:</th><td> {0} </td></tr><tr><th> Email:</th><td> {1}</td></tr></tbody></table>", WebUtility.HtmlEncode(user.fullname), WebUtility.HtmlEncode(user.email)));
                    }

                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to convert Profile macro to html, Node content '{0}'", profileMacroNode.OuterHtml, e);
            }
            // Null tells the caller to leave this macro in place and skip it.
            return null;
        }
    }
}
