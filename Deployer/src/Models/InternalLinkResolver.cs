/*
 * Rewrites src and href values in rich-text (Note) properties of committed items so that links to
 * other deployed items point at their new URLs. ResolveInternalLinks runs two passes. First
 * RegisterItem maps each version's href, sourceitemUrl and itemUrl to its deployed Url. Then, if
 * anything was mapped, ResolveItem rewrites matching links through TryResolveLink. The map stays
 * on the instance and accumulates across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Interfaces;

namespace Talnelio.DE2.Models
{
    /// <summary>
    /// Scans the deployment for source references in HTML that match other resources in the source. If a
    /// match is found, then the reference is updated to point at the deployed file in SharePoint.
    /// </summary>
    public class InternalLinkResolver : IInternalLinkResolver
    {
        private readonly IDictionary<string, string> _urlMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public void RegisterItem(InfoItem item)
        {
            if (item == null) return;

            var itemProperties = item.DeploySource.Properties;

            var hrefPath = itemProperties["href"];
            var imgPath = itemProperties["sourceitemUrl"];
            var oldPath = itemProperties["itemUrl"];

            // Spaces in the deployed URL become %20, and an item with no Url adds nothing.
            var targetUrl = item.Url?.Replace(" ", "%20");
            if (String.IsNullOrEmpty(targetUrl)) return;

            // href
            AddKeyValuePair(hrefPath, targetUrl);
            // img
            AddKeyValuePair(imgPath, targetUrl);
            // old path
            AddKeyValuePair(oldPath, targetUrl);
        }

        /// <summary>
        /// Keys take the form ResolveItem looks up: lower case, fragment dropped, spaces as '+'.
        /// For example, "/Sites/A/My Page.aspx#Top" becomes "/sites/a/my+page.aspx". Targets are
        /// lower-cased too, and the first target registered for a key is kept.
        /// </summary>
        private void AddKeyValuePair(object source, string target)
        {
            if (source == null || String.IsNullOrEmpty(target))
                return;

            var lowerCaseSource = source.ToString().ToLowerInvariant();
            if (lowerCaseSource.Contains("#"))
                lowerCaseSource = lowerCaseSource.Split('#').FirstOrDefault();
            lowerCaseSource = lowerCaseSource.Replace(" ", "+");
            if (!_urlMap.ContainsKey(lowerCaseSource))
                _urlMap[lowerCaseSource] = target.ToLowerInvariant();
        }

        /// <summary>
        /// Both sides are lower-cased, so matching ignores case. A fragment-only link such as
        /// "#Top" returns true unchanged, so in-page anchors also get marked. Otherwise the part
        /// before the first '#' is looked up and the rest is rejoined in lower case. For example,
        /// "Page.aspx#Sec" mapped to "/new.aspx" gives "/new.aspx#sec".
        /// </summary>
        public bool TryResolveLink(string url, out string resolvedUrl)
        {
            resolvedUrl = url?.ToLowerInvariant() ?? string.Empty;
            if (string.IsNullOrEmpty(resolvedUrl))
                return false;

            if (resolvedUrl.StartsWith("#"))
            {
                resolvedUrl = url;
                return true;
            }

            var resolvedUrls = resolvedUrl.Split('#');
            var urlWithoutFragment = resolvedUrls[0];
            if (_urlMap.ContainsKey(urlWithoutFragment))
            {
                var mappedUrl = _urlMap[urlWithoutFragment];
                resolvedUrls[0] = mappedUrl;
                resolvedUrl = string.Join("#",resolvedUrls);
                return true;
            }

            return false;
        }

        public void ResolveItem(InfoItem item)
        {
            // The properties are copied to an array before the loop because changed values are
            // written back into this same collection inside it.
            var itemProperties = item.Properties;

            // Get all Multi-Line Text properties
            foreach (var keyValuePair in itemProperties.ToArray())
            {
                // Skip the field we don't care about.
                if (keyValuePair.Key.Type != PropertyType.Note) continue;

                // Skip URL replacement if html property is empty or null
                var textValue = keyValuePair.Value?.ToString();
                if (String.IsNullOrEmpty(textValue)) continue;

                // Stringified version of the value
                var noMatch = true;
                var textValueBuilder = new StringBuilder(textValue);

                // The lazy group captures everything up to the next double quote, so only
                // double-quoted src and href attributes are considered.
                foreach (Match match in Regex.Matches(textValue, "(src|href)=\"(.*?)\"", RegexOptions.Multiline))
                {
                    // Handle URL fragments, e.g: #1, #2, #3 e.t.c
                    if (match.Groups[2].Value == "#") continue;

                    // The &#58; entity is turned back into a colon and spaces into '+', so the
                    // value has the same shape as the keys built by AddKeyValuePair.
                    var url = match.Groups[2].Value.Replace("&#58;",":").Replace(" ", "+");
                    if (TryResolveLink(url, out var resolvedUrl))   // Only proceed if we have a match…
                    {
                        var newHref = $"{match.Groups[1].Value}=\"{resolvedUrl}\" data-tz-is-url-resolved=\"true\"";
                        // StringBuilder.Replace rewrites every occurrence of this exact attribute
                        // text in the value, not only the matched one.
                        textValueBuilder.Replace(match.Groups[0].Value, newHref);
                        noMatch = false;
                    }
                }

                if(noMatch) continue;
                itemProperties[keyValuePair.Key] = textValueBuilder.ToString();
            }
        }

        public void ResolveInternalLinks(IEnumerable<Command> commands)
        {
            var commitItemCommands = commands
                .Where(x => x is CommitItemCommand)
                .Cast<CommitItemCommand>()
                .ToArray();


            foreach (var commitItemCommand in commitItemCommands)
                if (commitItemCommand.CommandType == CommitCommandType.Commit && commitItemCommand.CommitInfoItem.DeploySource != null)
                {
                    // Skip this functionality if the source isn't an SP2013 source.
                    if (commitItemCommand.CommitInfoItem.DeploySource.InfoStore.InfoStoreType != InfoStoreType.SPS2013)
                        return;

                    // Data items add no map entries, although their versions are still rewritten
                    // in the second pass.
                    if (commitItemCommand.CommitInfoItem.IsDataItem == false)
                        foreach (var commitInfoItemVersion in commitItemCommand.CommitInfoItem.Versions)
                            RegisterItem(commitInfoItemVersion);
                }
            //  exiting if url Map is empty
            if (_urlMap.Count == 0)
                return;


            foreach (var commitItemCommand in commitItemCommands)
            {
                // Since the item changes have already been applied, skip earlier versions.
                if (commitItemCommand.CommandType == CommitCommandType.CommitVersion)
                    continue;

                // Versions are processed in parallel. In this pass the map is only read, and each
                // call writes only to its own version's properties.
                Parallel.ForEach(commitItemCommand.CommitInfoItem.Versions, versionItem =>
                {
                    ResolveItem(versionItem);
                });
            }
        }
    }
}
