namespace Talnelio.Common.LinkResolver
{
    using System;

    public class SharePointLinkResolver : LinkResolverBase
    {
        public SharePointLinkResolver(string ecmType) : base(ecmType)
        {
        }

        public override bool TryGetMatchingTargetItemUrl(string sourceHref, string sourceItemUrl, string itemParentUrl, out string resolvedUrl)
        {
            string[] split = sourceHref.Split(new[] { '#' });
            if (sourceHref.StartsWith("/"))
            {
                if (!String.IsNullOrEmpty(sourceItemUrl))
                {
                    try
                    {
                        // The segment keeps its leading '/'. When sourceItemUrl has no '/',
                        // Substring(-1) throws. The catch below then logs the exception and leaves
                        // split unchanged.
                        String lastSegment = sourceItemUrl.Substring(sourceItemUrl.LastIndexOf('/'));
                        if (sourceHref.Contains(lastSegment))
                        {
                            // The remainder is taken from the first occurrence of the segment in
                            // the href.
                            String relativePath = sourceHref.Substring(sourceHref.IndexOf(lastSegment) + lastSegment.Length);
                            split[0] = sourceItemUrl.TrimEnd(new[] { '/' }) + "/" + relativePath.TrimStart(new[] { '/' });
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Low, "<Content Server>", "SourceLink is not a proping directory", ex);
                    }
                }
            }

            return base.IsResolved(split, out resolvedUrl);
        }
    }
}
