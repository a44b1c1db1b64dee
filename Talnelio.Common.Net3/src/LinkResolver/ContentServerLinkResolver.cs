/*
 * Resolves Content Server links after rewriting them into a lookup form. The rewrite is applied
 * only through the single-URL overload. That overload also serves list lookups, because the base
 * list method calls it virtually. The four-argument overload is not overridden, so it uses the
 * base '#' split without any rewrite.
 */
namespace Talnelio.Common.LinkResolver
{
    using System;
    using System.Linq;

    public class ContentServerLinkResolver : LinkResolverBase
    {
        public ContentServerLinkResolver()
            : base(LinkResolverSupportedInfoStoreType.ContentServer.ToString())
        {
        }

        private string CorrectContentServerHyperlink(string contentServerHyperlinkPath)
        {
            string hostPrefix = string.Empty;
            Uri uri;
            string[] docIdParts = contentServerHyperlinkPath.Split(new[] { "DOCID=\"" }, StringSplitOptions.None);
            // This count equals docIdParts.Length. A value of 2 means the text contains exactly
            // one DOCID=" marker.
            int partCount = (from p in docIdParts
                       select p).Count<string>();
            if (partCount == 2)
            {
                if (!contentServerHyperlinkPath.Contains(@"\\"))
                {
                    return contentServerHyperlinkPath;
                }

                hostPrefix = string.Empty;
                uri = new Uri(contentServerHyperlinkPath, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri)
                {
                    hostPrefix = uri.DnsSafeHost + "/";
                }
                // The path part is the text between the first "\\" and the next '="'. The document
                // id is the text after DOCID=", kept including its closing quote.
                string pathPart = contentServerHyperlinkPath.Split(new[] { @"\\" }, StringSplitOptions.None)[1].Split(new[] { "=\"" }, StringSplitOptions.None)[0];
                contentServerHyperlinkPath = hostPrefix + pathPart + "/" + docIdParts[1];
                return contentServerHyperlinkPath;
            }

            // A link with neither a single DOCID marker nor a '#' is returned unchanged.
            if (!contentServerHyperlinkPath.Contains("#"))
            {
                return contentServerHyperlinkPath;
            }

            var hashParts = contentServerHyperlinkPath.Split(new[] { "#" }, StringSplitOptions.None);
            string fragmentText = hashParts[1];
            // "__c=" must be tested first because it contains "_c=". For "p#abc__c=1" this gives
            // "abc", whereas the "_c=" split would leave "abc_". Only the text between the first
            // and second '#' is used, and it replaces the whole link.
            if (fragmentText.Contains("__c="))
            {
                contentServerHyperlinkPath = fragmentText.Split(new[] { "__c=" }, StringSplitOptions.None)[0];
                return contentServerHyperlinkPath;
            }
            if (fragmentText.Contains("_c="))
            {
                contentServerHyperlinkPath = fragmentText.Split(new[] { "_c=" }, StringSplitOptions.None)[0];
            }
            // A fragment containing neither marker leaves the original full link, '#' included.
            return contentServerHyperlinkPath;
        }

        public override bool TryGetMatchingTargetItemUrl(string url, out string resolvedUrl)
        {
            url = this.CorrectContentServerHyperlink(url);
            return base.TryGetMatchingTargetItemUrl(url, out resolvedUrl);
        }
    }
}
