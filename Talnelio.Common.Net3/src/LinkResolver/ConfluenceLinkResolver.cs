/*
 * Maps a Confluence link to its target URL through the base-class service lookup. It tries the
 * URL-decoded href first, then the raw href, but retries only when the raw href contains a '/'.
 * Each attempt splits at '#' so the fragment can be re-attached after lookup. If both attempts
 * fail, ConfluenceLinkUtils supplies the out value, and the method still returns false.
 */
namespace Talnelio.Common.LinkResolver
{
    public class ConfluenceLinkResolver : LinkResolverBase
    {
        public ConfluenceLinkResolver()
            : base(LinkResolverSupportedInfoStoreType.Confluence.ToString())
        {
        }

        public override bool TryGetMatchingTargetItemUrl(string sourceHref, string sourceItemUrl, string itemParentUrl, out string resolvedUrl)
        {
            string decodedSourceHref = System.Web.HttpUtility.UrlDecode(sourceHref);
            bool isResolved = this.IsResolved(decodedSourceHref, out resolvedUrl);
            if (!isResolved)
            {
                if (sourceHref.Contains("/"))
                {
                    isResolved = this.IsResolved(sourceHref, out resolvedUrl);
                }
            }

            // The converter's own result is discarded. Its out value is always set, either to the
            // rewritten wiki path or to the href unchanged.
            if (!isResolved)
                ConfluenceLinkUtils.TryConvertToSourceURL(sourceHref, out resolvedUrl);

            return isResolved;
        }

        private bool IsResolved(string url, out string resolvedUrl)
        {
            string[] split;
            if (this.ShouldResolveWholeUrl(url))
            {
                // When both '#' and '?' are present, the whole URL, fragment included, becomes the
                // lookup key. The empty second element then makes the base append a bare trailing
                // '#'.
                split = url.Split(new[] { '#' });
                split[0] = url;
                split[1] = "";
                return this.IsResolved(split, out resolvedUrl);
            }

            if (url.Contains("#"))
            {
                // With two or more '#', the base sees three or more parts and re-attaches nothing.
                split = url.Split(new[] { '#' });
                return this.IsResolved(split, out resolvedUrl);
            }

            split = new[] { url };
            return this.IsResolved(split, out resolvedUrl);
        }

        private bool ShouldResolveWholeUrl(string url)
        {
            try
            {
                if (url.Contains("#"))
                {
                    if (url.Contains("?"))
                    {
                        return true;
                    }
                }

                if (url.Contains("<unreadable>"))
                {
                    if (url.Contains("?"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
