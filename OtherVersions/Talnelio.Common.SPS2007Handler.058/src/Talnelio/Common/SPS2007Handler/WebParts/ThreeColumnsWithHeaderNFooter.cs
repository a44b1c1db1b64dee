/*
 * Adds a footer by running the whole header-and-three-column sequence first, so the footer row
 * always comes after the column row.
 */
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    //Class for Three Column WebParts LAyout
    public class ThreeColumnsWithHeaderNFooter : ThreeColumnsWithHeader
    {
        public ThreeColumnsWithHeaderNFooter(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {
        }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            CreateFooterRow();
        }
    }
}
