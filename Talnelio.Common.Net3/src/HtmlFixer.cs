/*
 * Rewrites the links in an HTML fragment so they point at resolved target URLs, and reads the
 * source ECM type and URL from crawl metadata. TryFixHtml parses the HTML with HtmlAgilityPack and
 * sends each anchor href, each anchor's link text and each image src through the ILinkResolver
 * that LinkResolverFactory picks for the source ECM type. Opentext sources get an extra step,
 * IsHrefEqualsUrl then UpdateTargetUrl, which rebuilds the link from the item's parent URL.
 * GetSourceEcmTypeAndUrl tries a property dictionary first and then raw METATAGS text, using
 * GetXmlDocumentFromString to clean up the embedded XML. ConvertHtmlLinkToWikiLink separately
 * turns escaped HTML anchors back into bracketed wiki links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using HtmlAgilityPack;
using Talnelio.Common.LinkResolver;

namespace Talnelio.Common
{
    public static class HtmlFixer
    {

        /// <summary>
        /// Returns true only when no parse errors were reported and every resolver call that counts
        /// returned true; resolvedHtml holds the re-serialized document, or the unchanged input
        /// whenever it returns false through a parse error or an outer exception.
        /// </summary>
        public static bool TryFixHtml(string html, string sourceEcmType, string sourceItemUrl, string itemParentUrl, out string resolvedHtml)
        {
            string targetItemUrl;
            int firstGrabStartIndex, firstGrabLenght;
            string targetItemUrlOnly;
            var returnResult = true;

            // If the factory throws, or loading or saving the document throws, the outer catch
            // hands back the original html and returns false.
            try
            {
                var linkResolver = LinkResolverFactory.GetLinkResolver(sourceEcmType);
                var htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(html);
                // Set after LoadHtml, but it still affects Save below, which writes tag and
                // attribute names in their original case.
                htmlDocument.OptionOutputOriginalCase = true;

                // The first reported parse error ends the method before any link is touched, so
                // malformed HTML comes back unchanged with false.
                foreach (var parseError in htmlDocument.ParseErrors)
                {
                    resolvedHtml = html;
                    return false;
                }

                var aHref = htmlDocument.DocumentNode.SelectNodes(@"//a[@href]");
                if (aHref != null)
                {
                    foreach (var anchorhref in aHref)
                    {
                        // An exception on one anchor skips only that anchor; the loop goes on and
                        // the returned flag is not changed for it.
                        try
                        {
                            if (IsImage(anchorhref))
                                continue;
                            var href = anchorhref.Attributes["href"];
                            string temp = href.Value;
                            // Links that are only a fragment, such as "#top", are left as they are
                            // and not sent to the resolver.
                            if (temp.StartsWith("#")) continue;
                            string[] spl = href.Value.Split('#');
                            // The resolver gets the full href, fragment included, and each false
                            // result clears returnResult for good.
                            returnResult &= linkResolver.TryGetMatchingTargetItemUrl(href.Value, sourceItemUrl, itemParentUrl, out targetItemUrl);
                            // Example: "doc.aspx#sec" splits into "doc.aspx" and "sec". If the
                            // resolver gave back "doc.aspx", the href stays the same; if it gave
                            // "new.aspx", the href becomes "new.aspx#sec". An href with two or
                            // more '#' takes the resolved URL with no fragment re-added.
                            if (spl.Length == 2)
                            {
                                if (spl[0] == targetItemUrl)
                                {
                                    targetItemUrl = spl[0] + "#" + spl[1];
                                    href.Value = targetItemUrl;
                                }
                                else
                                {
                                    targetItemUrl = targetItemUrl + "#" + spl[1];
                                    href.Value = targetItemUrl;
                                }
                            }
                            else
                            {
                                href.Value = targetItemUrl;
                            }

                            // This second assignment decides the final href. Opentext links only
                            // go through UpdateTargetUrl when the original href equals the
                            // resolved URL and passes the "sites" segment test; every other link
                            // gets targetItemUrl, which by now may carry the fragment.
                            if (sourceEcmType == "Opentext")
                                href.Value = IsHrefEqualsUrl(temp, targetItemUrl)
                                    ? UpdateTargetUrl(href.Value, targetItemUrl, sourceItemUrl, itemParentUrl)
                                    : targetItemUrl;
                            else
                                href.Value = targetItemUrl;

                            // When the link text itself shows the URL, the text is rewritten too.
                            // The comparison uses the URL-decoded original href.
                            if (anchorhref.FirstChild != null)
                            {
                                var oldInnerHtml = Utils.UrlDecode(anchorhref.FirstChild.InnerHtml);
                                var oldInnerText = Utils.UrlDecode(anchorhref.FirstChild.InnerText);
                                temp = Utils.UrlDecode(temp);
                                if (!string.IsNullOrEmpty(targetItemUrl))
                                    if (oldInnerHtml.Contains(temp))
                                    {
                                        targetItemUrlOnly = temp;
                                        firstGrabStartIndex = oldInnerText.IndexOf("http");
                                        firstGrabLenght = oldInnerText.IndexOf(temp) + temp.Length - firstGrabStartIndex;
                                        if (firstGrabStartIndex >= 0)
                                            if (firstGrabLenght > 0)
                                                targetItemUrlOnly = oldInnerText.Substring(firstGrabStartIndex, firstGrabLenght);
                                        // The result of this call is not added to returnResult,
                                        // and it overwrites targetItemUrl only after the href has
                                        // already been set.
                                        linkResolver.TryGetMatchingTargetItemUrl(targetItemUrlOnly, out targetItemUrl);
                                        anchorhref.FirstChild.InnerHtml = oldInnerHtml.Replace(targetItemUrlOnly, targetItemUrl);
                                    }
                            }
                        }
                        catch
                        {

                            // ignored
                        }
                    }

                }

                
                var imgHref = htmlDocument.DocumentNode.SelectNodes(@"//img[@src]");
                if (imgHref != null)
                {
                    foreach (var imagehref in imgHref)
                    {
                        try
                        {
                            // The same "inline-image" class test is applied to img elements, so
                            // images with that class keep their src.
                            if (IsImage(imagehref))
                                continue;
                            var href = imagehref.Attributes["src"];
                            // Each src goes to the two-argument resolver overload and is replaced
                            // by whatever it returns; a false result clears returnResult.
                            returnResult &= linkResolver.TryGetMatchingTargetItemUrl(href.Value, out targetItemUrlOnly);
                            href.Value = targetItemUrlOnly;
                        }
                        catch
                        {

                            // ignored
                        }
                    }

                }

                var sb = new StringBuilder();
                using (var stringWriter = new StringWriter(sb))
                {
                    htmlDocument.Save(stringWriter);
                }
                resolvedHtml = sb.ToString();
                return returnResult;
            }
            catch
            {
                resolvedHtml = html; //just in case of an error 
                return false;
            }
        }

        /// <summary>
        /// True only when the class attribute equals "inline-image" exactly, so a class list such
        /// as "inline-image big" does not count.
        /// </summary>
        private static bool IsImage(HtmlNode anchorhref)
        {
            var isImage = anchorhref.Attributes["class"];
            if (isImage != null)
                if (isImage.Value == "inline-image")
                    return true;
            return false;
        }

        private static bool IsHrefEqualsUrl(string href, string targetItemUrl)
        {
            var returnResult = false;
            if (href != targetItemUrl)
                return false;


            try
            {
                var fifthSegment = href.Split('/')[4].ToLower();
                if (fifthSegment == "sites")
                    returnResult = true;
            }
            catch
            {

                // ignored
            }
            return returnResult;
        }

        /// <summary>
        /// Keeps the part of itemParentUrl before its last "DispForm.aspx", or else before its last
        /// "Pages", and appends the tail of newTargetItemUrl from its last '/'. If either marker or
        /// the '/' is missing, Substring throws; the error is logged and oldTargetItemUrl is
        /// returned.
        /// </summary>
        private static string UpdateTargetUrl(string newTargetItemUrl, string oldTargetItemUrl, string sourceItemUrl, string itemParentUrl)
        {
            if (!string.IsNullOrEmpty(sourceItemUrl) && !string.IsNullOrEmpty(itemParentUrl))
            {
                try
                {
                    var urlEnd = newTargetItemUrl.Substring(newTargetItemUrl.LastIndexOf('/'));
                    if (itemParentUrl.EndsWith("DispForm.aspx", StringComparison.InvariantCultureIgnoreCase))
                        newTargetItemUrl = itemParentUrl.Substring(0, itemParentUrl.LastIndexOf("DispForm.aspx",
                            StringComparison.InvariantCultureIgnoreCase)) + urlEnd;
                    else
                        newTargetItemUrl = itemParentUrl.Substring(0, itemParentUrl.LastIndexOf("Pages",
                            StringComparison.InvariantCultureIgnoreCase)) + urlEnd;
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Normal, "Error Updating URL", "Error Address: {0}{0} {1}", oldTargetItemUrl, e);
                    newTargetItemUrl = oldTargetItemUrl;
                }

                return newTargetItemUrl;
            }

            // With no source or parent URL, the link passes through unchanged.
            Log.WriteLine(LogLevel.Normal, "Can not update link", "Link can't be updated because we don't know the source URL", newTargetItemUrl);
            return newTargetItemUrl;
        }

        /// <summary>
        /// Returns the ECM type and sets sourceUrl through ref when one is found. The dictionary
        /// lookup runs only when sourceEcmType equals string.Empty, so null skips it, and
        /// properties must then be non-null. The text scan runs for null or empty.
        /// </summary>
        public static string GetSourceEcmTypeAndUrl(string propertyBagMetaInfo, Dictionary<string, object> properties, string sourceEcmType, ref string sourceUrl)
        {
            if (sourceEcmType == string.Empty)
            {
                object propertyBagMetaInfoFromProperties;
                if (properties.TryGetValue("vti_x005f_propertybag_x005f_metainfo", out propertyBagMetaInfoFromProperties))
                {
                    // In this branch CrawledPropertyContainingTheOriginalUrl is preferred over
                    // vti_sourceurl; the text scan below uses the reverse order with
                    // vti_x005f_sourceurl.
                    var tempSPAddress =
                        XmlUtils.GetNodeText(Convert.ToString(propertyBagMetaInfoFromProperties), "vti_x005f_ecmtype");
                    sourceUrl = XmlUtils.GetNodeText(Convert.ToString(propertyBagMetaInfoFromProperties),
                        "CrawledPropertyContainingTheOriginalUrl");
                    sourceUrl = string.IsNullOrEmpty(sourceUrl) ? XmlUtils.GetNodeText(Convert.ToString(propertyBagMetaInfoFromProperties),
                        "vti_sourceurl") : sourceUrl;
                    sourceEcmType = tempSPAddress;
                }
            }

            // The while loop runs at most once because of the break. It is used only so the body
            // can be skipped when propertyBagMetaInfo is null or empty.
            if (string.IsNullOrEmpty(sourceEcmType))
                while (!string.IsNullOrEmpty(propertyBagMetaInfo))
                {
                    try
                    {
                        var propertyBagMetaInfoAsString = propertyBagMetaInfo;
                        var indexEnd = -1;
                        // The text is cut at "</METATAGS>". The key, the first '|' after it and
                        // the next newline then locate the data, and the body starts three
                        // characters past that newline. A missing marker makes Substring throw,
                        // which is logged and leaves sourceEcmType as it was.
                        propertyBagMetaInfoAsString = propertyBagMetaInfoAsString.Substring(0,
                            propertyBagMetaInfoAsString.IndexOf("</METATAGS>", StringComparison.InvariantCultureIgnoreCase));
                        var indexStart = propertyBagMetaInfoAsString.IndexOf("vti_x005f_propertybag_x005f_metainfo", StringComparison.Ordinal);
                        var weNeedfromIndexStart = propertyBagMetaInfoAsString.Length - indexStart;
                        propertyBagMetaInfoAsString = propertyBagMetaInfoAsString.Substring(indexStart, weNeedfromIndexStart);
                        propertyBagMetaInfoAsString = propertyBagMetaInfoAsString.Substring(propertyBagMetaInfoAsString.IndexOf('|') + 1);
                        indexEnd = propertyBagMetaInfoAsString.IndexOf("\n", StringComparison.InvariantCultureIgnoreCase);
                        // With no newline after the key, the method returns an empty string and
                        // leaves sourceUrl unchanged.
                        if (indexEnd == -1)
                        {
                            string temp;
                            temp = string.Empty;
                            return temp;
                        }
                        indexStart = indexEnd + 3;
                        indexEnd = propertyBagMetaInfoAsString.IndexOf("</DATABAG>", StringComparison.InvariantCultureIgnoreCase) - indexStart;
                        propertyBagMetaInfoAsString = propertyBagMetaInfoAsString.Substring(indexStart, indexEnd)
                            .Replace("&lt;", "<");
                        // GetXmlDocumentFromString returns a string, so Convert.ToString passes it
                        // through as the XML text that XmlUtils reads.
                        var xmlDoc = GetXmlDocumentFromString(propertyBagMetaInfoAsString);
                        sourceEcmType = XmlUtils.GetNodeText(Convert.ToString(xmlDoc),
                            "vti_x005f_ecmtype");
                        sourceUrl = XmlUtils.GetNodeText(Convert.ToString(xmlDoc),
                            "vti_x005f_sourceurl");
                        sourceUrl = string.IsNullOrEmpty(sourceUrl) ? XmlUtils.GetNodeText(Convert.ToString(xmlDoc),
                           "CrawledPropertyContainingTheOriginalUrl") : sourceUrl;
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Normal, "Error", "Error Retrieving ecmType: {0}", e);
                    }

                    break;
                }

            return sourceEcmType;
        }

        /// <summary>
        /// Loads the string as XML and unescapes the metadata links and source URL nodes
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>the resulting XML as string</returns>
        internal static string GetXmlDocumentFromString(string parameter)
        {
            string returnString;
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(parameter);
            var find = xmlDoc.DocumentElement;

            if (find != null)
            {
                // For SPSJobEcmManagedSite the node text is left escaped and only re-serialized.
                if (!find.SelectSingleNode("vti_x005f_ecmtype").InnerText.Contains("SPSJobEcmManagedSite")
                    )
                {
                    var xmlExNode = find.SelectSingleNode("vti_x005f_metadatalinks");
                    if (xmlExNode != null)
                    {
                        var innerTextclone = xmlExNode.InnerText;
                        xmlExNode.InnerText = innerTextclone.Replace("&lt;", "<");
                    }

                    var xmlSourceUrlNode = find.SelectSingleNode("vti_x005f_sourceurl");
                    if (xmlSourceUrlNode != null)
                    {
                        var xslContent = xmlSourceUrlNode.InnerText;
                        xmlSourceUrlNode.InnerText = xslContent.Replace("&lt;", "<");
                    }
                }
                returnString = xmlDoc.InnerXml;
            }
            else
            {
                returnString = parameter;
            }

            return returnString;
        }


        /// <summary>
        /// Change Wiki link from HTML format to wiki format
        /// Problem with this function is that one might actually want link to himself such as [[link|display]]
        /// In this case converting link|display to link is not desired
        /// </summary>
        /// <param name="input">text holding HTML links</param>
        /// <returns>text holding wiki links
        /// </returns>
        public static string ConvertHtmlLinkToWikiLink(string input)
        {
            // Any exception is logged, and the text is returned as it stood; after the first two
            // replacements that is already the unescaped form.
            try
            {
                var originalInput = input;
                input = input.Replace("&lt;", "<");
                input = input.Replace("&gt;", ">");

                var sb = new StringBuilder();
                // Splitting on '<' leaves each tag at the start of a piece. Example: "&lt;a
                // href=\"P\"&gt;[P]&lt;/a&gt; x" becomes "", "a href=\"P\">[P]", "/a> x" and is
                // output as "&lt;P&gt; x".
                var words = Regex.Split(input, @"<");
                var wordCount = 0;
                while (wordCount < words.Length)
                {
                    var word = words[wordCount];
                    var m = Regex.Match(word,
                        @"^a +href=\""(?<adress>[^""]+)\""( +title=\""[^""]+\"")? *>\[(?<displayname>[^\]]+)\] *$");

                    // Only an anchor whose whole piece is the bracketed display name, and whose
                    // next piece begins with the closing tag, is converted. Its "/a>" piece is
                    // consumed here and its remaining text is appended.
                    if (m.Success && wordCount + 1 < words.Length && words[wordCount + 1].StartsWith("/a>"))
                    {
                        // The display name is URL-decoded as UTF-8, but the address is kept as
                        // written.
                        var displayName = HttpUtility.UrlDecode(m.Groups["displayname"].Value, Encoding.UTF8);
                        var address = m.Groups["adress"].Value;

                        sb.Append("&lt;");
                        sb.Append(displayName);
                        if (!displayName.Equals(address)) // no need to display | address|
                        {
                            sb.Append('|');
                            sb.Append(address);
                        }

                        sb.Append("&gt;");
                        wordCount++;
                        sb.Append(words[wordCount].Substring(3));
                    }
                    else {
                        // A piece equal to the whole input means the text held no '<', so the
                        // original, still-escaped input comes back untouched.
                        if (0 == String.Compare(word, input))
                        {
                            return originalInput;
                        }
                        
                        // Splitting dropped the '<' in front of each piece after the first, so it
                        // is put back; other tags stay unescaped in the result.
                        if (wordCount > 0)
                            sb.Append('<');
                        sb.Append(word);
              
                    }
                    wordCount++;
                    if (wordCount >= words.Length)
                        break;
                }
                input = sb.ToString();
            }
            catch (Exception e)
            {
                Log.WriteLine("Fail to convert link {0}",input, e.Message);
                return input;
            }
            return input;
        }

    }
}
