using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using SharePointWebServices;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPHandlerBase.WSWrappers;
using Talnelio.Common.IoC;
using TzSPWebPartV3 = Talnelio.Common.SPS2003Handler.TzSPWebPartV3;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.WebParts;
using Xunit;

namespace Deployer.Tests
{
    public class HandlerFixerTests
    {
        private static readonly string HostConfig = Path.Combine(Path.GetDirectoryName(typeof(HandlerFixerTests).Assembly.Location), "DeployerRemoteService.exe.config");

        /// <summary>The container filled from the remote deployer host's unity section, as the host does at its start.</summary>
        static HandlerFixerTests()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = HostConfig };
            Container.Current.Configure(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection("unity"));
        }

        [Fact]
        public void TheFixerAWebPartMappingNamesFixesTheTargetPartOnItsPage()
        {
            SPWeb web = SPFarm.Local.WebApplications.First().Sites.Add("/sites/fix" + Guid.NewGuid().ToString("N").Substring(0, 8), "Fixes", "", 1033, "STS#0", "CONTOSO\\owner", "Owner", "").RootWeb;
            SPFile page = web.RootFolder.Files.Add("default.aspx", new byte[0]);
            // The web part's title is read under its hidden string's number (37185).
            var source = new TzSPWebPartV3(new XmlDocument().ReadNode(XmlReader.Create(new StringReader(
                "<WebPart xmlns='http://schemas.microsoft.com/WebPart/v3'><property name='37185'>Logo</property><property name='ImageLink'>/sites/old/logo.png</property></WebPart>"))) as XmlElement,
                typeof(ImageWebPart).FullName, typeof(ImageWebPart).Assembly.FullName);
            source.Mapping = new WebPartMappingEntry { Fixer = "ImageWebPartFixer" };
            var target = new ImageWebPart();
            var context = new PageContext(page, web);

            Assert.Same(target, new WebPartFixer(context).FixWebPart(context, source, target));

            // No link resolver runs here, so the link keeps its source value.
            Assert.Equal("/sites/old/logo.png", target.ImageLink);
        }

        [Fact]
        public void TheHostRegistersEveryFixerUnderItsName()
        {
            var names = XDocument.Load(HostConfig).Descendants("register")
                .Where(r => ((string)r.Attribute("type")).StartsWith(typeof(IFullWebPartFixer).FullName + ","))
                .Select(r => (string)r.Attribute("name")).ToList();

            var fixers = typeof(IFullWebPartFixer).Assembly.GetTypes().Where(t => typeof(IFullWebPartFixer).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
            Assert.Equal(fixers.Select(t => t.Name).OrderBy(n => n), names.OrderBy(n => n));
            Assert.All(names, name => Assert.Equal(name, DataUtils.GetIOC<IFullWebPartFixer>(name).GetType().Name));
        }

        [Fact]
        public void AFieldUpdatedFromItsDataTakesTheMarkedLookupProperties()
        {
            SPWeb web = SPFarm.Local.WebApplications.First().Sites.Add("/sites/col" + Guid.NewGuid().ToString("N").Substring(0, 8), "Columns", "", 1033, "STS#0", "CONTOSO\\owner", "Owner", "").RootWeb;
            var field = new SPFieldLookup(web.Fields, "Owner");

            DataUtils.UpdateSPFieldFromSPFieldData(field, new Talnelio.Common.SPS2007Handler.ContentTypes.SPFieldData { Title = "Owner", LookupList = "{0C1F5E4B-1E67-4C0B-9A3A-7E9A1F2D3C4B}", LookupField = "ID" });

            // LookupList and LookupField carry SPProperty, so they are copied onto the live field.
            Assert.Equal("ID", field.LookupField);
            Assert.Equal("{0C1F5E4B-1E67-4C0B-9A3A-7E9A1F2D3C4B}", field.LookupList);
        }

        [Fact]
        public void AMeetingItemOfTypeElevenSortsAfterTheItemsOfTypeZero()
        {
            // The item's type and id are read under their hidden strings' numbers (30154, 17177).
            var comparer = (System.Collections.Generic.IComparer<System.Collections.Generic.Dictionary<string, object>>)Activator.CreateInstance(typeof(DataUtils).Assembly.GetType("SortKeyComparer"), true);
            var typeZero = new System.Collections.Generic.Dictionary<string, object> { { "30154", "0" }, { "17177", "5" } };
            var typeEleven = new System.Collections.Generic.Dictionary<string, object> { { "30154", "11" }, { "17177", "1" } };

            Assert.True(comparer.Compare(typeEleven, typeZero) > 0);
        }

        [Fact]
        public void ListsWrapperOf2007ReadsASitesListsThroughTheListsService()
        {
            using (var server = new SharePointSoapServer())
            {
                server.AddWeb(server.Url + "sites/hr", "Human resources", "");
                Guid id = server.AddList(server.Url + "sites/hr", "Policies", 101, false);
                server.Start();
                var listsWs = new SPS2007ListsWsWrapper(new SPNetworkConfiguration { ProxyHandlingMode = ProxyHandlingMode.Ignore });

                XmlNode lists = listsWs.GetListCollection(server.Url + "sites/hr/_vti_bin/Lists.asmx");

                var list = (XmlElement)lists.SelectSingleNode("descendant-or-self::*[local-name()='List']");
                Assert.Equal("Policies", list.GetAttribute("Title"));
                Assert.Equal(id, new Guid(list.GetAttribute("ID")));
            }
        }
    }
}
