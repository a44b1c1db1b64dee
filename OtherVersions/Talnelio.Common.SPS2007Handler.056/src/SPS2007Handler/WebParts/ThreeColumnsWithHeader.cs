/*
 * Produces a header row followed by the three-column row. StartCreateContent does its own setup
 * instead of calling the inherited override, because that override would emit the column row
 * before the header.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using Microsoft.SharePoint.WebPartPages;

    public class ThreeColumnsWithHeader : ThreeColumnTextLayout
    {
        public ThreeColumnsWithHeader(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        { }

        public override void StartCreateContent()
        {
            this.ClearExistingWebParts();

            this.InitContent();
            this.StartTable();
            this.CreateHeaderRow();
            this.CreateThreeColumns();
        }
    }
}
