/*
 * Rewrites HTML content so that image references which use old storage keys point at new ones.
 * ModifyContent parses the HTML once. For each pair with a non-empty key and value, it finds img
 * elements whose src contains the cleaned old key and span elements whose id contains it. When
 * both kinds are found it rewrites their attributes; otherwise it records the cleaned new key. The
 * document is then serialized, and for each recorded key a style block that puts a dotted border
 * on matching images is appended. Any exception returns the input unchanged.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using HtmlAgilityPack;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class WebPartContentBuilder
    {
        public string ModifyContent(string existingContent, Dictionary<string, string> oldStorageKeyToNew)
        {
            // Null or empty input is returned as it is, without parsing.
            if (string.IsNullOrEmpty(existingContent))
            {
                return existingContent;
            }

            // With no mapping there is nothing to replace, so the content is returned without a
            // round trip through the parser.
            if (oldStorageKeyToNew == null || oldStorageKeyToNew.Count == 0)
            {
                return existingContent;
            }

            // Starts as the input so that a failure inside the try block returns the original
            // content.
            string newContent = existingContent;
            var notInReplacedDictionary = new List<string>();

            var existingContentDoc = new HtmlDocument();
            try
            {
                existingContentDoc.LoadHtml(existingContent);

                HtmlNodeCollection imgs;
                HtmlNodeCollection prop;
                string srcXPath;
                string propImgXPath;

                foreach (var valuePair in oldStorageKeyToNew)
                {
                    // Pairs whose key or value is null or empty are skipped and never recorded.
                    if (!string.IsNullOrEmpty(valuePair.Key) && !string.IsNullOrEmpty(valuePair.Value))
                    {
                        // Example: the key '{Read}My%20Pic.png' becomes 'My Pic.png'. Matching
                        // below is a case-sensitive substring test.
                        var oldStorageKey = FixKey(valuePair.Key);

                        // The cleaned key is placed inside the XPath string literal as it is, so
                        // any img src and any span id containing it as a substring will match.
                        srcXPath = @"//img[contains(@src,'" + oldStorageKey + "')]";
                        propImgXPath = @"//span[contains(@id,'" + oldStorageKey + "')]";

                        imgs = existingContentDoc.DocumentNode.SelectNodes(srcXPath);

                        var newKey = FixKey(valuePair.Value);

                        prop = existingContentDoc.DocumentNode.SelectNodes(propImgXPath);

                        // Both lookups must find nodes. If either returns null, neither set is
                        // changed and the new key is recorded for highlighting instead.
                        if (imgs != null && prop != null)
                        {
                            ModifyImgsProperties(imgs, oldStorageKey, newKey);
                            ModifyProperties(prop, oldStorageKey, newKey);
                        }
                        else
                        {
                            notInReplacedDictionary.Add(newKey);
                        }
                    }
                }

                // The tree is saved once, after every pair has been applied to it.
                var sb = new StringBuilder();
                using (var writer = new StringWriter(sb))
                {
                    existingContentDoc.Save(writer);
                }

                if (notInReplacedDictionary.Count > 0)
                {
                    // Style blocks go after the saved HTML, one for each recorded key, repeats
                    // included.
                    AppendImgsStyle(sb, notInReplacedDictionary);
                }

                newContent = sb.ToString();
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Failed to replace image link to SharePoint image link", new object[] { e });
            }

            return newContent;
        }

        /// <summary>
        /// Removes every '{Read}' marker and turns each '%20' into a space; other escapes are left
        /// as they are.
        /// </summary>
        private static string FixKey(string key)
        {
            return key.Replace("{Read}", string.Empty).Replace("%20", " ");
        }

        /// <summary>
        /// Receives the img nodes that matched on src, and rewrites src and data-src on each of
        /// them.
        /// </summary>
        private static void ModifyImgsProperties(IEnumerable<HtmlNode> spanProperties, string oldStorageKey, string newKey)
        {
            if (spanProperties == null)
            {
                return;
            }

            foreach (var property in spanProperties)
            {
                ModifyProperty(property, "src", oldStorageKey, newKey);
                ModifyProperty(property, "data-src", oldStorageKey, newKey);
            }
        }

        /// <summary>
        /// Receives the span nodes that matched on id, and rewrites src and id on each of them.
        /// </summary>
        private static void ModifyProperties(IEnumerable<HtmlNode> imgs, string oldStorageKey, string newKey)
        {
            if (imgs == null)
            {
                return;
            }

            foreach (var image in imgs)
            {
                ModifyProperty(image, "src", oldStorageKey, newKey);
                ModifyProperty(image, "id", oldStorageKey, newKey);
            }
        }

        /// <summary>
        /// Replaces every occurrence of the old key within the named attribute. A node without that
        /// attribute is left alone, so no attribute is ever added.
        /// </summary>
        private static void ModifyProperty(HtmlNode node, string propertyName, string oldStorageKey, string newKey)
        {
            var propValue = node;

            if (propValue != null)
            {
                if (node.Attributes.Contains(propertyName))
                {
                    node.Attributes[propertyName].Value = node.Attributes[propertyName].Value.Replace(oldStorageKey, newKey);
                }
            }
        }

        private static void AppendImgsStyle(StringBuilder sb, IEnumerable<string> notInReplacedDictionary)
        {
            foreach (var key in notInReplacedDictionary)
            {
                sb.Append(GetImgStyle(key));
            }
        }

        /// <summary>
        /// The rule img[src*="name"] selects images whose src contains the name and gives each a
        /// 2px dotted border.
        /// </summary>
        private static StringBuilder GetImgStyle(string imgName)
        {
            var result = new StringBuilder();
            result.AppendLine("<style type=\"text/css\">");
            result.AppendLine("/* Image Style */");
            result.Append("img");
            result.Append("[src*=\"");
            result.Append(imgName);
            result.Append("\"]");
            result.AppendLine("{  border:2px dotted #FF0000;}");
            result.AppendLine(" ");
            result.AppendLine(" ");
            result.AppendLine("</style>");

            return result;
        }
    }
}
