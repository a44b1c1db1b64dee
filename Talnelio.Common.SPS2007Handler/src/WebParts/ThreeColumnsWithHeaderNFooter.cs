/*
 * Adds a footer row to the header-and-three-columns layout; base.StartCreateContent runs first, so
 * the footer is appended after the header and column rows.
 */
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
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
