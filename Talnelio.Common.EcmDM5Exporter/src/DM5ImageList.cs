/*
 * Builds one shared image list of icons, loading each bitmap by name from the resources embedded
 * with the DM5Exporter type. The field stays null until InitializeImageList runs, so that call
 * must come before any read of ImageList. Images go in a fixed order, and an image's index in the
 * list is its position in that order, so the sequence of Add calls is what ties each icon to its
 * index.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.Common.EcmDM5Exporter
{
    static class DM5ImageList
    {
        #region Members

        /// <summary>
        /// Null until InitializeImageList assigns it; a later call replaces it with a new list, and
        /// code that read the field earlier keeps the old one.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "by design")]
        internal static System.Windows.Forms.ImageList ImageList = null;

        #endregion // Members

        #region Methods

        internal static void InitializeImageList()
        {
            ImageList = new System.Windows.Forms.ImageList();
            // The colour depth is set before any image is added, so all thirteen bitmaps are held
            // at 16 bits.
            ImageList.ColorDepth = ColorDepth.Depth16Bit;

            Bitmap bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Folder");
            // Adding with a colour builds a mask in which every Fuchsia pixel is transparent; this
            // first image gets index 0.
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Workspaces");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Workspace");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Library");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Quicksearch");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Search");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Public Folders");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "FilePart");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "FilePlan");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "NarrowerTerm");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            // Term lands at index 10; inserting, removing or moving any Add above shifts the index
            // of every image after it.
            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Term");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "FilePartClose");
            ImageList.Images.Add(bmp, Color.Fuchsia);

            // Last entry, at index 12.
            bmp = EmbeddedResourcesManager.GetBitmap(typeof(DM5Exporter), "Personal Workspaces");
            ImageList.Images.Add(bmp, Color.Fuchsia);
        }
        #endregion // Methods

    }
}
