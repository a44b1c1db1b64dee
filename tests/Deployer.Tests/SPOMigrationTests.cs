using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.SPOMigrationPackageHandler.Creator;
using Talnelio.MigrationApi.NotificationTray;
using Talnelio.SP2013Online.Utils;
using Talnelio.SPOMigration.Common;
using Talnelio.SPOMigrationPackage.Models;
using Talnelio.SPOMigrationPackage.Serializer;
using Talnelio.SPOMigrationPackage.Targets;
using Unity;
using Unity.Lifetime;
using Xunit;
using File = System.IO.File;
using RoleAssignment = Talnelio.SPOMigrationPackage.Models.RoleAssignment;

namespace Deployer.Tests
{
    /// <summary>
    /// Runs the migration API service host (078) under Mono as ./start.sh does: a copy of its exe in
    /// a temporary folder whose exe.config is the host's own with the plan database and the port
    /// moved there and a package check every 2 seconds; the other assemblies come from bin/. Beside it
    /// Azurite (stubs/Azurite, installed by .ci/run) is the Azure Storage, on free ports, in memory.
    /// </summary>
    public sealed class SPOMigrationHostFixture : IDisposable
    {
        private const string Exe = "Talnelio.Common.SPS2007SPOMigrationApiService.exe";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "spo-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin = Path.GetDirectoryName(typeof(SPOMigrationHostFixture).Assembly.Location);
        private readonly Process _host, _storage;
        private readonly string _address;

