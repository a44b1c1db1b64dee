using System;
using System.IO;
using System.Runtime.Serialization;
using CalneNia;
using Xunit;

namespace Deployer.Tests
{
    public class CalneNiaTests
    {
        [Fact]
        public void SourceDescriptorsRoundTripThroughDataContractAsSitePropertyBagStoresThem()
        {
            var key = Guid.NewGuid();
            var bag = new SourceXmlGeneratorCollection { { key, new FileSystemFileSourceXmlGenerator("FileSystem", @"C:\Docs\A.doc") } };
            var serializer = new DataContractSerializer(typeof(SourceXmlGeneratorCollection));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, bag);
            stream.Position = 0;
            var back = (SourceXmlGeneratorCollection)serializer.ReadObject(stream);

            var file = Assert.IsType<FileSystemFileSourceXmlGenerator>(back[key]);
            Assert.Equal(@"C:\Docs\A.doc", file.Url);
            Assert.True(file.IsSimilar(new FileSystemFileSourceXmlGenerator("filesystem", @"c:\docs\a.DOC")));
            Assert.False(file.IsSimilar(new FileSystemFileSourceXmlGenerator("FileSystem", @"C:\Docs\B.doc")));
            Assert.False(file.IsSimilar(new XmlFileSourceXmlGenerator()));
        }
    }
}
