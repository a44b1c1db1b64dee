/*
 * Reuses the sidebar layout's two-cell row but sets both cell widths to 49% in the constructor,
 * before any content is built.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using Microsoft.SharePoint.WebPartPages;

    public class TwoColumnTextLayout : OneColumnWithSideBar
    {
        public TwoColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {
            this.LeftColumnWidth = this.RightColumnWidth = "49%";
        }
    }
}
