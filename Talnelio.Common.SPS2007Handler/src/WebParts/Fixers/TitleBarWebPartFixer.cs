/*
 * Carries a title bar web part's settings to a target part, then resolves its BackgroundImage URL
 * through the shared link resolver. It follows the same order as the other fixers: copy
 * properties, apply common fixes, resolve, then report.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Use this to fix the following webpart: TitleBarWebPart
    /// </summary>
    public class TitleBarWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);

            FixCommonProperties(context, sourceWebPart, targetWebPart);
            string value = sourceWebPart.GetPropertyValue("BackgroundImage");
            if (!String.IsNullOrEmpty(value))
            {
                string outVal;
                bool resolved = WebPartUtils.TryResolveUrlLink(value, LinkResolveCaller, out outVal);
                // The resolver's output is written even when resolution fails, and the unresolved
                // property is then reported for the target part.
                SetWebPartProperty("BackgroundImage", outVal, targetWebPart);
                if (!resolved)
                    ReportNonResolvedProperty(context, targetWebPart, "BackgroundImage");
            }
        }
    }
}
