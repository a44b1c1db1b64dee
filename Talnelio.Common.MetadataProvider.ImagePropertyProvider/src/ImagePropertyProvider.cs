/*
 * Public entry point that checks that a file exists and routes it by extension to one of two
 * metadata readers, passing on the configured timeout and returning the properties the reader
 * collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Talnelio.Common.MetadataProvider.ImagePropertyProvider
{
	/// <summary>
	/// Exception raised by the image readers; the params constructor runs String.Format, so msg
	/// must be a valid format string for args.
	/// </summary>
	public class TzImageMetaDataException : ApplicationException
	{
		public TzImageMetaDataException(String msg) : base(msg)
		{
		}

		public TzImageMetaDataException(String msg, params Object[] args) : base(String.Format(msg, args))
		{
		}
	}

	public class ImagePropertyProvider : IFilePropertyProvider
	{
		/// <summary>
		/// Passed unchanged to each reader as its Timeout; it stays 0 until SetTimeout is called.
		/// </summary>
		int _timeout;

		public IDictionary<Property, Object> GetProperties(String fileUrl)
		{
			if (!File.Exists(fileUrl))
				throw new FilePropertyProviderException(String.Format("File '{0}' does not exist.", fileUrl));
            // The extension test ignores case, so .JPG and .Jpeg also use the JPEG reader; every
            // other extension goes to the System.Drawing reader.
            if (fileUrl.ToLower().EndsWith(".jpg") || fileUrl.ToLower().EndsWith(".jpeg"))
                return GetPropertiesForJpeg(fileUrl);
            else
			    return GetPropertiesForImage(fileUrl);
		}
        private IDictionary<Property, Object> GetPropertiesForJpeg(String fileUrl)
        {
            JPEGMetaData imageMetadata = new JPEGMetaData(fileUrl);
            imageMetadata.Timeout = _timeout;
            imageMetadata.Process();
            return imageMetadata.Properties;
        }
        private IDictionary<Property, Object> GetPropertiesForImage(String fileUrl)
        {
            ImageMetaData imageMetadata = new ImageMetaData(fileUrl);
            imageMetadata.Timeout = _timeout;
            imageMetadata.Process();
            return imageMetadata.Properties;
        }
        public void SetOptions(XmlNode options)
        {
        }
        
        public void SetTimeout(Int32 value)
        {
            _timeout = value;
        }
	}
}
