/*
 * Handles a web part that needs nothing beyond the shared base property copy followed by the
 * common fixes.
 */
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class SPSlicerTextWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);
		}
	}
}
