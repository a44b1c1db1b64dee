using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SPS2001StandIn;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.XmlStore;
using Xunit;

namespace Deployer.Tests
{
    // 049/063: the SharePoint 2001 export (two documents with properties, one with two categories, two versions with
    // their comments and a property in the workspace's own namespace, in a folder and its sub-folder), run by the store's export command as the program runs it once the
    // source dialog is answered, against the SharePoint Portal Server 2001 stand-in serving the sample
    // workspace (stubs/SPS2001StandIn/SampleWorkspaces, which PKMCDO's stand-in reads too, copied as Sales and as "Verkauf Süd"
    // with its documents folder "Dokumente Süd"), read back into the store.
    public class SPS2001ExportTests : IDisposable
    {
        private readonly XmlStoreProject _project = new XmlStoreProject();
        private readonly SPS2001Server _server;
        private readonly string _url;

        public SPS2001ExportTests()
        {
            string sample = Path.Combine(Path.GetDirectoryName(typeof(SPS2001Server).Assembly.Location), "SPS2001Workspaces");
            string workspaces = Path.Combine(_project.Dir, "workspaces");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
                foreach (string copy in new[] { "Sales", "Verkauf Süd" }.Select(w => workspaces + file.Substring(sample.Length).Replace("Sales", w).Replace("Documents", w == "Sales" ? "Documents" : "Dokumente Süd")))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            Environment.SetEnvironmentVariable("SPS2001_WORKSPACE_FOLDER", workspaces);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _server = new SPS2001Server(_url, workspaces);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            Environment.SetEnvironmentVariable("SPS2001_WORKSPACE_FOLDER", null);
            _project.Dispose();
        }

        [Theory]
        [InlineData("Sales", "Documents")]
        [InlineData("Verkauf Süd", "Dokumente Süd")]
        public void TheExportCommandExportsAWorkspaceFolderThatTheStoreReadsBack(string workspace, string folder)
        {
            var store = _project.NewStore<SPS2001XmlInfoStore>();
            Assert.Equal(typeof(StartExportSharePoint2001Command), store.ExportStartCommand);

            string destination = Path.Combine(_project.Dir, "export");
            var source = new SPS2001SourceInfo(destination, _url + workspace, folder, "", "", null, null);
            var export = new ExportSharePoint2001Command(new SPS2001XmlStoreExporter(), source);
            Assert.True(export.Execute(), string.Join("\n", export.ExecutionReport.Entries.Select(e => e.Description)));
            Assert.Equal(ExecutionReportResult.Success, export.ExecutionReport.ExecutionResult);
            Assert.Equal("The plan for next year.\n", File.ReadAllText(Path.Combine(destination, "FileStore", folder, "Team Plans", "Plan.txt")));
            // The report's two versions are downloaded, each under a name of its own.
            Assert.Equal(new[] { "Quarterly figures, first draft.\n", "Quarterly figures.\n" },
                Directory.GetFiles(Path.Combine(destination, "FileStore", folder), "Report.*.txt").Select(File.ReadAllText).OrderBy(t => t, StringComparer.Ordinal));

            var load = new LoadXmlFileCommand(store, "Sales", Path.Combine(destination, "exportData.tdx"), false);
            Assert.True(load.Execute(), load.Exception?.ToString());
            var items = Assert.Single(store.Roots).AllDescendants.ToList();
            Assert.Equal(new[] { folder, "Plan.txt", "Report.txt", "Team Plans" }, items.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
            var report = items.Single(i => i.Name == "Report.txt");
            Assert.Equal("urn:content-classes:document", report.PropertySet.Name);
            Assert.Equal("Ann Smith", report.Properties[report.PropertySet["urn:schemas-microsoft-com:office:office#Author"]]?.ToString());
            Assert.Equal("Document", report.Properties[report.PropertySet["DAV:contentclass"]]?.ToString());
            Assert.Equal("North", report.Properties[report.PropertySet["urn:h4-marketing:props#Region"]]?.ToString());
            // Its two categories stay apart, and each version keeps its comment.
            Assert.Equal(new[] { "Finance", "Quarterly" }, report.Properties[report.PropertySet["urn:schemas-microsoft-com:publishing:Categories"]] as string[]);
            Assert.Equal(new[] { "1.0 First draft", "2.0 Final figures" }, report.Versions.Select(v => v.Version + " " + v.VersionComments));
            Assert.Equal("Team Plans", items.Single(i => i.Name == "Plan.txt").Parent.Name);
        }

        [Fact]
        public void AFolderNameRangeEndingAtTKeepsTheFolderTeamPlans()
        {
            string destination = Path.Combine(_project.Dir, "export");
            var source = new SPS2001SourceInfo(destination, _url + "Sales", "Documents", "", "", "a", "t");
            var export = new ExportSharePoint2001Command(new SPS2001XmlStoreExporter(), source);
            Assert.True(export.Execute(), string.Join("\n", export.ExecutionReport.Entries.Select(e => e.Description)));
            Assert.True(File.Exists(Path.Combine(destination, "FileStore", "Documents", "Team Plans", "Plan.txt")));
        }

        [Fact]
        public void AnExportToARelativeDestinationWritesItsManifestThere()
        {
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(_project.Dir);
            try
            {
                var source = new SPS2001SourceInfo("export", _url + "Sales", "Documents", "", "", null, null);
                var export = new ExportSharePoint2001Command(new SPS2001XmlStoreExporter(), source);
                Assert.True(export.Execute(), string.Join("\n", export.ExecutionReport.Entries.Select(e => e.Description)));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
            Assert.True(File.Exists(Path.Combine(_project.Dir, "export", "exportData.tdx")));
        }
    }
}
