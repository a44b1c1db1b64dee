using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Talnelio.Common.EcmDM5Exporter;
using Talnelio.Common.EcmERoomExporter;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.XmlStore;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The eRoom and DM5 exporters, called the way the exporter wizard calls them (custom options set,
    /// Connect with the wizard's default credentials, then folders, items, downloads and ACLs), against
    /// the document systems' stand-ins reading a content folder.
    /// </summary>
    public class DM5ERoomExporterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dm5eroom-" + Guid.NewGuid().ToString("N"));

        public DM5ERoomExporterTests() { Directory.CreateDirectory(_dir); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EROOM_STANDIN_FOLDER", null);
            Environment.SetEnvironmentVariable("DM5_STANDIN_FOLDER", null);
            Directory.Delete(_dir, true);
        }

        /// <summary>The facility Sales with the room Plans: a member, and the folder Docs with two files.</summary>
        private void CreateRoom()
        {
            string room = Path.Combine(_dir, "eroom", "Sales", "Plans");
            Directory.CreateDirectory(Path.Combine(room, "Docs"));
            File.WriteAllText(Path.Combine(room, "members.txt"), "ann;Ann Lee;ann@example.com;Coordinator\n");
            File.WriteAllText(Path.Combine(room, "Docs", "a.txt"), "first");
            File.WriteAllText(Path.Combine(room, "Docs", "b.txt"), "second file");
            Environment.SetEnvironmentVariable("EROOM_STANDIN_FOLDER", Path.Combine(_dir, "eroom"));
        }

        [Fact]
        public void ERoomExportsARoomWithAFolderTwoFilesAndAMember()
        {
            CreateRoom();
            var exporter = new ERoomExporter();
            exporter.CustomOptions = new Talnelio.Common.EcmERoomExporter.CustomOptions { ExportFiles = true, ExportSecurity = true };
            try
            {
                Assert.True(exporter.Connect("", "", "", false));
                Folder facility = exporter.GetRootFolders().Single();
                Assert.Equal("Sales", facility.Name);
                Folder plans = exporter.GetSubFolders(facility).Single();
                Assert.Equal("Plans", plans.Name);

                AccessControlList acl = exporter.GetFolderACL(plans);
                var coordinators = (Group)exporter.GetEntityDetails(acl.Entries.First().EntityId);
                var ann = exporter.GetEntityDetails(coordinators.Users.Single());
                Assert.Equal("Ann Lee", ((User)ann).FullName);

                Folder docs = exporter.GetSubFolders(plans).Single();
                Assert.Equal("Docs", docs.Name);
                Item[] files = exporter.GetFolderItems(docs, null, false, -1);
                Assert.Equal(new[] { "a.txt", "b.txt" }, files.Select(f => f.Name).OrderBy(n => n).ToArray());

                string error;
                Item b = files.Single(f => f.Name == "b.txt");
                Assert.True(exporter.DownloadItem(docs, b, _dir, "b.out", out error), error);
                Assert.Equal("second file", File.ReadAllText(Path.Combine(_dir, "b.out")));

            }
            finally
            {
                exporter.Close();
            }
        }

        [Fact]
        public void TheExporterProgramExportsTheRoomWithItsRolesIntoTheERoomStore()
        {
            CreateRoom();
            using (var project = new XmlStoreProject())
            {
                var options = new Talnelio.Common.EcmERoomExporter.CustomOptions { ExportFiles = true, ExportSecurity = true };
                var store = project.ExportAndLoad<ERoomXmlInfoStore>("eRoom", project.Specification(options, "Sales/Plans"));
                var read = Assert.Single(store.Roots).AllDescendants.ToList();
                Assert.Equal(new[] { "Docs", "Plans", "a.txt", "b.txt" }, read.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
                var b = read.Single(i => i.Name == "b.txt");
                Assert.Equal("Plans/Docs/", b.Properties[b.PropertySet["itemPath"]]?.ToString());
                // The room's groups hold their roles on the room; Ann is a coordinator.
                var rights = store.InfoStoreSecurity[read.Single(i => i.Name == "Plans")];
                Assert.Equal(3, rights.Count);
                Assert.Contains(rights, e => e.Entity is Talnelio.Common.Security.Group g && g.Any(member => member.DisplayName == "Ann Lee") && e.AllowMask[0] != 0);
            }
        }

        [Fact]
        public void TheExporterProgramKeepsTheTextFieldsOfAFileAsText()
        {
            CreateRoom();
            using (var project = new XmlStoreProject())
            {
                var options = new Talnelio.Common.EcmERoomExporter.CustomOptions { ExportFiles = true };
                var read = Assert.Single(project.ExportAndLoad<ERoomXmlInfoStore>("eRoom", project.Specification(options, "Sales/Plans")).Roots).AllDescendants;
                var b = read.Single(i => i.Name == "b.txt");
                Assert.Equal("b.txt", b.Properties[b.PropertySet["title"]]?.ToString());
                Assert.Equal("Docs", b.Properties[b.PropertySet["parentFolderName"]]?.ToString());
                Assert.Equal("File", b.Properties[b.PropertySet["itemType"]]?.ToString());
                Assert.Equal("Sales/Plans/Docs/b.txt", b.Properties[b.PropertySet["Id"]]?.ToString());
            }
        }

        [Fact]
        public void ERoomRefusesToRunWhereNoERoomServerIsInstalled()
        {
            // The build registers eroom.Application in Mono's registry, as eRoom's client installation does; a
            // registry without it is a machine without eRoom.
            CreateRoom();
            using (var project = new XmlStoreProject())
            {
                var specification = project.Specification(new Talnelio.Common.EcmERoomExporter.CustomOptions(), "Sales/Plans");
                string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_dir, "registry"));
                try
                {
                    string tool = Path.Combine(Path.GetDirectoryName(typeof(ERoomXmlInfoStore).Assembly.Location), "Exporters", "eRoom", "TalnelioExporter.exe");
                    Assert.Equal(1, XmlStoreProject.RunExporter(tool, Path.Combine(project.Dir, "results.xml"), specification, out string errors));
                    Assert.Contains("eRoom Exporter can only be run on an eRoom server.", errors);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
                }
            }
        }
        [Fact]
        public void ERoomConnectFromTheCommandLineReturnsWhenTheServerCannotBeReached()
        {
            // No content folder: the stand-in's server manager cannot be created.
            Environment.SetEnvironmentVariable("EROOM_STANDIN_FOLDER", Path.Combine(_dir, "eroom"));
            var exporter = new ERoomExporter();
            exporter.CustomOptions = new Talnelio.Common.EcmERoomExporter.CustomOptions();
            var connect = System.Threading.Tasks.Task.Run(() => exporter.Connect("", "", "", true));
            // An unattended run has nobody to close a message box.
            Assert.True(connect.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(connect.Result);
        }

        /// <summary>A DM library database: one user, two documents with one version each.</summary>
        private void CreateDM5Library()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "dm5", "files"));
            File.WriteAllText(Path.Combine(_dir, "dm5", "files", "1.txt"), "budget text");
            File.WriteAllText(Path.Combine(_dir, "dm5", "files", "2.txt"), "minutes text");
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_dir, "dm5", "LEGAL.db") + ";Pooling=False;Enlist=False"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        "CREATE TABLE PEOPLE (SYSTEM_ID INTEGER, USER_ID TEXT, FULL_NAME TEXT, USER_PASSWORD TEXT);" +
                        "INSERT INTO PEOPLE VALUES (1, 'JSMITH', 'John Smith', 'secret');" +
                        "CREATE TABLE PROFILE (SYSTEM_ID INTEGER, DOCNUMBER INTEGER, DOCNAME TEXT, ABSTRACT TEXT, AUTHOR INTEGER, TYPIST INTEGER, LAST_EDITED_BY INTEGER, CREATION_DATE DATETIME, CREATION_TIME DATETIME, LAST_EDIT_DATE DATETIME, LAST_EDIT_TIME DATETIME, STATUS INTEGER, FORM_NAME TEXT);" +
                        "INSERT INTO PROFILE VALUES (11, 1, 'Budget', 'Yearly budget', 1, 1, 1, '2020-01-02 00:00:00', '1900-01-01 10:00:00', '2020-01-03 00:00:00', '1900-01-01 11:00:00', 0, 'DEF_PROF');" +
                        "INSERT INTO PROFILE VALUES (12, 2, 'Minutes', 'Board minutes', 1, 1, 1, '2020-02-02 00:00:00', '1900-01-01 10:00:00', '2020-02-03 00:00:00', '1900-01-01 11:00:00', 0, 'DEF_PROF');" +
                        "CREATE TABLE VERSIONS (DOCNUMBER INTEGER, VERSION_ID INTEGER, VERSION_LABEL TEXT, COMMENTS TEXT, LASTEDITDATE TEXT, TYPIST TEXT, AUTHOR TEXT, STATUS INTEGER);" +
                        "INSERT INTO VERSIONS VALUES (1, 101, '1', '', '2020-01-03', 'JSMITH', 'JSMITH', 0);" +
                        "INSERT INTO VERSIONS VALUES (2, 201, '1', '', '2020-02-03', 'JSMITH', 'JSMITH', 0);" +
                        "CREATE TABLE COMPONENTS (DOCNUMBER INTEGER, VERSION_ID INTEGER, PATH TEXT);" +
                        "INSERT INTO COMPONENTS VALUES (1, 101, 'files/1.txt');" +
                        "INSERT INTO COMPONENTS VALUES (2, 201, 'files/2.txt');";
                    command.ExecuteNonQuery();
                }
            }
            Environment.SetEnvironmentVariable("DM5_STANDIN_FOLDER", Path.Combine(_dir, "dm5"));
        }

        [Fact]
        public void DM5ExportsALibraryWithTwoDocumentsAndTheirProfiles()
        {
            CreateDM5Library();
            var exporter = new DM5Exporter();
            exporter.CustomOptions = new Talnelio.Common.EcmDM5Exporter.CustomOptions { LibraryName = "LEGAL", Username = "JSMITH", Password = "secret" };
            try
            {
                bool connected = exporter.Connect("", "", "", false);
                string message;
                exporter.TestConnection(out message);
                Assert.True(connected, message);
                Folder library = exporter.GetRootFolders().Single(f => f.Name == "Library");
                Item[] documents = exporter.GetFolderItems(library, null, false, -1);
                Assert.Equal(new[] { "Budget.txt", "Minutes.txt" }, documents.Select(d => d.Name).OrderBy(n => n).ToArray());

                Item minutes = documents.Single(d => d.Name == "Minutes.txt");
                Assert.Equal("Board minutes", minutes.GetPropertyValue(minutes.PropertySet.GetPropertyById("ABSTRACT")));
                string error;
                Assert.True(exporter.DownloadItem(library, minutes, _dir, "minutes.out", out error), error);
                Assert.Equal("minutes text", File.ReadAllText(Path.Combine(_dir, "minutes.out")));

            }
            finally
            {
                exporter.Close();
            }
        }

        [Fact]
        public void DM5ExportsTheValueOfAChoiceColumnWhoseItemsAreAPlainList()
        {
            CreateDM5Library();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_dir, "dm5", "LEGAL.db") + ";Pooling=False;Enlist=False"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        "ALTER TABLE PROFILE ADD COLUMN CLIENT TEXT;" +
                        "UPDATE PROFILE SET CLIENT = 'Globex' WHERE DOCNUMBER = 2;" +
                        "CREATE TABLE DOCSCOLUMN (COLNAME TEXT, OBJECTTYPE TEXT, FORMAT TEXT, OBJECTITEMS TEXT);" +
                        "INSERT INTO DOCSCOLUMN VALUES ('CLIENT', 'COMBOBOX', NULL, 'Acme|Globex');";
                    command.ExecuteNonQuery();
                }
            }
            var exporter = new DM5Exporter();
            exporter.CustomOptions = new Talnelio.Common.EcmDM5Exporter.CustomOptions { LibraryName = "LEGAL", Username = "JSMITH", Password = "secret" };
            try
            {
                Assert.True(exporter.Connect("", "", "", false));
                Folder library = exporter.GetRootFolders().Single(f => f.Name == "Library");
                Item minutes = exporter.GetFolderItems(library, null, false, -1).Single(d => d.Name == "Minutes.txt");
                Assert.Equal("Globex", minutes.GetPropertyValue(minutes.PropertySet.GetPropertyById("CLIENT")));
            }
            finally
            {
                exporter.Close();
            }
        }

        [Fact]
        public void TheExporterProgramExportsTheLibraryIntoTheDMStore()
        {
            CreateDM5Library();
            using (var project = new XmlStoreProject())
            {
                var options = new Talnelio.Common.EcmDM5Exporter.CustomOptions { LibraryName = "LEGAL", Username = "JSMITH", Password = "secret" };
                var read = Assert.Single(project.ExportAndLoad<DM5XmlInfoStore>("DM", project.Specification(options, "Library")).Roots).AllDescendants.ToList();
                Assert.Equal(new[] { "Budget.txt", "Library", "Minutes.txt" }, read.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
                var minutes = read.Single(i => i.Name == "Minutes.txt");
                Assert.Equal("Board minutes", minutes.Properties[minutes.PropertySet["ABSTRACT"]]?.ToString());
            }
        }

        [Fact]
        public void DM5RefusesAWrongPassword()
        {
            CreateDM5Library();
            var exporter = new DM5Exporter();
            exporter.CustomOptions = new Talnelio.Common.EcmDM5Exporter.CustomOptions { LibraryName = "LEGAL", Username = "JSMITH", Password = "wrong" };

            Assert.False(exporter.Connect("", "", "", false));
            string message;
            Assert.False(exporter.TestConnection(out message));
            Assert.Equal("Failed to login. Please check the username and password", message);
        }
    }
}
