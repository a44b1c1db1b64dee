using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Talnelio.Common.MigrationVerification;
using Talnelio.O365ActiveDirectory.DatabaseHandler;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.O365ActiveDirectory.ServiceImplementation;
using Talnelio.PostMigration.ServiceAndDataContract;
using Talnelio.PostMigration.ServiceImplementation;
using Xunit;
using File = System.IO.File;

namespace Deployer.Tests
{
    /// <summary>
    /// Runs the post-migration verification service (074) as its host starts it, in an application
    /// domain under the host's exe.config (endpoint on a free port, task database and SharePoint Online
    /// stand-in tenant in a temporary folder, and the Deployer's client endpoint for the service added),
    /// beside the O365 Active Directory service (071) that gives the target sign-in's Azure configuration.
    /// With serviceAsProcess the host runs as its own process under Mono, as ./start.sh starts it: a copy
    /// of its exe in the temporary folder with that exe.config, the other assemblies from bin/.
    /// </summary>
    public class PostMigrationFixture : IDisposable
    {
        const string Exe = "Talnelio.PostMigration.ServiceImplementation.exe";
        readonly AppDomain _domain;
        readonly Process _host;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pmv-" + Guid.NewGuid().ToString("N"));
        public VerificationRunner Runner { get; }

        public PostMigrationFixture() : this(false)
        {
        }

        protected PostMigrationFixture(bool serviceAsProcess)
        {
            Directory.CreateDirectory(Folder);
            string bin = Path.GetDirectoryName(typeof(PostMigrationFixture).Assembly.Location);
            int port = FreePort();
            string address = "net.tcp://localhost:" + port + "/PostVerificationService";
            string adAddress = "net.tcp://localhost:" + FreePort() + "/O365ADService";
            XDocument config = XDocument.Load(Path.Combine(bin, Exe + ".config"));
            config.Root.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == StandInTenant.TenantSetting).SetAttributeValue("value", Folder);
            XElement serviceModel = config.Root.Element("system.serviceModel");
            serviceModel.Element("services").Descendants("endpoint").Single().SetAttributeValue("address", address);
            XElement client = serviceModel.Element("client");
            client.Elements("endpoint").Single(e => (string)e.Attribute("name") == "NamedPipe_O365AD").SetAttributeValue("address", adAddress);
            client.Add(new XElement("endpoint", new XAttribute("name", "PostMigrationVerificationService"), new XAttribute("address", address),
                new XAttribute("binding", "netTcpBinding"), new XAttribute("bindingConfiguration", "PostVerificationBinding"),
                new XAttribute("contract", typeof(IPostVerificationService).FullName)));
            config.Root.Element("connectionStrings").Add(new XElement("add", new XAttribute("name", "PostMigrationSQLite"),
                new XAttribute("connectionString", "Data Source=" + Path.Combine(Folder, "tasks.db3") + ";Version=3")));
            // The assemblies in bin/ are the test's: its binding redirects stand for the host's.
            config.Root.Element("runtime")?.Remove();
            config.Root.Add(XDocument.Load(typeof(PostMigrationFixture).Assembly.Location + ".config").Root.Element("runtime"));
            string configFile = Path.Combine(Folder, "host.config");
            config.Save(configFile);

