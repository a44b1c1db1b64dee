using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Xunit;
using File = System.IO.File;

namespace Deployer.Tests
{
    /// <summary>A 2003 sub-site dropped on an Online site as a new sub-site, planned as the deploy dialog plans it.</summary>
    public partial class SPS2003Tests
    {
        [Fact]
        public void ANewSubSiteOfTheOnlineTemplateHasItsLibraryAndItsDocumentsArePlannedBesideIt()
        {
            _server.AddWeb(_server.Url + "team", "Team", "");
            _server.AddList(_server.Url + "team", "Shared Documents", 101, true);
            using (var client = new System.Net.WebClient())
                client.UploadString(_server.Url + "team/Shared Documents/plan.txt", "PUT", "plan");

            const string siteUrl = "https://fabrikam.sharepoint.com/sites/subsite2003";
            Microsoft.SharePoint.Client.StandInTenant.CreateSiteCollection(siteUrl, "Copy");
            var project = NewProject();
            var target = ConnectOnline(project, siteUrl);
            var source = Connect(project, InfoStoreLocation.Source, false, 3);

            // The 2003 sub-site dropped on the Online site, with the dialog's default choices: a new site of the Online site's template.
            var team = ((CompositeInfoItem)source.FirstRoot).AllDescendants.OfType<CompositeInfoItem>().Single(i => i.DisplayName == "Team");
            var onSite = new DeployItemsOptions(new InfoItemCollection(new InfoItem[] { team }), ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003RootWss>().Single(), new Dictionary<InfoItem, string>());
            onSite.CreateOptions();
            onSite.UpdateChildrenPropertySets();
            onSite.CreateMappings();
            onSite.DeploySecurity = false;
            // The template gives the library the site is made with (the deploy dialog asks no "no document library" question), so the
            // new site's library is planned beside it, at an address the commit can make, and the documents go into it.
            Assert.Contains(onSite[team].Template.Lists, l => l.AutoCreated && l.BaseType == 1 && l.Url == "Shared Documents");
            var deploy = new DeployToSPSCommand(onSite);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            var newSite = (CompositeInfoItem)target.GetSpecificCommand<CreateSPS2003WssCommand>().Single().CommitInfoItem;
            var library = target.GetSpecificCommand<CreateSPS2003DocumentLibraryCommand>().Single().CommitInfoItem;
            var planned = target.GetSpecificCommand<CreateSPS2003FileCommand>().Single(c => c.CommitInfoItem.Name == "plan.txt").CommitInfoItem;
            Assert.Equal(new[] { newSite.Url + "/Shared Documents", newSite.Url + "/Shared Documents 1" }, newSite.Children.OfType<SPS2003DocumentLibrary>().Select(l => l.Url));
            Assert.Equal(library, planned.Parent);
        }
    }
}
