/*
 * Lays out a single full-width cell in the first row: after the base content step, the cell gets
 * the page's existing content and then the header web parts.
 */
using System.Text;
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    //Class for one Column WebParts LAyout
    public class OneColumnTextLayout : TextLayoutBase
    {
        public readonly string LeftColumnWidth = "100%";
        public readonly string RightColumnWidth = "0%";

        public OneColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager) : base(limitedWebPartManager)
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
            StringBuilder lefttContent;
            lefttContent = new StringBuilder("<td id=\"onetidLeftTD\" align=\"right\" width=\"" + LeftColumnWidth + "\" class=\"ms-wpContentDivSpace\" valign=\"top\">");
            AddExistingContent(lefttContent);
            // AddExistingContent fills the builder it is given, while AddWebPart returns a
            // builder, so its result replaces lefttContent before the closing tag.
            lefttContent = AddWebPart(lefttContent, HeaderWebParts);
            lefttContent.Append("</td>");
            AppendContent(lefttContent);
            FinishFirstRow();
        }
    }
}
