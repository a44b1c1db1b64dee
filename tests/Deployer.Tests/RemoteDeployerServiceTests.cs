using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.License;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.Navigation;
using Talnelio.Common.SPS2007LicenseService;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// Runs the remote deployer host (013, DeployerRemoteService.exe) on localhost under Mono, as
    /// ./start.sh does: a copy of the exe in a temporary folder whose exe.config is the host's own
    /// with the endpoint moved to a free port; the other assemblies come from bin/. The handler
    /// inside works on the in-memory SharePoint stand-in (one web application at http://localhost/
    /// with a team site).
    /// </summary>
    public sealed class RemoteDeployerHostFixture : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rds-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin = Path.GetDirectoryName(typeof(RemoteDeployerHostFixture).Assembly.Location);
        private readonly Process _host;

        public string Address { get; }

        public RemoteDeployerHostFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "net.tcp://localhost:" + port + "/RemoteDeployer";

            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(_bin, "DeployerRemoteService.exe"), Path.Combine(_folder, "DeployerRemoteService.exe"));
            XDocument config = XDocument.Load(Path.Combine(_bin, "DeployerRemoteService.exe.config"));
            config.Descendants("service").Elements("endpoint").Single().SetAttributeValue("address", Address);
            config.Save(Path.Combine(_folder, "DeployerRemoteService.exe.config"));

            // The host shows a (hidden) tray form, so it needs a display: the tests' own, or Xvfb.
            bool hasDisplay = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
            string exe = "\"" + Path.Combine(_folder, "DeployerRemoteService.exe") + "\"";
            var start = hasDisplay ? new ProcessStartInfo("mono", exe) : new ProcessStartInfo("xvfb-run", "-a mono " + exe);
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_PATH"] = _bin;
            _host = Process.Start(start);

            // The host is up once it answers the client's first call.
            for (var until = DateTime.Now.AddSeconds(90); ; System.Threading.Thread.Sleep(500))
            {
                try
                {
                    Client().GetVirtualServers();
                    return;
                }
                catch (Exception) when (DateTime.Now < until && !_host.HasExited)
                {
                }
            }
        }

        /// <summary>A channel on IRemoteDeployer, over the session binding the host's configuration names.</summary>
        public IRemoteDeployer Client()
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            return new ChannelFactory<IRemoteDeployer>(binding, new EndpointAddress(Address)).CreateChannel();
        }

        public void Dispose()
        {
            try
            {
                if (!_host.HasExited)
                    _host.Kill();
                _host.WaitForExit();
            }
            finally
            {
                Directory.Delete(_folder, true);
            }
        }
    }

    public class RemoteDeployerServiceTests : IClassFixture<RemoteDeployerHostFixture>, IClassFixture<LicensingServiceHostFixture>
    {
        private readonly RemoteDeployerHostFixture _host;

        public RemoteDeployerServiceTests(RemoteDeployerHostFixture host)
        {
            _host = host;
        }

        private static string SiteUrl(IRemoteDeployer client)
        {
            VirtualServer server = client.GetVirtualServers().Single();
            return client.GetRootSitesLite(server.Id).Single().Url;
        }

        [Fact]
        public void ListsTheSitesOfTheFarm()
        {
            IRemoteDeployer client = _host.Client();

            VirtualServer server = client.GetVirtualServers().Single();
            RootSite site = client.GetRootSitesLite(server.Id).Single();

            Assert.Equal("SharePoint - 80", server.FullName);
            Assert.Equal("http://localhost", site.Url);
            Assert.Equal("Home", site.Title);
            Assert.Equal(server.Id, site.VirtualServerID);
        }

        [Fact]
        public void AnUnknownWebApplicationHasNoSites()
        {
            Assert.Empty(_host.Client().GetRootSitesLite(Guid.NewGuid()));
        }

        [Fact]
        public void CreatingAListIsRefusedByTheLicensingService()
        {
            IRemoteDeployer client = _host.Client();
            string siteUrl = SiteUrl(client);
            var action = new LicenseActionDetails { action = ELicenseActions.Create, actionSize = 1, needToCheckLS = true };

            // The host's licence check asks the licensing service on this machine, which has no licence.
            FaultException refusal = Assert.ThrowsAny<FaultException>(() => client.AddList(action, siteUrl, "Projekte Übersicht", "", 100, true));
            Assert.Equal("Cannot Perform Action Create, Cannot Perform Action (Create)", refusal.Message);
        }

        [Fact]
        public void ListingTheDeploymentItemsOfAListTheSiteLacksIsRefused()
        {
            IRemoteDeployer client = _host.Client();
            var options = new Talnelio.Common.SPS2007LinkResolverService.DeployerOptionsValues();

            // An empty answer would read as a list without items.
            Assert.ThrowsAny<FaultException>(() => client.GetDeploymentItems(SiteUrl(client), Guid.NewGuid().ToString(), options));
        }

        [Fact]
        public void EveryExcludedGlobalNavigationWebIsRead_AlsoTheLastOne()
        {
            // The handler's own ExcludeHiddenGlobalNavigationNode stores the ids joined by ';' with no
            // trailing ';'; SiteData_GetWeb reads them back through GetExcludedGlobalNavURLsWithGuid.
            SPWebApplication app = SPFarm.Local.WebApplications.First();
            SPSite site = app.Sites.Add("/sites/navexcludes", "Navigation", "", 1033, "STS#0", "CONTOSO\\owner", "Owner", "owner@contoso.example");
            SPWeb root = site.RootWeb;
            SPWeb news = site.AllWebs.Add("news", "News", "", 1033, "STS#0", false, false);
            SPWeb archive = site.AllWebs.Add("archive", "Archive", "", 1033, "STS#0", false, false);
            root.AllProperties["__GlobalNavigationExcludes"] = news.ID + ";" + archive.ID;

            var excluded = new NavigationMigrator().GetExcludedGlobalNavURLsWithGuid(root);

            Assert.Equal(2, excluded.Count);
            Assert.Equal(news.ID.ToString(), excluded[news.ServerRelativeUrl]);
            Assert.Equal(archive.ID.ToString(), excluded[archive.ServerRelativeUrl]);
        }

        [Fact]
        public void RejectingAnItemTakesBackTheEditorsSiteAdminRight_AlsoWhenTheUpdateFails()
        {
            // The editor lacks approve rights, so reapplying the rejection makes him site admin for a
            // while; the stand-in's items have no internal update, so the update after it throws.
            SPWebApplication app = SPFarm.Local.WebApplications.First();
            SPWeb web = app.Sites.Add("/sites/moderation", "Moderation", "", 1033, "STS#0", "CONTOSO\\owner", "Owner", "owner@contoso.example").RootWeb;
            SPUser editor = web.EnsureUser("CONTOSO\\writer");
            SPList list = web.Lists[web.Lists.Add("Notes", "", SPListTemplateType.GenericList)];
            list.EnableModeration = true;
            SPListItem item = list.AddItem();
            item["Title"] = "Draft";
            item["_HasCopyDestinations"] = false;
            item.Update();
            item.ModerationInformation = new SPModerationInformation { Status = SPModerationStatusType.Denied };
            var properties = new Dictionary<string, object> { { "_ModerationComments", "Incomplete" } };

            Assert.ThrowsAny<Exception>(() => new RemoteDeployerService().SetListItemProperties(item, null, null, null, editor.LoginName, properties, false, false));
            Assert.False(editor.IsSiteAdmin);
        }

        [Fact]
        public void AResourceFileOfTheServerIsSentCompressed()
        {
            // ResourceReader asks for each *.resx under the server's web server extensions folder
            // \Resources by the full path the server's directory listing gives.
            IRemoteDeployer client = _host.Client();
            string folder = Path.Combine(client.GetWebServerExtensionLocation(), "Resources");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "core.resx");
            File.WriteAllText(file, "<root><data name=\"Title\"><value>Übersicht</value></data></root>");

            byte[] compressed = client.GetRemoteFile(client.GetRemoteDirectoryFiles(folder, "*.resx").Single());

            Assert.Equal(File.ReadAllBytes(file), Talnelio.Common.CompressorHelper.Decompress(compressed));
        }

        [Fact]
        public void APermissionCheckThatCannotReadTheApplicationPoolReportsFailure()
        {
            Assert.True(new RemoteDeployerService().CheckPermissions().Success);
            var pools = SPWebService.ContentService.ApplicationPools.ToList();
            SPWebService.ContentService.ApplicationPools.Clear();
            try
            {
                CheckPermissionResult result = new RemoteDeployerService().CheckPermissions();

                Assert.Contains(result.Entries, e => e.Message.StartsWith("Unable to read Application Pool information"));
                Assert.False(result.Success);
            }
            finally
            {
                SPWebService.ContentService.ApplicationPools.AddRange(pools);
            }
        }

        [Fact]
        public void AnUnmappedNavigationUrlComesBackWhole()
        {
            // No link is registered, so each url comes back as it was given, with or without '#'.
            bool resolved;
            Assert.Equal("http://intranet/javascript/tips.aspx", NavigationMigrator.GetRegisteredUrl("http://intranet/javascript/tips.aspx", out resolved));
            Assert.False(resolved);
            Assert.Equal("http://intranet/javascript/tips.aspx#top", NavigationMigrator.GetRegisteredUrl("http://intranet/javascript/tips.aspx#top", out resolved));
        }
    }
}
