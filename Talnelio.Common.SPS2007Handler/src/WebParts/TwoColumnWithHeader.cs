/*
 * Builds a header row followed by one row of two 45% cells, after the base content setup. The left
 * cell receives existing page content and LeftWebParts; the right cell receives RightWebParts.
 * Each cell is built in its own builder, closed, and appended in left-then-right order between
 * StartFirstRow and FinishFirstRow.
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
    public class TwoColumnWithHeader : TextLayoutBase
    {
        public TwoColumnWithHeader(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {

        }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            // The header must come before the column row, because rows are emitted in call order.
            CreateHeaderRow();
            CreateRowWithTwoColumns();
        }

        public void CreateRowWithTwoColumns()
        {
            StartFirstRow();
            var leftWebParts = new StringBuilder("");
            var rightWebParts = new StringBuilder("");

            leftWebParts.Append(@"<td valign=""top"" width=""45%"" style=""height: 100px;"">");

            AddExistingContent(leftWebParts);
            leftWebParts = AddWebPart(leftWebParts, LeftWebParts);
            leftWebParts.Append(@"</div></td>");

            AppendContent(leftWebParts);

            // Only the right cell carries the RightColumn class, and it gets no existing content.
            rightWebParts.Append(@"<td class=""RightColumn"" valign=""top"" width=""45%"" style=""height: 100px;"">");
            rightWebParts = AddWebPart(rightWebParts, RightWebParts);
            rightWebParts.Append(@"</div></td>");
            AppendContent(rightWebParts);
            FinishFirstRow();
        }
    }
}
