/*
 * Copies all properties, applies the common fixes, then resolves image URL property 71493 against
 * the target site and writes the result back, overriding the copied value.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ImageWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
            String targetImageUrl = sourceWebPart.GetPropertyValue(ResourceStrings.GetString(71493));
            if (!string.IsNullOrEmpty(targetImageUrl))
            {
                String val;
                bool result = WebPartHelper.TryResolveDecodedUrl(targetImageUrl, ResourceStrings.GetString(74711), out val);
                // The value is written even when resolution fails; the property is then reported
                // as unresolved through the context.
                SetWebPartProperty(ResourceStrings.GetString(71493), val, targetWebPart);
                if (!result)
                {
                    ReportNonResolvedProperty(context, targetWebPart, ResourceStrings.GetString(71493));
                }
            }
        }
    }
}
