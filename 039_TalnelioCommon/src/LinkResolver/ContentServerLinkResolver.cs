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

        /// <summary>
        /// Cleans Content Server hrefs before lookup. Only some shapes are rewritten; any other
        /// input comes back unchanged.
        /// </summary>
        private string CorrectContentServerHyperlink(string contentServerHyperlinkPath)
        {
            string str = string.Empty;
            Uri uri;
            string[] strArray = contentServerHyperlinkPath.Split(new[] { "DOCID=\"" }, StringSplitOptions.None);
            int num = (from p in strArray
                       select p).Count<string>();
            // A count of two means "DOCID=\"" occurs exactly once.
            if (num == 2)
            {
                if (!contentServerHyperlinkPath.Contains(@"\\"))
                {
                    return contentServerHyperlinkPath;
                }

                str = string.Empty;
                // Only absolute URIs contribute a host prefix. For relative paths the prefix stays
                // empty.
                uri = new Uri(contentServerHyperlinkPath, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri)
                {
                    str = uri.DnsSafeHost + "/";
                }
                // Takes the text between the first "\\" and the next "=\"", and then appends the
                // text after DOCID="".
                string str2 = contentServerHyperlinkPath.Split(new[] { @"\\" }, StringSplitOptions.None)[1].Split(new[] { "=\"" }, StringSplitOptions.None)[0];
                contentServerHyperlinkPath = str + str2 + "/" + strArray[1];
                return contentServerHyperlinkPath;
            }

            if (!contentServerHyperlinkPath.Contains("#"))
            {
                return contentServerHyperlinkPath;
            }

            var strArray2 = contentServerHyperlinkPath.Split(new[] { "#" }, StringSplitOptions.None);
            string str4 = strArray2[1];
            // "__c=" is tested before "_c=" because it contains "_c=". In both cases only the
            // fragment text before the marker is kept.
            if (str4.Contains("__c="))
            {
                contentServerHyperlinkPath = str4.Split(new[] { "__c=" }, StringSplitOptions.None)[0];
                return contentServerHyperlinkPath;
            }
            // If the fragment has neither marker, the whole original href is returned, not just
            // the fragment.
            if (str4.Contains("_c="))
            {
                contentServerHyperlinkPath = str4.Split(new[] { "_c=" }, StringSplitOptions.None)[0];
            }
            return contentServerHyperlinkPath;
        }

        public override bool TryGetMatchingTargetItemUrl(string url, out string resolvedUrl)
        {
            url = this.CorrectContentServerHyperlink(url);
            return base.TryGetMatchingTargetItemUrl(url, out resolvedUrl);
        }
    }
}
