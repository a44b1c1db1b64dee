namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using System.Text;
	using Microsoft.SharePoint.Publishing.WebControls;
	using Microsoft.SharePoint.WebPartPages;

	/// <summary>
	/// The ThreeColumnTextLayout class creates a WebPart Page using a three column text layout table 
	/// and adds WebParts to the cells.
	/// </summary>
	public class ThreeColumnTextLayout : TextLayoutBase
	{
		// Constructor.
		public ThreeColumnTextLayout(SPLimitedWebPartManager limitedWebPartManager) :
			base(limitedWebPartManager)
		{
		}

		/// <summary>
		/// Create web part page's content.
		/// </summary>
		public override void StartCreateContent()
		{
			// Base setup must precede the row so the columns land inside the started table.
			base.StartCreateContent();

			CreateThreeColumns();
		}

		/// <summary>
		/// Use the CreateThreeColumns method to create a three column text layout
		/// where the existing content is added in the left column and 
		/// WebParts are added to all columns.
		/// </summary>
		public void CreateThreeColumns()
		{
			StringBuilder leftColumn;
			StringBuilder middleColumn;
			StringBuilder rightColumn;

			StartFirstRow();

			leftColumn = new StringBuilder("");
			middleColumn = new StringBuilder("");
			rightColumn = new StringBuilder("");
			// Each cell gets a fixed 33% width, and the three together come to 99%.
			leftColumn.Append("<td class=\"ms-vb\" width=\"33%\" valign=\"top\">");
			// Existing content is added only to the left cell, ahead of LeftWebParts.
			AddExistingContent(leftColumn);
			leftColumn = AddWebPart(leftColumn, LeftWebParts);
			leftColumn.Append("</td>");
			middleColumn.Append("<td class=\"ms-vb\" width=\"33%\" valign=\"top\">");
			middleColumn = AddWebPart(middleColumn, CenterWebParts);
			middleColumn.Append("</td>");
			rightColumn.Append("<td class=\"ms-vb\" width=\"33%\" valign=\"top\">");
			rightColumn = AddWebPart(rightColumn, RightWebParts);
			rightColumn.Append("</td>");
			// All three cells are built first and then appended in left, middle, right order;
			// their order sets the column order on the page.
			AppendContent(leftColumn);
			AppendContent(middleColumn);
			AppendContent(rightColumn);
			FinishFirstRow();
		}
	}
}
