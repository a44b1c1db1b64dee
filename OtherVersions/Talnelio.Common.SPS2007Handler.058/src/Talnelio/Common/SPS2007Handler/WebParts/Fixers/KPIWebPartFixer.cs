/*
 * Converts a source KPI web part into its target: it copies all properties, applies the shared
 * fixes, and then translates a non-empty ListId through WebPartHelper.
 */
using System;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint;
using System.Web.UI.WebControls.WebParts;
using System.Web;

using Talnelio.Common.SPS2003Handler;


namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class KPIWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (sourceWebPart.Fields.Contains("ListId"))
            {
                var listId = sourceWebPart.GetPropertyValue("ListId");
                if (!string.IsNullOrEmpty(listId))
                {
                    string guid;
                    bool translated = WebPartHelper.TryResolveRawAssetUrl(listId, "ListId", out guid);
                    // The target receives the resolver's output even when translation fails; the
                    // failure is then reported under ListId and does not stop the fix.
                    SetWebPartProperty("ListId", guid, targetWebPart);

                    if (!translated)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, "ListId");
                    }
                }
            }
        }




        /// <summary>
        /// Returns true unconditionally, which marks this fixer as needing an HTTP context.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get { return true; }
        }
    }
}
