/*
 * Builds one table row of two top-aligned cells. The left cell holds the page's existing content
 * followed by the left web parts, and the right cell holds the right web parts. The cell widths
 * are read from the two public fields when the row is built, so a subclass can change them in its
 * constructor before StartCreateContent runs.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using Microsoft.SharePoint.WebPartPages;

    using System.Text;

    public class OneColumnWithSideBar : TextLayoutBase
    {
        /// <summary>
        /// With the right width, the defaults add up to 99% of the row; a subclass may overwrite
        /// both.
        /// </summary>
        public string LeftColumnWidth = "79%";

        public string RightColumnWidth = "20%";

        public OneColumnWithSideBar(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        { }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            this.CreateOneRowWithTwoColumns();
        }

        public void CreateOneRowWithTwoColumns()
        {
            StringBuilder secondColContent = new StringBuilder(string.Empty);
            StringBuilder firstRowFirstColContent = new StringBuilder(string.Empty);

            this.StartFirstRow();

            // Left column
            firstRowFirstColContent.Append("<td width='" + this.LeftColumnWidth + "'valign='top'>");
            this.AddExistingContent(firstRowFirstColContent);
            firstRowFirstColContent = this.AddWebPart(firstRowFirstColContent, this.LeftWebParts);
            firstRowFirstColContent.Append("</td>");
            // The left cell is appended before the right one is started, so the cells come out
            // left to right.
            this.AppendContent(firstRowFirstColContent);

            // Right column
            secondColContent.Append("<td width='" + this.RightColumnWidth + "'valign='top'>");
            secondColContent = this.AddWebPart(secondColContent, this.RightWebParts);
            secondColContent.Append("</td>");
            this.AppendContent(secondColContent);

            this.FinishFirstRow();
        }
    }
}
