/*
 * Copies every source property onto the target web part and then applies the common fixes; unlike
 * the other fixers, no link property is resolved here.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common;
using Microsoft.SharePoint.Publishing;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;


namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class SPSlicerTextWebPartFixer : BaseWebPartFixer
	{
		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart);
			FixCommonProperties(context, sourceWebPart, targetWebPart);
		}
	}
}
