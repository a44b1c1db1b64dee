/*
 * Rebuilds a content editor web part on the target by copying all source properties and then
 * re-resolving its links. Links inside the HTML content are rewritten, and the content link is
 * resolved from the ContentLink field or, only when that field is missing, from an alternative
 * field. On a farm whose build major version is 14, the root-web part is trimmed from the resolved
 * link. Unresolved values are still written and reported, and the web URLs that were tried are
 * logged for the page.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPS2001Handler;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ContentEditorWebPartFixer : BaseWebPartFixer
    {
        #region BaseWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);

            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("Content"))
            {
                string propValue = sourceWebPart.GetPropertyValue("Content");

                if (!string.IsNullOrEmpty(propValue))
                {
                    string targetValue; 
                    // Every link in the HTML is resolved, and the flag is false if any of them
                    // could not be.
                    bool bResolved = FixerFactory.ResolveHtmlLinks(propValue, StringTable.GetString(75182), out targetValue);

                    BaseWebPartFixer.SetWebPartProperty("Content", targetValue, targetWebPart);

                    if (!bResolved)
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "Content");
                } 
            }

            // Once this field is present, the method returns from this block, so the alternative
            // field below is never read, even when ContentLink is empty.
            if (sourceWebPart.Fields.Contains("ContentLink"))
            {
                string propValue = sourceWebPart.GetPropertyValue("ContentLink");
                if (string.IsNullOrEmpty(propValue))
                    return;
                string url;
                List<string> webUrlsToTest;
                // webUrlsToTest holds the webs that were tried; it is only used in the log entry
                // written when resolution fails.
                bool bResolved = FixerFactory.ResolveLinkWithWebs(propValue, StringTable.GetString(75182), out url, out webUrlsToTest);

                if (!bResolved)
                    LogHelper2.LogFileEntries(((PageContext)context).Page, "offline.no.name.relink", sourceWebPart.Title, ((PageContext)context).Web.Url, webUrlsToTest);

                var version = SPFarm.Local.BuildVersion;
                // On a farm with build major version 14 the root-web part is trimmed from the URL.
                // The alternative field path below does the same.
                if (version != null && version.Major == 14)
                    url = FixerFactory.TrimRootWebFor2010(url);

                BaseWebPartFixer.SetWebPartProperty("ContentLink", url, targetWebPart);

                if (!bResolved)
                    BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ContentLink");
                return;
            }

            // Reached only when the source has no ContentLink field; the result is still written
            // to ContentLink.
            if (!sourceWebPart.Fields.Contains(StringTable.GetString(73487)))
                return;

            string linkValue = sourceWebPart.GetPropertyValue(StringTable.GetString(73487));
            if (string.IsNullOrEmpty(linkValue))
                return;
            string linkUrl;
            List<string> linkWebUrls;
            bool bLinkResolved = FixerFactory.ResolveLinkWithWebs(linkValue, StringTable.GetString(75182), out linkUrl, out linkWebUrls);

            if (!bLinkResolved)
                LogHelper2.LogFileEntries(((PageContext)context).Page, "offline.no.name.relink", sourceWebPart.Title, ((PageContext)context).Web.Url, linkWebUrls);

            // BuildVersion is null-checked before its major version is compared with 14, as in the
            // ContentLink path.
            var farmVersion = SPFarm.Local.BuildVersion;
            if (farmVersion != null && farmVersion.Major == 14)
                linkUrl = FixerFactory.TrimRootWebFor2010(linkUrl);

            BaseWebPartFixer.SetWebPartProperty("ContentLink", linkUrl, targetWebPart);

            if (!bLinkResolved)
                BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ContentLink");
        }

        #endregion
    }
}
