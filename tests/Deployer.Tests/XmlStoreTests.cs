using System;
using System.IO;
using System.Linq;
using Talnelio.Common.Db;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.XmlStore;
using Xunit;

namespace Deployer.Tests
{
    public class XmlStoreTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tdx-" + Guid.NewGuid().ToString("N"));

        private static readonly string Bin = Path.GetDirectoryName(typeof(XmlInfoStore).Assembly.Location);
        private readonly string _schemas = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "XML Schema");
        private readonly bool _copiedSchemas;

        public XmlStoreTests()
        {
            Directory.CreateDirectory(_dir);
            // The reader validates an export against the schemas beside the program's exe; under
            // the test runner that exe is the runner, so they are put beside it for the test.
            if (!Directory.Exists(_schemas))
            {
                Directory.CreateDirectory(_schemas);
                foreach (var xsd in Directory.GetFiles(Path.Combine(Bin, "XML Schema")))
                    File.Copy(xsd, Path.Combine(_schemas, Path.GetFileName(xsd)));
                _copiedSchemas = true;
            }
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
            if (_copiedSchemas)
                Directory.Delete(_schemas, true);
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

        // A project database holding the XML store's tables (063's Db/XmlStore.sql); the project
        // class itself (061's DEProject) is not in the build yet, so its base stands for it.
        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        // The licence gate stands before this point: a licensed project adds the store by its type.
        private XmlInfoStore NewStore<T>(InfoStoreLocation location) where T : XmlInfoStore
        {
            var file = Path.Combine(_dir, "project.tde");
            System.Data.SQLite.SQLiteConnection.CreateFile(file);
            var db = DbBoundaryUtils.GetDbBoundary(file, null, DbBoundaryUtils.BackEndDbType.SqLite);
            db.ExecuteNonQuery(db.CreateDataCommand(File.ReadAllText(Path.Combine(Bin, "Db", "XmlStore.sql"))));
            return (XmlInfoStore)new Project(file, db).AddStore(typeof(T), location);
        }

        [Fact]
        public void AnExportIsReadIntoTheStoreWithItsItemsAndProperties()
        {
            var tdx = Path.Combine(_dir, "exportData.tdx");
            File.WriteAllText(tdx, Export);
            var store = NewStore<ConfluenceXmlInfoStore>(InfoStoreLocation.Source);

            var command = new LoadXmlFileCommand(store, "Wiki", tdx, false);
            Assert.True(command.Execute(), command.Exception?.ToString());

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
