/*
 * Reuses the sidebar layout's two-cell row but splits it evenly. The constructor overwrites the
 * inherited widths before any content is built, so both cells render at 50%.
 */
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class TwoColumnTextLayout : OneColumnWithSideBar
    {
        public TwoColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {
            LeftColumnWidth = "50%";
            RightColumnWidth = "50%";
        }
    }
}
