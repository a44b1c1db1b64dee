/*
 * Handles web parts with no special treatment: it copies the source properties to the target and
 * then applies the common fixes, in that order.
 */
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers {
	public class GenericWebPartFixer : BaseWebPartFixer {

    public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
    {
      CopyAllProperties(sourceWebPart, targetWebPart);
      FixCommonProperties(context, sourceWebPart, targetWebPart);
    }
	}
}
