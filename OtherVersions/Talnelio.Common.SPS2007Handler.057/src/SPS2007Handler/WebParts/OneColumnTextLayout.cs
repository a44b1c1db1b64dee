/*
 * Builds a one-column layout: after the inherited start-up, it opens the first row, fills a single
 * column with the existing content and then the HeaderWebParts collection, passes that column to
 * AppendContent and closes the row.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
	public class OneColumnTextLayout : TextLayoutBase
	{
		//width of left column for one col text layout
		public readonly string LeftColumnWidth = StringTable.Get(97460);
		public readonly string RightColumnWidth = StringTable.Get(97470);

		public OneColumnTextLayout(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager limitedWebPartManager)
			: base(limitedWebPartManager) { }

		public override void StartCreateContent()
		{
			base.StartCreateContent();
			CreateOneColumn();
		}

		public void CreateOneColumn()
		{
			StartFirstRow();

			System.Text.StringBuilder sbCenter = new System.Text.StringBuilder("");
			sbCenter.Append(StringTable.Get(97464));

			AddExistingContent(sbCenter);

			sbCenter = AddWebPart(sbCenter, HeaderWebParts);
			sbCenter.Append(StringTable.Get(96463));

			AppendContent(sbCenter);

			FinishFirstRow();
		}
	}
}
