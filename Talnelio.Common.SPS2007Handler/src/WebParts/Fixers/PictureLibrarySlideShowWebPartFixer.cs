/*
 * Converts a picture library slide show web part. It copies all source properties, applies the
 * shared common fixes, then remaps two GUID-valued properties, LibraryGuid and ShowPictures,
 * through the registered-link lookup. Each GUID is put in braced upper-case form before the
 * lookup. The lookup result is written to the target whether or not it resolved, and an unresolved
 * value is reported under its property name.
 */
using System;
using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class PictureLibrarySlideShowWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(Talnelio.Common.SPS2003Handler.IContext context,
                                      Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart,
                                      WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);

            FixCommonProperties(context, sourceWebPart, targetWebPart);

            string listIDStr = null;
            var gListID = System.Guid.Empty;
            // A null or malformed value makes the Guid constructor throw, and the empty catch
            // leaves gListID as Guid.Empty, so the remap below is skipped.
            try
            {
                listIDStr = sourceWebPart.GetPropertyValue("LibraryGuid");
                gListID = new System.Guid(listIDStr);
            }
            catch { }

            if (gListID != System.Guid.Empty)
            {
                // Normalises, for example, 0a1b2c3d-... to {0A1B2C3D-...} before the lookup.
                listIDStr = gListID.ToString("B").ToUpper();
                string strMappedWebGUID;
                bool bIsMapped = WebPartUtils.TryResolveRegisteredLink(listIDStr, ResourceStrings.wd(91277), out strMappedWebGUID);
                // Written even when unresolved, in which case the value is whatever
                // TryResolveRegisteredLink put in its out parameter.
                SetWebPartProperty("LibraryGuid", strMappedWebGUID, targetWebPart);
                if (!bIsMapped)
                {
                    ReportNonResolvedProperty(context, targetWebPart, "LibraryGuid");
                }
            }

            // Same parse-and-remap steps as for LibraryGuid, reusing listIDStr; an empty or
            // unparsable ShowPictures value leaves the target as copied.
            var strShowPictures = System.Guid.Empty;
            try
            {
                listIDStr = sourceWebPart.GetPropertyValue("ShowPictures");
                strShowPictures = new System.Guid(listIDStr);
            }
            catch { }

            if (strShowPictures != System.Guid.Empty)
            {
                listIDStr = strShowPictures.ToString("B").ToUpper();

                string temp;
                bool isMapped = WebPartUtils.TryResolveRegisteredLink(listIDStr, ResourceStrings.wd(91277), out temp);

                SetWebPartProperty("ShowPictures", temp, targetWebPart);
                if (!isMapped)
                {
                    ReportNonResolvedProperty(context, targetWebPart, "ShowPictures");
                }
            }
        }

        public PictureLibrarySlideShowWebPartFixer()
        {
        }
    }
}
