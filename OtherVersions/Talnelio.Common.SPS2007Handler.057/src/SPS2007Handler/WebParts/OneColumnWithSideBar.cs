/*
 * Builds one row of two columns, left then right, whose widths come from the public, writable
 * width fields.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class OneColumnWithSideBar : TextLayoutBase
	{
		//width of left column for one col text layout
		public string LeftColumnWidth = StringTable.Get(97460);
		public string RightColumnWidth = StringTable.Get(97470);

		public OneColumnWithSideBar(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager) { }

		public override void StartCreateContent()
		{
			base.StartCreateContent();
			CreateOneRowWithTwoColumns();
		}

		public void CreateOneRowWithTwoColumns()
		{
			StartFirstRow();

			System.Text.StringBuilder sbLeft = new System.Text.StringBuilder("");
			System.Text.StringBuilder sbRight = new System.Text.StringBuilder("");

			// The width field is read when this method runs, not when the object is built, so a
			// value set in a derived constructor takes effect.
			sbLeft.Append(StringTable.Get(97282) + LeftColumnWidth + StringTable.Get(97407));

			// Only the left column receives the existing content; the right column holds just its
			// web parts.
			AddExistingContent(sbLeft);

			sbLeft = AddWebPart(sbLeft, LeftWebParts);
			sbLeft.Append(StringTable.Get(96463));

			AppendContent(sbLeft);

			sbRight.Append(StringTable.Get(97282) + RightColumnWidth + StringTable.Get(91119));
			sbRight = AddWebPart(sbRight, RightWebParts);
			sbRight.Append(StringTable.Get(96463));
			AppendContent(sbRight);

			FinishFirstRow();
		}
	}
}
