/*
 * Emits a header row and then one row of two top-aligned cells, each 49% wide. The left cell holds
 * the existing content followed by the left web parts, and the right cell holds the right web
 * parts. StartCreateContent runs the base setup, then the header, then the row, and that call
 * order sets their order in the output.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using System.Text;

    using Microsoft.SharePoint.WebPartPages;

    public class TwoColumnWithHeader : TextLayoutBase
    {
        public TwoColumnWithHeader(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        { }

        public override void StartCreateContent()
        {
            base.StartCreateContent();

            this.CreateHeaderRow();
            this.CreateRowWithTwoColumns();
        }

        public void CreateRowWithTwoColumns()
        {
            StringBuilder secondColContent = new StringBuilder(string.Empty);
            StringBuilder firstRowFirstColContent = new StringBuilder(string.Empty);

            this.StartFirstRow();

            // Left column
            firstRowFirstColContent.Append("<td width='49%'valign='top'>");
            // Existing content goes only into the left cell, ahead of its web parts.
            this.AddExistingContent(firstRowFirstColContent);
            // The builder that AddWebPart returns replaces the local one, so the closing tag is
            // appended to whatever it returns.
            firstRowFirstColContent = this.AddWebPart(firstRowFirstColContent, this.LeftWebParts);
            firstRowFirstColContent.Append("</td>");
            this.AppendContent(firstRowFirstColContent);

            // Right column
            secondColContent.Append("<td width='49%'valign='top'>");
            secondColContent = this.AddWebPart(secondColContent, this.RightWebParts);
            secondColContent.Append("</td>");
            this.AppendContent(secondColContent);

            this.FinishFirstRow();
        }
    }
}
