/*
 * Moves a page viewer web part. It copies all properties and common settings, then remaps the
 * property keyed by entry 73517 through FixerFactory.ResolveLink. The result is written even when
 * the link did not resolve, and that failure is reported.
 */
using System.Text;

using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Implementing PageViewerWebPart Fixers.
    /// </summary>
    public class PageViewerWebPartFixer : BaseWebPartFixer
    {

        public override void FixWebPart(
                                IContext context,
                            TzSPWebPart sourceWebPart,
                            System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
            string pagePropertyValue = sourceWebPart.GetPropertyValue(StringTable.GetString(73517));
            // An absent or empty value keeps whatever CopyAllProperties already put on the target.
            if (!string.IsNullOrEmpty(pagePropertyValue))
            {
                string newPagePropertyValue;
                bool hasPageContentViewer = FixerFactory.ResolveLink(pagePropertyValue, StringTable.GetString(75182), out newPagePropertyValue);
                SetWebPartProperty(StringTable.GetString(73517), newPagePropertyValue, targetWebPart);
                if (!hasPageContentViewer)
                {
                    ReportNonResolvedProperty(context, targetWebPart, StringTable.GetString(73517));
                }
            }
        }

    }
}
