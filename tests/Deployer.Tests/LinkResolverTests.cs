using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using Talnelio.Common.SPS2007LinkResolverService;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// Runs the link resolver host (008) on localhost under Mono, as ./start.sh does: a copy of
    /// TalnelioLinkResolverService.exe in a temporary folder whose exe.config is the host's own with
    /// the database folder and the port moved there; the other assemblies come from bin/.
    /// </summary>
    public sealed class LinkResolverServiceFixture : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lrs-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin = Path.GetDirectoryName(typeof(LinkResolverServiceFixture).Assembly.Location);
        private Process _host;

        public string Address { get; }
        public string DatabaseFile => Path.Combine(_folder, "Redirector.db3");

        public LinkResolverServiceFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "net.tcp://localhost:" + port + "/LinkResolverService";

            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(_bin, "TalnelioLinkResolverService.exe"), Path.Combine(_folder, "TalnelioLinkResolverService.exe"));
            File.Copy(Path.Combine(_bin, "Logging.config"), Path.Combine(_folder, "Logging.config"));
            XDocument config = XDocument.Load(Path.Combine(_bin, "TalnelioLinkResolverService.exe.config"));
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "DatabaseLocation").SetAttributeValue("value", _folder);
            config.Descendants("endpoint").Single().SetAttributeValue("address", Address);
            config.Save(Path.Combine(_folder, "TalnelioLinkResolverService.exe.config"));
            Start();
        }

        private void Start()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(_folder, "TalnelioLinkResolverService.exe") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_PATH"] = _bin;
            _host = Process.Start(start);
            // The host is up once it answers Ping.
            for (var until = DateTime.Now.AddSeconds(60); ; System.Threading.Thread.Sleep(250))
            {
                try
                {
                    if (Client().Ping())
                    {
                        CloseClient();
                        return;
                    }
                }
                catch (Exception) when (DateTime.Now < until && !_host.HasExited)
                {
                }
            }
        }

        private void Stop()
        {
            CloseClient();
            _host.Kill();
            _host.WaitForExit();
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        private ILinkResolverService _client;

        /// <summary>
        /// A channel on the service contract, as LinkResolverServiceClient builds it. Mono's net.tcp
        /// host serves one session at a time, so the channel handed out before is closed first.
        /// </summary>
        public ILinkResolverService Client()
        {
            CloseClient();
            var binding = new NetTcpBinding(SecurityMode.None) { OpenTimeout = TimeSpan.FromSeconds(20), SendTimeout = TimeSpan.FromSeconds(20) };
            return _client = new ChannelFactory<ILinkResolverService>(binding, new EndpointAddress(Address)).CreateChannel();
        }

        public void CloseClient()
        {
            var channel = _client as IClientChannel;
            _client = null;
            if (channel == null)
                return;
            try { channel.Close(TimeSpan.FromSeconds(5)); } catch (Exception) { channel.Abort(); }
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }

    public class LinkResolverTests : IClassFixture<LinkResolverServiceFixture>
    {
        private readonly LinkResolverServiceFixture _service;

        public LinkResolverTests(LinkResolverServiceFixture service)
        {
            _service = service;
        }

        internal static RegisterUrlRequest Pair(string oldUrl, string newUrl) => new RegisterUrlRequest
        {
            EcmType = "SPS2007",
            SourceItemId = oldUrl,
            TargetItemId = newUrl,
            TargetParentId = "http://new/sites/docs",
            IsLeafItem = true,
            IsURLMapRegisterRequired = true
        };

        private static string[] Resolve(ILinkResolverService client, string oldUrl) =>
            client.GetRegisteredItem(new GetUrlRequest { EcmType = "SPS2007", SourceItemId = oldUrl });

        [Fact]
        public void RegisteredOldUrlsResolveToTheirNewPlaces()
        {
            var client = _service.Client();
            Assert.True(client.RegisterItem(new[]
            {
                Pair("http://old/sites/hr/Report.doc", "http://new/sites/docs/Report.doc"),
                Pair("http://old/sites/hr/Plan.xls", "http://new/sites/docs/Plan.xls")
            }));

            Assert.Equal(new[] { "http://new/sites/docs/Report.doc" }, Resolve(client, "http://old/sites/hr/Report.doc"));
            Assert.Equal(new[] { "http://new/sites/docs/Plan.xls" }, Resolve(client, "http://old/sites/hr/Plan.xls"));
        }

        [Fact]
        public void TheDeployersClientRegistersAndResolvesThroughItsConfiguredEndpoint()
        {
            // The Deployer's client (039) reads the binding and address from the program's
            // configuration; here a configuration with the Deployer's client endpoints.
            var config = Path.Combine(Path.GetTempPath(), "lrc-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><system.serviceModel><bindings><netTcpBinding>" +
                "<binding name=\"CustomBinding_ILinkResolverService\"><security mode=\"None\" /></binding></netTcpBinding></bindings><client>" +
                "<endpoint name=\"LinkResolverService\" address=\"" + _service.Address + "\" binding=\"netTcpBinding\" bindingConfiguration=\"CustomBinding_ILinkResolverService\" contract=\"Talnelio.Common.SPS2007LinkResolverService.ILinkResolverService\" />" +
                "<endpoint name=\"LocalBinding\" address=\"" + _service.Address + "\" binding=\"netTcpBinding\" bindingConfiguration=\"CustomBinding_ILinkResolverService\" contract=\"Talnelio.Common.SPS2007LinkResolverService.ILinkResolverService\" />" +
                "</client></system.serviceModel></configuration>");
            var domain = AppDomain.CreateDomain("DeployerClient", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(LinkResolverTests).Assembly.Location),
                ConfigurationFile = config
            });
            _service.CloseClient();
            try
            {
                var probe = (LinkResolverClientProbe)domain.CreateInstanceAndUnwrap(typeof(LinkResolverClientProbe).Assembly.FullName, typeof(LinkResolverClientProbe).FullName);
                Assert.Equal("http://new/sites/docs/Client.doc", probe.RegisterAndResolve("http://old/sites/it/Client.doc", "http://new/sites/docs/Client.doc"));
            }
            finally
            {
                // The domain is left to the end of the run: Mono may wait for ever unloading a
                // domain whose client channel threads still run.
                File.Delete(config);
                // The client keeps its channel for reuse; a new host serves the other tests.
                _service.Restart();
            }
        }

        [Fact]
        public void UnknownUrlGetsTheServicesNotFoundAnswer()
        {
            Assert.Empty(Resolve(_service.Client(), "http://old/sites/hr/Unknown.doc"));
        }

        [Fact]
        public void RegistrationsSurviveARestartOfTheService()
        {
            Assert.True(_service.Client().RegisterItem(new[] { Pair("http://old/sites/it/Spec.doc", "http://new/sites/docs/Spec.doc") }));

            _service.Restart();

            Assert.True(File.Exists(_service.DatabaseFile));
            Assert.Equal(new[] { "http://new/sites/docs/Spec.doc" }, Resolve(_service.Client(), "http://old/sites/it/Spec.doc"));
        }

        [Fact]
        public void RegistrationWithAnUnknownEcmTypeFaultsAndStoresNothing()
        {
            var bad = Pair("http://old/sites/hr/Bad.doc", "http://new/sites/docs/Bad.doc");
            bad.EcmType = "NoSuchSystem";

            Assert.ThrowsAny<FaultException>(() => _service.Client().RegisterItem(new[] { bad }));
            Assert.Empty(Resolve(_service.Client(), "http://old/sites/hr/Bad.doc"));
        }

        [Fact]
        public void ANavigationLinkResolvesThroughTheNavigationGroup()
        {
            // "Navigation" searches terms, term sets, then links; the link is found in the last one.
            var link = Pair("http://old/sites/hr/Nav.aspx", "http://new/sites/docs/Nav.aspx");
            link.EcmType = "SPSNavigationLink";
            var client = _service.Client();
            Assert.True(client.RegisterItem(new[] { link }));

            Assert.Equal(new[] { "http://new/sites/docs/Nav.aspx" },
                client.GetRegisteredItem(new GetUrlRequest { EcmType = "Navigation", SourceItemId = "http://old/sites/hr/Nav.aspx" }));
        }

        [Fact]
        public void UnregisteringAFolderKeepsTheLinksOfASiblingFolderWithASimilarName()
        {
            var folder = Pair("http://old/sites/hr/my_docs", "http://new/sites/docs/my_docs");
            folder.IsLeafItem = false;
            var inFolder = Pair("http://old/sites/hr/my_docs/A.doc", "http://new/sites/docs/my_docs/A.doc");
            inFolder.TargetParentId = "http://new/sites/docs/my_docs";
            var inSibling = Pair("http://old/sites/hr/my-docs/B.doc", "http://new/sites/docs/my-docs/B.doc");
            inSibling.TargetParentId = "http://new/sites/docs/my-docs";
            var client = _service.Client();
            Assert.True(client.RegisterItem(new[] { folder, inFolder, inSibling }));

            Assert.True(client.UnRegisterItem(new[] { new RegisterUrlRequest { EcmType = "SPS2007", SourceItemId = "http://new/sites/docs/my_docs", TargetParentId = "http://new/sites/docs", IsLeafItem = false } }));

            Assert.Empty(Resolve(client, "http://old/sites/hr/my_docs/A.doc"));
            Assert.Equal(new[] { "http://new/sites/docs/my-docs/B.doc" }, Resolve(client, "http://old/sites/hr/my-docs/B.doc"));
        }
    }

    /// <summary>
    /// The link resolver service's data access (its V2 operations), in process on a database file
    /// of its own: Mono's WCF does not send the contract's known types.
    /// </summary>
    public class LinkResolverDataAccessTests
    {
        [Fact]
        public void RegisteredDeploymentItemsAreReadBackForTheirParent()
        {
            // A transaction left current by Mono's WCF in earlier tests would hold the file locked.
            using var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress);
            var file = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N") + ".db3");
            var db = new Talnelio.Common.LinkResolver.DBHandlers.SQLiteDataAccess(file);
            try
            {
                Assert.Equal(1, db.DeploymentList.Insert(new Talnelio.Common.LinkResolverService.Models.DeploymentListItem
                {
                    TargetParentGuid = "6c1f", EcmType = "SPS2007", SourceUrl = "http://old/sites/hr/Memo.doc",
                    TargetUrl = "http://new/sites/docs/Memo.doc", TargetParentUrl = "http://new/sites/docs", IsLeafItem = true, CreatedDate = "2024-05-01 10:00:00"
                }));

                Assert.Equal(new[] { "http://new/sites/docs/Memo.doc" }, db.DeploymentList.GetItems("SPS2007", "6c1f", "http://new/sites/docs").Select(i => i.TargetUrl));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Registers and resolves a link through the Deployer's own client (039's LinkResolverServiceClient).
    /// </summary>
    public class LinkResolverClientProbe : MarshalByRefObject
    {
        public string RegisterAndResolve(string oldUrl, string newUrl)
        {
            Talnelio.Common.LinkResolverServiceClient.RegisterItem(new[] { LinkResolverTests.Pair(oldUrl, newUrl) }, oldUrl, false);
            return Talnelio.Common.LinkResolverServiceClient.GetRegisteredItem(new GetUrlRequest { EcmType = "SPS2007", SourceItemId = oldUrl }, false).Single();
        }
    }
}
