/*
 * Maps source URLs to matching target item or list URLs through bool-returning Try methods with
 * out results; EcmType is settable on the resolver.
 */
namespace Talnelio.Common.LinkResolver
{
    public interface ILinkResolver
    {
        string EcmType { get; set; }
        bool TryGetMatchingTargetItemUrl(string url, out string resolvedUrl);
        bool TryGetMatchingTargetItemUrl(string sourceHref, string sourceItemUrl, string itemParentUrl, out string resolvedUrl);
        bool TryGetMatchingTargetListUrl(string url, out string resolvedUrl);
    }
}
