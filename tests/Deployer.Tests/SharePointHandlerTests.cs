using System.Xml;
using SharePointWebServices;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPHandlerBase.WSWrappers;
using Xunit;

namespace Deployer.Tests
{
    public class SharePointHandlerTests
    {
        [Fact]
        public void WebsWrapperReadsASiteThroughTheWebsService()
        {
            using (var server = new SharePointSoapServer())
            {
                server.AddWeb(server.Url + "sites/hr", "Human resources", "HR team site");
                server.Start();
                // The configuration's proxy setting reaches the client: no proxy for this machine.
                var config = new SPNetworkConfiguration { ProxyHandlingMode = ProxyHandlingMode.Ignore };
                var websWs = new SPS2003WebsWsWrapper(config);

                XmlNode result = websWs.GetWeb(server.Url + "sites/hr/_vti_bin/Webs.asmx", server.Url + "sites/hr");

                var web = (XmlElement)result.SelectSingleNode("descendant-or-self::*[local-name()='Web']");
                Assert.Equal("Human resources", web.GetAttribute("Title"));
                Assert.Equal("HR team site", web.GetAttribute("Description"));
            }
        }
    }
}
