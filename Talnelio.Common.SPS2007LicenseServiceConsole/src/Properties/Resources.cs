using System.Drawing;

namespace Talnelio.Common.SPS2007LicenseService.Properties
{
    /// <summary>
    /// The console's pictures: the show / hide password eye. The art is missing; these are blank
    /// placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap PrimaryBitmap
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap SecondaryBitmap
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
