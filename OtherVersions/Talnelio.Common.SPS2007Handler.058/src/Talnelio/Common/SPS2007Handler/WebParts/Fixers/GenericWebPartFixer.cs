/*
 * Copies every property from the source part onto the target and applies the shared common fixes,
 * with no type-specific rewriting.
 */
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class GenericWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
        }
    }
}
