/*
 * Converts a date filter web part by copying every source property onto the target and then
 * applying the shared common-property fixes, with no per-property remapping.
 */
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class DateFilterWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(Talnelio.Common.SPS2003Handler.IContext context,
                                      Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart,
                                      WebPart targetWebPart)
        {
            // Copying runs first, so FixCommonProperties works on a target that already holds the
            // source values.
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
        }

        public DateFilterWebPartFixer()
        {
        }

        /// <summary>
        /// Returns true, declaring that this fixer needs an HTTP context (and, below, browser
        /// information).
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
