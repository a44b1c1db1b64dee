using System.Drawing;

namespace Talnelio.MigrationApi.NotificationTray
{
    /// <summary>
    /// Images of the manager consoles' grids and buttons: status circles, folder, report, save and
    /// delete. Blank placeholder art, a new 16 x 16 image on each read (a grid cell keeps its own).
    /// </summary>
    internal static class Resource
    {
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }

        internal static Bitmap blue => Blank();
        internal static Bitmap gray => Blank();
        internal static Bitmap green => Blank();
        internal static Bitmap red => Blank();
        internal static Bitmap gradientgreenred => Blank();
        internal static Bitmap empty => Blank();
        internal static Bitmap folderOpen => Blank();
        internal static Bitmap report => Blank();
        internal static Bitmap save => Blank();
        internal static Bitmap delete => Blank();
    }
}
