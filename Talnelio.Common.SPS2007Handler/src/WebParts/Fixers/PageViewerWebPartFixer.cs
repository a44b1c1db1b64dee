/*
 * Migrates a page viewer web part: all source properties are copied and the common fixes applied,
 * then ViewerUrl is rewritten through the site URL resolver.
 */
using System;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class PageViewerWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);
			string sourceLink = sourceWebPart.GetPropertyValue("ViewerUrl");
			if (!String.IsNullOrEmpty(sourceLink))
			{
				string targetLink;
				bool isResolved = WebPartUtils.TryResolveUrlLink(sourceLink, "SiteId", out targetLink);
				// The resolver output is set whether or not resolution succeeded, and a failure is
				// also reported.
				SetWebPartProperty("ViewerUrl", targetLink, targetWebPart);
				if (!isResolved)
				{
					ReportNonResolvedProperty(context, targetWebPart, "ViewerUrl");
				}
			}
		}

	}
}
