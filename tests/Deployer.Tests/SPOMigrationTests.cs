using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml.Linq;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using Talnelio.MigrationApi.NotificationTray;
using Talnelio.SPOMigration.Common;
using Talnelio.SPOMigrationPackage.Models;
using Talnelio.SPOMigrationPackage.Serializer;
using Talnelio.SPOMigrationPackage.Targets;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// Runs the migration API service host (078) under Mono as ./start.sh does: a copy of its exe in
    /// a temporary folder whose exe.config is the host's own with the plan database and the port
    /// moved there; the other assemblies come from bin/.
    /// </summary>
    public sealed class SPOMigrationHostFixture : IDisposable
    {
        private const string Exe = "Talnelio.Common.SPS2007SPOMigrationApiService.exe";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "spo-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin = Path.GetDirectoryName(typeof(SPOMigrationHostFixture).Assembly.Location);
        private readonly Process _host;
        private readonly string _address;

        public string Folder => _folder;
        public string Address => _address;

        public SPOMigrationHostFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _address = "http://localhost:" + port + "/SPOMigrationApiService";

            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(_bin, Exe), Path.Combine(_folder, Exe));
            File.Copy(Path.Combine(_bin, "logging.config"), Path.Combine(_folder, "logging.config"));
            XDocument config = XDocument.Load(Path.Combine(_bin, Exe + ".config"));
            config.Descendants("add").Single(a => (string)a.Attribute("name") == "SQLite")
                  .SetAttributeValue("connectionString", "Data Source=" + Path.Combine(_folder, "migration.db3") + ";Version=3");
            config.Descendants("endpoint").Single().SetAttributeValue("address", _address);
            config.Save(Path.Combine(_folder, Exe + ".config"));

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(_folder, Exe) + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_PATH"] = _bin;
            _host = Process.Start(start);
            // The host is up once it answers.
            for (var until = DateTime.Now.AddSeconds(60); ; System.Threading.Thread.Sleep(250))
            {
                try
                {
                    Client().GetRunningMigrationPlanCount();
                    return;
                }
                catch (CommunicationException) when (DateTime.Now < until && !_host.HasExited)
                {
                }
            }
        }

        /// <summary>A channel on the service contract, as the Deployer's SPOMigrationApiServiceClient builds it.</summary>
        public ISPOMigrationApiService Client()
        {
            return new ChannelFactory<ISPOMigrationApiService>(new BasicHttpBinding(), new EndpointAddress(_address)).CreateChannel();
        }

        public void Dispose()
        {
            _host.Kill();
            _host.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }

    public class SPOMigrationTests : IClassFixture<SPOMigrationHostFixture>
    {
        private readonly SPOMigrationHostFixture _host;

        public SPOMigrationTests(SPOMigrationHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void Host_AnswersTheDeployer_WithTheMigrationPackageItRegistered()
        {
            var client = _host.Client();
            var packageId = Guid.NewGuid().ToString();

            Assert.True(client.RegisterMigrationPackage(new MigrationPackage { PackageId = packageId, DeployerId = "deployer-1", Status = "JobQueued", ProjectLocation = "/projects/hr.tdp" }));

            MigrationPackage stored = client.GetMigrationPackageByPackageId(packageId);
            Assert.Equal("deployer-1", stored.DeployerId);
            Assert.Equal("JobQueued", stored.Status);
            client.DeleteMigrationPackage(packageId);
            Assert.Null(client.GetMigrationPackageByPackageId(packageId));
        }

        [Fact]
        public void JobDetails_WithTheEndStatus_EndTheProjectsMigration()
        {
            var client = _host.Client();
            var package = new MigrationPackage { PackageId = Guid.NewGuid().ToString(), Status = "JobQueued", ProjectLocation = "/projects/" + Guid.NewGuid() + ".tdp" };
            client.RegisterMigrationPackage(package);
            Assert.False(client.IsMigrationJobEndedByProject(package.ProjectLocation));

            var jobId = Guid.NewGuid().ToString();
            package.Status = "JobEnd";
            Assert.True(client.WriteJobDetails(jobId, package));

            Assert.Equal("JobEnd", client.GetMigrationPackageByJobId(jobId).Status);
            Assert.True(client.IsMigrationJobEndedByProject(package.ProjectLocation));
        }

        [Fact]
        public void AutoMigrationJob_IsStoredAndReadBackWithItsStatus()
        {
            var client = _host.Client();
            var projectPath = "/projects/" + Guid.NewGuid() + ".tdp";

            Assert.Equal(1, client.RegisterMigrationPlan(new[] { NewPlanItem(projectPath, DateTime.Now.AddHours(1)) }));
            Assert.True(client.UpdateMigrationPlanStatus(projectPath, MigrationPlanStatus.Running, "started"));

            MigrationPlanItem stored = client.GetAllMigrationPlan().Single(x => x.ProjectPath == projectPath);
            Assert.Equal("Running", stored.Status);
            Assert.Equal("started", stored.Remarks);
            Assert.Equal(1, client.GetMigrationPlanCountByProjectPath(projectPath));
        }

        [Fact]
        public void FilteredPlan_All_KeepsEveryStatusScheduledFromTheDate()
        {
            var client = _host.Client();
            var projectPath = "/projects/" + Guid.NewGuid() + ".tdp";
            client.RegisterMigrationPlan(new[] { NewPlanItem(projectPath, DateTime.Today.AddDays(2)) });

            Assert.Contains(client.GetFilterdMigrationPlan(new Filter { Status = "All", Date = DateTime.Today }), x => x.ProjectPath == projectPath);
            Assert.Contains(client.GetFilterdMigrationPlan(new Filter { Status = "Pending", Date = DateTime.Today }), x => x.ProjectPath == projectPath);
            Assert.DoesNotContain(client.GetFilterdMigrationPlan(new Filter { Status = "Completed", Date = DateTime.Today }), x => x.ProjectPath == projectPath);
            Assert.DoesNotContain(client.GetFilterdMigrationPlan(new Filter { Status = "All", Date = DateTime.Today.AddDays(3) }), x => x.ProjectPath == projectPath);
        }

        [Fact]
        public void TrayManagerConsole_ListsTheStoredAutoMigrationJob()
        {
            var client = _host.Client();
            var projectPath = "/projects/" + Guid.NewGuid() + ".tdp";
            client.RegisterMigrationPlan(new[] { NewPlanItem(projectPath, DateTime.Now.AddHours(1)) });
            int id = client.GetAllMigrationPlan().Single(x => x.ProjectPath == projectPath).Id;

            // The tray program's own configuration, its client endpoint moved to the test host.
            string bin = Path.GetDirectoryName(typeof(SPOMigrationTests).Assembly.Location);
            string configFile = Path.Combine(_host.Folder, "Talnelio.MigrationApi.NotificationTray.exe.config");
            XDocument config = XDocument.Load(Path.Combine(bin, "Talnelio.MigrationApi.NotificationTray.exe.config"));
            config.Descendants("endpoint").Single().SetAttributeValue("address", _host.Address);
            config.Save(configFile);

            var domain = AppDomain.CreateDomain("NotificationTray", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = configFile });
            try
            {
                var console = (ManagerConsoleRunner)domain.CreateInstanceAndUnwrap(typeof(ManagerConsoleRunner).Assembly.FullName, typeof(ManagerConsoleRunner).FullName);
                Assert.Contains(id.ToString(), console.ListedPlanIds());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static MigrationPlanItem NewPlanItem(string projectPath, DateTime schedule)
        {
            return new MigrationPlanItem
            {
                ECM = "FileSystem", ProjectPath = projectPath, SourcePath = "/data/hr", TargetUrl = "https://contoso.sharepoint.com/sites/hr/Shared Documents",
                Schedule = schedule, CreatedDate = DateTime.Now, Status = MigrationPlanStatus.Pending.ToString()
            };
        }

        /// <summary>The manifest's objects and their kinds, as SharePoint's import reads them.</summary>
        private const string ManifestSchema = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:deployment-manifest-schema' elementFormDefault='qualified'>
  <xs:element name='SPObjects'><xs:complexType><xs:sequence>
    <xs:element name='SPObject' maxOccurs='unbounded'><xs:complexType>
      <xs:sequence><xs:any namespace='##any' processContents='lax' maxOccurs='unbounded' /></xs:sequence>
      <xs:attribute name='Id' type='xs:string' use='required' />
      <xs:attribute name='ObjectType' use='required'><xs:simpleType><xs:restriction base='xs:string'>
        <xs:enumeration value='SPFile' /><xs:enumeration value='SPFolder' /><xs:enumeration value='SPListItem' />
        <xs:enumeration value='RoleDefinitions' /><xs:enumeration value='RoleAssignments' />
      </xs:restriction></xs:simpleType></xs:attribute>
      <xs:attribute name='ParentId' type='xs:string' use='required' />
      <xs:anyAttribute processContents='lax' />
    </xs:complexType></xs:element>
  </xs:sequence></xs:complexType></xs:element>
</xs:schema>";

        [Fact]
        public void MigrationPackage_ForAFolderWithTwoFiles_IsWrittenAndValidates()
        {
            string source = Path.Combine(Path.GetTempPath(), "spo-src-" + Guid.NewGuid().ToString("N"));
            string package = Path.Combine(Path.GetTempPath(), "spo-pkg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "Reports"));
            File.WriteAllText(Path.Combine(source, "Reports", "q1.txt"), "first quarter");
            File.WriteAllText(Path.Combine(source, "Reports", "q2.txt"), "second quarter");
            try
            {
                string folderId = Guid.NewGuid().ToString(), rootFolderId = Guid.NewGuid().ToString();
                var target = new SpTarget(new Uri("https://contoso.sharepoint.com/sites/hr"), Guid.NewGuid().ToString(),
                                          new Uri("https://contoso.sharepoint.com/sites/hr/Shared Documents"), rootFolderId, Guid.NewGuid().ToString(),
                                          new Microsoft.SharePoint.Client.ClientContext("https://contoso.sharepoint.com/sites/hr"))
                {
                    ColumnNameToFieldId = new Dictionary<string, string> { { "Title", Guid.NewGuid().ToString() } }
                };
                var items = new List<SpoItem>
                {
                    new SpoFolder("Reports", folderId, "/sites/hr/Shared Documents", rootFolderId, "0x0120", Times(), "1", "0")
                };
                foreach (var name in new[] { "q1.txt", "q2.txt" })
                {
                    var properties = Times();
                    properties["Title"] = name;
                    items.Add(new SpoFile(name, Guid.NewGuid().ToString(), Path.Combine(source, "Reports", name), "/sites/hr/Shared Documents/Reports/" + name,
                                          folderId, "0x0101", properties, "1", "0", ""));
                }

                var serializer = new PackageFileSerializer(package);
                serializer.CreatePackage(target, items, new List<RoleAssignment>());

                foreach (FileStream part in serializer.PackageFileStreams)
                    part.Dispose();
                var validator = new XmlValidator(ManifestSchema);
                using (var manifest = File.OpenRead(Path.Combine(package, "manifest.xml")))
                    Assert.True(validator.ValidateXml(manifest));
                XNamespace ns = "urn:deployment-manifest-schema";
                var files = XDocument.Load(Path.Combine(package, "manifest.xml")).Descendants(ns + "File").Select(f => (string)f.Attribute("Url")).ToList();
                Assert.Equal(new[] { "Shared Documents/Reports/q1.txt", "Shared Documents/Reports/q2.txt" }, files);
            }
            finally
            {
                Directory.Delete(source, true);
                if (Directory.Exists(package))
                    Directory.Delete(package, true);
            }
        }

        private static Dictionary<string, object> Times()
        {
            return new Dictionary<string, object> { { "Created", new DateTime(2026, 1, 5, 9, 0, 0) }, { "Modified", new DateTime(2026, 2, 1, 17, 30, 0) } };
        }
    }

    /// <summary>Opens the tray program's auto-migration manager console, as its menu does, and reads its grid.</summary>
    public sealed class ManagerConsoleRunner : MarshalByRefObject
    {
        public string[] ListedPlanIds()
        {
            using (var console = new AutoMigrationManagerConsole())
            {
                console.Show();
                Application.DoEvents();
                var grid = (DataGridView)console.Controls.Find("dataGridView1", true).Single();
                return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => Convert.ToString(r.Cells[0].Value)).ToArray();
            }
        }
    }
}
