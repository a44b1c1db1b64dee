/*
 * Rewrites web part storage keys inside an HTML fragment and appends markup for keys it cannot
 * place. ModifyContent parses the fragment with HtmlAgilityPack and normalizes each old and new
 * key through GetParsedKey. It then runs two XPath searches on the old key, and only when both
 * return nodes does it rewrite the key in their ContentLink and StorageKey attributes. The
 * document is saved back to text, and every key not rewritten gets an InsertLayerNode block
 * appended at the end.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;
using Talnelio.Common;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Collections;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class WebPartContentBuilder
    {
        public string ModifyContent(string existingContent, Dictionary<string, string> oldStorageKeyToNew)
        {
            // Empty content or a null or empty map returns the input as is, without parsing.
            if (string.IsNullOrEmpty(existingContent) || oldStorageKeyToNew == null || oldStorageKeyToNew.Count == 0)
            {
                return existingContent;
            }
            // content is only replaced at the end of the try block, so any exception leaves the
            // original text to be returned.
            string content = existingContent;
            List<string> unchaged = new List<string>();
            HtmlDocument doc = new HtmlDocument();
            try
            {
                doc.LoadHtml(existingContent);
                foreach (KeyValuePair<string, string> pair in oldStorageKeyToNew)
                {
                    // Pairs with an empty key or value are skipped without being recorded, so no
                    // layer is appended for them.
                    if (string.IsNullOrEmpty(pair.Key) || string.IsNullOrEmpty(pair.Value))
                    {
                        continue;
                    }
                    // Both keys go through the same normalization, so the searched old key and the
                    // written new key have the same form.
                    string oldKey = GetParsedKey(pair.Key);
                    string newKey = GetParsedKey(pair.Value);
                    // Matches any element whose id attribute equals oldKey exactly.
                    string xpathId = "//*[@id =\"" + oldKey + "\"]";
                    // The suffix closes a quoted predicate, so the resolved prefix must open one
                    // for this to be a valid XPath expression.
                    string xpathIdEnd = StringResolver.GetString(75992) + oldKey + "\"]"; 
                    // HtmlAgilityPack's SelectNodes returns null rather than an empty collection
                    // when nothing matches, which is why both results are null-checked.
                    HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes(xpathId);
                    if (nodes != null)
                    {
                        HtmlNodeCollection nodes2 = doc.DocumentNode.SelectNodes(xpathIdEnd);
                        if (nodes2 != null)
                        {
                            // Nodes matched by id get both attributes rewritten, while the second
                            // set gets only ContentLink.
                            SetKeyForId(nodes, oldKey, newKey);
                            SetContentLinkKeyForId(nodes2, oldKey, newKey);
                            continue;
                        }
                    }
                    // Reached when either search finds nothing, and the new key is recorded so
                    // that a layer is appended for it later.
                    unchaged.Add(newKey);                   
                }
                StringBuilder result = new StringBuilder();
                using (StringWriter sw = new StringWriter(result))
                {
                    // The saved text holds the whole document with any attribute rewrites applied.
                    doc.Save(sw);
                }
                if (unchaged.Count > 0)
                {
                    // Layers go after all saved markup, so they end up at the end of the returned
                    // fragment.
                    InsertNotFoundWebparts(result, unchaged);
                }
                content = result.ToString();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the caller gets existingContent back.
                LogHelper.WriteInfoLog("Failed to arrenge web part stroage keys content.", new object[] { ex });
            }
            return content;
        }

        private static string GetParsedKey(string key)
        {
            // Removes every occurrence of one resolved string and replaces each "%" with another
            // resolved string.
            return key.Replace(StringResolver.GetString(75627), "").Replace(@"%", StringResolver.GetString(4618));
        }

        static void SetKeyForId(IEnumerable<HtmlNode> nodes, string oldKey, string newKey)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (HtmlNode node in nodes)
            {
                // The replacement is a substring replace, so every occurrence changes: a value
                // "ab" with old key "a" and new key "c" becomes "cb".
                SetAttributeValueForKey(node, ContentLinkAttributeName, oldKey, newKey);
                SetAttributeValueForKey(node, StorageKeyAttributeMame, oldKey, newKey);
            }
        }
        static void SetContentLinkKeyForId(IEnumerable<HtmlNode> nodes2, string oldKey, string newKey)
        {
            if (nodes2 == null)
            {
                return;
            }
            foreach (HtmlNode node in nodes2)
            {
                SetAttributeValueForKey(node, ContentLinkAttributeName, oldKey, newKey);
            }
        }

        static void SetAttributeValueForKey(HtmlNode node, string attribute, string oldKey, string newKey)
        {
            // Nodes without the attribute are left alone, and no attribute is created.
            if (node != null && node.Attributes.Contains(attribute))
            {
                node.Attributes[attribute].Value = node.Attributes[attribute].Value.Replace(oldKey, newKey);
            }
        }

        static void InsertNotFoundWebparts(StringBuilder result, IEnumerable<string> unchaged)
        {
            foreach (string item in unchaged)
            {
                // Appends one layer per key in list order, so a repeated key yields repeated
                // layers.
                result.Append(InsertLayerNode(item));
            }
        }


        /// <summary>
        /// Create layer node for webpart inline with body
        /// </summary>
        /// <param name="key">The web part storage key.</param>
        /// <returns>returns new node</returns>
        static StringBuilder InsertLayerNode(string key)
        {
            // The layer holds the key three times, each followed by a resolved suffix. lineEnd
            // closes the second and third parts, and a final extra lineEnd follows them.
            string lineEnd = StringResolver.GetString(13381);
            StringBuilder layer = new StringBuilder();
            layer.AppendLine(StringResolver.GetString(76133));
            layer.AppendLine(StringResolver.GetString(76105));
            layer.Append(key);
            layer.Append(StringResolver.GetString(76167));
            layer.AppendLine(StringResolver.GetString(76165));
            layer.Append(key);
            layer.Append(StringResolver.GetString(76172));
            layer.AppendLine(lineEnd);
            layer.AppendLine(StringResolver.GetString(76169));
            layer.Append(key);
            layer.Append(StringResolver.GetString(76187));
            layer.AppendLine(lineEnd);
            layer.AppendLine(lineEnd);
            return layer;
        }


        const string ContentLinkAttributeName = "ContentLink";
        const string StorageKeyAttributeMame = "StorageKey";
    }
}
