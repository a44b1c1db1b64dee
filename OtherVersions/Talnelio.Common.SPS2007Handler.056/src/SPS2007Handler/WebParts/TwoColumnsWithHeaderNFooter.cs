/*
 * Adds a footer row after the header and two-column rows, calling the base override first so that
 * the footer comes last.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using Microsoft.SharePoint.WebPartPages;

    public class TwoColumnsWithHeaderNFooter : TwoColumnWithHeader
    {
        public TwoColumnsWithHeaderNFooter(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        { }

        public override void StartCreateContent()
        {
            base.StartCreateContent();

            this.CreateFooterRow();
        }
    }
}
