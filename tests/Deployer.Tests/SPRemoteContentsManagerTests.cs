using System;
using System.IO;
using System.Linq;
using System.Net;
using Talnelio.Common.Security;
using Talnelio.Common.SPRemoteHandler;
using Talnelio.Common.SPS2003Handler;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The Deployer's managers that reach SharePoint through the remote deployer service (048's
    /// SPRemoteContentsManager, 050's SPS2007ContentsManager as 062's readers create them), on the farm
    /// the remote deployer host (013) serves on localhost. They take the endpoint the program's
    /// configuration names, so they run in a domain whose configuration is the Deployer's client
    /// endpoint moved to the host's port.
    /// </summary>
    public class RemoteServiceContentsManagerTests : IClassFixture<RemoteDeployerHostFixture>
    {
        private readonly RemoteDeployerHostFixture _host;

        public RemoteServiceContentsManagerTests(RemoteDeployerHostFixture host)
        {
            _host = host;
        }

        private RemoteServiceContentsManagerProbe Probe()
        {
            var config = Path.Combine(Path.GetTempPath(), "rdc-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><system.serviceModel><bindings><netTcpBinding>" +
                "<binding name=\"RemoteDeployerNetTcpBinding\" maxReceivedMessageSize=\"2147483647\"><security mode=\"None\" /></binding></netTcpBinding></bindings><client>" +
                "<endpoint name=\"RemoteDeployerNetTcpBinding\" address=\"" + _host.Address + "\" binding=\"netTcpBinding\" bindingConfiguration=\"RemoteDeployerNetTcpBinding\" contract=\"Talnelio.Common.SPS2007Handler.IRemoteDeployer\" />" +
                "</client></system.serviceModel></configuration>");
            // The domain is left to the end of the run: Mono may wait for ever unloading a domain
            // whose client channel threads still run. It reads its configuration when created.
            var domain = AppDomain.CreateDomain("DeployerRemoteClient", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(RemoteServiceContentsManagerTests).Assembly.Location),
                ConfigurationFile = config
            });
            return (RemoteServiceContentsManagerProbe)domain.CreateInstanceAndUnwrap(typeof(RemoteServiceContentsManagerProbe).Assembly.FullName, typeof(RemoteServiceContentsManagerProbe).FullName);
        }

        [Fact]
        public void SPRemoteManagerReadsTheSiteCollectionsOfTheFarmsWebApplication()
        {
            Assert.Equal(new[] { "http://localhost Home" }, Probe().SiteCollectionsOfTheWebApplication());
        }

        [Fact]
        public void SPS2007ManagerFindsTheSiteAndTheWebApplicationOfADocument()
        {
            Assert.Equal(new[] { "http://localhost Home", "SharePoint - 80" }, Probe().SiteAndWebApplicationOfADocument());
        }
    }

    public class RemoteServiceContentsManagerProbe : MarshalByRefObject
    {
        /// <summary>The farm's web application, then its site collections, as the reader walks them.</summary>
        public string[] SiteCollectionsOfTheWebApplication()
        {
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            using (var manager = new SPRemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync()))
            {
                VirtualServer server = manager.GetVirtualServers(false).Values.Single();
                return manager.GetRootSitesLite(server).Where(site => site.VirtualServerId == server.Id).Select(site => site.Url + " " + site.Title).ToArray();
            }
        }

        /// <summary>The farm's first site collection, then the web application found for a document in it.</summary>
        public string[] SiteAndWebApplicationOfADocument()
        {
            var netConfig = new SPS2003NetworkConfiguration { TargetCredentials = new NetworkCredential("deployer", "secret", "FARM") };
            using (var manager = new SPS2007ContentsManager(netConfig, new ADSecurityEntityCollectionSync()))
            {
                Site site = manager.GetRootSitesLite(manager.GetVirtualServers(false).Values.Single()).Single();
                VirtualServer server = manager.FindCurrentVirtualServer(site.Url + "/Shared Documents/a.docx");
                return new[] { site.Url + " " + site.Title, server.Name };
            }
        }
    }
}
