using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using GraphStandIn;
using Newtonsoft.Json.Linq;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.O365ActiveDirectory.WindowServiceHost;
using Xunit;
using SP = Microsoft.SharePoint.Client;

namespace Deployer.Tests
{
    /// <summary>
    /// Runs the O365 Active Directory service (070's O365ADService, which hosts 071 on 069's
    /// contract and keeps 068's SQLite database) in its own application domain under the host's
    /// exe.config, with Microsoft Graph and the sign-in played by the Graph stand-in on localhost
    /// and one site in the SharePoint Online stand-in. The host's config is copied with the Graph
    /// address and the endpoint moved to free ports.
    /// </summary>
    public sealed class O365ActiveDirectoryFixture : IDisposable
    {
        public const string SiteUrl = "https://contoso.sharepoint.com/sites/hr";

        readonly string _folder = Path.Combine(Path.GetTempPath(), "o365ad-" + Guid.NewGuid().ToString("N"));
        readonly string _bin = Path.GetDirectoryName(typeof(O365ActiveDirectoryFixture).Assembly.Location);
        readonly string _settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Logs", "TalnelioDeployer.Settings.config");
        readonly bool _settingsCopied;
        readonly byte[] _savedTokenCache;
        readonly GraphStandInServer _graph;
        readonly AppDomain _domain;
        readonly HostRunner _host;

        public string TenantId { get; } = Guid.NewGuid().ToString();
        public string Address { get; }

        public O365ActiveDirectoryFixture()
        {
            Directory.CreateDirectory(_folder);
            // The service reads the Deployer's machine settings (proxy, sign-in mode).
            if (!File.Exists(_settingsFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile));
                File.Copy(Path.Combine(_bin, "TalnelioDeployer.Settings.config"), _settingsFile);
                _settingsCopied = true;
            }

            JObject directory = JObject.Parse(File.ReadAllText(Path.Combine(_bin, "GraphStandIn.directory.json")));
            directory["organization"]["id"] = TenantId;
            string directoryFile = Path.Combine(_folder, "directory.json");
            File.WriteAllText(directoryFile, directory.ToString());

            string graphPrefix = "http://localhost:" + FreePort() + "/";
            Address = "net.tcp://localhost:" + FreePort() + "/O365ADService";
            XDocument config = XDocument.Load(Path.Combine(_bin, "Talnelio.O365ActiveDirectory.WindowServiceHost.exe.config"));
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "GraphBaseUrl").SetAttributeValue("value", graphPrefix + "v1.0");
            config.Descendants("endpoint").Single().SetAttributeValue("address", Address);
            string clientId = (string)config.Descendants("add").Single(a => (string)a.Attribute("key") == "ClientId").Attribute("value");
            string configFile = Path.Combine(_folder, "host.config");
            config.Save(configFile);

            if (File.Exists(SignIn.CacheFilePath))
                _savedTokenCache = File.ReadAllBytes(SignIn.CacheFilePath);
            string token = SignIn.WriteTokenCache(clientId, TenantId, (string)directory["signedInUser"], TimeSpan.FromHours(1), "https://contoso.sharepoint.com");
            _graph = new GraphStandInServer(graphPrefix, directoryFile, token);
            _graph.Start();

            _domain = AppDomain.CreateDomain("O365ADService", null, new AppDomainSetup { ApplicationBase = _bin, ConfigurationFile = configFile });
            _host = (HostRunner)_domain.CreateInstanceAndUnwrap(typeof(HostRunner).Assembly.FullName, typeof(HostRunner).FullName);
            _host.Start();
            _host.CreateSite(SiteUrl);

