/*
 * Migrates a table-of-contents web part. After the shared copy and common fixes, InitialSortOrder
 * is resolved with TryResolveValue and InitialTabId with TryResolveId. Each is written back and
 * reported when unresolved. A non-empty LinkDecoration is cleared. Each property is handled only
 * when the source has that field and its value is non-empty, and RequiresHttpContext returns true.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class TableOfContentsWebPartFixer : BaseWebPartFixer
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
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            // A source without this field, or with an empty value, keeps whatever
            // CopyAllProperties set.
            System.Boolean flag = sourceWebPart.Fields.Contains("InitialSortOrder");
            if (flag)
            {
                var sortOrder = sourceWebPart.GetPropertyValue("InitialSortOrder");
                if (!string.IsNullOrEmpty(sortOrder))
                {
                    string tmpSortOrder;
                    bool isSuccessfullyResolved = FixerFactory.TryResolveValue(sortOrder, StringTable.GetString(75182), out tmpSortOrder);
                    BaseWebPartFixer.SetWebPartProperty("InitialSortOrder", tmpSortOrder, targetWebPart);
                    if (!isSuccessfullyResolved)
                    {
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "InitialSortOrder");
                    }
                }
            }
            System.Boolean flag2 = sourceWebPart.Fields.Contains("InitialTabId");
            if (flag2)
            {
                string resolvedUrl;
                var id = sourceWebPart.GetPropertyValue("InitialTabId");
                if (!string.IsNullOrEmpty(id))
                {
                    // The tab id goes through TryResolveId, not TryResolveValue as the sort order
                    // does, and the output is written even when unresolved.
                    bool isSuccessfullyResolved2 = FixerFactory.TryResolveId(id, StringTable.GetString(75182), out resolvedUrl);
                    BaseWebPartFixer.SetWebPartProperty("InitialTabId", resolvedUrl, targetWebPart);
                    if (!isSuccessfullyResolved2)
                    {
                        BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "InitialTabId");
                    }
                }
            }
            System.Boolean flag3 = sourceWebPart.Fields.Contains("LinkDecoration");
            if (flag3)
            {
                // Unlike the RSS and XML fixers, a non-empty LinkDecoration is replaced with an
                // empty string instead of being copied.
                if (!string.IsNullOrEmpty(sourceWebPart.GetPropertyValue("LinkDecoration")))
                {
                    BaseWebPartFixer.SetWebPartProperty("LinkDecoration", string.Empty, targetWebPart);
                }
            }
        }
    }
}
