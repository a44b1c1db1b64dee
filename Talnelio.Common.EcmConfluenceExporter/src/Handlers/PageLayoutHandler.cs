/*
 * Runs PageLayout's table conversion over the handler's Document, then hands on to base
 * processing; no exceptions are caught here.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class PageLayoutHandler : HandlerBase
    {
        public override void ProcessContent()
        {
            SetPageLayout();
            base.ProcessContent();
        }
        private void SetPageLayout()
        {
            var pageLayout = new PageLayout();
            pageLayout.SetContentToTable(Document);
        }
    }
}
