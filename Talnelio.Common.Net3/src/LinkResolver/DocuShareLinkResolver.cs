namespace Talnelio.Common.LinkResolver
{
    public class DocuShareLinkResolver : LinkResolverBase
    {
        public DocuShareLinkResolver()
            : base(LinkResolverSupportedInfoStoreType.DocuShare.ToString())
        {
        }

        private string FetchDocuShareHyperLinkPath(string sourceHref)
        {
            if (!sourceHref.Contains("translator"))
            {
                return sourceHref;
            }
            if (sourceHref.Contains(@"\"))
            {
                sourceHref = sourceHref.Replace(@"\", "/");
            }
            if (!sourceHref.Contains("https://"))
            {
                sourceHref = sourceHref.Replace("http://", "https://");
                return sourceHref;
            }
            sourceHref = sourceHref.Replace("<unreadable>", "");
            return sourceHref;
        }

        public override bool TryGetMatchingTargetItemUrl(string url, out string resolvedUrl)
        {
            url = this.FetchDocuShareHyperLinkPath(url);
            return base.TryGetMatchingTargetItemUrl(url, out resolvedUrl);
        }

        public override bool TryGetMatchingTargetListUrl(string url, out string resolvedUrl)
        {
            return this.TryGetMatchingTargetItemUrl(url, out resolvedUrl);
        }

        /// <summary>
        /// The source item and parent URLs are ignored. Because no '#' split is done here, any
        /// fragment stays part of the lookup key.
        /// </summary>
        public override bool TryGetMatchingTargetItemUrl(string sourceHref, string sourceItemUrl, string itemParentUrl, out string resolvedUrl)
        {
            return this.TryGetMatchingTargetItemUrl(sourceHref, out resolvedUrl);
        }
    }
}
