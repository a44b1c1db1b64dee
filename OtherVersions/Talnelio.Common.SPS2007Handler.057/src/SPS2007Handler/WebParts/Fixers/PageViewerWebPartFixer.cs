/*
 * Copies every property to the target and applies the shared fixes. It then resolves one URL
 * property through FixerRegistry.ResolveUrl and writes the result back, reporting it if
 * unresolved; an empty value skips resolution.
 */
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class PageViewerWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			string param = sourceWebPart.GetPropertyValue((global::StringTable.Get(87775)));
			if (string.IsNullOrEmpty(param)) return;

			string resolved;
			var res = global::FixerRegistry.ResolveUrl(param, (global::StringTable.Get(93534)), out resolved);
			SetWebPartProperty((global::StringTable.Get(87775)), resolved, targetWebPart);
			if (!res)
			{
				ReportNonResolvedProperty(context, targetWebPart, (global::StringTable.Get(87775)));
			}
		}
	}
}
