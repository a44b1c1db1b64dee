/*
 * Rewrites page HTML so that web part storage key references point at new keys. ModifyContent
 * parses the content with HtmlAgilityPack. For each old-to-new pair, it finds tzsourcewp elements
 * by storagekey and div elements by __webpartid, and replaces the old key inside those attributes.
 * Pairs whose elements are not both found get a placeholder block appended to the saved HTML
 * instead. Any exception leaves the input returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HtmlAgilityPack;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class WebPartContentBuilder
    {
        /// <summary>
        /// Normalizes a key by removing every "/_/@" and turning each "._//" into ".aspx"; for
        /// example "a._//" becomes "a.aspx". Both old and new keys pass through this before use.
        /// </summary>
        private static string GetStorageKey(string storageKey)
        {
            return storageKey.Replace("/_/@", "").Replace("._//", ".aspx");
        }

        /// <summary>
        /// Rewrites the key in the storagekey and __webpartid attributes of each matched node; a
        /// null sequence is ignored.
        /// </summary>
        private static void FixWebPartStorageKey(IEnumerable<HtmlNode> xpathSteps, string oldKey, string newKey)
        {
            if (xpathSteps == null)
            {
                return;
            }

            foreach (var xpathStep in xpathSteps)
            {
                ReplaceAttrValue(xpathStep, "storagekey", oldKey, newKey);
                ReplaceAttrValue(xpathStep, "__webpartid", oldKey, newKey);
            }
        }

        private static void FixWebPartSelectedXPath(IEnumerable<HtmlNode> xpathSteps, string oldKey, string newKey)
        {
            if (xpathSteps == null)
            {
                return;
            }

            foreach (var xpathStep in xpathSteps)
            {
                ReplaceAttrValue(xpathStep, "storagekey", oldKey, newKey);
                ReplaceAttrValue(xpathStep, "__webpartid", oldKey, newKey);
            }
        }

        /// <summary>
        /// Substitutes newKey for every occurrence of oldKey in the named attribute, so "item{old"
        /// becomes "item{new". Null nodes and nodes without the attribute are left alone.
        /// </summary>
        private static void ReplaceAttrValue(HtmlNode xpathStep, string attrName, string oldKey, string newKey)
        {
            if (xpathStep == null)
            {
                return;
            }

            if (xpathStep.Attributes.Contains(attrName))
            {
                xpathStep.Attributes[attrName].Value = xpathStep.Attributes[attrName].Value.Replace(oldKey, newKey);
            }
        }

        /// <summary>
        /// Returns the rewritten HTML, or existingContent itself when there is nothing to map or
        /// processing throws.
        /// </summary>
        public string ModifyContent(string existingContent, Dictionary<string, string> oldStorageKeyToNew)
        {
            if (string.IsNullOrEmpty(existingContent))
            {
                return existingContent;
            }

            if ((oldStorageKeyToNew == null) || (oldStorageKeyToNew.Count == 0))
            {
                return existingContent;
            }

            // Fallback result: it stays the untouched input if loading, querying or saving fails,
            // because the assignment at the end of the try is then skipped.
            var result = existingContent;

            var wpsNotFound = new List<string>();

            var existingContentHtml = new HtmlDocument();
            try
            {
                existingContentHtml.LoadHtml(existingContent);

                // Pairs with an empty old or new key are skipped and are not recorded as missing.
                foreach (var pair in oldStorageKeyToNew)
                {
                    if (string.IsNullOrEmpty(pair.Key))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(pair.Value))
                    {
                        continue;
                    }

                    var oldKey = GetStorageKey(pair.Key);
                    var newKey = GetStorageKey(pair.Value);
                    // Matches tzsourcewp elements anywhere in the document whose storagekey equals
                    // the normalized old key exactly.
                    var xpathQuery = "//tzsource" + "wp[@storagekey=\"" + oldKey + "\"]";
                    // Matches divs whose __webpartid is exactly "item{" followed by the old key,
                    // with no closing brace added.
                    var xpathQueryitems = "//div" + "[@__webpartid=\"item" + "{" + oldKey + "\"]";

                    var thisWp = existingContentHtml.DocumentNode.SelectNodes(xpathQuery);
                    var thisWpItems = existingContentHtml.DocumentNode.SelectNodes(xpathQueryitems);
                    // Both queries must match. If either finds nothing, neither set of nodes is
                    // rewritten and the new key is queued for a placeholder block.
                    if ((thisWp == null) || (thisWpItems == null))
                    {
                        wpsNotFound.Add(newKey);
                        continue;
                    }

                    FixWebPartStorageKey(thisWp, oldKey, newKey);
                    FixWebPartSelectedXPath(thisWpItems, oldKey, newKey);
                }

                // Saving serializes the modified DOM, so the output carries every attribute
                // rewrite made above.
                var newContent = new StringBuilder();

                using (var writer = new StringWriter(newContent))
                {
                    existingContentHtml.Save(writer);
                }

                // Placeholders go after the saved document, one per missing key, in the
                // dictionary's enumeration order.
                if (wpsNotFound.Count > 0)
                {
                    InsertMissingWebParts(newContent, wpsNotFound);
                }

                result = newContent.ToString();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and result still holds the original content.
                global::LogHelper.LogMessage("WebPartContentBuilder::ModifyContent ", ex);
            }


            return result;
        }

        private static void InsertMissingWebParts(StringBuilder newContent, IEnumerable<string> wpsKeys)
        {
            foreach (var wpKey in wpsKeys)
            {
                newContent.Append(GetWebPartTemplate(wpKey));
            }
        }

        /// <summary>
        /// Builds an outer div that holds a web part cell div and a second div. The key is written
        /// three times: as bare text in the cell div, as the CDATA name inside the xmldata comment,
        /// and as bare text before the end comment in the second div.
        /// </summary>
        private static StringBuilder GetWebPartTemplate(string key)
        {
            var template = new StringBuilder();
            template.AppendLine(@"<div>");
            template.AppendLine(@"<div webpart=""true"" height=""none"" width=""15%"" align=""center"" class=""s4-wpcell-plain"">");
            template.Append(key);
            template.Append(@"<!--xmldata<webPart xmlns=""http://schemas.microsoft.com/WebPart/v2""><namespace></namespace>");
            template.AppendLine(@"<name><![CDATA[");
            template.Append(key);
            template.Append(@"]]></name></webPart>xmldata-->");
            template.AppendLine(@"</div>");
            template.AppendLine(@"<div>");
            template.Append(key);
            template.Append(@"<!--end-->");
            template.AppendLine(@"</div>");
            template.AppendLine(@"</div>");

            return template;
        }
    }
}
