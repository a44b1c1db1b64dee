/*
 * Loads resources embedded in the assembly that defines a given type. A Bitmap can be fetched by
 * its position among resources whose names end in one of three fixed suffixes. It can also be
 * fetched by a base name joined to a fixed prefix and each suffix. Any resource can be fetched as
 * a raw stream by the end of its name. Each lookup scans the manifest resource names in order and
 * returns null when nothing matches.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;

namespace Talnelio.Common
{
    public class EmbeddedResourcesManager
    {
        /// <summary>
        /// index counts only names that end in a suffix: if the second and fourth names match,
        /// index 1 selects the fourth. These suffix checks are case-sensitive.
        /// </summary>
        public static Bitmap GetBitmap(Type someTypeInAssembly, int index)
        {
            Assembly asm = someTypeInAssembly.Assembly;
            string[] names = asm.GetManifestResourceNames();

            int count = 0;
            for (int i = 0; i < names.Length; ++i)            
            {
                string name = names[i];
                if (name.EndsWith(df.bxy(24504)) ||
                    name.EndsWith(df.bxy(24487)) ||
                    name.EndsWith(df.bxy(24482)))
                {
                    if (index == count)
                    {
                        Stream s = asm.GetManifestResourceStream(name);
                        // If the resource at index cannot be read as a Bitmap, the count still
                        // moves past it, so no later name can match and the method returns null.
                        if (s != null)
                        {
                            Image ret = Image.FromStream(s) as System.Drawing.Bitmap;
                            if (ret != null)
                                return ret as Bitmap;
                        }
                    } ++count;
                }
            }

            return null;
        }

        public static Bitmap GetBitmap(Type someTypeInAssembly, string name)
        {
            Assembly a = someTypeInAssembly.Assembly;

            string[] names = a.GetManifestResourceNames();

            for (int i = 0; i != names.Length; ++i)
            {
                string span = names[i];

                string nameBmp = df.bxy(36739) + name + df.bxy(24504);
                string nameGif = df.bxy(36739) + name + df.bxy(24487);
                string namePng = df.bxy(36739) + name + df.bxy(24482);
                // The check ignores case, and the full resource name may end in prefix plus name
                // plus suffix, or equal name exactly.
                if (span.EndsWith(nameBmp, true, CultureInfo.InvariantCulture) ||
                    span.EndsWith(nameGif, true, CultureInfo.InvariantCulture) ||
                    span.EndsWith(namePng, true, CultureInfo.InvariantCulture) ||
                    String.Compare(span, name, true) == 0)
                {
                    Stream s = a.GetManifestResourceStream(span);
                    if (s == null)
                        continue;

                    Bitmap ret = Image.FromStream(s) as System.Drawing.Bitmap;
						if (ret != null)
							return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first resource whose name ends with name, ignoring case. The caller owns the
        /// returned stream and must dispose it.
        /// </summary>
        public static Stream GetStream(Type someTypeInAssembly, string name)
        {
            Assembly a = someTypeInAssembly.Assembly;

            string[] names = a.GetManifestResourceNames();

            for (int i = 0; i != names.Length; ++i)
            {
                string span = names[i];

                if (span.EndsWith(name, true, CultureInfo.InvariantCulture) ||
                    String.Compare(span, name, true) == 0)
                {
                    return a.GetManifestResourceStream(span);
                }
            }

            return null;
        }


    }
}
