/*
 * Migrates the web part using only the shared base steps: all properties are copied and the common
 * fixes applied, with no type-specific rewriting.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class SPSlicerTextWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
        }
    }
}
