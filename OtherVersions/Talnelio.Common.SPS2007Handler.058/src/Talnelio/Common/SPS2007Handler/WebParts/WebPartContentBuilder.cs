/*
 * Rewrites column references in a page's web part markup. The text is parsed with HtmlAgilityPack,
 * and for each old-to-new name pair the Property elements with that name and the elements with
 * that datafield have those attributes rewritten. Pairs lacking a match in either set become
 * notice blocks appended after the saved markup. Any parsing or query error is logged and the
 * input is returned unchanged.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using HtmlAgilityPack;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <remarks>
    /// Geneator of webpart xml documnet
    /// </remarks>
    public class WebPartContentBuilder
    {
        /// <summary>
        /// Modify webpart xml documnet creator
        /// </summary>
        /// <param name="existingContent">existing content of page webparts</param>
        /// <param name="oldStorageKeyToNew">dictionary od page wbeparts columns name</param>
        public string ModifyContent(string existingContent, Dictionary<string, string> oldStorageKeyToNew)
        {
            // Null or empty content, or a null or empty mapping, returns the input as it is
            // without parsing.
            if (string.IsNullOrEmpty(existingContent) || oldStorageKeyToNew == null || oldStorageKeyToNew.Count == 0)
            {
                return existingContent;
            }

            var content = existingContent;

            var notFoundValues = new List<string>();

            var doc = new HtmlDocument();
            try
            {
                doc.LoadHtml(existingContent);

                foreach (var x in oldStorageKeyToNew)
                {
                    // Pairs with an empty old or new name are skipped and add no notice.
                    if (string.IsNullOrEmpty(x.Key) || string.IsNullOrEmpty(x.Value))
                        continue;

                    // Both names are stripped of SPField and column before matching, e.g.
                    // SPFieldStatus becomes Status; the notice also uses the stripped new name.
                    var oldName = RemoveSPField(x.Key);
                    var newName = RemoveSPField(x.Value);

                    // Names are placed inside single quotes as they are, so a name holding a quote
                    // gives an invalid XPath, which the catch below handles by returning the input
                    // unchanged.
                    string propXpath = "//Property[@name='" + oldName + "']";
                    string datafieldXpath = "//*[@datafield='" + oldName + "']";

                    var dataFieldContent = doc.DocumentNode.SelectNodes(datafieldXpath);
                    var propContent = doc.DocumentNode.SelectNodes(propXpath);

                    // SelectNodes returns null when nothing matches, so a pair is rewritten only
                    // if both a Property with that name and some element with that datafield
                    // exist; otherwise its new name is queued for a notice.
                    if (propContent == null || dataFieldContent == null)
                    {
                        notFoundValues.Add(newName);
                        continue;
                    }

                    ReplaceNameAndDataField(propContent, oldName, newName);
                    ReplaceDataField(dataFieldContent, oldName, newName);

                }


                var sb = new StringBuilder();
                using (var writer = new StringWriter(sb))
                {
                    doc.Save(writer);
                    // Notices go after the saved markup, one block per unmatched pair, in mapping
                    // order.
                    if (notFoundValues.Count > 0)
                    {
                        AddNotIncludedNode(sb, notFoundValues);
                    }

                    content = sb.ToString();

                }
            }
            catch (Exception ex)
            {
                // content is reassigned only after a successful save, so on any exception the
                // original text is returned.
                LogHelper.LogInfo(@"Source XML parsing error: {0}", new object[] { ex });
            }
            return content;
        }

        private static string RemoveSPField(string value)
        {
            // Replace is case-sensitive and removes every occurrence, so Column stays, while
            // Statuscolumn becomes Status.
            return value.Replace("SPField", "").Replace("column", "");
        }


        private static void ReplaceNameAndDataField(IEnumerable<HtmlNode> propContent, string oldName, string newName)
        {
            if (propContent == null)
            {
                return;
            }

            foreach (var prop in propContent)
            {
                TryReplaceAttributes(prop, "datafield", oldName, newName);
                TryReplaceAttributes(prop, "name", oldName, newName);
            }
        }

        private static void ReplaceDataField(IEnumerable<HtmlNode> dataFieldContent, string oldName, string newName)
        {
            if (dataFieldContent == null)
            {
                return;
            }

            foreach (var dataField in dataFieldContent)
            {
                TryReplaceAttributes(dataField, "datafield", oldName, newName);
            }
        }

        private static void TryReplaceAttributes(HtmlNode property, string attributeName, string oldName, string newName)
        {
            if (property == null)
            {
                return;
            }

            if (property.Attributes.Contains(attributeName))
            {
                // Only attributes already present are changed, by substring replace: with old
                // Status and new State, Status becomes State and StatusCode becomes StateCode.
                property.Attributes[attributeName].Value =
                    property.Attributes[attributeName].Value.Replace(oldName, newName);
            }
        }

        private static void AddNotIncludedNode(StringBuilder sb, IEnumerable<string> notIncludedWebParts)
        {
            foreach (var name in notIncludedWebParts)
            {
                sb.Append(GetNotIncludedNode(name));
            }
        }

        /// <summary>
        /// Each notice is a div naming the missing web part three times, followed by two line
        /// breaks.
        /// </summary>
        private static StringBuilder GetNotIncludedNode(string name)
        {
            var s = new StringBuilder();
            s.AppendLine("<div>");
            s.AppendLine("Web Part");
            s.Append(name);
            s.Append(" (");
            s.AppendLine("not exists)");
            s.Append(name);
            s.Append(" was not found on the page");
            s.AppendLine("<br />");
            s.AppendLine("Please add the web part manually:");
            s.Append(name);
            s.Append("</div>");
            s.AppendLine("<br />");
            s.AppendLine("<br />");
            return s;
        }
    }
}
