/*
 * Reuses the side-bar layout's two cells and changes only the widths, setting both to 50% in the
 * constructor after the parent's 100% and 0% defaults.
 */
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    //Class for two Column WebParts LAyout
    public class TwoColumnTextLayout : OneColumnWithSideBar
    {
        public TwoColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager) : base(limitedWebPartManager)
        {
            LeftColumnWidth = "50%";
            RightColumnWidth = "50%";
        }
    }
}
