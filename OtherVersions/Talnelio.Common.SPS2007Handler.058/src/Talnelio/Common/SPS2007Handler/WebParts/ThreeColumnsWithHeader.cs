/*
 * Puts a header row above the three columns by skipping the parent's StartCreateContent, which
 * would build the columns at once, and running the clearing, init and table steps itself before
 * the header and then the columns.
 */
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    //Class for Three Column WebParts LAyout
    public class ThreeColumnsWithHeader : ThreeColumnTextLayout
    {
        public ThreeColumnsWithHeader(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {
        }

        public override void StartCreateContent()
        {
            ClearExistingWebParts();
            InitContent();

            StartTable();
            CreateHeaderRow();
            CreateThreeColumns();
        }
    }
}
