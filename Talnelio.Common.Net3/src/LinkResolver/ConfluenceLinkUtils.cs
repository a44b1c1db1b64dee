namespace Talnelio.Common.LinkResolver
{
    using System;

    public class ConfluenceLinkUtils
    {
        private const string szWikiWebName = @"/wiki+pages";
        /// <summary>
        /// The first name is matched with an ignore-case EndsWith. This one is an ordinal split
        /// separator, so its capitalisation must match exactly.
        /// </summary>
        private const string szAlternativeWikiWebName = @"/Wiki+Pages/";

        public static bool IsWikiPage(string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                return false;
            }

            string normalizedLink = link.ToLower().Replace('+', ' ').Replace(@"\", "/");
            return normalizedLink.Contains("<unreadable>") || normalizedLink.EndsWith("home.aspx");
        }

        public static bool TryConvertToSourceURL(string link, out string output)
        {
            string webName = null;
            string pathToRoot = null;
            // The out value is the original link unless a rewrite succeeds, so callers always get
            // a usable string.
            output = link;
            if (string.IsNullOrEmpty(link))
            {
                return false;
            }

            if (!IsWikiPage(link))
            {
                return false;
            }

            output = output.Replace(@"\", "/").Replace(' ', '+').Replace(".aspx", "");
            if (output.EndsWith(szWikiWebName, StringComparison.OrdinalIgnoreCase))
            {
                output = output.Substring(0, output.LastIndexOf('/'));
                return true;
            }

            string[] split = output.Split(new[] { szAlternativeWikiWebName }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length <= 1)
            {
                return false;
            }

            webName = split[1];
            pathToRoot = split[0];
            int lastSlash = pathToRoot.LastIndexOf('/');
            if (lastSlash < 0)
            {
                return false;
            }

            // Inserting before the last slash places "/SitePages" ahead of the final segment of
            // the root part.
            pathToRoot = pathToRoot.Insert(lastSlash, "/SitePages");
            output = pathToRoot + "/" + webName;
            return true;
        }
    }
}
