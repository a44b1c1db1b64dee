/*
 * Rewrites a link value so it points at the matching target item, using a link resolver chosen by
 * the source ECM type. A value may hold a URL followed by ", " and a second part; each part is
 * resolved on its own and the two are rejoined. Server-relative links are first made absolute
 * against the item's parent URL.
 */
using System;
using System.Linq;
using Talnelio.Common.LinkResolver;

namespace Talnelio.Common.OnlineCommonUtils
{
    public static class LRSHelperForCommit
    {
        public static object ResolveLinkPropertyValue(object val, string sourceEcmType, string sourceItemParentUrl)
        {
            if (val != null)
            {
                var lr = LinkResolverFactory.GetLinkResolver(sourceEcmType);
                string strVal = val.ToString();
                if (!String.IsNullOrEmpty(strVal))
                {
                    strVal = BuildAbsoluteUrlForSharePointLink(sourceEcmType, sourceItemParentUrl, strVal);
                    string textValue = string.Empty;
                    if (strVal.Contains(", "))
                    {
                        int idexOfText = strVal.IndexOf(", ");
                        textValue = strVal.Substring(idexOfText + 2);
                        strVal = strVal.Substring(0, idexOfText);
                        if (!string.IsNullOrEmpty(textValue))
                        {
                            if (textValue.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || textValue.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                            {
                                textValue = BuildAbsoluteUrlForSharePointLink(sourceEcmType, sourceItemParentUrl, textValue);
                                string result;
                                if (lr.TryGetMatchingTargetItemUrl(textValue, out result))
                                {
                                    textValue = result;
                                }
                            }
                        }
                    }
                    string matchString;
                    // With no match, val comes back exactly as passed in, not as the absolute
                    // form. On a match, spaces become %20 only when a second part exists, and that
                    // part, resolved or not, is appended after ", ".
                    if (lr.TryGetMatchingTargetItemUrl(strVal, out matchString))
                    {
                        if (matchString.Contains(" ") && textValue != string.Empty)
                        {
                            val = matchString.Replace(" ", "%20");
                        }
                        else
                        {
                            val = matchString;
                        }
                        if (!string.IsNullOrEmpty(textValue))
                        {
                            val += ", " + textValue;
                        }
                    }
                }
            }
            return val;
        }
        private static string BuildAbsoluteUrlForSharePointLink(string sourceEcmType, string itemParentUrl, string linkValue)
        {
            if (!String.IsNullOrEmpty(itemParentUrl) && sourceEcmType.Contains("SPS") && linkValue.StartsWith("/"))
            {
                linkValue = new Uri(new Uri(itemParentUrl), linkValue).ToString();
            }
            return linkValue;
        }
    }
}