            _domain = AppDomain.CreateDomain("PostVerification", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = configFile });
            Runner = (VerificationRunner)_domain.CreateInstanceAndUnwrap(typeof(VerificationRunner).Assembly.FullName, typeof(VerificationRunner).FullName);
            Runner.Start(adAddress, !serviceAsProcess);
            if (!serviceAsProcess)
                return;
            File.Copy(Path.Combine(bin, Exe), Path.Combine(Folder, Exe));
            config.Save(Path.Combine(Folder, Exe + ".config"));
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, Exe) + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_PATH"] = bin;
            _host = Process.Start(start);
            // The host is up once it takes connections.
            for (var until = DateTime.Now.AddSeconds(60); ; Thread.Sleep(250))
            {
                try
                {
                    new TcpClient("localhost", port).Close();
                    return;
                }
                catch (SocketException) when (DateTime.Now < until && !_host.HasExited)
                {
                }
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Runner.Stop();
            if (_host != null)
            {
                _host.Kill();
                _host.WaitForExit();
            }
            AppDomain.Unload(_domain);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The services, the SharePoint Online stand-in tenant and the Deployer's client, all in the
    /// application domain that has the host's config.
    /// </summary>
    public sealed partial class VerificationRunner : MarshalByRefObject
    {
        ServiceHost _ad, _service;

        /// <summary>The Azure configuration the O365 AD service holds for a delegated sign-in.</summary>
        sealed class AzureConfigurationOnly : DatabaseHandlerBase
        {
            public AzureConfigurationOnly() { AzureConfigurations = new AzureConfigurations { IsDelegatedApp = true }; }
            public override IDbConnection GetConnection() { throw new NotSupportedException(); }
            public override IDbConnection GetConnectionReadOnly() { throw new NotSupportedException(); }
        }

        public void Start(string adAddress, bool withService)
        {
            _ad = new ServiceHost(new O365ActiveDirectoryService(new AzureConfigurationOnly()));
            _ad.AddServiceEndpoint(typeof(IO365ActiveDirectoryService), new NetTcpBinding(SecurityMode.None), adAddress);
            _ad.Open();
            if (!withService)
                return;
            _service = new ServiceHost(new PostVerificationService());
            _service.Open();
        }

        public void Stop()
        {
            _service?.Abort();
            _ad.Abort();
        }

        /// <summary>
        /// A library of three files, a.txt, b.txt and c.txt, in the target, their export file in a project's
        /// verification folder, and the task the Deployer registers for it; returns the report, or
        /// with retryFailed the report of the retry the Deployer asks for once the task is done. With
        /// throughManager the files are written as the SharePoint Online contents manager writes them.
        /// </summary>
        public string Verify(string folder, string site, string phaseOfB, bool retryFailed = false, bool throughManager = false)
        {
            StandInTenant.CreateSiteCollection(site, "Team");
            var list = new ClientContext(site).Web.Lists.Add(new ListCreationInformation { Title = "Docs", TemplateType = 101 });
            list.Fields.AddFieldAsXml("<Field Type='Text' Name='_tzSourceUrl' DisplayName='_tzSourceUrl' />", true, AddFieldOptions.DefaultValue);
            list.Fields.AddFieldAsXml("<Field Type='Text' Name='Phase' DisplayName='Phase' />", true, AddFieldOptions.DefaultValue);
            foreach (var row in new[] { new[] { "a.txt", "Open" }, new[] { "b.txt", phaseOfB }, new[] { "c.txt", "Open" } })
            {
                if (throughManager)
                {
                    WriteThroughManager(site, list.Id, row[0], row[1]);
                    continue;
                }
                var item = list.AddItem(new ListItemCreationInformation());
                item["Title"] = row[0];
                item["_tzSourceUrl"] = "file://src/" + row[0];
                item["Phase"] = row[1];
                item.Update();
            }

            string project = Path.Combine(folder, Guid.NewGuid().ToString("N"), "Migration Verification");
            Directory.CreateDirectory(Path.Combine(project, "Docs"));
            File.WriteAllText(Path.Combine(project, "Docs", "Documents.csv"),
                "\"" + site + "\",\"Docs\"\n\"Name\",\"Source URL\",\"Target Parent URL\",\"SP Item Type\",\"Phase\"\n" +
                "\"a.txt\",\"file://src/a.txt\",\"" + site + "/Docs\",\"File\",\"Open\"\n" +
                "\"b.txt\",\"file://src/b.txt\",\"" + site + "/Docs\",\"File\",\"Open\"\n" +
                "\"c.txt\",\"file://src/c.txt\",\"" + site + "/Docs\",\"File\",\"Open\"\n");

            if (!PostMigrationVerificationServiceClient.RegisterLoginDetail("admin@contoso.onmicrosoft.com", site) ||
                !PostMigrationVerificationServiceClient.RegisterMigrationVerificationTask(project, false))
                throw new InvalidOperationException("The service refused the sign-in or the task.");
            string report = WaitForReport(project, "Docs_Verification_*_Report.csv");
            if (!retryFailed)
                return report;
            PostMigrationVerificationServiceClient.RetryFailed(PostMigrationVerificationServiceClient.GetAllTask().Single(x => x.ProjectPath == project).ID);
            return WaitForReport(project, "Docs_Retry_Verification_*_Report.csv");
        }

        static string WaitForReport(string project, string pattern)
        {
            // The service polls its tasks every 10 seconds.
            for (var until = DateTime.Now.AddSeconds(40); DateTime.Now < until; Thread.Sleep(200))
            {
                string[] reports = Directory.GetFiles(project, pattern);
                if (reports.Length == 1 && PostMigrationVerificationServiceClient.GetAllTask().Single(x => x.ProjectPath == project).JobStatus == VerificationJobStatus.Completed.ToString())
                    return File.ReadAllText(reports[0]);
            }
            throw new TimeoutException("The verification task did not complete: " + string.Join(", ", PostMigrationVerificationServiceClient.GetAllTask().Select(x => x.ID + " " + x.JobStatus + " " + x.VerificationStatus + " " + x.Remarks)));
        }
    }

    public class PostMigrationTests : IClassFixture<PostMigrationFixture>
    {
        readonly PostMigrationFixture _fixture;

        public PostMigrationTests(PostMigrationFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ReportNamesTheItemAndPropertyThatDiffer()
        {
            string report = _fixture.Runner.Verify(_fixture.Folder, "https://contoso.sharepoint.com/sites/pmv1", "Done");

            string b = report.Split('\n').Single(x => x.StartsWith("\"b.txt\""));
            Assert.Contains("\"Partially Failed\"", b);
            Assert.Contains("Property : 'Phase' SV : 'Open' TV : 'done'", b);
            Assert.Contains("\"Success\"", report.Split('\n').Single(x => x.StartsWith("\"a.txt\"")));
        }

        [Fact]
        public void AllMatchingReportsNoDifference()
        {
            string report = _fixture.Runner.Verify(_fixture.Folder, "https://contoso.sharepoint.com/sites/pmv2", "Open");

            Assert.DoesNotContain("Property :", report);
            Assert.Equal(3, report.Split('\n').Count(x => x.Contains("\"Success\"")));
        }

        [Fact]
        public void RetryVerifiesOnlyTheItemsThatFailed()
        {
            // b.txt, the one that fails, is in the middle of the export file.
            string report = _fixture.Runner.Verify(_fixture.Folder, "https://contoso.sharepoint.com/sites/pmv3", "Done", true);

            Assert.Contains("\"b.txt\",\"file://src/b.txt\"", report);
            Assert.DoesNotContain("a.txt", report);
            Assert.DoesNotContain("c.txt", report);
        }
    }
}
