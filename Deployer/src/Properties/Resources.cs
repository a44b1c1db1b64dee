using System.Drawing;
using System.IO;

namespace Talnelio.DE2.Properties
{
	/// <summary>
	/// The main form's tool bar images, embedded beside this class (Properties/Images; blank
	/// placeholders).
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap securityonlymigration
		{
			get { return GetImage("securityonlymigration"); }
		}

		internal static Bitmap auto_migration
		{
			get { return GetImage("auto_migration"); }
		}

		internal static Bitmap post_verification
		{
			get { return GetImage("post_verification"); }
		}

		private static Bitmap GetImage(string name)
		{
			using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Talnelio.DE2.Properties.Images." + name + ".png"))
			{
				if (stream == null)
					return null;
				// A copy, so the bitmap does not need the stream after it closes.
				using (Image image = Image.FromStream(stream))
					return new Bitmap(image);
			}
		}
	}
}
