/*
 * Adds a footer row after the header and two-cell rows by running the parent's full
 * StartCreateContent before CreateFooterRow.
 */
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    //Class for two Column WebParts LAyout
    public class TwoColumnsWithHeaderNFooter : TwoColumnWithHeader
    {
        public TwoColumnsWithHeaderNFooter(SPLimitedWebPartManager limitedWebPartManager) : base(limitedWebPartManager)
        {
        }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            CreateFooterRow();
        }
    }
}
