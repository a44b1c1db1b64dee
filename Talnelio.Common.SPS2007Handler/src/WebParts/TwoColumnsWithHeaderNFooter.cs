/*
 * Adds a footer row to the header-and-two-columns layout; base.StartCreateContent runs first, so
 * the footer lands after the column row.
 */
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class TwoColumnsWithHeaderNFooter : TwoColumnWithHeader
    {
        public TwoColumnsWithHeaderNFooter(SPLimitedWebPartManager limitedWebPartManager)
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
