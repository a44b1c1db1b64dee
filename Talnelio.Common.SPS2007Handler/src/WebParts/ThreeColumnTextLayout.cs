/*
 * Builds one table row of three equal cells, each written into its own builder. Existing page
 * content goes only into the left cell. Each builder is then filled from LeftWebParts,
 * CenterWebParts or RightWebParts, closed, and appended in left, center, right order between
 * StartFirstRow and FinishFirstRow. Subclasses call CreateThreeColumns after adding rows of their
 * own.
 */
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class ThreeColumnTextLayout : TextLayoutBase
    {
        public ThreeColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {

        }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            CreateThreeColumns();
        }


        public void CreateThreeColumns()
        {
            StartFirstRow();
            var leftWebParts = new StringBuilder("");
            var centerWebParts = new StringBuilder("");
            var rightWebParts = new StringBuilder("");

            leftWebParts.Append(@"<td valign=""top"" width=""33.33%"" style=""height: 100px;"">");
            // The center and right cells share the RightColumn class; the left cell has no class.
            centerWebParts.Append(@"<td class=""RightColumn"" valign=""top"" width=""33.33%"" style=""height: 100px;"">");
            rightWebParts.Append(@"<td class=""RightColumn"" valign=""top"" width=""33.33%"" style=""height: 100px;"">");
            
            // Existing content is placed before the left cell's web parts, so it appears first in
            // that cell.
            AddExistingContent(leftWebParts);
            leftWebParts = AddWebPart(leftWebParts, LeftWebParts);
            centerWebParts = AddWebPart(centerWebParts, CenterWebParts);
            rightWebParts = AddWebPart(rightWebParts, RightWebParts);

            leftWebParts.Append(@"</div></td>");
            centerWebParts.Append(@"</div></td>");
            rightWebParts.Append(@"</div></td>");

            // The append order sets the cell order in the row.
            AppendContent(leftWebParts);
            AppendContent(centerWebParts);
            AppendContent(rightWebParts);
            FinishFirstRow();
        }

        
    }
}
