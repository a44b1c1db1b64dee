/*
 * Carries an image web part's settings from a source part to a target part, then rewrites its
 * ImageLink URL through the shared link resolver and reports the property when the link cannot be
 * resolved.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Use this to fix the following webpart: ImageWebPart
    /// </summary>
    public class ImageWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);

            FixCommonProperties(context, sourceWebPart, targetWebPart);
            // When ImageLink is null or empty, nothing below runs, and the target keeps whatever
            // the copy and common fixes left.
            string value = sourceWebPart.GetPropertyValue("ImageLink");
            if (!String.IsNullOrEmpty(value))
            {
                string outVal;
                bool resolved = WebPartUtils.TryResolveUrlLink(value, LinkResolveCaller, out outVal);
                SetWebPartProperty("ImageLink", outVal, targetWebPart);
                if (!resolved)
                    ReportNonResolvedProperty(context, targetWebPart, "ImageLink");
            }
        }
    }
}
