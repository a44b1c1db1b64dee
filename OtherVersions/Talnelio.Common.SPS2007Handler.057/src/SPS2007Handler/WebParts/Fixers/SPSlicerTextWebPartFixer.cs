/*
 * Migrates a slicer text web part by calling CopyAllProperties and then FixCommonProperties, in
 * that order, with no property of its own remapped.
 */
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SharePointObjectResolver;
using Talnelio.Common.SharePointObjectResolver.SPS2007;
using Talnelio.Common.SPS2007.WebParts;
using Talnelio.Common.SPS2007.WebParts.Text;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class SPSlicerTextWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
        }

        #endregion
    }
}
