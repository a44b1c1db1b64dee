/*
 * Copies every property of a page viewer web part, then maps its URL property (resource 81570)
 * through TryResolveDecodedUrl, stores the result even when resolution fails, and reports the
 * property when it does.
 */
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{	
	public class PageViewerWebPartFixer: BaseWebPartFixer	
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			string srcurl = sourceWebPart.GetPropertyValue(global::StringResolver.GetString(81570));

			// An empty or missing URL keeps the value from the bulk copy.
			if (string.IsNullOrEmpty(srcurl)) return;

			string sureSrcUrl;
			bool fixedSrcUrl = global::WebPartUtilities.TryResolveDecodedUrl(srcurl, global::StringResolver.GetString(78881), out sureSrcUrl);
			BaseWebPartFixer.SetWebPartProperty(global::StringResolver.GetString(81570), sureSrcUrl, targetWebPart);
			if (!fixedSrcUrl)
			{
				BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, global::StringResolver.GetString(81570));
			}
		}
	}
}
