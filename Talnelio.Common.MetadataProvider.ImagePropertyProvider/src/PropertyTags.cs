/*
 * Maps numeric image-metadata tag ids to readable English labels so other code can show a name for
 * each property it reads. The static constructor fills one private dictionary once, before the
 * class is first used, and GetPropertyDescription only reads from it afterwards. Every lookup goes
 * through that single method, which returns the stored label or the fixed text "UNKNOWN". No shown
 * code changes the table after it is built, so it does not depend on the order of calls or on any
 * state beyond the filled dictionary.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.MetadataProvider.ImagePropertyProvider
{
    /// <summary>
    /// Static lookup holder; it has no instance members, and being internal keeps the table and its
    /// lookup inside this assembly.
    /// </summary>
    internal class PropertyTags
    {
        /// <summary>
        /// Keys are plain int tag ids and values are the labels returned to callers. Because the
        /// key is only the number, each id has exactly one label, whichever group of tags below it
        /// was added under. The field is private and only this class's static constructor writes to
        /// it.
        /// </summary>
        private static IDictionary<int,string> _properties = new Dictionary<int, string>();

        /// <summary>
        /// The runtime runs this once, before the first call to GetPropertyDescription, and guards
        /// it so the table is complete before any lookup can read it. Dictionary.Add throws
        /// ArgumentException when a key is already present, so any id added twice here would make
        /// type initialization fail, and every later use of PropertyTags would then throw
        /// TypeInitializationException. When adding entries, check that the id is not already in
        /// the table. The order of the Add calls does not affect lookups, because the dictionary
        /// finds entries by key; the grouping exists only to make the table easier to read.
        /// </summary>
        static PropertyTags()
        {
            // GPS group with ids 0x0000 through 0x001A in unbroken sequence. These small numbers
            // share the key space with every other group, so a GPS id cannot be given a second,
            // different label elsewhere in this table.
            _properties.Add(0x0000, "GPS Version");
            _properties.Add(0x0001, "GPS Latitude Reference");
            _properties.Add(0x0002, "GPS Latitude");
            _properties.Add(0x0003, "GPS Longitude Reference");
            _properties.Add(0x0004, "GPS Longitude");
            _properties.Add(0x0005, "GPS Altitude Reference");
            _properties.Add(0x0006, "GPS Altitude");
            _properties.Add(0x0007, "GPS Time");
            _properties.Add(0x0008, "GPS Satellites");
            _properties.Add(0x0009, "GPS Status");
            _properties.Add(0x000A, "GPS Measure Mode");
            _properties.Add(0x000B, "GPS Data Degree of Percision");
            _properties.Add(0x000C, "GPS Speed Reference");
            _properties.Add(0x000D, "GPS Speed");
            _properties.Add(0x000E, "GPS Track Reference");
            _properties.Add(0x000F, "GPS Track");
            _properties.Add(0x0010, "GPS Image Direction Reference");
            _properties.Add(0x0011, "GPS Image Direction");
            _properties.Add(0x0012, "GPS Map Datum");
            _properties.Add(0x0013, "GPS Destination Latitude Reference");
            _properties.Add(0x0014, "GPS Destination Latitude");
            _properties.Add(0x0015, "GPS Destination Longitude Reference");
            _properties.Add(0x0016, "GPS Destination Longitude");
            _properties.Add(0x0017, "GPS Destination Bearing Reference");
            _properties.Add(0x0018, "GPS Destination Bearing");
            _properties.Add(0x0019, "GPS Destination Distance Reference ");
            _properties.Add(0x001A, "GPS Destination Distance");

            // Main image-structure and descriptive group (0x00FE to 0x0156), with gaps where no id
            // is listed. An id inside a gap, such as 0x0104, has no entry and resolves to
            // "UNKNOWN".
            _properties.Add(0x00fe, "New Sub-file Type");
            _properties.Add(0x00ff, "Sub- file Type");
            _properties.Add(0x0100, "Image Width");
            _properties.Add(0x0101, "Image Height");
            _properties.Add(0x0102, "Bits per sample");
            _properties.Add(0x0103, "Compression");
            _properties.Add(0x0106, "Photometric Interpreted");
            _properties.Add(0x0107, "Thresh Holding");
            _properties.Add(0x0108, "Cell Width");
            _properties.Add(0x0109, "Cell Height");
            _properties.Add(0x010A, "Fill Order");
            _properties.Add(0x010D, "Document Name");
            _properties.Add(0x010E, "Image Description");
            _properties.Add(0x010F, "Equipment Make");
            _properties.Add(0x0110, "Equipment Model");
            _properties.Add(0x0111, "Strip  Offsets");
            _properties.Add(0x0112, "Orientation");
            _properties.Add(0x0115, "Samples per pixel");
            _properties.Add(0x0116, "Rows per strip");
            _properties.Add(0x0117, "Strip Bytes Count");
            _properties.Add(0x0118, "Minimum Sample Value");
            _properties.Add(0x0119, "Maximum Sample Value");
            _properties.Add(0x011A, "X Resolution");
            _properties.Add(0x011B, "Y Resolution");
            _properties.Add(0x011C, "Planar Configuration");
            _properties.Add(0x011D, "Page Name");
            _properties.Add(0x011E, "X Position");
            _properties.Add(0x011F, "Y Position");
            _properties.Add(0x0120, "Free Offset");
            _properties.Add(0x0121, "Free Byte Counts");
            _properties.Add(0x0122, "Gray Response Unit");
            _properties.Add(0x0123, "Gray Response Curve");
            _properties.Add(0x0124, "T4 Option");
            _properties.Add(0x0125, "T6 Option");
            _properties.Add(0x0128, "Resolution Unit");
            _properties.Add(0x0129, "Page Number");
            _properties.Add(0x012D, "Transfer Function");
            _properties.Add(0x0131, "Software Used");
            _properties.Add(0x0132, "Date Time");
            _properties.Add(0x013B, "Artist");
            _properties.Add(0x013C, "Host Computer");
            _properties.Add(0x013D, "Predictor");
            _properties.Add(0x013E, "White Point");
            _properties.Add(0x013F, "Primary Chromaticites");
            _properties.Add(0x0140, "Color Map");
            _properties.Add(0x0141, "Halftone Hints");
            _properties.Add(0x0142, "Title Width");
            _properties.Add(0x0143, "Title Length");
            _properties.Add(0x0144, "Title Offset");
            _properties.Add(0x0145, "Titile Byte Counts");
            _properties.Add(0x014C, "Ink Set");
            _properties.Add(0x014D, "Ink Names");
            _properties.Add(0x014E, "Number of Inks");
            _properties.Add(0x0150, "Dot Range");
            _properties.Add(0x0151, "Target Printer");
            _properties.Add(0x0152, "Extra Samples");
            _properties.Add(0x0153, "Sample Format");
            _properties.Add(0x0154, "S Minimun Sample Value ");
            _properties.Add(0x0155, "S Maximum Sample Value");
            _properties.Add(0x0156, "Transfer Range");

            // JPEG-related ids in the 0x0200 range, followed by the YCbCr colour-encoding entries
            // that sit in the same numeric block.
            _properties.Add(0x0200, "JPEG Process");
            _properties.Add(0x0201, "JPEG InterFormat");
            _properties.Add(0x0202, "JPEG InterLength");
            _properties.Add(0x0203, "JPEG Restart Interval");
            _properties.Add(0x0205, "JPEG Lossless Predictors");
            _properties.Add(0x0206, "JPEG Point Transforms");
            _properties.Add(0x0207, "JPEG Quantization Tables");
            _properties.Add(0x0208, "JPEG DC Huffman Tables");
            _properties.Add(0x0209, "JPEG AC Huffman Tables");
            _properties.Add(0x0211, "YCbCr Coefficients");
            _properties.Add(0x0212, "YCbCr Sub-sampling");
            _properties.Add(0x0213, "YCbCr Positioning");
            _properties.Add(0x0214, "Reference BlackWhite");

            // Colour-profile and rendering entries; 0x0320 is added separately right after them
            // and stands as its own one-entry block.
            _properties.Add(0x0301, "Gamma");
            _properties.Add(0x0302, "International Color Consortium Profile Descriptor");
            _properties.Add(0x0303, "S RGB Rendering Intent");

            _properties.Add(0x0320, "Image Title");

            // Block 0x5001 to 0x503B, covering print, halftone, grid, JPEG quality and thumbnail
            // entries. Many of the thumbnail ids repeat main-image labels with a "Thumbnail"
            // prefix, for example 0x5029 "Thumbnail Orientation" beside 0x0112 "Orientation", so
            // callers can tell thumbnail values from main-image values by label.
            _properties.Add(0x5001, "Resolution X Unit");
            _properties.Add(0x5002, "Resolution Y Unit");
            _properties.Add(0x5003, "Resolution X Length Unit");
            _properties.Add(0x5004, "Resolution Y Length Unit");
            _properties.Add(0x5005, "Print Flags");
            _properties.Add(0x5006, "Print Flags Version");
            _properties.Add(0x5007, "Print Flags Crop marks");
            _properties.Add(0x5008, "Print Flags Bleed Width");
            _properties.Add(0x5009, "Print Flags Bleed Width Scale");
            _properties.Add(0x500A, "Halftone Line per inch");
            _properties.Add(0x500B, "Halftone Line per inch unit");
            _properties.Add(0x500C, "Halftone Degree");
            _properties.Add(0x500D, "Halftone Shape");
            _properties.Add(0x500E, "Halftone Miscellaneous");
            _properties.Add(0x500F, "Halftone Screen");
            _properties.Add(0x5010, "JPEG Quality");
            _properties.Add(0x5011, "Grid Size");
            _properties.Add(0x5012, "Thumbnail Format");
            // This label is stored with a leading space, and GetPropertyDescription returns it
            // character for character, as it does every value in the table.
            _properties.Add(0x5013, " Thumbnail Width");
            _properties.Add(0x5014, "Thumbnail Height");
            _properties.Add(0x5015, "Thumbnail Color Depth");
            _properties.Add(0x5016, "Thumbnail Planes");
            _properties.Add(0x5017, "Thumbnail Raw Bytes");
            _properties.Add(0x5018, "Thumbnail Size");
            _properties.Add(0x5019, "Thumbnail Compressed Size");
            _properties.Add(0x501A, "Color Transfer Function");
            _properties.Add(0x501B, "Thumbnail Data");
            _properties.Add(0x5020, "Thumbnail Image Width");
            _properties.Add(0x5021, "Thumbnail Image Height");
            _properties.Add(0x5022, "Thumbnail Bits per sample");
            _properties.Add(0x5023, "Thumbnail Compression");
            _properties.Add(0x5024, "Thumbnail Photometric Interpreted");
            _properties.Add(0x5025, "Thumbnail image Description");
            _properties.Add(0x5026, "Thumbnail Equipment Make");
            _properties.Add(0x5027, "Thumbnail Equipment Model");
            _properties.Add(0x5028, "Thumbnail Strip Offsets");
            _properties.Add(0x5029, "Thumbnail Orientation");
            _properties.Add(0x502A, "Thumbnail Samples per pixel");
            _properties.Add(0x502B, "Thumbnail Rows per strip");
            _properties.Add(0x502C, "Thumbnail Strip Bytes Count");
            _properties.Add(0x502D, "Thumbnail Resolution X");
            _properties.Add(0x502E, "Thumbnail Resolution Y");
            _properties.Add(0x502F, "Thumbnail Planar Configuration");
            _properties.Add(0x5030, "Thumbnail Resolution Unit");
            _properties.Add(0x5031, "Thumbnail Transfer Function");
            _properties.Add(0x5032, "Thumbnail Software Used");
            _properties.Add(0x5033, "Thumbnail Date Time");
            _properties.Add(0x5034, "Thumbnail Artist");
            _properties.Add(0x5035, "Thumbnail WhitePoint");
            _properties.Add(0x5036, "Thumbnail Primary Chromaticities");
            _properties.Add(0x5037, "Thumbnail YCbCr Coefficient");
            _properties.Add(0x5038, "Thumbnail YCbCr Sub-sampling");
            _properties.Add(0x5039, "Thumbnail YCbCr Positioning");
            _properties.Add(0x503A, "Thumbnail Reference BackWhite ");
            _properties.Add(0x503B, "Thumbnail CopyRight");

            // Table, animation-frame, palette and pixel-unit entries in the 0x5090 to 0x5113
            // range.
            _properties.Add(0x5090, "Luminance  Table");
            _properties.Add(0x5091, "Chrominance Table");
            _properties.Add(0x5100, "Frame Delay");
            _properties.Add(0x5101, "Loop Count");
            _properties.Add(0x5102, "Global Palette");
            _properties.Add(0x5103, "Index Background");
            _properties.Add(0x5104, "Index Transparent");
            _properties.Add(0x5110, "Pixel Unit");
            _properties.Add(0x5111, "Pixel per unit X");
            _properties.Add(0x5112, "Pixel per unit Y");
            _properties.Add(0x5113, "Palette Histogram");

            _properties.Add(0x8298, "Copyright");
            _properties.Add(0x829A, "EXIF Exposure Time");
            _properties.Add(0x829D, "EXIF F-Number");

            // 0x8769 and 0x8825 are labelled as IFD entries, so a caller that looks one up gets
            // that label like any other id; this class gives no other meaning to them.
            _properties.Add(0x8769, "EXIF IFD");
            _properties.Add(0x8773, "International Color Consortium Profile");
            _properties.Add(0x8822, "EXIF Exposure Program");
            _properties.Add(0x8824, "EXIF Spectral Sense");
            _properties.Add(0x8825, "GPS IFD");
            _properties.Add(0x8827, "EXIF ISO Speed");
            _properties.Add(0x8828, "EXIF Optoelectronic conversion function");

            // EXIF capture-detail entries in the 0x9000 to 0x920A range, including dates,
            // exposure, aperture, flash and focal length.
            _properties.Add(0x9000, "EXIF Version");
            _properties.Add(0x9003, "EXIF Date and Time Original");
            _properties.Add(0x9004, "EXIF Date and Time Digitized");
            _properties.Add(0x9101, "EXIF Component Configuration");
            _properties.Add(0x9102, "EXIF Component Bites per pixel");
            _properties.Add(0x9201, "EXIF Shutter Speed");
            _properties.Add(0x9202, "EXIF Aperture");
            _properties.Add(0x9203, "EXIF Brightness");
            _properties.Add(0x9204, "EXIF Exposure Bias");
            _properties.Add(0x9205, "EXIF Maximum Aperture");
            _properties.Add(0x9206, "EXIF Subject Distance");
            _properties.Add(0x9207, "EXIF Metering Mode");
            _properties.Add(0x9208, "EXIF Light Source");
            _properties.Add(0x9209, "EXIF Flash");
            _properties.Add(0x920A, "EXIF Focal Length");

            // Further EXIF entries from 0x927C through 0xA302, added in three numeric blocks with
            // gaps between them.
            _properties.Add(0x927C, "EXIF Maker Note");
            _properties.Add(0x9286, "EXIF User Comment");
            _properties.Add(0x9290, "EXIF Date and Time Sub-second");
            _properties.Add(0x9291, "EXIF Date and Time Original Sub-second");
            _properties.Add(0x9292, "EXIF Date and Time Digitized Sub-second");
            _properties.Add(0xA000, "EXIF FlashPix Format Version");
            _properties.Add(0xA001, "EXIF Color Space");
            _properties.Add(0xA002, "EXIF Pixel X Dim");
            _properties.Add(0xA003, "EXIF Pixel Y Dim");
            _properties.Add(0xA004, "EXIF Related Wav");
            _properties.Add(0xA005, "EXIF Interoperability Information");

            _properties.Add(0xA20B, "EXIF Flash Energy");
            _properties.Add(0xA20C, "EXIF Spatial Frequency");
            _properties.Add(0xA20E, "EXIF Focal X Resolution");
            _properties.Add(0xA20F, "EXIF Focal Y Resolution");
            _properties.Add(0xA210, "EXIF Focal Resolution Unit");
            _properties.Add(0xA214, "EXIF Subject Location");
            _properties.Add(0xA215, "EXIF Exposure Index");
            _properties.Add(0xA217, "EXIF Sensing Method");

            _properties.Add(0xA300, "EXIF File Source");
            _properties.Add(0xA301, "EXIF Scene Type");
            _properties.Add(0xA302, "EXIF Color filter array (CFA) Geometric Pattern");

            // These 0x9C9B to 0x9C9F ids are added after the larger 0xA3xx ids. This is harmless
            // because dictionary lookup does not depend on the order in which keys were inserted.
            _properties.Add(0x9C9B, "Title");
            _properties.Add(0x9C9C, "Comments");
            _properties.Add(0x9C9D, "Author");
            _properties.Add(0x9C9E, "Keywords");
            _properties.Add(0x9C9F, "Subject");
        }

        /// <summary>
        /// Returns the label for a tag id, or "UNKNOWN" when the id is not in the table; it never
        /// returns null and never throws for a missing key. For example, 0x0112 gives
        /// "Orientation", while 0x1234 and any negative number give "UNKNOWN".
        /// </summary>
        public static string GetPropertyDescription(int propertyTag)
        {
            // TryGetValue always assigns its out argument, so this initial empty string is
            // overwritten on every path and never reaches the caller.
            string ret = string.Empty;
            // A miss sets ret to null rather than leaving the earlier value in place, which is why
            // the fallback below must assign a value explicitly.
            if (!_properties.TryGetValue(propertyTag, out ret))
            {
                // All unmapped ids share this one fixed text, so the result alone does not tell a
                // caller which id was missing.
                ret = "UNKNOWN";
            }
            // The returned string is the same stored instance for a given id, and .NET strings are
            // immutable, so callers cannot alter the table through it.
            return ret;
        }
    }
}
