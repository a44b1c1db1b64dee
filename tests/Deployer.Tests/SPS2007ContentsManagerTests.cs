using System;
using System.IO;
using System.Net;
using System.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.Security;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The SharePoint 2007/2010 manager (050) as 062's readers create it, on the farm the remote
    /// deployer host (013) serves on localhost, reached through the Deployer's client endpoint moved
    /// to the host's port.
    /// </summary>
    public class SPS2007ContentsManagerTests : IClassFixture<RemoteDeployerHostFixture>
    {
        private readonly RemoteDeployerHostFixture _host;

        public SPS2007ContentsManagerTests(RemoteDeployerHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void FindsTheSiteAndTheWebApplicationOfADocumentThroughTheRemoteService()
        {
            var config = Path.Combine(Path.GetTempPath(), "rdc-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><system.serviceModel><bindings><netTcpBinding>" +
                "<binding name=\"RemoteDeployerNetTcpBinding\" maxReceivedMessageSize=\"2147483647\"><security mode=\"None\" /></binding></netTcpBinding></bindings><client>" +
                "<endpoint name=\"RemoteDeployerNetTcpBinding\" address=\"" + _host.Address + "\" binding=\"netTcpBinding\" bindingConfiguration=\"RemoteDeployerNetTcpBinding\" contract=\"Talnelio.Common.SPS2007Handler.IRemoteDeployer\" />" +
                "</client></system.serviceModel></configuration>");
            var domain = AppDomain.CreateDomain("SPS2007Client", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(SPS2007ContentsManagerTests).Assembly.Location),
                ConfigurationFile = config
            });
            try
            {
                // As in SPRemoteContentsManagerTests, the domain is left to the end of the run.
                var probe = (SPS2007ContentsManagerProbe)domain.CreateInstanceAndUnwrap(typeof(SPS2007ContentsManagerProbe).Assembly.FullName, typeof(SPS2007ContentsManagerProbe).FullName);

                Assert.Equal(new[] { "http://localhost Home", "SharePoint - 80" }, probe.SiteAndWebApplicationOfADocument());
            }
            finally
            {
                File.Delete(config);
            }
        }
    }

    public class SPS2007ContentsManagerProbe : MarshalByRefObject
    {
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
