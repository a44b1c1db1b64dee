/*
 * Provides static helpers that a derived registration handler uses to build source-to-target
 * address pairs for the redirector. GetItemUrls and GetItemUrl read an item's report,
 * open-command, plain and href URLs. GetItemId produces an uppercase braced GUID identifier.
 * AddPair filters pairs through a set of already handled source URLs that the caller owns, so each
 * source is registered once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    using Talnelio.DE2.BusinessLogic;

    internal abstract class SharePointURLRegistrationBaseHandler
    {
        /// <summary>
        /// Returns null when the source URL was already handled; otherwise it records the URL and
        /// returns the pair, so the first pair seen for a source wins. Whether matching ignores
        /// case depends on the comparer the caller gave the set.
        /// </summary>
        protected static KeyValuePair<string, string>? AddPair(string sourceUrl, string targetUrl, HashSet<string> handledUrls)
        {
            if (handledUrls.Contains(sourceUrl)) return null;
            handledUrls.Add(sourceUrl);
            return new KeyValuePair<string, string>(sourceUrl, targetUrl);
        }

        /// <summary>
        /// For a file, each version adds four slots in a fixed order (report, open-command, plain
        /// URL, href), so two versions give eight entries; any other item gives exactly four.
        /// Missing values become empty strings rather than being dropped.
        /// </summary>
        protected static List<string> GetItemUrls(InfoItem item)
        {
            var urls = new List<string>();
            if (item is SPS2003File)
            {
                foreach (InfoItem version in item.Versions)
                {
                    List<string> ls = new List<string>
                    {
                        version.UrlForReports ?? string.Empty,
                        version.UrlForOpenCommand ?? string.Empty,
                        version.Url ?? string.Empty
                    };

                    if (version.Properties == null || version.Properties["href"] == null)
                        ls.Add(string.Empty);
                    else
                        ls.Add(version.Properties["href"].ToString());

                    urls.AddRange(ls);
                }
            }
            else
            {
                urls = new List<string>
                {
                    item.UrlForReports ?? string.Empty,
                    item.UrlForOpenCommand ?? string.Empty,
                    item.Url ?? string.Empty
                };

                if (item.Properties == null || item.Properties["href"] == null)
                    urls.Add(string.Empty);
                else
                    urls.Add(item.Properties["href"].ToString());
            }

            // Every slot is kept, duplicates included, so source and target lists stay aligned by
            // index; repeated source URLs are skipped when pairs are added.
            return urls;
        }

        /// <summary>
        /// Returns the first non-null of report URL, open-command URL, href property and plain URL,
        /// in that order, and returns an empty string when all four are null.
        /// </summary>
        protected static string GetItemUrl(InfoItem item)
        {
            var itemUrl = string.Empty;
            if (item.UrlForReports != null)
            {
                itemUrl = item.UrlForReports;
            }
            else if (item.UrlForOpenCommand != null)
            {
                itemUrl = item.UrlForOpenCommand;
            }
            else if (item.Properties["href"] != null)
            {
                itemUrl = item.Properties["href"].ToString();
            }
            else if (item.Url != null)
            {
                itemUrl = item.Url;
            }
            return itemUrl;
        }

        /// <summary>
        /// Sites use their web ID, lists their list GUID and page files their UniqueId property,
        /// each formatted as "B" (with braces) and uppercased. Any other item, or a page without a
        /// UniqueId value, yields an empty string.
        /// </summary>
        protected static string GetItemId(InfoItem item)
        {
            if (item is SPS2003Site) return ((SPS2003Site)item).WebID.ToString("B").ToUpper();
            if (item is SPS2003BaseList) return ((SPS2003BaseList)item).Guid.ToString("B").ToUpper();
            if (item is SPS2003File && ((SPS2003File)item).IsPage && item.Properties["UniqueId"] != null)
            {
                string strValue = item.Properties["UniqueId"].ToString();
                if (!string.IsNullOrEmpty(strValue))
                {
                    // The Guid constructor throws when the property value cannot be parsed as a
                    // GUID.
                    Guid val = new Guid(strValue);
                    return val.ToString("B").ToUpper();
                }
            }

            return string.Empty;
        }
    }
}
