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
                        // If sourceItemUrl has no '/', Substring(-1) throws. The error is logged
                        // and the href is looked up unchanged.
                        String str = sourceItemUrl.Substring(sourceItemUrl.LastIndexOf('/'));
                        if (sourceHref.Contains(str))
                        {
                            String str2 = sourceHref.Substring(sourceHref.IndexOf(str) + str.Length);
                            split[0] = sourceItemUrl.TrimEnd(new[] { '/' }) + "/" + str2.TrimStart(new[] { '/' });
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Low, "<Content Server>", "SourceLink is not a proping directory", ex);
                    }
                }
            }

            // Only the first '#' part is rebased. With exactly two parts, the fragment is
            // re-appended by the base.
            return base.IsResolved(split, out resolvedUrl);
        }
    }
}
