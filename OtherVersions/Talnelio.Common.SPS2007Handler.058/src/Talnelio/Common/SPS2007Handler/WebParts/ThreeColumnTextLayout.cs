/*
 * Builds one row with left, center and right cells: the left cell holds the page's existing
 * content and the left web parts, and the other two hold only their own web part groups.
 * CreateThreeColumns is public so the header layouts can call it after their header row.
 */
using System.Text;
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    //Class for Three Column WebParts LAyout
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
            var leftContent = new StringBuilder("");
            var centerContent = new StringBuilder("");
            var rightContent = new StringBuilder("");

            leftContent.Append("<td valign=\"top\" id=\"onetidLeftColumn\" class=\"ms-wpContentDivSpace\">");
            AddExistingContent(leftContent);
            leftContent = AddWebPart(leftContent, LeftWebParts);
            leftContent.Append("</td>");

            centerContent.Append("<td valign=\"top\" class=\"ms-wpContentDivSpace\">");
            centerContent = AddWebPart(centerContent, CenterWebParts);
            centerContent.Append("</td>");

            rightContent.Append("<td valign=\"top\" class=\"ms-wpContentDivSpace\">");
            rightContent = AddWebPart(rightContent, RightWebParts);
            rightContent.Append("</td>");

            // All three cells are built first and appended only here, so the order of these calls
            // alone sets the left-to-right cell order in the row.
            AppendContent(leftContent);
            AppendContent(centerContent);
            AppendContent(rightContent);

            FinishFirstRow();
        }
    }
}
