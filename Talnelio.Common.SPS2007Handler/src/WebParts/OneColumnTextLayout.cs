/*
 * Lays out a page as one table row holding a single cell. After the base setup, the cell's opening
 * tag is built and any existing page content is added to it. The HeaderWebParts collection fills
 * the rest of the cell, and the closed cell is appended between StartFirstRow and FinishFirstRow.
 */
using System.Text;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class OneColumnTextLayout : TextLayoutBase
    {
        public readonly string LeftColumnWidth = "95%";
        public readonly string RightColumnWidth = "5%";

        public OneColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager)
            : base(limitedWebPartManager)
        {

        }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            CreateOneColumn();
        }


        public void CreateOneColumn()
        {
            StartFirstRow();
            var leftWebParts = new StringBuilder("");
            leftWebParts.Append(@"<td valign=""top"" width=""100%"" style=""height: 100px;"">");

            AddExistingContent(leftWebParts);
            // The builder that AddWebPart returns is the one that is later closed and appended, so
            // the assignment must be kept.
            leftWebParts = AddWebPart(leftWebParts, HeaderWebParts);
            leftWebParts.Append(@"</div></td>");

            AppendContent(leftWebParts);
            FinishFirstRow();
        }
        
    }
}
