/*
 * Converts a source Page Viewer web part into its target: it copies all properties, applies the
 * shared fixes, and then translates a non-empty WikiPageId through WebPartHelper's decoded-URL
 * resolver.
 */
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class PageViewerWebPartFixer : BaseWebPartFixer
    {

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);

            FixCommonProperties(context, sourceWebPart, targetWebPart);

            var item = sourceWebPart.GetPropertyValue("WikiPageId");
            if (!string.IsNullOrEmpty(item))
            {
                string newItemGuid;
                bool translated = WebPartHelper.TryResolveDecodedUrl(item, "ListId", out newItemGuid);

                // The resolver's output is written even when translation fails, and the unresolved
                // property is reported afterwards.
                SetWebPartProperty("WikiPageId", newItemGuid, targetWebPart);

                if (!translated)
                {
                    ReportNonResolvedProperty(context, targetWebPart, "WikiPageId");
                }
            }
        }
    }
}
