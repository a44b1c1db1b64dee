/*
 * Carries a summary link web part's settings to a target part, then rewrites the links inside its
 * CaptionURL HTML and reports any that cannot be resolved. It declares through RequiresHttpContext
 * that it needs an HTTP context.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Use this to fix the following webpart: SummaryLinkWebPart
    /// </summary>
    public class SummaryLinkWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);

            FixCommonProperties(context, sourceWebPart, targetWebPart);
            string value = sourceWebPart.GetPropertyValue("CaptionURL");
            if (!String.IsNullOrEmpty(value))
            {
                List<string> links;
                string url;
                // The list of links goes to the report writer only on failure, along with the
                // page, source title and web URL taken from the PageContext cast.
                bool resolved = WebPartUtils.RewriteHtmlLinks(value, LinkResolveCaller, out url, out links);
                if (!resolved)
                    ReportWriter.ReportResolvedPropertyIfNecessary(((PageContext)context).Page, "SummaryLinkWebPart", sourceWebPart.Title, ((PageContext)context).Web.Url, links);
                // The rewritten value is stored even when resolution fails, and the failure is
                // then also reported for the property.
                SetWebPartProperty("CaptionURL", url, targetWebPart);
                if (!resolved)
                    ReportNonResolvedProperty(context, targetWebPart, "CaptionURL");
            }
        }

        #region BaseWebPartFixer Implementation

        public override bool RequiresHttpContext
        {
            get { return true; }
        }

        #endregion
    }
}
