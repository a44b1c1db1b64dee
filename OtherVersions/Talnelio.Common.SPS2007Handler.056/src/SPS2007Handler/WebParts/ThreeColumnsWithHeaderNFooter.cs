/*
 * Adds a footer row after the header and three-column rows; the footer call follows the base
 * override so that the footer comes last.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using Microsoft.SharePoint.WebPartPages;

    public class ThreeColumnsWithHeaderNFooter : ThreeColumnsWithHeader
    {
        public ThreeColumnsWithHeaderNFooter(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        { }

        public override void StartCreateContent()
        {
            base.StartCreateContent();

            this.CreateFooterRow();
        }
    }
}
