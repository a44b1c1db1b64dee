using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Talnelio.Common.MetadataProvider;
using Talnelio.Common.MetadataProvider.CSVProvider;
using Talnelio.Common.MetadataProvider.ImagePropertyProvider;
using Talnelio.Common.MetadataProvider.OpenXmlPropertyProvider;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>The file-property providers, created and set up the way FilePropertyProviderManager does.</summary>
    public class MetadataProviderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mdp-" + Guid.NewGuid().ToString("N"));

        public MetadataProviderTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        private static object ValueOf(IDictionary<Property, object> props, string name)
        {
            return props.Where(p => p.Key.Name == name).Select(p => p.Value).SingleOrDefault();
        }

        [Fact]
        public void CsvProviderGivesTheColumnsOfTheItemsRowUnderItsRoot()
        {
            var item = Path.Combine(_dir, "report.txt");
            File.WriteAllText(item, "x");
            var csv = Path.Combine(_dir, "meta.csv");
            File.WriteAllText(csv, "PATH,Title,Owner\n" + item + ",Quarterly,\n" + Path.Combine(_dir, "other.txt") + ",Other,Ann\n");
            var doc = new XmlDocument();
            doc.LoadXml($"<Options><Option Key=\"CSVFile\" Root=\"{_dir}\" File=\"{csv}\" /></Options>");
            IFilePropertyProvider provider = new CSVProvider();
            provider.SetOptions(doc.DocumentElement);

            var props = provider.GetProperties(item);

            Assert.Equal("Quarterly", ValueOf(props, "Title"));
            Assert.Null(ValueOf(props, "Owner"));   // an empty cell adds no property
            Assert.Empty(provider.GetProperties(Path.Combine(Path.GetTempPath(), "elsewhere.txt")));
        }

        [Fact]
        public void ImageProviderReadsTheExifTagsOfAJpeg()
        {
            var file = Path.Combine(_dir, "photo.jpg");
            File.WriteAllBytes(file, JpegWithMake("TestCam"));
            IFilePropertyProvider provider = new ImagePropertyProvider();
            provider.SetTimeout(10000);

            var props = provider.GetProperties(file);

            Assert.Equal("TestCam", ValueOf(props, "Make"));
            Assert.Throws<FilePropertyProviderException>(() => provider.GetProperties(Path.Combine(_dir, "missing.jpg")));
        }

        [Fact]
        public void OpenXmlProviderReadsTheCorePropertiesOfADocument()
        {
            var file = Path.Combine(_dir, "plan.docx");
            using (var document = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("plan")))));
                document.PackageProperties.Title = "Migration plan";
                document.PackageProperties.Creator = "Ann";
            }
            IFilePropertyProvider provider = new OpenXmlPropertyProvider();
            provider.SetTimeout(10000);

            var props = provider.GetProperties(file);

            Assert.Equal("Migration plan", ValueOf(props, "title"));
            Assert.Equal("Ann", ValueOf(props, "creator"));
        }

        /// <summary>A JPEG holding only an Exif segment with the camera make (tag 0x010F).</summary>
        private static byte[] JpegWithMake(string make)
        {
            var text = System.Text.Encoding.ASCII.GetBytes(make + "\0");
            var tiff = new List<byte> { 0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00, 0x01, 0x00, 0x0F, 0x01, 0x02, 0x00 };
            tiff.AddRange(BitConverter.GetBytes(text.Length));
            tiff.AddRange(BitConverter.GetBytes(26));
            tiff.AddRange(new byte[4]);
            tiff.AddRange(text);
            var app1 = new List<byte>(System.Text.Encoding.ASCII.GetBytes("Exif\0\0"));
            app1.AddRange(tiff);
            var jpeg = new List<byte> { 0xFF, 0xD8, 0xFF, 0xE1, (byte)((app1.Count + 2) >> 8), (byte)(app1.Count + 2) };
            jpeg.AddRange(app1);
            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }
    }
}
