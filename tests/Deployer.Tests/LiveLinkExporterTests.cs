using System;
using System.IO;
using System.Linq;
using System.Xml;
using com.opentext.api;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmLiveLinkExporter;
using Talnelio.DE2.XmlStore;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The LiveLink exporter driven as the exporter wizard drives it (custom options from the options
    /// parser, Connect, root folders, sub-folders, items, downloads), against the LiveLink API stand-in
    /// serving a content folder.
    /// </summary>
    public class LiveLinkExporterTests : IDisposable
    {
        private readonly string _content = Path.Combine(Path.GetTempPath(), "llcontent-" + Guid.NewGuid().ToString("N"));

        public LiveLinkExporterTests()
        {
            string folder = Path.Combine(_content, "Projects");
            Directory.CreateDirectory(Path.Combine(folder, "plan.txt.versions"));
            File.WriteAllText(Path.Combine(folder, "plan.txt.versions", "1.txt"), "plan, first draft");
            File.WriteAllText(Path.Combine(folder, "plan.txt"), "plan, final");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "notes");
            File.WriteAllText(Path.Combine(folder, "plan.txt.meta"), "Owner=jdoe\nRights=Owner:16777215;Readers:36865");
            File.WriteAllText(Path.Combine(_content, "Users.txt"), "1001;jdoe;John;Doe;jdoe@example.com\n1002;admin;;;\n");
            File.WriteAllText(Path.Combine(_content, "Groups.txt"), "2001;Readers;jdoe\n");
            Environment.SetEnvironmentVariable(LLSession.ContentFolderVariable, _content);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(LLSession.ContentFolderVariable, null);
            Directory.Delete(_content, true);
        }

        private static LiveLinkAPIExporter Exporter(string server, string elements = "")
        {
            var doc = new XmlDocument();
            doc.LoadXml("<CustomOptions WebServer='" + server + "' WebPort='2099' WebUsername='admin' WebPassword='secret'"
                + " WebFullCGIUrl='http://localhost/livelink/llisapi.dll' UseHTTPTunneling='false' UseProxy='false'"
                + " ExportVersions='true' ExportSecurity='true' ExportPersonalWorkspaces='false' ExportCategories='false'>" + elements + "</CustomOptions>");
            return new LiveLinkAPIExporter { CustomOptions = new CustomOptionsParser().GetCustomOptions(doc.DocumentElement) };
        }

        [Fact]
        public void ExportsAFolderTreeWithTwoDocumentsAndAVersion()
        {
            var exporter = Exporter("localhost");
            Assert.True(exporter.Connect("localhost", "admin", "secret", true));
            Folder root = exporter.GetRootFolders().Single();
            Folder projects = exporter.GetSubFolders(root).Single();
            Assert.Equal("Projects", projects.Name);

            Item[] items = exporter.GetFolderItems(projects, null, false, -1);
            Assert.Equal(new[] { "notes.txt", "plan.txt" }, items.Select(i => i.Name).Distinct().OrderBy(n => n).ToArray());
            var plan = items.OfType<Document>().Where(d => d.Name == "plan.txt").ToList();
            Assert.Equal(2, plan.Count);

            string dest = Path.Combine(_content, "out");
            Directory.CreateDirectory(dest);
            foreach (var version in plan)
            {
                string error;
                Assert.True(exporter.DownloadItem(projects, version, dest, "plan-" + version.Version + ".txt", out error), error);
            }
            Assert.Equal(new[] { "plan, final", "plan, first draft" },
                Directory.GetFiles(dest).Select(File.ReadAllText).OrderBy(t => t).ToArray());

            AccessControlList acl = exporter.GetItemACL(plan[0]);
            Assert.Contains(acl.Entries, e => e.EntityId == "2001" && e.IsGroup && e.PermissionMask == 36865);
            Assert.Empty(exporter.ExecutionReport.ErrorEntries);

        }

        [Fact]
        public void TheExporterProgramExportsTheFolderIntoTheLiveLinkStore()
        {
            using (var project = new XmlStoreProject())
            {
                var options = Exporter("localhost").CustomOptions;
                var store = project.ExportAndLoad<LiveLinkXmlInfoStore>("LiveLink", project.Specification(options, "Enterprise/Projects", "localhost", "admin", "secret"));
                var read = Assert.Single(store.Roots).AllDescendants.ToList();
                Assert.Equal(new[] { "Projects", "notes.txt", "plan.txt" }, read.Select(i => i.Name).Distinct().OrderBy(n => n, StringComparer.Ordinal));
                var notes = read.Single(i => i.Name == "notes.txt");
                Assert.Equal("2002", notes.Properties[notes.PropertySet["liveLinkId"]]?.ToString());
            }
        }

        [Fact]
        public void SavedOptionsWithoutGenerationsAreReadBackWithoutGenerations()
        {
            var saved = new XmlDocument();
            saved.LoadXml(Talnelio.Common.Utils.SerializeToXml(new CustomOptions { ExportGeneration = false }));
            Assert.False(((CustomOptions)new CustomOptionsParser().GetCustomOptions(saved.DocumentElement)).ExportGeneration);
        }

        [Fact]
        public void AnAdditionalRootWithOneBracedSubFolderIsAccepted()
        {
            // The Enterprise workspace (2000), of which only its sub-folder Projects.
            var exporter = Exporter("localhost", "<AdditionalRootFolders><string>[2000]/{Projects}</string></AdditionalRootFolders>");
            Assert.True(exporter.Connect("localhost", "admin", "secret", true), exporter.DirectRootErrorMessage);
            Assert.True(exporter.IsDirectRootValid);
            Assert.Equal(new[] { "2000" }, exporter.GetDirectRoots());
        }

        [Fact]
        public void AnEmptyServerNameIsRefusedWithTheExportersMessage()
        {
            var exporter = Exporter("");
            Assert.False(exporter.Connect("", "admin", "secret", true));
            Assert.Contains(exporter.ExecutionReport.ErrorEntries, e => e.Description == "Failed to connect to server: ':2099'");
            string message;
            Assert.False(exporter.TestConnection(out message));
            Assert.Equal(new InvalidOperationException().Message, message);
        }

        [Fact]
        public void TheSecurityEntitiesCacheWithoutItsConfiguredDatabaseIsRefused()
        {
            // This test host's configuration names no exporterUserCacheDB connection string.
            var refusal = Assert.Throws<Exception>(() => new SqlCeDbEntitesCache());
            Assert.Equal("Failed to initialize the SqlCeDatabase.", refusal.Message);
        }

        [Fact]
        public void SavedOptionsWithoutGenerationsAsFilesAreReadBackWithoutThem()
        {
            var saved = new XmlDocument();
            saved.LoadXml(Talnelio.Common.Utils.SerializeToXml(new CustomOptions { ExportGenerationAsFiles = false }));
            Assert.False(((CustomOptions)new CustomOptionsParser().GetCustomOptions(saved.DocumentElement)).ExportGenerationAsFiles);
        }
    }
}
