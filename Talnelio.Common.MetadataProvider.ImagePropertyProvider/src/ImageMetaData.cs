/*
 * Reads a non-JPEG image through System.Drawing and fills the inherited property collection with
 * its size, resolution, optional page count and each property item it can decode. RunProcess opens
 * the file and adds the fixed entries. It then passes each PropertyItem to GetProperty, which
 * picks a formatter by the item's stored type and turns the raw bytes into text.
 * PropertyTagDescriptor then replaces coded values with words, and GetPropertyType chooses the
 * PropertyType. The formatters are static and read only the item's Value and Len, while _image is
 * set only while RunProcess holds the file open.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;
using Talnelio.Common;

namespace Talnelio.Common.MetadataProvider.ImagePropertyProvider
{
    internal class ImageMetaData : BaseFile
    {
        /// <summary>
        /// Holds the same Image as the using variable in RunProcess; it is disposed when that block
        /// ends, so it must not be read after RunProcess returns.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Decimal format for rationals: at least one digit after the point and at most five, so
        /// 72/1 gives 72.0 and 1/3 gives 0.33333.
        /// </summary>
        private const string DOUBLETYPE_FORMAT = "0.0####";
        /// <summary>
        /// Byte width of one value of each TIFF field type; the rational widths cover a four-byte
        /// numerator followed by a four-byte denominator.
        /// </summary>
        private const Int32 BYTEJUMP_SHORT = 2;
        private const Int32 BYTEJUMP_LONG = 4;
        private const Int32 BYTEJUMP_RATIONAL = 8;
        private const Int32 BYTEJUMP_SLONG = 4;
        private const Int32 BYTEJUMP_SRATIONAL = 8;

        public ImageMetaData(String file)
            : base(file) { }

        /// <summary>
        /// Maps numeric codes to readable text; GetProperty applies it to every decoded value
        /// before storing it.
        /// </summary>
        private readonly PropertyTagDescriptor _tagDescriptor = new PropertyTagDescriptor();

        /// <summary>
        /// Tells a formatter how to render bytes: FRACTION keeps rationals as fractions, BASE64 and
        /// ALLCHAR change Byte and Undefined output, and NO_OP or any other value keeps the default
        /// of hyphenated hex for bytes and decimals for rationals.
        /// </summary>
        public enum FormatInstruction
        {
            NO_OP,
            FRACTION,
            ALLCHAR,
            BASE64
        }

        /// <summary>
        /// Builds the timeout exception; the {0} in the message is filled with the file name by the
        /// exception's format constructor.
        /// </summary>
        protected override Exception GetTimeoutException()
        {
            return new TzImageMetaDataException(
                "ImageMetaData was aborted on file '{0}'. Timeout expired.", _fileName);
        }

        /// <summary>
        /// Loads the image and records properties into _properties; any failure is stored in
        /// _exception instead of being thrown, and entries added before the failure stay in place.
        /// </summary>
        protected override void RunProcess()
        {
            try
            {
                // The local and the field refer to one Image, and the using block disposes it once
                // all properties have been read.
                using (var image = _image = Image.FromFile(_fileName))
                {

                    _properties.Add(new Property("height", "Height", PropertyType.Integer, "EXIF"), _image.Height);
                    _properties.Add(new Property("width", "Width", PropertyType.Integer, "EXIF"), _image.Width);
                    _properties.Add(new Property("x-resolution", "X-Resolution", PropertyType.Integer, "EXIF"), _image.HorizontalResolution);
                    _properties.Add(new Property("y-resolution", "Y-Resolution", PropertyType.Integer, "EXIF"), _image.VerticalResolution);
                    // If GetFrameCount throws, as it may for a format without pages, the empty
                    // catch leaves that entry out and the property items are still read.
                    try
                    {
                        _properties.Add(
                            new Property("frame count", "Frame Count", PropertyType.Integer, "EXIF"),
                            _image.GetFrameCount(FrameDimension.Page)
                            );
                    }
                    catch
                    {
                    }
                    // Items are decoded one at a time; a failure in one item drops only that item,
                    // because GetProperty catches its own exceptions.
                    foreach (var propertyItem in _image.PropertyItems)
                    {
                        // Items with ids 20507 and 37500, and items that PropertyTags cannot
                        // describe, are skipped before any decoding.
                        if (propertyItem.Id == 20507 || propertyItem.Id == 37500 || 
                            PropertyTags.GetPropertyDescription(propertyItem.Id) == "UNKNOWN")
                            continue;
                        Property property; object value;

                        // Only items that decode successfully to a non-null, non-empty value are
                        // stored; an ASCII item holding only its terminator decodes to an empty
                        // string and is left out.
                        if (GetProperty(propertyItem, out property, out value) &&
                        value != null && 
                        !(value is String && value.ToString() == String.Empty) )
                            _properties.Add(property, value);
                    }
                }
            }
            catch (Exception ex)
            {
                _exception = ex;
                return;
            }

        }

        /// <summary>
        /// Decodes one PropertyItem into a Property and a value and returns true. Any exception
        /// while formatting, describing or parsing sets both outputs to null and returns false, so
        /// callers must check the result first.
        /// </summary>
        protected bool GetProperty(PropertyItem propertyItem, out Property property, out object value)
        {

            try
            {
                String decodedValue;
                var type = (PropertyTagType)propertyItem.Type;

                switch (type)
                {
                    case PropertyTagType.Byte:
                        {
                            // Byte items with ids 40091 to 40095 are decoded as UTF-16 text; every
                            // other Byte item becomes Base64 of the whole Value array.
                            if (propertyItem.Id >= 40091 && propertyItem.Id <= 40095)
                                decodedValue = FormatTagUnicode(propertyItem);
                            else
                                decodedValue = FormatTagByte(propertyItem, FormatInstruction.BASE64);

                            break;
                        }
                    case PropertyTagType.Short:
                        {
                            decodedValue = FormatTagShort(propertyItem);
                            break;
                        }
                    case PropertyTagType.SLong:
                        {
                            decodedValue = FormatTagSLong(propertyItem);
                            break;
                        }
                    case PropertyTagType.Long:
                        {
                            decodedValue = FormatTagLong(propertyItem);
                            break;
                        }
                    case PropertyTagType.ASCII:
                        {
                            decodedValue = FormatTagAscii(propertyItem);
                            break;
                        }
                    case PropertyTagType.Rational:
                        {
                            // Both rational types are passed FRACTION, so they are rendered
                            // through UFraction or Fraction rather than as decimals.
                            decodedValue = FormatTagRational(propertyItem, FormatInstruction.FRACTION);
                            break;
                        }
                    case PropertyTagType.SRational:
                        {
                            decodedValue = FormatTagSRational(propertyItem, FormatInstruction.FRACTION);
                            break;
                        }
                    default:
                        {
                            // Undefined and any unlisted type go through FormatTagUndefined: id
                            // 40960 is read as ASCII characters, and every other id becomes
                            // hyphenated hex such as 01-02-03-00.
                            if (propertyItem.Id == 40960)
                                decodedValue = FormatTagUndefined(propertyItem, FormatInstruction.ALLCHAR);
                            else
                                decodedValue = FormatTagUndefined(propertyItem, FormatInstruction.NO_OP);
                            break;
                        }
                }
                // The descriptor returns the decoded text unchanged unless the id has a code table
                // and the text matches one of its codes.
                value = _tagDescriptor.GetPropertyTagDescription(propertyItem.Id, decodedValue);
                var propType = GetPropertyType(propertyItem.Type);
                // Tag 0x132 is parsed in the form year:month:day hour:minute:second. The parsed
                // value has unspecified kind, so ToUniversalTime treats it as local time. The type
                // becomes Date even when parsing fails and the value stays a string.
                if (propertyItem.Id == 0x132)
                {
                    DateTime d = new DateTime();
                    if (DateTime.TryParseExact(value.ToString(), "yyyy:MM:dd' 'HH:mm:ss", null, DateTimeStyles.None, out d))
                        value = d.ToUniversalTime();
                    propType = PropertyType.Date;
                }
                // The key is the PropertyTag enum name for the id, or the number as text when the
                // enum has no such member; the label comes from PropertyTags and the source is
                // always EXIF.
                property = new Property(((PropertyTag)propertyItem.Id).ToString(), PropertyTags.GetPropertyDescription(propertyItem.Id), propType, "EXIF");
                return true;
            }
            catch (Exception)
            {
                property = null;
                value = null;
                return false;
            }


        }

        /// <summary>
        /// Maps a raw item type to the stored PropertyType: Short, Long and SLong become Float,
        /// Byte and ASCII become String, and Undefined, both rational types and every other type
        /// become Binary. This matches the text that GetProperty produces for Byte items, which is
        /// Base64 or UTF-16.
        /// </summary>
        protected static PropertyType GetPropertyType(Int16 type)
        {
            switch ((PropertyTagType)type)
            {
                case PropertyTagType.Short:
                case PropertyTagType.Long:
                case PropertyTagType.SLong:
                    return PropertyType.Float;
                case PropertyTagType.Byte:
                case PropertyTagType.ASCII:
                    return PropertyType.String;
                case PropertyTagType.Undefined:
                    return PropertyType.Binary;
                case PropertyTagType.Rational:
                case PropertyTagType.SRational:
                    return PropertyType.Binary;
                default:
                    return PropertyType.Binary;
            }
        }

        /// <summary>
        /// Base64 covers the whole Value array; the hex form covers Len bytes and separates each
        /// pair with a hyphen, so bytes 1, 2 and 255 give 01-02-FF.
        /// </summary>
        private static String FormatTagByte(PropertyItem proppertyItem, FormatInstruction formatInstructionuction)
        {
            return formatInstructionuction == FormatInstruction.BASE64 ? Convert.ToBase64String(proppertyItem.Value) : BitConverter.ToString(proppertyItem.Value, 0, proppertyItem.Len);
        }

        /// <summary>
        /// Drops the last byte, the NUL terminator of an ASCII value. A Len of 0 makes the count
        /// negative, GetString throws, and GetProperty drops the item.
        /// </summary>
        private static String FormatTagAscii(PropertyItem proppertyItem)
        {
            return new ASCIIEncoding().GetString(proppertyItem.Value, 0, proppertyItem.Len - 1);
        }

        /// <summary>
        /// Drops the last two bytes, one UTF-16 code unit of terminator; a Len below 2 throws in
        /// the same way.
        /// </summary>
        private static String FormatTagUnicode(PropertyItem proppertyItem)
        {
            return new UnicodeEncoding().GetString(proppertyItem.Value, 0, proppertyItem.Len - 2);
        }

        /// <summary>
        /// Reads one unsigned 16-bit value every two bytes and joins them with single spaces, so a
        /// Len of 6 holding 1, 2 and 3 gives 1 2 3 with no trailing space.
        /// </summary>
        private static String FormatTagShort(PropertyItem proppertyItem)
        {
            String retVal = "";
            for (Int32 i = 0; i < proppertyItem.Len; i += BYTEJUMP_SHORT)
            {
                UInt16 value = BitConverter.ToUInt16(proppertyItem.Value, i);
                retVal += value.ToString();
                if (i + BYTEJUMP_SHORT < proppertyItem.Len)
                    retVal += " ";
            }
            return retVal;
        }

        /// <summary>
        /// Same pattern as FormatTagShort, but with four-byte unsigned values.
        /// </summary>
        private static String FormatTagLong(PropertyItem proppertyItem)
        {
            String retVal = "";
            for (Int32 i = 0; i < proppertyItem.Len; i += BYTEJUMP_LONG)
            {
                UInt32 value = BitConverter.ToUInt32(proppertyItem.Value, i);
                retVal += value.ToString();
                if (i + BYTEJUMP_LONG < proppertyItem.Len)
                    retVal += " ";
            }
            return retVal;
        }

        /// <summary>
        /// Each eight-byte step reads a numerator and the denominator four bytes after it. In
        /// decimal mode a zero denominator yields 0 instead of a division, and 3/2 formats as 1.5.
        /// </summary>
        private static String FormatTagRational(PropertyItem proppertyItem, FormatInstruction formatInstruction)
        {
            String retVal = "";
            for (Int32 i = 0; i < proppertyItem.Len; i += BYTEJUMP_RATIONAL)
            {
                UInt32 numerator = BitConverter.ToUInt32(proppertyItem.Value, i);
                UInt32 denominator = BitConverter.ToUInt32(proppertyItem.Value, i + BYTEJUMP_LONG);
                if (formatInstruction == FormatInstruction.FRACTION)
                {
                    UFraction o = new UFraction(numerator, denominator);
                    retVal += o.ToString();
                }
                else
                {
                    Double value;
                    if (denominator == 0)
                        value = 0;
                    else
                        value = (Double)numerator / (Double)denominator;
                    retVal += value.ToString(DOUBLETYPE_FORMAT);
                }
                if (i + BYTEJUMP_RATIONAL < proppertyItem.Len)
                    retVal += " ";
            }
            return retVal;
        }

        /// <summary>
        /// ALLCHAR decodes all Len bytes as ASCII, keeping any trailing NUL; otherwise the bytes
        /// become hyphenated hex.
        /// </summary>
        private static String FormatTagUndefined(PropertyItem proppertyItem, FormatInstruction formatInstruction)
        {
            return formatInstruction == FormatInstruction.ALLCHAR ? new ASCIIEncoding().GetString(proppertyItem.Value, 0, proppertyItem.Len) : BitConverter.ToString(proppertyItem.Value, 0, proppertyItem.Len);
        }

        /// <summary>
        /// Signed four-byte counterpart of FormatTagLong, so negative values keep their minus sign.
        /// </summary>
        private static String FormatTagSLong(PropertyItem proppertyItem)
        {
            String retVal = "";
            for (Int32 i = 0; i < proppertyItem.Len; i += BYTEJUMP_SLONG)
            {
                Int32 value = BitConverter.ToInt32(proppertyItem.Value, i);
                retVal += value.ToString();
                if (i + BYTEJUMP_SLONG < proppertyItem.Len)
                    retVal += " ";
            }
            return retVal;
        }

        /// <summary>
        /// Signed counterpart of FormatTagRational that uses Fraction; in decimal mode -1/2 formats
        /// as -0.5.
        /// </summary>
        private static String FormatTagSRational(PropertyItem proppertyItem, FormatInstruction formatInstruction)
        {
            String retVal = "";
            for (Int32 i = 0; i < proppertyItem.Len; i += BYTEJUMP_SRATIONAL)
            {
                Int32 numerator = BitConverter.ToInt32(proppertyItem.Value, i);
                Int32 denominator = BitConverter.ToInt32(proppertyItem.Value, i + BYTEJUMP_SLONG);
                if (formatInstruction == FormatInstruction.FRACTION)
                {
                    Fraction o = new Fraction(numerator, denominator);
                    retVal += o.ToString();
                }
                else
                {
                    Double value;
                    if (denominator == 0)
                        value = 0;
                    else
                        value = (Double)numerator / (Double)denominator;
                    retVal += value.ToString(DOUBLETYPE_FORMAT);
                }
                if (i + BYTEJUMP_SRATIONAL < proppertyItem.Len)
                    retVal += " ";
            }
            return retVal;
        }
    }
}
