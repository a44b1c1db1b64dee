/*
 * Fixes a date filter web part by copying the source properties and applying the common fixes, and
 * declares that it needs an HTTP context and browser information.
 */
using Talnelio.Common;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers {
	public class DateFilterWebPartFixer : BaseWebPartFixer {
    public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
    {
      CopyAllProperties(sourceWebPart, targetWebPart);
      FixCommonProperties(context, sourceWebPart, targetWebPart);
    }

    /// <summary>
    /// Both flags return true unconditionally for this fixer.
    /// </summary>
    public override bool RequiresHttpContext
    {
      get
      {
        return true;
      }
    }

    public override bool RequiresBrowserInformation
    {
      get
      {
        return true;
      }
    }
	}
}
