/*
 * Default resolver that passes URLs to LinkResolverServiceClient together with its store type.
 * Derived resolvers reuse IsResolved to look up the part before '#' and then re-attach the
 * fragment.
 */
namespace Talnelio.Common.LinkResolver
{
    public class LinkResolverBase : ILinkResolver
    {
        /// <summary>
        /// Sent with every service call as the store type key. The setter lets the key change after
        /// construction.
        /// </summary>
        private string _ecmType;

        public LinkResolverBase(string ecmType)
        {
            this.EcmType = ecmType;
        }

        public string EcmType
        {
            get
            {
                return this._ecmType;
            }
            set
            {
                this._ecmType = value;
            }
        }

        protected bool IsResolved(string[] url, out string resolvedUrl)
        {
            bool itemUrl = LinkResolverServiceClient.TryGetMatchingTargetItemUrl(url[0], this.EcmType, out resolvedUrl);
            // The fragment is appended whatever the lookup returned, so a failed lookup still
            // carries it. For ["a/b.htm", "s"] resolved to "x/y", the result is "x/y#s". With one
            // part or three or more parts, the service value stands unchanged.
            if (url.Length == 2)
            {
                if (url[0] == resolvedUrl)
                {
                    resolvedUrl = url[0] + "#" + url[1];
                }
                else
                {
                    resolvedUrl = resolvedUrl + "#" + url[1];
                }
            }
            return itemUrl;
        }

        public virtual bool TryGetMatchingTargetItemUrl(string url, out string resolvedUrl)
        {
            return LinkResolverServiceClient.TryGetMatchingTargetItemUrl(url, this.EcmType, out resolvedUrl);
        }

        public virtual bool TryGetMatchingTargetItemUrl(string sourceHref, string sourceItemUrl, string itemParentUrl, out string resolvedUrl)
        {
            // Only the href is used; the item and parent URLs are ignored here.
            return this.IsResolved(sourceHref.Split(new[] { '#' }), out resolvedUrl);
        }

        public virtual bool TryGetMatchingTargetListUrl(string url, out string resolvedUrl)
        {
            return this.TryGetMatchingTargetItemUrl(url, out resolvedUrl);
        }
    }
}