        public string Folder => _folder;
        public string Address => _address;
        /// <summary>The value of the setting AzureStorage.Endpoints that points at Azurite.</summary>
        public string StorageEndpoints { get; }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public SPOMigrationHostFixture()
        {
            int port = FreePort(), blob = FreePort(), queue = FreePort();
            _address = "http://localhost:" + port + "/SPOMigrationApiService";
            StorageEndpoints = "BlobEndpoint=http://127.0.0.1:" + blob + "/{0};QueueEndpoint=http://127.0.0.1:" + queue + "/{0}";
            Environment.SetEnvironmentVariable("AZURE_STORAGE_ENDPOINTS", StorageEndpoints);
            _storage = Process.Start(new ProcessStartInfo(Path.Combine(_bin, "..", "stubs", "Azurite", "node_modules", ".bin", "azurite"),
                "--silent --disableTelemetry --inMemoryPersistence --skipApiVersionCheck --blobPort " + blob + " --queuePort " + queue + " --tablePort " + FreePort()) { UseShellExecute = false });

            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(_bin, Exe), Path.Combine(_folder, Exe));
            File.Copy(Path.Combine(_bin, "logging.config"), Path.Combine(_folder, "logging.config"));
            XDocument config = XDocument.Load(Path.Combine(_bin, Exe + ".config"));
            config.Descendants("add").Single(a => (string)a.Attribute("name") == "SQLite")
                  .SetAttributeValue("connectionString", "Data Source=" + Path.Combine(_folder, "migration.db3") + ";Version=3");
            // The packages' database names a file below the common data folder and its template below the assemblies'
            // folder: both reach this folder up from the root.
            File.Copy(Path.Combine(_bin, "SPOMigrationReporting.db_Tmpl"), Path.Combine(_folder, "SPOMigrationReporting.db_Tmpl"));
            config.Descendants("add").Single(a => (string)a.Attribute("name") == "SPOMigrationReportingSQLite").SetAttributeValue("connectionString",
                "Data Source=" + string.Concat(Enumerable.Repeat("../", 30)) + _folder.TrimStart('/') + "/SPOMigrationReporting.db;Version=3");
            config.Descendants("endpoint").Single().SetAttributeValue("address", _address);
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "IntervalToCheckForPackageInSec").SetAttributeValue("value", "2");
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
            for (var until = DateTime.Now.AddSeconds(30); ; Thread.Sleep(250))
            {
                try
                {
                    new TcpClient("127.0.0.1", queue).Close();
                    return;
                }
                catch (SocketException) when (DateTime.Now < until && !_storage.HasExited)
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
            _storage.Kill();
            _storage.WaitForExit();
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
            Assert.Equal(DateTime.UtcNow.Date, client.GetMigrationPackageByJobId(jobId).DateCreated.Date);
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

        [Fact]
        public void DeletingAFolderFromTheDeploymentList_KeepsTheItemsOfASiblingFolderWithALongerName()
        {
            var client = _host.Client();
            string listId = Guid.NewGuid().ToString(), site = "/sites/" + Guid.NewGuid().ToString("N");
            DeploymentListItem Item(string target, string parent, bool leaf) => new DeploymentListItem
            {
                ListId = listId, SourceUrl = "/data" + target, TargetUrl = target, ParentUrl = parent, IsLeaf = leaf, ItemId = "1", ItemName = target
            };
            client.InsertDeploymentListItems(new[]
            {
                Item(site + "/docs", site, false), Item(site + "/docs/a.txt", site + "/docs", true), Item(site + "/docs2/b.txt", site + "/docs2", true)
            });

            client.DeleteItemFromDeploymentList(Item(site + "/docs", site, false));

            Assert.Equal(new[] { site + "/docs2/b.txt" }, client.GetDeploymentItemsByListId(listId).Select(i => i.TargetUrl));
        }

        // The Deployer's Auto Migration button (062's StartAutoMigrationCommand) under the Deployer's config, its migration service
        // moved to the test's: the plan entered in its form and confirmed with OK is registered there; with no service at the
        // address the command fails with the service client's error.
        [Fact]
        public void AutoMigrationCommand_RegistersThePlanEnteredInItsForm_AndFailsWithNoServiceToTakeIt()
        {
            string projectPath = "/projects/" + Guid.NewGuid() + ".tdp";
            Assert.Equal("True ", AutoMigrationUnderTheDeployersConfig(_host.Address, projectPath));
            var client = _host.Client();
            Assert.Equal(1, client.GetMigrationPlanCountByProjectPath(projectPath));
            // The plan leaves the service for the other tests, whose listings it would join.
            client.DeleteMigrationPlanItem(client.GetAllMigrationPlan().Single(x => x.ProjectPath == projectPath).Id);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string nowhere = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/SPOMigrationApiService";
            listener.Stop();
            Assert.Equal("False TalnelioException", AutoMigrationUnderTheDeployersConfig(nowhere, "/projects/" + Guid.NewGuid() + ".tdp"));
        }

        private string AutoMigrationUnderTheDeployersConfig(string address, string projectPath)
        {
            string bin = Path.GetDirectoryName(typeof(SPOMigrationTests).Assembly.Location);
            XDocument config = XDocument.Load(Path.Combine(bin, "Deployer.exe.config"));
            config.Descendants("endpoint").Single(e => (string)e.Attribute("name") == "SPOMigrationApiServiceEndPoint").SetAttributeValue("address", address);
            config.Root.Element("runtime")?.Remove();
            config.Root.Add(XDocument.Load(typeof(SPOMigrationTests).Assembly.Location + ".config").Root.Element("runtime"));
            string configFile = Path.Combine(_host.Folder, "deployer-auto-" + Guid.NewGuid().ToString("N") + ".config");
            config.Save(configFile);
            // The domain stays loaded: Mono does not unload it cleanly once a service client has run in it.
            var domain = AppDomain.CreateDomain("Deployer", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = configFile });
            return ((AutoMigrationCommandRunner)domain.CreateInstanceAndUnwrap(typeof(AutoMigrationCommandRunner).Assembly.FullName, typeof(AutoMigrationCommandRunner).FullName)).Run(projectPath);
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

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void MigrationPackage_OfAFolderWithTwoFiles_LandsInTheTenant_AndTheServiceAndTrayFollowItsJob(bool spoProvidedStorage, bool failingFile)
        {
            // The Deployer's side under its own config, the migration service moved to the test's (the storage setting
            // is the fixture's environment variable: the contents manager refreshes appSettings from the runner's config).
            string bin = Path.GetDirectoryName(typeof(SPOMigrationTests).Assembly.Location);
            XDocument config = XDocument.Load(Path.Combine(bin, "Deployer.exe.config"));
            config.Descendants("endpoint").Single(e => (string)e.Attribute("name") == "SPOMigrationApiServiceEndPoint").SetAttributeValue("address", _host.Address);
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "SharePointOnline.StandInTenant").Remove();
            config.Root.Element("runtime")?.Remove();
            config.Root.Add(XDocument.Load(typeof(SPOMigrationTests).Assembly.Location + ".config").Root.Element("runtime"));
            string configFile = Path.Combine(_host.Folder, "deployer-" + spoProvidedStorage + failingFile + ".config");
            config.Save(configFile);
            // The domain stays loaded: Mono does not unload it cleanly once the storage client has run in it.
            var domain = AppDomain.CreateDomain("Deployer", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = configFile });
            var deployer = (MigrationPackageRunner)domain.CreateInstanceAndUnwrap(typeof(MigrationPackageRunner).Assembly.FullName, typeof(MigrationPackageRunner).FullName);
            string site = "https://contoso.sharepoint.com/sites/migration" + spoProvidedStorage + failingFile;
            string source = Path.Combine(_host.Folder, "deploy-" + spoProvidedStorage + failingFile);
            string packageId = deployer.Migrate(source, site, spoProvidedStorage, failingFile);

