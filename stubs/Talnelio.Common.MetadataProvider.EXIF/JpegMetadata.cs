// Stand-in for the JPEG metadata library (iterator API) that 036's JPEGMetaData calls:
// only the called members, reading through the MetadataExtractor package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talnelio.Common.MetadataProvider.EXIF.drew.metadata;

namespace Talnelio.Common.MetadataProvider.EXIF.drew.metadata
{
    public class MetadataException : Exception
    {
        public MetadataException(string message, Exception inner) : base(message, inner) { }
    }

    public class Metadata
    {
        private readonly IList<Directory> _directories;

        internal Metadata(IList<Directory> directories)
        {
            _directories = directories;
        }

        public IEnumerator<Directory> GetDirectoryIterator()
        {
            return _directories.GetEnumerator();
        }
    }

    public class Directory
    {
        private readonly MetadataExtractor.Directory _directory;

        internal Directory(MetadataExtractor.Directory directory)
        {
            _directory = directory;
        }

        public IEnumerator<Tag> GetTagIterator()
        {
            return _directory.Tags.Select(t => new Tag(_directory, t)).GetEnumerator();
        }
    }

    public class Tag
    {
        private readonly MetadataExtractor.Directory _directory;
        private readonly MetadataExtractor.Tag _tag;

        internal Tag(MetadataExtractor.Directory directory, MetadataExtractor.Tag tag)
        {
            _directory = directory;
            _tag = tag;
        }

        public string GetTagName()
        {
            return _tag.Name;
        }

        public string GetDescription()
        {
            try
            {
                return _tag.Description;
            }
            catch (Exception ex)
            {
                throw new MetadataException("Failed describing tag " + _tag.Name, ex);
            }
        }

        public object GetTagObject()
        {
            return _directory.GetObject(_tag.Type);
        }
    }
}

namespace Talnelio.Common.MetadataProvider.EXIF.drew.imaging.jpg
{
    public class JpegProcessingException : Exception
    {
        public JpegProcessingException(string message, Exception inner) : base(message, inner) { }
    }

    public static class JpegMetadataReader
    {
        public static Metadata ReadMetadata(FileInfo file)
        {
            try
            {
                using (var stream = file.OpenRead())
                    return new Metadata(MetadataExtractor.Formats.Jpeg.JpegMetadataReader.ReadMetadata(stream)
                        .Select(d => new drew.metadata.Directory(d)).ToList());
            }
            catch (MetadataExtractor.ImageProcessingException ex)
            {
                throw new JpegProcessingException(ex.Message, ex);
            }
        }
    }
}
