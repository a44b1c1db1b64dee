/*
 * Fixes a title bar web part by passing its whole WebPartXml string to
 * FixerRegistry.TryResolveReversedIgnoreExtension under the PictureLibrary kind and writing the
 * returned text back. The write happens even when resolution fails, in which case WebPartXml is
 * reported unresolved. An empty source value skips both the write and the report.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Talnelio.Common.Net3;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SharePointObjectResolver;
using Talnelio.Common.SPS2007.WebParts;
using Talnelio.Common.SPS2007.WebParts.SummaryLinks.TitleBar;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class TitleBarWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            var webPartXml = sourceWebPart.GetPropertyValue("WebPartXml");

            if (String.IsNullOrEmpty(webPartXml) == false)
            {
                string targetXml;
                bool result = FixerRegistry.TryResolveReversedIgnoreExtension(webPartXml, "PictureLibrary", out targetXml);
                SetWebPartProperty("WebPartXml", targetXml, targetWebPart);
                if (result == false)
                {
                    ReportNonResolvedProperty(context, targetWebPart, "WebPartXml");
                }
            }
        }

        #endregion
    }
}
