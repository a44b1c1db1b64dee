/*
 * Migrates an XML web part in four independent steps after the shared copy and common fixes.
 * InitialSortOrder and ViewGuid are resolved with FixerFactory.TryResolveValue, while Xsl and
 * LinkDecoration are copied unchanged. Each step runs only when the source has the field and its
 * value is non-empty. A resolved view is stored as SelectedView, but a failure is reported under
 * the source name ViewGuid.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class XmlWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            System.Boolean flag = sourceWebPart.Fields.Contains("InitialSortOrder");
            if (flag)
            {
                var sortOrder = sourceWebPart.GetPropertyValue("InitialSortOrder");
                if (!string.IsNullOrEmpty(sortOrder))
                {
                    string tmpSortOrder;
                    bool isSuccessfullyResolved = FixerFactory.TryResolveValue(sortOrder, StringTable.GetString(75182), out tmpSortOrder);
                    // Written even when unresolved, so the target holds whatever the resolver
                    // returned.
                    BaseWebPartFixer.SetWebPartProperty("InitialSortOrder", tmpSortOrder, targetWebPart);
                    if (!isSuccessfullyResolved)
                    {
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "InitialSortOrder");
                    }
                }
            }
            System.Boolean flag2 = sourceWebPart.Fields.Contains("ViewGuid");
            if (flag2)
            {
                string viewUrl;
                var viewGuid = sourceWebPart.GetPropertyValue("ViewGuid");
                if (!string.IsNullOrEmpty(viewGuid))
                {
                    bool isSuccessfullyResolved2 = FixerFactory.TryResolveValue(viewGuid, StringTable.GetString(75182), out viewUrl);
                    BaseWebPartFixer.SetWebPartProperty("SelectedView", viewUrl, targetWebPart);
                    if (!isSuccessfullyResolved2)
                    {
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ViewGuid");
                    }
                }
            }
            System.Boolean flag3 = sourceWebPart.Fields.Contains("Xsl");
            if (flag3)
            {
                var xsl = sourceWebPart.GetPropertyValue("Xsl");
                if (!string.IsNullOrEmpty(xsl))
                {
                    // Setting Xsl again after CopyAllProperties makes the non-empty source value
                    // the last one written for that property.
                    BaseWebPartFixer.SetWebPartProperty("Xsl", xsl, targetWebPart);
                }
            }
            System.Boolean flag4 = sourceWebPart.Fields.Contains("LinkDecoration");
            if (flag4)
            {
                var ld = sourceWebPart.GetPropertyValue("LinkDecoration");
                if (!string.IsNullOrEmpty(ld))
                {
                    BaseWebPartFixer.SetWebPartProperty("LinkDecoration", ld, targetWebPart);
                }
            }
        }
    }
}
