/*
 * Builds one table row of three top-aligned cells, each 33% wide, for the left, center and right
 * web parts; the left cell also carries the page's existing content. All three cells are built in
 * their own builders first and only then appended, in left, middle, right order, between
 * StartFirstRow and FinishFirstRow. Subclasses call CreateThreeColumns directly to place this row
 * after a header.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using System.Text;

    using Microsoft.SharePoint.WebPartPages;

    public class ThreeColumnTextLayout : TextLayoutBase
    {
        public ThreeColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        { }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            this.CreateThreeColumns();
        }

        public void CreateThreeColumns()
        {
            StringBuilder firstRowFirstColContent = new StringBuilder(string.Empty);
            StringBuilder secondColContent = new StringBuilder(string.Empty);
            StringBuilder thirdColContent = new StringBuilder(string.Empty);

            this.StartFirstRow();

            // Left column
            firstRowFirstColContent.Append("<td width='33%' valign='top'>");
            // Only the left cell receives existing content, and it comes before the left web
            // parts.
            this.AddExistingContent(firstRowFirstColContent);
            firstRowFirstColContent = this.AddWebPart(firstRowFirstColContent, this.LeftWebParts);
            firstRowFirstColContent.Append("</td>");

            // Middle column
            secondColContent.Append("<td width='33%' valign='top'>");
            secondColContent = this.AddWebPart(secondColContent, this.CenterWebParts);
            secondColContent.Append("</td>");

            // Right column
            thirdColContent.Append("<td width='33%' valign='top'>");
            thirdColContent = this.AddWebPart(thirdColContent, this.RightWebParts);
            thirdColContent.Append("</td>");

            // Appending only after all three cells are built fixes their output order; three cells
            // of 33% leave 1% of the row unassigned.
            this.AppendContent(firstRowFirstColContent);
            this.AppendContent(secondColContent);
            this.AppendContent(thirdColContent);

            this.FinishFirstRow();
        }
    }
}
