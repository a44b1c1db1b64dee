using System;
using System.Linq;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.XmlStore;
using Xunit;

namespace Deployer.Tests
{
    public class XmlStoreTests : IDisposable
    {
        private readonly XmlStoreProject _project = new XmlStoreProject();

        public void Dispose()
        {
            _project.Dispose();
        }

        private const string Export = @"<exportData connection='http://localhost/wiki' fullDownload='false'>
  <ecm type='Confluence'/>
  <properties>
    <property id='title' title='Title' type='ShortText'/>
    <property id='author' title='Author' type='User'/>
    <property id='status' title='Status' type='Choice'><choices><choice>Draft</choice><choice>Final</choice></choices></property>
    <property id='tags' title='Tags' type='MultipleChoice'><choices><choice>red</choice><choice>blue</choice></choices></property>
    <property id='shape' title='Shape' type='Polygon'/>
  </properties>
  <propertySets>
    <propertySet name='Space' forFolder='true'><properties><property id='title' isDisplayName='true'/></properties></propertySet>
    <propertySet name='Page' forFolder='false'><properties><property id='title' isDisplayName='true'/><property id='author'/><property id='status'/><property id='tags'/><property id='shape'/></properties></propertySet>
  </propertySets>
  <folders>
    <folder name='Team' href='http://localhost/wiki/team' propertySet='Space'>
      <propertySets><propertySet ref='Page'/></propertySets>
      <properties><property ref='title'>Team space</property></properties>
    </folder>
  </folders>
  <documents>
    <document name='Home.html' folderRef='http://localhost/wiki/team' href='http://localhost/wiki/team/home' propertySet='Page'>
      <properties><property ref='title'>Home</property><property ref='author'>ann</property><property ref='status'>Final</property>
        <property ref='tags'><val>red</val><val>blue</val></property><property ref='shape'>square</property></properties>
    </document>
    <document name='Readme.txt' href='http://localhost/wiki/readme' propertySet='Page'/>
    <document name='Lost.txt' folderRef='http://localhost/wiki/gone' href='http://localhost/wiki/gone/lost' propertySet='Page'/>
  </documents>
</exportData>";

        [Fact]
        public void AnExportIsReadIntoTheStoreWithItsItemsAndProperties()
        {
            var store = _project.Load<ConfluenceXmlInfoStore>("Wiki", Export);

            var root = Assert.Single(store.Roots);
            Assert.Equal("Wiki", root.Name);
            // A document without a folder is the root's; one whose folder the export lacks is left out.
            Assert.Equal(new[] { "Home.html", "Readme.txt", "Team" }, root.AllDescendants.Select(i => i.Name).OrderBy(n => n).ToArray());
            var page = root.AllDescendants.Single(i => i.Name == "Home.html");
            Assert.Equal("Page", page.PropertySet.Name);
            Assert.Equal("ann", page.Properties[page.PropertySet["author"]]?.ToString());
            Assert.Equal("Final", page.Properties[page.PropertySet["status"]]?.ToString());
            Assert.Equal("http://localhost/wiki/team/home", page.Properties[page.PropertySet["href"]]?.ToString());
            // A multiple choice keeps every value; a type the Deployer does not know is read as short text.
            Assert.Equal(new[] { "red", "blue" }, (string[])page.Properties[page.PropertySet["tags"]]);
            Assert.Equal(PropertyType.ShortText, page.PropertySet["shape"].PropertyType);
            Assert.Equal("square", page.Properties[page.PropertySet["shape"]]?.ToString());
        }
    }
}
