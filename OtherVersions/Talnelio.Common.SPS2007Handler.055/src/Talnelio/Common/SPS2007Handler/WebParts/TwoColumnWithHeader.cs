namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using System.Text;
	using Microsoft.SharePoint.Publishing.WebControls;
	using Microsoft.SharePoint.WebPartPages;

	/// <summary>
	/// The TwoColumnWithHeader class creates a WebPart Page using a text layout table content
	/// adding a header to the table.
	/// </summary>
	public class TwoColumnWithHeader : TextLayoutBase
	{
		// Constructor.
		public TwoColumnWithHeader(SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager)
		{
		}

		/// <summary>
		/// Create web part page's content.
		/// Creates a header and two columns in the table.
		/// </summary>
		public override void StartCreateContent()
		{
			// The table has to be started before any row is added to it.
			base.StartCreateContent();

			// The header row precedes the column row, so header web parts sit above both columns.
			CreateHeaderRow();
			CreateRowWithTwoColumns();
		}

	    /// <summary>
		/// Use the CreateRowWithTwoColumns method to create two columns
		/// and add imported or added content in the left column and add
		/// WebParts to both columns.
		/// </summary>
		public void CreateRowWithTwoColumns()
		{
			StringBuilder leftColumn;
			StringBuilder rightColumn;

			StartFirstRow();

			leftColumn = new StringBuilder("");
			rightColumn = new StringBuilder("");
			// 58% plus 42% makes 100%, giving a wider left column for the existing content.
			leftColumn.Append("<td class=\"ms-vb\" width=\"58%\" valign=\"top\">");
			AddExistingContent(leftColumn);
			leftColumn = AddWebPart(leftColumn, LeftWebParts);
			leftColumn.Append("</td>");
			AppendContent(leftColumn);
			rightColumn.Append("<td class=\"ms-vb\" width=\"42%\" valign=\"top\">");
			// The right cell holds only RightWebParts and never receives existing content.
			rightColumn = AddWebPart(rightColumn, RightWebParts);
			rightColumn.Append("</td>");
			AppendContent(rightColumn);
			FinishFirstRow();
		}
	}
}
