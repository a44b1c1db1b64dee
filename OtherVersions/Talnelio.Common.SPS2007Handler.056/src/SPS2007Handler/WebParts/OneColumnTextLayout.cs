/*
 * Lays out a page as one table row with a single top-aligned cell that holds the page's existing
 * content followed by the header web parts. StartCreateContent runs the base setup first and then
 * builds this row, so the row comes after whatever that setup writes.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using System.Text;

    using Microsoft.SharePoint.WebPartPages;

    public class OneColumnTextLayout : TextLayoutBase
    {
        public readonly string LeftColumnWidth = "79%";

        public readonly string RightColumnWidth = "20%";

        public OneColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {
        }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            this.CreateOneColumn();
        }

        public void CreateOneColumn()
        {
            StringBuilder firstRowContent = new StringBuilder(string.Empty);

            this.StartFirstRow();

            // Left column
            firstRowContent.Append("<td width='79%' valign='top'>");
            // Existing content goes in before the web parts, so it appears above them in the cell.
            this.AddExistingContent(firstRowContent);
            firstRowContent = this.AddWebPart(firstRowContent, this.HeaderWebParts);
            firstRowContent.Append("</td>");
            this.AppendContent(firstRowContent);

            // End Left column
            this.FinishFirstRow();
        }
    }
}
