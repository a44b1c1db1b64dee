namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using System.Text;
	using Microsoft.SharePoint.WebPartPages;
	
	/// <summary>
	/// The OneColumnWithSideBar class creates a WebPart Page using a text layout table content
	/// with a content column and a side bar on the right of the page, both holding WebParts.
	/// </summary>
	public class OneColumnWithSideBar : TextLayoutBase
	{
		// Define column widths.
		public string LeftColumnWidth = "100%";
		public string RightColumnWidth = "0%";

		// Constructor.
		public OneColumnWithSideBar(SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager)
		{
		}

		/// <summary>
		/// Create web part page's content.
		/// </summary>
		public override void StartCreateContent()
		{
			// Base setup must run first so this row goes into the table it starts.
			base.StartCreateContent();
			
			CreateOneRowWithTwoColumns();
		}

		/// <summary>
		/// Use the CreateOneRowWithTwoColumns method to create a one row layout where 
		/// the existing content is added to the left column and WebParts 
		/// are added to both columns.
		/// </summary>
		public void CreateOneRowWithTwoColumns()
		{
			StringBuilder leftColumn;
			StringBuilder rightColumn;

			StartFirstRow();

			leftColumn = new StringBuilder("");
			rightColumn = new StringBuilder("");
			// Only the left cell receives existing content; both cells receive web parts.
			leftColumn.Append("<td class=\"ms-vb\" width=\"" + LeftColumnWidth + "\" valign=\"top\">");
			AddExistingContent(leftColumn);
			// Reassigned because AddWebPart returns the builder that later appends must use.
			leftColumn = AddWebPart(leftColumn, LeftWebParts);
			leftColumn.Append("</td>");
			AppendContent(leftColumn);
			// With the default 0% width the right cell is still emitted, so RightWebParts are
			// always written out.
			rightColumn.Append("<td class=\"ms-vb\" width=\"" + RightColumnWidth + "\" valign=\"top\">");
			rightColumn = AddWebPart(rightColumn, RightWebParts);
			rightColumn.Append("</td>");
			AppendContent(rightColumn);
			FinishFirstRow();
		}
	}
}
