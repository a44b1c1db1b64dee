/*
 * Carries a table of contents web part over to the target and requires an HTTP context. After the
 * shared base copy and the common fixes it resolves two URL properties in place: TocTitleUrl as a
 * decoded URL and ResultUrlSuffix as a raw link URL. Each result is written even on failure, and
 * the failure is reported. Each property is handled only when the source has the field and its
 * value is non-empty.
 */
using System;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class TableOfContentsWebPartFixer : BaseWebPartFixer
    {
        public override bool RequiresHttpContext
        {
            get { return true; }
        }
        public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart,
                                        WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("TocTitleUrl"))
            {
                var val = sourceWebPart.GetPropertyValue("TocTitleUrl");
                if (!string.IsNullOrEmpty(val))
                {
                    string newVal;
                    var resolved = WebPartUtilities.TryResolveDecodedUrl(val, StringResolver.GetString(78881), out newVal);
                    SetWebPartProperty("TocTitleUrl", newVal, targetWebPart);
                    if (!resolved)
                        ReportNonResolvedProperty(context, targetWebPart, "TocTitleUrl");
                }
            }
            if (sourceWebPart.Fields.Contains("ResultUrlSuffix"))
            {
                var val = sourceWebPart.GetPropertyValue("ResultUrlSuffix");
                if (!string.IsNullOrEmpty(val))
                {
                    string newVal;
                    var resolved = WebPartUtilities.TryResolveRawLinkUrl(val, StringResolver.GetString(78881), out newVal);
                    SetWebPartProperty("ResultUrlSuffix", newVal, targetWebPart);
                    if (!resolved)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, "ResultUrlSuffix");       
                    }
                }
            }

            if (sourceWebPart.Fields.Contains("Title"))
            {
                var title = sourceWebPart.GetPropertyValue("Title");
                // Only an empty or null source title is acted on. In that case the target Title is
                // cleared, overriding whatever the earlier copy and fixes set, while a non-empty
                // title is left as copied.
                if (string.IsNullOrEmpty(title))
                    SetWebPartProperty("Title", string.Empty, targetWebPart);
            }
        }
    }
}
