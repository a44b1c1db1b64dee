/*
 * Builds a header row and then a row of two cells with no width set: the left cell holds the
 * page's existing content and the left web parts, and the right cell only the right web parts.
 */
using System.Text;
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    //Class for two Column WebParts LAyout
    public class TwoColumnWithHeader : TextLayoutBase
    {
        public TwoColumnWithHeader(SPLimitedWebPartManager limitedWebPartManager) : base(limitedWebPartManager)
        { }

        public override void StartCreateContent()
        {
            base.StartCreateContent();
            CreateHeaderRow();
            // The header row is created before this call, so it sits above the two-cell row;
            // swapping the two calls would reverse the rows.
            CreateRowWithTwoColumns();
        }

        public void CreateRowWithTwoColumns()
        {
            StartFirstRow();
            var leftContent = new StringBuilder("");
            var rightContent = new StringBuilder("");

            leftContent.Append("<td valign=\"top\" id=\"onetidLeftCell\" class=\"ms-wpContentDivSpace\">");
            AddExistingContent(leftContent);
            leftContent = AddWebPart(leftContent, LeftWebParts);
            leftContent.Append("</td>");
            AppendContent(leftContent);

            rightContent.Append("<td valign=\"top\" id=\"onetidRightCell\" class=\"ms-wpContentDivSpace\">");
            rightContent = AddWebPart(rightContent, RightWebParts);
            rightContent.Append("</td>");
            AppendContent(rightContent);

            FinishFirstRow();
        }
    }
}
