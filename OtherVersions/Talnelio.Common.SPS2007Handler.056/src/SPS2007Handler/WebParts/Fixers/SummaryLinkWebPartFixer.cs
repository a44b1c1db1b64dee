/*
 * Migrates a summary link web part. Its SummaryLinkGroup XML is passed to
 * FixerFactory.TryResolveXml and the result is written back. When resolution succeeds, the
 * dependencies the resolver returns are logged against the page and web URL. RequiresHttpContext
 * returns true for this fixer.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class SummaryLinkWebPartFixer : BaseWebPartFixer
    {
        public override bool RequiresHttpContext
        {
            get
            {
                return true;
            }
        }

        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            string propValue;
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            propValue = sourceWebPart.GetPropertyValue("SummaryLinkGroup");
            System.String precfgXml = propValue;
            if (!string.IsNullOrEmpty(precfgXml))
            {
                string result;
                System.Collections.Generic.List<string> deps;
                // deps receives the list the resolver returns, and it is logged only when
                // processing succeeded.
                bool isSuccessfullyProccessed = FixerFactory.TryResolveXml(precfgXml, StringTable.GetString(75182), out result, out deps);
                if (isSuccessfullyProccessed)
                {
                    // The context is cast directly to PageContext to reach the page and its web
                    // URL for the log entry.
                    var page = (PageContext)context;
                    LogHelper2.LogFileEntries(page.Page, @"SummaryLink", sourceWebPart.Title, page.Web.Url, deps);
                }
                // The result is written whether or not processing succeeded; a failure is reported
                // afterwards.
                BaseWebPartFixer.SetWebPartProperty("SummaryLinkGroup", result, targetWebPart);
                if (!isSuccessfullyProccessed)
                {
                    BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "SummaryLinkGroup");
                }
            }
        }
    }
}
