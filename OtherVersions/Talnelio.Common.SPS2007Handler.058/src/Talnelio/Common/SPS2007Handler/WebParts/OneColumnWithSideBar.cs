/*
 * Builds one table row with a left and a right cell on top of TextLayoutBase: the left cell
 * receives the page's existing content and the left web parts, the right cell only the right web
 * parts. Both cells are appended in that order between the first-row start and finish calls.
 */
using System.Text;
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class OneColumnWithSideBar : TextLayoutBase
    {
        /// <summary>
        /// The widths are plain public fields rather than readonly, so TwoColumnTextLayout can
        /// reset them to 50% in its constructor; by default the right cell is 0% wide.
        /// </summary>
        public string LeftColumnWidth = "100%";
        public string RightColumnWidth = "0%";

        public OneColumnWithSideBar(SPLimitedWebPartManager limitedWebPartManager) : base(limitedWebPartManager)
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
            var leftContent = new StringBuilder("");
            var rightContent = new StringBuilder("");

            leftContent.Append("<td valign=\"top\" width=\"" + LeftColumnWidth + "\" id=\"onetidLeftSideBar\" class=\"ms-wpContentDivSpace\"'>");
            AddExistingContent(leftContent);
            leftContent = AddWebPart(leftContent, LeftWebParts);
            leftContent.Append("</td>");
            AppendContent(leftContent);

            //Right web parts
            rightContent.Append("<td valign=\"top\" width=\"" + RightColumnWidth + "\" id=\"onetidRightSideBar\" class=\"ms-wpContentDivSpace\"'>");
            rightContent = AddWebPart(rightContent, RightWebParts);
            rightContent.Append("</td>");
            AppendContent(rightContent);

            FinishFirstRow();
        }
    }
}