            // The first synchronisation runs in the background once the host is open: it is over
            // when the users (read after the groups) are in.
            for (var until = DateTime.Now.AddSeconds(60); ; System.Threading.Thread.Sleep(250))
            {
                if (Call(s => s.GetEntities(SiteUrl)).Any(e => !e.IsGroup) || DateTime.Now > until)
                    break;
            }
        }

        /// <summary>
        /// One call through a channel on the service contract, as the Deployer's client makes it.
        /// </summary>
        public T Call<T>(Func<IO365ActiveDirectoryService, T> body)
        {
            var factory = new ChannelFactory<IO365ActiveDirectoryService>(new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, Address);
            try
            {
                T result = body(factory.CreateChannel());
                // Mono's host serves one session at a time: the session is ended, not dropped.
                factory.Close();
                return result;
            }
            finally
            {
                factory.Abort();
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
            _host.Stop();
            // The domain is left to the end of the run: Mono may wait for ever unloading a domain
            // whose service threads still run.
            _graph.Dispose();
            if (_savedTokenCache != null)
                File.WriteAllBytes(SignIn.CacheFilePath, _savedTokenCache);
            else
                File.Delete(SignIn.CacheFilePath);
            if (_settingsCopied)
                File.Delete(_settingsFile);
            File.Delete(Path.Combine(PathConstants.GetO356FolderPath(), "O365AD_" + TenantId + ".db"));
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// Starts and stops the service in the application domain that has the host's config.
    /// </summary>
    public sealed class HostRunner : MarshalByRefObject
    {
        O365ADService _service;

        public void Start()
        {
            _service = new O365ADService();
            _service.Start();
        }

        public void Stop()
        {
            _service.Stop();
        }

        /// <summary>
        /// A site in this domain's SharePoint Online stand-in, with a library holding one folder
        /// and a choice column, and a site group.
        /// </summary>
        public void CreateSite(string url)
        {
            SP.Web web = SP.StandInTenant.CreateSiteCollection(url, "HR").RootWeb;
            SP.List contracts = web.Lists.Add(new SP.ListCreationInformation { Title = "Contracts", TemplateType = 101 });
            contracts.RootFolder.Folders.Add("2024");
            contracts.Fields.AddFieldAsXml("<Field Type=\"Choice\" Name=\"Region\" DisplayName=\"Region\"><CHOICES><CHOICE>North</CHOICE><CHOICE>South</CHOICE></CHOICES></Field>", true, SP.AddFieldOptions.DefaultValue);
            web.SiteGroups.Add(new SP.GroupCreationInformation { Title = "HR Members" });
        }
    }

    public class O365ActiveDirectoryTests : IClassFixture<O365ActiveDirectoryFixture>
    {
        readonly O365ActiveDirectoryFixture _fixture;

        public O365ActiveDirectoryTests(O365ActiveDirectoryFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void SynchronisedUsersAndGroupsAreFoundByNameAndEmail()
        {
            SecurityEntity[] entities = _fixture.Call(s => s.GetEntities(O365ActiveDirectoryFixture.SiteUrl)).ToArray();

            SecurityEntity byName = entities.Single(e => e.Name == "i:0#.f|membership|adele.vance@contoso.onmicrosoft.com");
            SecurityEntity byEmail = entities.Single(e => e.Email == "adele.vance@contoso.onmicrosoft.com");
            Assert.Equal(byName.Id, byEmail.Id);
            Assert.Equal("Adele Vance", byName.DisplayName);
            Assert.False(byName.IsGroup);

            SecurityEntity finance = entities.Single(e => e.DisplayName == "Finance");
            Assert.True(finance.IsGroup);
            Assert.Equal("c:0t.c|tenant|" + finance.Id, finance.Sid);
            SecurityEntity marketing = entities.Single(e => e.DisplayName == "Marketing Members");
            Assert.Equal("c:0o.c|federateddirectoryclaimprovider|" + marketing.Id, marketing.Name);
        }

        [Fact]
        public void DisabledUsersGuestsAndDistributionListsAreLeftOut()
        {
            string[] names = _fixture.Call(s => s.GetEntities(O365ActiveDirectoryFixture.SiteUrl)).Select(e => e.DisplayName).ToArray();

            Assert.DoesNotContain("Megan Bowen", names);
            Assert.DoesNotContain("Guest User", names);
            Assert.DoesNotContain("All Staff List", names);
        }

        [Fact]
        public void AnUnknownIdGetsNoEntity()
        {
            Assert.Null(_fixture.Call(s => s.GetEntityById("00000000-0000-0000-0000-000000000000")));
            Assert.Equal("Adele Vance", _fixture.Call(s => s.GetEntityById("9a7c1f00-0000-4000-8000-000000000002")).DisplayName);
        }

        [Fact]
        public void OnlyTheSignedInTenantIsServed()
        {
            Assert.NotEmpty(_fixture.Call(s => s.GetEntities("contoso.onmicrosoft.com")));
            Assert.NotEmpty(_fixture.Call(s => s.GetEntities(_fixture.TenantId)));
            Assert.Throws<FaultException>(() => _fixture.Call(s => s.GetEntities("https://fabrikam.sharepoint.com")));
        }

        [Fact]
        public void DeltaListsEntitiesChangedSinceTheDate()
        {
            DeltaSecurityEntity[] recent = _fixture.Call(s => s.GetDeltaEntities(O365ActiveDirectoryFixture.SiteUrl, DateTime.UtcNow.AddHours(-1))).ToArray();
            Assert.Contains(recent, e => e.DisplayName == "Adele Vance" && e.IsAdded && !e.IsDeleted);

            Assert.Empty(_fixture.Call(s => s.GetDeltaEntities(O365ActiveDirectoryFixture.SiteUrl, DateTime.UtcNow.AddHours(1))));
        }

        [Fact]
        public void SiteListsFoldersColumnsAndGroupsAreRead()
        {
            SpSite site = _fixture.Call(s => s.GetSite(O365ActiveDirectoryFixture.SiteUrl));
            Assert.Equal("HR", site.Name);

            SpList contracts = _fixture.Call(s => s.GetChilds(site)).OfType<SpList>().Single(l => l.Name == "Contracts");
            Assert.Equal(SpListType.DocumentLibrary, contracts.ItemType);
            SpItem folder = _fixture.Call(s => s.GetChilds(contracts)).Single(f => f.Name == "2024");
            Assert.IsType<SpFolder>(folder);

            SpProperty region = _fixture.Call(s => s.GetItemProperties(folder)).Single(p => p.Name == "Region");
            Assert.Equal(SpPropertyType.Choice, region.PropertyType);
            Assert.Equal(new[] { "North", "South" }, region.Choices);

            Assert.Contains(_fixture.Call(s => s.GetSiteGroups(O365ActiveDirectoryFixture.SiteUrl)), g => g.DisplayName == "HR Members" && g.IsGroup);
            Assert.Null(_fixture.Call(s => s.GetSite("https://contoso.sharepoint.com/sites/none")));
        }
    }

    /// <summary>
    /// 069's signed payload reader, which inflates a compressed payload with its own Inflater.
    /// </summary>
    public class O365ActiveDirectoryPayloadTests
    {
        /// <summary>A stream that, like a network stream, hands out at most 16 bytes per Read.</summary>
        sealed class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 16));
        }

        [Fact]
        public void AStoredBlockReadInShortPiecesComesOutWhole()
        {
            byte[] content = Enumerable.Range(0, 100).Select(i => (byte)('a' + i % 26)).ToArray();
            var payload = new MemoryStream();
            var writer = new BinaryWriter(payload);
            // Header: name, not encrypted, compressed, no signature, key in the header (so no
            // signature check), key length 0; masked with four zero bytes.
            var header = new MemoryStream();
            var headerWriter = new BinaryWriter(header);
            headerWriter.Write("");
            headerWriter.Write(false);
            headerWriter.Write(true);
            headerWriter.Write(0);
            headerWriter.Write(true);
            headerWriter.Write((byte)0);
            writer.Write((ushort)header.Length);
            writer.Write(header.ToArray());
            writer.Write(new byte[4]);
            // One final stored block (type 4), its length masked with 0x8908, then the bytes.
            writer.Write((byte)(1 | 4 << 1));
            writer.Write((ushort)(content.Length ^ 0x8908));
            writer.Write(content);

            var reader = typeof(SecurityEntity).Assembly.GetType("SignedPayloadReader", true);
            var output = (Stream)reader.GetMethod("DecryptStream").Invoke(null, new object[] { new TrickleStream(payload.ToArray()) });

            Assert.Equal(content, ((MemoryStream)output).ToArray());
        }
    }
}
