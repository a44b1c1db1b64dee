/*
 * Rewrites the HTML links held in a summary link web part's SummaryLinkAreas through
 * WebPartUtilities.RewriteHtmlLinks, and declares that it needs an HTTP context. When some links
 * can't be mapped, the leftover URLs are logged for the page and the property is reported as not
 * resolved. The rewritten value is stored either way.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class SummaryLinkWebPartFixer : BaseWebPartFixer
	{
	    public override bool RequiresHttpContext
	    {
	        get { return true; }
	    }

	    public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			var val = sourceWebPart.GetPropertyValue("SummaryLinkAreas");
			if (string.IsNullOrEmpty(val))
				return;

			string newVal;
			List<string> notMappedUrls;
			var valid = WebPartUtilities.RewriteHtmlLinks(val, StringResolver.GetString(78881), out newVal, out notMappedUrls);
			if (!valid)
			{
				// The context is cast directly to PageContext, so this branch expects a page
				// context.
				var page = ((PageContext) context).Page;
				ItemLogHelper.LogFileDetails(page, "SharePoint server-relative links detected in Summary Link WP", sourceWebPart.Title, ((PageContext)context).Web.Url, notMappedUrls);
			}

			SetWebPartProperty("SummaryLinkAreas", newVal, targetWebPart);
			if (!valid)
				ReportNonResolvedProperty(context, targetWebPart, "SummaryLinkAreas");
		}
	}
}
