/*
 * Carries a picture-library slide show web part over to the target by rewriting two properties
 * whose source values hold GUIDs; this runs after the shared base copy and the common fixes. Each
 * value is parsed as a GUID, reformatted in braced upper-case form and passed to
 * WebPartUtilities.TryResolveRawUrl. The result is written to the target even when resolution
 * fails, and each failure is reported under that property's name.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Taxonomy;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class PictureLibrarySlideShowWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, SPS2003Handler.TzSPWebPart sourceWebPart,
                                        WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
            string val = sourceWebPart.GetPropertyValue("SlideLibraryListGuid");
            Guid id = Guid.Empty;
            // ReSharper disable EmptyGeneralCatchClause
            try
            {
                // A null or non-GUID value throws and the exception is swallowed, which leaves id
                // empty: the block below is then skipped and the copied value stays.
                id = new Guid(val);
            }
            catch { }
            // ReSharper restore EmptyGeneralCatchClause
            if (id != Guid.Empty)
            {
                // Format "B" gives the 38-character braced form, such as {0A1B2C3D-...}, and
                // ToUpper turns its hex letters to upper case.
                val = id.ToString("B").ToUpper();
                string newValue;
                var resolved = WebPartUtilities.TryResolveRawUrl(val, StringResolver.GetString(78881), out newValue);
                SetWebPartProperty("SlideLibraryListGuid", newValue, targetWebPart);
                if (!resolved)
                    ReportNonResolvedProperty(context, targetWebPart, "SlideLibraryListGuid");       
            }
            id = Guid.Empty;
            // ReSharper disable EmptyGeneralCatchClause
            try
            {
                val = sourceWebPart.GetPropertyValue("ServerRelativeFile");
                // ServerRelativeFile is parsed as a GUID too, and the read sits inside the try as
                // well, so any failure here simply ends the method.
                id = new Guid(val);
            }
            catch { }
            // ReSharper restore EmptyGeneralCatchClause
            if (id == Guid.Empty)
                return;
            val = id.ToString("B").ToUpper();
            string webUrl;
            var fileResolved = WebPartUtilities.TryResolveRawUrl(val, StringResolver.GetString(78881), out webUrl);
            SetWebPartProperty("ServerRelativeFile", webUrl, targetWebPart);
            if (!fileResolved)
                ReportNonResolvedProperty(context, targetWebPart, "ServerRelativeFile");       
        }
    }
}
