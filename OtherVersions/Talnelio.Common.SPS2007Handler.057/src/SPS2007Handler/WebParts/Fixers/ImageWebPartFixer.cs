/*
 * Copies the source properties, applies the common fixes, then remaps the ImageLink property
 * through FixerRegistry as a link.
 */
using Talnelio.Common;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.SPS2003Handler;
using System.Web.UI.WebControls.WebParts;
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers {
	public class ImageWebPartFixer : BaseWebPartFixer {
    public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
    {
      string imagelink;

      CopyAllProperties(sourceWebPart, targetWebPart);
      FixCommonProperties(context, sourceWebPart, targetWebPart);


      string loadingurl = sourceWebPart.GetPropertyValue("ImageLink");
      if (!string.IsNullOrEmpty(loadingurl))
      {
        // The mapped link is written even when resolution fails, and ImageLink is then also
        // reported as unresolved. An empty source link leaves the property as the earlier steps
        // set it.
        bool result1 = FixerRegistry.TryMapLink(loadingurl, StringTable.Get(93534), out imagelink);
        BaseWebPartFixer.SetWebPartProperty("ImageLink", imagelink, targetWebPart);

        if (!result1)
        {
          BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ImageLink");

        }
      }
    }
	}
}
