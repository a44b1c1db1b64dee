using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Talnelio.Common.EcmERoomExporter;
using Talnelio.Common.EcmExporter;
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
            Directory.Delete(_dir, true);
        }

        /// <summary>The eRoom server's install registers this class; the exporter looks for it.</summary>
        private static void SetERoomServerInstalled(bool installed)
        {
            if (installed)
                Registry.ClassesRoot.CreateSubKey("eroom.Application").Close();
            else if (Registry.ClassesRoot.OpenSubKey("eroom.Application") != null)
                Registry.ClassesRoot.DeleteSubKeyTree("eroom.Application");
        }

        [Fact]
        public void ERoomExportsARoomWithAFolderTwoFilesAndAMember()
        {
            string room = Path.Combine(_dir, "eroom", "Sales", "Plans");
            Directory.CreateDirectory(Path.Combine(room, "Docs"));
            File.WriteAllText(Path.Combine(room, "members.txt"), "ann;Ann Lee;ann@example.com;Coordinator\n");
            File.WriteAllText(Path.Combine(room, "Docs", "a.txt"), "first");
            File.WriteAllText(Path.Combine(room, "Docs", "b.txt"), "second file");
            Environment.SetEnvironmentVariable("EROOM_STANDIN_FOLDER", Path.Combine(_dir, "eroom"));
            SetERoomServerInstalled(true);

            var exporter = new ERoomExporter();
            exporter.CustomOptions = new CustomOptions { ExportFiles = true, ExportSecurity = true };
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
        public void ERoomRefusesToRunWhereNoERoomServerIsInstalled()
        {
            SetERoomServerInstalled(false);
            var exporter = new ERoomExporter();

            Assert.False(exporter.Connect("", "", "", false));
            string message;
            Assert.False(exporter.TestConnection(out message));
            Assert.Equal("eRoom Exporter can only be run on an eRoom server.", message);
        }
    }
}
