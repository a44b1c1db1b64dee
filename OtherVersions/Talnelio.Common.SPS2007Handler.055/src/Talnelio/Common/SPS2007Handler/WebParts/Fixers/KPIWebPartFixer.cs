/*
 * Copies every property from a source web part onto a target web part and applies the shared
 * fixes. It then passes a non-empty KPIMaximumCount value through link URL resolution and reports
 * the property when that resolution fails.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;
using Talnelio.SPSHandlers;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class KPIWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            // copy all properties
            CopyAllProperties(sourceWebPart, targetWebPart);

            // Runs after the bulk copy, so the shared fixes act on the copied values rather than
            // being overwritten by them.
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("KPIMaximumCount"))
            {
                string propValue = sourceWebPart.GetPropertyValue("KPIMaximumCount");

                if (!String.IsNullOrEmpty(propValue))
                {
                    string newValue;
                    bool resolved = WebPartUtilities.TryResolveRawLinkUrl(propValue, StringResolver.GetString(78881), out newValue);

                    // Written even when resolution fails, because an out parameter is always
                    // assigned; the failure is only reported afterwards.
                    SetWebPartProperty("KPIMaximumCount", newValue, targetWebPart);

                    if (!resolved)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, "KPIMaximumCount");
                    }
                }
            }
        }

        public override bool RequiresHttpContext
        {
            get { return true; }
        }
    }
}
