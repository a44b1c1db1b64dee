/*
 * Resolves a title bar web part's DocumentUrl as a decoded URL after the shared base copy and the
 * common fixes. The result is stored even when resolution fails and the failure is reported, while
 * an empty value ends the method early.
 */
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class TitleBarWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			var val = sourceWebPart.GetPropertyValue("DocumentUrl");
			if (string.IsNullOrEmpty(val))
				return;

			string newVal;
			var resolved = WebPartUtilities.TryResolveDecodedUrl(val, StringResolver.GetString(78881), out newVal);
			SetWebPartProperty("DocumentUrl", newVal, targetWebPart);
			if (!resolved)
				ReportNonResolvedProperty(context, targetWebPart, "DocumentUrl");
		}
	}
}