            // The service follows the job to its end on the job's queue.
            var client = _host.Client();
            for (var until = DateTime.Now.AddSeconds(60); client.GetMigrationPackageByPackageId(packageId).Status != "JobEnd"; Thread.Sleep(500))
                Assert.True(DateTime.Now < until, "The job did not end: " + client.GetMigrationPackageByPackageId(packageId).Status);
            Assert.Contains(client.GetCompletedMigrationPackage(), p => p.PackageId == packageId);
            Assert.Equal(new[] { "Unterlagen Büro/Angebot Müller.txt plan " + source + "/Unterlagen Büro/Angebot Müller.txt",
                "Unterlagen Büro/Übersicht Ärzte.bin a,b " + source + "/Unterlagen Büro/Übersicht Ärzte.bin" }.Take(failingFile ? 1 : 2), deployer.Landed(site));

            // The tray program takes the completed package and tells of it, with the job's errors in the package's row of its report.
            string trayConfig = Path.Combine(_host.Folder, "Talnelio.MigrationApi.NotificationTray.exe.config");
            XDocument tray = XDocument.Load(Path.Combine(bin, "Talnelio.MigrationApi.NotificationTray.exe.config"));
            tray.Descendants("endpoint").Single().SetAttributeValue("address", _host.Address);
            tray.Save(trayConfig);
            var trayDomain = AppDomain.CreateDomain("NotificationTray", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = trayConfig });
            try
            {
                var notification = ((ManagerConsoleRunner)trayDomain.CreateInstanceAndUnwrap(typeof(ManagerConsoleRunner).Assembly.FullName, typeof(ManagerConsoleRunner).FullName)).CompletedPackageNotification(packageId);
                Assert.StartsWith("Package:" + packageId + (failingFile ? " migration completed with some errors." : " migration completed."), notification[0]);
                Assert.Equal(failingFile, notification[1].Contains("Error " + new Uri(site).AbsolutePath + "/SharedDocuments/Unterlagen Büro/Übersicht Ärzte.bin: "));
            }
            finally
            {
                AppDomain.Unload(trayDomain);
            }
            Assert.DoesNotContain(client.GetCompletedMigrationPackage(), p => p.PackageId == packageId);
            client.DeleteMigrationPackage(packageId);
        }

        private static Dictionary<string, object> Times()
        {
            return new Dictionary<string, object> { { "Created", new DateTime(2026, 1, 5, 9, 0, 0) }, { "Modified", new DateTime(2026, 2, 1, 17, 30, 0) } };
        }
    }

    /// <summary>The package of a file-system folder deployed into a SharePoint Online library, as 062's PackageCreator makes it.</summary>
    public class SPOMigrationPackageTests
    {
        // A package file as the package writes it encrypted (GetEncryptedStream, AES-CBC with PKCS7 padding) reads
        // back through GetDecryptedStream byte for byte: text and binary content alike.
        [Theory]
        [InlineData(new byte[] { 0x3C, 0x53, 0x50, 0x4F, 0x62, 0x6A, 0x65, 0x63, 0x74, 0x73, 0x2F, 0x3E })]
        [InlineData(new byte[] { 0x50, 0x4B, 0x03, 0x04, 0xFF, 0xFE, 0x00, 0x80, 0xC3, 0x28, 0x10 })]
        public void APackageFileEncryptedForTheMigrationApi_DecryptsToItsOwnBytes(byte[] content)
        {
            byte[] key = Talnelio.SPOMigrationPackage.MigrationAPIEncryptionHelper.CreateKey(), iv = Talnelio.SPOMigrationPackage.MigrationAPIEncryptionHelper.CreateIV();
            using (Stream encrypted = Talnelio.SPOMigrationPackage.MigrationAPIEncryptionHelper.GetEncryptedStream(new MemoryStream(content), key, iv))
            using (var decrypted = (MemoryStream)Talnelio.SPOMigrationPackage.MigrationAPIEncryptionHelper.GetDecryptedStream(encrypted, key, iv))
                Assert.Equal(content, decrypted.ToArray());
        }

        [Fact]
        public void AFoldersDatesReachThePackagesManifest()
        {
            string folder = Path.Combine(Path.GetTempPath(), "spo-dates-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The folder's package item with the properties CreatePackage gives it (AssignProperties: its licence
                // checks come before and refuse), written as the package writes its manifest.
                var creator = new MigrationPackageRunner().Plan(folder, "https://contoso.sharepoint.com/sites/dates", false, out _, out _, out var commands, out var spTarget);
                var docs = commands.OfType<CreateSPS2003FolderCommand>().Single().CommitInfoItem;
                var properties = (IDictionary<string, object>)MigrationPackageRunner.Call(creator, "AssignProperties", docs, spTarget.ColumnNameToFieldId, "", "");
                string package = Path.Combine(folder, "package");
                var serializer = new PackageFileSerializer(package);
                serializer.CreatePackage(spTarget, new List<SpoItem> { new SpoFolder(MigrationPackageRunner.Docs, docs.InfoItemUniqueId, spTarget.RootFolderUrl, spTarget.RootFolderId, "0x0120", properties, "1.0", "") }, new List<RoleAssignment>());
                foreach (FileStream part in serializer.PackageFileStreams)
                    part.Dispose();

                XNamespace ns = "urn:deployment-manifest-schema";
                var written = XDocument.Load(Path.Combine(package, "manifest.xml")).Descendants(ns + "Folder").Single();
                Assert.Equal(new[] { Directory.GetCreationTimeUtc(Path.Combine(folder, MigrationPackageRunner.Docs)), Directory.GetLastWriteTimeUtc(Path.Combine(folder, MigrationPackageRunner.Docs)) }.Select(t => t.ToString("yyyy-MM-ddTHH:mm:ss")),
                    new[] { (string)written.Attribute("TimeCreated"), (string)written.Attribute("TimeLastModified") });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AnItemsMinorVersions_KeepTheirNumbersAndOrder()
        {
            // The current version 1.1 and its earlier ones, added to it as PackageCreator adds them.
            var item = new SpoDataItem("Kick-off", "1", "Lists/Tasks/1_.000", "", "0x01", new Dictionary<string, object>(), new List<SpoAttachment>(), "1.1", "0");
            foreach (var version in new[] { "0.1", "1.0" })
                item.AddVersion(new SpoDataItem("Kick-off", "1", "Lists/Tasks/1_.000", "", "0x01", new Dictionary<string, object>(), new List<SpoAttachment>(), version, "0"));

            Assert.Equal(new[] { "0.1", "1.0", "1.1" }, item.Versions.Select(v => v.Version));
        }

        [Fact]
        public void OneUser_WrittenWithLoginsOfAnotherCase_GetsOneIndexInThePackage()
        {
            string package = Path.Combine(Path.GetTempPath(), "spo-users-" + Guid.NewGuid().ToString("N"));
            string source = package + ".txt";
            File.WriteAllText(source, "minutes");
            try
            {
                var target = new SpTarget(new Uri("https://contoso.sharepoint.com/sites/hr"), Guid.NewGuid().ToString(),
                                          new Uri("https://contoso.sharepoint.com/sites/hr/Shared Documents"), Guid.NewGuid().ToString(), Guid.NewGuid().ToString(),
                                          new Microsoft.SharePoint.Client.ClientContext("https://contoso.sharepoint.com/sites/hr"))
                {
                    ColumnNameToFieldId = new Dictionary<string, string>()
                };
                var properties = new Dictionary<string, object>
                {
                    { "Author", new SpoUser("John Doe", "CONTOSO\\jdoe", false, false, false, "7") },
                    { "Editor", new SpoUser("John Doe", "contoso\\jdoe", false, false, false, "7") }
                };
                var serializer = new PackageFileSerializer(package);
                serializer.CreatePackage(target, new List<SpoItem> { new SpoFile("minutes.txt", Guid.NewGuid().ToString(), source, "/sites/hr/Shared Documents/minutes.txt",
                                                                                  target.RootFolderId, "0x0101", properties, "1.0", "0", "") }, new List<RoleAssignment>());
                foreach (FileStream part in serializer.PackageFileStreams)
                    part.Dispose();

                XNamespace ns = "urn:deployment-manifest-schema";
                var file = XDocument.Load(Path.Combine(package, "manifest.xml")).Descendants(ns + "File").Single();
                Assert.Equal(new[] { "1", "1" }, new[] { (string)file.Attribute("Author"), (string)file.Attribute("ModifiedBy") });
            }
            finally
            {
                File.Delete(source);
                if (Directory.Exists(package))
                    Directory.Delete(package, true);
            }
        }
    }

    /// <summary>
    /// Runs the Deployer's auto migration command as its button does; in its form a filled-in row is added to the plan's rows
    /// and confirmed with OK. Gives the command's result and the type of its error.
    /// </summary>
    public sealed class AutoMigrationCommandRunner : MarshalByRefObject
    {
        public string Run(string projectPath)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.OfType<AutoMigrationPlanCommandForm>().SingleOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                // Mono's grid fails on its row for new entries once the bound list grows: the row is added with that row off.
                var grid = form.Controls.OfType<DataGridView>().Single();
                grid.AllowUserToAddRows = false;
                ((System.ComponentModel.BindingList<MigrationPlanItem>)grid.DataSource).Add(new MigrationPlanItem { ECM = "FileSystem", SourcePath = "/data/hr",
                    TargetUrl = "https://contoso.sharepoint.com/sites/hr/Shared Documents", ProjectPath = projectPath, UsingMigrationAPI = "True", Schedule = DateTime.Now.AddHours(1) });
                ((Button)form.AcceptButton).PerformClick();
            };
            timer.Start();
            var command = new StartAutoMigrationCommand();
            bool executed = command.Execute();
            timer.Stop();
            return executed + " " + command.Exception?.GetType().Name;
        }
    }

    /// <summary>Opens the tray program's auto-migration manager console, as its menu does, and reads its grid.</summary>
    public sealed class ManagerConsoleRunner : MarshalByRefObject
    {
        /// <summary>
        /// The tray icon shown as its program shows it and its check for completed migration packages, as its timer runs it;
        /// returns the balloon's text and the plain text of the package's row in the report.
        /// </summary>
        public string[] CompletedPackageNotification(string packageId)
        {
            var type = typeof(AutoMigrationManagerConsole).Assembly.GetType("Talnelio.MigrationApi.NotificationTray.TrayIcon");
            var trayIcon = Activator.CreateInstance(type, true);
            type.GetMethod("Display").Invoke(trayIcon, null);
            type.GetMethod("CheckAndShowMigrationApiNotification").Invoke(trayIcon, null);
            string balloon = ((NotifyIcon)type.GetField("_trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(trayIcon)).BalloonTipText;
            ((IDisposable)trayIcon).Dispose();
            var report = new HtmlAgilityPack.HtmlDocument();
            report.Load((string)type.GetField("_logfilepath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            return new[] { balloon, WebUtility.HtmlDecode(report.DocumentNode.SelectNodes("//tr").Last(r => r.InnerText.Contains(packageId)).InnerText) };
        }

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

    /// <summary>
    /// The Deployer's side of a migration API job, in an application domain under the Deployer's config: a folder
    /// with two files deployed into a SharePoint Online document library (as SharePointDeployTests plans it), then
    /// packaged by 062's PackageCreator as its CreatePackage does, driving the calls that come after its licence
    /// checks (no licence is installed, so CreatePackage itself refuses the job): the package's registration, its
    /// items, the upload of its files, the manifest and the job (079), and the job details for the service.
    /// </summary>
    public sealed class MigrationPackageRunner : MarshalByRefObject
    {
        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        /// <summary>The folder Docs deployed: its name and its two files' names need encoding in a URL.</summary>
        internal const string Docs = "Unterlagen Büro";

        internal static object Call(PackageCreator creator, string method, params object[] arguments)
        {
            return typeof(PackageCreator).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(creator, arguments);
        }

        internal static T Field<T>(PackageCreator creator, string field)
        {
            return (T)typeof(PackageCreator).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(creator);
        }

        /// <summary>Returns the package's id. A failing file's blob is removed between its upload and the job.</summary>
        public string Migrate(string folder, string siteUrl, bool spoProvidedStorage, bool failingFile)
        {
            var creator = Plan(folder, siteUrl, spoProvidedStorage, out var project, out var target, out var commands, out var spTarget);
            string packageId = Guid.NewGuid().ToString();
            var packageLocation = Path.Combine(project.ProjectFolder, "SPOPackages", packageId);
            var azureTarget = new AzureTarget(Field<string>(creator, "_azureConnectionString"), packageId, Field<bool>(creator, "_isSpoProvidedAzure"), Field<bool>(creator, "_useEncryption"));
            var package = new Talnelio.SPOMigrationPackage.SpoMigrationPackage(packageId, spTarget, azureTarget, new PackageFileSerializer(packageLocation, false), packageLocation);
            Call(creator, "RegisterSubMigrationPackage", package, packageId);
            try
            {
                Call(creator, "HandleMigrationCommands", commands, packageId, spTarget, package, target.CommitReport);
            }
            catch (TargetInvocationException)
            {
                // Its closing licence check before the upload: no licensing service answers.
            }
            Call(creator, "UploadFilesToAzure", package, package.Items.Where(i => i is SpoFile).ToDictionary(i => i, i => commands.First(c => c.CommitInfoItem.Name == i.Name)), commands, target.CommitReport);
            if (failingFile)
                new CloudBlobContainer(new Uri(package.FileContainerSasUrl)).GetBlockBlobReference(package.Items.OfType<SpoFile>().Single(f => f.Name == "Übersicht Ärzte.bin").FileValue)
                    .DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);
            Call(creator, "UpdateMigrationApiService", package.Migrate().ToString(), package);
            return packageId;
        }

        /// <summary>
        /// Deploys the folder Docs (two files) into the site's library and gives the package creator of the library, as
        /// CreatePackage makes it, with the planned commands and the package's SharePoint target.
        /// </summary>
        public PackageCreator Plan(string folder, string siteUrl, bool spoProvidedStorage, out InfoProject project, out SPS2013OnlineInfoStore target,
            out List<CommitCommand> commands, out SpTarget spTarget)
        {
            Options.OptionMigrationApi_AzureStorageType = (spoProvidedStorage ? MigrationAPIStorageType.SPOProvided : MigrationAPIStorageType.Private).ToString();
            Options.OptionMigrationApi_PackageEncryption = false;
            // An own account is the local storage's development account; SPO-provided storage needs none.
            Options.OptionMigrationApi_AzureAccountName = spoProvidedStorage ? "" : CloudStorageAccount.DevelopmentStorageAccount.Credentials.AccountName;
            Options.OptionMigrationApi_AzureAccountKey = spoProvidedStorage ? "" : CloudStorageAccount.DevelopmentStorageAccount.Credentials.ExportBase64EncodedKey();
            Options.OptionUseAzureAuthentication = false;
            Options.OptionUseIECookieBasedAuthentication = true;
            Container.Current.RegisterInstance<IInvalidCharsMap>(Options.OptionInvalidCharsMapping);
            Container.Current.RegisterType<IExecutionReport, ExecutionReport>(new ContainerControlledLifetimeManager());
            // The contents manager reads its site templates beside the program's exe (here the runner's), as SharePointDeployTests puts them.
            string templates = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "CustomTemplateXml.xml");
            bool copiedTemplates = !File.Exists(templates);
            if (copiedTemplates)
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "CustomTemplateXml.xml"), templates);

            StandInTenant.CreateSiteCollection(siteUrl, "Migration");
            new ClientContext(siteUrl).Web.Lists.Add(new ListCreationInformation { Title = "Shared Documents", TemplateType = 101 });
            Directory.CreateDirectory(Path.Combine(folder, Docs));
            File.WriteAllText(Path.Combine(folder, Docs, "Angebot Müller.txt"), "plan");
            File.WriteAllText(Path.Combine(folder, Docs, "Übersicht Ärzte.bin"), "a,b");
            var file = Path.Combine(folder, "project.tde");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "Db", "skeleton_Sqlite.tde"), file);
            project = new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            if (!new AddFileSystemRootCommand(source, Docs, Path.Combine(folder, Docs), false).Execute())
                throw new InvalidOperationException("The folder was not added.");
            var reader = (SPSReader)target.CreateReader();
            reader.ServerName = siteUrl;
            reader.CheckPermissions(siteUrl, "", "", null, null, null);
            reader.VirtualServers = new Talnelio.Common.SPS2003Handler.VirtualServerCollection();
            reader.VirtualServers.Add(target.NetworkConfiguration.VirtualServers.First());
            reader.RootSites = reader.GetRootSitesOfVirtualServer(reader.VirtualServers[0]);
            reader.TotalDepthToGoForReadingSubsite = 2;
            new ConnectToSPSCommand(reader).Execute();
            if (copiedTemplates) File.Delete(templates);
            var library = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Shared Documents");
            var options = new DeployItemsOptions(new InfoItemCollection(source.Roots.Cast<InfoItem>()), library, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            new DeployToSPSCommand(options).Execute();
            target.ResetCommitReport();
            commands = target.GetSpecificCommand<CommitItemCommand>().Cast<CommitCommand>().OrderBy(c => !(c is CreateSPS2003FolderCommand)).ToList();

            // CreatePackage's own steps.
            var creator = new PackageCreator(Guid.NewGuid(), library, project, Container.Current.Resolve<IExecutionReport>(), null);
            creator.licenseActionDetail = new Talnelio.Common.SPS2007LicenseService.LicenseActionDetails { action = Talnelio.Common.License.ELicenseActions.CommitSiteWithData, needToCheckLS = true };
            string webUrl = Field<string>(creator, "_webUrl");
            spTarget = new SpTarget(new Uri(webUrl), Field<string>(creator, "_webId"), new Uri(Field<string>(creator, "_parentFolderUrl")), Field<string>(creator, "_parentRootFolderId"),
                Field<string>(creator, "_parentId"), Admin.GetAuthenticatedClientContext(webUrl))
            {
                SpoDeploymentRoles = Field<DeploymentRoles>(creator, "_spoDeploymentRoles"),
                ColumnNameToFieldId = creator.GetPropertyAndFieldIDPair()
            };
            return creator;
        }

        /// <summary>
        /// The files in the library's folder Docs, as the tenant holds them: "folder/name content source", the source
        /// being the URL in the file-system source's property that the package gives its files.
        /// </summary>
        public string[] Landed(string siteUrl)
        {
            var folder = new ClientContext(siteUrl).Web.Lists.GetByTitle("Shared Documents").RootFolder.Folders.GetByUrl(Docs);
            return folder == null ? new string[0] : folder.Files.Select(f => Docs + "/" + f.Name + " " + new StreamReader(f.OpenBinaryStream().Value).ReadToEnd() + " " +
                System.Text.RegularExpressions.Regex.Match(f.ListItemAllFields["{DFC8691F-2432-4741-B780-3CAE3235A612}"] as string ?? "", "<Url>(.*)</Url>").Groups[1].Value).OrderBy(x => x, StringComparer.Ordinal).ToArray();
        }
    }
}
