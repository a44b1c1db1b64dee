/*
 * Reads JPEG metadata with JpegMetadataReader, stores every described tag, and then adds the XMP
 * properties of the same file. Each tag's object type suggests a PropertyType, which is kept only
 * if the description text parses as that type. The stored value is always that text unless it
 * parses as a date. A read failure ends the run with a log entry and no properties, while an XMP
 * failure is logged after all EXIF entries have been added.
 */
using System;
using System.Globalization;
using System.IO;
using Talnelio.Common;
using Talnelio.Common.MetadataProvider.EXIF.drew.imaging.jpg;
using Talnelio.Common.MetadataProvider.EXIF.drew.metadata;

namespace Talnelio.Common.MetadataProvider.ImagePropertyProvider
{
    internal class JPEGMetaData : BaseFile
    {
        public JPEGMetaData(String file) : base(file)
        {
        }

        

        /// <summary>
        /// Builds the timeout exception; its message names the file through the format constructor.
        /// </summary>
        protected override Exception GetTimeoutException()
        {
            return new TzImageMetaDataException("JPEGMetaGata was aborted on file '{0}'. Timeout expired.", _fileName);
        }

        protected override void RunProcess()
        {
            Metadata metadata;
            
            try
            {
                // Only JpegProcessingException is caught here; any other exception from the reader
                // leaves this method.
                metadata = JpegMetadataReader.ReadMetadata(new FileInfo(_fileName));
            }
            catch (JpegProcessingException ex)
            {
                Log.WriteLine(LogLevel.Error, string.Format("Failed Reading Metadata properties of the image file '{0}'", _fileName), ex);
                return;
            }

            var directories = metadata.GetDirectoryIterator();
            while (directories.MoveNext())
            {
                var tagIterator = directories.Current.GetTagIterator();
                while (tagIterator.MoveNext())
                {
                    
                    var tag = tagIterator.Current;
                    var tagName = tag.GetTagName();
                    // Tags whose name begins with unknown in any case are skipped, and so is a tag
                    // whose description throws MetadataException or comes back null or empty.
                    if (tagName.ToLower().StartsWith("unknown"))
                        continue;

                    String decodedValue;
                    try
                    {
                        decodedValue = tag.GetDescription();
                        
                    }
                    catch (MetadataException)
                    {
                        decodedValue = null;
                    }
                    if (String.IsNullOrEmpty(decodedValue))
                        continue;

                    var val = (Object)decodedValue;
                    PropertyType type;
                    try
                    {
                        // A null tag object, or any failure while reading it, falls back to
                        // String.
                        type = tag.GetTagObject() != null ? GetPropertyType(tag.GetTagObject().GetType()) : PropertyType.String;
                    }
                    catch
                    {
                        type = PropertyType.String;
                    }

                    
                    // Each typed value is checked against its text: if a description such as 72
                    // dots per inch cannot parse as Int64, Double or Boolean, the type drops to
                    // String. The value stays the text either way, and Double.TryParse follows the
                    // current culture's decimal separator.
                    if (type == PropertyType.Integer)
                    {
                        long l;
                        if (!Int64.TryParse(decodedValue, out l))
                            type = PropertyType.String;
                    }
                    else if (type == PropertyType.Float)
                    {
                        Double d;
                        if (!Double.TryParse(decodedValue, out d))
                            type = PropertyType.String;
                    }
                    else if (type == PropertyType.Boolean)
                    {
                        Boolean b;
                        if (!Boolean.TryParse(decodedValue, out b))
                            type = PropertyType.String;
                    }
                    else if (type == PropertyType.Date ||
                        (type == PropertyType.String &&
                        (String.Compare(tagName, "Date/Time", true) == 0 ||
                        String.Compare(tagName, "Date/Time Digitized", true) == 0 ||
                        String.Compare(tagName, "Date/Time Original", true) == 0
                        )))
                    {
                        DateTime d = new DateTime();
                        if (DateTime.TryParseExact(decodedValue, "yyyy:MM:dd' 'HH:mm:ss", null, DateTimeStyles.None, out d))
                            val = d.ToUniversalTime();
                        type = val is DateTime ? PropertyType.Date : PropertyType.String;
                        
                    }
                    // Name and label are both the tag name, and the source is EXIF.
                    _properties.Add(new Property(tagName,
                                                 tagName,
                                                 type, 
                                                 "EXIF"), val);
                    decodedValue = null;
                    tagName = null;

                }
            }
            //xmpproperties
            try
            {
                // XMP keys starting with Date, compared case-sensitively, get the same date
                // parsing and are stored as UTC dates; all other keys are stored as strings, and
                // the source is XMP.
                foreach (var prop in ImageXmpMetadataReader.GetXmpProperties(_fileName))
                {
                        DateTime d = new DateTime();
                        if (prop.Key.StartsWith("Date") &&
                            DateTime.TryParseExact(prop.Value, "yyyy:MM:dd' 'HH:mm:ss", null, DateTimeStyles.None, out d))
                        {
                            d = d.ToUniversalTime();
                            _properties.Add(new Property(prop.Key, prop.Key, PropertyType.Date, "XMP"), d);
                        }
                        else
                        {
                            _properties.Add(new Property(prop.Key, prop.Key, PropertyType.String, "XMP"), prop.Value);
                        }
                    
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, string.Format("Failed loading XMP properties of the image file '{0}'", _fileName), ex);
            }

        }
        /// <summary>
        /// Maps the tag object's CLR type: Boolean, DateTime, Single or Double, and the three
        /// signed integer widths get their own types; anything else, including arrays and unsigned
        /// types, is String.
        /// </summary>
        protected static PropertyType GetPropertyType(System.Type type)
        {
            if (type == typeof(System.Boolean)) return PropertyType.Boolean;
            else if (type == typeof(System.DateTime)) return PropertyType.Date;
            else if (type == typeof(System.Single) || type == typeof(System.Double)) return PropertyType.Float;
            else if (type == typeof(System.Int32) || type == typeof(System.Int64) || type == typeof(System.Int16)) return PropertyType.Integer;
            else return PropertyType.String;
        }
    }
}
