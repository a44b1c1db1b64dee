/*
 * Copies every property from the source web part to the target and applies the shared fixes. It
 * then resolves one list-reference property through FixerRegistry, writes the result back, and
 * reports the property if resolution fails.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class KPIWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			string value = null;
			// An absent or empty field leaves value null or empty, so the method returns right
			// after the common fixes.
			if (sourceWebPart.Fields.Contains((global::StringTable.Get(88114))))
			{
				value = sourceWebPart.GetPropertyValue((global::StringTable.Get(88114)));
			}
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			string resolvedEntityUrl;
			var resolved = global::FixerRegistry.ResolveListReference(value, (global::StringTable.Get(93534)), out resolvedEntityUrl);
			// The output is written even when resolution fails; the property is then reported as
			// unresolved.
			SetWebPartProperty((global::StringTable.Get(88114)), resolvedEntityUrl, targetWebPart);
			if (!resolved)
			{
				ReportNonResolvedProperty(context, targetWebPart, (global::StringTable.Get(88114)));
			}
		}

		public override bool RequiresHttpContext
		{
			get
			{
				return true;
			}
		}
	}
}
