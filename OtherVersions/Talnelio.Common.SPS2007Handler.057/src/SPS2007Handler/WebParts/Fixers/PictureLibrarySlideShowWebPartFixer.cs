/*
 * Rewrites the two picture-library identifiers of a slide show web part so they point at the
 * migrated target. After the base property copy and common fixes, PictureLibraryWebId and then
 * PictureLibraryId are each parsed as a GUID, normalized, resolved through FixerRegistry under the
 * PictureLibrary kind and written back. A value that is empty or cannot be parsed is skipped
 * without any report.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SharePointObjectResolver;
using Talnelio.Common.SharePointObjectResolver.SPS2007;
using Talnelio.Common.SPS2007.WebParts;
using Talnelio.Common.SPS2007.WebParts.Editor;
using Talnelio.Common.SPS2007.WebParts.Picture;
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class PictureLibrarySlideShowWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);


            string strId = default(string);
            Guid pictureLibraryWebId = Guid.Empty;

            try
            {
                // PictureLibraryWebId
                strId = sourceWebPart.GetPropertyValue("PictureLibraryWebId");
                // A null or malformed string makes the Guid constructor throw; the empty catch
                // leaves the variable at Guid.Empty, so the block below is skipped.
                pictureLibraryWebId = new Guid(strId);
            }
            catch { }

            if (pictureLibraryWebId != Guid.Empty)
            {
                // The "N" format drops hyphens and braces, and ToUpper fixes the letter case, so
                // the lookup key has one form whatever form the source used.
                strId = pictureLibraryWebId.ToString("N").ToUpper();
                string targetId;
                bool resolved = FixerRegistry.TryResolve(strId, "PictureLibrary", out targetId);
                // The target is written even when resolution fails, with whatever TryResolve left
                // in targetId; the failure is only reported.
                SetWebPartProperty("PictureLibraryWebId", targetId, targetWebPart);
                if (resolved == false)
                    ReportNonResolvedProperty(context, targetWebPart, "PictureLibraryWebId");
            }

            // This reset is required: if the parse below throws, the variable would still hold the
            // web id, and that value would be resolved and written as PictureLibraryId.
            pictureLibraryWebId = Guid.Empty;
            try
            {
                // PictureLibraryId
                strId = sourceWebPart.GetPropertyValue("PictureLibraryId");
                pictureLibraryWebId = new Guid(strId);
            }
            catch { }
            if (pictureLibraryWebId != Guid.Empty)
            {
                strId = pictureLibraryWebId.ToString("N").ToUpper();
                string targetId;
                bool resolved = FixerRegistry.TryResolve(strId, "PictureLibrary", out targetId);
                SetWebPartProperty("PictureLibraryId", targetId, targetWebPart);
                if (resolved == false)
                    ReportNonResolvedProperty(context, targetWebPart, "PictureLibraryId");
            }
        }

        #endregion
    }
}
