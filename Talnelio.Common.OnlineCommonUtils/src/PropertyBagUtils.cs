/*
 * Converts the XML held in an item's property bag between two path styles and wraps it as a
 * single-line record. GetValidPropertyBagContent turns backslashes into forward slashes in chosen
 * child elements, and GetOriginalPropertyBagContent turns them back. FixItemMetaInfo runs the
 * first step, then escapes line breaks and adds a fixed key prefix. Content whose
 * SourceInfoStoreType contains SPS is only reserialized.
 */
using System;
using System.Xml;

namespace Talnelio.Common.OnlineCommonUtils
{
    /// <summary>
    /// Property Bag utils
    /// </summary>
    public static class PropertyBagUtils
    {
        /// <summary>
        /// Fix item meta information
        /// </summary>
        /// <param name="itemPropBagValue">Item property bag value</param>
        /// <returns>Fixed item property bag value</returns>
        public static string FixItemMetaInfo(string itemPropBagValue)
        {
            // Normalizing works on the raw XML before line breaks are escaped. A text with one
            // line break inside comes out as the braced key, ":SW|", the text with that break
            // written as backslash-n, then CRLF, so the record fills exactly one line.
            itemPropBagValue = GetValidPropertyBagContent(itemPropBagValue);

            itemPropBagValue = itemPropBagValue.Replace("\r", "\\r");
            itemPropBagValue = itemPropBagValue.Replace("\n", "\\n");

            itemPropBagValue = string.Format("{0}:SW|{1}\r\n", "{DFC8691F-2432-4741-B780-3CAE3235A612}", itemPropBagValue);
            return itemPropBagValue;
        }

        public static string GetValidPropertyBagContent(string itemPropBagValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws on text that is not well-formed XML, and the next lookup needs a
            // SourceInfoStoreType child under the root.
            xmlDoc.LoadXml(itemPropBagValue);

            if (xmlDoc.DocumentElement != null)
            {
                var sourceInfoStoreType = xmlDoc.DocumentElement.SelectSingleNode("SourceInfoStoreType");
                // Url, UrlForOpen and SourceUid, each a direct child of the root, get every
                // backslash replaced, so "\\srv\share\a.doc" becomes "//srv/share/a.doc".
                // UrlForOpen is changed only when Url also exists.
                if (!sourceInfoStoreType.InnerText.Contains("SPS"))
                {
                    XmlNode urlNode = xmlDoc.DocumentElement.SelectSingleNode("Url");
                    if (urlNode != null)
                    {
                        var osUrl = urlNode.InnerText;
                        urlNode.InnerText = osUrl.Replace("\\", "/");
                    }

                    XmlNode urlForOpenNode = xmlDoc.DocumentElement.SelectSingleNode("UrlForOpen");
                    if (urlNode != null && urlForOpenNode != null)
                    {
                        var urlForOpen = urlForOpenNode.InnerText;
                        urlForOpenNode.InnerText = urlForOpen.Replace("\\", "/");
                    }
                    var sourceUidNode = xmlDoc.DocumentElement.SelectSingleNode("SourceUid");
                    if (sourceUidNode != null)
                    {
                        var sourceUid = sourceUidNode.InnerText;
                        sourceUidNode.InnerText = sourceUid.Replace("\\", "/");
                    }
                }
                // Returns the reserialized document even when nothing changed, so its formatting
                // may differ from the input.
                return xmlDoc.InnerXml;
            }
            else
            {
                return itemPropBagValue;
            }
        }

        public static string GetOriginalPropertyBagContent(string itemPropBagValue)
        {

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(itemPropBagValue);

            if (xmlDoc.DocumentElement != null)
            {
                var sourceInfoStoreType = xmlDoc.DocumentElement.SelectSingleNode("SourceInfoStoreType");

                // Reverses the mapping for Url and UrlForOpen only, so SourceUid keeps its forward
                // slashes. Slashes that were already "/" in the source also become backslashes.
                if (!sourceInfoStoreType.InnerText.Contains("SPS"))
                {
                    XmlNode urlNode = xmlDoc.DocumentElement.SelectSingleNode("Url");
                    if (urlNode != null)
                    {
                        var osUrl = urlNode.InnerText;
                        urlNode.InnerText = osUrl.Replace("/", "\\");
                    }
                    XmlNode urlForOpenNode = xmlDoc.DocumentElement.SelectSingleNode("UrlForOpen");
                    if (urlNode != null && urlForOpenNode != null)
                    {
                        var urlForOpen = urlForOpenNode.InnerText;
                        urlForOpenNode.InnerText = urlForOpen.Replace("/", "\\");
                    }
                }
                return xmlDoc.InnerXml;
            }
            else
            {
                return itemPropBagValue;
            }
        }
    }
}
