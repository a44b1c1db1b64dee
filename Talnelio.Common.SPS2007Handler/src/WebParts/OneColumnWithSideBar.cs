/*
 * Builds one table row with a wide main cell and a narrow side cell. The main cell receives
 * existing page content plus LeftWebParts, and the side cell receives RightWebParts. Each cell is
 * built in its own builder, closed, and appended in left-then-right order between StartFirstRow
 * and FinishFirstRow, after the base content setup.
 */
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;


namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class OneColumnWithSideBar : TextLayoutBase
    {
        /// <summary>
        /// These widths are mutable fields that are read only when the cell tags are built, so a
        /// subclass constructor can change them; the two-column layout sets both to 50%.
        /// </summary>
        public string LeftColumnWidth = "95%";
        public string RightColumnWidth = "5%";
        public OneColumnWithSideBar(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {

        }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            CreateOneRowWithTwoColumns();
        }


        public void CreateOneRowWithTwoColumns()
        {
            StartFirstRow();
            var leftWebParts = new StringBuilder("");
            var rightWebParts = new StringBuilder("");

            leftWebParts.Append(@"<td valign=""top"" width=""" + LeftColumnWidth + @""" style=""height: 100px;"">");

            AddExistingContent(leftWebParts);
            leftWebParts = AddWebPart(leftWebParts, LeftWebParts);
            leftWebParts.Append(@"</div></td>");

            AppendContent(leftWebParts);

            // The side cell carries the RightColumn class and gets only the right-hand web parts,
            // never the existing content.
            rightWebParts.Append(@"<td valign=""top"" width=""" + RightColumnWidth + @""" class=""RightColumn"" style=""height: 100px;"">");
            rightWebParts = AddWebPart(rightWebParts, RightWebParts);
            rightWebParts.Append(@"</div></td>");
            AppendContent(rightWebParts);
            FinishFirstRow();
        }

    }
}
