/*
 * Migrates a picture-library slide-show web part. After the shared copy and common fixes, it reads
 * the source's ListId and then its DocumentLibraryListId. Each one goes through the same steps: it
 * is parsed as a GUID, normalised, resolved with FixerFactory.TryResolveListId, written back, and
 * reported if it could not be resolved.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class PictureLibrarySlideShowWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            string value;
            // The SetWebPartProperty calls further down run after this copy, so any property they
            // write ends up with their value as the last one set.
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            System.Guid id = System.Guid.Empty;
            // If the Guid constructor can't parse the value it throws, and the empty catch leaves
            // id as Guid.Empty, so the block below is skipped for that property.
            try
            {
                value = sourceWebPart.GetPropertyValue("ListId");
                id = new System.Guid(value);
            }
            catch
            {
            }
            if (id != System.Guid.Empty)
            {
                // Converts the GUID to the braced upper-case form before the lookup, so
                // 0f8fad5b-d9cb-469f-a165-70867728950e becomes
                // {0F8FAD5B-D9CB-469F-A165-70867728950E}.
                value = id.ToString("B").ToUpper();
                System.String resolvedUrl;
                bool isResolved = FixerFactory.TryResolveListId(value, StringTable.GetString(75182), out resolvedUrl);
                // The resolver's output is written even when resolution failed; the failure is
                // then reported separately.
                BaseWebPartFixer.SetWebPartProperty("ListId", resolvedUrl, targetWebPart);
                if (!isResolved)
                {
                    BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "ListId");
                }
            }
            // Reset here so that an id parsed from ListId cannot pass the check below when
            // DocumentLibraryListId fails to parse.
            id = System.Guid.Empty;
            try
            {
                value = sourceWebPart.GetPropertyValue("DocumentLibraryListId");
                id = new System.Guid(value);
            }
            catch
            {
            }
            if (id != System.Guid.Empty)
            {
                value = id.ToString("B").ToUpper();
                System.String resolvedUrl2;
                bool isResolved2 = FixerFactory.TryResolveListId(value, StringTable.GetString(75182), out resolvedUrl2);
                BaseWebPartFixer.SetWebPartProperty("DocumentLibraryListId", resolvedUrl2, targetWebPart);
                if (!isResolved2)
                {
                    BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "DocumentLibraryListId");
                }
            }
        }
    }
}
