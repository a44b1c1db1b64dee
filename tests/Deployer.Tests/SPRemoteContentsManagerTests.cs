using System;
using System.IO;
using System.Linq;
using Talnelio.Common.Security;
using Talnelio.Common.SPRemoteHandler;
using Talnelio.Common.SPS2003Handler;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The Deployer's remote SharePoint manager (048) reading the farm that the remote deployer host
    /// (013) serves on localhost: it reaches the service through the endpoint the program's
    /// configuration names, so it runs in a domain whose configuration is the Deployer's client
    /// endpoint moved to the host's port.
    /// </summary>
    public class SPRemoteContentsManagerTests : IClassFixture<RemoteDeployerHostFixture>
    {
        private readonly RemoteDeployerHostFixture _host;

        public SPRemoteContentsManagerTests(RemoteDeployerHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void ReadsTheSiteCollectionsOfTheFarmsWebApplicationThroughTheRemoteService()
        {
            var config = Path.Combine(Path.GetTempPath(), "rdc-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><system.serviceModel><bindings><netTcpBinding>" +
                "<binding name=\"RemoteDeployerNetTcpBinding\" maxReceivedMessageSize=\"2147483647\"><security mode=\"None\" /></binding></netTcpBinding></bindings><client>" +
                "<endpoint name=\"RemoteDeployerNetTcpBinding\" address=\"" + _host.Address + "\" binding=\"netTcpBinding\" bindingConfiguration=\"RemoteDeployerNetTcpBinding\" contract=\"Talnelio.Common.SPS2007Handler.IRemoteDeployer\" />" +
                "</client></system.serviceModel></configuration>");
            var domain = AppDomain.CreateDomain("DeployerRemoteClient", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(SPRemoteContentsManagerTests).Assembly.Location),
                ConfigurationFile = config
            });
            try
            {
                // The domain is left to the end of the run: Mono may wait for ever unloading a
                // domain whose client channel threads still run.
                var probe = (SPRemoteContentsManagerProbe)domain.CreateInstanceAndUnwrap(typeof(SPRemoteContentsManagerProbe).Assembly.FullName, typeof(SPRemoteContentsManagerProbe).FullName);

                Assert.Equal(new[] { "http://localhost Home" }, probe.SiteCollectionsOfTheWebApplication());
            }
            finally
            {
                File.Delete(config);
            }
        }
    }

    public class SPRemoteContentsManagerProbe : MarshalByRefObject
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
    }
}
